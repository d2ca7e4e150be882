-- Financial tables: cash-flow
-- reconciliation, payments and their distribution, pass-on percentages, imports of tickets and
-- card statements, traveller invoice data, NF-e batches, affiliates' tickets, linked devices
-- and vehicle costs. Columns are those that the classes and their callers read and write.
-- The columns that the same SQL reads in tables that other files define (people, sales, items,
-- accounts, entries, payments ...) are in those tables' CREATE TABLE.

-- Bank statements imported for reconciliation, their lines and the lines' split by unit.
CREATE TABLE FluxoCaixaConciliacao (
    idFluxoCaixaConciliacao INT IDENTITY(1,1) PRIMARY KEY,
    banco NVARCHAR(100) NULL,
    saldoInicial DECIMAL(18,2) NULL,
    creditoTotal DECIMAL(18,2) NULL,
    debitoTotal DECIMAL(18,2) NULL,
    saldoTotal DECIMAL(18,2) NULL,
    dtInicial DATETIME NULL,
    dtFinal DATETIME NULL,
    arquivo NVARCHAR(255) NULL,
    excluido BIT NOT NULL DEFAULT 0
)
GO
CREATE TABLE FluxoCaixaConciliacaoDetalhes (
    idFluxoCaixaConciliacaoDetalhes INT IDENTITY(1,1) PRIMARY KEY,
    idFluxoCaixaConciliacao INT NOT NULL,
    data DATETIME NULL,
    descricao NVARCHAR(200) NULL,
    documento NVARCHAR(50) NULL,
    creditodebito DECIMAL(18,2) NULL,
    saldoParcial DECIMAL(18,2) NULL,
    conciliado BIT NOT NULL DEFAULT 0
)
GO
CREATE TABLE FluxoCaixaConciliacaoRateios (
    idFluxoCaixaConciliacaoRateios INT IDENTITY(1,1) PRIMARY KEY,
    idFluxoCaixaConciliacaoDetalhes INT NOT NULL,
    data DATETIME NULL,
    idunidade INT NULL,
    valorPercentual DECIMAL(9,4) NULL,
    valor DECIMAL(18,2) NULL
)
GO

-- A card payment of a sale (CartoesDaVenda.IdLancamento) split over the sale's items.
CREATE TABLE PagamentosDistribuidos (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Pagamento INT NOT NULL,
    Venda INT NOT NULL,
    Item INT NOT NULL,
    Valor DECIMAL(18,2) NOT NULL
)
GO
-- Payment links (Pix and card) of PagSeguro, Pagar.me and Cielo, tied to a sale.
CREATE TABLE pagamentosPixPagSeguro (
    id INT IDENTITY(1,1) PRIMARY KEY,
    tipoPagamento NVARCHAR(20) NULL,
    ambientePagamento NVARCHAR(20) NULL,
    reference NVARCHAR(100) NULL,
    status NVARCHAR(30) NULL,
    idUsuario INT NULL,
    idLancamento INT NULL,
    valorPagamento DECIMAL(18,2) NULL,
    valorBase DECIMAL(18,2) NULL,
    perDescontoPix DECIMAL(9,4) NULL,
    referenceQrCode NVARCHAR(500) NULL,
    dataCriacao DATETIME NULL,
    IP NVARCHAR(50) NULL,
    localizacao NVARCHAR(200) NULL,
    geolocalizacao NVARCHAR(200) NULL,
    horaAceite DATETIME NULL,
    nomeCliente NVARCHAR(150) NULL,
    cpf NVARCHAR(20) NULL,
    idVenda INT NULL,
    idCliente INT NULL,
    maxParcelasCC INT NULL,
    maxParcelasSJurosCC INT NULL,
    Link NVARCHAR(500) NULL,
    dtValidadeLink DATETIME NULL,
    dsEmail NVARCHAR(150) NULL,
    nacionalidade NVARCHAR(50) NULL
)
GO
-- Telesales payments per consultant (usuarios.idusuario).
CREATE TABLE pagamentotelevendas (
    idpagamentotelevendas INT IDENTITY(1,1) PRIMARY KEY,
    idconsultor INT NOT NULL,
    idvenda INT NULL,
    dscliente NVARCHAR(150) NULL,
    vltransacao DECIMAL(18,2) NULL,
    dsstatus NVARCHAR(20) NULL,
    dttransacao DATETIME NULL
)
GO
-- Log of each call to Pagar.me and of its webhook.
CREATE TABLE PagarMeLog (
    id INT IDENTITY(1,1) PRIMARY KEY,
    Reference NVARCHAR(100) NULL,
    [DataInclusão] DATETIME NULL,
    Json NVARCHAR(MAX) NULL,
    Operacao NVARCHAR(50) NULL
)
GO
-- Payments of a booking.
CREATE TABLE reservapagamentos (
    idreservapagamento INT IDENTITY(1,1) PRIMARY KEY,
    idreserva INT NOT NULL,
    dsformapagamento NVARCHAR(50) NULL,
    nvalor DECIMAL(18,2) NULL,
    dtpagamento DATETIME NULL
)
GO
-- Batches of accounts paid through MultiPag (api_PagamentosMultiPag).
CREATE TABLE MultiPagLotes (
    idMultiPagLote INT IDENTITY(1,1) PRIMARY KEY,
    idLote INT NOT NULL,
    idconta INT NOT NULL,
    idBancoPagante INT NULL,
    dsFormaPagamento NVARCHAR(20) NULL,
    dsCodigoBarras NVARCHAR(60) NULL
)
GO

-- Pass-on percentages; a key of 0 matches any client, state or provider.
CREATE TABLE PerRepasse (
    idparamcliente INT IDENTITY(1,1) PRIMARY KEY,
    idcliente INT NOT NULL DEFAULT 0,
    idempresa INT NOT NULL DEFAULT 0,
    idfornecedor INT NOT NULL DEFAULT 0,
    idservico INT NOT NULL DEFAULT 0,
    idprestador INT NOT NULL DEFAULT 0,
    IdEstado INT NULL DEFAULT 0,
    perrepasse DECIMAL(9,4) NULL,
    over_repasse DECIMAL(9,4) NULL,
    indice_repasse DECIMAL(9,4) NULL,
    pertaxadu DECIMAL(9,4) NULL,
    taxaduate DECIMAL(18,2) NULL,
    temtaxadu NVARCHAR(1) NULL
)
GO
CREATE TABLE Empresas (
    idempresa INT IDENTITY(1,1) PRIMARY KEY,
    dsRazao NVARCHAR(150) NOT NULL
)
GO
-- The general settings under the name that cPerRepasse's SQL gives them.
CREATE VIEW parametro AS SELECT idparametro, nmparametro, vlparametro FROM parametros
GO

-- Air tickets imported from a supplier's file, and card/bank statements imported.
CREATE TABLE importacaobilhetes (
    idimportacao INT IDENTITY(1,1) PRIMARY KEY,
    idusuario INT NULL,
    idFornecedor INT NULL,
    arquivo NVARCHAR(255) NULL,
    loc NVARCHAR(20) NULL,
    data DATETIME NULL,
    tarifacc DECIMAL(18,2) NULL,
    tarifainv DECIMAL(18,2) NULL,
    taxasembarque DECIMAL(18,2) NULL,
    taxadu DECIMAL(18,2) NULL,
    taxaadm DECIMAL(18,2) NULL,
    comissoes DECIMAL(18,2) NULL,
    incentivos DECIMAL(18,2) NULL,
    valornet DECIMAL(18,2) NULL,
    observacoes NVARCHAR(500) NULL,
    dsbilhete NVARCHAR(30) NULL,
    dtemissao DATETIME NULL,
    dtinicial NVARCHAR(20) NULL,
    dtfinal NVARCHAR(20) NULL,
    dtocorrencia DATETIME NULL,
    documento NVARCHAR(50) NULL,
    repasseterceiros DECIMAL(18,2) NULL,
    basecomissao NVARCHAR(20) NULL,
    dsFatura NVARCHAR(50) NULL,
    dsfaturaconferencia NVARCHAR(50) NULL,
    outrastaxas DECIMAL(18,2) NULL,
    dssigla NVARCHAR(10) NULL,
    utilizado NVARCHAR(1) NULL,
    TrocarFornecedorInter INT NULL,
    idvenda INT NULL,
    idseqitens INT NULL,
    nomepax NVARCHAR(150) NULL,
    npax INT NULL,
    locportal NVARCHAR(20) NULL
)
GO
CREATE TABLE importacaoCartoes (
    idImportacao INT IDENTITY(1,1) PRIMARY KEY,
    idUsuario INT NULL,
    idOperadora INT NULL,
    nmarquivo NVARCHAR(255) NULL,
    layoutArquivo NVARCHAR(30) NULL,
    descricao NVARCHAR(200) NULL,
    nrAutorizacao NVARCHAR(20) NULL,
    nrCartao NVARCHAR(30) NULL,
    dtPagamento NVARCHAR(10) NULL,
    dtVencimento NVARCHAR(10) NULL,
    dtVenda NVARCHAR(10) NULL,
    vlBruto DECIMAL(18,2) NULL,
    vltaxas DECIMAL(18,2) NULL,
    valor DECIMAL(18,2) NULL,
    vlMora DECIMAL(18,2) NULL,
    NumParcela INT NULL,
    Bandeira NVARCHAR(30) NULL,
    nrDocumento NVARCHAR(30) NULL,
    SeuNumero NVARCHAR(30) NULL,
    NossoNumero NVARCHAR(30) NULL,
    dssacado NVARCHAR(150) NULL,
    nImportadorVenda NVARCHAR(30) NULL,
    Localizador NVARCHAR(30) NULL,
    nomepax NVARCHAR(150) NULL,
    loc NVARCHAR(20) NULL,
    nrFatura INT NULL
)
GO

-- Invoice data of each traveller, NF-e batches, affiliates' tickets, linked devices.
CREATE TABLE VendaPax_NotaFiscal (
    id INT IDENTITY(1,1) PRIMARY KEY,
    idvendapax INT NOT NULL,
    valorpagamento DECIMAL(18,2) NULL,
    cep NVARCHAR(10) NULL,
    estado NVARCHAR(2) NULL,
    cidade NVARCHAR(100) NULL,
    bairro NVARCHAR(100) NULL,
    endereco NVARCHAR(200) NULL,
    numero NVARCHAR(20) NULL,
    idibge NVARCHAR(10) NULL,
    complemento NVARCHAR(100) NULL
)
GO
CREATE TABLE LotesNfes (
    id INT IDENTITY(1,1) PRIMARY KEY,
    Empresa NVARCHAR(50) NOT NULL,
    Lote NVARCHAR(50) NULL,
    Status NVARCHAR(30) NULL,
    DataEnvio DATETIME NULL
)
GO
CREATE TABLE IngressosAfiliados (
    id INT IDENTITY(1,1) PRIMARY KEY,
    idVenda INT NULL,
    IDITEM INT NULL,
    Localizador NVARCHAR(50) NULL,
    UrlPDF NVARCHAR(500) NULL,
    DataEmissao DATETIME NULL
)
GO
CREATE TABLE DispositivoVinculado (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    IdVenda INT NULL,
    DataEmissao DATETIME NULL,
    Json NVARCHAR(MAX) NULL,
    plataforma NVARCHAR(50) NULL
)
GO
-- Vehicle costs (fuel) of an account, split by vehicle (a person).
CREATE TABLE contasVeiculos (
    idContaVeiculo INT IDENTITY(1,1) PRIMARY KEY,
    idConta INT NULL,
    idtitulo NVARCHAR(20) NULL,
    idVeiculoPessoa INT NOT NULL,
    qtdeLitros DECIMAL(18,3) NULL,
    quilometragem INT NULL,
    valor DECIMAL(18,2) NULL
)
GO

-- Supplier checks: the amounts of a sale item's passengers conferred against a supplier's
-- invoice (dsfaturaconferencia), until a grouped settlement (idfatagrupada) pays them.
CREATE TABLE conferenciapax (
    idconferencia INT IDENTITY(1,1) PRIMARY KEY,
    idvenda INT NOT NULL,
    idseqitens INT NOT NULL,
    idvendapax INT NULL,
    nvalor DECIMAL(18,2) NULL,
    dsfaturaconferencia NVARCHAR(50) NULL,
    idfatagrupada INT NULL
)
GO

-- MultiPag: the open payables of a batch, with the beneficiary's bank data, for the payment
-- date given.
CREATE PROCEDURE api_PagamentosMultiPag
    @idLote INT,
    @DataPagamento DATETIME
AS
BEGIN
    SELECT c.idconta AS id_briverix,
           l.idBancoPagante AS id_banco_pagante,
           c.vltitulo - ISNULL((SELECT SUM(pg.nvalor) FROM Pagamentos pg WHERE pg.idconta = c.idconta), 0) AS amount,
           c.nrfatura AS id_fatura,
           c.dtvencimento AS due_date,
           @DataPagamento AS payment_date,
           m.dssigla AS id_moeda,
           l.dsFormaPagamento AS payment_method,
           c.idtptitulo AS id_categoria,
           t.dstipotitulo + ' ' + CONVERT(NVARCHAR(20), c.idtitulo) AS description,
           p.dsRazao AS name,
           p.dscpfcnpj AS tax_id,
           p.ChavePix AS prix_key,
           p.dsTipoChavePix AS pix_key_type,
           p.dsBancoDeposito AS bank_code,
           p.dsAgenciaDeposito AS branch,
           p.nAgenciaDepositoDig AS branch_digit,
           p.dsContaDeposito AS account,
           p.nContaDepositoDig AS account_digit,
           p.dsTipoContaOperacao AS account_type,
           l.dsCodigoBarras AS barcode
    FROM MultiPagLotes l
    JOIN contas c ON c.idconta = l.idconta
    JOIN pessoas p ON p.idPessoa = c.idcreddev
    LEFT JOIN Moedas m ON m.IdMoeda = c.idmoeda
    LEFT JOIN tipotitulo t ON t.idtipotitulo = c.idtptitulo
    WHERE l.idLote = @idLote AND c.tpconta = 2 AND c.naberfech = 0
    ORDER BY c.idconta
END
GO
