namespace API.Model
{
    /// <summary>Constants the models hand to Seguranca.</summary>
    public static class Cons
    {
        /// <summary>The user id an insert is made with (cGeradorSql.InsertObj).</summary>
        public static class TipoInsert
        {
            /// <summary>An insert made by an integration, as the system user 1.</summary>
            public const int INICIAL = 1;
        }
    }
}
