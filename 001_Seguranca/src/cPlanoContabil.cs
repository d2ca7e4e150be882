using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The chart of accounts, read account by account (table contascontabeis).</summary>
    public class cPlanoContabil : cGeradorSql
    {
        public cPlanoContabil() : base("contascontabeis") { }
        public cPlanoContabil(SqlTransaction ttransacao) : base("contascontabeis")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
