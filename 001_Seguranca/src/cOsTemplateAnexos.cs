/*
 * Binds the cGeradorSql base to the ostemplatesanexos table, optionally joining a caller's
 * transaction and adopting its connection; it adds no columns or queries.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class cOsTemplateAnexos : cGeradorSql
    {
        public cOsTemplateAnexos() : base("ostemplatesanexos")
        {
        }
        public cOsTemplateAnexos(SqlTransaction ttransacao) : base("ostemplatesanexos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
