using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// The travellers of a receptive sale (table paxreceptivo): name, type (ADT, CHD, COLO, MI,
    /// RED, FREE), whether each is the lead traveller (flPrincipal "SIM"/"NAO") and contact data.
    /// </summary>
    public class cPaxReceptivo : cGeradorSql
    {
        public cPaxReceptivo() : base("paxreceptivo") { }
        public cPaxReceptivo(SqlTransaction ttransacao) : base("paxreceptivo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idPaxReceptivo { get; set; }
        public int idVenda { get; set; }
        public string nmPax { get; set; }
        public string tpPax { get; set; }
        public string flPrincipal { get; set; }
        public string dsDocumento { get; set; }
        public string dsTelefone { get; set; }

        /// <summary>One row with the number of the sale's travellers of each type (columns ADT, CHD, COLO, MI, RED, FREE).</summary>
        public List<Dictionary<string, dynamic>> BuscarQuantidadePorTipoPax(int idVenda, bool fechaConexao = false)
        {
            string sql = @"SELECT SUM(CASE WHEN tpPax = 'ADT' THEN 1 ELSE 0 END) AS ADT,
                                  SUM(CASE WHEN tpPax = 'CHD' THEN 1 ELSE 0 END) AS CHD,
                                  SUM(CASE WHEN tpPax = 'COLO' THEN 1 ELSE 0 END) AS COLO,
                                  SUM(CASE WHEN tpPax = 'MI' THEN 1 ELSE 0 END) AS MI,
                                  SUM(CASE WHEN tpPax = 'RED' THEN 1 ELSE 0 END) AS RED,
                                  SUM(CASE WHEN tpPax = 'FREE' THEN 1 ELSE 0 END) AS FREE
                           FROM paxreceptivo WHERE idVenda = @idVenda";
            return linhas(executaQuerySql(sql, fechaConexao, new SqlParameter("@idVenda", idVenda)), true);
        }

        /// <summary>Up to quantidade travellers of the sale with this type, in the order they were registered.</summary>
        public List<Dictionary<string, dynamic>> BuscarPaxReceptivoPorQuantidadeETipo(int idVenda, string tpPax, int quantidade, bool fechaConexao = false)
        {
            string sql = @"SELECT TOP (@quantidade) idPaxReceptivo, nmPax, tpPax FROM paxreceptivo
                           WHERE idVenda = @idVenda AND tpPax = @tpPax ORDER BY idPaxReceptivo";
            return linhas(executaQuerySql(sql, fechaConexao, new SqlParameter("@quantidade", quantidade),
                new SqlParameter("@idVenda", idVenda), new SqlParameter("@tpPax", tpPax ?? "")), false);
        }

        /// <summary>How many travellers of this type the sale has.</summary>
        public int BuscarQuantidadePax(int idVenda, string tpPax, bool fechaConexao = false)
        {
            object n = executaEscalar("SELECT COUNT(*) FROM paxreceptivo WHERE idVenda = @idVenda AND tpPax = @tpPax", fechaConexao,
                new SqlParameter("@idVenda", idVenda), new SqlParameter("@tpPax", tpPax ?? ""));
            return System.Convert.ToInt32(n);
        }

        /// <summary>The ids of the sale's travellers of one type, in registration order.</summary>
        public List<Dictionary<string, dynamic>> ListaIDSPorTipoPax(int idVenda, string tpPax)
        {
            string sql = "SELECT idPaxReceptivo FROM paxreceptivo WHERE idVenda = @idVenda AND tpPax = @tpPax ORDER BY idPaxReceptivo";
            return linhas(executaQuerySql(sql, false, new SqlParameter("@idVenda", idVenda), new SqlParameter("@tpPax", tpPax ?? "")), false);
        }

        /// <summary>The sale's travellers whose name is the one given as lead traveller on the portal.</summary>
        public List<Dictionary<string, dynamic>> buscaIdPaxReceptivoPaxPrincipalPortal(int idVenda, string nmPax)
        {
            string sql = "SELECT idPaxReceptivo, nmPax, tpPax FROM paxreceptivo WHERE idVenda = @idVenda AND LTRIM(RTRIM(nmPax)) = LTRIM(RTRIM(@nmPax)) ORDER BY idPaxReceptivo";
            return linhas(executaQuerySql(sql, false, new SqlParameter("@idVenda", idVenda), new SqlParameter("@nmPax", nmPax ?? "")), false);
        }

        /// <summary>Rows as column → value; counts come back as int (0 where the sum is NULL).</summary>
        private static List<Dictionary<string, dynamic>> linhas(DataTable dt, bool contagens)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName,
                c => contagens ? (dynamic)(r[c] == System.DBNull.Value ? 0 : System.Convert.ToInt32(r[c])) : (dynamic)(r[c] == System.DBNull.Value ? null : r[c])))
                .ToList();
        }
    }
}
