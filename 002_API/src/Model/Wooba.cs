namespace API.Model
{
    /// <summary>The Wooba integration's settings as the ws table keeps them.</summary>
    public static class Wooba
    {
        /// <summary>
        /// The operator a Wooba row works for (ws.floperadora): how the import treats RAV, over
        /// and the seat fee.
        /// </summary>
        public enum Operadoras
        {
            Despegar = 0,
            Travelport = 1
        }
    }
}
