/*
 * Builds SQL text for the contas, cartoesdavenda, vendames, lancamentos and vendapax tables and
 * runs it through the base class query helpers. The statements close and reopen invoice numbers on
 * accounts, and mark or unmark the linked card entries and sales as checked. Other queries
 * recompute the per-passenger amount still owed for a conference invoice, list advance payments
 * that still have a balance, and check whether schedule items already have payments or invoices.
 * The rest number instalments, detach or delete schedule payables, and search passengers on a
 * supplier invoice. Values placed inside quoted literals go through EscapaAspas, and numbers are
 * formatted directly. Id lists, operation lists and the select/where/orderby fragments are
 * inserted as given, so callers must pass text that is already valid SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    partial class cContas
    {

        /// <summary>
        /// Método responsável por atualizar o número fatura CP na tabela contas
        /// </summary>
        /// <param name="Chave">número fatura CP </param>
        /// <param name="Selecao">número temporário da fatura CP</param>
        public void UpdateFaturaContasAVista(object Chave, object idCliente, string Selecao, string dtvencimento)
        {
            // Placeholders are {0} the invoice number, {1} the creditor, {2} a LIKE pattern and
            // {3} the due date. Only cash-type rows (idtptitulo 6) with no invoice yet are
            // matched, and only when their idpartida equals ncliente from the first
            // parametroscontabeis row. Selecao is matched with LIKE, so wildcards in it widen the
            // match, and without wildcards it behaves as equality.
            string strQuery = "UPDATE contas SET idbanco = 2, nrfatura = '{0}', dtvencimento = '{3}' " +
                              " WHERE idtptitulo = 6 and nrfatura is null and  idpartida = (select top(1) ncliente from parametroscontabeis) AND idcreddev = '{1}'" +
                              " AND faturatemporaria LIKE '{2}'";

            // dtvencimento is only quote-escaped and is written as received, so it must already be
            // a date string SQL Server accepts.
            strQuery = string.Format(strQuery, EscapaAspas(Chave), EscapaAspas(idCliente), EscapaAspas(Selecao), EscapaAspas(dtvencimento));
            executaQuerySql(strQuery, false);
            // Local server time is captured once, so the card and sale updates below share the
            // same conference timestamp.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // This statement finds cards through contas.nrfatura, so it must run after the update
            // above has stamped the invoice number. Cards that already have a conference date keep
            // it.
            strQuery = "update cartoesdavenda set dDataConferencia = '{3}',  dsUsuarioConferiu = 'BRIVERIX' " +
                        "where idlancamento in (select idcartoesdavenda from contas where nrfatura = '{0}') and dDataConferencia is null ";

            // Only {0} and {3} appear in this text. string.Format ignores the extra arguments.
            strQuery = string.Format(strQuery, EscapaAspas(Chave), EscapaAspas(idCliente), EscapaAspas(Selecao), now);

            executaQuerySql(strQuery, false);

            // A sale is marked as checked only when none of its card rows are still unchecked. A
            // sale paid with two cards, only one of which is on this invoice, stays unchecked
            // until the other is checked too. The update relies on the card update above having
            // run first.
            strQuery = "update vendames set dsUsuarioConferioFP = 'BRIVERIX', dDataConferenciaFP = '{3}' where" +
            " dDataConferenciaFP is null and idvenda in (select c.idvenda from contas c join" +
            " cartoesdavenda cv on cv.idlancamento = c.idCartoesDaVenda where c.nrfatura = '{0}' and not exists(" +
             " select idvenda from cartoesdavenda where cartoesdavenda.idvenda = c.idvenda " +
             " and cartoesdavenda.dDataConferencia is null))  ";

            strQuery = string.Format(strQuery, EscapaAspas(Chave), EscapaAspas(idCliente), EscapaAspas(Selecao), now);
            executaQuerySql(strQuery, false);
        }


        /// <summary>
        /// Método responsável por remover a fatura CP na table conta
        /// </summary>
        /// <param name="nrFatura">número fatura </param>
        public void RemoveFaturaClienteContas(Object nrFatura)
        {
            // Undoes UpdateFaturaContasAVista. The order matters: the sale and card steps find
            // their rows through contas.nrfatura, so they must run before the invoice number is
            // cleared from contas.
            string strQuery = "";

            // coloca as vendas como não conferidas
            strQuery = "update vendames set dDataConferenciaFP = null where idvenda in( " +
            "(select idvenda from contas where contas.nrfatura = '{0}' and idCartoesDaVenda is not null " +
            "and idvenda not in (select contas.idvenda  from contas " +
            "join vendaitens on vendaitens.idvenda = contas.idvenda where contas.nrfatura = '{0}' and " +
            "vendaitens.idfatcomissao is not null group by contas.idvenda))) ";
            // Sales with any item that has an idfatcomissao are excluded, so they keep their
            // conference date.
            strQuery = string.Format(strQuery, EscapaAspas(nrFatura));
            executaQuerySql(strQuery, false);

            // coloca os cartões como não conferidos
            strQuery = " update cartoesdavenda set dDataConferencia=null, dsUsuarioConferiu =null where idlancamento in (select idcartoesdavenda from contas where nrfatura='{0}')";
            // Unlike the forward step, every card on the invoice is reset, whatever its current
            // conference date.
            strQuery = string.Format(strQuery, EscapaAspas(nrFatura));
            executaQuerySql(strQuery, false);

            // Card-linked accounts get their invoice removed and idbanco returned to 1, and
            // naberfech is left untouched. The join keeps only rows whose card entry still exists.
            strQuery = "UPDATE contas SET idbanco=1, nrfatura = NULL " +
            "FROM contas join cartoesdavenda cv on cv.idlancamento = contas.idcartoesdavenda " +
            "WHERE contas.idCartoesDaVenda = cv.idlancamento " +
            "and contas.nrfatura = '{0}'";

            strQuery = string.Format(strQuery, EscapaAspas(nrFatura));
            executaQuerySql(strQuery, false);

            // Every remaining row with this invoice whose naberfech is 0 or 2 is reopened. Rows
            // with any other naberfech keep the invoice number.
            strQuery = "UPDATE contas SET idbanco=1, nrfatura = NULL, naberfech =0 where nrfatura = '{0}' and ( naberfech =2 or naberfech =0) ";
            strQuery = string.Format(strQuery, EscapaAspas(nrFatura));
            executaQuerySql(strQuery, false);

            //remove a conta temporária
            strQuery = "DELETE FROM contas where idtitulo = '{0}' and naberfech =0  ";
            // Rows whose idtitulo equals the invoice number are deleted when naberfech is 0.
            // Because this runs after the reset above, rows that had naberfech 2 are deleted as
            // well.
            strQuery = string.Format(strQuery, EscapaAspas(nrFatura));
            executaQuerySql(strQuery, false);
        }

        /// <summary>
        /// Returns one row per passenger for the invoice account (idparcela 1), plus a second row
        /// (idparcela 2) only when the commission account differs, so a shared account is not
        /// listed twice. Apagar is (net − prepaid − partial payments with nBaixaParcial) / npax.
        /// Payments are summed from nvalor for currency 1 and from nvalorMO otherwise. For example,
        /// net 1000, prepaid 200, partial 100 and 2 passengers give 350. ApagarOriginal equals
        /// Apagar for currency 1 and is otherwise Apagar × NCAMBIOFORNECEDOR, so at a rate of 5 it
        /// gives 1750. The inner join on contas drops passengers whose account row does not exist.
        /// </summary>
        public DataTable RefazValorFaturaFornecedor(string dsfaturaconferencia)
        {
            string strQuery = "";
            strQuery = " \r" +
                " \n      select 1 as idparcela, pax.dsfaturaconferencia,pax.idcontafatura as idConta," +
                " case i.idmoedacob when 1 then " +
                 " isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda " +
                 " = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) " +
                " else " +
                " isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda " +
                " = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) " +
                " end " +
                " Apagar," +
                " case i.idmoedacob when 1 then" +
                 " isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda " +
                 " = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) " +
                " else " +
                 " (isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda " +
                 " = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not  null),0)) / npax) ,0)  * i.NCAMBIOFORNECEDOR )" +
                " end" +
                " as ApagarOriginal" +
                " from vendapax Pax" +
                " left outer join VendaItens I on I.IDVENDA = Pax.idVenda and I.IDSEQITENS = Pax.idSeqItens" +
                " join contas con on con.idconta = pax.idContaFatura" +
                 " where  dsfaturaconferencia = '" + EscapaAspas(dsfaturaconferencia) + "'" +
                " union all" +
                " select 2 as idparcela, pax.dsfaturaconferencia,pax.idcontafaturacomissao idConta," +
                " case i.idmoedacob when 1 then " +
                 " isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda " +
                 " = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) " +
                " else " +
                " isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda " +
                " = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) " +
                " end " +
                " Apagar," +
                " case i.idmoedacob when 1 then " +
                 " isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda " +
                 " = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) " +
                " else " +
                 " (isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda " +
                 " = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not  null),0)) / npax) ,0)  * i.NCAMBIOFORNECEDOR )" +
                " end" +
                " as ApagarOriginal" +
                " from vendapax Pax" +
                " left outer join VendaItens I on I.IDVENDA = Pax.idVenda and I.IDSEQITENS = Pax.idSeqItens" +
                " join contas con on con.idconta = pax.idContaFaturaComissao" +
                " where pax.idcontafaturacomissao <> idContaFatura and dsfaturaconferencia = '" + EscapaAspas(dsfaturaconferencia) + "' ";
            return executaQuerySql(strQuery, false);
        }

        /// <summary>
        /// Lists advance-payment entries for one ledger account, person and operation.
        /// ValorComprometido sums the RecebimentoAntecipado amounts already applied to each entry,
        /// and SaldoAntecipado is vlvalor minus that sum. The HAVING clause drops entries whose
        /// balance is exactly zero: an advance of 1000 with 600 applied stays with 400, while one
        /// with 1000 applied disappears. Dates are returned as dd/mm/yyyy (style 103).
        /// </summary>
        public DataTable Saldo_antecipados_porvalor(int idPessoa, int idContaContabil, string dsoperacao)
        {
            string strQuery = "select" +
                        "	idlancamento as Lancamento, vlvalor as valorantecipado, lancamentos.idexterno, idreduzido," +
                            "convert(varchar(10),dtmovimento,103) as DataPagamento, dscomplemento as Historico," +
                            "(" +
                            "  select 	isnull(sum(nvalor),0) " +
                            "  from 		RecebimentoAntecipado " +
                            "  where 	RecebimentoAntecipado.idLancamentoAntecipado = lancamentos.idlancamento" +
                            ") as ValorComprometido," +
                            "vlvalor - (	select 	isnull(sum(nvalor),0) " +
                            "			from 		RecebimentoAntecipado " +
                            "   		  where 	RecebimentoAntecipado.idLancamentoAntecipado = lancamentos.idlancamento" +
                            "  ) as SaldoAntecipado" +
                 " from lancamentos where (idreduzido = {0}) and (lancamentos.idexterno = {1}) and  (dsoperacao = '{2}')" +
              " group by idlancamento,vlvalor,dtmovimento,dscomplemento, lancamentos.idexterno, idreduzido" +
              " having (vlvalor - (	select 	isnull(sum(nvalor),0) " +
                                    "					from 		RecebimentoAntecipado " +
                                    "			     		  where 	RecebimentoAntecipado.idLancamentoAntecipado = lancamentos.idlancamento))  <> 0" +
                        " order by lancamentos.idexterno, dtmovimento";


            // The arguments are not in parameter order: idContaContabil fills {0} (idreduzido) and
            // idPessoa fills {1} (idexterno).
            strQuery = string.Format(strQuery, idContaContabil, idPessoa, EscapaAspas(dsoperacao));
            return executaQuerySql(strQuery, false);
        }

        /// <summary>
        /// idItens must be a comma-separated list and operacoes a list of already-quoted literals,
        /// because both go straight inside IN (...). The inner join on Pagamentos returns only
        /// accounts that have payments, one row per payment, with the highest schedule first.
        /// </summary>
        public List<Dictionary<string, string>> ValidarPagamentoDeEscala(string idItens, string operacoes)
        {
            var query = @"
                SELECT	c.idtitulo, c.dsoperacao, vi.iditem item, vi.idvenda venda, vi.idescala escala
                FROM	contas c 
				        JOIN	VendaItens	vi	ON	vi.idvenda	= c.idvenda and vi.IDSEQITENS	= c.idseqitens 
				        JOIN Pagamentos     p   ON  p.idconta   = c.idconta				
                WHERE	vi.iditem       IN (" + idItens + @") AND                
				        c.dsoperacao    IN (" + operacoes + @")		
                ORDER BY vi.idescala desc
            ";

            return executaQuerySqlList(query, false);
        }

        /// <summary>
        /// Returns item accounts of the given operations that already carry an invoice number.
        /// Neither list is escaped.
        /// </summary>
        public List<Dictionary<string, string>> ValidarFaturaDeEscala(string idItens, string operacoes)
        {

            var query = @"

                SELECT	c.idtitulo, c.dsoperacao, c.nrfatura, vi.idvenda venda, vi.iditem item, vi.idescala escala
                FROM	contas c
				        JOIN    VendaItens	vi	ON	vi.idvenda = c.idvenda and vi.idseqitens = c.idseqitens
                WHERE	NOT c.nrfatura  IS NULL         AND
				        vi.iditem		IN (ID)	AND
				        c.dsoperacao    IN (OP)
            ";

            // Replace is case-sensitive and hits every occurrence, so only the uppercase tokens ID
            // and OP are swapped. Any uppercase ID or OP added to the query text would be replaced
            // too.
            query = query.Replace("ID", idItens);
            query = query.Replace("OP", operacoes);

            return executaQuerySqlList(query, true);
        }

        /// <summary>
        /// Método resoponsável por gerar o número da parcela
        /// </summary>
        /// <returns>retorna o número da parcela</returns>
        public int GerarNumeroDeParcela(int idVenda)
        {
            // The next number is the highest idparcela of the sale plus one, and a sale with no
            // accounts yields 1. With parcels 1, 2 and 5 it returns 6, so gaps are never reused.
            var query = string.Format("select isnull(max(idparcela), 0) + 1 parcela from contas where idvenda = {0}", idVenda);
            var returnParcela = Convert.ToInt32(executaEscalar(query, false));

            return returnParcela;
        }

        /// <summary>
        /// With criarEscala true, the guide, parking and item payables of the items are deleted.
        /// With false, only guide and parking payables are deleted, and item payables are kept,
        /// detached from their schedule and reassigned to fornecedor.
        /// </summary>
        public void DeletarContasMapa(string Itens, int fornecedor, bool criarEscala, bool fechaConexao = true)
        {
            var s = criarEscala ? "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO', 'FATPAGARITEM'" : "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO'";

            string sqlDel = @"
                DELETE  co
                FROM	contas 	            co
				        JOIN    vendaitens	vi	ON	vi.idvenda = co.idvenda and vi.idseqitens = co.idseqitens
                WHERE	vi.iditem 		IN (ID) AND	
				        co.dsoperacao   IN (OPE);

            ";

            // Itens is inserted raw, so it must be a comma-separated id list. The same token rules
            // as in ValidarFaturaDeEscala apply here to ID and OPE.
            sqlDel = sqlDel.Replace("ID", Itens);
            sqlDel = sqlDel.Replace("OPE", s);

            if (!criarEscala)
            {
                // The UPDATE is appended to the same batch after the DELETE, so both run in one
                // executaNaoQuery call.
                sqlDel += string.Format(@"

                    UPDATE co set   co.idescala     = null,
                                    co.idcreddev    = {0}
                    FROM	contas 	            co
				            JOIN    vendaitens	vi	ON	vi.idvenda = co.idvenda and vi.idseqitens = co.idseqitens
                    WHERE	vi.iditem 		IN ({1}) AND	
				            co.dsoperacao   = 'FATPAGARITEM';

                ", fornecedor, Itens);
            }

            // Unlike the other statements in this file, the connection flag comes from the caller.
            executaNaoQuery(sqlDel, fechaConexao);
        }

        /// <summary>
        /// Item payables on schedule idEscala are detached and reassigned to the transfer supplier,
        /// but only for services in categories R, S, TI and TO. The category filter in WHERE makes
        /// the LEFT JOIN act as an inner join, so accounts with no service row are skipped.
        /// </summary>
        public void ZeraPgamentosTransporteComEscala(int idEscala, int idfornecedortransfer, bool eliminaEscala = true)
        {
            string sqlDel = string.Format(@"
                 UPDATE  contas set idescala    = null,
                                    idcreddev  = {0}
                FROM    contas	c
				                LEFT JOIN	Servicos	s ON	s.IDSERVICO	= c.IDSERVICO
                where   c.idescala    = {1}    AND
				        c.dsoperacao  = 'FATPAGARITEM'		AND
				        s.dsCateg in ('R', 'S', 'TI', 'TO')                
            ", idfornecedortransfer, idEscala);

            executaNaoQuery(sqlDel, false);

            // Matching ledger entries get the same reassignment by idexterno, with no
            // service-category filter.
            sqlDel = string.Format(@"
                 UPDATE  lancamentos set idescala    = null,
                                    idexterno  = {0}
                
                where   lancamentos.idescala    = {1}    AND
				        lancamentos.dsoperacaoContas  = 'FATPAGARITEM'	      
            ", idfornecedortransfer, idEscala);

            executaNaoQuery(sqlDel, false);

            // When eliminaEscala is set, every remaining ledger entry on the schedule is detached,
            // whatever its operation. Account rows outside the filter above keep their idescala.
            if (eliminaEscala)
            {
                sqlDel = string.Format(@"
                     UPDATE  lancamentos set idescala    = null                
                    where   lancamentos.idescala    = {0}     
                ", idEscala);

                executaNaoQuery(sqlDel, false);
            }
        }

        /// <summary>
        /// Lists ticket passengers (dsTipoPassagem 'T') whose item issue date lies within the bound
        /// date range. The select fragment must start with a comma, where with AND (WHERE 0=0
        /// allows this), and orderby must continue after p.dsbilhetelocinicial, for example with a
        /// direction or another column. PrePagto is (prepaid + item-level PagamentosPax rows with
        /// no passenger) / npax. ValorNetOrigem is the per-passenger outstanding net minus this
        /// passenger's own payments, multiplied by NCAMBIOFORNECEDOR outside currency 1. nTotalPago
        /// is the prepaid share plus the passenger's payments. For example, net 900, prepaid 300
        /// and 3 passengers, one of whom has paid 50, give ValorNetOrigem 150 and nTotalPago 150
        /// for that passenger. dDataPagto is the latest passenger payment date when
        /// nstatusfornecedor is 1, and otherwise the conference date.
        /// </summary>
        public List<Dictionary<string, object>> BuscarFaturasFornecedor(string sSearch, int iDisplayStart, int iDisplayFinish, string select, String where, string orderby, DateTime dataInicial, DateTime dataFinal)
        {
            var strQuery = @"
                    Select 	isnull(f.nFormaRecComissao,0) nFormaRecComissao, 
				            i.iditem, 
				            CASE nsituacao 
                                    WHEN 0 THEN 'PRO' 
                                    WHEN 1 THEN 'RAS' 
                                    WHEN 2 THEN 'APR' 
                                    WHEN 3 THEN 'CAN' 
                                    ELSE 'X' 
                            END AS SituacaodaVenda, 
				            p.dsfaturaconferencia as dsFaturaConferencia, 
				            p.dsFaturaFornecedor, 
				            p.dDataConferencia, 
				            m.idempresa,
				            i.dslocalizadorhotel as Localizador,
				            p.dsacompanhante as Acompanhante, 
				            i.nimportadorvenda as nImportador, 
				            p.dsbilheteLocInicial as Etickt, 
				            i.dvencimentofornecedor as vencimento,
				            i.ddatain,
				            i.ddataout,
				            p.dstipoPassagem, 
				            p.nstatusfornecedor, 
				            i.idfornecedor, 
				            f.dsrazao as NomeFornecedor, 
				            e.dsrazao as nomeemissor,
				            em.nmunidade as Filial, 
				            c.dsrazao as nomecliente, 
				            m.dssolicitante,
				            m.idvenda, 
				            i.idseqitens, 
				            p.idseqpax,  
				            i.DDATAEMISSAOITEM as DataEmissao, 
				            mc.dsSimbolo as MoedaCobr,
				            mo.dsSimbolo as NomeMoeda,  
				            CONCAT(p.dsSobrenome, '/', p.dsnome) as NomePax,
				            idVendaPax, 
				            idFatAgrupada, 
				            idFatAgrupadaComissao, 
				            ((SELECT	sum(isnull(nvalor,0)) 
					            FROM		Pagamentos pg 
								            LEFT JOIN	Contas Co on Co.IdConta = pg.IdConta 
					            where 	co.IdVenda = i.IdVenda)+(m.nTotaldaVenda-m.nPagoCreditoLoja)
				            ) /i.npax as PgtoCliente,
				
				            CAST(CASE i.idmoedacob WHEN 1                                             
				        				THEN    isnull((NVALORPREPAGTOCOB+isnull((SELECT	sum(nvalor) 
				        										      FROM		PagamentosPax pp 
				        										      WHERE		pp.idvenda      = i.idvenda 	AND
				        													pp.idseqitens   = i.Idseqitens  AND
				        													pp.idseqpax is null),0)) ,0) / npax 
				            
				        				ELSE	isnull((NVALORPREPAGTOCOB+isnull((SELECT	sum(nvalorMO) 
				        											  	 FROM		PagamentosPax pp 
				        											  	 WHERE		pp.idvenda		= i.idvenda 	AND
				        															pp.idseqitens   = i.Idseqitens	AND	
				        															pp.idseqpax is null),0)) ,0) / npax
				            end as numeric(18,2)) as PrePagto,
				            isnull(i.idmoedacob,0) as MoedaCobranca, 
				            ncambiofornecedor as CambioFornec, 
				            isnull(nCambioComprado,0) as CambioCompra,
				            isnull(ntarifaCOB,0) as Tarifa,
				            isnull(i.idmoeda,0) as MoedaLancada,
				            cast(isnull(npagodiretoCOB/npax,0) as numeric(18,2)) as PagoDireto,
				            isnull(ntarifaCOB,0) as TarifaMoeda,
				            isnull(ntaxaduCOB,0) as TaxaDu,
				            isnull(ntaxaembarqueCOB+nsegurosCOB+noutrastaxasCOB,0) as Taxas,
				            isnull(ncomissaooverCOB,0) as ComissaoOver,
				            isnull(ncomissaonormalCOB,0) as Comissao,
				            isnull(NTAXACCCFCOB,0) as TaxaAdm,
				            isnull(ncomissaoempresaCOB,0) as TotalComissao,
				            isnull(ncomissaoempresa,0) as TotalComissaoOrigem,
				            cast(isnull(ntotalnetCOB/npax,0) as numeric(18,2)) as  ValorNet,
				            CAST(CASE i.idmoedacob WHEN 1 
				    					THEN	(isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((SELECT	SUM(nvalor) 
				    																			FROM	PagamentosPax pp 
				    																			WHERE	pp.idvenda		= i.idvenda 	AND
				    																					pp.idseqitens	= i.Idseqitens  AND	pp.idseqpax is null),0)) ,0) / npax) -
				    										(isnull((SELECT SUM(nvalor) 
				    												 FROM	PagamentosPax pp 
				    												 WHERE	pp.idvenda		= i.idvenda 	AND
				    														pp.idseqitens   = i.Idseqitens	AND
				    														pp.idseqpax 	= p.idseqpax),0)) 
				    				    ELSE	((isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((SELECT sum(nvalorMO) 
				            													  FROM	PagamentosPax pp 
				            													  WHERE 	pp.idvenda		= i.idvenda		AND 
				            															pp.idseqitens   = i.Idseqitens	AND 
				            												pp.idseqpax is null),0)) ,0)  / npax) -
				    							  isnull((SELECT    SUM(nvalorMO) 
				    									  FROM		PagamentosPax pp 
				    									  WHERE		pp.idvenda		= i.idvenda 	AND	
				    												pp.idseqitens   = i.Idseqitens	AND	
				    												pp.idseqpax 	= p.idseqpax),0)) * i.NCAMBIOFORNECEDOR
				    		    end as numeric(18,2))	as ValorNetOrigem,
				            CASE	p.nstatusfornecedor WHEN 1 THEN	(SELECT	MAX(ddatapagamento) 
				    														 FROM	PagamentosPax pp 
				    														 WHERE	pp.idvenda		= p.idvenda 	AND 
				    																pp.idseqitens   = p.Idseqitens 	AND	
				    																pp.idseqpax 	= p.idseqpax)
				    								ELSE	p.dDataConferencia 
				            END	as dDataPagto, 
				            CAST(CASE	i.idmoedacob WHEN		1 
				    				THEN	(isnull((NVALORPREPAGTOCOB+isnull((SELECT	SUM(nvalor) 
				    																   FROM		PagamentosPax pp 
				    																   WHERE	pp.idvenda		= i.idvenda 	AND	
				    																			pp.idseqitens	= i.Idseqitens 	AND	
				    																			pp.IdSeqPax is null),0)) ,0) / npax) +
				    						 isnull((SELECT	SUM(nvalor) 
				    								 FROM	PagamentosPax pp 
				    								 WHERE	pp.idvenda		= i.idvenda 	AND	
				    										pp.idseqitens   = i.Idseqitens	AND 
				    										pp.idseqpax 	= p.idseqpax),0)
				    				    ELSE	(isnull((NVALORPREPAGTOCOB+isnull(( SELECT	SUM(nvalorMO) 
				    															FROM    PagamentosPax pp 
				    															WHERE	pp.idvenda	    = i.idvenda 	AND 
				    																	pp.idseqitens   = i.Idseqitens	AND	
				    																	pp.IdSeqPax is null),0)) ,0)  / npax) +
				    						 isnull((SELECT	SUM(nvalorMO) 
				    								 FROM	PagamentosPax pp 
				    								 WHERE	pp.idvenda		= i.idvenda     AND
				    										pp.idseqitens   = i.Idseqitens	AND	
				    										pp.idseqpax 	= p.idseqpax),0)   
				            end as numeric(18,2))	as nTotalPago	
				            " + select + @"
                    FROM	vendapax p
				            LEFT JOIN vendaitens 	i 	on i.idvenda 		= p.idvenda and i.idseqitens = p.idseqitens
				            LEFT JOIN vendames 		m 	on m.Idvenda 		= i.idVenda
				            LEFT JOIN Pessoas 		e 	on e.IdPessoa 	    = m.idEmissor
				            LEFT JOIN Pessoas 		f 	on f.IdPessoa 	    = i.idfornecedor
				            LEFT JOIN Pessoas 		c 	on c.IdPessoa 	    = m.idCliente
				            LEFT JOIN Unidades 		em	on em.idunidade	    = m.idempresa
				            LEFT JOIN Servicos 		s   on s.idservico 	    = i.idservico
				            LEFT JOIN Moedas 			Mo on Mo.idmoeda    = i.idmoeda
				            LEFT JOIN Moedas	 	 	Mc on Mc.idmoeda 	= i.idmoedaCob
                    WHERE	0=0                                     AND
				            p.dsTipoPassagem = 'T'	                AND
				            i.ddataemissaoitem >= @Datainicial  AND 
                            i.ddataemissaoitem <= @DataFinal
                            " + where + @"
                    ORDER BY	p.dsbilhetelocinicial " + orderby + @"
                ";

            // Only the two dates are bound as parameters. Everything else is already part of the
            // text.
            return executaQuerySqlListObj(strQuery, false, new SqlParameter("@Datainicial", dataInicial), new SqlParameter("@DataFinal", dataFinal));
        }

        /// <summary>
        /// Doubles each single quote, so O'Brien becomes O''Brien. It adds no surrounding quotes,
        /// which the query templates supply. A null value becomes an empty string through
        /// Convert.ToString.
        /// </summary>
        private static string EscapaAspas(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }
    }
}
