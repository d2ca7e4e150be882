using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Policy;
using System.Web;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {

        /// <summary>
        /// Lists accounts of the session user that have no payment at all, filtered by one of three
        /// dates. Rows without a vendames in nsistema 1 drop out through the where clause.
        /// </summary>
        public List<Dictionary<string, string>> consultaContasEmissor(string dataInicial, string dataFinal, int qualPeriodo, int tpTitulo, int idUsuarioSession)
        {
            // Null becomes empty text, and single quotes are doubled, because the dates are placed
            // inside quoted SQL literals.
            dataInicial = (dataInicial ?? "").Replace("'", "''");
            dataFinal = (dataFinal ?? "").Replace("'", "''");

            // Amounts are signed by tpconta: 1 stays positive and any other value is negated.
            // Foreign-currency values divide by the exchange rate, with a rate of 0 treated as 1.
            // For example, vltitulo 500 at rate 5 gives 100, and at rate 0 gives 500.
            string query =
                @"select 
                                c.idcreddev,vm.idvenda, c.dsoperacao, 
                                vi.idseqitens,vi.idescala,c.idconta,c.dtconferencia,vm.nsistema,case vm.nsituacao when 0 then 'PRO' when 1 then 'RAS' when 2 then 'AA' else 'MAN' end as nsituacao,
                                c.nrfatura, cve.dscnpjcpf, 
	                            convert(varchar(10), vi.ddatareserva, 103) as dtreserva,
	convert(varchar(10), dtvencimento, 103) as dtvencimento, vi.ntotalitem as nValorBase, 
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitem / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitem * -1 / vm.nparcelasCredLoja as numeric (15, 2))
end else case c.tpconta when 1 then c.vltitulo  else c.vltitulo * -1 end end ntotalitem,  
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitemmo / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitemmo * -1 / vm.nparcelasCredLoja as numeric(15, 2))
end else case c.tpconta when 1 then cast(c.vltitulo/case when vi.ncambiofornecedor = 0 then 1 else vi.ncambiofornecedor end as numeric(15, 2)) 
else cast(c.vltitulo /case when vi.ncambiofornecedor = 0 then 1 else vi.ncambiofornecedor end *-1 as numeric(15, 2)) end end ntotalitemmo,  
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitem / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitem * -1 / vm.nparcelasCredLoja as numeric (15, 2))
end else case c.tpconta when 1 then c.vltitulo  else c.vltitulo * -1 end end ntotalitem,  
	case when c.idseqitens is null then case c.tpconta when 1 then cast(ntotalitemmo / vm.nparcelasCredLoja as numeric(15, 2)) else cast(ntotalitemmo * -1 / vm.nparcelasCredLoja as numeric(15, 2))
end else case c.tpconta when 1 then cast(c.vltitulo/case when vi.ncambiocliente = 0 then 1 else vi.ncambiocliente end as numeric(15, 2)) 
else cast(c.vltitulo /case when vi.ncambiocliente = 0 then 1 else vi.ncambiocliente end *-1 as numeric(15, 2)) end end ntotalitemmo,  
	cve.dsrazao as NomeClientedaVenda,  c.idcreddev as idPessoa,p.dsRazao NomePessoa, vm.dssolicitante as Solicitante, 
	p.dsTelefones, p.dscelular,	p.dsEmail,  dstipotitulo TipoTitulo,
	case when c.idmoeda > 1 then m.dsSimbolo else mvi.dsSimbolo end as Moeda, 	pc.DsNome Pacote, s.dsnome as Servico,
	u.nmunidade Filial, vi.idemissorItem as idEmissor,	usu.nmfantasia as NomeEmissor,	
	vi.DSFILECLIENTE dsFileCliente, vi.DSRESERVA dsReserva,
	(select top(1) nmPax from paxReceptivo Vp where Vp.idvenda = c.idvenda and vp.flPrincipal = 'SIM') as PaxPrincipal, 
	convert(varchar(10), vi.ddatain, 103) as DataIn, 
	convert(varchar(10), vi.DATAAPRESENTACAO, 103) DataApres,
	convert(varchar(10), vi.ddataout, 103) as DataOut, 
	vi.npax as TotalPax , cast(ncomissaorepasse * nquantidade as numeric(15, 2)) as vlrepasse,
	ROW_NUMBER() OVER(order by  c.idconta) as RowNumber

    from contas c
left outer join vendames vm on vm.idvenda = c.idvenda and vm.nSistema = 1
left outer join vendaitens vi on vi.idvenda = c.idvenda  and vi.idseqitens = c.idseqitens
left outer join Pacotes pc on pc.IdPacote = vm.idpacote
left outer join servicos s on s.idservico = vi.idservico
left outer join unidades u on u.idunidade = vm.idempresa
left outer join Pessoas cve on cve.idpessoa = vm.idcliente
left outer join pessoas usu on usu.idpessoa = vi.idemissoritem
left outer join tipotitulo tp on tp.idtipotitulo = c.idtptitulo
left outer join moedas m on m.idmoeda = c.idmoeda
left outer join moedas mvi on mvi.idmoeda = vi.idmoeda
left outer join Pessoas p on p.IdPessoa = c.idcreddev
left outer join usuarios users on users.idPessoa = c.idcreddev
where vm.nsistema = 1 and c.idseqitens is not null and ((vm.nSituacao <> 3)) ";

            // qualPeriodo 0 filters on reservation date, 1 on presentation date and 2 on due date,
            // with both bounds inclusive. Any other value applies no date filter.
            if (qualPeriodo == 0)
            {
                query += " and (vi.ddatareserva >= '" + dataInicial + "' and vi.ddatareserva <= '" + dataFinal + "')";
            }
            else if (qualPeriodo == 1)
            {
                query += " and (vi.DATAAPRESENTACAO >= '" + dataInicial + "' and vi.DATAAPRESENTACAO <= '" + dataFinal + "')";
            }
            else if (qualPeriodo == 2)
            {
                query += " and (c.dtvencimento >= '" + dataInicial + "' and c.dtvencimento <= '" + dataFinal + "')";
            }
            



            // tpTitulo 0 selects RECEBEREXTRA. Every other value selects FATPAGAREMISSOR.
            if (tpTitulo == 0)
            {
                query += " and(c.dsoperacao LIKE 'RECEBEREXTRA')";
            }
            else
            {
                query += " and (c.dsoperacao LIKE 'FATPAGAREMISSOR')";
            }
            
            // An account with even one payment row is left out, so partly paid accounts never
            // appear.
            query += " and not exists(select idconta from pagamentos where pagamentos.idconta = c.idconta) ";

            // Only accounts whose creditor or debtor is linked to this user id in usuarios are
            // kept.
            query += string.Format("and users.idusuario = {0}", idUsuarioSession);

            // Rows are sorted by schedule, then by the date used for filtering. Other qualPeriodo
            // values add no order by.
            if(qualPeriodo == 0)
            {
                query += " order by c.idescala, vi.ddatareserva ";
            }
            else if (qualPeriodo == 1)
            {
                query += " order by c.idescala,  vi.DATAAPRESENTACAO ";
            }
            else if (qualPeriodo == 2)
            {
                query += " order by c.idescala, c.dtvencimento ";
            }


            return executaQuerySqlList(query, false);


        }

        public void DeletearContas(cContas contas, int venda, int sequencia, int empresa, int usuario, int promotor, string tipoVenda)
        {
            // The payment check runs before the delete, so an item with any payment keeps its
            // accounts and the call throws.
            if (contas.verificaPagamentosItem(venda, sequencia, empresa, usuario, promotor, tipoVenda).temAlgumPagamento())
            {
                throw new Exception("Existem pagamentos vinculados ao item.");
            }

            // The filters are added to the instance passed in, not to this one.
            contas.addWhere("idvenda", venda);
            contas.addWhere("idSeqItens", sequencia);
            contas.Delete(usuario);
        }

        /// <summary>
        /// COALESCE makes a schedule with no matching accounts report 0 rather than null for each
        /// of the three costs.
        /// </summary>
        public List<Dictionary<string, object>> BuscarValorEscala(int escala, bool fechaConexao = true)
        {
            var query = string.Format(@"
                SELECT	COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idescala = {0} AND dsoperacao = 'FATPAGARGUIA'), 0) valorGuiaAtual,				
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idescala = {1} AND dsoperacao = 'FATPAGARITEM'), 0) valorMotoristaAtual,
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idescala = {2} AND dsoperacao = 'FATPAGARESTACIONAMENTO'), 0) valorEstacionamentoAtual
            ", escala, escala, escala);

            return executaQuerySqlListDynamic(query, fechaConexao, false);
        }

        /// <summary>
        /// Returns one row per sale item and invoice number. Each row carries that item's guide,
        /// driver and parking sums across all its invoices in the schedule.
        /// </summary>
        public List<Dictionary<string, object>> BuscarListaDistribuida(int escala)
        {
            var query = string.Format(@"
                SELECT	c.idvenda Venda, vi.iditem Voucher, c.IDESCALA Escala,  s.dsNome Servico, c.nrfatura Fatura,
						COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idvenda = c.idvenda and idseqitens = c.idseqitens	and	idescala = c.IDESCALA AND dsoperacao = 'FATPAGARGUIA'), 0) valorGuiaAtual,				
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idvenda = c.idvenda and idseqitens = c.idseqitens	and	idescala = c.IDESCALA AND dsoperacao = 'FATPAGARITEM'), 0) valorMotoristaAtual,
				        COALESCE((SELECT	SUM(vlfatura) FROM  contas	WHERE   idvenda = c.idvenda and idseqitens = c.idseqitens	and	idescala = c.IDESCALA AND dsoperacao = 'FATPAGARESTACIONAMENTO'), 0) valorEstacionamentoAtual
                FROM	contas c
						JOIN	Servicos s ON	s.IdServico = c.idservico
                        JOIN    vendaitens vi ON vi.idvenda = c.idvenda and vi.idseqitens = c.idseqitens
                WHERE	c.IDESCALA	= {0}
                GROUP BY c.idseqitens, c.idvenda, vi.iditem, c.IDESCALA,  s.dsNome, c.nrfatura
                ORDER BY c.idvenda, vi.iditem;
            ", escala);

            return executaQuerySqlListDynamic(query, true, false);
        }

        public string BuscaItensDasEscalas(int escala,decimal vlGuia, decimal vlMotorista, decimal vlEstacionamento, out string _operacoes, bool fechaConexao = true)
        {
            // Each operation is added only when its amount is above zero, and each ends with a
            // comma. For example, guide 10, driver 0 and parking 5 give
            // "'FATPAGARGUIA','FATPAGARESTACIONAMENTO',".
            _operacoes  = (vlGuia > 0) ? "'FATPAGARGUIA'," : "";
            _operacoes += (vlMotorista > 0) ? "'FATPAGARITEM'," : "";
            _operacoes += (vlEstacionamento > 0) ? "'FATPAGARESTACIONAMENTO'," : "";
            _operacoes = funcoes.RemoverUltimosCaracteres(_operacoes, 1);


            // A positive guide amount requires items with a guide. A positive driver or parking
            // amount requires items with a driver. When both apply, the two conditions are joined
            // with OR.
            string where = "";
            where = (vlGuia > 0) ? " NOT vi.idguia IS NULL " : "";
            where += ((vlMotorista > 0) || (vlEstacionamento > 0)) && (vlGuia > 0) ? " OR " : "";
            where += ((vlMotorista > 0) || (vlEstacionamento > 0)) ? " NOT	vi.idMotorista IS NULL " : "";
            where = (where != "") ? " AND (" + where + ")" : "";

            // FOR XML PATH joins the distinct item ids, each with a leading comma, and STUFF drops
            // the first character. For example, items 12 and 15 give ",12,15", which becomes
            // "12,15". Only services in categories TO, TI, R and S count.
            var query = string.Format(@"
            SELECT	STUFF((	SELECT	DISTINCT concat(',' , iditem)								
				            FROM	vendaitens vi
				                	JOIN	Servicos s ON	s.IdServico = vi.idservico
				            WHERE	vi.idescala = {0}		AND	
				                	s.dsCateg	IN ('TO', 'TI','R', 'S') 
                                    {1}
				            FOR XML PATH('')),1 ,1, '') AS itens", escala, where);

            List<Dictionary<string, dynamic>> lstRetorno = executaQuerySqlListDynamic(query, fechaConexao, false);

            return lstRetorno.Count() > 0 ? lstRetorno[0]["itens"] : "";
        }

        /// <summary>
        /// where is inserted verbatim after AND, so the caller must pass a complete condition. No
        /// matching items gives 0.
        /// </summary>
        public int BuscarQuantidadeTotalPax(int escala, string where, bool fechaConexao = true)
        {
            var query = string.Format(@"
                SELECT	COALESCE(SUM(vi.npax), 0) qtdTotalPax
                FROM	vendaitens vi
                WHERE	IDESCALA    = {0} AND
			            {1}
                ", escala, where);

            return Convert.ToInt32(executaEscalar(query, fechaConexao));
        }

        /// <summary>
        /// where follows the same rule as in BuscarQuantidadeTotalPax. Items without a vendames or
        /// currency row drop out through the inner joins. Rows come largest party first.
        /// </summary>
        public List<Dictionary<string, object>> BuscarDadosConta(int escala, string where, bool fechaConexao = true)
        {
            var query = string.Format(@"
                    SELECT	vi.idvenda, 
				            vi.iditem, 
				            vi.IDSEQITENS,
				            vi.npax,
				            vi.DATAAPRESENTACAO,
				            vi.DDATARESERVA,
				            vi.idescala,				
				            vi.NCAMBIOFORNECEDOR,
				            vi.idmoedanet,
				            vi.idguia,
                            vi.idMotorista,
				            vi.IDSERVICO,
				            vi.IDUNIDADE,
				            vi.DSLOCALIZADORHOTEL,
                            vm.idCentroCusto,
				            mo.dsFatorConversao,
				            mo.dsfatorconversaoinverso
                    FROM	vendaitens	vi 	
                            JOIN    vendames    vm ON vm.idvenda    = vi.idvenda  
				            JOIN	Moedas      mo ON mo.idmoeda	= vi.idmoeda
                    WHERE	IDESCALA      = {0} AND
				            {1}
                    ORDER BY vi.npax desc


",
escala, where);



            return executaQuerySqlListDynamic(query, fechaConexao, false);
        }


        /// <summary>
        /// The procedure's return code is stored in a variable and not selected. The table holds
        /// whatever result set the procedure returns.
        /// </summary>
        public DataTable BuscarSaldoDevido(int idPessoa)
        {

            string query = @" DECLARE	@return_value int

                                    EXEC	@return_value = [dbo].[saldo_devedorclienteWeb]
		                                        @cliente = {0}";

            query = string.Format(query, idPessoa);

            return executaQuerySql(query, true);
        }



        /// <summary>
        /// Up to 50 invoices with the earliest due dates, grouped by invoice, due date, status and
        /// currency. Charges and payments are signed by tpconta, and the balance is charge minus
        /// paid: 300 charged and 120 paid gives 180. A negative total is labelled Credito.
        /// </summary>
        public List<Dictionary<string, object>> buscarFaturasClientes(int idPessoa, bool fechaConexao)
        {

            var query = string.Format(@"           
select top(50) nrfatura as Fatura, convert(varchar(10),dtvencimento,103)  as Vencimento, vltitulo as ValorFatura, vlpago as ValorPago,
vltitulo-vlpago as Saldo, 
case when vltitulo < 0 then 'Credito' else 'Debito' end as Operacao, case naberfech when 1 then 'Liquidado' else 'Pendente' end as Situacao, nomeMoeda from (
select nrfatura,  dtvencimento, sum(case tpconta when 1 then vltitulo else vltitulo *-1 end) as vltitulo,
isnull(sum(case ct.tpconta when 1 then pg.nvalor else pg.nvalor *-1 end),0) as vlpago,
naberfech, ct.idmoeda, m.dsNome nomeMoeda
from contas ct
left outer join (select idconta, sum(nvalor) as nvalor from pagamentos group by idconta) pg on pg.idconta = ct.idconta
left outer join moedas m on m.IdMoeda = ct.idmoeda
where idcreddev={0} and  nrfatura is not null and nsituacaovenda <> 3
group by nrfatura,dtvencimento, naberfech, ct.idmoeda, m.dsNome
) as t
order by dtvencimento
                ", idPessoa);


            return executaQuerySqlListDynamic(query, fechaConexao, false);

        }

        public DataTable BuscarPagamentosPorTitulo(int idTitulo)
        {
            string query = " select idparcela as parcela, " +
                                    "vltitulo, " +
                                    "vltitulomo, " +
                                    "dtvencimento as dtvencimentomo, " +
                                    "dsnfautorizacao as nrnotafiscal, " +
                                    "idconta, " +
                                    "idtitulo " +
                          "from contas " +
                          "where idtitulo = {0} ";

            query = string.Format(query, idTitulo);


            return executaQuerySql(query, true);
            

        }


        /// <summary>
        /// For MAPA the unit comes from the unidadereceptivo parameter, and for any other origin it
        /// is unit 1. Every account and category must exist, since the joins are inner.
        /// </summary>
        public Dictionary<string, object> ListaContasReceptivo(string origem, bool fechaConexao)
        {
            string unidade = origem == "MAPA" ? "(SELECT vlparametro FROM parametro WHERE nmparametro = 'unidadereceptivo')" : "1";

            string query = @"
                SELECT  pc.contaReceitaReceptivo  idReceitaReceptivo, --idconta_rec,
				        crec.dscodcontabil  receitaReceptivo,
				        nDespesaGuia  idContaGuia,
				        cguia.dscodcontabil  contaGuia,
				        nDespesaEstac idContaEstaciomaneto,
				        cesta.dscodcontabil  contaEstacionamento,
				        cforn.idcontacontabil idContaFornecedor, --idconta_fornece,
				        cforn.dscodcontabil	contaFornecedor, --dsconta_fornece,
                        pc.tituloTransfer,
				        pc.tituloEstacionamento,
				        pc.tituloGuia,
				        pc.tituloResgate,
				        pc.tituloParada,
				        pc.categoriaTransporte,
				        pc.categoriaEstacionamento,
				        pc.categoriaGuia,
 				        tpTran.idcontacontabil contabilTransporte,
				        tpEsta.idcontacontabil contabilEstacionamento,
				        tpGuia.idcontacontabil contabilguia
                FROM 	parametroscontabeis     pc
				        JOIN contascontabeis	cguia 	ON	 cguia.idcontacontabil	= pc.nDespesaGuia
				        JOIN contascontabeis	cesta  	ON	 cesta.idcontacontabil	= pc.nDespesaEstac
				        JOIN contascontabeis	crec    ON	 crec.idcontacontabil 	= pc.contaReceitaReceptivo
				        JOIN contascontabeis	cforn 	ON	 cforn.idcontacontabil 	= pc.contaFornecedorReceptivo
                        JOIN tipoCategoria	    tpTran 	ON	 tpTran.idtpcategoria 	= pc.categoriaTransporte
                        JOIN tipoCategoria	    tpEsta 	ON	 tpEsta.idtpcategoria 	= pc.categoriaEstacionamento
                        JOIN tipoCategoria	    tpGuia 	ON	 tpGuia.idtpcategoria 	= pc.categoriaGuia
                WHERE 	pc.idunidade = " + unidade + @"
            ";

            Dictionary<string, object> linha = new Dictionary<string, object>();

            var dados = executaQuerySqlListDynamic(query, fechaConexao, false);

            // When no row matches, an empty dictionary is returned, not null.
            if (dados.Any())
            {
                linha = dados[0];
            }

            return linha;
        }

        /// <summary>
        /// Order matters: the value reset in vendaitens runs first so the later account deletes do
        /// not hit the foreign key. It runs for the whole schedule, and also when itens turns out
        /// empty, because the early returns come after it. Any service other than FATPAGARITEM,
        /// FATPAGARGUIA or FATPAGARPARADA resets VLRESGATE.
        /// </summary>
        public void DeletarContasMapaPorTipoFornecedor(string itens, int escala, int fornecedor, string servico, bool fechaConexao = true)
        {
            string query = "";

            //Caso a operação seja de pagamento de item, apenas deleta o contas, caso seja outra operação apaga os campos na vendaitens para não dar violação de chave estrangeira
            if (servico != "FATPAGARITEM")
            {
                string campoUpdate = servico == "FATPAGARGUIA" ? "VLGUIA" : servico == "FATPAGARPARADA" ? "VLPARADA" : "VLRESGATE";

                query = string.Format(@"
                    UPDATE vendaitens set {0} = 0
                    WHERE idescala = ({1});
                ", campoUpdate, escala);

                executaNaoQuery(query, false);
            }

            if (String.IsNullOrEmpty(itens))
                return;

            // Each id is parsed as a long and written back as digits, so only numbers reach the IN
            // lists. For example " 12, -3,,007 " becomes "12,-3,7". Non-numeric or out-of-range
            // text throws before anything is deleted.
            itens = MontarListaItens(itens);

            // A list holding only commas or blanks ends up empty here, so no statement is built
            // with an empty IN list.
            if (String.IsNullOrEmpty(itens))
                return;

            // Single quotes are doubled because the operation name goes inside quoted literals.
            string servicoSql = (servico ?? "").Replace("'", "''");

            query = string.Format(@"
                    DELETE  c
                    FROM    contas c
				            JOIN vendaitens	vi	ON	vi.idvenda = c.idvenda and vi.idseqitens	= c.idseqitens
                    WHERE	vi.iditem       IN  ({0})       AND
				            c.idescala 		=   {1}        AND
				            c.idcreddev 	=   {2}    AND
				            c.dsoperacao 	=   '{3}';
                ", itens, escala, fornecedor, servicoSql);

            executaNaoQuery(query, false);


            // Postings are matched to the supplier through idexterno, not idcreddev.
            query = string.Format(@"
                    DELETE  l   
                    FROM    lancamentos l
                    WHERE  	l.idescala			= {0}      AND				
				            l.idexterno 		= {1}	AND
				            l.dsoperacaocontas  = '{2}' 	AND
				            l.iditem			IN ({3});

                ", escala, fornecedor, servicoSql, itens);

            executaNaoQuery(query, false);


            // Commission postings for these items are removed whatever their schedule or supplier.
            // Only this last statement passes fechaConexao; the earlier ones pass false.
            query = @"
                    DELETE  l   
                    FROM    lancamentos l
				    WHERE   l.dsoperacaocontas  = 'FATCOMISSAOITEM' AND
				            l.iditem			IN (" + itens + ");                ";

            executaNaoQuery(query, fechaConexao);
        }

        /// <summary>
        /// Only a leading sign is accepted besides digits, after trimming. Separators or decimals
        /// make long.Parse throw.
        /// </summary>
        private static string MontarListaItens(string itens)
        {
            var ids = itens.Split(',')
                           .Select(i => i.Trim())
                           .Where(i => i.Length > 0)
                           .Select(i => long.Parse(i, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));

            return string.Join(",", ids);
        }
    }
}
