namespace API.Model
{
    /// <summary>Who receives a MultiPag payment.</summary>
    public class Beneficiary
    {
        public string name { get; set; }
        public string tax_id { get; set; }
    }
}
