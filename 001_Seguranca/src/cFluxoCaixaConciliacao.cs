/*
 * Builds and runs the read queries for reconciling imported statements against ledger entries,
 * titles and payments, plus one soft-delete. Each method composes a SQL string and passes it to
 * the inherited executaQuerySql, which returns the rows as a DataTable. Text arguments are
 * filtered first: escaparTexto doubles single quotes for values placed inside quoted literals, and
 * somenteIds keeps only digits, commas, spaces and hyphens for id lists. Most optional filters are
 * added as AND clauses only when their argument is positive or non-empty.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace Seguranca { 
    /// <summary>
    /// Bound to the FluxoCaixaConciliacao table; executaQuerySql and the trasacao and conexao
    /// fields come from cGeradorSql.
    /// </summary>
    public class cFluxoCaixaConciliacao : cGeradorSql {
        public cFluxoCaixaConciliacao()
            : base("FluxoCaixaConciliacao", null, "") {
        }
        /// <summary>
        /// Lets this object work inside a caller's transaction by storing that transaction and the
        /// connection it belongs to in the inherited trasacao and conexao fields.
        /// </summary>
        public cFluxoCaixaConciliacao(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("FluxoCaixaConciliacao") {
            // With a null transaction both fields keep whatever the one-argument base constructor
            // gave them.
            if (ttransacao != null) {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// These properties mirror the columns of one FluxoCaixaConciliacao row as listed by
        /// getFluxoCaixaConciliacao.
        /// </summary>
        public int idFluxoCaixaConciliacao { get; set; }
        public string banco { get; set; }
        public decimal saldoInicial { get; set; }
        public decimal creditoTotal { get; set; }
        public decimal debitoTotal { get; set; }
        public decimal saldoTotal { get; set; }

        /// <summary>
        /// Doubles every single quote so the value cannot close the quoted SQL literal it is placed
        /// in, e.g. it's becomes it''s. Null and empty input come back unchanged.
        /// </summary>
        private static string escaparTexto(string valor) {
            if (string.IsNullOrEmpty(valor))
                return valor;
            return valor.Replace("'", "''");
        }

        /// <summary>
        /// Drops every character except digits, commas, spaces and hyphens while keeping the order
        /// of the rest, e.g. "12, 34;x" becomes "12, 34", ready for an IN list or an equality. Null
        /// and empty input come back unchanged.
        /// </summary>
        private static string somenteIds(string valor) {
            if (string.IsNullOrEmpty(valor))
                return valor;
            return new string(valor.Where(ch => char.IsDigit(ch) || ch == ',' || ch == ' ' || ch == '-').ToArray());
        }

        /// <summary>
        /// Marks the import as deleted by setting excluido to 1 rather than removing the row; the
        /// excluido = 0 filter in getFluxoCaixaConciliacao then hides it. The argument must reduce
        /// to one number, because a list such as "1,2" or an empty value leaves the WHERE clause
        /// malformed and the statement fails.
        /// </summary>
        public void limparImportacoes(string idFluxoCaixaConciliacao) {
            idFluxoCaixaConciliacao = somenteIds(idFluxoCaixaConciliacao);
            var query = $@"UPDATE FluxoCaixaConciliacao SET excluido = 1 where idFluxoCaixaConciliacao = {idFluxoCaixaConciliacao}";
            executaQuerySql(query, false);
        }

        /// <summary>
        /// Lists the ledger entries of one account (idreduzido) between two dates, both inclusive.
        /// The amount is signed: 'C' keeps vlvalor and any other operation negates it, so 150 with
        /// 'D' becomes -150. conciliado is 1 when the entry points at a
        /// FluxoCaixaConciliacaoDetalhes row.
        /// </summary>
        public DataTable getLancamentos(int idContaContabil, string dtInicial, string dtFinal, int statusConciliado) {
            // The dates go into quoted literals for SQL Server to convert, so they must be in a
            // format it accepts.
            dtInicial = escaparTexto(dtInicial);
            dtFinal = escaparTexto(dtFinal);
            var query = $@"  select idlancamento, dscomplemento, dsoperacao, dtmovimento ,
                                    case when dsoperacao = 'C' then vlvalor else vlvalor * (-1) end as vlvalorCreditoDebito, 
                                    case when l.idFluxoCaixaConciliacaoDetalhes is not null then 1         	  
                                         else 0 
                                    end as conciliado	
                             from lancamentos l                         
                             where idreduzido = {idContaContabil} 
                             and dtmovimento >= '{dtInicial}' and dtmovimento <= '{dtFinal}' ";
            // Above 0 keeps reconciled entries, exactly 0 keeps unreconciled ones, and a negative
            // value adds no filter, so -1 returns both.
            if (statusConciliado > 0)
                query += " and idFluxoCaixaConciliacaoDetalhes is not null ";
            else if (statusConciliado == 0)
                query += " and idFluxoCaixaConciliacaoDetalhes is null ";

            // Reconciled entries (1) come before unreconciled ones (0); the order inside each
            // group is not fixed.
            query += " order by conciliado desc ";
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Lists imports that have not been soft deleted, with their opening and total balances.
        /// </summary>
        public DataTable getFluxoCaixaConciliacao() {
            // Besides the columns the properties mirror, it also returns dtInicial, dtFinal and
            // arquivo, which have no property here.
            var query = @"
                      select idFluxoCaixaConciliacao, banco, saldoInicial , creditoTotal , debitoTotal , saldoTotal , dtInicial, dtFinal, arquivo
                      from FluxoCaixaConciliacao fcc where excluido = 0 ;";
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Returns contas rows whose nrfatura is in a comma-separated list such as "101,102"; rows
        /// with nrfatura 0 are left out even when 0 is listed. The list needs at least one number,
        /// since null or empty produces IN () and SQL Server rejects it.
        /// </summary>
        public DataTable getTitulosPorFatura(string nrfatura) {
            nrfatura = somenteIds(nrfatura);
            var query = @"SELECT 
                               c.nrfatura,  c.dtemissao, c.idvenda, c.idtitulo, c.vltitulo, c.vltitulomo, c.idconta
                            FROM contas c 
                            WHERE c.nrfatura <> 0 and c.nrfatura in (" + nrfatura + ")";
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Returns at most one row for a sale with nSituacao 1 that is linked to a contas row. Each
        /// id narrows the search only when positive, so 0 for both matches any such sale, and when
        /// several rows match, which one comes back is not fixed.
        /// </summary>
        public DataTable getSituacaoVendaPorTituloENrFatura(int idtitulo, int nrfatura) {
            var query = $@"SELECT top(1) vm.nSituacao, vm.idVenda  
                            FROM contas c
                            JOIN VendaMes vm on vm.idVenda = c.idvenda 
                            WHERE vm.nSituacao = 1 ";
            if (idtitulo > 0)
                query += $" and c.idtitulo = {idtitulo}";
            if (nrfatura > 0)
                query += $" and c.nrfatura = {nrfatura}";

            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Sums payments in a date range with their titles. tpconta 1 keeps values positive and is
        /// labelled RECEBIDO; any other type negates them, so a payment of 80 with tpconta 2 gives
        /// valorPago -80, labelled PAGO. Two grouped SELECTs are combined. The first is keyed by
        /// nrfatura with idtitulo and idconta set to 0. The second is keyed by idtitulo and idconta
        /// with nrfatura set to 0.
        /// </summary>
        public DataTable getFatAgrupada(string dtInicial, string dtFinal, string idpessoa, string idfatagrupada) {
            dtInicial = escaparTexto(dtInicial);
            dtFinal = escaparTexto(dtFinal);
            // Both ids become bare equality values, so each must reduce to a single number; null
            // or empty skips that filter.
            idpessoa = somenteIds(idpessoa);
            idfatagrupada = somenteIds(idfatagrupada);
            // dsbaixapartot 'T' maps to TOTAL and 'P' to PARCIAL, anything else to null. The LEFT
            // JOINs keep payments whose title has no sale or package, and Pacote is then null.
            var query = @"
                            select t.* from (
                            select  0 as idtitulo, 0 as idconta, c.nrfatura, p.Idfatagrupada, p.ddata, c.dsoperacao,c.idcreddev, ps.dsRazao,pac.DsNome as Pacote,
	                            sum(case c.tpconta when 1 then c.vltitulo ELSE c.vltitulo *-1 end) as vltitulo,
	                            sum(case c.tpconta when 1 then c.vltitulomo ELSE c.vltitulomo *-1 end) as vltituloMO,
	                            sum(case c.tpconta when 1 then p.nvalor ELSE p.nvalor *-1 end) as valorPago, 
	                            sum(case c.tpconta when 1 then p.nvalorMo ELSE p.nvalorMo *-1 end) as valorPagoMO,	
	                            case when c.tpconta = 1 then 'RECEBIDO' when c.tpconta = 2 then 'PAGO' end as status,
	                            case when p.dsbaixapartot = 'T' then 'TOTAL' when p.dsbaixapartot = 'P' then 'PARCIAL' end as statusTipoBaixa,
                                case when c.tpconta = 1 then '#7FBF7F'    	                    
                                         when c.tpconta = 2 then '#FF7373' 
                                end as corstatus, 
                                '#C6E2FF' as corPacote
                            from Pagamentos p 
                            join contas c on c.idconta = p.idconta
                            join pessoas ps on ps.idPessoa = c.idcreddev
                            LEFT JOIN VendaMes vm on vm.idVenda = c.idvenda 
	                        LEFT JOIN Pacotes pac on pac.IdPacote = vm.IdPacote 
                            where p.ddata >= '" + dtInicial + @"' and p.ddata <= '" + dtFinal + @"' ";
            // The same optional filters are added to both SELECTs so the two halves of the UNION
            // cover the same payments.
            if (!string.IsNullOrEmpty(idpessoa))
                query += " and c.idcreddev = " + idpessoa;

            if (!string.IsNullOrEmpty(idfatagrupada))
                query += " and p.Idfatagrupada = " + idfatagrupada;

            // dsbaixapartot and tpconta are grouped on, so a total and a partial payment on the
            // same date stay in separate rows.
            query += " group by c.nrfatura,p.Idfatagrupada, p.dsbaixapartot,p.ddata,c.dsoperacao,c.idcreddev, ps.dsRazao,c.tpconta, pac.DsNome";

            // UNION, not UNION ALL, so identical rows are merged within and across the two halves.
            query += @" union 
                        select c.idtitulo, c.idconta, 0 as nrfatura, p.Idfatagrupada, p.ddata, c.dsoperacao, c.idcreddev, ps.dsRazao,	pac.DsNome as Pacote,	
	                        sum(case c.tpconta when 1 then c.vltitulo ELSE c.vltitulo *-1 end) as vltitulo,
	                        sum(case c.tpconta when 1 then c.vltitulomo ELSE c.vltitulomo *-1 end) as vltituloMO,
	                        sum(case c.tpconta when 1 then p.nvalor ELSE p.nvalor *-1 end) as valorPago, 
	                        sum(case c.tpconta when 1 then p.nvalorMo ELSE p.nvalorMo *-1 end) as valorPagoMO,
	                        case when c.tpconta = 1 then 'RECEBIDO' when c.tpconta = 2 then 'PAGO' end as status,
	                        case when p.dsbaixapartot = 'T' then 'TOTAL' when p.dsbaixapartot = 'P' then 'PARCIAL' end as statusTipoBaixa,
                            case when c.tpconta = 1 then '#7FBF7F'    	                    
                                 when c.tpconta = 2 then '#FF7373' 
                            end as corstatus, 
                            '#C6E2FF' as corPacote
                        from Pagamentos p 
                        join contas c on c.idconta = p.idconta
                        join pessoas ps on ps.idPessoa = c.idcreddev
                        LEFT JOIN VendaMes vm on vm.idVenda = c.idvenda 
	                    LEFT JOIN Pacotes pac on pac.IdPacote = vm.IdPacote 
                    where p.ddata >= '" + dtInicial + @"' and p.ddata <= '" + dtFinal + @"' ";
            if (!string.IsNullOrEmpty(idpessoa))
                query += " and c.idcreddev = " + idpessoa;

            if (!string.IsNullOrEmpty(idfatagrupada))
                query += " and p.Idfatagrupada = " + idfatagrupada;

            // The outer query keeps only rows with a nonzero idtitulo and sorts them by payment
            // date.
            query += @" group by c.idtitulo,c.idconta,p.Idfatagrupada, p.dsbaixapartot,p.ddata,c.dsoperacao,c.idcreddev, ps.dsRazao,c.tpconta, pac.DsNome) as t
                       where t.idtitulo <> 0
                       order by t.ddata ";

            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Lists individual payments in a date range, one row per payment with no grouping,
        /// together with the title type and the currency acronym; a null njurosdesc is returned as
        /// 0. Each id narrows the result only when positive. Because the type and currency joins
        /// are inner joins, payments whose title has no matching tipotitulo or Moedas row are left
        /// out.
        /// </summary>
        public DataTable getPagamentosFatAgrupada(int idFatAgrupada, int idtitulo, string dtInicial, string dtFinal) {
            dtInicial = escaparTexto(dtInicial);
            dtFinal = escaparTexto(dtFinal);
            var query = @"select c.idtitulo, p.ddata, c.idtptitulo, t.dstipotitulo, c.idmoeda, m.dssigla, p.nvalor, p.nvalorMo, p.ntaxacambio, isnull(p.njurosdesc,0) njurosdesc, p.dsobs
                            from Pagamentos p 
                            join contas c on c.idconta = p.idconta
                            join tipotitulo t on t.idtipotitulo = c.idtptitulo
                            join Moedas m on m.IdMoeda = c.idmoeda
                            where p.ddata >= '" + dtInicial + @"' and p.ddata <= '" + dtFinal + @"' ";
            if (idFatAgrupada > 0)
                query += $" AND p.Idfatagrupada = {idFatAgrupada}";
            if (idtitulo > 0)
                query += $" AND c.idtitulo = {idtitulo}";

            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Turns the six account slots of one FatAgrupadaContas row into up to six rows labelled
        /// CONTA1 to CONTA6, each with that slot's account, amount, exchange rate and
        /// foreign-currency value. The inner join drops a slot whose account is null or matches no
        /// contascontabeis row. Column names come from the first SELECT; the later ones only need
        /// matching positions.
        /// </summary>
        public DataTable getContasContabeisFatAgrupada(int idFatAgrupada) {
            var query = $@"SELECT 'CONTA1' as titulo, fac.CONTA1 as CONTA, cc.nmcontacontabil, fac.PAGOVALCONTA1 AS PAGOVALCONTA, fac.CAMBIOCONTA1 AS CAMBIOCONTA, fac.VALORNAMOEDA1 AS VALORNAMOEDA
                            FROM FatAgrupadaContas fac 
                            JOIN contascontabeis cc on cc.idcontacontabil = fac.CONTA1
                            WHERE fac.IDFATAGRUPADA = {idFatAgrupada}
                            UNION
                            SELECT 'CONTA2', fac.CONTA2, cc.nmcontacontabil, fac.PAGOVALCONTA2, fac.CAMBIOCONTA2, fac.VALORNAMOEDA2
                            FROM FatAgrupadaContas fac 
                            join contascontabeis cc on cc.idcontacontabil = fac.CONTA2
                            WHERE fac.IDFATAGRUPADA = {idFatAgrupada}
                            UNION
                            SELECT 'CONTA3', fac.CONTA3, cc.nmcontacontabil, fac.PAGOVALCONTA3, fac.CAMBIOCONTA3, fac.VALORNAMOEDA3
                            FROM FatAgrupadaContas fac 
                            join contascontabeis cc on cc.idcontacontabil = fac.CONTA3
                            WHERE fac.IDFATAGRUPADA = {idFatAgrupada}
                            UNION
                            SELECT 'CONTA4', fac.CONTA4, cc.nmcontacontabil, fac.PAGOVALCONTA4, fac.CAMBIOCONTA4, fac.VALORNAMOEDA4
                            FROM FatAgrupadaContas fac 
                            join contascontabeis cc on cc.idcontacontabil = fac.CONTA4
                            WHERE fac.IDFATAGRUPADA = {idFatAgrupada}
                            UNION
                            SELECT 'CONTA5', fac.CONTA5, cc.nmcontacontabil, fac.PAGOVALCONTA5, fac.CAMBIOCONTA5, fac.VALORNAMOEDA5
                            FROM FatAgrupadaContas fac 
                            join contascontabeis cc on cc.idcontacontabil = fac.CONTA5
                            WHERE fac.IDFATAGRUPADA = {idFatAgrupada}
                            UNION
                            SELECT 'CONTA6', fac.CONTA6, cc.nmcontacontabil, fac.PAGOVALCONTA6, fac.CAMBIOCONTA6, fac.VALORNAMOEDA6
                            FROM FatAgrupadaContas fac 
                            join contascontabeis cc on cc.idcontacontabil = fac.CONTA6
                            WHERE fac.IDFATAGRUPADA = {idFatAgrupada};";
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Returns every payment of the listed titles with type, currency and counterparty name. A
        /// title with several payments gives several rows, and one without payments gives none
        /// because Pagamentos is inner-joined. As in getTitulosPorFatura, the list must hold at
        /// least one id.
        /// </summary>
        public DataTable getTitulosBaixados(string titulos) {
            titulos = somenteIds(titulos);
            var query = @"
                   select c.idconta, c.idtitulo, p.ddata, c.idtptitulo, t.dstipotitulo, 
		                    c.idmoeda, m.dssigla, c.idcreddev, p2.dsRazao,
		                    p.nvalor, p.nvalorMo, p.ntaxacambio, isnull(p.njurosdesc,0) njurosdesc, p.dsobs 
                    from contas c 
                    join Pagamentos p on p.idconta = c.idconta
                    join tipotitulo t on t.idtipotitulo = c.idtptitulo
                    join Moedas m on m.IdMoeda = c.idmoeda
                    join pessoas p2 on p2.idPessoa = c.idcreddev
                    where c.idtitulo in (" + titulos + ");";
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Lists open titles (naberfech = 0) with signed amounts, paid values and balances, plus
        /// the counterparty's deposit and ChavePix columns. By default it combines two parts with a
        /// UNION. The first has titles with an nrfatura, one row per nrfatura, counterparty, type,
        /// currency, package, deposit data and due date, with idconta and idtitulo 0 and paid 0.
        /// The second has titles without an nrfatura, one row per account. When
        /// listarApenasFaturados is above 0, that union is replaced by a single per-account query.
        /// </summary>
        public DataTable getFluxoCaixaContas(string dtInicial, string dtFinal, string tipoTitulos, string periodo, string idMoeda, int idAgrupamentoFechaFxCxa, int listarApenasFaturados, int tpconta) {
            dtInicial = escaparTexto(dtInicial);
            dtFinal = escaparTexto(dtFinal);
            tipoTitulos = somenteIds(tipoTitulos);
            idMoeda = somenteIds(idMoeda);
            // The summed balances use the LEFT JOIN to Pagamentos. In every branch payments are
            // summed per account before the join and a title with no payments counts as paid 0.
            var query = @"
                    SELECT 
                        0 as idconta, 0 as idtitulo, c.nrfatura, 0 as idparcela, c.idcreddev, p.dsRazao, pac.DsNome as Pacote,
                        c.idtptitulo, t.dstipotitulo, c.idmoeda, m.dssigla,
                        case c.tpconta when 1 then sum(c.vltitulo) ELSE sum(c.vltitulo)*-1 end as vltitulo,
                        case c.tpconta when 1 then sum(c.vltitulomo) ELSE sum(c.vltitulomo)*-1 end as vltitulomo,    0 valorPago, 0 as valorPagomo,
                        case c.tpconta when 1 then sum(c.vltitulo)-isnull(sum(pgto.nvalor),0) ELSE (sum(c.vltitulo)-isnull(sum(pgto.nvalor),0))*-1 end as vlSaldo,
                        case c.tpconta when 1 then sum(c.vltitulomo)-isnull(sum(pgto.nvalormo),0) ELSE (sum(c.vltitulomo)-isnull(sum(pgto.nvalormo),0))*-1 end as vlSaldomo,                    
                        case when c.tpconta = 1 then 'A RECEBER'    	                    
                            when c.tpconta = 2 then 'A PAGAR' end as status,
                          case when c.tpconta = 1 then '#7FBF7F'    	                    
                                when c.tpconta = 2 then '#FF7373' end as corstatus, '#C6E2FF' as corPacote,
                        p.ChavePix,
						p.dsTipoChavePix,
						p.dsBancoDeposito,
						p.nBancoDepositoDig,
						p.dsAgenciaDeposito,
						p.nAgenciaDepositoDig,
						p.dsContaDeposito,
						p.nContaDepositoDig,
						p.dsTitularContaDeposito,
						p.dsDocumentoContaDeposito,
						p.dsTipoContaOperacao,
                        c.dtvencimento
                    FROM contas c
                    JOIN pessoas p on p.idPessoa = c.idcreddev
                    JOIN Moedas m on m.IdMoeda = c.idmoeda
                    JOIN tipotitulo t on t.idtipotitulo = c.idtptitulo
                    LEFT JOIN VendaMes vm on vm.idVenda = c.idvenda 
                    LEFT JOIN Pacotes pac on pac.IdPacote = vm.IdPacote 
                    LEFT JOIN (select idconta, sum(nvalor) as nvalor, sum(nvalormo) as nvalormo from Pagamentos group by idconta) pgto on pgto.idconta = c.idconta
                    LEFT JOIN AdmCC ac on ac.idadmcc  = t.idadmcc 
                    WHERE c.nrfatura is not null and c.naberfech = 0 ";

            // periodo "0" filters on dtemissao and "1" on dtvencimento, both inclusive; any other
            // value adds no date filter.
            if (periodo == "0")
                query += " AND c.dtemissao >= '" + dtInicial + "' and c.dtemissao <= '" + dtFinal + "' ";
            if (periodo == "1")
                query += " AND c.dtvencimento >= '" + dtInicial + "' and c.dtvencimento <= '" + dtFinal + "' ";

            if (!string.IsNullOrEmpty(idMoeda))
                query += " AND c.idmoeda = " + idMoeda;

            // This filter matches through the AdmCC row of the title's type, so when it is on,
            // titles whose type has no AdmCC row drop out because ac.idadmcc is null for them.
            if (idAgrupamentoFechaFxCxa > 0)
                query += $" AND ac.idadmcc = {idAgrupamentoFechaFxCxa}";

            if (tpconta > 0)
                query += $" AND c.tpconta = {tpconta}";

            // tipoTitulos is a comma-separated IN list which, after somenteIds, holds only digits,
            // commas, spaces and hyphens.
            if (!string.IsNullOrEmpty(tipoTitulos))
                query += " AND c.idtptitulo in (" + tipoTitulos + ") ";

            // Every non-aggregated column of the SELECT is listed, as SQL Server requires, and
            // tpconta is among them so the sign CASE can wrap the sums.
            query += @"  GROUP BY 
                        c.nrfatura, c.idcreddev, p.dsRazao,
                        c.idtptitulo,t.dstipotitulo,c.idmoeda, m.dssigla, c.tpconta, c.naberfech, pac.DsNome,p.ChavePix,
							    p.dsTipoChavePix,
								p.dsBancoDeposito,
								p.nBancoDepositoDig,
								p.dsAgenciaDeposito,
								p.nAgenciaDepositoDig,
								p.dsContaDeposito,
								p.nContaDepositoDig,
								p.dsTitularContaDeposito,
								p.dsDocumentoContaDeposito,
								p.dsTipoContaOperacao, c.dtvencimento  ";
            // idconta is part of this grouping, so each account forms its own row and the sums
            // reduce to that account's own values.
            query += @"
                    UNION
                    SELECT 
                       c.idconta, c.idtitulo, isnull(c.nrfatura,0) as nrfatura, c.idparcela, c.idcreddev, p.dsRazao, pac.DsNome as Pacote,
                       c.idtptitulo, t.dstipotitulo, c.idmoeda, m.dssigla,
                       case c.tpconta when 1 then sum(c.vltitulo) ELSE sum(c.vltitulo)*-1 end as vltitulo,
                       case c.tpconta when 1 then sum(c.vltitulomo) ELSE sum(c.vltitulomo)*-1 end as vltitulomo,
                       case c.tpconta when 1 then sum(pgto.nvalor) ELSE sum(pgto.nvalor)*-1 end as valorPago,
                       case c.tpconta when 1 then sum(pgto.nvalormo) ELSE sum(pgto.nvalormo)*-1 end as valorPagomo,   
                       case c.tpconta when 1 then sum(c.vltitulo)-isnull(sum(pgto.nvalor),0) ELSE (sum(c.vltitulo)-isnull(sum(pgto.nvalor),0))*-1 end as vlSaldo,
                       case c.tpconta when 1 then sum(c.vltitulomo)-isnull(sum(pgto.nvalormo),0) ELSE (sum(c.vltitulomo)-isnull(sum(pgto.nvalormo),0))*-1 end as vlSaldomo,
                       case when c.tpconta = 1 then 'A RECEBER'    	                    
                            when c.tpconta = 2 then 'A PAGAR' end as status,
                      case when c.tpconta = 1 then '#7FBF7F'    	                    
                            when c.tpconta = 2 then '#FF7373' end as corstatus, '#C6E2FF' as corPacote,
                        p.ChavePix,
					    p.dsTipoChavePix,
					    p.dsBancoDeposito,
					    p.nBancoDepositoDig,
					    p.dsAgenciaDeposito,
					    p.nAgenciaDepositoDig,
					    p.dsContaDeposito,
					    p.nContaDepositoDig,
					    p.dsTitularContaDeposito,
					    p.dsDocumentoContaDeposito,
					    p.dsTipoContaOperacao,c.dtvencimento
                    FROM contas c
                    JOIN pessoas p on p.idPessoa = c.idcreddev
                    JOIN Moedas m on m.IdMoeda = c.idmoeda
                    JOIN tipotitulo t on t.idtipotitulo = c.idtptitulo
                    LEFT JOIN VendaMes vm on vm.idVenda = c.idvenda 
                    LEFT JOIN Pacotes pac on pac.IdPacote = vm.IdPacote 
                    LEFT JOIN (select idconta, sum(nvalor) as nvalor, sum(nvalormo) as nvalormo from Pagamentos group by idconta) pgto on pgto.idconta = c.idconta
                    LEFT JOIN AdmCC ac on ac.idadmcc  = t.idadmcc 
                    WHERE c.nrfatura is null and c.naberfech = 0  ";

            // The second half repeats every filter, so both halves of the UNION cover the same
            // dates, currency, grouping, tpconta and title types.
            if (periodo == "0")
                query += " AND c.dtemissao >= '" + dtInicial + "' and c.dtemissao <= '" + dtFinal + "' ";
            if (periodo == "1")
                query += " AND c.dtvencimento >= '" + dtInicial + "' and c.dtvencimento <= '" + dtFinal + "' ";

            if (!string.IsNullOrEmpty(idMoeda))
                query += " AND c.idmoeda = " + idMoeda;

            if (idAgrupamentoFechaFxCxa > 0)
                query += $" AND ac.idadmcc = {idAgrupamentoFechaFxCxa}";

            if (tpconta > 0)
                query += $" AND c.tpconta = {tpconta}";

            if (!string.IsNullOrEmpty(tipoTitulos))
                query += " AND idtptitulo in (" + tipoTitulos + ") ";

            query += @" GROUP BY 
                        c.idconta, c.idtitulo, c.nrfatura, c.idparcela, c.idcreddev, p.dsRazao, 
                        c.idtptitulo, t.dstipotitulo, c.idmoeda, m.dssigla, c.tpconta, c.naberfech, pac.DsNome, p.ChavePix,
							    p.dsTipoChavePix,
								p.dsBancoDeposito,
								p.nBancoDepositoDig,
								p.dsAgenciaDeposito,
								p.nAgenciaDepositoDig,
								p.dsContaDeposito,
								p.nContaDepositoDig,
								p.dsTitularContaDeposito,
								p.dsDocumentoContaDeposito,
								p.dsTipoContaOperacao, c.dtvencimento";

            // Overwrites the query built so far, so all the filters are added again below. Because
            // AND binds before OR, it keeps open titles that have an nrfatura together with open
            // titles whose dsoperacao is FATPAGARFATURARECEPTIVOCONF or FATPAGAR.
            if (listarApenasFaturados > 0) {
                query = @" SELECT 
                               c.idconta, c.idtitulo, isnull(c.nrfatura,0) as nrfatura, c.idparcela, c.idcreddev, p.dsRazao, pac.DsNome as Pacote,
                               c.idtptitulo, t.dstipotitulo, c.idmoeda, m.dssigla,
                               case c.tpconta when 1 then sum(c.vltitulo) ELSE sum(c.vltitulo)*-1 end as vltitulo,
                               case c.tpconta when 1 then sum(c.vltitulomo) ELSE sum(c.vltitulomo)*-1 end as vltitulomo,
                               case c.tpconta when 1 then sum(pgto.nvalor) ELSE sum(pgto.nvalor)*-1 end as valorPago,
                               case c.tpconta when 1 then sum(pgto.nvalormo) ELSE sum(pgto.nvalormo)*-1 end as valorPagomo,   
                               case c.tpconta when 1 then sum(c.vltitulo)-isnull(sum(pgto.nvalor),0) ELSE (sum(c.vltitulo)-isnull(sum(pgto.nvalor),0))*-1 end as vlSaldo,
                               case c.tpconta when 1 then sum(c.vltitulomo)-isnull(sum(pgto.nvalormo),0) ELSE (sum(c.vltitulomo)-isnull(sum(pgto.nvalormo),0))*-1 end as vlSaldomo,
                               case when c.tpconta = 1 then 'A RECEBER'    	                    
                                when c.tpconta = 2 then 'A PAGAR' end as status,
                               case when c.tpconta = 1 then '#7FBF7F'    	                    
                                when c.tpconta = 2 then '#FF7373' end as corstatus, '#C6E2FF' as corPacote,
                                p.ChavePix,
							    p.dsTipoChavePix,
								p.dsBancoDeposito,
								p.nBancoDepositoDig,
								p.dsAgenciaDeposito,
								p.nAgenciaDepositoDig,
								p.dsContaDeposito,
								p.nContaDepositoDig,
								p.dsTitularContaDeposito,
								p.dsDocumentoContaDeposito,
								p.dsTipoContaOperacao, c.dtvencimento
                            FROM contas c
                            JOIN pessoas p on p.idPessoa = c.idcreddev
                            JOIN Moedas m on m.IdMoeda = c.idmoeda
                            JOIN tipotitulo t on t.idtipotitulo = c.idtptitulo
                            LEFT JOIN VendaMes vm on vm.idVenda = c.idvenda 
                            LEFT JOIN Pacotes pac on pac.IdPacote = vm.IdPacote 
                            LEFT JOIN (select idconta, sum(nvalor) as nvalor, sum(nvalormo) as nvalormo from Pagamentos group by idconta) pgto on pgto.idconta = c.idconta
                            LEFT JOIN AdmCC ac on ac.idadmcc  = t.idadmcc 
                            WHERE ((c.nrfatura is not null and c.naberfech = 0) or (c.dsoperacao = 'FATPAGARFATURARECEPTIVOCONF' or c.dsoperacao = 'FATPAGAR') and c.naberfech = 0)";

                if (periodo == "0")
                    query += " AND c.dtemissao >= '" + dtInicial + "' and c.dtemissao <= '" + dtFinal + "' ";
                if (periodo == "1")
                    query += " AND c.dtvencimento >= '" + dtInicial + "' and c.dtvencimento <= '" + dtFinal + "' ";

                if (!string.IsNullOrEmpty(idMoeda))
                    query += " AND c.idmoeda = " + idMoeda;

                if (idAgrupamentoFechaFxCxa > 0)
                    query += $" AND ac.idadmcc = {idAgrupamentoFechaFxCxa}";

                if (tpconta > 0)
                    query += $" AND c.tpconta = {tpconta}";

                if (!string.IsNullOrEmpty(tipoTitulos))
                    query += " AND idtptitulo in (" + tipoTitulos + ") ";

                query += @" GROUP BY 
                        c.idconta, c.idtitulo, c.nrfatura, c.idparcela, c.idcreddev, p.dsRazao, 
                        c.idtptitulo, t.dstipotitulo, c.idmoeda, m.dssigla, c.tpconta, c.naberfech, pac.DsNome, p.ChavePix,
							    p.dsTipoChavePix,
								p.dsBancoDeposito,
								p.nBancoDepositoDig,
								p.dsAgenciaDeposito,
								p.nAgenciaDepositoDig,
								p.dsContaDeposito,
								p.nContaDepositoDig,
								p.dsTitularContaDeposito,
								p.dsDocumentoContaDeposito,
								p.dsTipoContaOperacao, c.dtvencimento";
            }

            // Applies to whichever query was built and sorts the result by nrfatura, highest
            // first.
            query += " ORDER BY c.nrfatura desc ";

            return executaQuerySql(query, false);
        }
    }
}
