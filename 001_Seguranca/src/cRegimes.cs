/*
 * Maps hof_regimes rows of id and description and lists them all through listaRegimes, in no set
 * order; this reads hof_regimes, not RegimeHotel.
 */
using System.Data;
using System.Web;

namespace Seguranca
{
    public class cRegimes : cGeradorSql
    {
        public int idregime { get; set; }
        public string dsregime { get; set; }
        public cRegimes() : base("hof_regimes") { }
        /// <summary>
        /// Adopts a non-null transaction and its connection; null keeps the defaults.
        /// </summary>
        public cRegimes(System.Data.SqlClient.SqlTransaction ttransacao) : base("hof_regimes")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable listaRegimes()
        {
            var SQL = @"
                SELECT idregime, dsregime
                FROM hof_regimes
                ";
            return executaQuerySql(SQL, true);
        }
    }
}
