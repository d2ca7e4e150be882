using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Service orders (table os).</summary>
    public class cOs : cGeradorSql
    {
        public cOs() : base("os") { }
        /// <summary>
        /// Joins the caller's transaction. A null one leaves the connection the base constructor
        /// set.
        /// </summary>
        public cOs(SqlTransaction ttransacao) : base("os")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
