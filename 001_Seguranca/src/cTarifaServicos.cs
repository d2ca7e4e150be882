using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The tariffs of the services sold by the receptive (table tarifaservicos): the service, its
    /// supplier and the sale value per passenger type (adult, child, reduced, senior).
    /// </summary>
    public class cTarifaServicos : cGeradorSql
    {
        public cTarifaServicos() : base("tarifaservicos") { }
        public cTarifaServicos(SqlTransaction ttransacao) : base("tarifaservicos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idtarifaservicos { get; set; }
        [Atributo(IsFk = true)]
        public int idservico { get; set; }
        [Atributo(IsFk = true)]
        public int idfornecedor { get; set; }
        public decimal nValorADT { get; set; }
        public decimal nValorCHD { get; set; }
        public decimal nValorReduzida { get; set; }
        public decimal nValorMelhorIdade { get; set; }
    }
}
