using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Log of what the affiliates portal sent (webhooks, tickets, notifications) and of the failures importing it.</summary>
    public class cAfiliadosLog : cGeradorSql
    {
        public cAfiliadosLog() : base("AfiliadosLog") { }
        public cAfiliadosLog(SqlTransaction ttransacao) : base("AfiliadosLog")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
