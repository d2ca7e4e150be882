/*
 * Posts grouped supplier settlements to the accounts and rebuilds apportioned entries, mostly by
 * composing SQL text and running it through the inherited query helpers.
 * contabilizabaixaagrupadaPax reads the payments of one grouped invoice and batches a
 * per-passenger settlement update and an accounting statement for each row. It runs each batch in
 * one call, then hands the last payment's date, rate and account to the reimbursement accounting.
 * removerLancamentosContabilizacao deletes what that posting creates so an invoice can be posted
 * again, and getRecontabilizacao lists invoices with their payment and account data.
 * CorrecaoLancamentosRateioContas chains backup, delete and regeneration of apportioned entries
 * for a title list, the treeView methods call reporting stored procedures, and the three private
 * helpers shape the user values spliced into that SQL.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;

namespace Seguranca
{
    public partial class cLancamentos : cGeradorSql
    {
        #region funcoes
        /// <summary>
        /// Lists grouped invoices with their entered data, payment date, person, counterpart
        /// account and conference description; distinct only drops identical join rows, so an
        /// invoice with several payment dates or account rows still appears once per distinct
        /// combination.
        /// </summary>
        public DataTable getRecontabilizacao()
        {
            String sql = @"  select distinct fr.idfatagrupada , fr.dadosinformados , pp.dDataPagamento, fac.IDPESSOA, fac.CONTA1 as idcontrapartida , fac.DSFATURACONFERENCIA 
                            from fatagrupadas_Rec fr
                            join PagamentosPax pp on pp.IdFatAgrupada = fr.idfatagrupada
                            join FatAgrupadaContas fac on fac.idfatagrupada = fr.idfatagrupada;";
            return this.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Deletes the entries the grouped settlement posting creates for one invoice, so it can be
        /// posted again without doubling. Balance and exchange-difference entries go only when
        /// their reduced account is among the supplier or exchange-difference accounts in
        /// parametroscontabeis and they carry a sale (idvenda &gt; 0); reimbursement entries of the
        /// invoice go regardless of account.
        /// </summary>
        public void removerLancamentosContabilizacao(cLancamentos _cLancamento, int idFatAgrupada, int idusuarioSession)
        {
            cParametrosContabeis _cpc = new cParametrosContabeis(_cLancamento.trasacao);

            // Resets the caller's instance before its executaQuerySql runs the three deletes
            // below.
            _cLancamento.AllClean();

            String sql = String.Format("delete from lancamentos where idfatagrupada = '{0}' and dsoperacaocontas = 'BAIXAAGRUPADAPAXSALDO' and idreduzido in (select nfornece from parametroscontabeis group by nfornece) and idvenda > 0 ", idFatAgrupada);

            _cLancamento.executaQuerySql(sql, false);

            sql = String.Format("delete from lancamentos where idfatagrupada = '{0}' and dsoperacaocontas = 'BAIXAAGRUPADAPAXDIFCAMBIO' and idreduzido in (select nDifeCambio from parametroscontabeis group by nDifeCambio) and idvenda > 0 ", idFatAgrupada);

            _cLancamento.executaQuerySql(sql, false);

            sql = String.Format("delete from lancamentos where idfatagrupada = '{0}' and dsoperacaocontas = 'FATREEMBOLSOS'  ", idFatAgrupada);

            _cLancamento.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Settles every passenger item paid in one grouped invoice and posts its accounting. Each
        /// result row yields one vendapax update and one statement from ContabilizaPax_pi, gathered
        /// in separate builders and run as two batches, updates first. flComissaoDepois picks which
        /// paid column is written, utilcambiocomprado chooses between the payment rate and the
        /// passenger's purchase rate, and dsfaturaconferencia tags the supplier account text and,
        /// when it is "0", also settles the commission.
        /// </summary>
        public void contabilizabaixaagrupadaPax(String origemprocesso, cLancamentos _cLancamento, int idfatagrupada, int flComissaoDepois, String dsfaturaconferencia, decimal utilcambiocomprado, String idfatura, String idfornecedor, int idusuarioSession)
        {
            // Every helper below is built with _cLancamento.trasacao, so they all share it with
            // the caller.
            cVendaPax vendapax = new cVendaPax(_cLancamento.trasacao);
            cReembolsoRec re_rec = new cReembolsoRec(_cLancamento.trasacao);
            cReembolsosOutros re_out = new cReembolsosOutros(_cLancamento.trasacao);
            cFatAgrupadaContas fatagrContas = new cFatAgrupadaContas(_cLancamento.trasacao);
            cParametrosContabeis parcontabeis = new cParametrosContabeis(_cLancamento.trasacao);
            cContaContabeis convContaContabil = new cContaContabeis(_cLancamento.trasacao);

            var parametros = new cParametros(_cLancamento.trasacao);
            parametros.addWhere("nmparametro", "floutrosreediretocontabil");
            parametros.Carregar();

            cPlanoContabil pconta = new cPlanoContabil(_cLancamento.trasacao);
            // One row per payment of the invoice, joined to passenger, item, supplier, sale,
            // company parameters and charge currency. Left joins keep a payment even when those
            // rows are missing, and the group by collapses duplicates the joins could produce.
            // nvalor comes back as ApagarOriginal and nvalormo as Apagar.
            String sql = String.Format(

                  @"select	mc.dsFatorConversao,
	                                pg.dDataPagamento,
	                                nvalor ApagarOriginal, 
	                                nvalormo Apagar,
	                                p.idVenda,
	                                p.idSeqItens, 
	                                p.idSeqPax,
	                                pessoas.dsRazao,
	                                M.IdPacote, 
	                                i.idfornecedor,
	                                p.idVendaPax,
	                                (isnull(p.dsnome,')'+'/'+isnull(p.dssobrenome,''))) as NomePax,
	                                M.idCentroCusto,
	                                M.idempresa,
	                                PC.nFornece as idcontacontabil,
	                                ct.dscodcontabil as dspartida,
	                                M.IdPacote as idpacote,
	                                p.idfatagrupada, isnull(i.idmoedacob, 0) MoedaCobranca,
	                                p.nCambioComprado CambioCompra,
	                                isnull(i.idmoeda,0) as MoedaLancada     ,
	                                isnull(pg.ncambio,0)	  valorCambio              
								 from pagamentospax pg
								 left outer join vendapax P on pg.IdVenda = P.idVenda and pg.IdSeqItens =
								 P.idSeqItens and pg.IdSeqPax = p.IdSeqPax
								 left outer join VendaItens I on I.IDVENDA = P.idVenda and I.IDSEQITENS = P.idSeqItens
								 left outer join pessoas on pessoas.idPessoa = I.IDFORNECEDOR
								 left outer join VendaMes M on M.idVenda = P.idVenda
								 left outer join parametroscontabeis PC on PC.IdUnidade = M.idEmpresa
								 left outer join contascontabeis ct on ct.idcontacontabil = PC.nFornece  
								 left outer join moedas Mc on Mc.idmoeda = I.idmoedacob	      
								 where 
								 pg.idfatagrupada = {0} 
                                group by mc.dsFatorConversao,
                                    pg.dDataPagamento,
                                    nvalor , 
                                    nvalormo ,
                                    p.idVenda,
                                    p.idSeqItens, 
                                    p.idSeqPax,
                                    pessoas.dsRazao,
                                    M.IdPacote, 
                                    i.idfornecedor,
                                    p.idVendaPax,
                                    p.dsnome,
                                    p.dssobrenome,
                                    M.idCentroCusto,
                                    M.idempresa,
                                    PC.nFornece ,
                                    ct.dscodcontabil,
                                    M.IdPacote,
                                    p.idfatagrupada,
                                    i.idmoedacob,
                                    p.nCambioComprado,
                                    i.idmoeda    ,
                                    pg.ncambio ;", idfatagrupada);

            DataTable dt = fatagrContas.executaQuerySql(sql, false);

            Decimal apagarOriginal = 0, ApagarMoeda = 0;

            String contaFornecedor = "";

            /*---------------------------------------------------------------------------
             * Serviçoes
             ----------------------------------------------------------------------------*/
            if (dsfaturaconferencia != "")
            {
                // A given description gets a leading slash, e.g. "123" becomes "/123"; an empty
                // one leaves the account text empty.
                contaFornecedor = "/" + dsfaturaconferencia;

            }

            StringBuilder strSql = new StringBuilder();
            StringBuilder sqlContabilizaPax = new StringBuilder();

            // These hold the current row's values and keep the last row's values after the loop,
            // where the reimbursement step reuses dataPagamento, cambioUsado and contaContabil.
            decimal cambioUsado = 0;

            String dataPagamento = "";
            String detalhe = "";
            String contaContabil = "";
            decimal cambioUsado2 = 0;

            foreach (DataRow linha2 in dt.Rows)
            {
                dataPagamento = Convert.ToDateTime(linha2["dDataPagamento"]).ToString("yyyy-MM-dd");
                contaContabil = linha2["idcontacontabil"].ToString();
                // valorCambio is the payment's rate, with null already turned into 0 by the query.
                cambioUsado = Convert.ToDecimal(linha2["valorCambio"]);

                //Usuario nao colocou cambio valido na fatura
                cambioUsado2 = utilcambiocomprado.Equals(0) ? cambioUsado : Convert.ToDecimal(linha2["CambioCompra"]);

                /*-------------------------------
                 * Caso a comissao for depois da baixa
                 ---------------------------------*/
                if (flComissaoDepois == 0)
                {
                    // Numbers are written with ToString in the current culture, so commas become
                    // dots for SQL; under a comma-decimal culture 12,50 becomes 12.50.
                    // nCambioBaixado gets the payment rate when utilcambiocomprado is 0, otherwise
                    // the passenger's purchase rate.
                    detalhe = "update vendapax set vlpagocob = " + linha2["Apagar"].ToString().Replace(",", ".") + ", dtPagamento = '" + Convert.ToDateTime(linha2["dDataPagamento"]).ToString("yyyy-MM-dd") + "', nStatusFornecedor = 1, nCambioBaixado = " + cambioUsado2.ToString().Replace(",", ".") + " ";

                }
                else
                {
                    // With the commission posted after settlement, the paid amount goes to the
                    // commission column instead; the rest of the statement matches the other
                    // branch.
                    detalhe = "update vendapax set vlpagocomissaocob = " + linha2["Apagar"].ToString().Replace(",", ".") + ", dtPagamento = '" + Convert.ToDateTime(linha2["dDataPagamento"]).ToString("yyyy-MM-dd") + "', nStatusFornecedor = 1, nCambioBaixado = " + cambioUsado2.ToString().Replace(",", ".") + " ";

                }

                // A DBNull idfatagrupada converts to an empty string, so passengers with no
                // grouped invoice, null or 0, are linked to this one; an existing link is kept.
                if (linha2["idfatagrupada"].ToString() == "0" || String.IsNullOrEmpty(linha2["idfatagrupada"].ToString()))
                {
                    detalhe += String.Format(" ,idFatAgrupada={0} ", idfatagrupada);
                }

                //caso a fatura por conferencia seja por grupo aonde na baixa do aereo e pacote que esta aguardar efetivacao
                if (dsfaturaconferencia == "0")
                {
                    // A description of exactly "0" also closes the commission side and links it to
                    // this invoice.
                    detalhe += String.Format(" ,nStatusFornecedorComissao=1,idFatAgrupadaComissao={0} ", idfatagrupada);
                }

                // Each statement ends with a semicolon so all rows can be sent as one batch.
                detalhe += String.Format(" where idvendapax  = {0}; ", linha2["idVendaPax"]);

                strSql.Append(detalhe);

                /*-------------------------------
                  * valores para contabilização
                  *------------------------------*/

                apagarOriginal = Convert.ToDecimal(linha2["ApagarOriginal"]);
                // Starts from the original amount, which stays as is when the charge currency id
                // is 1 or less or no branch below changes it.
                ApagarMoeda = apagarOriginal;
                // Foreign charge using the payment rate: the factor symbol decides direction.
                // Example: Apagar 100 with rate 5 gives 500 for "*" and 20 for any other symbol.
                if (Convert.ToInt32(linha2["MoedaCobranca"]) > 1 && utilcambiocomprado.Equals(0) && cambioUsado > 0)
                {

                    if (linha2["dsFatorConversao"].ToString() == "*")
                    {
                        ApagarMoeda = Convert.ToDecimal(linha2["Apagar"]) * cambioUsado;
                    }
                    else
                    {
                        ApagarMoeda = Convert.ToDecimal(linha2["Apagar"]) / cambioUsado;
                    }


                }
                else if (Convert.ToInt32(linha2["MoedaCobranca"]) > 1 && utilcambiocomprado.Equals(1) && Convert.ToDecimal(linha2["CambioCompra"]) > 0)
                {
                    // utilcambiocomprado of 1 with a positive purchase rate converts with the
                    // passenger's own rate instead.
                    if (linha2["dsFatorConversao"].ToString() == "*")
                    {
                        ApagarMoeda = Convert.ToDecimal(linha2["Apagar"]) * Convert.ToDecimal(linha2["CambioCompra"]);
                    }
                    else
                    {
                        ApagarMoeda = Convert.ToDecimal(linha2["Apagar"]) / Convert.ToDecimal(linha2["CambioCompra"]);
                    }

                }
                else if (Convert.ToInt32(linha2["MoedaCobranca"]) > 1)
                {
                    // Fallback for a foreign charge when neither rate test passed, e.g.
                    // utilcambiocomprado of 1 with a zero purchase rate, or a payment rate of 0.
                    // Multiplication still runs and gives 0 at a zero rate; division is skipped at
                    // zero so the original amount stays.
                    if (linha2["dsFatorConversao"].ToString() == "*")
                    {
                        ApagarMoeda = Convert.ToDecimal(linha2["Apagar"]) * cambioUsado;
                    }
                    else if (cambioUsado != 0)
                    {
                        ApagarMoeda = Convert.ToDecimal(linha2["Apagar"]) / cambioUsado;
                    }
                }

                /*-------------------------------
                 * Armazena a sql para contabilizacao
                 ---------------------------------*/
                sqlContabilizaPax.Append(_cLancamento.ContabilizaPax_pi(_cLancamento, linha2, Convert.ToDateTime(linha2["dDataPagamento"]), apagarOriginal, idfatagrupada, ApagarMoeda, parcontabeis, pconta, idusuarioSession, contaFornecedor, 0, Convert.ToInt32(contaContabil), "0"));

            }

            if (strSql.Length > 0)
            {
                // Passenger updates run before the accounting inserts, all rows in a single call.
                vendapax.executaNaoQuery(strSql.ToString(), false);
            }

            if (sqlContabilizaPax.Length > 0)
            {
                // Accounting statements go in a second single call; for an invoice with no payment
                // rows neither batch runs.
                vendapax.executaNaoQuery(sqlContabilizaPax.ToString(), false);
            }

            /*-------------------------------
             * Reembolsos
             ---------------------------------*/
            cUsuario usuario = new cUsuario();
            usuario.addWhere("idusuario", idusuarioSession);
            usuario.Carregar();

            // Reimbursement entries use the account of the first payment row, so this step needs
            // the query to have returned at least one row with a numeric idcontacontabil.
            Int32 idcontacontabil = Convert.ToInt32(dt.Rows[0]["idcontacontabil"].ToString());

            pconta.AllClean();
            pconta.addWhere("idcontacontabil", idcontacontabil);
            pconta.Carregar();

            // pconta was handed to ContabilizaPax_pi for each row, so it is reset before being
            // filtered to this account.
            String dscodcontabil = pconta.getValorAsString("dscodcontabil");

            re_rec.AllClean();
            re_rec.addWhere("idfatagrupada", idfatagrupada);
            DataTable dtReembolso = re_rec.getTodosRegistros(false);
            String inClause = "";
            // Comma list of reimbursement ids: rows 4, 7 and 9 give "4,7,9"; with no
            // reimbursements it stays empty.
            for (int i = 0; i < dtReembolso.Rows.Count; i++)
            {
                inClause += String.IsNullOrEmpty(inClause) ? dtReembolso.Rows[i]["idreembolso"].ToString() : "," + dtReembolso.Rows[i]["idreembolso"].ToString();
            }

            re_out.AllClean();
            re_out.addWhere("idfatagrupada", idfatagrupada);
            DataTable dt_out = re_out.getTodosRegistros(false);
            String inClause_out = "";
            // Same comma list for the other reimbursements of the invoice.
            for (int i = 0; i < dt_out.Rows.Count; i++)
            {
                inClause_out += String.IsNullOrEmpty(inClause_out) ? dt_out.Rows[i]["idoutrosreembolsos"].ToString() : "," + dt_out.Rows[i]["idoutrosreembolsos"].ToString();

            }

            // The client account for reimbursements comes from the parameters of unit 1, not from
            // the passengers' companies.
            parcontabeis.carregarParametros(1);
            Int32 clienteReembolso = parcontabeis.nCliente;

            // Date, rate and contaContabil passed here are those of the last payment row, while
            // the account id and code come from the first.
            re_rec.contabilizacaodosReembolsos(inClause, inClause_out, _cLancamento, re_rec, dataPagamento, idfatagrupada.ToString(), contaFornecedor, idcontacontabil.ToString(), dscodcontabil, idfornecedor, idusuarioSession, cambioUsado.ToString(), 0, idfatura.ToString(), contaContabil, false, clienteReembolso);
        }

        /// <summary>
        /// Runs the month-by-month pivot balance procedure for an account range, period and
        /// company. Text values go through textoSql and numeric ones through numeroSql, so a blank
        /// or non-numeric pacote, qualData or rateio is sent as NULL; a null text value
        /// concatenates as empty, giving N''. Package break, accumulation and currency are fixed at
        /// 0.
        /// </summary>
        public List<Dictionary<string, object>> treeView_MesMes(string pivot, string contaI, string contaF, string perInicial, string perFinal, string idUnidade, string qualData, string rateio, string pacote)
        {
            String sql = @"
                
 
 EXEC	[dbo].[SP_BALANCETE_MESMES_PIVOT]
         @CONTAI = N'" + textoSql(contaI) + @"',
         @CONTAF = N'" + textoSql(contaF) + @"',
         @DATAI = N'" + textoSql(perInicial) + @"',
         @DATAF = N'" + textoSql(perFinal) + @"',
         @idempresa = N'" + textoSql(idUnidade) + @"',
         @PACOTE = " + numeroSql(pacote) + @",
         @QUALDATA = " + numeroSql(qualData) + @",
         @COMQUEBRAPACOTE = 0,
         @ACUMULADO = 0,
         @IDMOEDA = 0,
         @RATEIO = " + numeroSql(rateio) + @",
         @PIVOT = N'" + textoSql(pivot) + @"'

            ";
            return this.executaQuerySqlListDynamic(sql, true, false);

        }
        /// <summary>
        /// Runs the plain balance procedure with the same value handling, but with package break
        /// set to 1, currency 0 and an empty company description; rateio is not sent.
        /// </summary>
        public List<Dictionary<string, object>> treeView_Geral(string contaI, string contaF, string perInicial, string perFinal, string idUnidade, string qualData, string rateio, string pacote)
        {
            String sql = @"

             EXEC	[dbo].[SP_BALANCETE_N]
		            @CONTAI = N'" + textoSql(contaI) + @"',
                     @CONTAF = N'" + textoSql(contaF) + @"',
                     @DATAI = N'" + textoSql(perInicial) + @"',
                     @DATAF = N'" + textoSql(perFinal) + @"',
                     @idempresa = N'" + textoSql(idUnidade) + @"',
		              @PACOTE = " + numeroSql(pacote) + @",
                     @QUALDATA = " + numeroSql(qualData) + @",
		            @COMQUEBRAPACOTE = 1,
		            @ACUMULADO = 0,
		            @IDMOEDA = 0,
		            @DSEMPRESA = N''
                   ";
            return this.executaQuerySqlListDynamic(sql, true, false);

        }

        /// <summary>
        /// Runs the DR pivot procedure; it adds the tipo text parameter and otherwise mirrors
        /// treeView_MesMes.
        /// </summary>
        public List<Dictionary<string, object>> treeView_DR_MesMes(string pivot, string contaI, string contaF, string perInicial, string perFinal, string idUnidade, string qualData, string rateio, string pacote, string tipo)
        {
            String sql = @"               
 
                 EXEC	[dbo].[SP_DR_MESMES_PIVOT]
                         @CONTAI = N'" + textoSql(contaI) + @"',
                         @CONTAF = N'" + textoSql(contaF) + @"',
                         @DATAI = N'" + textoSql(perInicial) + @"',
                         @DATAF = N'" + textoSql(perFinal) + @"',
                         @idempresa = N'" + textoSql(idUnidade) + @"',
                         @PACOTE = " + numeroSql(pacote) + @",
                         @QUALDATA = " + numeroSql(qualData) + @",
                         @COMQUEBRAPACOTE = 0,
                         @ACUMULADO = 0,
                         @IDMOEDA = 0,
                         @RATEIO = " + numeroSql(rateio) + @",
                         @TIPO = N'" + textoSql(tipo) + @"',
                         @PIVOT = N'" + textoSql(pivot) + @"'

            ";
            return this.executaQuerySqlListDynamic(sql, true, false);

        }

        /// <summary>
        /// Rebuilds the apportioned entries of the listed titles in three steps that must keep this
        /// order: copy current entries into lancamentos_logRateio, delete them, then insert fresh
        /// ones. Copying after the delete would find the old rows already gone.
        /// </summary>
        public void CorrecaoLancamentosRateioContas(cLancamentos lancamento, String idtitulos, int idusuario)
        {
            StringBuilder strSqlInsert = insertLancamentosLogRateio(idtitulos);
            StringBuilder strSqlExcluir = excluirLancamentosLogRateio(idtitulos);
            StringBuilder strSqlRefazer = refazerLancamentosLogRateio(idtitulos,idusuario);

            // Each batch runs only when it has text, and all three run on the lancamento argument
            // rather than on this instance.
            if (strSqlInsert.Length > 0)
            {
                lancamento.executaQuerySql(strSqlInsert.ToString(), false);
            }

            if (strSqlExcluir.Length > 0)
            {
                lancamento.executaQuerySql(strSqlExcluir.ToString(), false);
            }

            if (strSqlRefazer.Length > 0)
            {
                lancamento.executaQuerySql(strSqlRefazer.ToString(), false);
            }

        }

        /// <summary>
        /// Deletes entries of the titles that have no sale, no auxiliary counterpart account, and a
        /// reduced account other than their own payment's account, so payment-side entries stay.
        /// idtitulos passes through listaIdsSql before it is placed in the in list.
        /// </summary>
        public StringBuilder excluirLancamentosLogRateio(String idtitulos)
        {
            String detalhe = "";
            
            StringBuilder strSqlExluir = new StringBuilder();    

            //Excluindo lancamentos
            detalhe = @" delete from lancamentos 
                              where idvenda is null 
                              and idreduzido not in(select nconta from pagamentos where idpagamento=lancamentos.idpagamento) 
                              and (idreduzidocpartidaauxiliar = 0 or idreduzidocpartidaauxiliar is null)
                              and idtitulo in (" + listaIdsSql(idtitulos) + "); ";

            strSqlExluir.Append(detalhe);

            return strSqlExluir;
        }

        /// <summary>
        /// Copies every entry of the titles, with its original idlancamento, author and inclusion
        /// date, into lancamentos_logRateio; unlike the delete it has no extra filter, so the log
        /// also holds rows the delete keeps.
        /// </summary>
        public StringBuilder insertLancamentosLogRateio(String idtitulos)
        {
            String detalhe = "";

            StringBuilder strSqlBackup = new StringBuilder();


            //insert into lancamentos_logRateio 
            detalhe = @"insert into lancamentos_logRateio (idlancamento,idpagamento,idconta,idtitulo,nrparcela,
                                    idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,vlvalor,
                                    vloutrosrateios,
                                    dsoperacao,	idcontacontabil,idreduzido,	idexterno,	dssistemagerou,
                                    idmoeda,	flrateio,	idreduzidocpartida,	idusuario,	dtinclusao,idreduzidocpartidaAuxiliar)
                                  select idlancamento,idpagamento,idconta,idtitulo,nrparcela,
                                    idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,vlvalor,
                                    vloutrosrateios,dsoperacao,	idcontacontabil,idreduzido,	idexterno,	dssistemagerou,
                                    idmoeda,	flrateio,	idreduzidocpartida,	idusuario,	dtinclusao, idreduzidocpartidaAuxiliar
                                    from lancamentos where idtitulo in(" + listaIdsSql(idtitulos) + ")";


            strSqlBackup.Append(detalhe);

            return strSqlBackup;
        }

        /// <summary>
        /// Builds three inserts per payment of the listed titles. The first two write a pair per
        /// apportionment row of the account, each worth nvalormo times that row's percentage, in
        /// the apportionment's unit: one on the expense side and one on the party side. The third
        /// writes the payment's full nvalor once in the title's own unit with flrateio 0. Example:
        /// nvalormo 1000 split 60 and 40 gives 600 and 400 on each side, plus one 1000 entry.
        /// </summary>
        public StringBuilder refazerLancamentosLogRateio(String idtitulos, int idusuario)
        {
            String detalhe = "";
            String detalhe2 = "";
            String detalhe3 = "";

            // Cleaned once here and reused in all three statements.
            idtitulos = listaIdsSql(idtitulos);

            StringBuilder strSqlRegerar = new StringBuilder();
            // Every regenerated row gets today's date from the local clock as its inclusion date.
            String dataInclusao = DateTime.Now.ToString("yyyy-MM-dd");

            // Expense side: tpconta 1 posts as C, any other value as D, on ct.idcontrapartida,
            // with a shortened party name in the description.
            detalhe = @"insert into lancamentos (idpagamento,idconta,idtitulo,nrparcela,
                                idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,vlvalor,
                                vloutrosrateios,
                                dsoperacao,	idcontacontabil,idreduzido,	idexterno,	dssistemagerou,
                                idmoeda,	flrateio,	idreduzidocpartida,	idusuario,	dtinclusao, idfatagrupada)
                                 -- contas na despesa
                                select 
                                pg.idpagamento, pg.idconta, ct.idtitulo,ct.idparcela,ct.idvenda,
                                rat.idunidade, rat.idunidade, pg.ddata,pg.ddata,
                                dsomplemento =  
                                'TITULO Nº ' + cast(ct.idtitulo as varchar(10))+ '.' + cast(ct.idparcela as varchar(10)) + ' ' + substring(pe.dsrazao, 0, 50),
                                vlvalor=(pg.nvalormo * rat.vlPercentual / 100),
                                vloutrosrateios = 0,
                                case when ct.tpconta = 1 then 'C' else 'D' end as dsoperacao,
                                contabil.dscodcontabil,
                                ct.idcontrapartida,
                                0 as idexterno,
                                'S' as dssistemagerou,
                                ct.idmoeda as idmoeda,
                                1 flrateio,
                                ct.idpartida as idreduzidocpartida,
                                " + idusuario + @" idusuario,
                                dtinclusao='" + dataInclusao + @"',
                                pg.idfatagrupada                                
                                from RateiosContas rat
                                join contas ct on ct.idconta = rat.idconta
                                join pagamentos pg on pg.idconta = rat.idconta
                                join contascontabeis contabil on contabil.idcontacontabil = ct.idcontrapartida
                                join pessoas pe on pe.idpessoa = ct.idcreddev
                                where ct.idtitulo in (" + idtitulos + ")";

            strSqlRegerar.Append(detalhe);

            // Party side: the side is the reverse of the first insert, the reduced account is
            // ct.idpartida, idexterno carries the creditor or debtor, and the description names
            // the expense account instead of the person.
            detalhe2 = @"insert into lancamentos (idpagamento,idconta,idtitulo,nrparcela,
                                idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,vlvalor,
                                vloutrosrateios,
                                dsoperacao,	idcontacontabil,idreduzido,	idexterno,	dssistemagerou,
                                idmoeda,	flrateio,	idreduzidocpartida,	idusuario,	dtinclusao, idfatagrupada)
                                 -- contas na pessoa
                                select pg.idpagamento, pg.idconta, ct.idtitulo,ct.idparcela,ct.idvenda,
                                rat.idunidade, rat.idunidade, pg.ddata,pg.ddata,
                                dsomplemento =  
                                'TITULO Nº ' + cast(ct.idtitulo as varchar(10))+ '.' + cast(ct.idparcela as varchar(10)) + ' ' + substring(despesa.nmcontacontabil, 0, 50),
                                vlvalor=(pg.nvalormo * rat.vlPercentual / 100),
                                vloutrosrateios = 0,
                                case when ct.tpconta = 1 then 'D' else 'C' end as dsoperacao,
                                contabil.dscodcontabil,
                                ct.idpartida,
                                ct.idcreddev as idexterno,
                                'S' as dssistemagerou,
                                ct.idmoeda as idmoeda,
                                1 flrateio,
                                ct.idcontrapartida as idreduzidocpartida,
                                " + idusuario + @" idusuario,
                                dtinclusao='" + dataInclusao + @"'  ,
                                pg.idfatagrupada
                                from RateiosContas rat
                                join contas ct on ct.idconta = rat.idconta
                                join pagamentos pg on pg.idconta = rat.idconta
                                join contascontabeis contabil on contabil.idcontacontabil = ct.idpartida
                                join contascontabeis despesa on despesa.idcontacontabil = ct.idcontrapartida
                                join pessoas pe on pe.idpessoa = ct.idcreddev
                                where ct.idtitulo in (" + idtitulos + ")";

            strSqlRegerar.Append(detalhe2);

            // Settlement total: one unsplit row per payment with the full nvalor, the same side as
            // the expense insert and the payment's account as counterpart; with no apportionment
            // rows for the account it is the only insert that yields rows.
            detalhe3 = @"insert into lancamentos (idpagamento,idconta,idtitulo,nrparcela,
                                idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dscomplemento,vlvalor,
                                vloutrosrateios,
                                dsoperacao,	idcontacontabil,idreduzido,	idexterno,	dssistemagerou,
                                idmoeda,	flrateio,	idreduzidocpartida,	idusuario,	dtinclusao, idfatagrupada)
                                -- contas na pessoa total do baixa
                                 select 
                                pg.idpagamento, pg.idconta, ct.idtitulo,ct.idparcela,ct.idvenda,
                                ct.idunidade, ct.idunidade, pg.ddata,pg.ddata,
                                dsomplemento =  
                                'TITULO Nº ' + cast(ct.idtitulo as varchar(10))+ '.' + cast(ct.idparcela as varchar(10)) + ' ' + substring(despesa.nmcontacontabil, 0, 50),
                                vlvalor=pg.nvalor,
                                vloutrosrateios = 0,
                                case when ct.tpconta = 1 then 'C' else 'D' end as dsoperacao,
                                contabil.dscodcontabil,
                                ct.idpartida,
                                ct.idcreddev as idexterno,
                                'S' as dssistemagerou,
                                ct.idmoeda as idmoeda,
                                0 flrateio,
                                pg.nconta as idcontrapartida,
                                " + idusuario + @" idusuario,
                                dtinclusao='" + dataInclusao + @"'  ,
                                pg.idfatagrupada
                                from contas ct
                                join pagamentos pg on pg.idconta = ct.idconta
                                join contascontabeis contabil on contabil.idcontacontabil = ct.idpartida
                                join contascontabeis despesa on despesa.idcontacontabil = ct.idcontrapartida
                                join pessoas pe on pe.idpessoa = ct.idcreddev
                                where ct.idtitulo in (" + idtitulos + ")";

            strSqlRegerar.Append(detalhe3);

            return strSqlRegerar;
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside an N'...' literal, e.g. d'agua becomes
        /// d''agua; null stays null.
        /// </summary>
        private static String textoSql(String valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Parses and reprints with the invariant culture, so the result uses a dot decimal: " 12.5
        /// " becomes 12.5, while null, blank or non-numeric text becomes the literal NULL.
        /// </summary>
        private static String numeroSql(String valor)
        {
            decimal numero;
            if (valor != null && decimal.TryParse(valor.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out numero))
            {
                return numero.ToString(CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        /// <summary>
        /// Keeps only digits, commas, minus signs and whitespace, dropping everything else instead
        /// of rejecting it: "12, 15;x" becomes "12, 15", and null becomes empty.
        /// </summary>
        private static String listaIdsSql(String valor)
        {
            if (valor == null)
            {
                return "";
            }
            return new String(valor.Where(c => Char.IsDigit(c) || c == ',' || c == '-' || Char.IsWhiteSpace(c)).ToArray());
        }
        #endregion funcoes
    }
}
