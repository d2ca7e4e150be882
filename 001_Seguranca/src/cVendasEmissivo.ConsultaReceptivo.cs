using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        public List<Dictionary<string, string>> consultaVendasReceptivo(bool verVendasTodosEmissores, string txtPesquisa, string tpFiltro, string tpSituacao, string dtEmissaoInicial, int idusuarioSession, string dstabela, string tpImportacao, int FLRECEPTIVO, bool fecharconexao)
        {
            // Doubling single quotes keeps the text inside the SQL literals it is concatenated
            // into.
            txtPesquisa = txtPesquisa?.Replace("'", "''");

            // Unless all issuers may be seen, a row is kept when the session user is either the
            // item's issuer or the sale's issuer.
            string queryEmissor = verVendasTodosEmissores ? "" : $" AND (u.idusuario = {idusuarioSession} or ures.idusuario = {idusuarioSession} )  ";

            // substring(x,0,10) returns at most 9 characters, because position 0 is counted but
            // holds nothing. NDESCONTOS sums value times quantity for the four pax categories: ADT
            // 2×50 plus CHD 1×25 gives 125. NTOTALBRUTO adds this to NTOTALITEM, so 875 becomes
            // 1000. FLRECEPTIVO NULL or 0 reads 'OLD'; any other value reads 'NEW'.
            string query = $@"
                SELECT  vm.idVenda,
                        idItem,
                        ISNULL(vi.IDSEQITENS, 0) AS IDSEQITENS,
                        ISNULL(vi.ORIGEM, '') AS ORIGEM,
                        vm.nSituacao,
                        CONVERT(varchar, COALESCE(vm.dDataEmissao, '0001-01-01'), 103) AS dDataEmissao,
                        CONVERT(varchar, COALESCE(vi.ddatareserva, '0001-01-01'), 103) AS dDataReserva,
                        CONVERT(varchar, COALESCE(vi.DATAAPRESENTACAO, '0001-01-01'), 103) AS dDataApresentacao,
                        CONVERT(varchar, case when ddatain is null then COALESCE(vi.DDATAOUT, '0001-01-01') else COALESCE(vi.ddatain, '0001-01-01') END, 103) AS dDataServico, 	
                        uni.nmunidade,
                        cliente.dsRazao AS nmCliente,
                        pax.nmPax dsNomePax,
                        substring(forn.dsRazao,0,10) AS nmFornecedor,
                        substring(serv.dsNome,0,10) AS dsServico,
                        vi.DSLOCALIZADORHOTEL,
                        vi.NTARIFAMO,
                        vi.NCAMBIOFORNECEDOR,
                        vi.NTARIFA,
                        vi.NTAXADUMO,
                        vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS OUTRASTAXAS,
                        vi.NCOMISSAOEMPRESAMO,
                        vi.NTOTALNETMO, 
                        substring(ven.DSRAZAO,0,10) AS nmVendedor,
                        vi.NTOTALITEM, vi.DSFILECLIENTE,vi.DSRESERVA,
                        pdv.dsdescricao STATUSLEADS,
                        nSituacaoProcessada ,
                        vi.nImportadorTurpag,
                         imp.nmusuario as UsuarioImpressao, vi.dtHoraImpressao, 
CAST(((VLADTDESCONTO*QTDADTDESCONTO)+
 (VLCHDDESCONTO*QTDCHDDESCONTO)+
 (VLCOLODESCONTO*QTDCOLODESCONTO)+
 (VLMIDESCONTO*QTDMIDESCONTO)) AS NUMERIC(15,2)) AS NDESCONTOS,
CAST(NTOTALITEM + ((VLADTDESCONTO*QTDADTDESCONTO)+
 (VLCHDDESCONTO*QTDCHDDESCONTO)+
 (VLCOLODESCONTO*QTDCOLODESCONTO)+
 (VLMIDESCONTO*QTDMIDESCONTO)) AS NUMERIC(15,2)) AS NTOTALBRUTO, imp.nmusuario as usuarioimpressao,
 vi.nImportadorVenda LocPortal, case when vm.FLRECEPTIVO IS NULL THEN 'OLD' when vm.FLRECEPTIVO = 0 then 'OLD' else  'NEW' end FLRECEPTIVO

   ";

            // For VendaItens, a sale with no items still yields one row with null item columns.
            if (dstabela == "VendaItens")
            {
                query += " FROM  vendames vm  \r\n                        left outer join VendaItens vi on vm.idVenda= vi.idVenda LEFT OUTER JOIN ";
            }
            else
            {
                // Leads drive this query, but the WHERE on vm columns drops any lead without a
                // matching vendames row, because NULL <> 3 is not true.
                query += " FROM    VendaitensLeads vi\r\n                        left outer join vendames vm on vm.idVenda= vi.idVenda LEFT OUTER JOIN ";
            }

            query += $@" unidades AS uni ON vm.idEmpresa = uni.idunidade LEFT OUTER JOIN
                        pessoas AS cliente ON vm.idCliente = cliente.idPessoa LEFT OUTER JOIN 
                        pessoas AS forn ON vi.IDFORNECEDOR = forn.idPessoa LEFT OUTER JOIN
                        paxReceptivo pax ON vm.idVenda = pax.idVenda AND pax.flPrincipal = 'SIM' LEFT OUTER JOIN
                        Servicos AS serv ON vi.IDSERVICO = serv.IdServico
                        left outer join pessoas ven on ven.idpessoa = vi.idEmissorItem
                        LEFT OUTER JOIN LeadsPdv pdv on pdv.idLeadsPdv = vi.IDLEADSPDV
                        LEFT JOIN usuarios u on u.idpessoa = vi.idEmissorItem
                        LEFT JOIN usuarios ures on ures.idpessoa =vm.idemissor
                        LEFT JOIN usuarios imp on imp.idusuario = vi.idUsuarioImpressao
                WHERE   vm.nsituacao <> 3 AND  
                        ISNULL(vm.nSistema, 0) = 1  
                        {queryEmissor}";

            if (tpSituacao == "doDia")
            {
                query += " AND CAST(VI.DDATARESERVA AS DATE) = CAST(GETDATE() AS DATE)";
            }
            else
            {
                if (dtEmissaoInicial.ToString() != "")
                {
                    // dtEmissaoInicial is parsed with the current culture and rewritten as
                    // yyyy-MM-dd, but the filter is on the reservation date. It must not be null,
                    // because ToString is called on it.
                    query += " AND VI.DDATARESERVA >= '" + Convert.ToDateTime(dtEmissaoInicial).ToString("yyyy-MM-dd") + "'";
                }

                // The situation filter applies only to VendaItens. For leads, only the doDia and
                // date filters apply.
                if (tpSituacao != "todas" && dstabela == "VendaItens")
                {
                    // tpSituacao must be one of the three cases below; otherwise this comparison
                    // is left without a value.
                    query += " AND vm.nSituacao = ";

                    switch (tpSituacao)
                    {
                        case "rascunho":
                            query += RASCUNHO.ToString();
                            break;
                        case "processada":
                            query += PROCESSADA.ToString();
                            break;
                        case "aguardando":
                            query += AGUARDANDO_APROVACAO.ToString();
                            break;
                    }
                }
            }

            // txtPesquisa must not be null here; the null-conditional above only skips the
            // escaping.
            if (txtPesquisa.Trim() != "")
            {
                switch (tpFiltro)
                {
                    case "nomePax":
                        query += " AND (UPPER(vm.dsNomePax) LIKE '%" + txtPesquisa.Trim() + "%')";
                        break;
                    case "fileCliente":
                        query += " AND (vi.dsFileCliente LIKE '%" + txtPesquisa.Trim() + "%')";
                        break;
                    case "localizador":
                        query += " AND (UPPER(vi.DSLOCALIZADORHOTEL) LIKE '%" + txtPesquisa.Trim() + "%')";
                        break;
                    case "fornecedor":
                        query += " AND (UPPER(forn.dsRazao) LIKE '%" + txtPesquisa.Trim() + "%')";
                        break;
                    case "cliente":
                        query += " AND (UPPER(cliente.dsRazao) LIKE '%" + txtPesquisa.Trim() + "%') ";
                        break;
                    case "venda":
                        query += " AND (vi.idvenda LIKE '%" + txtPesquisa.Trim() + "%') ";
                        break;
                    case "locportal":
                        query += " AND (vi.nimportadorvenda LIKE '%" + txtPesquisa.Trim() + "%') ";
                        break;
                }
            }

            // Import origin is recognised by prefix: 'AF' for affiliates, 'TURPAG' for Turpag.
            if (tpImportacao == "cbAfiliados")
            {
                query += " AND (vi.nimportadorvenda LIKE 'AF%')";
            }
            else if (tpImportacao == "cbTurpag")
            {
                query += " AND (vi.nImportadorTurpag LIKE 'TURPAG%')";
            }

            return executaQuerySqlList(query, fecharconexao);
        }

        public List<Dictionary<string, string>> consultaVendasReceptivoLite(bool verVendasTodosEmissores, int flclassificacao, string txtPesquisa, string tpFiltro, string tpSituacao, string dtEmissaoInicial, int idusuarioSession, string dstabela, string tpImportacao, int FLRECEPTIVO, bool fecharconexao)
        {
            string query = "";
            string queryFROM = "";
            string queryweb = "";

            txtPesquisa = txtPesquisa?.Replace("'", "''");

            // These conditions are collected before the FROM is chosen and appended after its
            // WHERE, so each one must begin with AND.
            if (tpSituacao == "doDia")
            {
                query += " AND CAST(VI.DDATARESERVA AS DATE) = CAST(GETDATE() AS DATE)";
            }
            else
            {
                if (dtEmissaoInicial != "")
                {
                    query += " AND VI.DDATARESERVA >= '" + Convert.ToDateTime(dtEmissaoInicial).ToString("yyyy-MM-dd") + "'";
                }

                // Any value other than rascunho or processada maps to AGUARDANDO_APROVACAO. With
                // "todas" no situation filter is added, so cancelled sales (3) are included here,
                // unlike consultaVendasReceptivo. dstabela affects only this filter; the FROM is
                // always vendames.
                if (tpSituacao != "todas" && tpSituacao != "cancelada" && dstabela == "VendaItens")
                {
                    query += "AND vm.nsituacao <> 3 AND vm.nSituacao = " + (tpSituacao == "rascunho" ? RASCUNHO : (tpSituacao == "processada" ? PROCESSADA : AGUARDANDO_APROVACAO));
                }

                if (tpSituacao == "cancelada")
                {
                    query += "AND vm.nSituacao = 3";
                }
            }

            queryFROM = @"
            FROM  	vendames                vm  
            LEFT JOIN VendaItens 	vi 		ON vm.idVenda		= vi.idVenda and vi.idseqitens = 1
	        LEFT JOIN unidades 		uni 	ON vm.idEmpresa 	= uni.idunidade 
	        LEFT JOIN pessoas  		cliente ON vm.idCliente 	= cliente.idPessoa 
	        LEFT JOIN pessoas  		forn 	ON vi.IDFORNECEDOR  = forn.idPessoa 
	        LEFT JOIN paxReceptivo 	pax 	ON vm.idVenda 		= pax.idVenda AND pax.flPrincipal = 'SIM' 
	        LEFT JOIN Servicos 		serv 	ON vi.IDSERVICO 	= serv.IdServico
            LEFT JOIN pessoas 		ven 	ON ven.idpessoa 	= vm.idEmissor
            LEFT JOIN usuarios      ures    ON ures.idpessoa    = vm.idemissor
		    LEFT JOIN TipoTurismo cnt ON cnt.idTipoTurismo = vm.idTipoTurismo
		    LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
            WHERE   ISNULL(vm.nSistema, 0) = 1 

                ";

            if (txtPesquisa.Trim() != "" && tpFiltro != null)
            {
                switch (tpFiltro)
                {
                    case "nomePax":
                        // The CI_AI collation makes the match case- and accent-insensitive.
                        query += " AND (UPPER(vm.dsNomePax) LIKE '%" + txtPesquisa.Trim() + "%' collate Latin1_General_CI_AI)";
                        break;
                    case "fileCliente":
                        query += " AND (vi.dsFileCliente LIKE '%" + txtPesquisa.Trim() + "%')";
                        break;
                    case "localizador":
                        query += " AND (UPPER(vi.DSLOCALIZADORHOTEL) LIKE '%" + txtPesquisa.Trim() + "%')";
                        break;
                    case "fornecedor":
                        queryFROM = @"  FROM  	vendames                vm  
            LEFT JOIN VendaItens 	vi 		ON vm.idVenda		= vi.idVenda
	        LEFT JOIN unidades 		uni 	ON vm.idEmpresa 	= uni.idunidade 
	        LEFT JOIN pessoas  		cliente ON vm.idCliente 	= cliente.idPessoa 
	        LEFT JOIN pessoas  		forn 	ON vi.IDFORNECEDOR  = forn.idPessoa 
	        LEFT JOIN paxReceptivo 	pax 	ON vm.idVenda 		= pax.idVenda AND pax.flPrincipal = 'SIM' 
	        LEFT JOIN Servicos 		serv 	ON vi.IDSERVICO 	= serv.IdServico
            LEFT JOIN pessoas 		ven 	ON ven.idpessoa 	= vm.idEmissor
            LEFT JOIN usuarios      ures    ON ures.idpessoa    = vm.idemissor
		    LEFT JOIN TipoTurismo cnt ON cnt.idTipoTurismo = vm.idTipoTurismo
		    LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
            WHERE   ISNULL(vm.nSistema, 0) = 1 ";
                        query += " AND (UPPER(forn.dsRazao) LIKE '%" + txtPesquisa.Trim() + "%' collate Latin1_General_CI_AI)";
                        break;
                    case "cliente":
                        query += " AND (UPPER(cliente.dsRazao) LIKE '%" + txtPesquisa.Trim() + "%' collate Latin1_General_CI_AI) ";
                        break;
                    case "venda":
                        // Without wildcards this is an exact match on the sale id, unless the text
                        // itself contains % or _.
                        query += " AND (vm.idvenda LIKE '" + txtPesquisa.Trim() + "') ";
                        break;
                    case "locportal":
                        query += " AND (vi.nimportadorvenda LIKE '%" + txtPesquisa.Trim() + "%') ";
                        break;
                    case "voucher":
                        queryFROM = @"  FROM  	vendames                vm  
            LEFT JOIN VendaItens 	vi 		ON vm.idVenda		= vi.idVenda
	        LEFT JOIN unidades 		uni 	ON vm.idEmpresa 	= uni.idunidade 
	        LEFT JOIN pessoas  		cliente ON vm.idCliente 	= cliente.idPessoa 
	        LEFT JOIN pessoas  		forn 	ON vi.IDFORNECEDOR  = forn.idPessoa 
	        LEFT JOIN paxReceptivo 	pax 	ON vm.idVenda 		= pax.idVenda AND pax.flPrincipal = 'SIM' 
	        LEFT JOIN Servicos 		serv 	ON vi.IDSERVICO 	= serv.IdServico
            LEFT JOIN pessoas 		ven 	ON ven.idpessoa 	= vm.idEmissor
            LEFT JOIN usuarios      ures    ON ures.idpessoa    = vm.idemissor
		    LEFT JOIN TipoTurismo cnt ON cnt.idTipoTurismo = vm.idTipoTurismo
		    LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
            WHERE   ISNULL(vm.nSistema, 0) = 1 ";
                        query += " AND (vi.idItem LIKE '" + txtPesquisa.Trim() + "') ";
                        break;
                }
            }

            queryweb = $@"
               SELECT  vm.idVenda,
	        idItem,
	        ISNULL(vi.IDSEQITENS, 0) AS IDSEQITENS,
	        ISNULL(vi.ORIGEM, '') AS ORIGEM,
	        vm.nSituacao,  
	        concat('<span class=''hideData''>',convert(varchar(8), vm.dDataEmissao, 112), '</span>', convert(varchar(10), vm.dDataEmissao, 103)) dDataEmissao,
            convert(varchar(10),(select top(1) DATAAPRESENTACAO from VendaItens where idvenda = vm.idvenda order by DATAAPRESENTACAO desc),103) dataOUT,
	        convert(varchar(10),(select top(1) DATAAPRESENTACAO from VendaItens where idvenda = vm.idvenda order by DATAAPRESENTACAO asc),103) dataIN,
	        concat('<span class=''hideData''>',convert(varchar(8), case when ddatain is null then COALESCE(vi.DDATAOUT, '0001-01-01') else COALESCE(vi.ddatain, '0001-01-01') END, 112), '</span>', 
											   convert(varchar(10), case when ddatain is null then COALESCE(vi.DDATAOUT, '0001-01-01') else COALESCE(vi.ddatain, '0001-01-01') END, 103)) dDataServico,
	        uni.nmunidade,
	        cliente.dsRazao AS nmCliente,
	        pax.nmPax dsNomePax,
	        substring(forn.dsRazao,0,10) AS nmFornecedor,
	        substring(serv.dsNome,0,10) AS dsServico,
			pax.dsTelefone,
			vm.dsemail,
	        vi.DSLOCALIZADORHOTEL,
	        vi.NTARIFAMO,
	        vi.NCAMBIOFORNECEDOR,
	        vi.NTARIFA,
	        vi.NTAXADUMO,
	        vi.NSEGUROSMO + vi.NOUTRASTAXASMO + vi.NTAXAEMBARQUEMO AS OUTRASTAXAS,
	        vi.NCOMISSAOEMPRESAMO,
	        vi.NTOTALNETMO, 
	        substring(ven.DSRAZAO,0,10) AS nmVendedor,
	      	        vm.nTotaldaVenda,  
            isnull(vm.npagocreditoloja,0) as VlFaltaSobra,
	        vi.DSFILECLIENTE,
	        vi.DSRESERVA,
	        nSituacaoProcessada ,
	        vi.nImportadorVenda LocPortal, 
	        CASE 
			    WHEN 	vm.FLRECEPTIVO IS NULL	THEN 'OLD' 
			    WHEN	vm.FLRECEPTIVO = 0  	THEN 'OLD' ELSE 'NEW' 
	        END FLRECEPTIVO, 
            cnt.dsNome ContatoVendas, 
            vm.referenciaContato,
            vm.nPagoCreditoLoja, 
			CASE 				WHEN hot.nmfantasia is null or hot.nmfantasia = '' 				then hot.dsRazao				else hot.nmfantasia			END nomeHotel
                        {queryFROM}
                        {query}
            ";

            return executaQuerySqlList(queryweb, fecharconexao);
        }

        public DataTable getDadosVendaReceptivo(int idVenda, int FLRECEPTIVO)
        {
            // The INNER JOIN on the client means a sale whose idCliente has no pessoas row returns
            // no row. quantidadeEscalas counts items that have an IDESCALA. CONCAT turns nulls
            // into empty text, so dsCelular keeps the "+" and spaces even with no number.
            string query = $@"
                SELECT    
                        venda.idVenda,
                        venda.dsIncluiu,
                        venda.dsAlterou,
                        venda.dsLiberouCredito,
                        venda.dDataEmissao,
                        venda.dDataContabil,
                        venda.nFileCliente,
                        venda.idEmpresa,
                        venda.idEmissor,
                        venda.idTipoReserva,
                        venda.idTipoTurismo,
                        venda.idCliente,
                        cliente.dsRazao AS nmCliente,
                        venda.idIdioma,
                        venda.idHotel,
                        hotel.nmfantasia AS nmHotel,
                        venda.dDataChegada,
                        venda.dsHoraChegada,
                        venda.idLocalChegada,
                        venda.idTransporteChegada,
                        venda.aeroportoChegadaVenda,
                        venda.aeroportoSaidaVenda,
                        transpChegada.dsNome dsTransporteChegada,                        
                        venda.dsTransporteChegada dsTransporteChegadaVenda,
                        venda.dDataSaida,
                        venda.dsHoraSaida,
                        venda.idLocalSaida,
                        venda.idTransporteSaida,
                        transpSaida.dsNome dsTransporteSaida,
                        venda.dsTransporteSaida dsTransporteSaidaVenda,
                        venda.nAdt,
                        venda.nChd,
                        venda.nColo,
                        venda.nMidade,               
                        venda.RED,
                        venda.FREE,
                        venda.dsNomePax,
                        venda.dsObservacoes1,
						venda.dsObservacoes2,
						venda.dsObservacoes3,
                        venda.nSituacao,
                        nmpax,                        
                        pr.dsTelefone,
                        CONCAT('+',cliente.DDI,' ', cliente.DDD, ' ',cliente.dsCelular) as dsCelular,
						pr.dsTelefone,
                        venda.flprospectar,
                        venda.idLeadsPdvGeral,
                        venda.dsemail,
                        (SELECT	COUNT(idescala) FROM VendaItens WHERE idvenda = {idVenda} AND  NOT IDESCALA IS NULL) quantidadeEscalas,					
                        Pacotes.idPacote,
                        Pacotes.DsNome dsgrupo,
                        venda.FLRECEPTIVO,
                        venda.referenciaContato,
                        venda.idDealBitrix,
                        venda.idContatoBitrix,
                        venda.DDI
                FROM    VendaMes AS venda
                        LEFT JOIN paxReceptivo pr on pr.idVenda = venda.idvenda and flPrincipal = 'SIM'
                        INNER JOIN pessoas AS cliente ON venda.idCliente = cliente.idPessoa 
                        LEFT  JOIN pessoas AS hotel ON venda.idHotel = hotel.idPessoa
                        LEFT  JOIN transporte AS transpChegada ON venda.idTransporteChegada = transpChegada.idTransporte
                        LEFT  JOIN transporte AS transpSaida ON venda.idTransporteSaida = transpSaida.idTransporte
						LEFT JOIN Pacotes on venda.IdPacote = Pacotes.IdPacote
                        
                WHERE   venda.idVenda   = {idVenda} and                        
                        venda.nSistema  = 1";


            return executaQuerySql(query, false);

        }

        public DataTable getDadosPagamentoVendaReceptivo(int idVenda)
        {
            // A stored nparcelasCredLoja of 0 reads as 1 installment; NULL stays NULL.
            string query = $@"
                SELECT  idVenda,
                        dsUsuarioConferioFP,
                        dDataConferenciaFP,
                        dPrimeiroProcessamento,
                        nNotaFiscal,
                        nPerImposto,
                        nValorImposto,
                        dVencimentoRepasse,
                        nPagoCreditoLoja,
                        TOTALEXTRA,
                        CASE nparcelasCredLoja
                            WHEN 0 THEN 1		ELSE nparcelasCredLoja
                        END nparcelasCredLoja,
                        dVencimentoUnico,
                        idbanco,
                        nCambio,
                        idMoeda,
                        nPerAntecVenda,
                        dsObsCredito,
                        TOTALEXTRA,
                        vencimentoExtra
                FROM    VendaMes AS venda
                WHERE   venda.idVenda = {idVenda}";


            return executaQuerySql(query, false);
        }


        /// <summary>
        /// Returns an empty string when no payment is found. Otherwise it lists the parties in
        /// check order, for example "#A venda possui pagamentos de Cliente, Fornecedor". All
        /// lookups run in the caller's transaction.
        /// </summary>
        public string verificaPagamentosVenda(int idVenda, int idSeqItens, int idPromotor, SqlTransaction transacao)
        {
            string msg = "";

            cContas objPes = new cContas(transacao);

            //verificar se a venda não valida algum pagamento de cliente, fornecedor ou promotor.
            if (objPes.getPagamentosCliente(idVenda, 0, 1) > 0)
            {
                msg += "Cliente";
            }

            cPagamentosPax objPaxEmissivo = new cPagamentosPax(transacao);

            //verificar se a venda não valida algum pagamento de cliente, fornecedor ou promotor.
            if (objPaxEmissivo.getPagamentosAoFornecedor(idVenda, 0) > 0)
            {
                if (msg != "")
                {
                    msg += ", ";
                }
                msg += "Fornecedor";
            }

            //verificar se a venda não valida algum pagamento de cliente, fornecedor ou promotor.
            if (objPes.getPagamentosCartaoDaVenda(idVenda, 0, false) > 0)
            {
                if (msg != "")
                {
                    msg += ", ";
                }
                msg += "Operadora";
            }

            //verificar se a venda não valida algum pagamento de cliente, fornecedor ou promotor.
            if (objPes.getPagamentosPromotor(idVenda, idSeqItens, idPromotor) > 0)
            {
                if (msg != "")
                {
                    msg += ", ";
                }
                msg += "Promotor";
            }

            if (msg != "")
            {
                msg = "#A venda possui pagamentos de " + msg;
            }

            return msg;
        }

        public int copiarVendainsert(int idVenda, int idUsuarioLogado, SqlTransaction trasacao, int idForn, int idEmis, int idClie, int idPax)
        {

            cUsuario objUsu = new cUsuario(trasacao);
            cSequenciaControle objSequenciaControle = new cSequenciaControle(objUsu.trasacao);

            // The new sale id is the key of this sequence-control row, created inside the same
            // transaction as the copy.
            objSequenciaControle.addCampo("dsprocedimento", "VENDA COPIADA DE ", true);
            objSequenciaControle.InsertObj(idUsuarioLogado, true);
            int chave = Convert.ToInt32(objSequenciaControle.chave.ToString());
            // dsIncluiu is the current date and time followed by the user's name; its quotes are
            // doubled before it goes into SQL.
            string dsIncluiu = Convert.ToString(DateTime.Now);
            objUsu.addWhere("idusuario", idUsuarioLogado);
            objUsu.Carregar();
            dsIncluiu += " " + objUsu.getValor("nmusuario").ToString();


            // The arguments are positional, so their order must follow the Copiar_Venda
            // parameters: source sale, user, dsIncluiu, new key, then supplier, issuer, client and
            // pax ids.
            string queryVendaMes = "exec Copiar_Venda {0}, '{1}', '{2}', {3}, {4}, {5}, {6}, {7}";
            queryVendaMes = string.Format(queryVendaMes, idVenda, idUsuarioLogado, dsIncluiu.Replace("'", "''"), chave, idForn, idEmis, idClie, idPax);
            objSequenciaControle.executaQuerySql(queryVendaMes, false);
            return chave;
        }

        public DataTable getCamposTabela(string tabela, string campoId)
        {
            // STUFF removes the leading ", " from the FOR XML concatenation. For columns idVenda,
            // A, B with campoId idVenda, the result is "A, B". The inner query does not depend on
            // t1, so DISTINCT reduces the outer query to a single row. Only TABLE_NAME is
            // compared, so same-named tables in other schemas add their columns too.
            string query = $@"SELECT  DISTINCT  
                                                    STUFF((
                                                        SELECT ', ' + COLUMN_NAME
		                                                FROM INFORMATION_SCHEMA.COLUMNS
		                                                WHERE TABLE_NAME = '{tabela?.Replace("'", "''")}' ";
            if (!string.IsNullOrEmpty(campoId))
            {
                query += $" and COLUMN_NAME <> '{campoId.Replace("'", "''")}' ";
            }
            query += $@" FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 2, '') as campos 
                                            FROM INFORMATION_SCHEMA.COLUMNS t1;";

            return executaQuerySql(query, false);
        }

        public int copiarVenda(int idVenda, int idUsuarioLogado, SqlTransaction trasacao, int idForn, int idEmis, int idClie, int idPax, int idPagamento)
        {
            cUsuario objUsu = new cUsuario(trasacao);
            cSequenciaControle objSequenciaControle = new cSequenciaControle(trasacao);
            cVendaItensEmissivo objVendaItensEmissivo = new cVendaItensEmissivo(trasacao);

            System.Text.StringBuilder queryQuery = new StringBuilder();

            int chave = 0;

            objSequenciaControle.addCampo("dsprocedimento", "VENDA COPIADA DE ", true);
            objSequenciaControle.InsertObj(idUsuarioLogado, true);
            chave = Convert.ToInt32(objSequenciaControle.chave.ToString());
            string dsIncluiu = Convert.ToString(DateTime.Now);
            objUsu.AllClean();
            objUsu.addWhere("idusuario", idUsuarioLogado);
            objUsu.Carregar();
            dsIncluiu += " " + objUsu.getValor("nmusuario").ToString();

            // The outer query of getCamposTabela always returns one row while the database has any
            // column, so Rows[0] exists. CODVENDA is dropped from the copy, and IDVENDA is set
            // explicitly to the new key. ToUpper lets the Replace calls match whatever case the
            // schema uses.
            string campos = getCamposTabela("vendames", "idVenda").Rows[0]["campos"].ToString().ToUpper().Replace("CODVENDA,", "");

            string queryVendaMes = $@"
                                      insert into vendames(IDVENDA,{campos}) 
                                      select {chave},{campos} 
                                      from vendames 
                                      Where idvenda = {idVenda};
                                      ";

            // The sale header, its dsIncluiu update and its card rows are sent as one batch before
            // any item is copied.
            queryQuery.Append(queryVendaMes);
            string queryVendaMes02 = $"update vendames set dsIncluiu='{dsIncluiu.Replace("'", "''")}' where  idVenda = {chave}; ";

            queryQuery.Append(queryVendaMes02);

            DataTable dstabelaCarteira = getCamposTabela("CartoesDaVenda", "IdLancamento");
            string campos7 = "";

            if (dstabelaCarteira != null && dstabelaCarteira.Rows.Count > 0)
            {
                campos7 = dstabelaCarteira.Rows[0]["campos"].ToString().ToUpper();
            }

            // The select puts chave first and drops "IDVENDA, ". It lines up with campos7 only
            // when IDVENDA is the first column named there; IdLancamento is left out of both
            // lists.
            string queryCartoesDaVenda = $@"
                                      insert into CartoesDaVenda({campos7}) 
                                      select {chave},{campos7.Replace("IDVENDA, ", "")} 
                                      from CartoesDaVenda 
                                      Where idvenda = {idVenda}; ";

            queryQuery.Append(queryCartoesDaVenda);

            if (queryQuery.Length > 0)
            {
                executaQuerySql(queryQuery.ToString());
            }

            DataTable dstabelaItens = getCamposTabela("vendaItens", "iditem");
            string campos2 = "";

            if (dstabelaItens != null && dstabelaItens.Rows.Count > 0)
            {
                campos2 = dstabelaItens.Rows[0]["campos"].ToString().ToUpper();
            }

            DataTable dstabelaPax = getCamposTabela("vendapax", "idVendaPax");
            string campos3 = "";

            if (dstabelaPax != null && dstabelaPax.Rows.Count > 0)
            {
                campos3 = dstabelaPax.Rows[0]["campos"].ToString().ToUpper().Replace("IDITEM,", "");
            }

            System.Text.StringBuilder queryQuery2 = new StringBuilder();
            System.Text.StringBuilder queryQuery4 = new StringBuilder();

            DataTable dstabela = objVendaItensEmissivo.getItensDaVendas(idVenda);
            for (int i = 0; i < dstabela.Rows.Count; i++)
            {
                string ITEM = dstabela.Rows[i]["iditem"].ToString();
                string SEQITEM = dstabela.Rows[i]["idseqitens"].ToString();
                queryQuery2.Clear();
                queryQuery4.Clear();

                // Each item is copied on its own so SCOPE_IDENTITY returns that item's new iditem,
                // which the pax insert below needs. campos2 leaves out iditem, and chave fills the
                // first listed column, so IDVENDA must lead the column list.
                string queryItens = $@"insert into vendaItens({campos2}) 
                                                  select {chave},{campos2.Replace("IDVENDA, ", "")}
                                                  from vendaItens 
                                                  Where idvenda = {idVenda}
                                                  and iditem = {ITEM}
                                                  SELECT SCOPE_IDENTITY(); ";

                queryQuery2.Append(queryItens);

                object iditem = 0;
                if (queryQuery2.Length > 0)
                {
                    iditem = executaEscalar(queryQuery2.ToString());
                }

                // The column list starts with IDITEM and then campos3, which has IDITEM removed,
                // so the select supplies the new iditem, then chave for IDVENDA, then the
                // remaining columns. IDVENDA must therefore be the first column left in campos3.
                // Only pax rows of the same item and sequence as the source are copied.
                string queryPax = $@"insert into vendapax(IDITEM, {campos3}) 
                                             select {iditem},{chave},{campos3.Replace("IDVENDA,", "")} 
                                             from vendapax 
                                             Where idvenda = {idVenda} 
                                             AND iditem = {ITEM}
                                             AND idseqitens = {SEQITEM}; ";

                queryQuery4.Append(queryPax);

                if (queryQuery4.Length > 0)
                {
                    executaQuerySql(queryQuery4.ToString());
                }
            }

            return chave;
        }
    }
}
