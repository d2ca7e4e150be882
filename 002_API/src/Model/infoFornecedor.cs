namespace API.Model
{
    /// <summary>A product's supplier, by its back-office code.</summary>
    public class infoFornecedor
    {
        public int CodBack { get; set; }
    }
}
