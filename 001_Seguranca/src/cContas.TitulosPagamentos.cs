/*
 * Reads payable and receivable titles and their payment totals for cContas, building SQL text
 * inline and passing it to executaQuerySql or executaEscalar, both inherited from cGeradorSql.
 * String arguments go through escapaTextoSql before they are placed between quotes in the SQL,
 * while integer arguments are formatted in directly. Most payment-total methods follow one
 * pattern. They sum Pagamentos joined to contas for a filter, and if that sum is zero they look
 * for an nrfatura on the matching contas rows. When an invoice number exists they return 1, so a
 * caller can tell an invoiced but unpaid title from one with nothing on it. The boolean passed to
 * the executor is either the caller's fechaconexao flag or a fixed value, depending on the method.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Web.Script.Serialization;

namespace Seguranca
{
    public partial class cContas:cGeradorSql
    {
        /// <summary>
        /// Doubles every single quote so the value stays one literal once it is wrapped in quotes
        /// in the SQL text. For example, O'Brien becomes O''Brien. Convert.ToString turns a null
        /// argument into an empty string.
        /// </summary>
        private static string escapaTextoSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Returns the contas rows for idconta, enriched through left joins. A missing person,
        /// unit, account or sale gives nulls instead of dropping the row. The unit's
        /// parametroscontabeis supply the cash, interest and discount accounts.
        /// </summary>
        public DataTable getTituloByIDConta(string idconta, bool fechaconexao=true)
        {
            DataTable dt = new DataTable();
            // vlpago sums every Pagamentos.nvalor of the account, and saldo is vltitulo minus that
            // sum. For example, a title of 500 with payments of 200 and 100 gives vlpago 300 and
            // saldo 200. The Mo variants use nvalor and vltitulo when idmoeda is 1, and nvalorMO
            // and vltituloMO otherwise. The contarec columns come from the payment with the
            // highest idpagamento. Dates use style 105 (dd-mm-yyyy), and dtcompetencia falls back
            // to dtvencimento when it is null.
            string sql = @"			SELECT contas.idcreddev as idpessoa,
			                        contas.idseqitens,
			                        contas.idcategoria,
                                    VendaMes.nsistema,
									CASE tpconta
										WHEN 1 THEN 'receber'
										ELSE 'pagar'
									END AS dstpconta,
                                    case when contas.idvenda > 0 then 
									    VendaMes.idpacote 
								    else
									    contas.idservico 
									end as idpacote,
									contas.*,
									GETDATE() AS dtdehoje,
									unidades.nmunidade,
									pessoas.dsRazao,
                                    pessoas.idPessoa idpessoa,
									tipotitulo.dstipotitulo,
									contascontabeis.dscodcontabil,
									contascontabeis.nmcontacontabil,
									ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) AS vlpago,
									contas.vltitulo - ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) AS saldo,
	                               (select top(1) ctb.idmoeda from pagamentos 
									 join contascontabeis ctb on ctb.idcontacontabil = pagamentos.nconta 
									 where pagamentos.idconta = contas.idconta order by pagamentos.idpagamento desc) as idmoedacontarec,
									 (select top(1) ctb.idcontacontabil from pagamentos 
	 			                       join contascontabeis ctb on ctb.idcontacontabil = pagamentos.nconta where pagamentos.idconta = contas.idconta order by pagamentos.idpagamento desc ) as  idcontarec, 
									(select top(1) ctb.nmcontacontabil from pagamentos 
	 			                       join contascontabeis ctb on ctb.idcontacontabil = pagamentos.nconta where pagamentos.idconta = contas.idconta order by pagamentos.idpagamento desc ) as  contarec, 
                                    case contas.idmoeda when 1 then
									 ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0)  
									else
									 ISNULL((SELECT SUM(nvalorMO) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) 			
									end
									AS vlpagoMo,	
									case contas.idmoeda when 1 then
									 contas.vltitulo - ISNULL((SELECT SUM(nvalor) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) 
									else
									 contas.vltituloMO - ISNULL((SELECT SUM(nvalorMO) FROM Pagamentos AS pag WHERE (idconta = contas.idconta)), 0) 
									end
									AS saldoMo,
                                    isnull((select top(1) ncambiocliente from vendaitens where idvenda = contas.idvenda),0) as vlcotacao,
									contcaixa.nmcontacontabil AS nmcontacontabilcaixa,
									contcaixa.dscodcontabil AS dscodcontabilcaixa,
									contcaixa.idcontacontabil AS idcontabilcaixa,
                                    case when contcaixa.idmoeda is null then 1 else contcaixa.idmoeda end AS idmoedacaixa ,
									contcaixa.flexterno AS flexternocaixa,
									contjurosrec.nmcontacontabil AS nmcontacontabiljurosrec,
									contjurosrec.dscodcontabil AS dscodcontabiljurosrec,
									contjurosrec.idcontacontabil AS idcontabiljurosrec,
									contjurosrec.flexterno AS flexternojurosrec,
									contjurospag.nmcontacontabil AS nmcontacontabiljurospag,
									contjurospag.dscodcontabil AS dscodcontabiljurospag,
									contjurospag.idcontacontabil AS idcontabiljurospag,
									contjurospag.flexterno AS flexternojurospag,
									contdescconce.nmcontacontabil AS nmcontacontabildescconce,
									contdescconce.dscodcontabil AS dscodcontabildescconce,
									contdescconce.idcontacontabil AS idcontabildescconce,
									contdescconce.flexterno AS flexternodescconce,
									contrapartida.nmcontacontabil AS nmcontacontabilcontrapartida,
									contrapartida.dscodcontabil AS dscodcontabildescontrapartida,
									contrapartida.idcontacontabil AS idcontabildescontrapartida,
									partida.dscodcontabil AS dscodcontabilpartida,
                                    contas.idCartoesDaVenda,
									upper(Moedas.dsNome) dsSimbolo,
									(SELECT upper(dsNome) FROM Moedas WHERE IdMoeda = 1) as dsSimboloMoedaPadrao,
                                    '' as vlsaldoantecipado,
                                    VendaMes.nsituacao,
                                    VendaMes.nSituacaoProcessada,
                                    VendaMes.nSistema,
                                    contas.vlfaturamo, contas.vlfatura,
 					    		vlimpostoIR,vlimpostoPIS,vlimpostoCOFINS,vlimpostoCS,vlimpostoINSS,flprovisao,isnull(contas.flprovisao,2) fltituloprovisionado, dsoperacao,
                                case when 
                        contas.dtcompetencia is null then convert(varchar(10), contas.dtvencimento, 105)
				        else convert(varchar(10), contas.dtcompetencia, 105) end dtcompetencia,
                                convert(varchar(10), contas.dtvencimento, 105)  dtvencimento
							FROM
								contas LEFT OUTER JOIN
								pessoas ON contas.idcreddev = pessoas.idPessoa LEFT OUTER JOIN
								unidades ON unidades.idunidade = contas.idunidade LEFT OUTER JOIN
								tipotitulo ON contas.idtptitulo = tipotitulo.idtipotitulo LEFT OUTER JOIN
								contascontabeis ON contas.idcontrapartida = contascontabeis.idcontacontabil LEFT OUTER JOIN
								parametroscontabeis ON parametroscontabeis.IdUnidade = contas.idunidade LEFT OUTER JOIN
								contascontabeis AS contcaixa ON contcaixa.idcontacontabil = parametroscontabeis.nCaixa LEFT OUTER JOIN
								contascontabeis AS contjurosrec ON contjurosrec.idcontacontabil = parametroscontabeis.nJurosRec LEFT OUTER JOIN
								contascontabeis AS contjurospag ON contjurospag.idcontacontabil = parametroscontabeis.nJurosPag LEFT OUTER JOIN
								contascontabeis AS contdescrece ON contdescrece.idcontacontabil = parametroscontabeis.nDescRece LEFT OUTER JOIN
								contascontabeis AS contdescconce ON contdescconce.idcontacontabil = parametroscontabeis.nDescConce LEFT OUTER JOIN
								contascontabeis AS contrapartida ON contrapartida.idcontacontabil = contas.idcontrapartida LEFT OUTER JOIN
								contascontabeis AS partida ON partida.idcontacontabil = contas.idpartida left outer JOIN
								Moedas ON contas.idmoeda = Moedas.IdMoeda left outer JOIN
                                VendaMes on contas.idvenda = VendaMes.idVenda left outer join
								impostosContas on impostosContas.idtitulo = contas.idtitulo
							WHERE contas.idconta = '" + escapaTextoSql(idconta) + "'";

            // The caller's fechaconexao is passed through unchanged.
            dt = executaQuerySql(sql, fechaconexao);

            return dt;
        }

        /// <summary>
        /// Returns only the title's last installment, because the subquery picks the highest
        /// idparcela for the same idtitulo. For example, a title with installments 1, 2 and 3
        /// returns the row for installment 3. vlcotacao takes ncambiocliente from a single
        /// vendaitens row of the sale using top(1) without ORDER BY. Categoria is always an empty
        /// column, and idcontrapartida is exposed as iddespesas.
        /// </summary>
        public DataTable getTituloByIDTitulo(string idTitulo, bool fechaconexao = true)
        {
            string sql = @"	select 
	                            c.idconta, 
	                            c.idtitulo, 
	                            c.idparcela,
	                            c.tpconta,
                                c.idmoeda,
	                            p.idPessoa,
	                            p.dsRazao as NomePessoa,
	                            c.dsnfautorizacao,
	                            convert(varchar(10), c.dtemissao, 105) dtemissao,
	                            convert(varchar(10), c.dtvencimento, 105) dtvencimento,
	                            c.idtptitulo,
                                tt.dstipotitulo,
	                            c.flprovisao,
	                            c.idunidade,
	                            c.idcontrapartida as iddespesas,
                                cc.dscodcontabil,
	                            cc.nmcontacontabil,
	                            c.idservico,
	                            pc.DsNome as nmPacote,
	                            c.dsnumeroboleto,
	                            imp.vlimpostoIR,
	                            imp.vlimpostoPIS,
	                            imp.vlimpostoCOFINS,
	                            imp.vlimpostoCS,
	                            imp.vlimpostoINSS,
	                            c.vlfatura,
	                            c.vlfaturamo,
	                            c.idbanco,
	                            b.dsbanco,
	                            p.idcategoria,
                                isnull(c.idcategoria,0) categoriaConta,
                                '' Categoria,
                                c.dsoperacao,
                                isnull(c.idvenda,0) idvenda,
                                (select top(1) ncambiocliente from vendaitens where idvenda = c.idvenda) as vlcotacao,                                
                                case when 
                        c.dtcompetencia is null then convert(varchar(10), c.dtvencimento, 105)
				        else convert(varchar(10), c.dtcompetencia, 105) end dtcompetencia
                            from contas c
                            LEFT OUTER JOIN pessoas p ON c.idcreddev = p.idPessoa
                            LEFT OUTER JOIN contascontabeis cc ON cc.idcontacontabil = c.idcontrapartida
                            LEFT OUTER JOIN tipotitulo tt on tt.idtipotitulo = c.idtptitulo
                            LEFT OUTER JOIN Pacotes pc on pc.IdPacote = c.idservico
                            LEFT OUTER JOIN impostosContas imp on imp.idtitulo = c.idtitulo
                            LEFT OUTER JOIN bancos b on b.idbanco = c.idbanco
                            where c.idtitulo = '" + escapaTextoSql(idTitulo) + @"'
                         and c.idparcela = (select max(idparcela) as idparcela from contas where idtitulo = '" + escapaTextoSql(idTitulo) + "')";

            return executaQuerySql(sql, fechaconexao);
        }

        /// <summary>
        /// Returns the highest idtitulo in contas, or 0 when the table has no rows because of the
        /// ISNULL.
        /// </summary>
        public int buscaUltimoTitulo()
        {
            string sql = @"SELECT    ISNULL(MAX(idtitulo),0) AS idtitulo
						  FROM      contas
						 ";
            return Convert.ToInt32(executaEscalar(sql, false));
        }

        /// <summary>
        /// Lists one title, or one installment of it. When nrparcela is empty, the condition '{1}'
        /// = '' is true, so every installment is returned. The inner joins drop rows that have no
        /// matching person, tipocategoria or accounting account.
        /// </summary>
        public DataTable listatitulo(string idtitulo, string nrparcela)
        {
            string sql = @"
							SELECT  CON.tpconta, PE.dsrazao, PE.idcategoria, CON.dsnfautorizacao,
									CON.dtemissao, CON.dtvencimento, CON.idtptitulo, CON.idunidade,
									(CC.nmcontacontabil + '   ID: ' + CAST(CON.idcontrapartida AS varchar(20))) AS dsdespesas,
									CON.idcontrapartida, CC.dscodcontabil, CON.vltitulo, CON.idmoeda,
									CON.vltitulomo, CON.idbanco, CON.dsobservacao, CON.flprovisao, CON.vlpagamento
							FROM    contas AS CON JOIN pessoas AS PE ON CON.idcreddev = PE.idpessoa
									JOIN tipocategoria AS TPC ON CON.tpcategoria = TPC.idtpcategoria
									JOIN contascontabeis AS CC ON CON.idcontrapartida = CC.idcontacontabil				
							WHERE   CON.idtitulo = '{0}' AND (CON.idparcela = '{1}' or '{1}' = '')
						 ";

            // Both {1} placeholders receive the same escaped installment value.
            sql = String.Format(sql, escapaTextoSql(idtitulo), escapaTextoSql(nrparcela));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Builds the filter incrementally. WHERE (1 = 1) lets each optional condition start with
        /// AND. A filter is added only when its argument is not an empty string. Results are
        /// ordered by emission date, due date and user name.
        /// </summary>
        public DataTable listaContasPagarReceber(string dtvencimento, string flbaixada)
        {
            string sql = @"
SELECT
	CP.idconta,
	CP.idtitulo,
	CP.dtemissao,
	CP.dtvencimento,
	CP.vlfatura,
	CP.vltitulo,
	CP.dsobservacao,
	CP.idparcela,
	CASE flbaixaparcela
		WHEN 0 THEN 'Não'
		ELSE 'Sim'
	END AS flbaixada,
	US.nmusuario,
	CP.dtpagamento,
	CC.nmcontacontabil AS Despesas
FROM
	contas AS CP LEFT OUTER JOIN
	usuarios AS US ON CP.idcreddev = US.idusuario LEFT OUTER JOIN
	contascontabeis AS CC ON CP.idcontrapartida = CC.idcontacontabil
WHERE
	(1 = 1)
";
            // The date is parsed with style 103, so it is expected as dd/mm/yyyy.
            if (dtvencimento != "")
            {
                sql = sql + " AND (CP.dtvencimento >= CONVERT(date, '{0}', 103))";
            }

            // flbaixaparcela is compared with a quoted literal, so for example '1' matches settled
            // rows and '0' matches open ones.
            if (flbaixada != "")
            {
                sql = sql + " AND flbaixaparcela = '{1}'";
            }

            sql = sql + @"
ORDER BY CP.dtemissao, CP.dtvencimento, US.nmusuario";
            // Format runs even when a filter was skipped, and String.Format ignores arguments
            // whose placeholder is absent.
            sql = String.Format(sql, escapaTextoSql(dtvencimento), escapaTextoSql(flbaixada));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Pages results by wrapping the text in a derived table filtered on RowNumber. The window
        /// is iDisplayStart + 1 through iDisplayStart + iDisplayLength. For example, a start of 20
        /// and a length of 10 returns rows 21 to 30. Only {0} and {1} appear in the text built
        /// here, so the remaining Format arguments fill nothing.
        /// </summary>
        public DataTable listaContrato(string dsfiltro, int iDisplayStart, int iDisplayLength, string nrcontrato, string nmtitular, string dsendereco, string nrcpf, string idunidade, string fltpcontrato, object idvendedor)
        {
            string sql = @"
					select *
					from (
						  ";

            // The search term is escaped once and then reused in every LIKE clause, and the
            // clauses are joined with OR inside a single parenthesis.
            if (dsfiltro != "")
            {
                dsfiltro = escapaTextoSql(dsfiltro);
                sql = sql + " AND (contratos.dsrazao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR contratos.idcontrato LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR contratos.dsstatus LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR contratos.nrcontrato LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR unidades.nmunidade LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR contratos.idvendedor LIKE '%" + dsfiltro + "%')";
            }

            sql += ") Derived where RowNumber between {0} and {1}";

            // The page bounds become {0} and {1}.
            sql = String.Format(sql, iDisplayStart + 1, iDisplayStart + iDisplayLength, nrcontrato, nmtitular, dsendereco, nrcpf, idunidade, fltpcontrato, idvendedor);

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Works the same way as buscaUltimoTitulo but reads contasareceber, returning 0 when that
        /// table is empty.
        /// </summary>
        public int buscaTitulo()
        {
            string sql = @"SELECT    ISNULL(MAX(idtitulo),0) AS idtitulo
						  FROM      contasareceber
						 ";
            return Convert.ToInt32(executaEscalar(sql, false));
        }

        /// <summary>
        /// Returns the sale's installments. Its RECEBERFATURADO contas rows are used first. tpconta
        /// 1 keeps the value positive and any other type negates it; for example, vltitulo 300 with
        /// tpconta 2 gives nValor -300. nDias is the number of days from emission to due date.
        /// VlPago sums the account's nvalormo.
        /// </summary>
        public DataTable getListaParcelasePagamento(int idVenda)
        {
            string sql = @"SELECT ct.IdVenda, ct.dtvencimento dVencimento,  
            case ct.tpconta when 1 then
            ct.vltitulo else
            ct.vltitulo * -1 end nValor, 
            case ct.tpconta when 1 then
            ct.vltitulomo else
            ct.vltitulomo * -1 end nValorMoeda,
            nDias = DATEDIFF(Day,ct.dtemissao,ct.dtvencimento), 0 nPercentual,
            ct.idconta, 
            isnull((select sum(nvalormo) from pagamentos where pagamentos.idconta = ct.idconta),0) as VlPago
            FROM  contas ct WHERE  (IdVenda = {0})  and  dsoperacao='RECEBERFATURADO'";

            sql = String.Format(sql, idVenda);

            DataTable dt = new DataTable();

            dt = executaQuerySql(sql, false);

            // If no accounts exist yet, the planned installments are read from parcelasdavenda
            // under the same column names. This fallback uses idconta 0 and VlPago 0, so callers
            // can read either shape the same way.
            if (dt.Rows.Count == 0)
            {
                sql = @"SELECT ct.IdVenda, ct.dvencimento dVencimento,  
                nValor nValor, 
                nValorMoeda nValorMoeda, nDias , 0 nPercentual, 0 idconta,  0 as VlPago
                FROM  parcelasdavenda ct WHERE  (ct.IdVenda = {0})  ";

                sql = String.Format(sql, idVenda);

                dt = executaQuerySql(sql, false);
            }

            return dt;
        }

        /// <summary>
        /// Sums payments across every installment of the title. A zero sum becomes 1 when the title
        /// has a nonzero nrfatura. Any exception returns whatever pagamento held at that point,
        /// which may be 0. The (decimal) unboxing needs the executor to return a boxed decimal; any
        /// other type throws and is caught.
        /// </summary>
        public decimal getPagamentosCreditosCliente(string idTitulo)
        {
            decimal pagamento = 0m;

            try
            {
                string sql = @"
                SELECT
	                ISNULL(SUM(Pg.nvalor), 0) AS Pgto   
                FROM
	                Pagamentos AS Pg LEFT OUTER JOIN
	                contas AS c ON c.idconta = Pg.idconta
                WHERE
                (c.idtitulo = '{0}') ";

                sql = String.Format(sql, escapaTextoSql(idTitulo));

                pagamento = (decimal)executaEscalar(sql, false);

                if (pagamento == decimal.Zero)
                {
                    sql = @" select top 1 cast(nrfatura as varchar(10)) nrfatura from contas c where (c.nrfatura is not null) and (c.idtitulo = '{0}') ";

                    sql = String.Format(sql, escapaTextoSql(idTitulo));

                    string nrfatura = "";

                    nrfatura = (string)executaEscalar(sql, false);

                    // An empty string, "0" or null all count as no invoice. The cast gives null
                    // when the query returns no row.
                    if (nrfatura != "" && nrfatura != "0" && nrfatura != null)
                    {
                        pagamento = 1m;
                    }
                }
                return pagamento;
            }
            catch
            {
                return pagamento;
            }
        }

        /// <summary>
        /// Sums category 1 payments of the sale that are not linked to a card. An idSeqitens above
        /// 0 narrows the sum to that item and to RECEBERFATURADO or null operations. When
        /// flconferirfaturamento is anything other than 1, the invoice fallback is skipped and a
        /// zero sum stays 0. Exceptions are caught, as in getPagamentosCreditosCliente.
        /// </summary>
        public decimal getPagamentosCliente(int idVenda, int idSeqitens = 0, int flconferirfaturamento = 1)
        {
            decimal pagamento = 0m;

            try
            {
                string sql = @"
                SELECT
	                ISNULL(SUM(Pg.nvalor), 0) AS Pgto   
                FROM
	                Pagamentos AS Pg LEFT OUTER JOIN
	                contas AS c ON c.idconta = Pg.idconta
                WHERE
	                (c.idvenda = {0}) AND (c.idcategoria = 1) and c.idCartoesDaVenda is null ";

                if (idSeqitens > 0)
                {
                    sql += " and (dsOperacao = 'RECEBERFATURADO' or dsOperacao is null) and  (c.idseqitens = {1} ) ";
                }

                // {1} is ignored when the item clause was not appended.
                sql = String.Format(sql, idVenda, idSeqitens);

                pagamento = (decimal)executaEscalar(sql, false);

                if (pagamento == decimal.Zero && flconferirfaturamento == 1)
                {
                    sql = @" select top 1 cast(nrfatura as varchar(10)) nrfatura from contas c where (c.nrfatura is not null) and (c.idvenda = {0}) AND (c.idcategoria = 1) and c.idCartoesDaVenda is null ";
                    // The same item filter is applied to the invoice lookup, so the fallback
                    // checks the same set of titles.
                    if (idSeqitens > 0)
                    {
                        sql += " and (dsOperacao = 'RECEBERFATURADO' or dsoperacao is null) and  (c.idseqitens = {1} ) ";
                    }

                    sql = String.Format(sql, idVenda, idSeqitens);

                    string nrfatura = "";

                    nrfatura = (string)executaEscalar(sql, false);

                    if (nrfatura != "" && nrfatura != "0" && nrfatura != null)
                    {
                        pagamento = 1m;
                    }
                }

                return pagamento;
            }
            catch
            {
                return pagamento;
            }
        }

        public decimal getPagamentosFatura(int idtitulo)
        {
            string sql = @"
SELECT
	ISNULL(SUM(Pg.nvalor), 0) AS Pgto
FROM
	Pagamentos AS Pg LEFT OUTER JOIN
	contas AS c ON c.idconta = Pg.idconta
WHERE (c.idtitulo = {0}) ";
            sql = String.Format(sql, idtitulo);
            return (decimal)executaEscalar(sql, false);
        }

        /// <summary>
        /// Sums category 2 payments of the sale, optionally narrowed by operator and by card.
        /// Unlike the client methods, this one has no catch, so exceptions reach the caller.
        /// fecharConexao is passed to both queries.
        /// </summary>
        public decimal getPagamentosCartaoOperadora(int idVenda, int idOperadora, int idCartoesDaVenda, bool fecharConexao = true)
        {
            decimal pagamento = 0m;

            string sql = @"
            SELECT
				ISNULL(SUM(Pg.nvalor), 0) AS Pgto
			FROM
				Pagamentos AS Pg LEFT OUTER JOIN
				contas AS c ON c.idconta = Pg.idconta
			WHERE
				(c.idvenda = {0}) AND (c.idcategoria = 2)";
            if (idOperadora != 0)
            {
                // This fragment is formatted on its own first, so its number is already in the
                // text before the outer Format fills {0} with idVenda.
                sql += String.Format(" AND (c.idcreddev = {0})", idOperadora);
            }
            if (idCartoesDaVenda != 0)
            {
                sql += String.Format(" AND (c.idCartoesDaVenda = {0})", idCartoesDaVenda);
            }

            sql = String.Format(sql, idVenda);

            pagamento = (decimal)executaEscalar(sql, fecharConexao);

            if (pagamento == decimal.Zero)
            {
                sql = @" SELECT NRFATURA FROM CONTAS c WHERE 0=0 ";
                if (idOperadora != 0)
                {
                    sql += String.Format(" AND (c.idcreddev = {0})", idOperadora);
                }
                if (idCartoesDaVenda != 0)
                {
                    sql += String.Format(" AND (c.idCartoesDaVenda = {0})", idCartoesDaVenda);
                }

                sql = String.Format(sql, idVenda);

                object nrfatura = executaEscalar(sql, fecharConexao);
                // Counts as invoiced only when the scalar is present, is not DBNull, and converts
                // to an integer above 0.
                if (nrfatura != null && nrfatura != DBNull.Value && Convert.ToInt32(nrfatura) > 0)
                {
                    pagamento = 1m;
                }
            }

            return pagamento;
        }

        /// <summary>
        /// Sums payments on category 11 titles for one sale item. If idPromotor is 0, it returns 0
        /// without querying.
        /// </summary>
        public decimal getPagamentosPromotor(int idVenda, int idSeqItens, int idPromotor)
        {

            if (idPromotor == 0)
            {
                return decimal.Zero;
            }


            decimal pagamento;
            pagamento = 0m;

            string sql = String.Format(@"
            SELECT
	            ISNULL(SUM(Pg.nvalor), 0) AS Pgto
            FROM
	            Pagamentos AS Pg LEFT OUTER JOIN
	            contas AS c ON c.idconta = Pg.idconta
            WHERE (c.idcategoria = 11) and 
	            (c.idvenda = '{0}') AND (c.idseqitens = {1}) ", idVenda, idSeqItens);

            pagamento = (decimal)executaEscalar(sql, false);

            if (pagamento == decimal.Zero)
            {
                string nrfatura = "";
                // isnull turns a null nrfatura into "0", which the check below treats as not
                // invoiced.
                sql = String.Format(@" select top 1 cast(isnull(nrfatura,0) as varchar(10)) nrfatura from contas c
                    WHERE (c.idcategoria = 11) and 
	                     (c.idvenda = '{0}') AND (c.idseqitens = {1}) ", idVenda, idSeqItens);

                nrfatura = (string)executaEscalar(sql, false);

                if (nrfatura != "" && nrfatura != "0" && nrfatura != null)
                {
                    pagamento = 1m;
                }
            }

            return pagamento;
        }

        /// <summary>
        /// This overload sums category 11 payments across the whole sale and has no invoice
        /// fallback, so an unpaid title returns 0.
        /// </summary>
        public decimal getPagamentosPromotor(int idVenda, int idPromotor)
        {
            if (idPromotor == 0)
            {
                return decimal.Zero;
            }

            string sql = string.Format(@"
				SELECT
					ISNULL(SUM(Pg.nvalor), 0) AS Pgto
				FROM
					Pagamentos AS Pg LEFT OUTER JOIN
					contas AS c ON c.idconta = Pg.idconta
				WHERE (idcategoria = 11) and 
					(c.idvenda = {0}) ", idVenda);

            return (decimal)executaEscalar(sql, false);
        }


        /// <summary>
        /// Sums payments on titles whose creditor is the bonus supplier, nForBonus, configured for
        /// the sale's company. An idSeqItens above 0 narrows this to that item's FATPAGARBONUS
        /// titles. Convert.ToDecimal accepts any numeric scalar and returns 0 for null.
        /// </summary>
        public decimal getPagamentosBonus(int idVenda, int idSeqItens)
        {
            string sql = string.Format(@" SELECT 	ISNULL(SUM(Pg.nvalor), 0) AS Pgto FROM 	VendaMes AS vm INNER JOIN
	                parametroscontabeis AS pc ON vm.idEmpresa = pc.IdUnidade INNER JOIN
	                contas AS c ON vm.idVenda = c.idvenda AND pc.nForBonus = c.idcreddev LEFT OUTER JOIN
	                Pagamentos AS Pg ON c.idconta = Pg.idconta 
                    WHERE (c.idvenda = {0})", idVenda);
            if (idSeqItens > 0)
            {
                sql += String.Format(" and (c.idseqitens = {0}  and dsoperacao = 'FATPAGARBONUS') ", idSeqItens);
            }

            decimal pagamento = Convert.ToDecimal(executaEscalar(sql, false));

            if (pagamento == decimal.Zero)
            {

                // In this fallback the invoice number itself is returned as the result, not 1. For
                // example, an nrfatura of 37 yields 37, and a null nrfatura yields 0.
                sql = String.Format(@"   SELECT  top(1) isnull(c.nrfatura, 0) AS Pgto
                            FROM    VendaMes            AS vm
                            JOIN    parametroscontabeis AS pc ON vm.idEmpresa   = pc.IdUnidade  
                            JOIN    contas              AS c  ON vm.idVenda     = c.idvenda     AND pc.nForBonus = c.idcreddev
                            LEFT JOIN Pagamentos      AS Pg ON c.idconta      = Pg.idconta
                            WHERE(c.idvenda = {0}) ", idVenda);
                if (idSeqItens > 0)
                {
                    sql += String.Format(" and (c.idseqitens = {0}  and dsoperacao = 'FATPAGARBONUS') ", idSeqItens);
                }

                pagamento = Convert.ToDecimal(executaEscalar(sql, false));
            }

            return pagamento;
        }

        /// <summary>
        /// Sums payments on the item's titles whose creditor is the company's nForIRRF account and
        /// whose dsoperacao matches. There is no invoice fallback.
        /// </summary>
        public decimal getPagamentosImposto(int idVenda, int idSeqItem, string dsOperacao)
        {
            string sql = @"
SELECT
	ISNULL(SUM(Pg.nvalor), 0) AS Pgto
FROM
	VendaMes AS vm INNER JOIN
	parametroscontabeis AS pc ON vm.idEmpresa = pc.IdUnidade INNER JOIN
	contas AS c ON vm.idVenda = c.idvenda AND pc.nForIRRF = c.idcreddev LEFT OUTER JOIN
	Pagamentos AS Pg ON c.idconta = Pg.idconta
WHERE
	(c.idvenda = {0}) AND (c.idseqitens = {1}) AND (c.dsoperacao = '{2}') ";

            sql = String.Format(sql, idVenda, idSeqItem, escapaTextoSql(dsOperacao));

            return (decimal)executaEscalar(sql, false);
        }

        /// <summary>
        /// Returns the first positive idcontareembolsos among the sale's cards, or 0 when there is
        /// none. The (Int32) unboxing needs the column to come back as an int.
        /// </summary>
        public int getPagamentosReembolsoCartoesVenda(int idVenda)
        {
            string sql = @"select top(1) cdv.idcontareembolsos from CartoesDaVenda cdv where cdv.idcontareembolsos > 0 and cdv.IdVenda = {0}; ";

            sql = String.Format(sql, idVenda);

            object idconta = executaEscalar(sql, false);

            if (idconta == null || idconta == DBNull.Value)
            {
                return 0;
            }
            else
            {
                return (Int32)idconta;
            }
        }

        /// <summary>
        /// Returns the account, title and installment ids for idconta. The object argument is
        /// turned into text by escapaTextoSql.
        /// </summary>
        public DataTable getManutencao(object idconta)
        {
            string sql = @"
					select idconta, idtitulo, idparcela
					from contas
					where idconta = '{0}'
						  ";

            sql = String.Format(sql, escapaTextoSql(idconta));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Returns a page of accounts numbered by ROW_NUMBER in idconta order. Placeholders {2},
        /// {3} and {4} receive dtvenclista, flbaixaparcela and idunidadeM exactly as given, right
        /// after WHERE 1=1. Callers therefore pass complete condition fragments, such as ones
        /// starting with AND, or empty strings.
        /// </summary>
        public DataTable listaBuscaConta(string dsfiltro, int iDisplayStart, int iDisplayLength, string dtvenclista, string flbaixaparcela, string idunidadeM)
        {
            string sql = @"
				   SELECT *
				   FROM (
				   SELECT C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,
						  C.vltitulo, C.dsobservacao, C.idparcela,
						  CASE C.flbaixaparcela
						  WHEN 0 THEN 'Não'
						  ELSE 'Sim'
						  END AS flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil AS Despesas, C.idunidade,
						  ROW_NUMBER() OVER (order by  C.idconta) as RowNumber
						  FROM contas AS C
						  LEFT OUTER JOIN	usuarios AS U ON C.idcreddev = U.idusuario
						  LEFT OUTER JOIN contascontabeis AS CC ON C.idcontrapartida = CC.idcontacontabil
						  WHERE 1=1
						  {2} {3} {4}
						  ";
            // Text columns are compared with an accent- and case-insensitive collation, and the
            // other columns are matched as LIKE patterns.
            if (dsfiltro != "")
            {
                dsfiltro = escapaTextoSql(dsfiltro);
                sql = sql + " AND (C.idconta LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR C.idtitulo LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR C.dtemissao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR C.dtvencimento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR C.vlfatura LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR C.vltitulo LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR C.dsobservacao LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI ";
                sql = sql + " OR C.idparcela LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR C.flbaixaparcela LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI ";
                sql = sql + " OR U.nmusuario LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI ";
                sql = sql + " OR C.dtpagamento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR CC.nmcontacontabil LIKE '%" + dsfiltro + "%' COLLATE Latin1_General_CI_AI )";
            }

            // Groups by every selected column, so rows that are identical in all of them collapse
            // into one before the outer query pages them.
            sql += "GROUP BY C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,\r\n\t\t\t\t\t\t  C.vltitulo, C.dsobservacao, C.idparcela, flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil, C.idunidade";

            sql += ") Derived where RowNumber between {0} and {1}";

            // For example, a start of 0 and a length of 25 returns rows 1 to 25.
            sql = String.Format(sql, iDisplayStart + 1, iDisplayStart + iDisplayLength, dtvenclista, flbaixaparcela, idunidadeM);

            return executaQuerySql(sql, true);
        }
    }
}
