using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Maps table perpromotor: a promoter's commission percentage, valid from dtinicio to dtfim
    /// (an empty date leaves that side open).
    /// </summary>
    public class cPerPromotor : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idperpromotor { get; set; }

        [Atributo(IsFk = true)]
        public int idpromotor { get; set; }

        public decimal percomissao { get; set; }

        public DateTime? dtinicio { get; set; }

        public DateTime? dtfim { get; set; }

        public cPerPromotor() : base("perpromotor") { }

        public cPerPromotor(SqlTransaction ttransacao) : base("perpromotor")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The promoter's percentage (column percomissao) valid on a date ("yyyy-MM-dd"), the
        /// latest start first; no rows when none is valid then.
        /// </summary>
        public DataTable getPerPromotorComprefacil(int promotor, string data)
        {
            string sql = @"SELECT idperpromotor, idpromotor, percomissao
                           FROM   perpromotor
                           WHERE  idpromotor = @promotor
                             AND  (dtinicio IS NULL OR dtinicio <= @data)
                             AND  (dtfim IS NULL OR dtfim >= @data)
                           ORDER BY dtinicio DESC";
            return executaQuerySql(sql, true, new SqlParameter("@promotor", promotor), new SqlParameter("@data", Convert.ToDateTime(data)));
        }

        /// <summary>
        /// The percentage (column percomissao) valid on a date ("yyyy-MM-dd") of a client's
        /// promoter, which is the client's grouping (idAgrupador) or, without one, the client
        /// itself; the latest start first, no rows when none is valid then.
        /// </summary>
        public DataTable getPerPromotorFenvavex(int cliente, string data)
        {
            string sql = @"SELECT pp.idperpromotor, pp.idpromotor, pp.percomissao
                           FROM   pessoas p
                           JOIN   perpromotor pp ON pp.idpromotor = CASE WHEN ISNULL(p.idAgrupador, 0) > 0 THEN p.idAgrupador ELSE p.idPessoa END
                           WHERE  p.idPessoa = @cliente
                             AND  (pp.dtinicio IS NULL OR pp.dtinicio <= @data)
                             AND  (pp.dtfim IS NULL OR pp.dtfim >= @data)
                           ORDER BY pp.dtinicio DESC";
            return executaQuerySql(sql, true, new SqlParameter("@cliente", cliente), new SqlParameter("@data", Convert.ToDateTime(data)));
        }
    }
}
