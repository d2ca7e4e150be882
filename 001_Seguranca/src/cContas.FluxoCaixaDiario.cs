/*
 * Writes one account row from a scale item, finds a sale's earliest open due date, runs the
 * package-group statement procedure, reads a card entry's exchange rate and installment count, and
 * builds the daily cash-flow pivot query. GerarContasEscala fills the given cContas object through
 * repeated addCampo calls, inserts it and then calls AllClean on it. The two card readers and the
 * due-date lookup each return a fallback value instead of a row when nothing usable comes back.
 * The cash-flow method joins caller strings into a single SQL text: receivables, payables, partial
 * payments and optional products become balances per due-date column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {

        /// <summary>
        /// Every item key read below (Venda, Sequencia, Escala, DataReserva, Servico, Unidade,
        /// Localizador, CentroCusto) must be present, or the Dictionary indexer throws
        /// KeyNotFoundException before anything is inserted.
        /// </summary>
        public void GerarContasEscala(cContas contas,
            cDistribuicao distribuicao,
            Dictionary<string, dynamic> item,
            decimal valorLancamento,
            int fornecedor,
            int receber,
            int tipoTitulo,
            int categoria,
            string operacao,
            int parcela,
            int contaContabil,
            int usuario)

        {
            // A zero or negative amount returns at once, so no field is added to the caller's
            // object and no row is written.
            if (valorLancamento <= 0)
                return;

            // The sale id serves as both title and sale id, and the reservation date serves as
            // both issue and due date.
            contas.addCampo("idtitulo", item["Venda"]);
            contas.addCampo("idvenda", item["Venda"]);
            contas.addCampo("idseqitens", item["Sequencia"]);
            contas.addCampo("idescala", item["Escala"]);
            contas.addCampo("idescala", item["Escala"]);
            contas.addCampo("dtemissao", item["DataReserva"]);
            contas.addCampo("dtvencimento", item["DataReserva"]);
            contas.addCampo("idmoeda", 1, true);
            contas.addCampo("vlfaturamo", valorLancamento, true);
            contas.addCampo("vltitulomo", valorLancamento, true);
            contas.addCampo("vlfatura", valorLancamento, true);
            contas.addCampo("vltitulo", valorLancamento, true);
            contas.addCampo("dsobservacao", distribuicao.Observacao, true);
            contas.addCampo("idcreddev", fornecedor, true);
            contas.addCampo("idservico", item["Servico"]);
            contas.addCampo("idunidade", item["Unidade"]);
            contas.addCampo("idempresa", item["Unidade"]);
            contas.addCampo("naberfech", 0, true);
            // In the cash-flow query below, tpconta 1 is summed as RECEBER and tpconta 2 as PAGAR.
            contas.addCampo("tpconta", receber, true);
            contas.addCampo("idtptitulo", tipoTitulo, true);
            contas.addCampo("idcategoria", categoria, true);
            contas.addCampo("dsnfautorizacao", item["Localizador"]);
            contas.addCampo("dsoperacao", operacao, true);
            // The same parcela value fills both idparcela and nrparcelas.
            contas.addCampo("idparcela", parcela, true);
            contas.addCampo("nrparcelas", parcela, true);
            contas.addCampo("idPartida", contaContabil, true);
            contas.addCampo("idcentrocusto", item["CentroCusto"]);

            // The row is inserted under the given user, and then AllClean is called on the
            // caller's object before returning.
            contas.Insert(usuario);
            contas.AllClean();

        }

        /// <summary>
        /// Returns the earliest due date among open accounts (naberfech 0) of the sale for the
        /// given creditor or debtor. financiamento must hold the Venda and idcreddev keys.
        /// </summary>
        public DateTime BuscarVencimentoReal(Dictionary<string, object> financiamento, bool fechaConexao = false)
        {
            string sql = $@"
                SELECT  top(1) con.dtvencimento 
                FROM    contas con 
                WHERE   con.idvenda     = '{escapaTextoSql(financiamento["Venda"])}'    AND	
                        con.idcreddev   = '{escapaTextoSql(financiamento["idcreddev"])}'  AND 
                        con.naberfech   = 0 
                ORDER BY con.dtvencimento asc
            ";

            var dataVencimento = executaEscalar(sql, fechaConexao);

            // Any value that ValidarData rejects gives 0001-01-01, which equals DateTime.MinValue,
            // so callers can test for that instead of null.
            if (!funcoes.ValidarData(dataVencimento.ToString()))
                return Convert.ToDateTime("0001-01-01");

            return Convert.ToDateTime(dataVencimento);
        }

        /// <summary>
        /// The four arguments are sent as SQL parameters in the order the procedure call lists
        /// them.
        /// </summary>
        public List<Dictionary<string, object>> getExtratosGruposPacotesContas(object idPacote, object idCliente, object abertoFechado, object statusPacote)
        {
            string sql = @"exec dbo.CTAS_EXTRATO_GRUPOS_PACOTES @idPacote,@idCliente,@abertoFechado,@statusPacote";
            return executaQuerySqlListObj(sql, false, new SqlParameter("@idPacote", idPacote), new SqlParameter("@idCliente", idCliente),
                new SqlParameter("@abertoFechado", abertoFechado), new SqlParameter("@statusPacote", statusPacote));
        }

        /// <summary>
        /// Builds a quoted list for IN clauses by trimming and escaping each part. For example, "1,
        /// 2" becomes '1','2', and null gives a list with one empty quoted item.
        /// </summary>
        private static string ListaSql(string valores)
        {
            return string.Join(",", (valores ?? "").Split(',').Select(v => "'" + escapaTextoSql(v.Trim()) + "'"));
        }

        /// <summary>
        /// Returns the card entry's nCambio, with isnull turning a null rate into 0. Any exception
        /// from the lookup or the cast is swallowed and 0 is returned.
        /// </summary>
        public decimal getCambioCartoesdaVenda(int idCartoesDaVenda)
        {
            decimal retorno = 0.0M;

            try
            {
                string sql = @" select top(1) isnull(nCambio,0) nCambio from cartoesdavenda where idlancamento = {0} ";

                sql = string.Format(sql, idCartoesDaVenda);

                // This is an unboxing cast, so a scalar that is not a boxed decimal throws and
                // ends in the catch with 0.
                retorno = (decimal)executaEscalar(sql, false);

                return retorno;

            }
            catch (Exception ex)
            {
                return retorno;
            }
            
        }

        /// <summary>
        /// Follows the same pattern for nNumParcelas, returning 0 when the value is null or the
        /// lookup or the int cast throws.
        /// </summary>
        public int getParcelasCartoesdaVenda(int idCartoesDaVenda)
        {
            int retorno = 0;

            try
            {
                string sql = @" select top(1) isnull(nNumParcelas,0) nCambio from cartoesdavenda where idlancamento = {0} ";

                sql = string.Format(sql, idCartoesDaVenda);

                retorno = (int)executaEscalar(sql, false);

                return retorno;

            }
            catch (Exception ex)
            {
                return retorno;
            }

        }

        /// <summary>
        /// Returns one row per open state, person, currency, title type and class (RECEBER, PAGAR
        /// or PRODUTOS), with one amount column per due date named in periodoPivot.
        /// </summary>
        public List<Dictionary<string, object>> selectTitulosAbertosFluxoDeCaixaDiario(string periodoInicial, string periodoFinal, string qualPeriodo, string tpTitulo, string idUnidade, string periodoPivot, bool imprimeProdutos = false)
        {
            // The dates are concatenated into the filter, so single quotes are doubled first, and
            // the two id lists are turned into quoted IN lists.
            periodoInicial = periodoInicial?.Replace("'", "''");
            periodoFinal = periodoFinal?.Replace("'", "''");
            tpTitulo = ListaSql(tpTitulo);
            idUnidade = ListaSql(idUnidade);

            // qualPeriodo "0" filters on issue date, and any other value filters on due date. Both
            // bounds are inclusive.
            string filtroDataPeriodo = qualPeriodo == "0" ? " and dtemissao >= '" + periodoInicial + "' and dtemissao <= '" + periodoFinal + "' " : " and dtvencimento >= '" + periodoInicial + "' and dtvencimento <= '" + periodoFinal + "' ";

            // Product balances come from VendaPax rows whose nStatusFornecedor is not 1. Each row
            // is net minus prepayment divided by pax, minus paid and partial amounts, and a
            // positive group sum is negated, so 120.00 becomes -120.00.
            var extraPDV = @"
        union --PRODUTOS
			select 
                0 naberfech,
				dtvencimento,
				idfornecedor idpessoa,
				0 idtptitulo,
				idmoeda,
				case when
					SUM(t.vltitulo) > 0 then
					SUM(t.vltitulo)*-1  else
					SUM(t.vltitulo)
				end vltitulo, 
				0 vlpago,

				'PRODUTOS' TC
	
			from (
					select vi.idmoedacob as idmoeda,
					mo.dsNome as nomemoeda,
					case 
						when vi.DVENCIMENTOFORNECEDOR is null
						then vi.ddataemissaoitem 
					else vi.DVENCIMENTOFORNECEDOR end dtvencimento,
					vi.idfornecedor ,
					pe.dsrazao,
					cast((((ntotalnetCOB-NVALORPREPAGTOCOB)/npax)-vlpagocob-vlparcialcob) as numeric(15,2))  as vltitulo
				from VendaPax vp
					join VendaItens vi on vi.IDVENDA = vp.idVenda and vi.IDSEQITENS = vp.idSeqItens
					left outer join pessoas pe on pe.idPessoa = vi.IDFORNECEDOR
					left outer join Moedas mo on mo.IdMoeda = vi.IDMOEDACOB
				where vp.nStatusFornecedor <> 1
			) as t
				where vltitulo <> 0			
			" + filtroDataPeriodo + @"
				group by idmoeda,nomemoeda, dtvencimento,idfornecedor,dsrazao ";

            // Receivable titles are summed as positive and payable titles as negative, and vlsaldo
            // is vltitulo minus vlpago. Partial payment rows carry naberfech 1, so they group
            // apart from their titles. For example, 300 received on a receivable forms its own row
            // with a saldo of -300. periodoPivot is inserted verbatim in both the select list and
            // the PIVOT IN clause.
            var sqlDinamyc = $@"
            
            select 
			naberfech,
		    p.idpessoa, 
		    pe.dsrazao CredDev,
		    p.idmoeda,
		     mo.dsSimbolo Sigla,
			 mo.cultureinfo,
		    mo.dsNome Moeda,
		    tp.dstipotitulo TipoTitulo,
			TC,
                { periodoPivot }
	
    FROM
	    (
		    select
			ls.naberfech,
			ls.dtvencimento,
			ls.idpessoa,
			ls.idtptitulo,
			ls.idmoeda,
			ls.TC,
		    sum(ls.vltitulo - ls.vlpago) as vlsaldo                
            from (

-- fazer separado o que tem a receber e pagar em duas linhas.. --- a receber
				select 
                    ct.naberfech,
					ct.dtvencimento, 
					idcreddev idpessoa, 
					idtptitulo,
					ct.idmoeda, 
					case ct.tpconta when 1 then	
					sum(vltitulomo)  
					ELSE SUM(vltitulomo) * -1
					END  vltitulo,
                    0 vlpago,
					case ct.tpconta when 1 then	'RECEBER'
					ELSE	'PAGAR'
					end as TC
				from contas ct
                    left outer join tipotitulo t on t.idtipotitulo = ct.idtptitulo				
					where ct.tpconta=1 
                                and ct.idtptitulo IN ({tpTitulo})
								and ct.idunidade IN ({idUnidade})
					    and naberfech = 0 
								 {filtroDataPeriodo}

						group by ct.naberfech, idcreddev, idtptitulo, ct.idmoeda, ct.dtvencimento, ct.tpconta            

                union  --- a pagar
                select 
                    ct.naberfech,
					ct.dtvencimento, 
					idcreddev idpessoa, 
					idtptitulo,
					ct.idmoeda, 
					case ct.tpconta when 1 then	
					sum(vltitulomo)  
					ELSE SUM(vltitulomo) * -1
					END AS vltitulo,
                    0 vlpago, 
					case ct.tpconta when 1 then	'RECEBER'
					ELSE 'PAGAR'
					end as TC
				from contas ct
                left outer join tipotitulo t on t.idtipotitulo = ct.idtptitulo
					where ct.tpconta=2
                                and ct.idtptitulo IN ({tpTitulo})
								and ct.idunidade IN ({idUnidade})
					    and naberfech = 0 
								 {filtroDataPeriodo}

						group by ct.naberfech, idcreddev, idtptitulo, ct.idmoeda, ct.dtvencimento, ct.tpconta       		 
			
			UNION ALL
			--PAGAMENTOS PARCIAIS
						select 
					    1 naberfech,
						ct.dtvencimento,idcreddev idpessoa,
							idtptitulo,
							ct.idmoeda, 
							0 vltitulo, 
							case ct.tpconta when 1 then	
							sum(nvalormo) 
							else
							sum(nvalormo) *-1 end
							as vlpago,
							case 
						  ct.tpconta when 1 then	'RECEBER'
								ELSE	'PAGAR'
								end as 
						 TC
							from pagamentos pg
							join contas ct on ct.idconta = pg.idconta 
					  left outer join tipotitulo t on t.idtipotitulo = ct.idtptitulo		
							where ct.idtptitulo IN ({tpTitulo})
								and ct.idunidade IN ({idUnidade})
								 and naberfech=0 
								 {filtroDataPeriodo}

								group by ct.naberfech, idcreddev, idtptitulo, ct.idmoeda, dtvencimento, ct.tpconta
		
			 {(!imprimeProdutos ? "" : extraPDV) }		 
			            ) as ls

		                 group by			ls.naberfech, ls.dtvencimento,ls.idpessoa, ls.idtptitulo, ls.idmoeda, ls.TC


	                ) as t
	
	                PIVOT
	                ( 
		                sum(vlsaldo) for dtvencimento 
		                in({ periodoPivot })

	                ) AS p

	                left outer join pessoas pe on pe.idpessoa= p.idpessoa
	                left outer join Moedas mo on mo.IdMoeda = p.idmoeda
	                left outer join tipotitulo tp on tp.idtipotitulo = p.idtptitulo
	                order by p.idmoeda, TC, pe.dsRazao  ";

            // Rows come back ordered by currency, then class, then creditor or debtor name.
            return executaQuerySqlListDynamic(sqlDinamyc, true, false);
        }
    }
}
