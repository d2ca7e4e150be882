using System;
using System.Collections.Generic;
using System.Data;

namespace Seguranca
{
    public partial class cVendasEmissivo : Seguranca.cGeradorSql
    {
        #region TabelasVendaCabecalho | TabelaVendaRodape
        //TabelasVendaCabecalho | TabelaVendaRodape
        public List<Dictionary<string, string>> CarregarTabelasVendas(string idVendaFatura)
        {
            // A separate instance, so the filter added here leaves this object's own state
            // untouched.
            cVendasEmissivo venda = new cVendasEmissivo();
            String sql = "";
            // When the input does not parse, id is NULL, and both queries filter on equality with
            // it, so the result is an empty list.
            string id = ValorNumerico(idVendaFatura);

            // The lookup filters on idvenda only, so a number that exists only as an invoice
            // number finds nothing and takes the per-service layout.
            venda.addWhere("idvenda", idVendaFatura);
            venda.Carregar();

            // Esse bloco verifica se o número da fatura é o mesmo que o da venda para poder ser impresso as informações, caso tenha venda e fatura e pegue o número da fatura ele não irá imprimir os informativos
            if (venda.temregistro)
            {
                // Per-item layout. Taxable base = NPAGOOUTROS + NPAGODIRETO minus quantity times
                // the per-unit taxes. With nNacInt = 0 the whole base goes to iva10 and isentas is
                // 0. With any other value, NULL included, 75 % goes to isentas and 25 % to iva10.
                // per10 is that iva10 part divided by 11. Example: base 1100 with nNacInt = 0
                // gives iva10 1100.00 and per10 100.00; with nNacInt 1 it gives isentas 825, iva10
                // 275.00 and per10 25.00. The ...MO columns repeat the same formulas on the same
                // fields, so a change must go into both sets. The description is plain
                // dsDescricaoNF when the invoice number equals the id. Otherwise the provider,
                // check-in date as dd/mm/yyyy, first pax surname and pax count are appended, and
                // any NULL among them turns the whole text NULL under default concatenation
                // settings.
                sql = $@"
                    SELECT  '' idDocumentoLegal,
                            0 idDocumentoLegalFatura,
                            vi.IDVENDA,
                            CONVERT(varchar(10),vm.idvenda) + ' / ' + CONVERT(varchar(10), ISNULL(vm.nrfatura, 0)) vendaFatura,
                            vi.IDITEM,
                            vi.IDSEQITENS,
                            ISNULL(sum(vi.NQUANTIDADE), 0) pax,
                            CASE  WHEN vm.nrfatura = {id} 
                                                THEN	s.dsDescricaoNF
                                                ELSE	ISNULL(s.dsDescricaoNF, '') + ' - ' + vi.DSNOMEPRESTADOR + ' - ' + CONVERT(VARCHAR(10), vi.DDATAIN, 103) + ' - ' + 
                                                            (SELECT dsSobreNome from vendapax where IDITEM = vi.IDITEM AND IdSeqPax = 1) + ' - ' + 
                                                            CONVERT(varchar(3), (SELECT	COUNT(idVendaPax) FROM VendaPax WHERE IDITEM = vi.IDITEM)) + ' PAX(S)'
                            END descricao,
                            vi.IDMOEDA,
                            m.dsSimbolo simbolo,
                            m.dssigla sigla,  
                            NPAGOOUTROS  + NPAGODIRETO unitario,     
                            SUM (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxa,
                                        
                            SUM(CASE	WHEN s.nNacInt = 0 	 
                                             THEN   0
                                             ELSE	(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75))   			
                                    end  
                            ) AS	isentas,
                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 )  AS decimal(18,2)) 
                                    end
                            ) AS	iva10,
                            
                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
                                    end
                            ) AS	per10,
                            
                            NPAGOOUTROS  + NPAGODIRETO unitarioMO,
                            SUM (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxaMO,      
                            
                            SUM(CASE	WHEN s.nNacInt = 0 	 
                                            THEN    0
                                            ELSE	CAST((((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75)) AS decimal(18,2))   								       
                                    end  
                            ) AS isentasMO,
                                        
                            SUM(CASE    WHEN  s.nNacInt = 0 
                                            THEN    CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) AS decimal(18,2)) 
                                    end  
                            ) AS iva10MO,

                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
                                    end
                            ) AS	per10MO,

                            0 idTimbrado
                    FROM	VendaMes  vm
                            LEFT JOIN	VendaItens	vi  ON vi.IDVENDA	= vm.IDVENDA
                            LEFT JOIN Servicos		s   ON	s.idservico = vi.idservico
                            LEFT JOIN Moedas		m	ON	m.IdMoeda	= vi.IDMOEDA
                    WHERE	vm.nSituacao = 0	AND	
                            (vm.idvenda =  {id} or vm.nrfatura = {id})
                    GROUP BY    vi.IDVENDA, vi.IDITEM, vi.idservico, vi.idservico, vi.IDSEQITENS, s.dsDescricaoNF, vi.IDMOEDA, m.dsSimbolo, m.dssigla, vi.DSNOMEPRESTADOR, vm.nrfatura, vm.idVenda, vi.ddatain, vi.ddataout,
                                NPAGOOUTROS  + NPAGODIRETO,	
                                VI.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE) 
                    ORDER BY    vi.IDVENDA, vi.IDITEM, vi.IDSEQITENS
                ";
            }
            else
            {
                // Invoice layout: one row per service, with the ids shown as 0 and unitario
                // summed. The tax split is the same as in the per-item query. vendaFatura has no
                // ISNULL here, so a NULL nrfatura leaves it NULL. Both branches return the same
                // column names.
                sql = $@"
                    SELECT  '' idDocumentoLegal,
                            0 idDocumentoLegalFatura,
                            0 IDVENDA,
                            CONVERT(varchar(1), 0) + ' / ' + CONVERT(varchar(10), vm.nrfatura) vendaFatura,
                            0 IDITEM,
                            0 IDSEQITENS,
                            s.dsDescricaoNF descricao,
                            ISNULL(sum(vi.NQUANTIDADE), 0) pax,
                            vi.IDMOEDA,
                            m.dsSimbolo simbolo,
                            m.dssigla sigla,			
                            sum(NPAGOOUTROS  + NPAGODIRETO) unitario, 
                            sum(vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxa,

                            SUM(CASE    WHEN s.nNacInt = 0 	 
                                             THEN 	CAST(0  AS decimal(18,2))
                                             ELSE	CAST((((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75)) AS decimal(18,2))   			
                                    end  
                            ) AS	isentas,

                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)))  AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 )  AS decimal(18,2)) 
                                end) AS	iva10,
                            
                            SUM(CASE    WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
                                end) AS	per10,
                                                                                                        
                            sum(NPAGOOUTROS  + NPAGODIRETO) unitarioMO,    
                            sum(vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)) taxaMO,

                            SUM(CASE	WHEN s.nNacInt = 0 	 
                                             THEN 	CAST(0 AS decimal(18,2))
                                             ELSE	CAST((((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.75)) AS decimal(18,2))   			
                                    end  
                            ) AS	isentasMO,
                                        
                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE)))  AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) AS decimal(18,2)) 
                                    end  
                            ) AS iva10MO,
                                        
                            SUM(CASE	WHEN  s.nNacInt = 0 
                                            THEN	CAST((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) / 11 AS decimal(18,2))
                                            ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS + NCOMISSAOREPASSE))) * 0.25 ) / 11 AS decimal(18,2)) 
                                    end  
                            ) AS per10MO,

                            0 idTimbrado
                    FROM	VendaMes  vm
                            LEFT JOIN	VendaItens	vi  ON vi.IDVENDA	= vm.IDVENDA
                            LEFT JOIN Servicos		s   ON	s.idservico = vi.idservico
                            LEFT JOIN Moedas		m	ON	m.IdMoeda	= vi.IDMOEDA
                    WHERE	vm.nSituacao = 0	AND	
                            (vm.idvenda =  {id} or vm.nrfatura = {id})
                    GROUP BY	vi.idservico, s.dsDescricaoNF, vm.nrfatura, vi.IDMOEDA, m.dsSimbolo, m.dssigla
                    ORDER BY	vi.idservico
                ";
            }

            return executaQuerySqlList(sql, false);
        }
        #endregion
        #region Dados do cliente da venda
        public List<Dictionary<string, string>> CarregarDadosVendas(string idVenda)
        {
            string id = ValorNumerico(idVenda);
            // There is no nSituacao filter here, so sales in any situation, 3 included, are
            // returned. GROUP BY over every column merges the identical rows that appear when the
            // id matches both a sale and its invoice. Matches with different clients or dates
            // still give several rows. A NULL address or city name makes endereco NULL.
            string sql = $@"
                select	vm.idCliente idPessoa, 
                        p.dsRazao, 
                        dDataEmissao, 
                        dsCnpjCpf ruc,
                        p.dsEndereco + ', ' + c.dsnome endereco,
                        p.dstelefones telefone,
                        p.idCidade,
                        c.dsNome cidade
                from    vendames vm
                        LEFT JOIN	pessoas	p on	p.idPessoa = vm.idCliente
                        LEFT JOIN Cidades	c ON	c.IdCidade	= p.IdCidade
                WHERE	vm.idvenda = {id} or vm.nrfatura = {id}
                GROUP BY vm.idCliente, p.dsrazao, dDataEmissao, dsCnpjCpf, p.dsEndereco + ', ' + c.dsnome, p.dstelefones, p.idCidade, c.dsNome
            ";
            return executaQuerySqlList(sql, false);
        }
        #endregion
        #region Carrega os itens da venda para o voucher
        public DataTable listaVoucherItens(object idvenda)
        {
            // Sales in situation 3 and those outside nSistema = 1 are excluded. Because these
            // conditions test vendames columns, items without a vendames row drop out too. A NULL
            // id casts to NULL and matches nothing.
            string sql = String.Format(@"
SELECT 
	m.idvenda,
	i.iditem VoucherItem,
	cast(i.iditem as varchar(10)) Voucher, 
    (select top(1) nmPax from paxreceptivo where paxreceptivo.idvenda = m.idvenda and flPrincipal = 'SIM') as HospedePrincipal,
	CONCAT(ser.dsnome, ' - ' ,ISNULL(tsp.dsDescricao, '')) as Servico, 
	i.idPacoteItem, 
	u.dsRazao NomedaEmpresa, 
	'' DescritivoVoucher, 
	DSRESERVA
	from VendaItens i
	left outer join vendames m on m.idvenda = i.idvenda 
	left outer join servicos as ser on ser.idservico = i.idservico
	left outer join unidades u on u.idunidade = i.IDUNIDADE
	LEFT OUTER JOIN	TarifarioPacote	tsp	ON	tsp.idTarifarioPacote 	= i.idPacoteItem	
	where m.nsituacao <> 3 and m.nSistema = 1 
    and i.idvenda = cast({0} as varchar(10)) ", ValorNumerico(idvenda));
            return executaQuerySql(sql, false);
        }
        #endregion
        #region Carrega itens de venda Emissivo
        public DataTable listaVoucherItensEmissivo(object idvenda)
        {
            // HospedePrincipal takes one pax of the whole sale, so every item row shows the same
            // name. A NULL first or last name makes it NULL.
            string sql = string.Format(@"select i.iditem as Voucher, s.dsNome as Servico, 
                                        (select top(1) dsnome+'/'+dssobrenome from vendapax where vendapax.idvenda = {0}) as HospedePrincipal,
                                        '' as NomedaEmpresa,
                                        i.DescritivoVoucher
                                        from vendaitens i
                                        left outer join servicos s on s.idservico = i.idservico
                                        WHERE i.idvenda = {1}", ValorNumerico(idvenda), ValorNumerico(idvenda));

            return executaQuerySql(sql, true);
        }
        #endregion
        #region Buscando valor faturado da venda em reais
        public decimal BuscarValorFaturadoDaVenda(int venda)
        {
            var sql = $@"
                SELECT	nPagoCreditoLoja
                FROM    VendaMes
                WHERE	IDVENDA = {venda}
            ";

            // Convert.ToDecimal turns a null reference into 0 but throws on DBNull.Value.
            return Convert.ToDecimal(executaEscalar(sql, false));
        }
        #endregion
        #region Salva reservas emitidas no sistema emissivo que nao baixaram no sistema
        public void ReservasNaoImportadas(string reservas)
        {
            // reservas is appended verbatim after VALUES. It must be one or more comma-separated
            // "(reserva, nome, email)" tuples of SQL literals. SQL Server accepts at most 1000
            // tuples in one VALUES list.
            var sql = $@"
                    insert into ReservaNaoImportada (reserva, nome, email) values " + reservas + @";
                ";
            executaNaoQuery(sql, false);
        }
        #endregion
        #region Carrega Base de quantidade de Pax da venda
        public List<Dictionary<string, object>> CarregarQuantidadePaxBase(int venda, bool fechaConexao = false)
        {
            var sql = $@"
                SELECT	nadt adt, 
                        nchd chd, 
                        ncolo inf, 
                        nmidade snr 
                FROM    vendames 
                WHERE   idvenda = {venda}";

            // Each dictionary is keyed by the aliases adt, chd, inf and snr. The default
            // fechaConexao = false leaves the connection open for further calls.
            return executaQuerySqlListDynamic(sql, fechaConexao, false);
        }
        #endregion


        #region Valores da venda para reembolso parcial

        public DataTable buscaValoresVendaReembolso(object idvenda, string idseqitens)
        {
            // Per-night amounts are multiplied by NNOITES, with 0 nights counted as 1 so they are
            // not zeroed: NRAV 50 with 3 nights gives 150, with 0 nights it gives 50. A NULL
            // NNOITES makes the product NULL. ISNULL turns that into 0 everywhere except repasse,
            // which stays NULL. The divisions by NPAX need it non-zero, since 0 makes SQL Server
            // raise a divide-by-zero error under default settings. Filtering on vi.IDSEQITENS
            // drops sales without items despite the left join.
            string sql = String.Format(@" select
                    vm.idvenda,
                     vi.IDSEQITENS,
                     NADICBONUS,
                    (NADICBONUS / NPAX) as BonusPorPax,               
                    isnull((NRAV * (case NNOITES when 0 then 1 else NNOITES end)),0) as RavPorPax,
                    ((NCOMISSAONORMALREPASSEMO+NCOMISSAOOVERREPASSE) * (case NNOITES when 0 then 1 else NNOITES end)) as repasse,
                    isnull((NCOMISSAOPROMOTOR * (case NNOITES when 0 then 1 else NNOITES end)),0) as promotor,
                    isnull((NTAXACCEMPRESA * (case NNOITES when 0 then 1 else NNOITES end)),0)  taxasCC,
                    isnull( (NTAXAANTECCCEMPRESA * (case NNOITES when 0 then 1 else NNOITES end)),0)  taxasCCAntec,
                    isnull((NLUCROVENDA * (case NNOITES when 0 then 1 else NNOITES end)),0) resultado,
                    vi.NTOTALITEM,
                    vi.NTOTALNETMO,
                    vi.NTOTALNETMO / vi.NPAX as nTotalNetMOporPax,
                    vm.nPagoCreditoLoja,
                    vm.nPagoCartaoCccf,                            
                    vi.NADICEXTRASLUCROMO as extrasretido,
                    NQUANTIDADE
                 from vendames vm
                 left outer join vendaitens vi on vi.idvenda = vm.idvenda
                 where vm.idvenda = {0} and vi.IDSEQITENS in({1})", ValorNumerico(idvenda), ListaNumerica(idseqitens));


            return executaQuerySql(sql, false);
        }

        #endregion

        #region Itens da venda para information transfer novos incluidos pos cancelamento parcial
        public List<Dictionary<string, object>> getitensNovosdaVenda(int idvenda)
        {
            // Returns only items not flagged flValido = 1 that have no pax with nstatusfornecedor
            // 1 or 2. A zero supplier exchange rate comes back as 1, while a NULL rate stays NULL.
            // NULL nights become 0 here, whereas the refund query counts 0 nights as 1.
            string sql = string.Format(@"
                     SELECT vi.IDVENDA, 
                            vi.IDITEM, 
                            vi.IDSEQITENS, 
                            VI.DDATAEMISSAOITEM, 
                            vi.DDATAIN, 
                            vi.DDATAOUT,
	                        vi.NTARIFA, 
                            vi.NTARIFAMO,
		                    -- repasse   
	                          
	                        vi.NPERCOMISSAOREPASSE,  
                            vi.NPEROVERREPASSE, 
                            vi.NCOMISSAONORMALREPASSE, 
                            vi.NCOMISSAONORMALREPASSEMO, 
                            vi.NCOMISSAOOVERREPASSE, 
                            vi.NCOMISSAOOVERREPASSEMO, 
                            vi.NRAV,vi.NRAVMO,
                            vi.NCOMISSAOREPASSE, 
                            vi.NCOMISSAOREPASSEMO,

		                    -- net fornecedor
		                   
		                    vi.NPERTAXACCCF, 
                            vi.NPEROVER, 
                            vi.NPERCOMISSAO, 
		                    vi.NCOMISSAOOVER, 
                            vi.NCOMISSAOOVERMO,
		                    vi.NCOMISSAONORMAL, 
                            vi.NCOMISSAONORMALMO,
                            vi.NCOMISSAOEMPRESA, 
                            vi.NCOMISSAOEMPRESAMO, 

                            -- totalizadores
                            vi.NQUANTIDADE,
                            vi.NPAX, 
                            COALESCE(vi.NNOITES, 0) NNOITES,

                            vi.NTAXADU, 
                            vi.NTAXADUMO, 
                            vi.NTAXAEMBARQUE,
                            vi.NTAXAEMBARQUEMO, 
                            vi.NSEGUROS,
                            vi.NSEGUROSMO, 
                            vi.NOUTRASTAXAS, 
                            vi.NOUTRASTAXASMO,
		                    vi.NVALORDESCONTO,
                            NVALORDESCONTOMO, 
                            vi.NADICLUCRO,
                            vi.NADICLUCROMO, 
                            vi.NADICDESPESA,
                            vi.NADICDESPESAMO, 
                            vi.NDIFERENCACAMBIO, 
                            vi.NDIFERENCACAMBIOMO,
		                    vi.NADICBONUS, 
                            NADICBONUSMO,
                            vi.NADICBRINDES, 
                            NADICBRINDESMO,
		                    VI.NADICEXTRASLUCRO, 
                            vi.NADICEXTRASLUCROMO,
                            vi.NADICEXTRAS, 
                            vi.NADICEXTRASMO,
                            VI.NVALORIRRF, 
                            VI.NVALORIRRFMO,
		                    vi.NPAGODIRETO, 
                            vi.NPAGODIRETOMO,
	                        vi.NTOTALITEM, 
                            vi.NTOTALITEMMO,
                            
                            vi.NFORMALANCAMENTO,
                            vi.NFORMAPAGAMENTO,
	                        CASE WHEN vi.NCAMBIOFORNECEDOR = 0 THEN 1 ELSE vi.NCAMBIOFORNECEDOR END as NCAMBIOFORNECEDOR,
                            vi.IDSERVICO, 
                            vi.IDFORNECEDOR, 
                            isnull(vi.IDPRESTADOR,0) as IDPRESTADOR, 
                            isnull(vi.TAXAMARKUP,0) as TAXAMARKUP, 
                            moe.DSFATORCONVERSAO, 
                            moe.DSFATORCONVERSAOINVERSO,
                            isnull(NVALORIOFMO, 0) NVALORIOFMO, 
                            isnull(NVALORIOF, 0) NVALORIOF, 
                            isnull(NPERIOF, 0) NPERIOF, 
                            VI.DSNOMEPRESTADOR ,
                            VI.NPERDESCONTO
                    from    VendaItens vi
                            left outer join moedas moe on moe.idmoeda = vi.idmoeda
                    where   (flValido <> 1 or flvalido is null)  and 
                            idVenda     = {0} AND 
                            vi.iditem not in (select iditem from vendapax where iditem = vi.iditem and (vendapax.nstatusfornecedor = 2 or nstatusfornecedor = 1)) ", idvenda);

            return executaQuerySqlListObj(sql, false);
        }
        #endregion
        #region Carrega qtd de vendas pendentes de um vendedor
        public List<Dictionary<string, object>> getVendasEmRascunhoPorEmissor(int idUsuario)
        {
            // A user with no sales in situation 1 gets an empty list, not a row with Qtd 0,
            // because grouping an empty set yields no groups.
            string sql = string.Format(@" select Count(idvenda) Qtd, p.dsRazao Nome 
                                    from  vendames vm
                                    left outer join pessoas p on p.idpessoa = vm.idemissor
                                    where vm.idemissor = {0}
                                    and nsituacao = 1
                                    group by p.dsRazao", idUsuario);

            return executaQuerySqlListObj(sql, false);
        }
        #endregion
        #region Pego min data in e min data out para o Bitrix
        public List<Dictionary<string, object>> getDataINeDataOUTBitrix(int idvenda)
        {
            // The same sale id fills all five numbered placeholders. When the sale has no arrival
            // or departure date, the earliest and the latest item DATAAPRESENTACAO are used
            // instead. More than one principal pax row repeats the sale row.
            string sql = string.Format(@"
                         select 
                            vm.idVenda,
                                vm.dDataEmissao,
                                vm.idCliente,
                                vm.idEmpresa,
                                vm.dsNomePax,           
                                 (select MIN(nimportadorvenda) from vendaitens where idvenda = {0}) AF,       
                                CASE 
                                WHEN dDataChegada IS NULL
                                THEN
                                (select MIN(DATAAPRESENTACAO) from vendaitens where idvenda = {1}) 
                                ELSE dDataChegada
                                END dDataChegada, 
                                CASE 
                                WHEN dDataSaida IS NULL
                                THEN
                                (select MAX(DATAAPRESENTACAO) from vendaitens where idvenda = {2}) 
                                ELSE dDataSaida
                                 END dDataSaida,
                                  idIdioma,
		                          pr.nmPax,      
                                  isNUll(pr.dsTelefone, '') dsTelefone,                                  
                                  isnull(pr.email,'') email,
                                  ISNULL( (
                                   select TOP(1) dscidade from vendaitens vi 
                                   left outer join  servicos s on vi.idservico = s.idservico
                                   left outer join cepcidades cep on cep.idcepcidade = s.idcidade                        
                                   where (vi.idvenda =  {3}) and   (s.IdServico = vi.IDSERVICO) and (s.idcidade is not null)
                                ),'') AS
                                CidadeDestino ----------GAMBIARRA PARA PEGAR CIDADE PARA O BITRIX, NAO SEI COMO MELHORAR SE ALGUEM SOUBER....      
                                from vendames vm
                                left outer join paxReceptivo pr on pr.idVenda = vm.idvenda and pr.flPrincipal = 'SIM'
                                where 
                                vm.idvenda = {4}", idvenda, idvenda, idvenda, idvenda, idvenda);

            return executaQuerySqlListObj(sql, false);
        }
        #endregion

        #region Buscar vendas Analise
        public DataTable buscarVendasAnalise(string dtInicial, string dtFinal)
        {
            // Nets each sale entry: 'D' lines add and any other operation subtracts. Only nets of
            // at least 0.10 either way are kept. For example, D 100.00 against 99.95 (net 0.05) is
            // dropped, while against 99.80 (net 0.20) it is kept. Both dates are parsed with the
            // current culture, so unparsable text throws before any query runs. They are compared
            // inclusively as yyyy-MM-dd, so if dtCompetencia carries a time, only midnight values
            // on the last day match.
            string sql = @"select
	                                    idlancamentodavenda, 
	                                    vlvalor
                                    from
	                                    (
	                                    select
		                                    idlancamentodavenda,
		                                    SUM(case when dsoperacao = 'D' then vlvalor else vlvalor *-1 end) vlvalor
	                                    from lancamentos
	                                    where
		                                    idlancamentodavenda is not null
		                                    and dtCompetencia >= '" + Convert.ToDateTime(dtInicial).ToString("yyyy-MM-dd") + @"'  
                                            and dtCompetencia <= '" + Convert.ToDateTime(dtFinal).ToString("yyyy-MM-dd") + @"' 
                                        group by
		                                    idlancamentodavenda
                                    ) as lancamento
                                    where
	                                    vlvalor <> 0 and (vlvalor >= 0.10 or vlvalor <= -0.10)  ";
            return executaQuerySql(sql, false);
        }
        #endregion
        #region Contar pax pelo nome - verificar divergencia de pax combase vendapax
        public object ContaPaxDaVendaPeloNome(string idvenda)
        {
            // Counts distinct first/last name pairs: two pax rows with the same name plus one
            // other give 2. Pax with NULL names fall into one group, and a sale with no pax gives
            // 0.
            string sql = @" select count(pax) from (select count(idvenda) pax from vendapax where idvenda = " + ValorNumerico(idvenda) + @" group by dsnome,dssobrenome) as t ";
            return executaEscalar(sql, false);
        }
        #endregion

        #region Buscar vendas importadas no ONASYS pelo localizador
        public List<Dictionary<string, object>> ConsultarVendasImportadasOnasys(string localizadores, string sqlInsert)
        {
            // A local # temporary table lives only in the session that created it, so the create,
            // the insert in sqlInsert and the query below must all run on one open connection. The
            // CI_AI collation makes the join ignore case and accents when matching reservation
            // codes.
            string sqlTempTable = @" CREATE TABLE #temp_reservas (reserva varchar(50)  collate Latin1_General_CI_AI not null);
                              CREATE INDEX reser on #temp_reservas (reserva);";
            executaNaoQuery(sqlTempTable, false);
            // Must come after the create and before the select. It is expected to fill
            // #temp_reservas(reserva).
            executaNaoQuery(sqlInsert, false);

            // The first half lists items whose locator is in localizadores, which must already be
            // a comma-separated list of SQL string literals. The second half lists every code in
            // #temp_reservas with no matching item, returned with empty fields and Processado = 1.
            // UNION drops rows repeated across both halves.
            string sql = $@"
                    SELECT	vi.idvenda Venda,
                            vi.nimportadorvenda Localizador,
                            CASE vm.nSituacao
                                WHEN 3 THEN 'Cancelada'
                                ELSE 'Ativa'
                            END Status,
                            vm.nsituacao Processado,
                            ISNULL(vm.nSituacaoProcessada, 99) SituacaoProcessada,
                            Convert(varchar(10), vm.dDataEmissao, 103) Emissao,
                            vp.dsNome Pax,
                            fr.dsrazao Fornecedor,
                            se.dsnome Servico,
                            vp.dsBilheteLocInicial Bilhete,
                            vi.DSLOCALIZADORHOTEL
                            FROM    VendaItens          vi
                            JOIN	VendaPax	vp	ON	vp.idVenda		= vi.idvenda        AND vp.idSeqItens   = vi.IDSEQITENS
                            JOIN	servicos	se	ON	se.idservico	= vi.IDSERVICO
                            JOIN    pessoas		fr	ON	fr.idPessoa		= vi.IDFORNECEDOR
                            JOIN	VendaMes	vm	ON	vm.idvenda 		= vi.idvenda
                    WHERE	vi.nimportadorvenda in ({localizadores})

                    UNION

                    SELECT  DISTINCT
                            '' Venda,
			                rs.reserva Localizador,
                            '' Status,
                            1 Processado,
                            1 SituacaoProcessada,
			                Convert(varchar(10), null, 103) Emissao,
			                '' Pax,
			                '' Fornecedor,
			                '' Servico,
			                '' Bilhete,
			                '' DSLOCALIZADORHOTEL
                    FROM    (
                              SELECT    vi.nimportadorvenda, vi.idvenda, vm.dDataEmissao
                              FROM	    VendaItens          vi
                                        JOIN	VendaMes    vm  ON  vm.idvenda    = vi.IDVENDA
                              WHERE	    vi.nimportadorvenda in ({localizadores})
                            ) venda
			                RIGHT JOIN	#temp_reservas rs ON rs.reserva = venda.nimportadorvenda
                    WHERE   venda.nimportadorvenda is NULL
                    ORDER BY 1 DESC
            ";

            // true sits in the position where CarregarQuantidadePaxBase passes fechaConexao, so
            // the connection the temp table depends on is released only after this read.
            return executaQuerySqlListDynamic(sql, true, false);
        }
        #endregion

        #region Validacao de valores numericos
        /// <summary>
        /// Turns any input into an SQL integer literal. The text is trimmed of spaces, then of
        /// surrounding single quotes, and must parse as a long: " '42' " gives 42 and "-7" gives
        /// -7, while "4.2", "abc" or null give the literal NULL. Under default settings a
        /// comparison with NULL is never true, so a bad id makes the queries return no rows instead
        /// of failing.
        /// </summary>
        private static string ValorNumerico(object valor)
        {
            long numero;
            if (valor != null && long.TryParse(valor.ToString().Trim().Trim('\''), out numero))
                return numero.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return "NULL";
        }

        /// <summary>
        /// Each comma-separated entry goes through ValorNumerico, so "3,x,5" becomes "3,NULL,5" and
        /// IN (3,NULL,5) still matches 3 and 5. A blank list becomes "NULL", which matches nothing.
        /// </summary>
        private static string ListaNumerica(string valores)
        {
            if (string.IsNullOrWhiteSpace(valores))
                return "NULL";

            List<string> itens = new List<string>();
            foreach (string item in valores.Split(','))
                itens.Add(ValorNumerico(item));
            return string.Join(",", itens);
        }
        #endregion
    }
}
