namespace API.Model
{
    /// <summary>The passengers of a voucher's service per type.</summary>
    public class PaxItem
    {
        public int Adulto { get; set; }
        public int CHD { get; set; }
        public int Reduzida { get; set; }
        public int MelhorIdade { get; set; }
        public int FREE { get; set; }
    }
}
