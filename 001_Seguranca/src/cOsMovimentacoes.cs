using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Movements of a service order (table osmovimentacoes).</summary>
    public class cOsMovimentacoes : cGeradorSql
    {
        public cOsMovimentacoes() : base("osmovimentacoes") { }
        /// <summary>
        /// Joins the caller's transaction so movements commit or roll back with it. A null one
        /// leaves the base constructor's connection.
        /// </summary>
        public cOsMovimentacoes(SqlTransaction ttransacao) : base("osmovimentacoes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
