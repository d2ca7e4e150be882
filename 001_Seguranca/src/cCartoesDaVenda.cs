using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// The payments of a sale (table cartoesdavenda): cards, deposits, PIX... each with its
    /// operator (IdOperadora) or own account (idContaContabil). tpConta tells who receives it:
    /// 1 the agency, 2 the supplier directly, 3 the supplier through the agency's card operator.
    /// juros above 1 is interest charged within nValorCartao (0 or 1: none).
    /// </summary>
    public class cCartoesDaVenda : cGeradorSql
    {
        public cCartoesDaVenda() : base("cartoesdavenda") { }
        public cCartoesDaVenda(SqlTransaction ttransacao) : base("cartoesdavenda")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #region Atributos

        [Atributo(IsPk = true)]
        public int IdLancamento { get; set; }
        public int IdVenda { get; set; }
        [Atributo(IsFk = true)]
        public int IdOperadora { get; set; }
        [Atributo(IsFk = true)]
        public int idContaContabil { get; set; }
        [Atributo(IsFk = true)]
        public int idAgrupamentoPagamento { get; set; }
        public int idMoeda { get; set; }
        public decimal nCambio { get; set; }
        public int tpConta { get; set; }
        /// <summary>"C" credit card, "D" debit...</summary>
        public string dsTipo { get; set; }
        public int nNumParcelas { get; set; }
        public decimal nTaxaCC { get; set; }
        public decimal nTaxaAntecip { get; set; }
        public decimal nValorCartao { get; set; }
        public decimal nValorCartaoMO { get; set; }
        public decimal nValorLiquido { get; set; }
        public decimal nValorLiquidoMO { get; set; }
        public decimal juros { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime dPrimeiroVcto { get; set; }
        public string dsAutorizacao { get; set; }
        public string nNumeroCartao { get; set; }
        public string dsnome { get; set; }
        public string dscpfcnpj { get; set; }
        public string dsemail { get; set; }
        public string localizador { get; set; }
        public string Operacao { get; set; }
        public int idUsuario { get; set; }
        [Atributo(IsFk = true)]
        public int idReservaAfiliados { get; set; }
        [Atributo(IsFk = true)]
        public int idPagamentoAfiliados { get; set; }

        #endregion

        /// <summary>
        /// The sale's payments with their grouping category (tpCategoria), the operator's name and
        /// its financial parameters for the sale's unit (idParametro, idadmcc, flcontabiliza);
        /// tpRelacionamento is "pessoas" when an operator receives the payment, "contas" for an own account.
        /// </summary>
        public DataTable getDadosCartoesVenda(int idVenda, bool fechaConexao)
        {
            string sql = @"SELECT cv.*, ap.tpCategoria, ap.dsAgrupamento, op.dsRazao,
                                  CASE WHEN cv.IdOperadora IS NULL THEN 'contas' ELSE 'pessoas' END AS tpRelacionamento,
                                  pf.idparametrofinanceiro AS idParametro, pf.idadmcc, pf.flcontabiliza
                           FROM cartoesdavenda cv
                                JOIN vendames vm ON vm.idVenda = cv.IdVenda
                                LEFT JOIN agrupamentopagamento ap ON ap.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
                                LEFT JOIN pessoas op ON op.idPessoa = cv.IdOperadora
                                LEFT JOIN parametroscontabeis_financeira pf ON pf.idpessoa = cv.IdOperadora AND pf.idempresa = vm.idEmpresa
                           WHERE cv.IdVenda = @venda
                           ORDER BY cv.IdLancamento";
            return executaQuerySql(sql, fechaConexao, new SqlParameter("@venda", idVenda));
        }

        /// <summary>
        /// The sale's payment totals in one row: totalPgtos (received by the agency, tpConta 1 and
        /// 3, without interest), TotalReceber (the same with interest), TotalJuros (interest above 1),
        /// diretoFornecedor (tpConta 2), operFornecedorLoja (tpConta 3) and totalFornecedor (2 + 3).
        /// </summary>
        public DataTable ValorTotalPgto(int idVenda)
        {
            string sql = @"SELECT ISNULL(SUM(CASE WHEN tpConta IN (1, 3) THEN nValorCartao ELSE 0 END), 0)
                                  - ISNULL(SUM(CASE WHEN tpConta IN (1, 3) AND juros > 1 THEN juros ELSE 0 END), 0) AS totalPgtos,
                                  ISNULL(SUM(CASE WHEN tpConta IN (1, 3) THEN nValorCartao ELSE 0 END), 0) AS TotalReceber,
                                  ISNULL(SUM(CASE WHEN tpConta IN (1, 3) AND juros > 1 THEN juros ELSE 0 END), 0) AS TotalJuros,
                                  ISNULL(SUM(CASE WHEN tpConta = 2 THEN nValorCartao ELSE 0 END), 0) AS diretoFornecedor,
                                  ISNULL(SUM(CASE WHEN tpConta = 3 THEN nValorCartao ELSE 0 END), 0) AS operFornecedorLoja,
                                  ISNULL(SUM(CASE WHEN tpConta IN (2, 3) THEN nValorCartao ELSE 0 END), 0) AS totalFornecedor
                           FROM cartoesdavenda WHERE IdVenda = @venda";
            return executaQuerySql(sql, false, new SqlParameter("@venda", idVenda));
        }

        /// <summary>Total the agency receives at once (a single instalment).</summary>
        public decimal PagamentoAvista(int idVenda)
        {
            return total("ISNULL(nNumParcelas, 1) <= 1", idVenda);
        }

        /// <summary>Total the agency receives in instalments.</summary>
        public decimal PagamentoParcelado(int idVenda)
        {
            return total("ISNULL(nNumParcelas, 1) > 1", idVenda);
        }

        private decimal total(string condicao, int idVenda)
        {
            object valor = executaEscalar("SELECT ISNULL(SUM(nValorCartao), 0) FROM cartoesdavenda WHERE IdVenda = @venda AND tpConta IN (1, 3) AND " + condicao,
                false, new SqlParameter("@venda", idVenda));
            return Convert.ToDecimal(valor);
        }

        /// <summary>
        /// Ids (comma separated) of the sale's payments not yet conferred whose grouping confers
        /// them automatically (agrupamentopagamento.flconferenciaautomatica 1).
        /// </summary>
        public string ListaPagamentoConferenciaAuto(int idVenda)
        {
            return ids(@"SELECT cv.IdLancamento FROM cartoesdavenda cv JOIN agrupamentopagamento ap ON ap.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
                         WHERE cv.IdVenda = @venda AND cv.dDataConferencia IS NULL AND ap.flconferenciaautomatica = 1 ORDER BY cv.IdLancamento", idVenda);
        }

        /// <summary>Ids (comma separated) of the sale's payments still not conferred.</summary>
        public string ListaPagamentoSemConferencia(int idVenda)
        {
            return ids("SELECT IdLancamento FROM cartoesdavenda WHERE IdVenda = @venda AND dDataConferencia IS NULL ORDER BY IdLancamento", idVenda);
        }

        private string ids(string sql, int idVenda)
        {
            return string.Join(",", executaQuerySql(sql, false, new SqlParameter("@venda", idVenda)).Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])));
        }

        /// <summary>
        /// Recomputes the sale's payments: those in idMoeda (a foreign currency) take the rate
        /// nCambio (local value = value in the currency × rate); every payment's net value is its
        /// value less the card fee (nTaxaCC %) and the anticipation fee (nTaxaAntecip % of what is
        /// left).
        /// </summary>
        public void recalcularValores(int idVenda, int idMoeda, decimal nCambio, int idUsuario)
        {
            DataTable dt = executaQuerySql("SELECT IdLancamento, idMoeda, nValorCartao, nValorCartaoMO, nTaxaCC, nTaxaAntecip FROM cartoesdavenda WHERE IdVenda = @venda",
                false, new SqlParameter("@venda", idVenda));
            foreach (DataRow dr in dt.Rows)
            {
                decimal valor = valorDecimal(dr["nValorCartao"]);
                decimal valorMO = valorDecimal(dr["nValorCartaoMO"]);
                decimal cambio = 0;
                if (idMoeda > 1 && nCambio > 0 && Convert.ToInt32(dr["idMoeda"] == DBNull.Value ? 0 : dr["idMoeda"]) == idMoeda)
                {
                    cambio = nCambio;
                    valor = Math.Round(valorMO * nCambio, 2);
                }
                else if (valorMO == 0)
                    valorMO = valor;
                AllClean();
                addCampo("nValorCartao", valor);
                addCampo("nValorCartaoMO", valorMO);
                addCampo("nValorLiquido", liquido(valor, dr));
                addCampo("nValorLiquidoMO", liquido(valorMO, dr));
                if (cambio > 0)
                    addCampo("nCambio", cambio);
                addWhere("IdLancamento", dr["IdLancamento"]);
                Update(idUsuario);
            }
            AllClean();
        }

        private static decimal liquido(decimal valor, DataRow dr)
        {
            decimal taxa = Math.Round(valor * valorDecimal(dr["nTaxaCC"]) / 100, 2);
            decimal antecipacao = Math.Round((valor - taxa) * valorDecimal(dr["nTaxaAntecip"]) / 100, 2);
            return valor - taxa - antecipacao;
        }

        private static decimal valorDecimal(object valor)
        {
            return valor == null || valor == DBNull.Value ? 0 : Convert.ToDecimal(valor);
        }

        /// <summary>PagSeguro orders already paid (status PAID) whose payment is not yet in a sale.</summary>
        public List<Dictionary<string, object>> SelecionaPedidosPagosPagSeguro()
        {
            return executaQuerySql("SELECT id, reference, status, valorPagamento FROM pagamentosPixPagSeguro WHERE status = 'PAID' AND (idLancamento IS NULL OR idLancamento = 0) ORDER BY id", true)
                .Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? null : r[c]))
                .ToList();
        }
    }
}
