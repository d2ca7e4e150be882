-- Sales and refunds (L5, L6): the sale header (vendames), its items (vendaitens), passengers
-- (vendapax) and payments (cartoesdavenda), the people, currencies and services they name, the
-- refunds, the settings and sequences the sale processing reads, and the procedures it EXECs.
-- vendames, VendaItens, pessoas, Moedas and Servicos are created in 020_catalogo.sql: their
-- columns are added here.

-- codVenda is the key cVendasEmissivo reads and writes rows by; idvenda is the sale number.
ALTER TABLE vendames ADD
    codVenda INT NULL,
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
    percTaxaAntecCC DECIMAL(18,6) NULL
GO

ALTER TABLE VendaItens ADD
    COLCHAO DECIMAL(18,2) NULL,
    COLCHAOMO DECIMAL(18,2) NULL,
    DDATAEMISSAOITEM DATETIME NULL,
    DDATAIN DATETIME NULL,
    DDATAOUT DATETIME NULL,
    DDATARESERVA DATETIME NULL,
    DSCIDADEPRESTADOR NVARCHAR(200) NULL,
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
    NCOLO INT NULL,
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
    NCOMISSAOPROMOTOR DECIMAL(18,2) NULL,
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
    NPAGODIRETO DECIMAL(18,2) NULL,
    NPAGODIRETOMO DECIMAL(18,2) NULL,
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
    NTOTALREPASSE DECIMAL(18,2) NULL,
    NTOTALREPASSEMO DECIMAL(18,2) NULL,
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
    NADICBRINDESCOB DECIMAL(18,2) NULL
GO

-- The passengers of each item of a sale: idSeqPax is the passenger sequence in the item.
CREATE TABLE vendapax (
    idVendaPax INT IDENTITY(1,1) PRIMARY KEY,
    idVenda INT NULL,
    IDITEM INT NULL,
    idSeqItens INT NULL,
    idSeqPax INT NULL,
    dsNome NVARCHAR(200) NULL,
    dsSobrenome NVARCHAR(200) NULL,
    dsTelefone NVARCHAR(200) NULL,
    dsTipoPax NVARCHAR(200) NULL,
    dsTipoPassagem NVARCHAR(200) NULL,
    dsLocalizador NVARCHAR(200) NULL,
    dsBilheteLocInicial NVARCHAR(200) NULL,
    dsBilheteLocFinal NVARCHAR(200) NULL,
    nimportadorvenda NVARCHAR(200) NULL,
    idFatAgrupada INT NULL,
    IdFatAgrupadaComissao INT NULL,
    idCentroCustoPessoa INT NULL,
    idPaxReceptivo INT NULL,
    EntradaEvento NVARCHAR(200) NULL,
    tipoMeiaEntrada NVARCHAR(200) NULL,
    tipoPaxAnterior NVARCHAR(200) NULL,
    dDatain DATETIME NULL,
    ddataout DATETIME NULL,
    dsDocumento NVARCHAR(200) NULL,
    dNascimento DATETIME NULL,
    nControleQuarto INT NULL,
    dsEmail NVARCHAR(200) NULL,
    nStatusFornecedor INT NULL,
    nStatusFornecedorComissao INT NULL,
    dsAcompanhante NVARCHAR(200) NULL,
    dDataVencimento DATETIME NULL,
    idReembolsosEmissivo INT NULL,
    agrupaReembRecebidos INT NULL,
    dDataCompraMoeda DATETIME NULL,
    dsfaturaconferencia NVARCHAR(200) NULL,
    dsfaturafornecedor NVARCHAR(200) NULL,
    LoteNfe NVARCHAR(200) NULL,
    idVendaPaxOriginal INT NULL,
    dssolicitoureembolso NVARCHAR(200) NULL,
    flEnviadoRoomList INT NULL,
    nCambioComprado DECIMAL(18,6) NULL,
    nCambioBaixado DECIMAL(18,6) NULL
)
GO

-- The payments of a sale. tpConta: 1 to the agency, 2 directly to the supplier, 3 to the supplier through the agency's card operator.
CREATE TABLE cartoesdavenda (
    IdLancamento INT IDENTITY(1,1) PRIMARY KEY,
    IdVenda INT NULL,
    IdOperadora INT NULL,
    idContaContabil INT NULL,
    idAgrupamentoPagamento INT NULL,
    idMoeda INT NULL,
    nCambio DECIMAL(18,6) NULL,
    tpConta INT NULL,
    dsTipo NVARCHAR(200) NULL,
    nNumParcelas INT NULL,
    nTaxaCC DECIMAL(18,6) NULL,
    nTaxaAntecip DECIMAL(18,6) NULL,
    nValorCartao DECIMAL(18,2) NULL,
    nValorCartaoMO DECIMAL(18,2) NULL,
    nValorLiquido DECIMAL(18,2) NULL,
    nValorLiquidoMO DECIMAL(18,2) NULL,
    juros DECIMAL(18,2) NULL,
    dDataEmissao DATETIME NULL,
    dPrimeiroVcto DATETIME NULL,
    dsAutorizacao NVARCHAR(200) NULL,
    nNumeroCartao NVARCHAR(200) NULL,
    dsnome NVARCHAR(200) NULL,
    dscpfcnpj NVARCHAR(200) NULL,
    dsemail NVARCHAR(200) NULL,
    localizador NVARCHAR(200) NULL,
    Operacao NVARCHAR(200) NULL,
    idUsuario INT NULL,
    idReservaAfiliados INT NULL,
    idPagamentoAfiliados INT NULL,
    nrbanco NVARCHAR(200) NULL,
    nragencia NVARCHAR(200) NULL,
    nDiaVencimentoCC INT NULL,
    dstelefone NVARCHAR(200) NULL,
    valorEntrada DECIMAL(18,2) NULL,
    dDataConferencia DATETIME NULL,
    dsUsuarioConferiu NVARCHAR(200) NULL,
    idcontareembolsos INT NULL
)
GO
ALTER TABLE pessoas ADD
    dsEndereco NVARCHAR(200) NULL,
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
    flcobraimposto INT NULL
GO
ALTER TABLE Moedas ADD
    dssigla NVARCHAR(10) NULL,
    dsFatorConversaoInverso NVARCHAR(20) NULL
GO
ALTER TABLE Servicos ADD
    nContaCon INT NULL,
    dsDescricaoNF NVARCHAR(200) NULL,
    idcidade INT NULL
GO
-- Each row takes the next number of the sequence; sales take their idvenda from it.
CREATE TABLE sequenciacontrole (
    idsequencia INT IDENTITY(1,1) PRIMARY KEY,
    dsprocedimento NVARCHAR(100) NULL,
    idusuario INT NULL,
    dtinclusao DATETIME NULL
)
GO
-- Payment forms of the items; flpgtofornecedor 1: paid to the supplier with the agency's card.
CREATE TABLE formapagamento (
    idformapagamento INT IDENTITY(1,1) PRIMARY KEY,
    dsformapagamento NVARCHAR(100) NULL,
    flpgtofornecedor INT NULL
)
GO
-- Accounting parameters of each unit.
CREATE TABLE parametroscontabeis (
    idparametrocontabil INT IDENTITY(1,1) PRIMARY KEY,
    idunidade INT NULL,
    idempresa INT NULL,
    nCliente INT NULL,
    nClienteAntec INT NULL,
    nFornece INT NULL,
    nForneceNaoDefinido INT NULL,
    nForBonus INT NULL,
    nForIRRF INT NULL,
    nDifeCambio INT NULL,
    nComRepasse INT NULL,
    nReembolsoGrupos INT NULL,
    nImportaNetCF INT NULL,
    nMoedaCartaoCredito INT NULL,
    nDiasRepasse INT NULL,
    nComissaoPorLiberacao INT NULL,
    nProcessaPrejuizo INT NULL,
    nTaxaProvisaoEmiss DECIMAL(18,6) NULL,
    nTaxaProvisaoRecep DECIMAL(18,6) NULL,
    nAntecVendasFaturadas DECIMAL(18,6) NULL,
    nVcto1Cliente INT NULL,
    nVcto2Cliente INT NULL,
    nVcto3Cliente INT NULL,
    nVcto1Fornec INT NULL,
    nVcto2Fornec INT NULL,
    nVcto3Fornec INT NULL,
    dscontabilizapagovista INT NULL,
    dscontabilizapagoprazo INT NULL,
    dscontabilizapagocartaoloja INT NULL,
    dscontabilizapagodireto INT NULL,
    dsGerarContasPagoDinheiro INT NULL
)
GO
CREATE TABLE usuariopermissoes (
    idusuariopermissao INT IDENTITY(1,1) PRIMARY KEY,
    idusuario INT NOT NULL,
    concededescontos INT NULL,
    contabilizavenda INT NULL,
    ncontaadicionais INT NULL
)
GO
-- Weekly due days of a unit's calendar for a year and month (unit 0, month 0: the whole year).
CREATE TABLE vencimentosiatas (
    idvencimentoiata INT IDENTITY(1,1) PRIMARY KEY,
    idunidade INT NOT NULL,
    Ano INT NOT NULL,
    Mes INT NOT NULL,
    VectoSemana1 INT NULL,
    VectoSemana2 INT NULL,
    VectoSemana3 INT NULL,
    VectoSemana4 INT NULL
)
GO
-- Imported bookings (and their legs) waiting for or linked to a sale.
CREATE TABLE integracao (
    idintegracao INT IDENTITY(1,1) PRIMARY KEY,
    idVenda INT NULL,
    dataemissao DATETIME NULL,
    DSIGNORAR NVARCHAR(1) NULL
)
GO
CREATE TABLE integracao_trechos (
    idtrecho INT IDENTITY(1,1) PRIMARY KEY,
    idintegracao INT NOT NULL,
    loc NVARCHAR(50) NULL
)
GO
CREATE TABLE taxasjurosopercc (
    idtaxajuros INT IDENTITY(1,1) PRIMARY KEY,
    idoperadora INT NULL,
    idparcela INT NULL,
    ntaxaoperacao DECIMAL(18,6) NULL,
    ntaxaantecipacao DECIMAL(18,6) NULL
)
GO
-- Instalments of a sale's invoiced amount.
CREATE TABLE parcelasdavenda (
    idparcela INT IDENTITY(1,1) PRIMARY KEY,
    idVenda INT NOT NULL,
    nParcela INT NULL,
    dVencimento DATETIME NULL,
    nValor DECIMAL(18,2) NULL
)
GO
-- Issuers' commission percentages; an empty column matches any.
CREATE TABLE peremissordife (
    idperemissordife INT IDENTITY(1,1) PRIMARY KEY,
    idemissor INT NULL,
    idservico INT NULL,
    idfornecedor INT NULL,
    idtarifaservico INT NULL,
    idcategoriacomissao INT NULL,
    nPercentual DECIMAL(18,4) NULL,
    dtinicio DATETIME NULL
)
GO
-- Daily exchange rates of the currencies.
CREATE TABLE cambiodiario (
    idcambio INT IDENTITY(1,1) PRIMARY KEY,
    idmoeda INT NOT NULL,
    ddata DATETIME NOT NULL,
    nvalor DECIMAL(18,6) NOT NULL
)
GO
-- Client invoices: the sales of a client billed together (vendames.nrfatura).
CREATE TABLE faturacliente (
    nrfatura INT IDENTITY(1,1) PRIMARY KEY,
    idcliente INT NULL,
    idusuario INT NULL,
    idunidade INT NULL,
    dtinicial DATETIME NULL,
    dtfinal DATETIME NULL,
    dtvencimento DATETIME NULL,
    dtemissao DATETIME NULL,
    vlfatura DECIMAL(18,2) NULL
)
GO
-- Refunds of emissive sales: idVendaPax lists the refunded passengers (comma separated).
CREATE TABLE reembolsos_emissivo (
    idReembolsosEmissivo INT IDENTITY(1,1) PRIMARY KEY,
    idVenda INT NULL,
    idItem INT NULL,
    idVendaPax NVARCHAR(500) NULL,
    idPessoa INT NULL,
    dtCancelamento DATETIME NULL,
    dtVencimento DATETIME NULL,
    totalBonus DECIMAL(18,2) NULL,
    totalRepasse DECIMAL(18,2) NULL,
    totalPromotor DECIMAL(18,2) NULL,
    totalTaxas DECIMAL(18,2) NULL,
    totalTaxasAntec DECIMAL(18,2) NULL,
    totalResultado DECIMAL(18,2) NULL,
    totalRav DECIMAL(18,2) NULL,
    totalMulta DECIMAL(18,2) NULL,
    valorDevolver DECIMAL(18,2) NULL,
    motivo NVARCHAR(2000) NULL,
    idConta NVARCHAR(50) NULL,
    idContaRepasse INT NULL,
    idContaBonus INT NULL,
    idContaPromotor INT NULL,
    nFormaPagamento INT NULL,
    idfatcliente INT NULL,
    FaturaTemporaria NVARCHAR(50) NULL,
    idFatAgrupadaContas INT NULL
)
GO
-- What is given back for an emissive refund, to whom and how.
CREATE TABLE reembolsos_emissivo_pagamentos (
    idReembPaggto INT IDENTITY(1,1) PRIMARY KEY,
    idReembolsosEmissivo INT NOT NULL,
    idPessoa INT NULL,
    idCartoesVenda INT NULL,
    tipo NVARCHAR(5) NULL,
    idContaCliente INT NULL,
    ntaxaAdm DECIMAL(18,6) NULL,
    vlrTaxaCC DECIMAL(18,2) NULL,
    nTaxaAntecip DECIMAL(18,6) NULL,
    vlrTaxaAntecip DECIMAL(18,2) NULL,
    vldevolver DECIMAL(18,2) NULL,
    titular NVARCHAR(150) NULL,
    documento NVARCHAR(30) NULL,
    banco NVARCHAR(10) NULL,
    bancodig NVARCHAR(5) NULL,
    agencia NVARCHAR(10) NULL,
    contaCorrente NVARCHAR(20) NULL,
    nFormaPagamento INT NULL,
    flBaixaContasAberto INT NULL
)
GO
-- Refunds received from suppliers for the passengers of a sale.
CREATE TABLE reembolsos_recebidos (
    idreembolso INT IDENTITY(1,1) PRIMARY KEY,
    idVenda INT NULL,
    idVendaPax INT NULL,
    agrupaReembRecebidos INT NULL,
    datapagamento DATETIME NULL,
    valorrecebido DECIMAL(18,2) NULL,
    valorrecebidomo DECIMAL(18,2) NULL,
    valorcliente DECIMAL(18,2) NULL,
    observacao NVARCHAR(500) NULL,
    considerafatura INT NULL,
    nfatura NVARCHAR(50) NULL,
    taxacambio DECIMAL(18,6) NULL,
    valormulta DECIMAL(18,2) NULL,
    diferencacambio DECIMAL(18,2) NULL,
    idfatagrupada INT NULL,
    dsfaturaconferencia NVARCHAR(50) NULL,
    contarecebimento INT NULL,
    idpagamento INT NULL,
    idlancamento INT NULL,
    idlancamentocpartida INT NULL
)
GO
-- Other refunds: amounts owed by or to a supplier or client outside a sale.
CREATE TABLE reembolsos_outros (
    idoutrosreembolsos INT IDENTITY(1,1) PRIMARY KEY,
    idcontacontabil INT NULL,
    idempresa INT NULL,
    idfatagrupada INT NULL,
    idfornecedor INT NULL,
    idcliente INT NULL,
    ddata DATETIME NULL,
    dsfaturafornecedor NVARCHAR(50) NULL,
    dsfaturaconferencia NVARCHAR(50) NULL,
    dsobservacao NVARCHAR(2000) NULL,
    dsoperacao NVARCHAR(1) NULL,
    nvalor DECIMAL(18,2) NULL,
    nvalormo DECIMAL(18,2) NULL,
    idmoedacob INT NULL,
    idpacote INT NULL,
    idconta INT NULL,
    idfatcliente INT NULL,
    FaturaTemporaria NVARCHAR(50) NULL,
    idFatAgrupadaContas INT NULL
)
GO
-- The passengers and items a receptive refund covers.
CREATE TABLE reembolsosreceptivos_paxs (
    idreembolsosreceptivos_paxs INT IDENTITY(1,1) PRIMARY KEY,
    idreembolsosreceptivos INT NOT NULL,
    idvenda INT NULL,
    idvendapax INT NULL,
    iditem INT NULL,
    idseqitem INT NULL
)
GO
CREATE TABLE reembolsosreceptivos_itens (
    idreembolsosreceptivositem INT IDENTITY(1,1) PRIMARY KEY,
    iditem INT NULL,
    idreembolsosreceptivos INT NOT NULL,
    idItemOriginal INT NULL
)
GO
-- Credits of clients (titles paid in advance, by card: nTaxaCC is the card fee).
CREATE TABLE creditos (
    idcredito INT IDENTITY(1,1) PRIMARY KEY,
    idTitulo INT NULL,
    nTaxaCC DECIMAL(18,6) NULL
)
GO
-- Lookups that the sale listings and vouchers name.
CREATE TABLE statusservicos (
    idstatusservico INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(100) NULL,
    flinterno NVARCHAR(30) NULL
)
GO
CREATE TABLE TipoTurismo (
    idTipoTurismo INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(100) NULL
)
GO
CREATE TABLE transporte (
    idTransporte INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(100) NULL
)
GO
CREATE TABLE LeadsPdv (
    idLeadsPdv INT IDENTITY(1,1) PRIMARY KEY,
    dsdescricao NVARCHAR(100) NULL
)
GO
CREATE TABLE TarifarioPacote (
    idTarifarioPacote INT IDENTITY(1,1) PRIMARY KEY,
    dsDescricao NVARCHAR(200) NULL
)
GO
CREATE TABLE PassageiroGrupo (
    idpassageirogrupo INT IDENTITY(1,1) PRIMARY KEY,
    idvenda INT NOT NULL,
    dsnome NVARCHAR(150) NULL
)
GO
-- Legal documents (invoices) already issued for a sale or invoice number.
CREATE TABLE DocumentosLegais (
    idDocumentoLegal INT IDENTITY(1,1) PRIMARY KEY,
    vendaFatura INT NULL
)
GO
-- Bookings of the portal and those issued elsewhere that no sale imported.
CREATE TABLE reservas (
    idreserva INT IDENTITY(1,1) PRIMARY KEY,
    nimportdorvenda NVARCHAR(50) NULL
)
GO
CREATE TABLE ReservaNaoImportada (
    idreservanaoimportada INT IDENTITY(1,1) PRIMARY KEY,
    reserva NVARCHAR(50) NULL,
    nome NVARCHAR(150) NULL,
    email NVARCHAR(150) NULL
)
GO
-- Copies a sale under the number @novaVenda: the header as a draft (situation 1) issued today,
-- its items and their passengers. A supplier, issuer or client above 0 replaces the copied one;
-- @idVendaPax above 0 copies only that passenger.
CREATE PROCEDURE Copiar_Venda
    @idVenda INT,
    @idUsuario INT,
    @dsIncluiu NVARCHAR(200),
    @novaVenda INT,
    @idFornecedor INT = 0,
    @idEmissor INT = 0,
    @idCliente INT = 0,
    @idVendaPax INT = 0
AS
BEGIN
    INSERT INTO vendames (idVenda, codVenda, dDataEmissao, nSituacao, dsIncluiu, idUsuario, idEmissor, idCliente,
           dDataContabil, dsObservacoes1, dsObservacoes2, dsObservacoes3, nTotaldaVenda, nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja,
           nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf, nparcelasCredLoja, nContaRecDinheiro, idPromotor, idEmpresa, idfinanceira,
           nPerImposto, nValorImposto, nNotaFiscal, nTotalTaxasCCEmpresa, dsCobrarTaxaCliente, dsObsCredito, idCentroCusto, IdPacote,
           dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda, idCartaoTerceiro, nParcelasCartaoTerceiro, nValorRepasse,
           nCambioDinheiro, nPagoDinheiroMoeda, idComercial, nTotalAntecCCEmpresa, nCambioCartao, nPerAntecVenda, nPagoCartaoLojaMo, nValorIRRF,
           nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel, dDataChegada, dDataSaida, dsHoraChegada,
           dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada, idLocalChegada,
           idLocalSaida, idTransporteSaida, nSistema, dsTransporteChegada, dsTransporteSaida)
    SELECT @novaVenda, @novaVenda, CAST(GETDATE() AS DATE), 1, @dsIncluiu, @idUsuario,
           CASE WHEN @idEmissor > 0 THEN @idEmissor ELSE idEmissor END,
           CASE WHEN @idCliente > 0 THEN @idCliente ELSE idCliente END,
           dDataContabil, dsObservacoes1, dsObservacoes2, dsObservacoes3, nTotaldaVenda, nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja,
           nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf, nparcelasCredLoja, nContaRecDinheiro, idPromotor, idEmpresa, idfinanceira,
           nPerImposto, nValorImposto, nNotaFiscal, nTotalTaxasCCEmpresa, dsCobrarTaxaCliente, dsObsCredito, idCentroCusto, IdPacote,
           dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda, idCartaoTerceiro, nParcelasCartaoTerceiro, nValorRepasse,
           nCambioDinheiro, nPagoDinheiroMoeda, idComercial, nTotalAntecCCEmpresa, nCambioCartao, nPerAntecVenda, nPagoCartaoLojaMo, nValorIRRF,
           nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel, dDataChegada, dDataSaida, dsHoraChegada,
           dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada, idLocalChegada,
           idLocalSaida, idTransporteSaida, nSistema, dsTransporteChegada, dsTransporteSaida
    FROM vendames WHERE idVenda = @idVenda

    INSERT INTO vendaitens (IDVENDA, IDFORNECEDOR, DDATAEMISSAOITEM,
           idseqitens, idservico, idprestador, ncotizacao, dsdescricao1, dsdescricao2, dsdescricao3, dsdescricao4,
           dsobsinterna, idmoeda, dstaxabrl, ncambiofornecedor, ncambiocliente, npax, nnoites, nquantidade,
           ntarifamo, ntaxadumo, ntaxaembarquemo, nsegurosmo, noutrastaxasmo, nperdesconto, nvalordescontomo, nadiclucromo,
           nadicdespesamo, nadicbrindesmo, nadicbonusmo, npagodiretomo, npagooutrosmo, ntarifanetmo, ntotalnetmo, ntarifa,
           ntaxadu, ntaxaembarque, nseguros, noutrastaxas, nvalordesconto, nadiclucro, nadicdespesa, nadicbrindes,
           nadicbonus, npagodireto, npagooutros, ntarifanet, ntotalnet, ndeflator, nbasecomissaomo, nbasecomissao,
           nperover, nperover2, ncomissaoovermo, ncomissaoover, npercomissao, ncomissaonormalmo, ncomissaonormal, ncomissaoempresamo,
           ncomissaoempresa, ndeflatorrepasse, nbaserepassemo, nbaserepasse, nperoverrepasse, ncomissaooverrepassemo, ncomissaooverrepasse, npercomissaorepasse,
           ncomissaorepassemo, ncomissaorepasse, nperpromotor, nformacalculopromotor, ncomissaopromotormo, ncomissaopromotor, ntaxaccempresamo, ntaxaccempresa,
           npertaxacccf, ntaxacccf, dsorigem, dsdestinos, nadt, nchd, ncolo, nnrquartos,
           ddatain, ddataout, dsdescricaoapartamento, dshorain, dsvooin, dsciain, dshoraout, dsvooout,
           dsciaout, dvencimentofornecedor, dstipoapartamento, idbasetarifaria, dsregime, dsnomeprestador, dsdestino1, dsdestino2,
           dsdestino3, dsdestino4, nstatusfornecedor, nformapagamento, nformalancamento, ncomissaoremarcrepasse, ncomissaoremarcrepassemo, ncomissaobonusrepasse,
           ncomissaobonusrepassemo, ndiferencacambio, ndiferencacambiomo, ncomissaonormalrepasse, ncomissaonormalrepassemo, nperoverrepasse2, ntaxacccfmo, dslocalizadorhotel,
           idformapagamento, tpcontareembolso, ntotalitem, ntotalitemmo, nlucrovenda, netcliente, netclientemo, dsreserva,
           nrav, nravmo, npercomercial, nformacalculocomercial, ncomissaocomercialmo, ncomissaocomercial, nmarkup, dsdestinohotel,
           idcidade, npercomissaoemissor, reserva, nflagcomissaoemissorcomercial, nvalordescontoautorizado, dsusuautorizoudesconto, ntaxaantecccempresamo, ntaxaantecccempresa,
           nlucrovendamo, dscidadeprestador, dsservico, nstatusfornecedorcomissao, nperirrf, nvalorirrf, nvalorirrfmo, nnumeroapartamento,
           dstipopax, nprepagamento, nvalorprepagto, idmoedaprepagto, ddataprepagto, npagodiretocob, ntarifacob, ntarifanetcob,
           ntaxaducob, ntaxaembarquecob, nseguroscob, noutrastaxascob, ncomissaoovercob, ncomissaonormalcob, ntaxacccfcob, ncomissaoempresacob,
           ntotalnetcob, dspessoaconfirmou, ddatareserva, idveiculo, idguia, idmoedacob, nvalorprepagtocob, dsordemcompra,
           DPRAZOCANCELAMENTO, DSPOLICITACANCELAMENTO)
    SELECT @novaVenda, CASE WHEN @idFornecedor > 0 THEN @idFornecedor ELSE IDFORNECEDOR END, CAST(GETDATE() AS DATE),
           idseqitens, idservico, idprestador, ncotizacao, dsdescricao1, dsdescricao2, dsdescricao3, dsdescricao4,
           dsobsinterna, idmoeda, dstaxabrl, ncambiofornecedor, ncambiocliente, npax, nnoites, nquantidade,
           ntarifamo, ntaxadumo, ntaxaembarquemo, nsegurosmo, noutrastaxasmo, nperdesconto, nvalordescontomo, nadiclucromo,
           nadicdespesamo, nadicbrindesmo, nadicbonusmo, npagodiretomo, npagooutrosmo, ntarifanetmo, ntotalnetmo, ntarifa,
           ntaxadu, ntaxaembarque, nseguros, noutrastaxas, nvalordesconto, nadiclucro, nadicdespesa, nadicbrindes,
           nadicbonus, npagodireto, npagooutros, ntarifanet, ntotalnet, ndeflator, nbasecomissaomo, nbasecomissao,
           nperover, nperover2, ncomissaoovermo, ncomissaoover, npercomissao, ncomissaonormalmo, ncomissaonormal, ncomissaoempresamo,
           ncomissaoempresa, ndeflatorrepasse, nbaserepassemo, nbaserepasse, nperoverrepasse, ncomissaooverrepassemo, ncomissaooverrepasse, npercomissaorepasse,
           ncomissaorepassemo, ncomissaorepasse, nperpromotor, nformacalculopromotor, ncomissaopromotormo, ncomissaopromotor, ntaxaccempresamo, ntaxaccempresa,
           npertaxacccf, ntaxacccf, dsorigem, dsdestinos, nadt, nchd, ncolo, nnrquartos,
           ddatain, ddataout, dsdescricaoapartamento, dshorain, dsvooin, dsciain, dshoraout, dsvooout,
           dsciaout, dvencimentofornecedor, dstipoapartamento, idbasetarifaria, dsregime, dsnomeprestador, dsdestino1, dsdestino2,
           dsdestino3, dsdestino4, nstatusfornecedor, nformapagamento, nformalancamento, ncomissaoremarcrepasse, ncomissaoremarcrepassemo, ncomissaobonusrepasse,
           ncomissaobonusrepassemo, ndiferencacambio, ndiferencacambiomo, ncomissaonormalrepasse, ncomissaonormalrepassemo, nperoverrepasse2, ntaxacccfmo, dslocalizadorhotel,
           idformapagamento, tpcontareembolso, ntotalitem, ntotalitemmo, nlucrovenda, netcliente, netclientemo, dsreserva,
           nrav, nravmo, npercomercial, nformacalculocomercial, ncomissaocomercialmo, ncomissaocomercial, nmarkup, dsdestinohotel,
           idcidade, npercomissaoemissor, reserva, nflagcomissaoemissorcomercial, nvalordescontoautorizado, dsusuautorizoudesconto, ntaxaantecccempresamo, ntaxaantecccempresa,
           nlucrovendamo, dscidadeprestador, dsservico, nstatusfornecedorcomissao, nperirrf, nvalorirrf, nvalorirrfmo, nnumeroapartamento,
           dstipopax, nprepagamento, nvalorprepagto, idmoedaprepagto, ddataprepagto, npagodiretocob, ntarifacob, ntarifanetcob,
           ntaxaducob, ntaxaembarquecob, nseguroscob, noutrastaxascob, ncomissaoovercob, ncomissaonormalcob, ntaxacccfcob, ncomissaoempresacob,
           ntotalnetcob, dspessoaconfirmou, ddatareserva, idveiculo, idguia, idmoedacob, nvalorprepagtocob, dsordemcompra,
           DPRAZOCANCELAMENTO, DSPOLICITACANCELAMENTO
    FROM vendaitens WHERE IDVENDA = @idVenda

    INSERT INTO vendapax (idVenda, IDITEM, nStatusFornecedor, nStatusFornecedorComissao,
           idSeqItens, idSeqPax, dsNome, dsTipoPassagem, dDatain, ddataout, dsBilheteLocInicial, dsBilheteLocFinal,
           dsDocumento, dNascimento, nControleQuarto, dsTelefone, dsEmail, dsLocalizador, dsSobrenome, dsAcompanhante,
           dsTipoPax, dDataVencimento, nimportadorvenda, idPaxReceptivo)
    SELECT @novaVenda, novo.IDITEM, 0, 0,
           p.idSeqItens, p.idSeqPax, p.dsNome, p.dsTipoPassagem, p.dDatain, p.ddataout, p.dsBilheteLocInicial, p.dsBilheteLocFinal,
           p.dsDocumento, p.dNascimento, p.nControleQuarto, p.dsTelefone, p.dsEmail, p.dsLocalizador, p.dsSobrenome, p.dsAcompanhante,
           p.dsTipoPax, p.dDataVencimento, p.nimportadorvenda, p.idPaxReceptivo
    FROM vendapax p
         JOIN vendaitens novo ON novo.IDVENDA = @novaVenda AND novo.IDSEQITENS = p.idSeqItens
    WHERE p.idVenda = @idVenda AND (@idVendaPax = 0 OR p.idVendaPax = @idVendaPax)
END
GO
-- Processed sales with no accounting entry yet.
CREATE PROCEDURE vendas_nao_contabilizadas
AS
BEGIN
    SELECT vm.idVenda, vm.dDataEmissao, vm.dDataContabil, vm.idCliente, cli.dsRazao AS cliente, vm.nTotaldaVenda
    FROM vendames vm LEFT JOIN pessoas cli ON cli.idPessoa = vm.idCliente
    WHERE vm.nSituacao = 0
      AND NOT EXISTS (SELECT 1 FROM lancamentos l WHERE l.idlancamentodavenda = vm.idVenda)
    ORDER BY vm.idVenda
END
GO
-- Down payments (cash or deposit into an own account) of active sales not yet conferred.
CREATE PROCEDURE vendas_entradas_naobaixadas
AS
BEGIN
    SELECT cv.IdVenda, cv.IdLancamento, cv.dDataEmissao, cv.idContaContabil, cv.nValorCartao, cv.dsnome, vm.idCliente
    FROM cartoesdavenda cv JOIN vendames vm ON vm.idVenda = cv.IdVenda
    WHERE vm.nSituacao <> 3 AND cv.idContaContabil IS NOT NULL AND cv.IdOperadora IS NULL AND cv.dDataConferencia IS NULL
    ORDER BY cv.dDataEmissao, cv.IdVenda
END
GO
-- Processed sales whose payment forms were not conferred.
CREATE PROCEDURE vendas_FormaPagto_NaoConferido
AS
BEGIN
    SELECT vm.idVenda, vm.dDataEmissao, vm.idCliente, cli.dsRazao AS cliente, vm.nTotaldaVenda
    FROM vendames vm LEFT JOIN pessoas cli ON cli.idPessoa = vm.idCliente
    WHERE vm.nSituacao = 0 AND vm.dDataConferenciaFP IS NULL
    ORDER BY vm.dDataEmissao, vm.idVenda
END
GO
-- Card payments of active sales issued in the period that were not conferred, of one operator
-- and one unit (0: all).
CREATE PROCEDURE vendas_cartoes_naoconferidos
    @idoperadora INT,
    @dtinicio DATETIME,
    @dtfim DATETIME,
    @idunidade INT
AS
BEGIN
    SELECT cv.IdVenda, cv.IdLancamento, cv.dDataEmissao, cv.IdOperadora, op.dsRazao AS operadora, cv.nNumParcelas,
           cv.nValorCartao, cv.nValorLiquido, cv.dsAutorizacao, cv.nNumeroCartao
    FROM cartoesdavenda cv
         JOIN vendames vm ON vm.idVenda = cv.IdVenda
         LEFT JOIN pessoas op ON op.idPessoa = cv.IdOperadora
    WHERE vm.nSituacao <> 3 AND cv.IdOperadora IS NOT NULL AND cv.dDataConferencia IS NULL
      AND cv.dDataEmissao >= @dtinicio AND cv.dDataEmissao < DATEADD(DAY, 1, @dtfim)
      AND (@idoperadora = 0 OR cv.IdOperadora = @idoperadora)
      AND (@idunidade = 0 OR vm.idEmpresa = @idunidade)
    ORDER BY cv.dDataEmissao, cv.IdVenda
END
GO
-- Month by month of the period: sales, total sold and result (sold less passed-on commission,
-- net to suppliers and paid directly). A zero or empty filter matches everything.
CREATE PROCEDURE SP_VendasRentabilidade
    @dtinicio DATETIME,
    @dtfim DATETIME,
    @idempresa INT = 0,
    @idcliente INT = 0,
    @idfornecedor INT = 0,
    @idservico INT = 0,
    @idpacote INT = 0,
    @idpromotor INT = 0,
    @dslocalizador NVARCHAR(50) = '',
    @idcomercial INT = 0,
    @idcentrocusto INT = 0,
    @idmoeda INT = 0,
    @nsistema INT = 0,
    @dspax NVARCHAR(100) = '',
    @idemissor INT = 0,
    @idcategoria INT = 0,
    @idtipoturismo INT = 0,
    @tipografico1 NVARCHAR(10) = '',
    @tipografico2 NVARCHAR(10) = '',
    @tipografico3 NVARCHAR(10) = ''
AS
BEGIN
    SELECT YEAR(vm.dDataEmissao) AS ano, MONTH(vm.dDataEmissao) AS mes, COUNT(DISTINCT vm.idVenda) AS vendas,
           ISNULL(SUM(vi.NTOTALITEM), 0) AS totalvenda,
           ISNULL(SUM(vi.NTOTALITEM - ISNULL(vi.NCOMISSAOREPASSE, 0) * ISNULL(vi.NQUANTIDADE, 0) - ISNULL(vi.NTOTALNET, 0) - ISNULL(vi.NPAGODIRETO, 0)), 0) AS resultado
    FROM vendames vm JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
    WHERE vm.nSituacao <> 3 AND vm.dDataEmissao >= @dtinicio AND vm.dDataEmissao < DATEADD(DAY, 1, @dtfim)
      AND (@idempresa = 0 OR vm.idEmpresa = @idempresa)
      AND (@idcliente = 0 OR vm.idCliente = @idcliente)
      AND (@idfornecedor = 0 OR vi.IDFORNECEDOR = @idfornecedor)
      AND (@idservico = 0 OR vi.IDSERVICO = @idservico)
      AND (@idpacote = 0 OR vm.IdPacote = @idpacote)
      AND (@idpromotor = 0 OR vm.idPromotor = @idpromotor)
      AND (@dslocalizador = '' OR vi.NIMPORTADORVENDA = @dslocalizador)
      AND (@idcomercial = 0 OR vm.idComercial = @idcomercial)
      AND (@idcentrocusto = 0 OR vm.idCentroCusto = @idcentrocusto)
      AND (@idmoeda = 0 OR vi.IDMOEDA = @idmoeda)
      AND (@dspax = '' OR vm.dsNomePax LIKE '%' + @dspax + '%')
      AND (@idemissor = 0 OR vm.idEmissor = @idemissor)
      AND (@idtipoturismo = 0 OR vm.idTipoTurismo = @idtipoturismo)
    GROUP BY YEAR(vm.dDataEmissao), MONTH(vm.dDataEmissao)
    ORDER BY ano, mes
END
GO
-- Month by month of the period: the result of the sales less the issuers' commission.
CREATE PROCEDURE SP_RENTABILIDADELIQUIDA
    @dtinicio DATETIME,
    @dtfim DATETIME,
    @idempresa INT = 0
AS
BEGIN
    SELECT YEAR(vm.dDataEmissao) AS ano, MONTH(vm.dDataEmissao) AS mes,
           ISNULL(SUM(vi.NTOTALITEM - ISNULL(vi.NCOMISSAOREPASSE, 0) * ISNULL(vi.NQUANTIDADE, 0) - ISNULL(vi.NTOTALNET, 0) - ISNULL(vi.NPAGODIRETO, 0)
                      - ISNULL(vi.NCOMISSAOEMISSOR, 0) * ISNULL(vi.NQUANTIDADE, 0)), 0) AS resultadoliquido
    FROM vendames vm JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
    WHERE vm.nSituacao <> 3 AND vm.dDataEmissao >= @dtinicio AND vm.dDataEmissao < DATEADD(DAY, 1, @dtfim)
      AND (@idempresa = 0 OR vm.idEmpresa = @idempresa)
    GROUP BY YEAR(vm.dDataEmissao), MONTH(vm.dDataEmissao)
    ORDER BY ano, mes
END
GO
-- Day by day of the period: what is still open to receive and to pay (accounts by due date).
CREATE PROCEDURE SP_FLUXOSEMANA
    @dtinicio DATETIME,
    @dtfim DATETIME,
    @idempresa INT = 0
AS
BEGIN
    SELECT CAST(c.dtvencimento AS DATE) AS dia,
           ISNULL(SUM(CASE WHEN c.tpconta = 1 THEN c.vltitulo ELSE 0 END), 0) AS areceber,
           ISNULL(SUM(CASE WHEN c.tpconta = 2 THEN c.vltitulo ELSE 0 END), 0) AS apagar
    FROM contas c
    WHERE c.naberFech = 0 AND c.dtvencimento >= @dtinicio AND c.dtvencimento < DATEADD(DAY, 1, @dtfim)
      AND (@idempresa = 0 OR c.idunidade = @idempresa)
    GROUP BY CAST(c.dtvencimento AS DATE)
    ORDER BY dia
END
GO
-- The rooming list of an event: the passengers of the sale's items (every sale of the event when
-- @idVenda is 0) at the hotel; @enviados 1: those already sent to the hotel, 0: those not yet.
CREATE PROCEDURE Room_List_Eventos
    @idVenda INT,
    @idHotel INT,
    @enviados INT
AS
BEGIN
    SELECT vm.idVenda, vm.IdPacote, vp.idVendaPax, vp.idSeqItens, vp.idSeqPax,
           ISNULL(vp.dsSobrenome, '') + ISNULL('/' + vp.dsNome, '') AS hospede, vp.dsTipoPax,
           vi.DDATAIN, vi.DDATAOUT, vi.DSTIPOAPARTAMENTO, vi.DSREGIME, vp.nControleQuarto, ISNULL(vp.flEnviadoRoomList, 0) AS flEnviadoRoomList
    FROM vendames vm
         JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
         JOIN vendapax vp ON vp.IDITEM = vi.IDITEM
    WHERE vm.nSituacao <> 3 AND vi.IDFORNECEDOR = @idHotel
      AND (@idVenda = 0 OR vm.idVenda = @idVenda)
      AND ISNULL(vp.flEnviadoRoomList, 0) = @enviados
    ORDER BY vi.DDATAIN, vp.nControleQuarto, vm.idVenda, vp.idSeqPax
END
GO
-- The rooming list rows of the passengers whose ids (idVendaPax) the list holds, comma separated.
CREATE PROCEDURE room_List_Eventos_marcados
    @ids NVARCHAR(4000)
AS
BEGIN
    SELECT vm.idVenda, vm.IdPacote, vp.idVendaPax, vp.idSeqItens, vp.idSeqPax,
           ISNULL(vp.dsSobrenome, '') + ISNULL('/' + vp.dsNome, '') AS hospede, vp.dsTipoPax,
           vi.DDATAIN, vi.DDATAOUT, vi.DSTIPOAPARTAMENTO, vi.DSREGIME, vp.nControleQuarto
    FROM vendapax vp
         JOIN vendaitens vi ON vi.IDITEM = vp.IDITEM
         JOIN vendames vm ON vm.idVenda = vp.idVenda
    WHERE ',' + REPLACE(@ids, ' ', '') + ',' LIKE '%,' + CAST(vp.idVendaPax AS VARCHAR(20)) + ',%'
    ORDER BY vi.DDATAIN, vp.nControleQuarto, vm.idVenda, vp.idSeqPax
END
GO
-- The transfers (service category T) of the event's sales with their passengers and flights.
CREATE PROCEDURE Transfer_Eventos
    @idEvento INT
AS
BEGIN
    SELECT vm.idVenda, vi.IDITEM, vi.IDSEQITENS, s.dsNome AS servico, vi.DDATAIN, vi.DSHORAIN, vi.DSVOOIN, vi.DSCIAIN,
           vi.DDATAOUT, vi.DSHORAOUT, vi.DSVOOOUT, vi.DSCIAOUT, ISNULL(vi.NPAX, 0) AS NPAX, vm.dsNomePax
    FROM vendames vm
         JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
         JOIN servicos s ON s.IdServico = vi.IDSERVICO
    WHERE vm.nSituacao <> 3 AND vm.IdPacote = @idEvento AND s.dsCateg = 'T'
    ORDER BY vi.DDATAIN, vi.DSHORAIN, vm.idVenda
END
GO
-- Emissive refunds to bill to clients (first column the refund's id): cancelled and due in the
-- periods, of the client, issuer and unit (0: all); @Situacao 0: not yet invoiced, else invoiced;
-- @nrfatura above 0: those of that invoice. valorcliente is what the client gets back.
CREATE PROCEDURE fechamento_cliente_reembolsos_resumido
    @EmissaoInicial DATETIME,
    @EmissaoFinal DATETIME,
    @VctoInicial DATETIME,
    @VctoFinal DATETIME,
    @Cliente INT,
    @Emissor INT,
    @Filial INT,
    @Situacao INT,
    @PorPrestador INT = 0,
    @bsp INT = 2,
    @nrfatura INT = 0
AS
BEGIN
    SELECT re.idReembolsosEmissivo, re.idVenda, vm.idCliente, cli.dsRazao AS cliente, re.dtCancelamento, re.dtVencimento,
           ISNULL(re.valorDevolver, 0) AS valorcliente, ISNULL(re.totalMulta, 0) AS totalMulta, re.idfatcliente, re.FaturaTemporaria
    FROM reembolsos_emissivo re
         JOIN vendames vm ON vm.idVenda = re.idVenda
         LEFT JOIN pessoas cli ON cli.idPessoa = vm.idCliente
    WHERE (@nrfatura > 0 AND re.idfatcliente = @nrfatura)
       OR (@nrfatura = 0
           AND re.dtCancelamento >= @EmissaoInicial AND re.dtCancelamento < DATEADD(DAY, 1, @EmissaoFinal)
           AND re.dtVencimento >= @VctoInicial AND re.dtVencimento < DATEADD(DAY, 1, @VctoFinal)
           AND (@Cliente = 0 OR vm.idCliente = @Cliente)
           AND (@Emissor = 0 OR vm.idEmissor = @Emissor)
           AND (@Filial = 0 OR vm.idEmpresa = @Filial)
           AND ((@Situacao = 0 AND re.idfatcliente IS NULL) OR (@Situacao <> 0 AND re.idfatcliente IS NOT NULL)))
    ORDER BY re.dtCancelamento, re.idReembolsosEmissivo
END
GO
-- Other refunds to bill to clients (first column the refund's id), as above; saldo is the amount
-- (a debit, dsoperacao D, counts against the client).
CREATE PROCEDURE fechamento_cliente_reembolsos_outros
    @EmissaoInicial DATETIME,
    @EmissaoFinal DATETIME,
    @VctoInicial DATETIME,
    @VctoFinal DATETIME,
    @Cliente INT,
    @Emissor INT,
    @Filial INT,
    @Situacao INT,
    @PorPrestador INT = 0,
    @bsp INT = 2,
    @nrfatura INT = 0
AS
BEGIN
    SELECT r.idoutrosreembolsos, r.idcliente, cli.dsRazao AS cliente, r.ddata, r.dsobservacao,
           CASE WHEN r.dsoperacao = 'D' THEN -ISNULL(r.nvalor, 0) ELSE ISNULL(r.nvalor, 0) END AS saldo, r.idfatcliente, r.FaturaTemporaria
    FROM reembolsos_outros r LEFT JOIN pessoas cli ON cli.idPessoa = r.idcliente
    WHERE (@nrfatura > 0 AND r.idfatcliente = @nrfatura)
       OR (@nrfatura = 0
           AND r.ddata >= @EmissaoInicial AND r.ddata < DATEADD(DAY, 1, @EmissaoFinal)
           AND (@Cliente = 0 OR r.idcliente = @Cliente)
           AND (@Filial = 0 OR r.idempresa = @Filial)
           AND ((@Situacao = 0 AND r.idfatcliente IS NULL) OR (@Situacao <> 0 AND r.idfatcliente IS NOT NULL)))
    ORDER BY r.ddata, r.idoutrosreembolsos
END
GO
