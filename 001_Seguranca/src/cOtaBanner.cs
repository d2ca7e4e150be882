/*
 * Returns at most one banner, picked at random by ORDER BY NEWID(), among rows with flativo = 1
 * whose dtperidode to dtperiodoate range contains the database server's current time.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class cOtaBanner : cGeradorSql
    {

        public cOtaBanner() : base("OtaBanners", null, "") { }

        public cOtaBanner(SqlTransaction ttransacao) : base("OtaBanners")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaBanner()
        {
            DataTable dtRetorno = new DataTable();
            // Both ends of the range are inclusive; an empty DataTable means no banner is active
            // now.
            string sqlComando = @"SELECT TOP 1 idbanner, imgbanner, dsbanner, dtperidode, dtperiodoate, flativo,dslink
                        FROM OtaBanners
                        WHERE dtperidode <= GETDATE() AND dtperiodoate >= GETDATE()
                        AND flativo = 1
                        ORDER BY NEWID()
            ";

            dtRetorno = executaQuerySql(sqlComando);
            return dtRetorno;
        }
    }
}
