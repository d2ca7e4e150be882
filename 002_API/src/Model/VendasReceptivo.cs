using System.Collections.Generic;

namespace API.Model
{
    /// <summary>A receptive sale with its general data, passengers, items and payments.</summary>
    public class VendasReceptivo
    {
        public int idvenda { get; set; }
        /// <summary>
        /// Dates are strings passed through as given; the lists have no initializer and stay null
        /// until set.
        /// </summary>
        public string dataInclusao { get; set; }
        public string dataEmissao { get; set; }
        public string dataContabil { get; set; }
        public string unidade { get; set; }
        public string emissor { get; set; }
        public string tipoTurismo { get; set; }
        public string cliente { get; set; }
        public string pacote { get; set; }
        public string observacoes { get; set; }
        public List<VendaPaxReceptivo> pax { get; set; }
        public List<VendaItensReceptivo> itens { get; set; }
        public List<VendaPagamento> pagamentos { get; set; }
    }
}
