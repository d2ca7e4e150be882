using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The closings of the cash/accounting movement of each ledger account (table caixa): a row
    /// closes the account's movement up to dtfechamento, for one person (idexterno) or for all (0).
    /// </summary>
    public class cCaixa : cGeradorSql
    {
        public cCaixa() : base("caixa") { }
        public cCaixa(SqlTransaction ttransacao) : base("caixa")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>1 when the account's movement is closed on that date (a closing reaches it), otherwise 0.</summary>
        public int fncfechaMovimentoContabil(DateTime data, int idcontacontabil, int idexterno)
        {
            string sql = @"SELECT COUNT(*) FROM caixa
                           WHERE idcontacontabil = @idcontacontabil AND dtfechamento >= @data
                             AND (idexterno = @idexterno OR idexterno = 0 OR idexterno IS NULL)";
            object fechados = executaEscalar(sql, false,
                new SqlParameter("@idcontacontabil", idcontacontabil),
                new SqlParameter("@data", data.Date),
                new SqlParameter("@idexterno", idexterno));
            return Convert.ToInt32(fechados) > 0 ? 1 : 0;
        }
    }
}
