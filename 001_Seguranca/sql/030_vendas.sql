-- Sales and refunds: the sale header (vendames), its items (vendaitens), passengers
-- (vendapax) and payments (cartoesdavenda), the people, currencies and services they name, the
-- refunds, the settings and sequences the sale processing reads, and the procedures it EXECs.
-- vendames, VendaItens, pessoas, Moedas and Servicos are created, with all their columns, in
-- 020_catalogo.sql.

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
    nCambioBaixado DECIMAL(18,6) NULL,
    vlpagocob DECIMAL(18,2) NULL,
    vlpagocomissaocob DECIMAL(18,2) NULL,
    vlparcialcob DECIMAL(18,2) NULL,
    dtPagamento DATETIME NULL,
    dDataConferencia DATETIME NULL,
    idContaFatura INT NULL,
    idContaFaturaComissao INT NULL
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
    idcontareembolsos INT NULL,
    contrato NVARCHAR(50) NULL,
    pagamentoId NVARCHAR(100) NULL,
    idpagamento INT NULL,
    statusContrato NVARCHAR(50) NULL,
    dtHora DATETIME NULL
)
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
    dsGerarContasPagoDinheiro INT NULL,
    nCaixa INT NULL,
    nJurosRec INT NULL,
    nJurosPag INT NULL,
    nDescRece INT NULL,
    nDescConce INT NULL,
    nTaxasCC INT NULL,
    nContaJurosProvisao INT NULL,
    ncontaJurosProvisaoCredito INT NULL,
    nContaCreditoProvisao INT NULL,
    nContaDebitoProvisao INT NULL,
    nDescConceVendas INT NULL,
    nCheques INT NULL,
    nImpostos INT NULL,
    nCartaoCC INT NULL,
    nBrindes INT NULL,
    nPromotor INT NULL,
    nComPromotor INT NULL,
    nComComercial INT NULL,
    nEmissor INT NULL,
    nComEmissor INT NULL,
    nEmissorExterno INT NULL,
    nComEmissorExterno INT NULL,
    nBonus INT NULL,
    nComissaoBonus INT NULL,
    nCartaoTerc INT NULL,
    nVendaVista INT NULL,
    nVendaPrazo INT NULL,
    nVendaCC INT NULL,
    nVendaTax INT NULL,
    nVendaTar INT NULL,
    nAdicDespesaEmissor INT NULL,
    nDifCambiodaVenda INT NULL,
    nContaOutrosAdic INT NULL,
    nAdicDespesaGeral INT NULL,
    nContaIva INT NULL,
    nContaIss INT NULL,
    nDespesaEstac INT NULL,
    nDespesaGuia INT NULL,
    nreembolsoRecep INT NULL,
    nReembolso INT NULL,
    nContaProvisaoDebitoRecepTodas INT NULL,
    nContaProvisaoCreditoRecepTodas INT NULL,
    nContaProvisaoDebitoRecep INT NULL,
    nContaProvisaoCreditoRecep INT NULL,
    idcancelamento INT NULL,
    contaReceitaReceptivo INT NULL,
    contaFornecedorReceptivo INT NULL,
    tituloTransfer INT NULL,
    tituloEstacionamento INT NULL,
    tituloGuia INT NULL,
    tituloResgate INT NULL,
    tituloParada INT NULL,
    categoriaTransporte INT NULL,
    categoriaEstacionamento INT NULL,
    categoriaGuia INT NULL
)
GO
CREATE TABLE usuariopermissoes (
    idusuariopermissao INT IDENTITY(1,1) PRIMARY KEY,
    idusuario INT NOT NULL,
    concededescontos INT NULL,
    contabilizavenda INT NULL,
    ncontaadicionais INT NULL,
    tipovenda NVARCHAR(100) NULL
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
    nValor DECIMAL(18,2) NULL,
    IdLancamento INT NULL,
    nValorMoeda DECIMAL(18,2) NULL,
    VlPago DECIMAL(18,2) NULL DEFAULT 0,
    nDias INT NULL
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
    vlfatura DECIMAL(18,2) NULL,
    idtptitulo INT NULL,
    flenviado BIT NOT NULL DEFAULT 0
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
    flinterno NVARCHAR(30) NULL,
    dsstatusservico NVARCHAR(100) NULL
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
    INSERT INTO vendames (idVenda, dDataEmissao, nSituacao, dsIncluiu, idUsuario, idEmissor, idCliente,
           dDataContabil, dsObservacoes1, dsObservacoes2, dsObservacoes3, nTotaldaVenda, nPagoDinheiro, nPagoChequesPre, nPagoCreditoLoja,
           nPagoFinanceira, nPagoCartaoLoja, nPagoCartaoCccf, nparcelasCredLoja, nContaRecDinheiro, idPromotor, idEmpresa, idfinanceira,
           nPerImposto, nValorImposto, nNotaFiscal, nTotalTaxasCCEmpresa, dsCobrarTaxaCliente, dsObsCredito, idCentroCusto, IdPacote,
           dVencimentoRepasse, dVencimentoUnico, idbanco, nCambio, idMoeda, idCartaoTerceiro, nParcelasCartaoTerceiro, nValorRepasse,
           nCambioDinheiro, nPagoDinheiroMoeda, idComercial, nTotalAntecCCEmpresa, nCambioCartao, nPerAntecVenda, nPagoCartaoLojaMo, nValorIRRF,
           nFileCliente, idTipoReserva, idTipoTurismo, idIdioma, idHotel, dDataChegada, dDataSaida, dsHoraChegada,
           dsHoraSaida, nAdt, nChd, nColo, nMidade, dsNomePax, idTransporteChegada, idLocalChegada,
           idLocalSaida, idTransporteSaida, nSistema, dsTransporteChegada, dsTransporteSaida)
    SELECT @novaVenda, CAST(GETDATE() AS DATE), 1, @dsIncluiu, @idUsuario,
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
