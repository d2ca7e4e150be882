/*
 * Lists active OtaSlider rows whose date range contains the server's current time, limited to one
 * slider type plus the rows whose dstipo is empty.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class cOtaSlider : cGeradorSql
    {

        public cOtaSlider() : base("OtaSlider", null, "") { }

        public cOtaSlider(SqlTransaction ttransacao) : base("OtaSlider")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaSliders(string dstipo)
        {
            DataTable dtRetorno = new DataTable();
            // Null becomes "" and each single quote is doubled, so "a'b" is embedded as 'a''b'.
            // With "", only rows with an empty dstipo are returned.
            dstipo = (dstipo ?? "").Replace("'", "''");
            string sqlComando = @"SELECT idslider, imgslider,dsslider, flativo, dtperiodode, dtperiodoate,dslink
                        FROM OtaSlider
                        WHERE dtperiodode <= GETDATE() AND dtperiodoate >= GETDATE()
                        AND flativo = 1
                        AND (dstipo = '" + dstipo + @"' OR dstipo = '');
            ";

            dtRetorno = executaQuerySql(sqlComando);
            return dtRetorno;
        }
    }
}
