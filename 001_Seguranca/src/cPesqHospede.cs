/*
 * Binds the pesqhospedes table to the shared base class, with a constructor that attaches a
 * caller's transaction and its connection when one is given; it has no queries of its own.
 */
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;


namespace Seguranca
{
    public class cPesqHospede : cGeradorSql
    {
        public cPesqHospede()
            : base("pesqhospedes", null, "")
        {
        }

        public cPesqHospede(SqlTransaction ttransacao)
            : base("pesqhospedes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
