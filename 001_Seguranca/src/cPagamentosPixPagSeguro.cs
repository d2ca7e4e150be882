/*
 * Stores and reads the payment links of a sale in pagamentosPixPagSeguro. Each link has a
 * reference, status, amounts, link, validity date, and a payment type column that separates PIX
 * rows from the others. Reads go by the row id or by the sale id, and one method works out the
 * discount given on PIX links that are already paid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Seguranca;


namespace Seguranca
{
    public class cPagamentosPixPagSeguro : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int id { get; set; }
        public string status { get; set; }
        public int idLancamento { get; set; }
        public DateTime dataCriacao { get; set; }
        public cPagamentosPixPagSeguro() : base("pagamentosPixPagSeguro", null, "") { }
        public cPagamentosPixPagSeguro(SqlTransaction ttransacao) : base("pagamentosPixPagSeguro")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable buscaIDPagamento(int id)
        {
            // The left join adds the client's person type as tipoPessoa, which stays null when the
            // row has no matching client. dtValidadeLink is returned twice, the second time as
            // DataValidade.
            string sql = string.Format(@"
SELECT id
      ,reference
      ,status
      ,idUsuario
      ,idLancamento
      ,valorPagamento
      ,referenceQrCode
      ,dataCriacao
      ,IP
      ,localizacao
      ,geolocalizacao
      ,horaAceite
      ,nomeCliente
      ,cpf
      ,idVenda
      ,maxParcelasCC
      ,maxParcelasSJurosCC
      ,Link
      ,dtValidadeLink
      ,pix.dsEmail
      ,valorBase
      ,pix.idCliente
	  ,p.tppessoa tipoPessoa
      ,pix.nacionalidade
      ,pix.dtValidadeLink DataValidade
      ,pix.perDescontoPix
  FROM dbo.pagamentosPixPagSeguro pix
  LEFT OUTER JOIN PESSOAS P ON P.idPessoa = pix.idCliente
  where id = {0}", id);
            return this.executaQuerySql(sql, true);
        }

        public Decimal BuscarDescontoLinkPagamentos(int venda, Boolean fechaConexao = true)
        {
            // The discount is the base amounts minus the paid amounts of the sale's PAGO PIX rows,
            // e.g. 1000 - 950 = 50. ISNULL gives 0 when there are no such rows.
            string sql = String.Format(@"
                SELECT 	ISNULL(SUM(valorBase) - SUM(valorPagamento), 0) ValorDesconto
                FROM    pagamentosPixPagSeguro
                WHERE	idVenda 		= {0}		AND
				        Status			= 'PAGO'    AND
				        tipoPagamento   = 'PIX'
            ", venda);
            string sql1 = String.Format(@"
                SELECT 	valorBase, valorPagamento, id
                FROM    pagamentosPixPagSeguro
                WHERE	idVenda 		= {0}		AND
				        Status			= 'PAGO'    AND
				        tipoPagamento   = 'PIX'

            ", venda);
            this.executaQuerySqlListDynamic(sql1, fechaConexao, false);

            return Convert.ToDecimal(this.executaEscalar(sql, fechaConexao));
        }

        /// <summary>
        /// The string id goes through Convert.ToInt64, so text that is not a whole number throws
        /// before any query runs.
        /// </summary>
        public List<Dictionary<string, object>> selecionaPagamentosPorID(string id)
        {

            string sql = "";
            sql = @"
                SELECT  id,
                        tipoPagamento,
                        ambientePagamento,
                        reference,
                        status,
                        idUsuario,
                        idLancamento,
                        valorPagamento,
                        referenceQrCode,
                        dataCriacao,
                        IP,
                        localizacao,
                        geolocalizacao,
                        horaAceite,
                        nomeCliente,
                        cpf,
                        idVenda
                FROM    pagamentosPixPagSeguro
                WHERE   id = " + Convert.ToInt64(id);

            return this.executaQuerySqlListDynamic(sql, false, false);
        }

        /// <summary>
        /// The argument is compared with idvenda, so this lists every link of a sale rather than
        /// one link by its own id.
        /// </summary>
        public List<Dictionary<String, object>> CarregarLinkPagamentos(int id, bool fechaConexao = true)
        {
            String sql = String.Format(@"
                SELECT  id,
                        idLancamento,
                        valorPagamento,
                        perDescontoPix,
                        tipoPagamento,
                        Link,
                        status,
                        nacionalidade,
                        dtValidadeLink
                FROM    pagamentosPixPagSeguro

                WHERE   idvenda = {0}", id);
            return this.executaQuerySqlListDynamic(sql, fechaConexao, false);

        }
    }
}
