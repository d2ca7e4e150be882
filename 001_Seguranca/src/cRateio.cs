using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>How an account is split among units, in percent of its value (table RateiosContas).</summary>
    public class cRateio : cGeradorSql
    {
        public cRateio() : base("RateiosContas") { }
        public cRateio(SqlTransaction ttransacao) : base("RateiosContas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
