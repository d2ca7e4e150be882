using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The banks of each unit and the ledger account each one posts to (table bancos).</summary>
    public class cBancos : cGeradorSql
    {
        public cBancos() : base("bancos") { }
        public cBancos(SqlTransaction ttransacao) : base("bancos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
