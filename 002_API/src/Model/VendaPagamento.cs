namespace API.Model
{
    /// <summary>A payment of a receptive sale: its number of instalments.</summary>
    public class VendaPagamento
    {
        public int numparcelas { get; set; }
    }
}
