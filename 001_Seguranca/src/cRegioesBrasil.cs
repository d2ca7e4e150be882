/*
 * Reads the RegioesBrasil table: carregaRegiaoBrasil returns every row and column, and
 * getRegiaoPorId the row whose IdRegiaoBrasil matches.
 */
using System;
using System.Web;
namespace Seguranca
{
    public class cRegioesBrasil : cGeradorSql
    {
        public cRegioesBrasil() : base("RegioesBrasil") { }
        /// <summary>
        /// Adopts a non-null transaction and its connection.
        /// </summary>
        public cRegioesBrasil(System.Data.SqlClient.SqlTransaction ttransacao) : base("RegioesBrasil")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public System.Data.DataTable carregaRegiaoBrasil()
        {
            string sql = "SELECT * FROM RegioesBrasil";
            sql = String.Format(sql);

            return executaQuerySql(sql, true);

        }

        /// <summary>
        /// The int id goes into the query unquoted, e.g. 3 gives WHERE IdRegiaoBrasil = 3.
        /// </summary>
        public System.Data.DataTable getRegiaoPorId(int idregiaopais)
        {
            string sql = String.Format("SELECT * FROM RegioesBrasil WHERE IdRegiaoBrasil = {0}", idregiaopais);
            return executaQuerySql(sql, false);
        }
    }
}
