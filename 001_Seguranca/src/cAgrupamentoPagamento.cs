using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Groupings of the sale's payments (table agrupamentopagamento); tpCategoria is the sigla of the category they post to.</summary>
    public class cAgrupamentoPagamento : cGeradorSql
    {
        public cAgrupamentoPagamento() : base("agrupamentopagamento") { }
        public cAgrupamentoPagamento(SqlTransaction ttransacao) : base("agrupamentopagamento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idAgrupamentoPagamento { get; set; }
        public string dsAgrupamento { get; set; }
        public string tpCategoria { get; set; }
    }
}
