/*
 * Records how the card payments of a sale, the CartoesDaVenda entries keyed by IdLancamento, are
 * split across the sale's items in VendaItens. Each PagamentosDistribuidos row is one slice:
 * payment, item, sale and amount. The queries compare slices with the card amount, list items with
 * what has already been distributed to them, and find payments not yet fully split. Callers pass
 * fechaConexao straight through as the base query helper's second argument.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cPagamentosDistribuidos : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int Id { get; set; }
        public int Item { get; set; }
        /// <summary>
        /// Pagamento holds the card entry's IdLancamento, as the joins on cd.IdLancamento show;
        /// Item holds VendaItens.IDITEM.
        /// </summary>
        public int Pagamento { get; set; }
        public decimal Valor { get; set; }
        public int Venda { get; set; }

        public cPagamentosDistribuidos() : base("PagamentosDistribuidos", null, "") { }
        public cPagamentosDistribuidos(SqlTransaction ttransacao) : base("PagamentosDistribuidos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        public List<Dictionary<string, object>> BuscaPagamentoDistribuido(int pagamento, Boolean fechaConexao = false)
        {
            // Returns one row per card payment with its amount and the sum of its slices. With no
            // slices, the LEFT JOIN leaves Pagamento null and COALESCE gives 0. Example: a card of
            // 1000 split into 300 and 200 gives totalDistribuido 500.
            string sql = string.Format(@"
                SELECT	pd.Pagamento, 
                        cd.dsAutorizacao autorizacao,
				        cd.nvalorcartao valorPagamento, 
				        COALESCE(SUM(pd.Valor), 0) totalDistribuido
                FROM	CartoesDaVenda cd
				        LEFT JOIN	PagamentosDistribuidos	pd	ON	pd.Pagamento	= cd.IdLancamento
                WHERE	cd.IdLancamento = {0}
                GROUP BY	pd.Pagamento, cd.dsAutorizacao, cd.nvalorcartao  
            ", pagamento);
            return executaQuerySqlListDynamic(sql, fechaConexao, false);
        }
        public List<Dictionary<string, object>> BuscaPagamentoDistribuidoPorItem(int voucher, int pagamento, Boolean fechaConexao = false)
        {
            // The placeholders are filled as {0} = pagamento and {1} = voucher, the reverse of the
            // argument order. The WHERE clause tests pd columns, so items with no slice for this
            // payment drop out and the result is empty. GROUP BY sums that payment's slices on the
            // item.
            string sql = string.Format(@"
                SELECT  pd.Pagamento,
				        vi.IDITEM Voucher, 
				        vi.idvenda Venda,       
				        COALESCE(SUM(valor), 0) DistribuidoPorPagamento
                FROM	VendaItens                          vi				
				        LEFT JOIN	PagamentosDistribuidos  pd ON   pd.Item         = vi.IDITEM
				        LEFT JOIN	CartoesDaVenda          cd ON   cd.IdLancamento = pd.Pagamento
                WHERE	pd.Pagamento    = {0} AND
                        pd.item      = {1}
                GROUP BY pd.Pagamento, vi.IDITEM, vi.idvenda
                ORDER BY vi.IDITEM; 
            ", pagamento, voucher);

            return executaQuerySqlListDynamic(sql, fechaConexao, false);
        }

        public List<Dictionary<string, object>> ListarItensPagamentosDistribuidos(int venda, int pagamento, Boolean fechaConexao = false)
        {

            // The parameter holds "0" as seeded, so every item is listed until a status list is set.
            string status = "0";
            // The status list is read before any SQL is built; the using block disposes the
            // parameter object once the value has been taken.
            using (cParametros parametros = new cParametros())
            {

                parametros.addWhere("nmparametro", "statusservicoscancelados");
                parametros.Carregar();
                status = parametros.getValorAsString("vlparametro");

            }
            // {0} is the payment and {1} the sale. TotalItem is the item total minus the amount
            // paid directly, e.g. 1000 - 200 = 800. TotalDistribuido sums slices from every
            // payment, while TotalPagamentoPorItem sums only this payment's slices. Fatura and
            // Pagamento come from the item's RECEBERFATURADO or RECEBEREXTRA bills, and
            // ValorAdicionado is a constant 0 column.
            string sql = string.Format(@"
                SELECT	vi.IDSEQITENS Item, 
                        vi.IDITEM Voucher, 
                        vi.idvenda Venda,  
                        s.dsnome Servico, 
                        vi.tipovenda TipoVenda, 
                        vi.ntotalitem - vi.NPAGODIRETO TotalItem,
				        (SELECT	COALESCE(SUM(valor), 0 ) FROM	PagamentosDistribuidos WHERE	item = vi.iditem) TotalDistribuido,
				        (SELECT	COALESCE(SUM(valor), 0 ) FROM	PagamentosDistribuidos WHERE	item = vi.iditem AND	Pagamento = {0}) TotalPagamentoPorItem,
                        (   SELECT	TOP(1) nrfatura	
                            FROM	contas 
                            WHERE	idvenda     = vi.idvenda    AND	
                                    idseqitens  = vi.IDSEQITENS AND	
                                    dsoperacao IN	('RECEBERFATURADO', 'RECEBEREXTRA')  AND    
                                    nrfatura IS NOT NULL
                        ) Fatura,
				        (
                            SELECT	COALESCE(SUM(p.nvalor), 0) 
				        	FROM    Pagamentos p
				        			JOIN    contas	c ON    c.idconta = p.idconta
				        	WHERE 	c.idvenda 		= vi.IDVENDA    AND
				        					c.idseqitens	= vi.IDSEQITENS AND
				        					c.dsoperacao IN	('RECEBERFATURADO', 'RECEBEREXTRA')
				        ) Pagamento,
				        0 ValorAdicionado,                        
				    vi.nimportadorvenda Localizador, 
				    p.dsrazao Emissor
                FROM	VendaItens  vi				
				        JOIN        servicos                 s ON   s.idservico     = vi.idservico
                        JOIN        pessoas                  p ON   p.idpessoa      = vi.idEmissorItem
				        LEFT JOIN	PagamentosDistribuidos  pd ON   pd.Item         = vi.IDITEM
				        LEFT JOIN	CartoesDaVenda          cd ON   cd.IdLancamento = pd.Pagamento                        
                WHERE	vi.idvenda = {1}  ", pagamento, venda);

            if (status != "0")
            {
                // The status value is written into the NOT IN list as it stands, so it must hold
                // comma-separated status ids. It is appended before GROUP BY because the WHERE
                // clause has to come first.
                sql = sql + " and (vi.IDSTATUSSERVICO NOT IN (" + status + "))";
            }
            // The joins to slices and card entries repeat an item once per slice. Grouping by
            // every plain selected column folds those copies back into one row per item; the
            // subqueries are unaffected.
            sql += @"   GROUP BY vi.IDSEQITENS, vi.IDITEM, vi.idvenda,  s.dsnome, vi.tipovenda, vi.ntotalitem, vi.NPAGODIRETO, vi.nimportadorvenda,p.dsrazao 
                ORDER BY vi.IDITEM 
            ";
            return executaQuerySqlListDynamic(sql, fechaConexao, false);
        }

        public List<Dictionary<string, object>> BuscarPagamentosFaltandoDistribuicao(int venda, Boolean fechaConexao = true)
        {
            // Lists the sale's card payments whose slices add up to less than the card amount, or
            // that have no slices. Example: a card of 500 with slices of 300 is listed with Valor
            // 300, but with slices of 500 it is not. The IS NULL test is needed because comparing
            // against a missing sum never passes the WHERE.
            string sql = string.Format(@"
                SELECT	cd.IdLancamento, cd.nValorCartao, COALESCE(pd.Valor, 0) Valor
                FROM	CartoesDaVenda		cd	
				        LEFT JOIN	(SELECT Pagamento, SUM(Valor) valor
						             FROM	PagamentosDistribuidos
						             WHERE	Venda	= {0}
								     GROUP BY Pagamento) pd ON	cd.IDLANCAMENTO = pd.Pagamento
				
                WHERE   cd.idVenda          = {1}   AND
				        (cd.nValorCartao	> pd.Valor or  pd.Valor is null );
                ", venda, venda);

            return executaQuerySqlListDynamic(sql, fechaConexao, false);
        }

        public List<Dictionary<string, object>> CarregarPagamentosDistribuidos(int Pagamento, Boolean FechaConexao = false)
        {
            // The inner join to vendaitens drops slices whose item row is gone, and adds that
            // item's NPAGOCCCREDITO to each slice.
            string sql = string.Format(@"
                SELECT  Id,
				        Pagamento,
				        Venda,
				        Item,
				        Valor,
				        NPAGOCCCREDITO
                FROM	PagamentosDistribuidos pd
                        JOIN	vendaitens  vi ON vi.iditem = pd.Item
                WHERE	pagamento = {0}
            ", Pagamento);

            return executaQuerySqlListDynamic(sql, FechaConexao, false);
        }
        /// <summary>
        /// The filter uses this.Pagamento from the instance and the item argument.
        /// </summary>
        public List<Dictionary<string, object>> CarregarPagamentoDistribuidoPorItems(int item, Boolean FechaConexao = false)
        {
            // The join to CartoesDaVenda keeps only slices whose card entry still exists. If
            // Pagamento was never set, it is 0.
            string sql = string.Format(@"
                SELECT  pd.Id,
				        pd.Pagamento,
				        pd.Venda,
				        pd.Item,
				        pd.Valor
                FROM	PagamentosDistribuidos pd
                        JOIN    CartoesDaVenda cd ON cd.IdLancamento = pd.Pagamento
                WHERE	pd.Pagamento = {0} AND
                        pd.Item = {1}
            ", this.Pagamento, item);

            return executaQuerySqlListDynamic(sql, FechaConexao, false);
        }

        public List<Dictionary<string, object>> BuscarPagamentosDistribuidoDoItem(int item, Boolean fechaconexao = false)
        {

            // Sums the item's slices and joins the card authorization codes with ' / '. STUFF
            // removes the first three characters, the leading separator, so codes A1 and B2 become
            // 'A1 / B2'. A code appears once per slice, and with no slices both columns are NULL.
            string sql = string.Format(@"
                    SELECT 	SUM(pd.valor) Valor,
				            STUFF(
						        (							 
									    SELECT 	' / ' + cd.dsAutorizacao
									    FROM 	PagamentosDistribuidos  pdd
									    JOIN	CartoesDaVenda 			cd	ON	cd.IdLancamento = pdd.Pagamento
									    WHERE	pdd.item    = {0}	AND
											    cd.dsAutorizacao IS NOT NULL
									    FOR XML PATH('')
						         )	,1, 3, ''
						      ) Autorizacao
                    FROM    PagamentosDistribuidos 	pd
				            JOIN	CartoesDaVenda 		cd	ON	cd.IdLancamento = pd.Pagamento
                    WHERE	pd.item	= {1} ", item, item);

            return executaQuerySqlListDynamic(sql, fechaconexao, false);
        }
    }

}
