using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// A service of a receptive voucher: the item (Voucher is its id), service, supplier, status,
    /// locators, presentation, passengers per type and in detail, and the tickets' links.
    /// </summary>
    public class VoucherReceptivoItens
    {
        public string Voucher { get; set; }
        public int idSeqItens { get; set; }
        public int? idServico { get; set; }
        public string NomeServico { get; set; }
        public int? idFornecedor { get; set; }
        public string NomeFornecedor { get; set; }
        public string ObservacaoServico { get; set; }
        public int? TipoTransfer { get; set; }
        public string Cia { get; set; }
        public string LocFornecedor { get; set; }
        public string Reserva { get; set; }
        public string DataApresentacao { get; set; }
        public int QtdePax { get; set; }
        public string HoraApresentacao { get; set; }
        public List<UrlIngresso> UrlIngressos { get; set; }
        public PaxItem PaxItens { get; set; }
        public string ObservacaoPax { get; set; }
        public string LocPortal { get; set; }
        public string FileCliente { get; set; }
        public int? idStatusServico { get; set; }
        public string StatusServico { get; set; }
        public List<PaxItemDetalhe> PaxDetalhes { get; set; }
    }
}
