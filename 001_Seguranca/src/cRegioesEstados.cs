/*
 * Reads regioesestado: listaRegioesEstado and carregaRegiaoEstado run the same query, each
 * returning every state region's id and name in no set order, so either serves a caller equally.
 */
using System.Web;

namespace Seguranca
{
    public class cRegioesEstados : cGeradorSql
    {
        public cRegioesEstados() : base("regioesestado") { }
        /// <summary>
        /// A non-null transaction and its connection replace the inherited fields; null keeps them.
        /// </summary>
        public cRegioesEstados(System.Data.SqlClient.SqlTransaction ttransacao) : base("regioesestado")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public System.Data.DataTable listaRegioesEstado()
        {
            var SQL = @"
                         SELECT     RE.idregiaoestado, RE.dsnome
                         FROM       regioesestado AS RE
                         ";
            return executaQuerySql(SQL, true);
        }

        public System.Data.DataTable carregaRegiaoEstado()
        {
            var SQL = @"
                         SELECT     RE.idregiaoestado, RE.dsnome
                         FROM       regioesestado AS RE
                           ";
            return executaQuerySql(SQL, true);
        }
    }
}
