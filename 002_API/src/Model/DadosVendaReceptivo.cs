using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// The voucher (service order) of a receptive sale that Vendas/consultaOS returns: hotel, main
    /// guest and contacts, client, passengers per type, language, tourism type and the services.
    /// </summary>
    public class DadosVendaReceptivo
    {
        public int Venda { get; set; }
        public int idHotel { get; set; }
        public string Hotel { get; set; }
        public string Titular { get; set; }
        public string Email { get; set; }
        public string Telefone { get; set; }
        public string Documento { get; set; }
        public string Cliente { get; set; }
        public int? nADT { get; set; }
        public int? nCHD { get; set; }
        public int? nCOLO { get; set; }
        public int? nMIdade { get; set; }
        public int? FREE { get; set; }
        public int? idIdioma { get; set; }
        public string Idioma { get; set; }
        public string ObservacaoVenda { get; set; }
        public int? idTipoTurismo { get; set; }
        public string TipoTurismo { get; set; }
        public List<VoucherReceptivoItens> Servicos { get; set; }
    }
}
