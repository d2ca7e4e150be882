using System;

namespace API.Model
{
    /// <summary>
    /// An item sent to Vendas/CadastrarVendasReceptivo: the service status, the item's sequence in
    /// the sale (idSeqItens, the item that a rescheduling changes), the tariff chosen (idTarifario), dates and times, passengers per type and the sale value and discount of each
    /// type (adult, child, reduced, senior; FREE passengers pay nothing).
    /// </summary>
    public class VendaItens
    {
        public int idStatusServico { get; set; }
        public int idSeqItens { get; set; }
        public int idTarifario { get; set; }
        public DateTime DataReserva { get; set; }
        public DateTime DataApresentacao { get; set; }
        public string HoraApresentacao { get; set; }
        public DateTime DataServico { get; set; }
        public string HoraServico { get; set; }
        public int Adulto { get; set; }
        public int CHD { get; set; }
        public int MelhorIdade { get; set; }
        public int Reduzida { get; set; }
        public int FREE { get; set; }
        public decimal ADTVenda { get; set; }
        public decimal CHDVenda { get; set; }
        public decimal ReduzidaVenda { get; set; }
        public decimal MelhorIdadeVenda { get; set; }
        public decimal ADTDesconto { get; set; }
        public decimal CHDDesconto { get; set; }
        public decimal ReduzidaDesconto { get; set; }
        public decimal MelhorIdadeDesconto { get; set; }
    }
}
