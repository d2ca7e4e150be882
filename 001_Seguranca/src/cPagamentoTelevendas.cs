/*
 * Reads televenda payment records for consultants: the month-to-date total they were paid, and a
 * grid of their rows with the user name.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace Seguranca
{
    public class cPagamentoTelevendas : cGeradorSql
    {
        public cPagamentoTelevendas() : base("pagamentotelevendas", null, "") { }
        public cPagamentoTelevendas(SqlTransaction ttransacao) : base("pagamentotelevendas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }


        public object vlMes(int idusuario)
        {
            string mes = DateTime.Now.Month.ToString();

            string ano = DateTime.Now.Year.ToString();

            // The range runs from day 01 of the current month to today, written as text. The month
            // is not zero-padded, so month 3 gives year-3-01. ISNULL makes the sum 0 when the
            // consultant has no PAGO row in that range.
            string sql = "select isnull(SUM(vltransacao),0)  from pagamentotelevendas where dsstatus  = 'PAGO' and dttransacao between '" + ano + "-" + mes + "-01' and '" + Convert.ToDateTime(DateTime.Now).ToString("yyyy-MM-dd") + "' and idconsultor = " + idusuario.ToString();

            return this.executaEscalar(sql, true);
        }


        public DataTable dtGrid(int idusuario)
        {
            // An idusuario of 0 makes the second test true for every row, so all consultants are
            // listed. Any other value keeps only that user's rows.
            string sql = @"

                        SELECT      pagamentotelevendas.*,  
                                    usuarios.nmusuario

                        FROM         pagamentotelevendas INNER JOIN
                                              usuarios ON pagamentotelevendas.idconsultor = usuarios.idusuario
                        WHERE       (usuarios.idusuario = {0} or  {0} = 0)";
            sql = string.Format(sql, idusuario);
            return this.executaQuerySql(sql,false);
        

        }
    }



}
