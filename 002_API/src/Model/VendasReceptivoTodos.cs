using System;
using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// One item of a receptive sale as Vendas/ImportarVendas lists it: the sale's general data,
    /// the item's service, supplier, hotel, dates and passengers per type, and the sale's passengers.
    /// </summary>
    public class VendasReceptivoTodos
    {
        public int idvenda { get; set; }
        public string dataInclusao { get; set; }
        public string dataEmissao { get; set; }
        public string dataContabil { get; set; }
        public string unidade { get; set; }
        public string emissor { get; set; }
        public string tipoTurismo { get; set; }
        public string cliente { get; set; }
        public string pacote { get; set; }
        public string observacoes { get; set; }
        public int Item { get; set; }
        public DateTime DataReserva { get; set; }
        public DateTime DataApresentacao { get; set; }
        public string HoraApresentacao { get; set; }
        public DateTime DataServico { get; set; }
        public string HoraServico { get; set; }
        public int Adulto { get; set; }
        public int CHD { get; set; }
        public int COLO { get; set; }
        public int MelhorIdade { get; set; }
        public int FREE { get; set; }
        public string Servico { get; set; }
        public string Fornecedor { get; set; }
        public string Hotel { get; set; }
        public List<VendaPaxReceptivo> pax { get; set; }
    }
}
