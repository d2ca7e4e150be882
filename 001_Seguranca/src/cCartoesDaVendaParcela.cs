using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The instalments of each card or financed payment of a sale (table CartoesDaVendaVencimento).</summary>
    public class cCartoesDaVendaParcela : cGeradorSql
    {
        public cCartoesDaVendaParcela() : base("CartoesDaVendaVencimento") { }
        public cCartoesDaVendaParcela(SqlTransaction ttransacao) : base("CartoesDaVendaVencimento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>The instalments of the payment idLancamento, by due date.</summary>
        public DataTable getParcelasdoCartao(string idLancamento)
        {
            int id;
            int.TryParse(idLancamento, out id);
            string sql = "SELECT * FROM CartoesDaVendaVencimento WHERE idLancamento = @idLancamento ORDER BY dVencimento, idVencimentoCartao";
            return executaQuerySql(sql, false, new SqlParameter("@idLancamento", id));
        }

        /// <summary>
        /// Creates the instalments of the payment idLancamento: its net value split in nNumParcelas
        /// (cents of rounding on the last one), one a month. A client grouping (tpCategoria "CLI")
        /// falls due from the payment's first due date; an operator pays on day diaVencimento of each
        /// month after the emission (the emission day when diaVencimento is 0). fechaConexao commits
        /// and closes when the instalments are written.
        /// </summary>
        public void GerarParcelasCartao(int idLancamento, int idUsuario, SqlTransaction transacao, int diaVencimento, string tpCategoria, bool fechaConexao)
        {
            cCartoesDaVendaParcela parcela = new cCartoesDaVendaParcela(transacao ?? trasacao);
            DataTable cartao = parcela.executaQuerySql(
                "SELECT nNumParcelas, nValorLiquido, nValorLiquidoMO, dDataEmissao, dPrimeiroVcto FROM CartoesDaVenda WHERE IdLancamento = @id", false,
                new SqlParameter("@id", idLancamento));
            if (cartao.Rows.Count == 0)
                throw new Exception("Pagamento " + idLancamento + " não encontrado.");

            DataRow c = cartao.Rows[0];
            int numero = c["nNumParcelas"] == DBNull.Value ? 0 : Convert.ToInt32(c["nNumParcelas"]);
            if (numero <= 0)
                throw new Exception("Pagamento " + idLancamento + " não tem parcelas definidas.");
            decimal total = c["nValorLiquido"] == DBNull.Value ? 0 : Convert.ToDecimal(c["nValorLiquido"]);
            decimal totalMoeda = c["nValorLiquidoMO"] == DBNull.Value ? total : Convert.ToDecimal(c["nValorLiquidoMO"]);
            DateTime emissao = c["dDataEmissao"] == DBNull.Value ? DateTime.Today : Convert.ToDateTime(c["dDataEmissao"]);

            DateTime primeiro;
            if (tpCategoria == "CLI" && c["dPrimeiroVcto"] != DBNull.Value)
                primeiro = Convert.ToDateTime(c["dPrimeiroVcto"]);
            else
            {
                DateTime mes = emissao.AddMonths(1);
                int dia = diaVencimento > 0 ? Math.Min(diaVencimento, DateTime.DaysInMonth(mes.Year, mes.Month)) : mes.Day;
                primeiro = new DateTime(mes.Year, mes.Month, dia);
            }

            decimal valor = Math.Round(total / numero, 2);
            decimal valorMoeda = Math.Round(totalMoeda / numero, 2);
            for (int i = 1; i <= numero; i++)
            {
                DateTime vencimento = primeiro.AddMonths(i - 1);
                if (tpCategoria != "CLI" && diaVencimento > 0)
                    vencimento = new DateTime(vencimento.Year, vencimento.Month, Math.Min(diaVencimento, DateTime.DaysInMonth(vencimento.Year, vencimento.Month)));
                parcela.camposClean();
                parcela.addCampo("idLancamento", idLancamento);
                parcela.addCampo("nParcela", i);
                parcela.addCampo("dVencimento", vencimento.Date);
                parcela.addCampo("nValorParcela", i < numero ? valor : total - valor * (numero - 1));
                parcela.addCampo("nValorParcelaMO", i < numero ? valorMoeda : totalMoeda - valorMoeda * (numero - 1));
                parcela.addCampo("idUsuario", idUsuario);
                parcela.Insert(idUsuario);
            }
            if (fechaConexao)
                parcela.fechaTransacao();
        }
    }
}
