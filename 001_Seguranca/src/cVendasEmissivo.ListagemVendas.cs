using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        #region METODOS
        /// <summary>
        /// Totals and profitability of one sale from its items, always as a single row, because
        /// with no items every ISNULL(SUM) gives 0. Repasse, emissor commission, card fees and
        /// promoter commission are per unit and are multiplied by NQUANTIDADE. Item total, net,
        /// IRRF, bonus and gifts are summed as stored. perrentabilidade is resultadoliquido as a
        /// percentage of totalvenda, and it is 0 when totalvenda is 0 so there is no division by
        /// zero. Example: venda 1000, repasse 100, fornecedor 600, pagodireto 0, despesa 50 and
        /// emissor 30 give resultado 250, resultadoliquido 220 and perrentabilidade 22.0000.
        /// </summary>
        public DataTable CalcularRentabilidadeVenda_Reserva(object IDVENDA, bool fechatransacao = true)
        {
            // totalpagodireto comes from a separate subquery that counts only items paid with a
            // payment form flagged flpgtofornecedor = 1. The same {0} placeholder fills both sale
            // filters.
            string vSql = @"SELECT
                totalvenda,
                totalpagodireto,
                totalrepasse,
                totalfornecedor, 
                totaldespesa,
                totalemissor,
                totalvenda - totalrepasse AS totalcliente,
                totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
                totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
                NPAGODIRETOMO,
                CASE
                    WHEN totalvenda = 0 THEN 0 
                    ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(10,4))
                END AS perrentabilidade
            FROM
                (SELECT
                    ISNULL(SUM(ISNULL(NTOTALITEM, 0)), 0) AS totalvenda,		
                    ISNULL(SUM(ISNULL(NCOMISSAOREPASSE, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
                    ISNULL(SUM(ISNULL(NTOTALNET, 0)), 0) AS totalfornecedor,
                    ISNULL(SUM(ISNULL(NVALORIRRF, 0)) 
                        + SUM((ISNULL(NADICBONUS, 0) + ISNULL(NADICBRINDES, 0)) 
                            + (ISNULL(NTAXACCEMPRESA, 0) + ISNULL(NTAXAANTECCCEMPRESA, 0) + ISNULL(NCOMISSAOPROMOTOR, 0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                    ISNULL(SUM(ISNULL(NCOMISSAOEMISSOR, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissor,
                    ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0) AS  NPAGODIRETOMO,        
                    (SELECT ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0) 
                     FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                     WHERE vii.idvenda = {0} AND fp.flpgtofornecedor = 1) AS totalpagodireto
                FROM
                    VendaItens
                WHERE
                    (IDVENDA = {0})) AS calculaRentabilidade";



            // NumeroSql turns anything that is not an integer into NULL. IDVENDA = NULL matches no
            // item, so such input yields the row of zeros.
            vSql = string.Format(vSql, NumeroSql(IDVENDA));

            return executaQuerySql(vSql, fechatransacao);

        }


        /// <summary>
        /// Obtém os dados da venda lançada ao sistema pelo emissor
        /// </summary>
        public DataTable getVendaMes(int idvenda, bool fechaConexao = true)
        {
            // Emissive sales only (nSistema = 0). Dates come back as dd/mm/yyyy text (style 103).
            // The left joins keep the sale when the client, cash account or package is missing,
            // and those columns are then null.
            string sql = @"SELECT Vendames.DiferencaVenda,
    VendaMes.idVenda,
    CONVERT(VARCHAR(10), VendaMes.dDataEmissao, 103) AS dDataEmissao,
    CONVERT(VARCHAR(10), VendaMes.dDataContabil, 103) AS dDataContabil,
    VendaMes.dsObservacoes1,
    VendaMes.dsObservacoes2,
    VendaMes.dsObservacoes3,
    VendaMes.nSituacao,
    VendaMes.nTotaldaVenda,
    VendaMes.nPagoDinheiro,
    VendaMes.nPagoChequesPre,
    VendaMes.nPagoCreditoLoja,
    VendaMes.nPagoFinanceira,
    VendaMes.nPagoCartaoLoja,
    VendaMes.nCambioCartao,
    VendaMes.nPagoCartaoCccf,
    VendaMes.nparcelasCredLoja,
    VendaMes.nContaRecDinheiro,
    VendaMes.nCambioDinheiro,
    VendaMes.nPagoDinheiroMoeda,
    VendaMes.nPagoCartaoLojaMo,
    VendaMes.nPerAntecVenda,
    VendaMes.idEmissor,
    VendaMes.idCliente,
    VendaMes.idAgente,
    VendaMes.dsSolicitante,
    VendaMes.idPromotor,
    VendaMes.idEmpresa,
    VendaMes.idfinanceira,
    VendaMes.nPerImposto,
    VendaMes.nValorImposto,
    VendaMes.nNotaFiscal,
    VendaMes.nTotalTaxasCCEmpresa,
    VendaMes.dsCobrarTaxaCliente,
    VendaMes.nImportadorVenda,
    VendaMes.vPortalImportador,
    VendaMes.dsObsCredito,
    VendaMes.idCentroCusto,
    VendaMes.dsIncluiu,
    VendaMes.dsAlterou,
    VendaMes.dsLiberouCredito,
    VendaMes.dVencimentoRepasse,
    VendaMes.dVencimentoUnico,
    VendaMes.idbanco,
    VendaMes.nCambio,
    VendaMes.idMoeda,
    --dbo.fncDadosMoeda(VendaMes.idMoeda) AS DSMOEDA,    
    VendaMes.idCartaoTerceiro,
    VendaMes.nParcelasCartaoTerceiro,
    VendaMes.dsliberadaalteracao,
    VendaMes.dDataConferenciaFP,
    VendaMes.dPrimeiroProcessamento,
    VendaMes.dsUsuarioConferioFP,
    VendaMes.idComercial,
    VendaMes.nsituacaoprocessada,
    pessoas.dsRazao dscliente,
    pessoas.dsRazao+' | '+isnull(nmfantasia,'') dsclientefantasia,
    pessoas.nLimiteCredito,
    pessoas.flDesconsiderarRepasseAdicionais,
    pessoas.flcobraimposto,
    contaRecDinheiro.idmoeda AS idContaRecDinheiroMoeda,
    contaRecDinheiro.flexterno AS idContaRecDinheiroUsaExterno,
    contaRecDinheiro.idcontacontabil AS idContaRecDinheiroReduzido,
    contaRecDinheiro.dscodcontabil AS idContaRecDinheiroCodContabil,
    contaRecDinheiro.nmcontacontabil AS nContaRecDinheiro,
    Pacotes.IdPacote,
    Pacotes.DsNome nmPacote,
    pacotes.dtinicio as nmpacoteinicio,
    pacotes.dtfim as nmpacotefim,
    vendames.dsOpcaoPacote,
    vendames.idOcupacaoPacote,
    vendames.idTipoQuartoPacote,
    vendames.idMoedaPacote,
    vendames.vlValorPacote,
    vendames.dDataPagamentoEmissor,
    dsliberadaalteracao,
    vendames.FLREPASSERETICO  ,
    vendames.flTipoVendaPacote,
    vendames.pessoascomissionadas,
    ISNULL(vendames.nBaseNotaFiscal, 0) nBaseNotaFiscal
FROM
    VendaMes LEFT OUTER JOIN
    pessoas ON VendaMes.idCliente = pessoas.idPessoa LEFT OUTER JOIN
    contascontabeis AS contaRecDinheiro ON VendaMes.nContaRecDinheiro = contaRecDinheiro.idcontacontabil LEFT OUTER JOIN
    Pacotes on VendaMes.IdPacote = Pacotes.IdPacote
WHERE
    VendaMes.idVenda = {0} and (vendames.nSistema =0) ";

            // idvenda is an int, so it is formatted straight into the SQL.
            sql = string.Format(sql, idvenda);

            return executaQuerySql(sql, fechaConexao);
        }


        /// <summary>
        /// Obtém os dados da venda lançada ao sistema pelo emissor filtrando por localizador
        /// </summary>
        public DataTable getVendaMesLocalizador(int idvenda, string Localizador)
        {
            // Only the first row of the sale-by-item join is returned, so supplier and pre-payment
            // date belong to one item. A sale without items returns nothing because vendaitens is
            // an inner join.
            string sql = @"SELECT top(1)
                VendaMes.idEmissor,
                VendaMes.idCliente,
VendaMes.idEmpresa,
vi.IDFORNECEDOR, vi.DDATAPREPAGTO, FORN.DSRAZAO
FROM
    VendaMes LEFT OUTER JOIN
    pessoas ON VendaMes.idCliente = pessoas.idPessoa LEFT OUTER JOIN
    contascontabeis AS contaRecDinheiro ON VendaMes.nContaRecDinheiro = contaRecDinheiro.idcontacontabil 
    LEFT OUTER JOIN pacotes on VendaMes.IdPacote = Pacotes.IdPacote	
   JOIN vendaitens VI on VI.idvenda = vendames.idvenda
   left outer join pessoas forn on forn.idpessoa = Vi.idfornecedor
left outer join servicos s on s.idservico = vi.idservico and s.dsCateg = 'H'
WHERE VendaMes.nSistema = 0 and ";
            // A positive idvenda takes precedence, and the hotel locator is used only otherwise.
            // The WHERE above ends in "and", so one of these clauses must always be appended.
            if (idvenda > 0)
            {
                sql += " vi.idvenda = '{0}' ";
            }
            else
            {
                sql += " vi.dslocalizadorhotel = '{1}' ";
            };

            // Both values are passed, and string.Format ignores the one whose placeholder was not
            // appended.
            sql = string.Format(sql, idvenda, TextoSql(Localizador));

            return executaQuerySql(sql, fechaConexao:true);
        }

        /// <summary>
        /// Obtém os dados da venda emissiva buscando pelo ID
        /// </summary>
        public DataTable getAllById(int idVenda)
        {
            string sql = @"SELECT * FROM VendaMes WHERE VendaMes.idVenda = {0}";

            sql = string.Format(sql, idVenda);

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Obtém as informações para exibir o gráfico de vendas na dashboard filtrando por um determinado ano
        /// </summary>
        public DataTable graficoVendasRentabilidade(string ano, string codigo, string idempresa = "0")
        {
            // ano fills both ends of the year range, so "yyyy" becomes 'yyyy-01-01' to
            // 'yyyy-12-31' and must be a four-digit year for the dates to parse. The procedure's
            // arguments are positional: idempresa ({2}) is the third and codigo ({1}) the
            // fifteenth, and the other literals must keep their places.
            string sql = "exec SP_VendasRentabilidade '{0}-01-01', '{0}-12-31',{2},0,0,0,0,0,'',0,0,0,0,'',{1},0,0,'5','6','2'";

            sql = string.Format(sql, TextoSql(ano), NumeroSql(codigo), NumeroSql(idempresa));

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Obtém as informações para exibir o gráfico de vendas na dashboard filtrando por um determinado ano
        /// </summary>
        public DataTable graficoRentabilidadeLiquida(string ano, string idempresa = "0")
        {
            // Same year range as above. idempresa "0" is passed as 0, and non-numeric text is
            // passed as NULL.
            string sql = "exec dbo.SP_RENTABILIDADELIQUIDA '{0}-01-01','{0}-12-31',{1}";

            sql = string.Format(sql, TextoSql(ano), NumeroSql(idempresa));

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Obtém as informações para exibir o gráfico de vendas na dashboard filtrando por um determinado período
        /// </summary>
        public DataTable graficoFluxoSemana(string dataini, string datafim, string idempresa = "0")
        {
            // The dates go as quoted text and SQL Server parses them, so they must be in a format
            // it accepts.
            string sql = "EXEC SP_FLUXOSEMANA '{0}','{1}',{2}";

            sql = string.Format(sql, TextoSql(dataini), TextoSql(datafim), NumeroSql(idempresa));

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Row count used to page listavendasbyvendedor. It uses the same joins and filters, so it
        /// counts item and passenger rows rather than distinct sales, matching the rows that method
        /// numbers. A change to a filter must be made in both methods.
        /// </summary>
        public int listavendasbyvendedorcount(string textoPesquisa, int iDisplayStart = 0, int iDisplayLength = 0, int ordenacao = 0, string vendas = "", string dataInicial = "", string dataFinal = "", int idEmissor = 0, int idEmpresa = 0, string pacote = "", string situacao = "")
        {

            string
                emissor = "",
                empresa = "",
                pacote1 = "",
                filtro = "";

            // A search replaces every other filter, so only the ids in vendas (a comma list, as
            // FiltarListagemDeVendas returns) are counted. An empty list becomes -1 to keep the IN
            // list valid.
            if (textoPesquisa != "")
            {
                var vnVendas = vendas == "" ? "-1" : NumeroSql(vendas);
                filtro = " WHERE   vm.idvenda IN (" + vnVendas + ") ";
            }
            else
            {

                FiltrosVendas(idEmissor, idEmpresa, pacote, ref emissor, ref empresa, ref pacote1);

                // "WHERE 0=0" lets every appended filter start with AND.
                filtro = " WHERE 0=0 ";

                // The date range is applied only for situacao "0". Other situations list sales of
                // any date.
                if (situacao == "0")
                {
                    filtro += " and vm.dDataEmissao BETWEEN '" + TextoSql(dataInicial) + "' AND '" + TextoSql(dataFinal) + "' ";
                }

                filtro += @"
                                    " + emissor + @"
                                    " + empresa + @"
                                    " + pacote1 + @"
                                    " + SituacaoVenda(situacao) + @"
                        ";
            }

            var sql = @"
                        SELECT
                            COUNT(1) AS n
                        FROM  
                                VendaMes    vm 
                                LEFT OUTER JOIN   usuarios    usu     ON usu.idPessoa     = vm.idEmissor
                                LEFT OUTER JOIN   VendaItens  vi      ON vm.idVenda       = vi.IDVENDA
                                LEFT OUTER JOIN   VendaPax    vp      ON vp.IDITEM        = vi.iditem
                                LEFT OUTER JOIN   pessoas     clien   ON vm.idCliente     = clien.idPessoa 
                                LEFT OUTER JOIN   unidades    uni     ON vm.idEmpresa     = uni.idunidade  
                                LEFT OUTER JOIN   pessoas     forne   ON vi.IDFORNECEDOR  = forne.idPessoa
                                LEFT OUTER JOIN   Servicos    serv    ON vi.IDSERVICO     = serv.IdServico 
                                LEFT OUTER JOIN   pacotes     pac     ON pac.idpacote     = vm.idpacote 
                        " + filtro + @" AND vm.nsistema = 0 
            ";

            // COUNT(1) always returns one int row, so the cast holds.
            return (int)executaEscalar(sql, true);
        }

        /// <summary>
        /// One page of the sale listing, one row per item and passenger. Rows are numbered by
        /// sqlOrderBy, and the page keeps numbers iDisplayStart+1 to iDisplayStart+iDisplayLength.
        /// Start 20 and length 10 give rows 21 to 30, and length 0 gives no rows. Filters must stay
        /// the same as in listavendasbyvendedorcount.
        /// </summary>
        public DataTable listavendasbyvendedor(string textoPesquisa, int iDisplayStart = 0, int iDisplayLength = 0, int ordenacao = 0, string vendas = "", string dataInicial = "", string dataFinal = "", int idEmissor = 0, int idEmpresa = 0, string pacote = "", string situacao = "")
        {
            // A null nsituacaoprocessada sorts as 1, followed by emission date. This order drives
            // only ROW_NUMBER.
            string sqlOrderBy = @"order by  ISNULL(vm.nsituacaoprocessada, 1),vm.dDataEmissao asc";

            // Definição WHERE 
            string
                emissor = "",
                empresa = "",
                pacote1 = "",
                filtro = "";

            if (textoPesquisa != "")
            {

                // Same rule as in the count: an empty list becomes -1 so the IN list stays valid.
                var vnVendas = vendas == "" ? "-1" : NumeroSql(vendas);

                filtro = " WHERE   vm.idvenda IN (" + vnVendas + ") ";
            }
            else
            {

                FiltrosVendas(idEmissor, idEmpresa, pacote, ref emissor, ref empresa, ref pacote1);

                filtro = " WHERE 0=0 ";

                if(situacao == "0")
                {
                    filtro += " and vm.dDataEmissao BETWEEN '" + TextoSql(dataInicial) + "' AND '" + TextoSql(dataFinal) + "' ";
                }

                    filtro += $@" { emissor }
                             { empresa }
                             { pacote1 }
                             { SituacaoVenda(situacao) }";
            }

            //Definição SELECT
            string sql = $@"

                    SELECT	*
                    FROM
				            (SELECT		
									    vm.nSituacao,
									    REPLACE(REPLACE(ISNULL(vp.dsSobrenome, '') + ISNULL('/ ' + vp.dsNome, ''), ' MR', ''), ' MRS', '') AS dsnomepax,
									    vm.idVenda,
									    uni.nmunidade,                        
									    forne.dsRazao AS FORNECEDOR,
									    clien.dsRazao AS cliente,
									    serv.dsNome AS nmservico,
									    vp.dsBilheteLocInicial,
									    vi.nImportadorVenda,
									    CONVERT(varchar, vm.dDataEmissao, 103) AS dDataEmissao,
									    pac.dsnome,
									    vi.NTARIFAMO,
									    vi.NCAMBIOFORNECEDOR,
									    vi.NTARIFA,
									    vi.NTAXADUMO,
									    vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS outrastaxas, 
									    vi.NCOMISSAOEMPRESAMO,
									    vi.NTOTALNETMO, vm.nsituacaoprocessada,
									    vi.ddatain, 
                                        vp.dsAcompanhante,
									    vi.dsnomeprestador,
	                                    case when vm.nSituacao = 1 and vm.nSituacaoProcessada = null then 1
										when vm.nSituacao = 1 and vm.nSituacaoProcessada = 0 then 10
										when dssolicitoureembolso = 'S' THEN 11 
											ELSE vm.nSituacao END STATUSREEMBOLSO,
                                     
									   -- dbo.fncStatusVenda(vp.idVendaPax) as STATUSREEMBOLSO,
                                        ROW_NUMBER() OVER ({ sqlOrderBy } ) as RowNumber				
				             FROM       VendaMes  vm 
									    LEFT OUTER JOIN        usuarios    usu     ON usu.idPessoa     = vm.idEmissor
									    LEFT OUTER JOIN        VendaItens  vi      ON vm.idVenda       = vi.IDVENDA
									    LEFT OUTER JOIN        VendaPax    vp      ON vp.IDITEM        = vi.iditem
									    LEFT OUTER JOIN  pessoas     clien   ON vm.idCliente     = clien.idPessoa 
									    LEFT OUTER JOIN        unidades    uni     ON vm.idEmpresa     = uni.idunidade  
									    LEFT OUTER JOIN        pessoas     forne   ON vi.IDFORNECEDOR  = forne.idPessoa
									    LEFT OUTER JOIN        Servicos    serv    ON vi.IDSERVICO     = serv.IdServico 
									    LEFT OUTER JOIN   pacotes     pac     ON pac.idpacote     = vm.idpacote 
				         { filtro } AND vm.nsistema = 0 
				            ) Derived where RowNumber between {iDisplayStart + 1} and {iDisplayStart + iDisplayLength}  
                    
                    ";

            return executaQuerySql(sql, false);
        }

        /*
         * AUXILIAR
         * 
         * Quando criado o filtro
         */
        string SituacaoVenda(string situacao)
        {
            // Builds the situation filter. "" adds none. "-1" keeps sales issued today, compared
            // as dd/mm/yyyy text so the time of day is ignored. "1" takes situations 1 and 2. Any
            // other value is compared to nSituacao, and non-numeric text becomes = NULL, which
            // matches no row.
            string sqlSituacao;
            switch (situacao)
            {
                case "":
                    sqlSituacao = "";
                    break;
                case "-1":
                    sqlSituacao = " AND (CONVERT(varchar, dDataEmissao, 103) = CONVERT(varchar, GETDATE(), 103))";
                    break;
                case "1":
                    sqlSituacao = $" AND (vm.nsituacao = 1 or vm.nsituacao = 2) ";
                    break;
                default:
                    sqlSituacao = $" AND vm.nSituacao = {NumeroSql(situacao)} ";
                    break;
            }

            return sqlSituacao;
        }

        /// <summary>
        /// Adds a clause only for a positive id or a non-empty pacote, and otherwise the ref string
        /// keeps the caller's value. The clause overwrites the ref value, so a caller passing
        /// pacote as both input and output gets the clause back in it.
        /// </summary>
        private void FiltrosVendas(int idEmissor, int idEmpresa, string pacote, ref String emissor1, ref String empresa1, ref String pacote1)
        {

            if (idEmissor > 0)
            {
                emissor1 = string.Format(" AND vm.idemissor = {0} ", idEmissor);
            };

            if (idEmpresa > 0)
            {
                empresa1 = string.Format(" AND vm.idempresa = {0} ", idEmpresa);
            }

            if (pacote != "")
            {
                pacote1 = @" AND vm.idpacote = " + NumeroSql(pacote) + @" ";
            };
        }

        /// <summary>
        /// Turns a search into a comma list of idvenda for the vendas argument of the listing
        /// methods. Every branch also restricts emission date, company, issuer, package and
        /// situation. If several filter groups are set, each later branch overwrites sql and only
        /// the last one runs, in the order passenger, item, supplier, client.
        /// </summary>
        public string FiltarListagemDeVendas(string textoPesquisa, string dataInicial, string dataFinal, int idEmissor, int idEmpresa, string tipoFiltro, string situacao, int localizadorPortais, string pacote)
        {
            string
                sql = "",
                vendasEncontradas = "",
                filtroPax1 = "",
                filtroPax2 = "",
                filtroItens1 = "",
                filtroPax3 = "",
                filtroFornecedor = "",
                filtroCliente = "",
                emissor = "",
                empresa = "",
                filtroItens2 = "",
                vendasPadrao = "";

            MontarFiltrosPesquisa(tipoFiltro, textoPesquisa, localizadorPortais, ref filtroPax1, ref filtroPax2, ref filtroItens1, ref filtroPax3, ref filtroFornecedor, ref filtroCliente, ref filtroItens2, ref vendasPadrao);

            // pacote is both the filter value and the output. After this call it holds the " AND
            // vm.idpacote = n " clause, or it stays "" when empty.
            FiltrosVendas(idEmissor, idEmpresa, pacote, ref emissor, ref empresa, ref pacote);

            // The passenger query groups by idvenda so each sale appears once.
            if (filtroPax1 != "" || filtroPax2 != "" || filtroPax3 != "")
            {
                sql = @"
                        SELECT	vm.idvenda
                        FROM    VendaPax vp
				                JOIN	vendames vm ON	vm.idvenda = vp.idvenda
                        WHERE	vm.nsistema = 0 AND
                                vm.dDataEmissao BETWEEN '" + TextoSql(dataInicial) + "' AND '" + TextoSql(dataFinal) + @"'
                                " + filtroPax1 + @"
                                " + filtroPax2 + @"
                                " + filtroPax3 + @"
                                " + empresa + @"
                                " + emissor + @"
                                " + pacote + @"
                                " + SituacaoVenda(situacao) + @"
                        GROUP BY vm.idvenda
                        
                ";
            }

            // The item query is not grouped, so ids may repeat in the list, which an IN list
            // tolerates.
            if (filtroItens1 != "" || filtroItens2 != "")
            {
                sql = @"
                        SELECT	vm.idvenda
                        FROM    VendaItens		 vi
                                JOIN	vendames vm ON	vm.idvenda = vi.idvenda
                        WHERE	vm.nsistema = 0 AND
                                vm.dDataEmissao BETWEEN '" + TextoSql(dataInicial) + "' AND '" + TextoSql(dataFinal) + @"'
                                " + filtroItens1 + @"
                                " + filtroItens2 + @"
                                " + empresa + @"
                                " + emissor + @"
                                " + pacote + @"
                                " + SituacaoVenda(situacao) + @"

                ";
            }

            if (filtroFornecedor != "")
            {
                sql = @" SELECT	DISTINCT vm.idvenda
                            FROM  VendaItens vi 
                        	JOIN	pessoas		pe	ON	pe.idPessoa	=  vi.idfornecedor	
							join VendaMes vm on vm.idVenda = vi.idvenda
                            WHERE	vm.nsistema = 0 and
                                    vm.dDataEmissao BETWEEN '" + TextoSql(dataInicial) + "' AND '" + TextoSql(dataFinal) + @"'
                                    " + filtroFornecedor + @"
                                    " + empresa + @"
                                    " + emissor + @"
                                    " + pacote + @"
                                    " + SituacaoVenda(situacao) + @"
                ";
            }

            if (filtroCliente != "")
            {
                sql = @"
                    SELECT	DISTINCT vm.idvenda
                            FROM    pessoas pe   
                            join vendames vm on vm.idcliente  = pe.idpessoa 
                            WHERE	vm.nsistema = 0 AND
                                    vm.dDataEmissao BETWEEN '" + TextoSql(dataInicial) + "' AND '" + TextoSql(dataFinal) + @"'
                                    " + filtroCliente + @"
                                    " + empresa + @"
                                    " + emissor + @"
                                    " + pacote + @"    
                                    " + SituacaoVenda(situacao) + @"
                ";
            }

            // When no filter group was built, no query runs.
            if (sql != "")
            {
                // Builds "12,15," from the rows, and the trailing comma is cut below.
                vendasEncontradas = ((IEnumerable<Dictionary<string, object>>)executaQuerySqlListDynamic(sql, false, false))
                    .Aggregate("", (atual, venda) => atual + string.Format("{0},", venda["idvenda"]));
            }

            // When no sale is found, vendasPadrao from MontarFiltrosPesquisa is returned instead.
            vendasEncontradas = vendasEncontradas != "" ? funcoes.RemoverUltimosCaracteres(vendasEncontradas, 1) : vendasPadrao;

            return vendasEncontradas;
        }

        /// <summary>
        /// This is the database server's clock, turned into text with the current culture's format.
        /// </summary>
        public String datadobanco()
        {
            string sql = @"select getdate() as dtatual";
            return executaEscalar(sql, true).ToString();
        }

        /// <summary>
        /// Links to idVenda the integration rows for this locator and emission date that are not
        /// ignored (DSIGNORAR 'N' or null) and have either no sale yet or a sale in situation 3.
        /// Rows already tied to any other sale are left alone.
        /// </summary>
        public void registraIntegracao(string localizador, string origemIntegracao, string ddataemissao)
        {
            var vSql = $@"UPDATE integracao
                SET idVenda = {idVenda}
                WHERE   (idintegracao IN (  SELECT  DISTINCT t.idintegracao 
                                            FROM    integracao_trechos t 
                                                    join integracao i on i.idintegracao = t.idintegracao
                                            WHERE   (i.idvenda is null or (SELECT nSituacao from vendames where idvenda = i.idvenda) = 3 ) and 
                                                    i.dataemissao = '{TextoSql(ddataemissao)}' and t.loc = '{TextoSql(localizador)}'
                                         ) 
                       
                        AND (DSIGNORAR = 'N' or DSIGNORAR IS NULL)) ";

            executaNaoQuery(vSql, false);
        }

        public DataTable selecionaVendaPorPeriodo(object dtinicial, object dtfinal, bool fechaconexao = true)
        {
            // Only situation 0 sales are selected, and BETWEEN includes both ends.
            var vSql = $@"
                    SELECT  idvenda, dDataContabil
                    FROM    VendaMes
                    WHERE   nSituacao = 0 AND dDataEmissao BETWEEN '{TextoSql(dtinicial)}' and '{TextoSql(dtfinal)}' 
                    ";

            return executaQuerySql(vSql, fechaconexao);
        }

        public DataTable carregaVendaItemPax(object idvenda, object idmoeda)
        {
            // 0 for idvenda or idmoeda turns that filter off. ntotalnet is given per unit, so 300
            // for 3 units gives 100, and it is 0 when the quantity is 0. Situation 3 sales are
            // left out, and passenger and item are matched by sale and idseqitens.
            var vSql = $@"
                    SELECT	vp.idvendapax, vi.idseqitens, vp.idseqpax, vp.dsnome+' / '+vp.dssobrenome pax, p.dsrazao,
                            vp.nCambioComprado, vp.dDataCompraMoeda,
                            CASE when vi.NQUANTIDADE = 0 THEN 0 ELSE vi.ntotalnet / vi.nquantidade END ntotalnet
                    FROM	VendaMes vm 
                            JOIN vendapax vp ON vp.idvenda = vm.idvenda
                            JOIN VendaItens vi on vi.idvenda = vm.idvenda AND vi.idseqitens = vp.idseqitens
                            JOIN pessoas p on p.idpessoa = vi.idfornecedor
                    WHERE	vm.nsituacao <> 3 and (vm.idvenda = {NumeroSql(idvenda)} OR 0 = {NumeroSql(idvenda)}) AND (vi.idMoeda = {NumeroSql(idmoeda)} OR 0 = {NumeroSql(idmoeda)})
                    ";

            return executaQuerySql(vSql, true);
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted literal, so a'b becomes a''b.
        /// Null becomes "". Callers must supply the surrounding quotes.
        /// </summary>
        private static string TextoSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Lets through an integer or a comma list of integers with optional minus signs and
        /// spaces, so " 12, -3 " is kept. Anything else becomes NULL, including "", decimals and
        /// text, and NULL in an = comparison matches no row.
        /// </summary>
        private static string NumeroSql(object valor)
        {
            string texto = Convert.ToString(valor);
            return texto != null && Regex.IsMatch(texto, @"^\s*-?\d+(\s*,\s*-?\d+)*\s*$") ? texto : "NULL";
        }
        #endregion
    }
}
