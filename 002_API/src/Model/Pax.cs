namespace API.Model
{
    /// <summary>A passenger group of a booked product: type, count and fare.</summary>
    public class Pax
    {
        public string Tarifario { get; set; }
        public string Descritivo { get; set; }
        public string tpPax { get; set; }
        public int QtdePax { get; set; }
        public decimal Tarifa { get; set; }
    }
}
