-- Packages, tariffs, catalogue lookups, online-shop content, service orders and surveys
-- with the shared tables their queries join (accounts and entries: 040_contabil.sql).

-- Shared lookups: people, services, currencies, cities, room types and board plans.
CREATE TABLE pessoas (
    idPessoa INT IDENTITY(1,1) PRIMARY KEY,
    dsRazao NVARCHAR(150) NULL,
    nmfantasia NVARCHAR(150) NULL,
    idCategoria NVARCHAR(50) NULL,
    tpimposto NVARCHAR(10) NULL,
    nPerImposto DECIMAL(18,2) NULL,
    idmoedacobranca INT NULL,
    dsfatura NVARCHAR(50) NULL,
    nrcep NVARCHAR(10) NULL,
    dsEndereco NVARCHAR(200) NULL,
    dsNumero NVARCHAR(20) NULL,
    dsBairro NVARCHAR(100) NULL,
    tppessoa NVARCHAR(2) NULL,
    CodigoOmnibees NVARCHAR(50) NULL,
    idEmpresa INT NULL,
    idunidade INT NULL,
    flativo INT NULL,
    dsCnpjCpf NVARCHAR(20) NULL,
    dsEmail NVARCHAR(150) NULL,
    dstelefones NVARCHAR(100) NULL,
    DDI NVARCHAR(5) NULL,
    DDD NVARCHAR(5) NULL,
    dsCelular NVARCHAR(30) NULL,
    IdCidade INT NULL,
    idComercial INT NULL,
    idPromotor INT NULL,
    idAgrupador INT NULL,
    ndiasPrazo INT NULL,
    nDiaVencimento INT NULL,
    nLimiteCredito DECIMAL(18,2) NULL,
    flcredenciado INT NULL,
    flpermitevendercredenciado INT NULL,
    flDesconsiderarRepasseAdicionais INT NULL,
    flcobraimposto INT NULL,
    nFormaRecComissao INT NULL,
    dscpfcnpj NVARCHAR(20) NULL,
    nPerRepasse DECIMAL(9,4) NULL,
    ChavePix NVARCHAR(100) NULL,
    dsTipoChavePix NVARCHAR(20) NULL,
    dsBancoDeposito NVARCHAR(10) NULL,
    nBancoDepositoDig NVARCHAR(2) NULL,
    dsAgenciaDeposito NVARCHAR(10) NULL,
    nAgenciaDepositoDig NVARCHAR(2) NULL,
    dsContaDeposito NVARCHAR(20) NULL,
    nContaDepositoDig NVARCHAR(2) NULL,
    dsTitularContaDeposito NVARCHAR(150) NULL,
    dsDocumentoContaDeposito NVARCHAR(20) NULL,
    dsTipoContaOperacao NVARCHAR(20) NULL
)
GO
CREATE TABLE Servicos (
    IdServico INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(150) NOT NULL,
    dsCateg NVARCHAR(5) NULL,
    nNacInt INT NULL,
    nContaCon INT NULL,
    dsDescricaoNF NVARCHAR(200) NULL,
    idcidade INT NULL,
    skuLimber INT NULL
)
GO
CREATE TABLE Moedas (
    IdMoeda INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(50) NOT NULL,
    dsSimbolo NVARCHAR(10) NULL,
    dsFatorConversao NVARCHAR(20) NULL,
    cultureinfo NVARCHAR(10) NULL,
    dssigla NVARCHAR(10) NULL,
    dsFatorConversaoInverso NVARCHAR(20) NULL
)
GO
CREATE TABLE cepcidades (
    idcepcidade INT IDENTITY(1,1) PRIMARY KEY,
    dscidade NVARCHAR(100) NOT NULL,
    IdEstado INT NULL,
    idPais INT NULL
)
GO
CREATE TABLE TipoQuartos (
    IdTipoQuarto INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(50) NOT NULL
)
GO
CREATE TABLE OcupacaoQuartos (
    idOcupacaoQuartos INT IDENTITY(1,1) PRIMARY KEY,
    dsDescricao NVARCHAR(50) NOT NULL
)
GO
CREATE TABLE RegimeHotel (
    IdRegimeHotel INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE perpromotor (
    idperpromotor INT IDENTITY(1,1) PRIMARY KEY,
    idpromotor INT NOT NULL,
    percomissao DECIMAL(18,2) NOT NULL,
    dtinicio DATETIME NULL,
    dtfim DATETIME NULL
)
GO
-- Sale headers. codVenda is the row key (cVendasEmissivo and cVendasMes update a sale by it);
-- idvenda is the sale number, which the code writes (cSequenciaControle.gerarSeqVenda).
CREATE TABLE vendames (
    codVenda INT IDENTITY(1,1) PRIMARY KEY,
    idvenda INT NOT NULL,
    ididioma INT NULL,
    idAgente INT NULL,
    idbanco INT NULL,
    idCartaoTerceiro INT NULL,
    idCentroCusto INT NULL,
    idchegadaitem INT NULL,
    idCliente INT NULL,
    idComercial INT NULL,
    idEmissor INT NULL,
    idEmpresa INT NULL,
    idfinanceira INT NULL,
    idHotel INT NULL,
    idLancamentoItem INT NULL,
    idLocalChegada INT NULL,
    idLocalSaida INT NULL,
    idMoeda INT NULL,
    IdPacote INT NULL,
    idPromotor INT NULL,
    idsaidaitem INT NULL,
    idTipoQuarto INT NULL,
    idTipoReserva INT NULL,
    idTipoTurismo INT NULL,
    idTransporteChegada INT NULL,
    idTransporteSaida INT NULL,
    aeroportoChegadaVenda NVARCHAR(200) NULL,
    aeroportoSaidaVenda NVARCHAR(200) NULL,
    dDataChegada DATETIME NULL,
    dDataConferenciaFP DATETIME NULL,
    dPrimeiroProcessamento DATETIME NULL,
    dDataContabil DATETIME NULL,
    dDataEmissao DATETIME NULL,
    dDataPagamentoEmissor DATETIME NULL,
    dDataSaida DATETIME NULL,
    dsAlterou NVARCHAR(200) NULL,
    dsAutorizouPrejuizo NVARCHAR(200) NULL,
    dsCobrarTaxaCliente NVARCHAR(200) NULL,
    dsGerouRecibo NVARCHAR(200) NULL,
    dsHoraChegada NVARCHAR(200) NULL,
    dsHoraSaida NVARCHAR(200) NULL,
    dsIncluiu NVARCHAR(200) NULL,
    dsliberadaalteracao NVARCHAR(200) NULL,
    dsLiberouCredito NVARCHAR(200) NULL,
    dsNomePax NVARCHAR(200) NULL,
    dsObsCredito NVARCHAR(200) NULL,
    dsObservacoes1 NVARCHAR(2000) NULL,
    dsObservacoes2 NVARCHAR(2000) NULL,
    dsObservacoes3 NVARCHAR(2000) NULL,
    dsSolicitante NVARCHAR(200) NULL,
    dsEmailSolicitante NVARCHAR(200) NULL,
    dsTransporteChegada NVARCHAR(200) NULL,
    dsTransporteSaida NVARCHAR(200) NULL,
    dsUsuarioConferioFP NVARCHAR(200) NULL,
    dVencimentoRepasse DATETIME NULL,
    dVencimentoUnico DATETIME NULL,
    flImportado INT NULL,
    nAdt INT NULL,
    nCambio DECIMAL(18,6) NULL,
    nCambioCartao DECIMAL(18,6) NULL,
    nCambioDinheiro DECIMAL(18,6) NULL,
    nChd INT NULL,
    nColo INT NULL,
    RED INT NULL,
    nContaRecDinheiro INT NULL,
    nCreditoAutorizado DECIMAL(18,2) NULL,
    nDescontoAutorizado DECIMAL(18,2) NULL,
    nFileCliente NVARCHAR(200) NULL,
    NIMPORTADORVENDA INT NULL,
    nMidade INT NULL,
    nNotaFiscal INT NULL,
    nNumeroNF INT NULL,
    nPagoCartaoCccf DECIMAL(18,2) NULL,
    nPagoCartaoLoja DECIMAL(18,2) NULL,
    nPagoCartaoLojaMo DECIMAL(18,2) NULL,
    nPagoChequesPre DECIMAL(18,2) NULL,
    nPagoCreditoLoja DECIMAL(18,2) NULL,
    nPagoDinheiro DECIMAL(18,2) NULL,
    nPagoDinheiroMoeda DECIMAL(18,2) NULL,
    nPagoFinanceira DECIMAL(18,2) NULL,
    nParcelasCartaoTerceiro INT NULL,
    nparcelasCredLoja INT NULL,
    nPerAntecVenda DECIMAL(18,6) NULL,
    nProcessaPrejuizo INT NULL,
    nrfatura INT NULL,
    nrfaturabonus INT NULL,
    nSistema INT NULL,
    nsituaca_bkp INT NULL,
    nSituacao INT NULL,
    nSituacaoProcessada INT NULL,
    nTotalAntecCCEmpresa DECIMAL(18,2) NULL,
    nTotaldaVenda DECIMAL(18,2) NULL,
    nTotalTaxasCCEmpresa DECIMAL(18,2) NULL,
    nValorImposto DECIMAL(18,2) NULL,
    nValorIRRF DECIMAL(18,2) NULL,
    nValorNetQuarto DECIMAL(18,2) NULL,
    nValorQuarto DECIMAL(18,2) NULL,
    nQtdeQuartos INT NULL,
    vPortalImportador NVARCHAR(200) NULL,
    TOTALEXTRA DECIMAL(18,2) NULL,
    nDiaVencimento INT NULL,
    idUsuario INT NULL,
    dtHora DATETIME NULL,
    FREE INT NULL,
    nPerImposto DECIMAL(18,6) NULL,
    nPerDesconto DECIMAL(18,6) NULL,
    nPerMarkup DECIMAL(18,6) NULL,
    nPerRepasse DECIMAL(18,6) NULL,
    vlValorPacote DECIMAL(18,2) NULL,
    idOcupacaoPacote INT NULL,
    idOcupacaoQuartos INT NULL,
    idTipoQuartoPacote INT NULL,
    idMoedaPacote INT NULL,
    dsOpcaoPacote NVARCHAR(200) NULL,
    flprospectar INT NULL,
    idLeadsPdvGeral INT NULL,
    dsemail NVARCHAR(200) NULL,
    contrato INT NULL,
    pagamentoId INT NULL,
    statusContrato NVARCHAR(200) NULL,
    nValorRepasse DECIMAL(18,2) NULL,
    FLRECEPTIVO INT NULL,
    flLiberarComissao INT NULL,
    referenciaContato NVARCHAR(200) NULL,
    DDI NVARCHAR(200) NULL,
    FLREPASSERETICO INT NULL,
    idDealBitrix INT NULL,
    idContatoBitrix INT NULL,
    TotalPortal DECIMAL(18,2) NULL,
    DiferencaVenda DECIMAL(18,2) NULL,
    DifFaturamento DECIMAL(18,2) NULL,
    flTipoVendaPacote INT NULL,
    nBaseNotaFiscal DECIMAL(18,2) NULL,
    pessoascomissionadas NVARCHAR(200) NULL,
    vencimentoExtra DATETIME NULL,
    dDataCancelamento DATETIME NULL,
    dsMotivoCancelamento NVARCHAR(200) NULL,
    vlMultaFaturado DECIMAL(18,2) NULL,
    vlMultaCartao DECIMAL(18,2) NULL,
    vlDevolverCC DECIMAL(18,2) NULL,
    vlDevolverLoja DECIMAL(18,2) NULL,
    nFormaPgtoReembolso INT NULL,
    dtVectoDevolucao DATETIME NULL,
    nParcDevolucao INT NULL,
    percTaxaAntecCC DECIMAL(18,6) NULL,
    faturatemporaria NVARCHAR(50) NULL,
    dtlancamento DATETIME NULL
)
GO
-- The items of each sale (IDSEQITENS: the item's sequence in the sale).
CREATE TABLE VendaItens (
    iditem INT IDENTITY(1,1) PRIMARY KEY,
    idvenda INT NOT NULL,
    idguia INT NULL,
    COLCHAO DECIMAL(18,2) NULL,
    COLCHAOMO DECIMAL(18,2) NULL,
    DDATAEMISSAOITEM DATETIME NULL,
    DDATAIN DATETIME NULL,
    DDATAOUT DATETIME NULL,
    DDATARESERVA DATETIME NULL,
    DSCIDADEPRESTADOR NVARCHAR(200) NULL,
    ESTADO NVARCHAR(100) NULL,
    PAIS NVARCHAR(100) NULL,
    DSDESCRICAO1 NVARCHAR(2000) NULL,
    DSDESTINOHOTEL NVARCHAR(200) NULL,
    DSDESTINOS NVARCHAR(200) NULL,
    DSLOCALIZADORHOTEL NVARCHAR(200) NULL,
    DSNOMEPRESTADOR NVARCHAR(200) NULL,
    DSOBSINTERNA NVARCHAR(2000) NULL,
    DSORDEMCOMPRA NVARCHAR(200) NULL,
    DSORIGEM NVARCHAR(200) NULL,
    DSREGIME NVARCHAR(200) NULL,
    DSTAXABRL NVARCHAR(200) NULL,
    DSTIPOAPARTAMENTO NVARCHAR(200) NULL,
    DVENCIMENTOFORNECEDOR DATETIME NULL,
    DVENCIMENTOPROMOTOR DATETIME NULL,
    FREE INT NULL,
    IDCATEGORIACOMISSAO INT NULL,
    idEmissorItem INT NULL,
    IDFATCOMISSAO INT NULL,
    IDFORNECEDOR INT NULL,
    IDINFOTRAVEL NVARCHAR(200) NULL,
    IDMOEDA INT NULL,
    IDMOEDACOB INT NULL,
    IDPRESTADOR INT NULL,
    IDSEQITENS INT NULL,
    IDSERVICO INT NULL,
    IDSTATUSSERVICO INT NULL,
    IDTARIFASERVICO INT NULL,
    NADICBONUS DECIMAL(18,2) NULL,
    NADICBONUSMO DECIMAL(18,2) NULL,
    NADICDESPESA DECIMAL(18,2) NULL,
    NADICDESPESAMO DECIMAL(18,2) NULL,
    NADICEXTRAS DECIMAL(18,2) NULL,
    NADICEXTRASLUCRO DECIMAL(18,2) NULL,
    NADICEXTRASLUCROMO DECIMAL(18,2) NULL,
    NADICEXTRASMO DECIMAL(18,2) NULL,
    NADICLUCRO DECIMAL(18,2) NULL,
    NADICLUCROMO DECIMAL(18,2) NULL,
    NADT INT NULL,
    NBASECOMISSAO DECIMAL(18,2) NULL,
    NBASECOMISSAOMO DECIMAL(18,2) NULL,
    NBASEREPASSE DECIMAL(18,2) NULL,
    NBASEREPASSEMO DECIMAL(18,2) NULL,
    NCAMBIOCLIENTE DECIMAL(18,6) NULL,
    NCAMBIOFORNECEDOR DECIMAL(18,6) NULL,
    NCHD INT NULL,
    NCOLO INT NULL DEFAULT 0,
    NCOMISSAOEMISSOR DECIMAL(18,2) NULL,
    NCOMISSAOEMISSORMO DECIMAL(18,2) NULL,
    NCOMISSAOEMPRESA DECIMAL(18,2) NULL,
    NCOMISSAOEMPRESAMO DECIMAL(18,2) NULL,
    NCOMISSAONORMAL DECIMAL(18,2) NULL,
    NCOMISSAONORMALCOB DECIMAL(18,2) NULL,
    NCOMISSAONORMALMO DECIMAL(18,2) NULL,
    NCOMISSAONORMALREPASSE DECIMAL(18,2) NULL,
    NCOMISSAONORMALREPASSEMO DECIMAL(18,2) NULL,
    NCOMISSAOOVER DECIMAL(18,2) NULL,
    NCOMISSAOOVERCOB DECIMAL(18,2) NULL,
    NCOMISSAOOVERMO DECIMAL(18,2) NULL,
    NCOMISSAOOVERREPASSE DECIMAL(18,2) NULL,
    NCOMISSAOOVERREPASSEMO DECIMAL(18,2) NULL,
    NCOMISSAOPROMOTOR DECIMAL(18,2) NULL DEFAULT 0,
    NCOMISSAOPROMOTORMO DECIMAL(18,2) NULL,
    NCOMISSAOREMARCREPASSE DECIMAL(18,2) NULL,
    NCOMISSAOREMARCREPASSEMO DECIMAL(18,2) NULL,
    NCOMISSAOREPASSE DECIMAL(18,2) NULL,
    NCOMISSAOREPASSEMO DECIMAL(18,2) NULL,
    NDIFERENCACAMBIOMO DECIMAL(18,2) NULL,
    NETCLIENTE DECIMAL(18,2) NULL,
    NETCLIENTEMO DECIMAL(18,2) NULL,
    NFORMALANCAMENTO INT NULL,
    NFORMAPAGAMENTO INT NULL,
    NIMPORTADORVENDA NVARCHAR(200) NULL,
    NLUCROVENDA DECIMAL(18,2) NULL,
    NLUCROVENDAMO DECIMAL(18,2) NULL,
    NMARKUP DECIMAL(18,6) NULL,
    NMIDADE INT NULL,
    NNOITES INT NULL,
    NOUTRASTAXAS DECIMAL(18,2) NULL,
    NOUTRASTAXASCOB DECIMAL(18,2) NULL,
    NOUTRASTAXASMO DECIMAL(18,2) NULL,
    NPAGODIRETO DECIMAL(18,2) NULL DEFAULT 0,
    NPAGODIRETOMO DECIMAL(18,2) NULL DEFAULT 0,
    NPAGOOUTROS DECIMAL(18,2) NULL,
    NPAGOOUTROSMO DECIMAL(18,2) NULL,
    NPAX INT NULL,
    NPERCOMISSAO DECIMAL(18,6) NULL,
    NPERCOMISSAOREPASSE DECIMAL(18,6) NULL,
    NPERDESCONTO DECIMAL(18,6) NULL,
    NPEREMISSOR DECIMAL(18,6) NULL,
    NPERIOF DECIMAL(18,6) NULL,
    NPERIRRF DECIMAL(18,6) NULL,
    NPEROVER DECIMAL(18,6) NULL,
    NPEROVERREPASSE DECIMAL(18,6) NULL,
    NPERPROMOTOR DECIMAL(18,6) NULL,
    NQUANTIDADE INT NULL,
    NRAV DECIMAL(18,2) NULL,
    NRAVMO DECIMAL(18,2) NULL,
    NSEGUROS DECIMAL(18,2) NULL,
    NSEGUROSCOB DECIMAL(18,2) NULL,
    NSEGUROSMO DECIMAL(18,2) NULL,
    NTARIFA DECIMAL(18,2) NULL,
    NTARIFACOB DECIMAL(18,2) NULL,
    NTARIFAMO DECIMAL(18,2) NULL,
    NTARIFANET DECIMAL(18,2) NULL,
    NTARIFANETADTBASE DECIMAL(18,2) NULL,
    NTARIFANETCHDBASE DECIMAL(18,2) NULL,
    NTARIFANETCOB DECIMAL(18,2) NULL,
    NTARIFANETCOLOBASE DECIMAL(18,2) NULL,
    NTARIFANETMIBASE DECIMAL(18,2) NULL,
    NTARIFANETMO DECIMAL(18,2) NULL,
    NTARIFANETREDBASE DECIMAL(18,2) NULL,
    NTAXAANTECCCEMPRESA DECIMAL(18,2) NULL,
    NTAXAANTECCCEMPRESAMO DECIMAL(18,2) NULL,
    NTAXACCCF DECIMAL(18,2) NULL,
    NTAXACCCFCOB DECIMAL(18,2) NULL,
    NTAXACCCFMO DECIMAL(18,2) NULL,
    NTAXACCEMPRESA DECIMAL(18,2) NULL,
    NTAXACCEMPRESAMO DECIMAL(18,2) NULL,
    NTAXACREDITOSMO DECIMAL(18,2) NULL,
    NTAXADU DECIMAL(18,2) NULL,
    NTAXADUCOB DECIMAL(18,2) NULL,
    NTAXADUMO DECIMAL(18,2) NULL,
    NTAXAEMBARQUE DECIMAL(18,2) NULL,
    NTAXAEMBARQUECOB DECIMAL(18,2) NULL,
    NTAXAEMBARQUEMO DECIMAL(18,2) NULL,
    NTAXAPROVISAO DECIMAL(18,2) NULL,
    NTAXAPROVISAOMO DECIMAL(18,2) NULL,
    NTOTALDESCONTO DECIMAL(18,2) NULL,
    NTOTALDESCONTOMO DECIMAL(18,2) NULL,
    NTOTALITEM DECIMAL(18,2) NULL,
    NTOTALITEMMO DECIMAL(18,2) NULL,
    NTOTALNET DECIMAL(18,2) NULL,
    NTOTALNETCOB DECIMAL(18,2) NULL,
    NTOTALNETMO DECIMAL(18,2) NULL,
    NVALORDESCONTO DECIMAL(18,2) NULL,
    NVALORDESCONTOMO DECIMAL(18,2) NULL,
    NVALORIOF DECIMAL(18,2) NULL,
    NVALORIOFMO DECIMAL(18,2) NULL,
    NVALORIRRF DECIMAL(18,2) NULL,
    NVALORIRRFMO DECIMAL(18,2) NULL,
    ondegravouitem NVARCHAR(200) NULL,
    RED INT NULL,
    TAXAMARKUP DECIMAL(18,6) NULL,
    TIPOVENDA NVARCHAR(200) NULL,
    VLESTACIONAMENTO DECIMAL(18,2) NULL,
    VLESTACIONAMENTOMO DECIMAL(18,2) NULL,
    VLGUIA DECIMAL(18,2) NULL,
    VLGUIAMO DECIMAL(18,2) NULL,
    VLPARADA DECIMAL(18,2) NULL,
    VLRESGATE DECIMAL(18,2) NULL,
    WOOBAID NVARCHAR(200) NULL,
    NVALORDESCONTOAUTORIZADO DECIMAL(18,2) NULL,
    DATAAPRESENTACAO DATETIME NULL,
    DSDESCRICAO2 NVARCHAR(2000) NULL,
    DSHORAIN NVARCHAR(200) NULL,
    DSRESERVA NVARCHAR(200) NULL,
    DSSERVICO NVARCHAR(200) NULL,
    flaplicativo INT NULL,
    HORAAPRESENTACAO NVARCHAR(200) NULL,
    IDHOTELITEM INT NULL,
    IDLEADSPDV INT NULL,
    IDMOEDANET INT NULL,
    idMotorista INT NULL,
    idPacoteItem INT NULL,
    idProdutoAfiliados INT NULL,
    IDPROMOTORITEM INT NULL,
    idReserva INT NULL,
    idReservaAfiliados INT NULL,
    IDTIPOTARIFARIO INT NULL,
    idTipoTransfer INT NULL,
    IDUNIDADE INT NULL,
    NCOMISSAOEMPRESACOB DECIMAL(18,2) NULL,
    NPERORIGINAL DECIMAL(18,6) NULL,
    NTARIFAADT DECIMAL(18,2) NULL,
    NTARIFAADTMO DECIMAL(18,2) NULL,
    NTARIFACHD DECIMAL(18,2) NULL,
    NTARIFACHDMO DECIMAL(18,2) NULL,
    NTARIFACOLO DECIMAL(18,2) NULL,
    NTARIFACOLOMO DECIMAL(18,2) NULL,
    NTARIFAMIDADE DECIMAL(18,2) NULL,
    NTARIFAMIDADEMO DECIMAL(18,2) NULL,
    NTARIFANETADT DECIMAL(18,2) NULL,
    NTARIFANETADTBASEMO DECIMAL(18,2) NULL,
    NTARIFANETADTMO DECIMAL(18,2) NULL,
    NTARIFANETCHD DECIMAL(18,2) NULL,
    NTARIFANETCHDBASEMO DECIMAL(18,2) NULL,
    NTARIFANETCHDMO DECIMAL(18,2) NULL,
    NTARIFANETCOLO DECIMAL(18,2) NULL,
    NTARIFANETCOLOBASEMO DECIMAL(18,2) NULL,
    NTARIFANETCOLOMO DECIMAL(18,2) NULL,
    NTARIFANETFREE DECIMAL(18,2) NULL,
    NTARIFANETFREEMO DECIMAL(18,2) NULL,
    NTARIFANETMIBASEMO DECIMAL(18,2) NULL,
    NTARIFANETMIDADE DECIMAL(18,2) NULL,
    NTARIFANETMIDADEMO DECIMAL(18,2) NULL,
    NTARIFANETRED DECIMAL(18,2) NULL,
    NTARIFANETREDBASEMO DECIMAL(18,2) NULL,
    NTARIFANETREDMO DECIMAL(18,2) NULL,
    NTARIFARED DECIMAL(18,2) NULL,
    NTARIFAREDMO DECIMAL(18,2) NULL,
    NTOTALREPASSE DECIMAL(18,2) NULL DEFAULT 0,
    NTOTALREPASSEMO DECIMAL(18,2) NULL DEFAULT 0,
    ondegravou NVARCHAR(200) NULL,
    ORIGEM NVARCHAR(200) NULL,
    tipoEntradaADT NVARCHAR(200) NULL,
    tipoEntradaCHD NVARCHAR(200) NULL,
    tipoEntradaFREE NVARCHAR(200) NULL,
    tipoEntradaINF NVARCHAR(200) NULL,
    tipoEntradaRED NVARCHAR(200) NULL,
    tipoEntradaSNR NVARCHAR(200) NULL,
    VLADTDESCONTO DECIMAL(18,2) NULL,
    VLADTDESCONTOMO DECIMAL(18,2) NULL,
    VLADULTOVENDABASEMO DECIMAL(18,2) NULL,
    VLCHDDESCONTO DECIMAL(18,2) NULL,
    VLCHDDESCONTOMO DECIMAL(18,2) NULL,
    VLCHDVENDABASEMO DECIMAL(18,2) NULL,
    VLCOLODESCONTO DECIMAL(18,2) NULL,
    VLCOLODESCONTOMO DECIMAL(18,2) NULL,
    VLINFVENDABASEMO DECIMAL(18,2) NULL,
    VLMIDESCONTO DECIMAL(18,2) NULL,
    VLMIDESCONTOMO DECIMAL(18,2) NULL,
    VLREDVENDABASEMO DECIMAL(18,2) NULL,
    VLSENIORVENDABASEMO DECIMAL(18,2) NULL,
    ncotizacao INT NULL,
    dsdescricao3 NVARCHAR(2000) NULL,
    dsdescricao4 NVARCHAR(2000) NULL,
    nadicbrindesmo DECIMAL(18,2) NULL,
    nadicbrindes DECIMAL(18,2) NULL,
    ndeflator DECIMAL(18,6) NULL,
    nperover2 DECIMAL(18,6) NULL,
    ndeflatorrepasse DECIMAL(18,6) NULL,
    nformacalculopromotor INT NULL,
    npertaxacccf DECIMAL(18,6) NULL,
    nnrquartos INT NULL,
    dsdescricaoapartamento NVARCHAR(200) NULL,
    dsvooin NVARCHAR(200) NULL,
    dsciain NVARCHAR(200) NULL,
    dshoraout NVARCHAR(200) NULL,
    dsvooout NVARCHAR(200) NULL,
    dsciaout NVARCHAR(200) NULL,
    idbasetarifaria INT NULL,
    dsdestino1 NVARCHAR(200) NULL,
    dsdestino2 NVARCHAR(200) NULL,
    dsdestino3 NVARCHAR(200) NULL,
    dsdestino4 NVARCHAR(200) NULL,
    nstatusfornecedor INT NULL,
    ncomissaobonusrepasse DECIMAL(18,2) NULL,
    ncomissaobonusrepassemo DECIMAL(18,2) NULL,
    ndiferencacambio DECIMAL(18,2) NULL,
    nperoverrepasse2 DECIMAL(18,6) NULL,
    idformapagamento INT NULL,
    tpcontareembolso NVARCHAR(200) NULL,
    npercomercial DECIMAL(18,6) NULL,
    nformacalculocomercial INT NULL,
    ncomissaocomercialmo DECIMAL(18,2) NULL,
    ncomissaocomercial DECIMAL(18,2) NULL,
    idcidade INT NULL,
    npercomissaoemissor DECIMAL(18,6) NULL,
    reserva NVARCHAR(200) NULL,
    nflagcomissaoemissorcomercial INT NULL,
    dsusuautorizoudesconto NVARCHAR(200) NULL,
    nstatusfornecedorcomissao INT NULL,
    nnumeroapartamento DECIMAL(18,2) NULL,
    dstipopax NVARCHAR(200) NULL,
    nprepagamento INT NULL,
    nvalorprepagto DECIMAL(18,2) NULL,
    idmoedaprepagto INT NULL,
    ddataprepagto DATETIME NULL,
    npagodiretocob DECIMAL(18,2) NULL,
    dspessoaconfirmou NVARCHAR(200) NULL,
    idveiculo INT NULL,
    nvalorprepagtocob DECIMAL(18,2) NULL,
    DPRAZOCANCELAMENTO DATETIME NULL,
    DSPOLICITACANCELAMENTO NVARCHAR(200) NULL,
    NTAXACREDITOS DECIMAL(18,2) NULL,
    IDESCALA INT NULL,
    DSFILECLIENTE NVARCHAR(200) NULL,
    nImportadorTurpag NVARCHAR(200) NULL,
    idUsuarioImpressao INT NULL,
    dtHoraImpressao DATETIME NULL,
    QTDADTDESCONTO INT NULL,
    QTDCHDDESCONTO INT NULL,
    QTDCOLODESCONTO INT NULL,
    QTDMIDESCONTO INT NULL,
    idcidadedestino INT NULL,
    flValido INT NULL,
    LoteNfe NVARCHAR(200) NULL,
    DescritivoVoucher NVARCHAR(2000) NULL,
    dsveiculo NVARCHAR(200) NULL,
    DSMOTIVODESCONTO NVARCHAR(200) NULL,
    NADICBRINDESCOB DECIMAL(18,2) NULL,
    PROCESSADA INT NULL,
    IDCOMERCIALITEM INT NULL,
    NPAGOCCCREDITOMO DECIMAL(18,2) NULL,
    idfatcomissaogerente INT NULL,
    NCOMISSAOGERENTE DECIMAL(18,2) NULL,
    NCOMISSAOGERENTEMO DECIMAL(18,2) NULL,
    idmetagerente INT NULL,
    permetagerente DECIMAL(9,4) NULL,
    npergerente DECIMAL(9,4) NULL,
    idmeta INT NULL,
    permeta DECIMAL(9,4) NULL,
    IDFATCOMISSAOCANCELADA INT NULL,
    NCOMISSAOEMISSORCANCELADA DECIMAL(18,2) NULL,
    NCOMISSAOEMISSORCANCELADAMO DECIMAL(18,2) NULL,
    NPAGOCCCREDITO DECIMAL(18,2) NULL,
    -- the card authorisation of the payment that the affiliates' import spreads over the item
    DSAUTORIZACAO NVARCHAR(100) NULL,
    -- the arrival and departure transport and airport of a receptive service
    dsTransporteChegada NVARCHAR(200) NULL,
    dsTransporteSaida NVARCHAR(200) NULL,
    aeroportoChegada NVARCHAR(200) NULL,
    aeroportoSaida NVARCHAR(200) NULL
)
GO

-- Packages, their items, hotel blocks and prices.
CREATE TABLE Pacotes (
    IdPacote INT IDENTITY(1,1) PRIMARY KEY,
    DsNome NVARCHAR(150) NOT NULL,
    dtinicio DATETIME NULL,
    dtfim DATETIME NULL,
    nativo INT NULL,
    nNacInt INT NULL,
    nSistema INT NULL,
    qtdias INT NULL,
    descricaoCompleta NVARCHAR(MAX) NULL,
    aditivoPacote NVARCHAR(MAX) NULL,
    aditivoHotel NVARCHAR(MAX) NULL
)
GO
CREATE TABLE Pacotes_Itens (
    idChave INT IDENTITY(1,1) PRIMARY KEY,
    idPacote INT NOT NULL,
    idServico INT NULL,
    idFornecedor INT NULL,
    idPrestador INT NULL,
    idMoeda INT NULL,
    idBaseTarifaria INT NULL,
    idDestino INT NULL,
    idRegime INT NULL,
    idTipoQuarto INT NULL,
    dsLocalizador NVARCHAR(50) NULL,
    dsOpcao NVARCHAR(100) NULL,
    dsOrigem NVARCHAR(100) NULL,
    dsDestinos NVARCHAR(200) NULL,
    dsDescricao1 NVARCHAR(500) NULL,
    dsDescricao2 NVARCHAR(500) NULL,
    dsDescricao3 NVARCHAR(500) NULL,
    dsDescricao4 NVARCHAR(500) NULL,
    dDataIn DATETIME NULL,
    dDataOut DATETIME NULL,
    nNoites INT NULL,
    nEmitirNaInclusao INT NULL,
    nTarifa DECIMAL(18,2) NULL,
    nTarifaNet DECIMAL(18,2) NULL,
    nTaxasBRL INT NULL,
    nTaxaDU DECIMAL(18,2) NULL,
    nTaxaEmbarque DECIMAL(18,2) NULL,
    nOutrasTaxas DECIMAL(18,2) NULL,
    nperComissaoRepasse DECIMAL(18,2) NULL,
    nperPromotor DECIMAL(18,2) NULL,
    nperEmissor DECIMAL(18,2) NULL
)
GO
CREATE TABLE Pacotes_Bloq_Hotel (
    idPacoteBloqHotel INT IDENTITY(1,1) PRIMARY KEY,
    idPacote INT NOT NULL,
    idHotel INT NULL,
    idFornecedor INT NULL,
    idRegime INT NULL,
    idServico INT NULL,
    qtdias INT NULL
)
GO
CREATE TABLE Pacotes_Bloqueio_Quartos (
    idbloqueioquarto INT IDENTITY(1,1) PRIMARY KEY,
    idPacoteBloqHotel INT NOT NULL,
    dia DATETIME NULL,
    guid NVARCHAR(50) NULL,
    qtdQuartos INT NULL,
    quartosDisponiveis INT NULL
)
GO
CREATE TABLE Pacotes_TarifaHotel (
    idPacoteTarifaHotel INT IDENTITY(1,1) PRIMARY KEY,
    idpacote INT NULL,
    idPacoteBloqHotel INT NULL,
    dsOpcao NVARCHAR(100) NULL,
    nOrdemPrecos INT NULL
)
GO
CREATE TABLE Pacotes_ValorVenda (
    idPacotes_ValorVenda INT IDENTITY(1,1) PRIMARY KEY,
    idpacote INT NOT NULL,
    idMoeda INT NULL,
    idtipoquarto INT NULL,
    qtdeVagas INT NULL,
    dsOpcao NVARCHAR(100) NULL,
    dsOpcaoPacote NVARCHAR(100) NULL,
    nValorComissao DECIMAL(18,2) NULL,
    nTipoValorComissao INT NULL
)
GO
-- A package's closing: its accounting entries totalled per account (@tpFechamento 1) or per sale (any other value).
CREATE PROCEDURE Grupo_Fechamento @idPacote INT, @tpFechamento INT
AS
BEGIN
    IF @tpFechamento = 1
        SELECT lan.idreduzido, con.nmcontacontabil, lan.dsoperacao, SUM(lan.vlvalor) AS vlvalor
        FROM lancamentos lan
        LEFT JOIN contascontabeis con ON con.idcontacontabil = lan.idreduzido
        WHERE lan.idpacote = @idPacote
        GROUP BY lan.idreduzido, con.nmcontacontabil, lan.dsoperacao
        ORDER BY lan.idreduzido, lan.dsoperacao
    ELSE
        SELECT lan.idvenda, lan.dsoperacao, SUM(lan.vlvalor) AS vlvalor
        FROM lancamentos lan
        WHERE lan.idpacote = @idPacote
        GROUP BY lan.idvenda, lan.dsoperacao
        ORDER BY lan.idvenda, lan.dsoperacao
END
GO
-- The hotel blocks of a package: each hotel with its days and its blocked, free and reserved rooms.
CREATE PROCEDURE Pacotes_ListaBloqueioHotel @idPacote INT
AS
BEGIN
    SELECT pbh.idPacoteBloqHotel, pbh.idHotel, p.dsRazao AS hotel, pbh.qtdias,
           MIN(pbq.dia) AS dtinicio, MAX(pbq.dia) AS dtfim,
           ISNULL(SUM(pbq.qtdQuartos), 0) AS qtdQuartos,
           ISNULL(SUM(pbq.quartosDisponiveis), 0) AS quartosDisponiveis,
           ISNULL(SUM(pbq.qtdQuartos - pbq.quartosDisponiveis), 0) AS reservados
    FROM Pacotes_Bloq_Hotel pbh
    LEFT JOIN Pacotes_Bloqueio_Quartos pbq ON pbq.idPacoteBloqHotel = pbh.idPacoteBloqHotel
    LEFT JOIN pessoas p ON p.idPessoa = pbh.idHotel
    WHERE pbh.idPacote = @idPacote
    GROUP BY pbh.idPacoteBloqHotel, pbh.idHotel, p.dsRazao, pbh.qtdias
    ORDER BY pbh.idPacoteBloqHotel
END
GO

-- Tariffs of guides and hotel items.
CREATE TABLE Idiomas (
    idIdioma INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(50) NOT NULL,
    flidioma BIT NOT NULL DEFAULT 0
)
GO
CREATE TABLE TarifarioGuia (
    idTarifarioGuia INT IDENTITY(1,1) PRIMARY KEY,
    idIdioma INT NOT NULL,
    valor DECIMAL(18,2) NOT NULL
)
GO
CREATE TABLE TarifarioItemGuia (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    IdTarifarioItem INT NULL,
    Idioma INT NULL,
    Valor DECIMAL(18,2) NULL
)
GO
CREATE TABLE Tarifario (
    idTarifario INT IDENTITY(1,1) PRIMARY KEY,
    idServico INT NULL,
    idForncedor INT NULL,
    dtVendaInicial DATETIME NULL,
    dtVendaFinal DATETIME NULL
)
GO
CREATE TABLE TarifarioItemHotel (
    idTarifarioItemHotel INT IDENTITY(1,1) PRIMARY KEY,
    idTarifario INT NOT NULL,
    idSeqItensHotel INT NULL,
    idTipoRegime INT NOT NULL,
    idTipoQuarto INT NOT NULL,
    idMoedaVenda INT NOT NULL,
    nValorVendaSgl DECIMAL(18,2) NULL,
    nValorVendaDpl DECIMAL(18,2) NULL,
    nValorVendaTpl DECIMAL(18,2) NULL,
    nValorVendaQdp DECIMAL(18,2) NULL,
    nValorVendaQui DECIMAL(18,2) NULL,
    nValorVendaSex DECIMAL(18,2) NULL,
    idMoedaNet INT NOT NULL,
    nValorNetSgl DECIMAL(18,2) NULL,
    nValorNetDpl DECIMAL(18,2) NULL,
    nValorNetTpl DECIMAL(18,2) NULL,
    nValorNetQdp DECIMAL(18,2) NULL,
    nValorNetQui DECIMAL(18,2) NULL,
    nValorNetSex DECIMAL(18,2) NULL
)
GO

-- Catalogue lookups.
CREATE TABLE hof_regimes (
    idregime INT IDENTITY(1,1) PRIMARY KEY,
    dsregime NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE RegioesBrasil (
    IdRegiaoBrasil INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(50) NOT NULL
)
GO
CREATE TABLE regioesestado (
    idregiaoestado INT IDENTITY(1,1) PRIMARY KEY,
    dsnome NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE GruposDeGrupoServico (
    idGrupo INT IDENTITY(1,1) PRIMARY KEY,
    nomeGrupo NVARCHAR(100) NOT NULL,
    qtdeLinhas INT NULL
)
GO
CREATE TABLE roomlist_eventos (
    idroomlist INT IDENTITY(1,1) PRIMARY KEY,
    idpacote INT NULL,
    idPacoteBloqHotel INT NULL,
    nmhospede NVARCHAR(150) NULL
)
GO
CREATE TABLE reservaspessoas (
    idreservapessoa INT IDENTITY(1,1) PRIMARY KEY,
    idreservahotel INT NOT NULL,
    dsnomepessoa NVARCHAR(100) NULL,
    dssobrenome NVARCHAR(100) NULL,
    dstipo NVARCHAR(10) NULL,
    nridade INT NULL
)
GO
CREATE TABLE contratos (
    idcontrato INT IDENTITY(1,1) PRIMARY KEY,
    nrcontrato NVARCHAR(30) NULL,
    idpessoa INT NULL
)
GO
CREATE TABLE arquivoremessa (
    idarquivoremessa INT IDENTITY(1,1) PRIMARY KEY,
    idbanco INT NOT NULL,
    nrnsnumero NVARCHAR(30) NOT NULL,
    nrparcela INT NULL,
    dtvencimento DATETIME NULL
)
GO
CREATE TABLE ocorrencias (
    idocorrencia INT PRIMARY KEY,
    dsdescricao NVARCHAR(200) NOT NULL
)
GO
CREATE TABLE ocorrenciasmotivo (
    idocorrenciamotivo INT IDENTITY(1,1) PRIMARY KEY,
    idmotivo INT NOT NULL,
    dsmotivo NVARCHAR(200) NULL
)
GO
CREATE TABLE retornoocorrencia (
    idretornoerro INT IDENTITY(1,1) PRIMARY KEY,
    idbanco INT NULL,
    idcontrato INT NULL,
    nrnsnumero NVARCHAR(30) NULL,
    ocorrencia INT NULL,
    idmotivo INT NULL,
    dsocorrencia NVARCHAR(200) NULL,
    dsmotivo NVARCHAR(200) NULL,
    dtocorrencia DATETIME NULL,
    nmarquivo NVARCHAR(200) NULL
)
GO
CREATE TABLE oticasirregulares (
    idoticasirregulares INT IDENTITY(1,1) PRIMARY KEY,
    nmfantasia NVARCHAR(150) NOT NULL,
    dsTelefones NVARCHAR(100) NULL,
    dsendereco NVARCHAR(200) NULL
)
GO
CREATE TABLE oficiootica (
    idoficiootica INT IDENTITY(1,1) PRIMARY KEY,
    idoficio INT NOT NULL,
    idoticasirregulares INT NOT NULL
)
GO

-- Online-shop content.
CREATE TABLE OtaBanners (
    idbanner INT IDENTITY(1,1) PRIMARY KEY,
    imgbanner NVARCHAR(300) NULL,
    dsbanner NVARCHAR(300) NULL,
    dslink NVARCHAR(300) NULL,
    dtperidode DATETIME NULL,
    dtperiodoate DATETIME NULL,
    flativo BIT NOT NULL DEFAULT 1
)
GO
CREATE TABLE OtaSlider (
    idslider INT IDENTITY(1,1) PRIMARY KEY,
    imgslider NVARCHAR(300) NULL,
    dsslider NVARCHAR(300) NULL,
    dslink NVARCHAR(300) NULL,
    dstipo NVARCHAR(50) NOT NULL DEFAULT '',
    dtperiodode DATETIME NULL,
    dtperiodoate DATETIME NULL,
    flativo BIT NOT NULL DEFAULT 1
)
GO
CREATE TABLE paises (
    idpais INT IDENTITY(1,1) PRIMARY KEY,
    dspais NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE estados (
    idestado INT IDENTITY(1,1) PRIMARY KEY,
    dsestado NVARCHAR(100) NOT NULL,
    idpais INT NOT NULL
)
GO
CREATE TABLE cidades (
    idcidade INT IDENTITY(1,1) PRIMARY KEY,
    dscidade NVARCHAR(100) NOT NULL,
    idestado INT NOT NULL,
    dsimagem NVARCHAR(300) NULL
)
GO
CREATE TABLE aeroportos (
    idaeroporto INT IDENTITY(1,1) PRIMARY KEY,
    dsaeroporto NVARCHAR(150) NOT NULL,
    dsiata NVARCHAR(3) NOT NULL,
    idcidade INT NULL
)
GO
CREATE TABLE OtaCidadeAereoSugestao (
    idaereosugestao INT IDENTITY(1,1) PRIMARY KEY,
    idcidade INT NULL
)
GO
CREATE TABLE OtaSugestaoAereo (
    idsugestaoaereo INT IDENTITY(1,1) PRIMARY KEY,
    idaereosugestao INT NOT NULL,
    idaeroportoorigem INT NOT NULL,
    idaeroportodestino INT NOT NULL,
    vltarifa MONEY NULL,
    dtinicial DATETIME NULL,
    dtfinal DATETIME NULL
)
GO
CREATE TABLE OtaCidadeHotelariaSugestao (
    idcidadehotelariasugestao INT IDENTITY(1,1) PRIMARY KEY,
    idcidade INT NOT NULL,
    nradt INT NULL,
    flativo BIT NOT NULL DEFAULT 1
)
GO
CREATE TABLE OtaSugestaoHotel (
    idhsugestaohotel INT IDENTITY(1,1) PRIMARY KEY,
    idcidadehotelariasugestao INT NULL,
    idcidade INT NOT NULL,
    idhotel INT NULL,
    dshotel NVARCHAR(150) NULL,
    vldiaria MONEY NULL,
    nradt INT NULL,
    dtinicial DATETIME NULL,
    dtfinal DATETIME NULL
)
GO
-- A suggested city's daily rate: the lowest of its hotel suggestions that have not ended; NULL when none.
CREATE FUNCTION fnVlTarifaCidade (@idcidade INT)
RETURNS MONEY
AS
BEGIN
    RETURN (SELECT MIN(vldiaria) FROM OtaSugestaoHotel WHERE idcidade = @idcidade AND dtfinal > GETDATE())
END
GO

-- Service orders and the templates that generate them.
CREATE TABLE ostemplates (
    idtemplate INT IDENTITY(1,1) PRIMARY KEY,
    dstitulo NVARCHAR(200) NOT NULL,
    dsos NVARCHAR(MAX) NULL,
    dsmovimentacao NVARCHAR(MAX) NULL,
    idusuariocriacao INT NOT NULL,
    idusuariodestino INT NULL,
    idetapadadestino INT NULL,
    idnivel INT NULL,
    dsperiodicidade NVARCHAR(1) NOT NULL,
    dsfrequencia NVARCHAR(200) NULL,
    dshora NVARCHAR(5) NULL,
    flativo BIT NOT NULL DEFAULT 1
)
GO
CREATE TABLE ostemplatesanexos (
    idanexo INT IDENTITY(1,1) PRIMARY KEY,
    idos INT NOT NULL,
    dsarquivo NVARCHAR(300) NOT NULL
)
GO
CREATE TABLE os (
    idos INT IDENTITY(1,1) PRIMARY KEY,
    dstitulo NVARCHAR(200) NOT NULL,
    dsos NVARCHAR(MAX) NULL,
    idusuarioabertura INT NOT NULL,
    dthoraabertura DATETIME NOT NULL,
    idnivel INT NULL
)
GO
CREATE TABLE osmovimentacoes (
    idmovimentacao INT IDENTITY(1,1) PRIMARY KEY,
    idos INT NOT NULL,
    dsmovimentacao NVARCHAR(MAX) NULL,
    idusuariomovimentacao INT NOT NULL,
    idusuariodestino INT NULL,
    idetapadestino INT NULL,
    dthoramovimentacaosaida DATETIME NULL
)
GO
CREATE TABLE osanexos (
    idanexo INT IDENTITY(1,1) PRIMARY KEY,
    idmovimentacao INT NOT NULL,
    dsarquivo NVARCHAR(300) NOT NULL,
    dthoraanexo DATETIME NULL
)
GO

-- Guest surveys.
CREATE TABLE pesqsetores (
    idsetor INT IDENTITY(1,1) PRIMARY KEY,
    nmsetor NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE pesqcategorias (
    idcategoria INT IDENTITY(1,1) PRIMARY KEY,
    dscategoria NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE pesqperguntas (
    idpergunta INT IDENTITY(1,1) PRIMARY KEY,
    idsetor INT NOT NULL,
    idcategoria INT NOT NULL,
    dspergunta NVARCHAR(500) NOT NULL,
    nrordem INT NULL,
    flativa BIT NOT NULL DEFAULT 1,
    respostas_fixas BIT NOT NULL DEFAULT 0
)
GO
CREATE TABLE pesqperguntasrespostas (
    idpergunta_resposta INT IDENTITY(1,1) PRIMARY KEY,
    idpergunta INT NOT NULL,
    dsresposta NVARCHAR(300) NOT NULL,
    flrespostaaberta BIT NOT NULL DEFAULT 0,
    nrordem INT NULL
)
GO
CREATE TABLE pesqhospedes (
    idpesqhospede INT IDENTITY(1,1) PRIMARY KEY,
    idpergunta INT NOT NULL,
    idpergunta_resposta INT NULL,
    dsresposta NVARCHAR(500) NULL,
    nmhospede NVARCHAR(150) NULL,
    dtresposta DATETIME NULL
)
GO
