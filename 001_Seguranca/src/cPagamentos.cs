/*
 * Queries payments in Pagamentos against bills in contas and card entries in CartoesDaVenda,
 * mostly to learn a balance or whether a payment already exists. The check methods select the
 * first matching id through TOP(1), so they yield an id when a match exists. The multi-payment
 * batch is handed to a stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cPagamentos : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idparametro { get; set; }
        public string dsparametro { get; set; }
        public string nmparametro { get; set; }
        public string vlparametro { get; set; }

        public cPagamentos() : base("pagamentos", null, "") { }
        public cPagamentos(SqlTransaction ttransacao) : base("pagamentos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Open balance of a bill: its title value minus the sum of its payments, for example 500
        /// minus 200 gives 300. A bill with no payment gives its whole title value.
        /// </summary>
        public decimal getValorTotalPagamentos(string idconta)
        {
            // The LEFT JOIN keeps a bill that has no payments, and GROUP BY vltitulo folds all of
            // a bill's payments into one row.
            string sql = @"select (c.vltitulo - isnull(sum(p.nvalor), 0))  as valor
                            from contas c
                            left join Pagamentos p on p.idconta = c.idconta
                            where c.idconta = " + Convert.ToInt64(idconta) + @" 
                            group by c.vltitulo;";
            return Convert.ToDecimal(this.executaEscalar(sql, false));
        }

        public int verificaPagamentoEfetuadoPorFatura(int fatura)
        {
            // Gives the fatura number back when any bill of that fatura has at least one payment;
            // the inner join drops bills without payments.
            string sql = string.Format(@"select top(1) c.idFatComissao 
                             from contas c
                             join Pagamentos p on p.idconta = c.idconta
                             where c.idFatComissao = {0};", fatura);

            return Convert.ToInt32(this.executaEscalar(sql, false));
        }

        public int verificaPagamentoCreditos(string idpagamento)
        {
            // Yields the payment id when a CartoesDaVenda row points to it.
            string sql = @"select top(1) cdv.idpagamento 
                            from CartoesDaVenda cdv
                            where cdv.idpagamento = " + Convert.ToInt64(idpagamento) + ";";

            return Convert.ToInt32(this.executaEscalar(sql, false));
        }

        public int verificaPagamentoCreditosPorIdConta(int idconta)
        {
            // Looks through every payment of the bill and yields the first one that a card entry
            // references.
            string sql = string.Format(@"select top(1) cdv.idpagamento 
                            from CartoesDaVenda cdv
                            join pagamentos p on p.idpagamento = cdv.idpagamento
                            where p.idconta = {0};", idconta);

            return Convert.ToInt32(this.executaEscalar(sql, false));
        }

        public List<Dictionary<string, object>> api_PagamentosMultiPag(int idLote, DateTime DataPagamento)
        {
            // The date goes to the procedure as yyyy-MM-dd text, so the time of day is dropped.
            string DataPag = DataPagamento.ToString("yyyy-MM-dd");
            string sql = string.Format($@" EXEC [dbo].[api_PagamentosMultiPag] 
                  @idLote = {idLote}, 
                  @DataPagamento = '{DataPag}' ");
            return this.executaQuerySqlListDynamic(sql, true, false);
        }
    }
}
