using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// The back-office side of a booked product: its service, or its combo when idServico is 0,
    /// and its supplier.
    /// </summary>
    public class InfoProduto
    {
        public int idServico { get; set; }
        public int idCombo { get; set; }
        public int? idFornecedor { get; set; }
        public string NomeProduto { get; set; }
        public List<infoFornecedor> Fornecedor { get; set; }
    }
}
