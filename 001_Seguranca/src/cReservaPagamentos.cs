/*
 * Binds the cGeradorSql base to reservapagamentos and lets it join a caller's transaction and
 * connection; it declares no columns or queries.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class cReservaPagamentos : cGeradorSql
    {
        public cReservaPagamentos() : base("reservapagamentos")
        {
        }
        public cReservaPagamentos(SqlTransaction ttransacao) : base("reservapagamentos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
