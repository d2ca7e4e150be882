using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public partial class cLancamentos : cGeradorSql
    {
        #region Lançamentos Vendas Mes
        /// <summary>
        /// Adds one system-generated entry for a sale inside the caller's transaction.
        /// dscomplemento must not be null. Empty dtlancamento or dtcompetencia fall back to the
        /// sale's own dates.
        /// </summary>
        private void incluilancamento(cVendasMes objvendames,
                                      string idmoeda,
                                      string dsoperacao,
                                      string dscomplemento,
                                      string dscomplementoII,
                                      string vlvalor,
                                      string idcontacontabil,
                                      string idreduzido,
                                      string idexterno,
                                      string vlvalormo,
                                      string vlcambio,
                                      int idusuario,
                                      string idpacote,
                                      SqlTransaction transacao,
                                      string dtlancamento = "",
                                      string dtcompetencia = "",
                                      int idUnidadeItem = 0,
                                      int idItem = 0,
                                      string dsoperacaocontas = "",
                                      string idescala = null,
                                      string idcontrapartida = null,
                                      string idcartoesdavenda = "",
                                      string provisionarcontasdespesasdavenda = "0")
        {
            #region Insere Lancamento
            // A new instance per call, bound to the caller's transaction, so this entry carries no
            // fields from an earlier one.
            cLancamentos objLancamentos = new cLancamentos(transacao);
            // Dates are normalized to yyyy-MM-dd whatever their source. The sale's dtlancamento
            // supplies the posting date when none is given.
            if (dtlancamento == "")
            {
                dtlancamento = Convert.ToDateTime(objvendames.getValor("dtlancamento")).ToString("yyyy-MM-dd");
            }
            // The sale's dDataContabil supplies the competence date when none is given.
            if (dtcompetencia == "")
            {
                dtcompetencia = Convert.ToDateTime(objvendames.getValor("dDataContabil")).ToString("yyyy-MM-dd");
            }

            // Keeps at most 60 characters; a 75-character text loses its last 15.
            if (dscomplemento.Length > 60)
                dscomplemento = dscomplemento.Substring(0, 60);

            // idvenda ties the entry to the sale. idlancamentodavenda below repeats it and is the
            // column deletaLancamento matches on.
            objLancamentos.addCampo("idvenda", objvendames.getValor("idVenda"), true);

            // idItem is written only when positive, so 0 leaves the entry tied to the sale as a
            // whole.
            if (idItem > 0)
            {
                objLancamentos.addCampo("idItem", idItem.ToString(), true);
            }

            // With no item unit, both unit and company come from the sale's idEmpresa. Otherwise
            // both take idUnidadeItem.
            if (idUnidadeItem == 0)
            {
                objLancamentos.addCampo("idunidade", objvendames.getValor("idEmpresa"), true);
                objLancamentos.addCampo("idempresa", objvendames.getValor("idEmpresa"), true);
            }
            else
            {
                objLancamentos.addCampo("idunidade", idUnidadeItem.ToString(), true);
                objLancamentos.addCampo("idempresa", idUnidadeItem.ToString(), true);
            }
            // Provisioned entries get only movement and competence dates. The others are also due
            // and paid on the posting date.
            if (provisionarcontasdespesasdavenda == "1")
            {
                objLancamentos.addCampo("dtmovimento", Convert.ToDateTime(dtlancamento).ToString("yyyy-MM-dd"), true);
                objLancamentos.addCampo("dtCompetencia", Convert.ToDateTime(dtcompetencia).ToString("yyyy-MM-dd"), true);
            }
            else
            {
                objLancamentos.addCampo("dtmovimento", Convert.ToDateTime(dtlancamento).ToString("yyyy-MM-dd"), true);
                objLancamentos.addCampo("dtCompetencia", Convert.ToDateTime(dtcompetencia).ToString("yyyy-MM-dd"), true);
                objLancamentos.addCampo("dtvencimento", Convert.ToDateTime(dtlancamento).ToString("yyyy-MM-dd"), true);
                objLancamentos.addCampo("dtpagamento", Convert.ToDateTime(dtlancamento).ToString("yyyy-MM-dd"), true);
            }
            // 'S' marks the row as system-generated. deletaLancamento removes only 'S' rows, and
            // listaLancamentos hides them unless a refund id is set.
            objLancamentos.addCampo("dssistemagerou", 'S', true);
            objLancamentos.addCampo("idcentrocusto", objvendames.getValor("idCentroCusto"), true);
            objLancamentos.addCampo("dscomplemento", dscomplemento, true);
            objLancamentos.addCampo("dscomplementoII", dscomplementoII, true);
            // Decimal commas become points, e.g. "1234,56" -> "1234.56". vlvalormo and vlcambio
            // get the same treatment.
            objLancamentos.addCampo("vlvalor", vlvalor.Replace(",", "."), true);
            objLancamentos.addCampo("idcontacontabil", idcontacontabil, true);
            objLancamentos.addCampo("idreduzido", idreduzido, true);
            objLancamentos.addCampo("idexterno", idexterno, true);
            objLancamentos.addCampo("idpacote", idpacote, true);
            objLancamentos.addCampo("vlvalormo", vlvalormo.Replace(",", "."), true);
            objLancamentos.addCampo("vlcambio", vlcambio.Replace(",", "."), true);
            objLancamentos.addCampo("dsoperacao", dsoperacao, true);
            objLancamentos.addCampo("idlancamentodavenda", objvendames.getValor("idVenda"), true);
            objLancamentos.addCampo("idmoeda", idmoeda, true);
            objLancamentos.addCampo("dsoperacaocontas", dsoperacaocontas, true);
            objLancamentos.addCampo("idescala", idescala, true);
            objLancamentos.addCampo("idreduzidocpartida", idcontrapartida, true);
            objLancamentos.addCampo("idcartoesdavenda", idcartoesdavenda, true);
            objLancamentos.Insert(idusuario);
            #endregion
        }
        #endregion
        #region Lista Lançamentos
        /// <summary>
        /// One page of manually entered entries, plus generated ones linked to a refund.
        /// dtmovimento2 and idconta are appended verbatim as SQL, so each must be empty or a
        /// complete "AND ..." clause.
        /// </summary>
        public DataTable listaLancamentos(string dsfiltro, int iDisplayStart, int iDisplayLength, string dtmovimento2, string idconta)
        {

            string strsql = @"
                select *
                from (
                SELECT  idlancamento, lancamentos.idunidade, idempresa, dtmovimento, dtcompetencia, lancamentos.dscomplemento, dscomplementoII,
                vlvalor, idcentrocusto, lancamentos.idcontacontabil, idhistorico, idreduzido, idexterno, dsoperacao, idlancamentocpartida,
                idreduzidocpartida, idexternocpartida, idcontacontabilcpartida, idunidadecpartida,
                dssistemagerou, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                idservico,vlvalormoeda,vlcambio,moedas.dsSimbolo as moeda
                FROM    lancamentos 
                        left outer join contascontabeis on contascontabeis.idcontacontabil = lancamentos.idreduzido
						left outer join moedas on moedas.IdMoeda = contascontabeis.idmoeda
                        left outer join usuarios usu on usu.idusuario = lancamentos.idusuario
                WHERE   1=1 and (dssistemagerou = 'N'  or  not idreembolsorecebido is null or not idreembolsopago is null  or not idreembolsolucro is null)
                " + dtmovimento2 + @" " + idconta + @"
 ";


            // The search text is matched as a substring against every listed column. Single quotes
            // are doubled so the text stays inside the LIKE literals.
            if (dsfiltro != "")
            {
                dsfiltro = (dsfiltro ?? "").Replace("'", "''");
                strsql = strsql + " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')";
            }

            // Page bounds are 1-based over ROW_NUMBER ordered by idlancamento. Start 20 with
            // length 10 gives rows 21 to 30.
            strsql += ") Derived where RowNumber between " + (iDisplayStart + 1) + " and " + (iDisplayStart + iDisplayLength);

            return executaQuerySql(strsql, true);
        }
        /// <summary>
        /// Total for the paging of listaLancamentos. It must keep the same WHERE as that query, or
        /// pages and total disagree. The count is the size of the returned table.
        /// </summary>
        public int countLancamentos(object dsfiltro, object dtmovimento2, string idconta)
        {
            // dtmovimento2 and idconta go in through string.Format as ready-made SQL clauses, as
            // in listaLancamentos.
            string sql = string.Format(@"
                  SELECT   idlancamento, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                idservico
                  FROM     lancamentos
                  WHERE    1=1 and (dssistemagerou = 'N'  or  not idreembolsorecebido is null or not idreembolsopago is null  or not idreembolsolucro is null)  {0} {1}
", dtmovimento2, idconta);
            if (dsfiltro != "")
            {
                dsfiltro = Convert.ToString(dsfiltro).Replace("'", "''");
                sql = sql + " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
                sql = sql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')";
            }
            DataTable dtsql = executaQuerySql(sql, true);
            return dtsql.Rows.Count;
        }


        /*
         * Pega as informaçoes a partir do ID de um lancamento
         */
        public DataTable getLancamentoCambio(object id)
        {
            // vlcambio is cast to decimal(6,4): four decimal places and at most 99.9999. A larger
            // rate makes SQL Server raise an arithmetic overflow.
            string strsql =
                @"
                      SELECT  l.idlancamento, l.idlancamentocpartida, Uni.idunidade AS idunidadedebito, l.idunidadecpartida AS idunidadecredito, l.idvenda,
                    l.vlvalor, l.vlvalormo AS vlvalormo,cast(l.vlcambio as decimal(6,4)) AS vlcotacao, l.idhistorico, l.dscomplemento, l.dscomplementoII,
                    l.dtcompetencia AS dtcompetencia, l.idservico, l.idpacote, l.idcentrocusto, l.dtmovimento AS dtmovimento,
                    ccd.idcontacontabil AS iddebito, ccd.dscodcontabil AS dscodcontabildebito, ccd.idmoeda AS idmoedadebito, M.dsSimbolo AS dssimbolodebito, M.dsFatorConversao AS fatorconversao,
                    ccd.nmcontacontabil+' '+' - '+' Reduzido: ' + CAST(ccd.idcontacontabil AS varchar(30)) AS dsdebito, M.dssigla dssigladebito,
                    ccc.idcontacontabil AS idcredito, ccc.dscodcontabil AS dscodcontabilcredito, ccc.idmoeda AS idmoedaexterno, Mo.dsSimbolo AS dssimboloexterno, Mo.dsFatorConversao AS fatorconversaoexterno,                 
                    ccc.nmcontacontabil+' - '+' Reduzido: ' + CAST(ccc.idcontacontabil AS varchar(30)) AS dscredito, Mo.dssigla dssiglacredito,
                    l.idexterno AS idexternodebito, ccd.flexterno, ccc.flexterno flexternocpartida,
                    P.dsRazao+ ' - ' + ' ID:' +CAST(P.idPessoa AS varchar(20)) AS dsdebitoexterno,
                    l.idexternocpartida AS idexternocredito,
                    Pe.dsRazao+ ' - ' + ' ID:' +CAST(Pe.idPessoa AS varchar(20)) AS dscreditoexterno
                    FROM    lancamentos AS l
                    LEFT JOIN contascontabeis AS ccd ON l.idreduzido = ccd.idcontacontabil
                    LEFT JOIN Moedas AS M ON ccd.idmoeda = M.IdMoeda
                    LEFT JOIN contascontabeis AS ccc ON l.idreduzidocpartida = ccc.idcontacontabil
                    LEFT JOIN Moedas AS Mo ON ccc.idmoeda = Mo.IdMoeda
                    LEFT JOIN unidades AS Uni ON l.idunidade = Uni.idunidade   
                    LEFT JOIN pessoas AS P ON l.idexterno = P.idPessoa
                    LEFT JOIN pessoas AS Pe ON l.idexternocpartida = Pe.idPessoa             
                    WHERE   l.idlancamento = {0}
                    ";

            // The id is converted to Int64 first, so a non-numeric id throws before any query
            // runs. A missing entry gives an empty table.
            strsql = string.Format(strsql, Convert.ToInt64(id));
            return executaQuerySql(strsql, true);
        }

        /*
         * Pega as informaçoes a partir do ID de um lancamento
         */
        public DataTable getLancamento(object id)
        {
            // Unlike getLancamentoCambio, the rate comes back uncast, the pacote name is added and
            // the credit currency also appears under *credito aliases. Every join is LEFT, so
            // absent accounts, persons or pacotes yield nulls rather than dropping the row.
            string strsql =
                @"
                      SELECT  l.idlancamento, l.idlancamentocpartida, Uni.idunidade AS idunidadedebito, l.idunidadecpartida AS idunidadecredito, l.idvenda,
                    l.vlvalor, l.vlvalormo AS vlvalormo, l.vlcambio AS vlcotacao, l.idhistorico, l.dscomplemento, l.dscomplementoII,
                    l.dtcompetencia AS dtcompetencia, l.idservico, l.idpacote, l.idcentrocusto, l.dtmovimento AS dtmovimento,
                    ccd.idcontacontabil AS iddebito, ccd.dscodcontabil AS dscodcontabildebito, ccd.idmoeda AS idmoedadebito, M.dsSimbolo AS dssimbolodebito, M.dsFatorConversao AS fatorconversao,
                    ccd.nmcontacontabil+' ('+CAST(ccd.idcontacontabil AS varchar(30))+')' AS dsdebito, M.dssigla dssigladebito,
                    ccc.idcontacontabil AS idcredito, ccc.dscodcontabil AS dscodcontabilcredito, ccc.idmoeda AS idmoedaexterno, ccc.idmoeda AS idmoedacredito, 
                    Mo.dsSimbolo AS dssimboloexterno, Mo.dsFatorConversao AS fatorconversaoexterno,                 
                    Mo.dsSimbolo AS dssimbolocredito, Mo.dsFatorConversao AS fatorconversacredito,   
                    ccc.nmcontacontabil+' ('+ CAST(ccc.idcontacontabil AS varchar(30))+')' AS dscredito, Mo.dssigla dssiglacredito,
                    l.idexterno AS idexternodebito, ccd.flexterno, ccc.flexterno flexternocpartida,
                    P.dsRazao+ ' - ' + ' ID:' +CAST(P.idPessoa AS varchar(20)) AS dsdebitoexterno,
                    l.idexternocpartida AS idexternocredito,
                    Pe.dsRazao+ ' - ' + ' ID:' +CAST(Pe.idPessoa AS varchar(20)) AS dscreditoexterno,
                    pac.dsNome as dspacote
                    FROM    lancamentos AS l
                    LEFT JOIN contascontabeis AS ccd ON l.idreduzido = ccd.idcontacontabil
                    LEFT JOIN Moedas AS M ON ccd.idmoeda = M.IdMoeda
                    LEFT JOIN contascontabeis AS ccc ON l.idreduzidocpartida = ccc.idcontacontabil
                    LEFT JOIN Moedas AS Mo ON ccc.idmoeda = Mo.IdMoeda
                    LEFT JOIN unidades AS Uni ON l.idunidade = Uni.idunidade   
                    LEFT JOIN pessoas AS P ON l.idexterno = P.idPessoa
                    LEFT JOIN pessoas AS Pe ON l.idexternocpartida = Pe.idPessoa          
                    LEFT JOIN pacotes as pac on pac.idpacote = l.idpacote
                    WHERE   l.idlancamento = {0}
                    ";

            strsql = string.Format(strsql, Convert.ToInt64(id));
            return executaQuerySql(strsql, true);
        }
        #endregion

        #region Moedas
        /// <summary>
        /// Always reads currency 1 only. The format call has no arguments and leaves the text as
        /// is.
        /// </summary>
        public DataTable insereSimbolo()
        {
            string strsql = @"
SELECT idmoeda AS id, dssimbolo AS simbolo
FROM   Moedas
WHERE  idMoeda = 1
";
            strsql = string.Format(strsql);
            return executaQuerySql(strsql, true);
        }

        /// <summary>
        /// Conversion factor of currency 1 only.
        /// </summary>
        public DataTable insereConversao()
        {
            string strsql = @"
SELECT idmoeda AS id, dsFatorConversao AS conversao
FROM   Moedas
WHERE  idMoeda = 1
";
            strsql = string.Format(strsql);
            return executaQuerySql(strsql, true);
        }
        #endregion

        #region Historicos
        /// <summary>
        /// Debit and credit accounts of a historico with their currencies and external persons.
        /// Accounts and currencies use inner joins, so a historico missing any of them returns no
        /// row. Persons are optional.
        /// </summary>
        public DataTable getHistorico(object idhistorico)
        {
            string strsql = @"
SELECT  C.idcontacontabil AS idcontadebito, C.dscodcontabil AS codcontabildebito,
           C.nmcontacontabil + ' (' +CAST(C.idcontacontabil AS varchar(20)) + ')' AS dscontadebito, C.flexterno AS flexternodebito,
           h.extdebito iddebitoexterno, p.dsRazao dsdebitoexterno, C.idmoeda AS idmoedadebito, p.idunidade idunidadedebito, m.dssigla dssigladebito,
           CC.idcontacontabil AS idcontacredito, CC.dscodcontabil AS codcontabilcredito,
           CC.nmcontacontabil + ' (' + CAST(CC.idcontacontabil AS varchar(20)) +')' AS dscontacredito, CC.flexterno AS flexternocredito,
           h.extcredito idcreditoexterno,pp.dsRazao dscreditoexterno, pp.idunidade idunidadecredito, CC.idmoeda AS idmoedacredito, mm.dssigla dssiglacredito
                    FROM    historicos AS H
           JOIN contascontabeis AS C ON H.contadebito = C.idcontacontabil
           JOIN Moedas m ON m.idmoeda = c.idmoeda
           LEFT JOIN pessoas p on p.idPessoa = h.extdebito
           JOIN contascontabeis AS CC ON H.contacredito = CC.idcontacontabil
           JOIN Moedas mm on mm.idmoeda = cc.idmoeda
           LEFT JOIN pessoas pp on pp.idPessoa = h.extcredito
                    WHERE   H.idhistorico = {0}
";
            strsql = string.Format(strsql, Convert.ToInt64(idhistorico));
            return executaQuerySql(strsql, true);
        }
        #endregion
        #region Pesquisa Lançamento
        /// <summary>
        /// Same paging as listaLancamentos, but with no restriction on generated entries. conta,
        /// dscomp, dtmovimento2, valor and idvenda fill {2} to {6} as ready-made SQL clauses; {0}
        /// and {1} are the page bounds.
        /// </summary>
        public DataTable pesquisaLancamento(string   dsfiltro, int iDisplayStart, int iDisplayLength, object conta, object dscomp, object dtmovimento2, object  valor,object idvenda)
        {
            string strsql = @"
                select *
                from (
                    SELECT  idlancamento, lancamentos.idunidade, idempresa, dtmovimento, dtcompetencia, dscomplemento, dscomplementoII,
                            vlvalor, idcentrocusto, lancamentos.idcontacontabil, idhistorico, idreduzido, idexterno, dsoperacao, idlancamentocpartida,
                            idreduzidocpartida, idexternocpartida, idcontacontabilcpartida, idunidadecpartida,
                            dssistemagerou, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                            idservico,vlvalormoeda,vlcambio,moedas.dsSimbolo as moeda, idfatagrupada
                        FROM    lancamentos left outer join contascontabeis on contascontabeis.idcontacontabil = lancamentos.idreduzido
						left outer join moedas on moedas.IdMoeda = contascontabeis.idmoeda
                    WHERE   1=1 {2} {3} {4} {5} {6}
                ";
            if (dsfiltro != "")
            {
                // Braces are doubled as well because string.Format runs after the filter is
                // appended. A "{" typed in the search would otherwise break the format.
                dsfiltro = (dsfiltro ?? "").Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
                strsql = strsql + " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')";
            }
            // The final order by dtmovimento sorts only within the page. Which rows form the page
            // still follows idlancamento.
            strsql += ") Derived where RowNumber between {0} and {1}  order by dtmovimento ";
            strsql = string.Format(strsql,iDisplayStart + 1, iDisplayStart + iDisplayLength, conta, dscomp, dtmovimento2, valor, idvenda);
            return executaQuerySql(strsql, true);
        }

        /// <summary>
        /// Total for pesquisaLancamento. Here the same clauses fill {0} to {4} because there are no
        /// page bounds.
        /// </summary>
        public int countPesquisaLancamento(object dsfiltro, object conta, object dscomp, object dtmovimento2, object valor,object idvenda)
        {
            string strsql = @"
                      SELECT   idlancamento, idunidade, idempresa, dtmovimento, dtcompetencia, dscomplemento, dscomplementoII,
                                vlvalor, idcentrocusto, idcontacontabil, idhistorico, idreduzido, idexterno, dsoperacao, idlancamentocpartida,
                                idreduzidocpartida, idexternocpartida, idcontacontabilcpartida, idunidadecpartida, idhistorico,
                                dssistemagerou, ROW_NUMBER() OVER (order by  lancamentos.idlancamento) as RowNumber,
                                idservico
                      FROM     lancamentos
                      WHERE    1=1  {0} {1} {2} {3} {4}
";
            if (dsfiltro.ToString() != "")
            {
                // Doubles quotes for the LIKE literals and braces for the string.Format that
                // follows.
                dsfiltro = dsfiltro.ToString().Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
                strsql = strsql + " AND (lancamentos.dtmovimento LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idunidade LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idempresa LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.dscomplemento LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.dscomplementoII LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idcentrocusto LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idreduzido LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idexterno LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.dsoperacao LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idservico LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.vlvalor LIKE '%" + dsfiltro + "%'";
                strsql = strsql + " OR lancamentos.idcontacontabil LIKE '%" + dsfiltro + "%')";
            }
            strsql = string.Format(strsql, conta, dscomp, dtmovimento2, valor, idvenda);
            DataTable dtsql = executaQuerySql(strsql, true);
            return dtsql.Rows.Count;
        }
        #endregion

        /// <summary>
        /// Removes the generated entries of a sale, but only those not yet linked to a title,
        /// grouped invoice or payment. Those rows stay.
        /// </summary>
        public void deletaLancamento(object idvenda, bool fechaconexao = true, int iditem = 0)
        {
            string strsql = @"DELETE FROM lancamentos 
                      where idlancamentodavenda = {0} AND dssistemagerou = 'S' and idtitulo is null and idfatagrupada is null and idpagamento is null ";
                      
            // A positive iditem narrows the delete to that item's entries. With 0 the {1}
            // placeholder is never added, so the extra argument is ignored.
            if (iditem > 0)
            {
                strsql += " and iditem  = {1} ";
            }
            strsql = string.Format(strsql, Convert.ToInt64(idvenda), iditem);
            executaQuerySql(strsql, fechaconexao);
        }
        /// <summary>
        /// Undoes the commission records of a grouped invoice. Every step keeps the connection
        /// open, so the caller must close it.
        /// </summary>
        public void atualizaGridComissoesFaturas(object idfatagrupada)
        {
            // Non-numeric ids throw here, before anything is deleted.
            idfatagrupada = Convert.ToInt64(idfatagrupada);
            string strsql = " delete from ComissoesGeradas_vendas where idFatura = {0} ";
            strsql = string.Format(strsql, idfatagrupada);
            executaQuerySql(strsql, false);

            strsql = "delete from comissoesgeradas where idFatura = {0}";
            strsql = string.Format(strsql,idfatagrupada);
            executaQuerySql(strsql, false);

            // Must run before vendaitens.idfatcomissao is cleared below. This subquery finds the
            // sales through that column and would match nothing afterwards.
            strsql = "update vendames set dDataPagamentoEmissor = null where idvenda in (select idvenda from vendaitens where idfatcomissao = {0} group by idvenda) ";
            strsql = string.Format(strsql, idfatagrupada);
            executaQuerySql(strsql, false);

            strsql = "update vendaitens set idfatcomissao = null ,ncomissaoemissor = 0,ncomissaoemissormo = 0, idmeta = null,permeta = null, NPEREMISSOR = 0 where idfatcomissao = {0}";
            strsql = string.Format(strsql, idfatagrupada);
            executaQuerySql(strsql, false);

            // Cancelled-commission and manager-commission links to the same invoice are reset
            // separately, each on its own column.
            strsql = "update vendaitens set IDFATCOMISSAOCANCELADA   = null ,NCOMISSAOEMISSORCANCELADAMO  = 0,NCOMISSAOEMISSORCANCELADA   = 0  where IDFATCOMISSAOCANCELADA = {0}";
            strsql = string.Format(strsql, idfatagrupada);
            executaQuerySql(strsql, false);

            strsql = "update vendaitens set idfatcomissaogerente=null ,NCOMISSAOGERENTE=0,NCOMISSAOGERENTEMO=0, idmetagerente=null,permetagerente=null, npergerente= 0 where idfatcomissaogerente = {0}";
            strsql = string.Format(strsql, idfatagrupada);
            executaQuerySql(strsql, false);

            // Account entries created for the commission invoice are removed last.
            strsql = "delete from contas where idFatComissao = {0}";
            strsql = string.Format(strsql, idfatagrupada);
            executaQuerySql(strsql, false);

        }
    }
   
}
