using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The instalments of a sale's invoiced (store credit) amount (table parcelasdavenda).</summary>
    public class cParcelasDaVenda : cGeradorSql
    {
        public cParcelasDaVenda() : base("parcelasdavenda") { }
        public cParcelasDaVenda(SqlTransaction ttransacao) : base("parcelasdavenda")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>The sale's instalments that fall due before dataReferencia.</summary>
        public DataTable getListaParcelasVencimento(int idVenda, DateTime dataReferencia)
        {
            return executaQuerySql("SELECT * FROM parcelasdavenda WHERE idVenda = @idVenda AND dVencimento < @data ORDER BY dVencimento", false,
                new SqlParameter("@idVenda", idVenda), new SqlParameter("@data", dataReferencia.Date));
        }
    }
}
