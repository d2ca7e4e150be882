-- Accounts payable/receivable, accounting entries, the chart of accounts, grouped settlements
-- (cContas, cLancamentos, cFatAgrupadaContas and the classes they use), their views and procedures.

-- Chart of accounts: idcontacontabil is the reduced code, dscodcontabil the accounting code.
-- dstipo: 'A' asset/cash (efetivo), 'R' result (expense/revenue); flexterno 1: entries carry a person.
CREATE TABLE contascontabeis (
    idcontacontabil INT IDENTITY(1,1) PRIMARY KEY,
    dscodcontabil NVARCHAR(30) NULL,
    nmcontacontabil NVARCHAR(150) NULL,
    idmoeda INT NULL,
    flexterno INT NULL DEFAULT 0,
    dstipo NVARCHAR(1) NULL,
    idnivel INT NULL
)
GO
-- Categories of accounts and persons (CLI client, USUVI/USUVE internal/external seller, ...).
CREATE TABLE tipocategoria (
    idtpcategoria INT IDENTITY(1,1) PRIMARY KEY,
    siglatpcategoria NVARCHAR(20) NULL,
    dstpcategoria NVARCHAR(100) NULL,
    idcontacontabil INT NULL,
    idtipotitulo INT NULL
)
GO
-- The categories the account generators post to by their fixed ids (their ledger accounts are set per installation).
SET IDENTITY_INSERT tipocategoria ON
INSERT INTO tipocategoria (idtpcategoria, siglatpcategoria, dstpcategoria) VALUES (1, 'CLI', 'CLIENTES')
INSERT INTO tipocategoria (idtpcategoria, siglatpcategoria, dstpcategoria) VALUES (5, 'PRE', 'PRE-PAGAMENTO A FORNECEDORES')
INSERT INTO tipocategoria (idtpcategoria, siglatpcategoria, dstpcategoria) VALUES (6, 'FOR', 'FORNECEDORES DIVERSOS')
INSERT INTO tipocategoria (idtpcategoria, siglatpcategoria, dstpcategoria) VALUES (8, 'FORITEM', 'FORNECEDORES DOS ITENS')
INSERT INTO tipocategoria (idtpcategoria, siglatpcategoria, dstpcategoria) VALUES (11, 'PRO', 'PROMOTORES')
SET IDENTITY_INSERT tipocategoria OFF
GO
CREATE TABLE tipotitulo (
    idtipotitulo INT IDENTITY(1,1) PRIMARY KEY,
    dstipotitulo NVARCHAR(100) NULL,
    idadmcc INT NULL
)
GO
CREATE TABLE tipotituloservico (
    idtipotituloservico INT IDENTITY(1,1) PRIMARY KEY,
    idservico INT NOT NULL,
    idtipotitulo INT NOT NULL
)
GO
-- Card administrators / payment carriers.
CREATE TABLE admcc (
    idadmcc INT IDENTITY(1,1) PRIMARY KEY,
    dsnome NVARCHAR(100) NULL
)
GO
CREATE TABLE bancos (
    idbanco INT IDENTITY(1,1) PRIMARY KEY,
    dsbanco NVARCHAR(100) NULL,
    idunidade INT NULL,
    idcontacontabil INT NULL
)
GO
CREATE TABLE centroCusto (
    IdCentroCusto INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(100) NULL
)
GO
CREATE TABLE agrupamentopagamento (
    idAgrupamentoPagamento INT IDENTITY(1,1) PRIMARY KEY,
    dsAgrupamento NVARCHAR(100) NULL,
    tpCategoria NVARCHAR(20) NULL,
    flconferenciaautomatica INT NULL
)
GO
CREATE TABLE parametroscontabeis_financeira (
    idparametrofinanceiro INT IDENTITY(1,1) PRIMARY KEY,
    idempresa INT NULL,
    idpessoa INT NULL,
    idadmcc INT NULL,
    dsGeraValorLiquido NVARCHAR(1) NULL,
    nContaDebitoProvisao INT NULL,
    nContaCreditoProvisao INT NULL,
    nContaDebitoJuros INT NULL,
    nContaCreditoJuros INT NULL,
    flcontabiliza INT NULL
)
GO
-- Closings of the movement of a ledger account: closed up to dtfechamento (idexterno 0: for everyone).
CREATE TABLE caixa (
    idcaixa INT IDENTITY(1,1) PRIMARY KEY,
    idcontacontabil INT NOT NULL,
    idexterno INT NULL DEFAULT 0,
    dtfechamento DATETIME NOT NULL
)
GO
-- Accounts payable (tpconta 2) and receivable (tpconta 1). naberfech: 0 open, 1 closed, 2 conferred.
CREATE TABLE contas (
    idconta INT IDENTITY(1,1) PRIMARY KEY,
    idtitulo INT NULL,
    idparcela INT NULL,
    nrparcelas INT NULL,
    idsequenciaparcela INT NULL,
    idvenda INT NULL,
    idseqitens INT NULL,
    idcartoesdavenda INT NULL,
    idVencimentoParcela INT NULL,
    idReembolsoEmissivo INT NULL,
    idreembolsosreceptivos INT NULL,
    idFatComissao INT NULL,
    idescala INT NULL,
    tpconta INT NULL,
    idtptitulo INT NULL,
    idcategoria INT NULL,
    tpcategoria INT NULL,
    idcreddev INT NULL,
    idpartida INT NULL,
    idcontrapartida INT NULL,
    idbanco INT NULL,
    idmoeda INT NULL,
    idservico INT NULL,
    idunidade INT NULL,
    idempresa INT NULL,
    idcentrocusto INT NULL,
    dsnfautorizacao NVARCHAR(100) NULL,
    dsobservacao NVARCHAR(500) NULL,
    dsoperacao NVARCHAR(50) NULL,
    dtemissao DATETIME NULL,
    dtvencimento DATETIME NULL,
    dtcompetencia DATETIME NULL,
    dtconferencia DATETIME NULL,
    dtpagamento DATETIME NULL,
    vltitulo DECIMAL(18,2) NULL,
    vltitulomo DECIMAL(18,2) NULL,
    vlfatura DECIMAL(18,2) NULL,
    vlfaturamo DECIMAL(18,2) NULL,
    vlpagamento DECIMAL(18,2) NULL,
    vlliquidoArq DECIMAL(18,2) NULL,
    vltaxacobranca DECIMAL(18,2) NULL,
    naberfech INT NULL DEFAULT 0,
    nrfatura INT NULL,
    dsfaturapessoa NVARCHAR(50) NULL,
    idUsuarioConferiu INT NULL,
    faturatemporaria NVARCHAR(50) NULL,
    flprovisao INT NULL,
    flbaixaparcela INT NULL DEFAULT 0,
    nsituacaovenda INT NULL DEFAULT 0,
    DataIn DATETIME NULL,
    DataOut DATETIME NULL,
    PaxPrincipal NVARCHAR(200) NULL,
    PrestadorServico NVARCHAR(200) NULL,
    contabsp INT NULL,
    nboleto NVARCHAR(50) NULL,
    dsnumeroboleto NVARCHAR(50) NULL,
    SeuNumero NVARCHAR(50) NULL,
    NossoNumero NVARCHAR(50) NULL,
    dsconta NVARCHAR(100) NULL,
    vlsaldo DECIMAL(18,2) NULL,
    nrbanco NVARCHAR(10) NULL,
    nragencia NVARCHAR(10) NULL,
    nrconta NVARCHAR(20) NULL
)
GO
-- Accounting entries: one row per leg; dsoperacao 'D' debit / 'C' credit on idreduzido (account)
-- with idexterno (person); idreduzidocpartida and idlancamentocpartida point at the other leg.
CREATE TABLE lancamentos (
    idlancamento INT IDENTITY(1,1) PRIMARY KEY,
    idunidade INT NULL,
    idempresa INT NULL,
    dtmovimento DATETIME NULL,
    dtcompetencia DATETIME NULL,
    dtvencimento DATETIME NULL,
    dtpagamento DATETIME NULL,
    dscomplemento NVARCHAR(200) NULL,
    dscomplementoII NVARCHAR(200) NULL,
    vlvalor DECIMAL(18,2) NULL,
    vlvalormo DECIMAL(18,2) NULL,
    vlvalormoeda DECIMAL(18,2) NULL,
    vlcambio DECIMAL(18,6) NULL,
    dsoperacao NVARCHAR(1) NULL,
    idcentrocusto INT NULL,
    idcontacontabil NVARCHAR(30) NULL,
    idreduzido INT NULL,
    idexterno INT NULL,
    idhistorico INT NULL,
    idlancamentocpartida INT NULL,
    idreduzidocpartida INT NULL,
    idreduzidocpartidaAuxiliar INT NULL,
    idexternocpartida INT NULL,
    idcontacontabilcpartida NVARCHAR(30) NULL,
    idunidadecpartida INT NULL,
    dssistemagerou NVARCHAR(1) NULL,
    idservico INT NULL,
    idpacote INT NULL,
    idvenda INT NULL,
    iditem INT NULL,
    idlancamentodavenda INT NULL,
    idmoeda INT NULL,
    dsoperacaocontas NVARCHAR(50) NULL,
    idescala INT NULL,
    idcartoesdavenda INT NULL,
    idconta INT NULL,
    idtitulo INT NULL,
    nrparcela INT NULL,
    idpagamento INT NULL,
    idpagamentopax INT NULL,
    idfatagrupada INT NULL,
    idlancorigem INT NULL,
    idreembolsopago INT NULL,
    idreembolsorecebido INT NULL,
    idreembolsolucro INT NULL,
    nClassificacaoUsuario INT NULL,
    flrateio INT NULL,
    vloutrosrateios DECIMAL(18,2) NULL,
    flstatusconfirmacao INT NULL,
    idusuario INT NULL,
    dtinclusao DATETIME NULL DEFAULT GETDATE(),
    idFluxoCaixaConciliacaoDetalhes INT NULL
)
GO
-- Payments (settlements) of the accounts: nvalor in local currency, nvalormo in the account's,
-- nconta the ledger account paid from/into, idfatagrupada the grouped settlement it belongs to.
CREATE TABLE pagamentos (
    idpagamento INT IDENTITY(1,1) PRIMARY KEY,
    idconta INT NULL,
    nconta INT NULL,
    nvalor DECIMAL(18,2) NULL,
    nvalormo DECIMAL(18,2) NULL,
    ncambio DECIMAL(18,6) NULL,
    idmoeda INT NULL,
    ddata DATETIME NULL,
    idfatagrupada INT NULL,
    dsobs NVARCHAR(300) NULL,
    operacao NVARCHAR(50) NULL,
    dsbaixapartot NVARCHAR(1) NULL,
    dthora NVARCHAR(30) NULL,
    ddatahorabaixa NVARCHAR(30) NULL,
    idusuario INT NULL,
    ntaxacambio DECIMAL(18,6) NULL,
    njurosdesc DECIMAL(18,2) NULL
)
GO
-- Payments to the supplier of each passenger of a sale item (settlements of product suppliers).
CREATE TABLE PagamentosPax (
    idPagamentoPax INT IDENTITY(1,1) PRIMARY KEY,
    IdVenda INT NULL,
    IdSeqItens INT NULL,
    IdSeqPax INT NULL,
    idVendaPax INT NULL,
    IdFatAgrupada INT NULL,
    IdFatAgrupadaComissao INT NULL,
    idPagamento INT NULL,
    idContaFatura INT NULL,
    dDataPagamento DATETIME NULL,
    nValor DECIMAL(18,2) NULL,
    nValorMo DECIMAL(18,2) NULL,
    Apagar DECIMAL(18,2) NULL,
    ApagarOriginal DECIMAL(18,2) NULL,
    MoedaCobranca INT NULL,
    utilcambiocomprado INT NULL,
    nCambio DECIMAL(18,6) NULL,
    valorcambio DECIMAL(18,6) NULL,
    ValorNetCambeado DECIMAL(18,2) NULL,
    nDiferencaCambio DECIMAL(18,2) NULL,
    dsFaturaConferencia NVARCHAR(50) NULL,
    nBaixaParcial INT NULL
)
GO
-- Audit of changes to entries (the *_ant columns keep the values before the change).
CREATE TABLE lancamentohistorico (
    idlancamentohistorico INT IDENTITY(1,1) PRIMARY KEY,
    idlancamento INT NULL,
    operacao NVARCHAR(20) NULL,
    idunidade INT NULL, idempresa INT NULL, dtmovimento DATETIME NULL, dtcompetencia DATETIME NULL,
    dscomplemento NVARCHAR(200) NULL, dscomplementoII NVARCHAR(200) NULL, vlvalor DECIMAL(18,2) NULL,
    idcentrocusto INT NULL, idcontacontabil NVARCHAR(30) NULL, idhistorico INT NULL, idreduzido INT NULL,
    idexterno INT NULL, dsoperacao NVARCHAR(1) NULL, idlancamentocpartida INT NULL, idreduzidocpartida INT NULL,
    idexternocpartida INT NULL, idcontacontabilcpartida NVARCHAR(30) NULL, idunidadecpartida INT NULL,
    idservico INT NULL, dssistemagerou NVARCHAR(1) NULL, ipinterno NVARCHAR(50) NULL, ipexterno NVARCHAR(50) NULL,
    idusuario INT NULL, dtinclusao DATETIME NULL,
    idunidade_ant INT NULL, dtmovimento_ant DATETIME NULL, dtcompetencia_ant DATETIME NULL,
    dscomplemento_ant NVARCHAR(200) NULL, dscomplementoII_ant NVARCHAR(200) NULL, vlvalor_ant DECIMAL(18,2) NULL,
    idcentrocusto_ant INT NULL, idreduzido_ant INT NULL, idexterno_ant INT NULL, idreduzidocpartida_ant INT NULL,
    idexternocpartida_ant INT NULL, idunidadecpartida_ant INT NULL, ipinterno_ant NVARCHAR(50) NULL,
    ipexterno_ant NVARCHAR(50) NULL, idusuario_ant INT NULL, dtinclusao_ant DATETIME NULL
)
GO
-- Copies of entries taken before their split among units is rebuilt.
CREATE TABLE lancamentos_logRateio (
    idlograteio INT IDENTITY(1,1) PRIMARY KEY,
    idlancamento INT NULL, idpagamento INT NULL, idconta INT NULL, idtitulo INT NULL, nrparcela INT NULL,
    idvenda INT NULL, idunidade INT NULL, idempresa INT NULL, dtmovimento DATETIME NULL, dtcompetencia DATETIME NULL,
    dscomplemento NVARCHAR(200) NULL, vlvalor DECIMAL(18,2) NULL, vloutrosrateios DECIMAL(18,2) NULL,
    dsoperacao NVARCHAR(1) NULL, idcontacontabil NVARCHAR(30) NULL, idreduzido INT NULL, idexterno INT NULL,
    dssistemagerou NVARCHAR(1) NULL, idmoeda INT NULL, flrateio INT NULL, idreduzidocpartida INT NULL,
    idusuario INT NULL, dtinclusao DATETIME NULL, idreduzidocpartidaAuxiliar INT NULL
)
GO
-- Standard entries: the debit and credit accounts (and persons) that a history posts to.
CREATE TABLE historicos (
    idhistorico INT IDENTITY(1,1) PRIMARY KEY,
    dshistorico NVARCHAR(150) NULL,
    contadebito INT NULL,
    contacredito INT NULL,
    extdebito INT NULL,
    extcredito INT NULL
)
GO
CREATE TABLE impostosContas (
    idimpostoconta INT IDENTITY(1,1) PRIMARY KEY,
    idtitulo INT NULL,
    vlimpostoIR DECIMAL(18,2) NULL,
    vlimpostoPIS DECIMAL(18,2) NULL,
    vlimpostoCOFINS DECIMAL(18,2) NULL,
    vlimpostoCS DECIMAL(18,2) NULL,
    vlimpostoINSS DECIMAL(18,2) NULL
)
GO
-- Split of an account among units (percent of its value).
CREATE TABLE RateiosContas (
    idrateio INT IDENTITY(1,1) PRIMARY KEY,
    idconta INT NOT NULL,
    idunidade INT NULL,
    vlPercentual DECIMAL(9,4) NULL
)
GO
-- Advance receipts consumed by later settlements (idLancamentoAntecipado: the advance entry).
CREATE TABLE RecebimentoAntecipado (
    idrecebimentoantecipado INT IDENTITY(1,1) PRIMARY KEY,
    idLancamentoAntecipado INT NULL,
    idconta INT NULL,
    nvalor DECIMAL(18,2) NULL
)
GO
-- Foreign-currency amounts used from entries (idlancamentocontabil).
CREATE TABLE PagamentosComMoeda (
    idpagamentocommoeda INT IDENTITY(1,1) PRIMARY KEY,
    idlancamentocontabil INT NULL,
    idpagamento INT NULL,
    vlvalorutilizado DECIMAL(18,2) NULL
)
GO
-- Instalments of each card/financed payment of a sale (CartoesDaVenda.IdLancamento).
CREATE TABLE CartoesDaVendaVencimento (
    idVencimentoCartao INT IDENTITY(1,1) PRIMARY KEY,
    idLancamento INT NOT NULL,
    nParcela INT NULL,
    dVencimento DATETIME NULL,
    nValorParcela DECIMAL(18,2) NULL,
    nValorParcelaMO DECIMAL(18,2) NULL,
    nrcheque NVARCHAR(30) NULL,
    idUsuario INT NULL
)
GO
CREATE TABLE dependentepessoa (
    iddependente INT IDENTITY(1,1) PRIMARY KEY,
    idpessoa INT NULL,
    dsnome NVARCHAR(150) NULL,
    dscpf NVARCHAR(20) NULL,
    dsemail NVARCHAR(150) NULL
)
GO
-- Travellers of receptive sales (flPrincipal 'SIM' for the lead traveller).
CREATE TABLE paxreceptivo (
    idPaxReceptivo INT IDENTITY(1,1) PRIMARY KEY,
    idVenda INT NOT NULL,
    nmPax NVARCHAR(150) NULL,
    tpPax NVARCHAR(10) NULL,
    flPrincipal NVARCHAR(3) NULL,
    dsDocumento NVARCHAR(30) NULL,
    dsTelefone NVARCHAR(30) NULL,
    dNascimento DATETIME NULL,
    email NVARCHAR(150) NULL,
    Nacionalidade NVARCHAR(50) NULL,
    flNecessidadeEspecial NVARCHAR(3) NULL,
    dsNecessidadeEspecial NVARCHAR(500) NULL
)
GO
CREATE TABLE reembolsosreceptivos (
    idreembolsosreceptivos INT IDENTITY(1,1) PRIMARY KEY,
    idvenda INT NULL,
    idconta INT NULL,
    tipovenda NVARCHAR(20) NULL,
    dtreembolso DATETIME NULL,
    nvalor DECIMAL(18,2) NULL
)
GO
-- Grouped settlements of accounts (one payment of many titles of a supplier or person).
CREATE TABLE FatAgrupadaContas (
    IDFATAGRUPADA INT IDENTITY(1,1) PRIMARY KEY,
    IDPESSOA INT NULL,
    CONTA1 INT NULL,
    DSFATURACONFERENCIA NVARCHAR(50) NULL,
    DTPAGAMENTO DATETIME NULL,
    VLTOTAL DECIMAL(18,2) NULL,
    VLTOTALMO DECIMAL(18,2) NULL,
    IDMOEDA INT NULL,
    VLCAMBIO DECIMAL(18,6) NULL,
    IDUSUARIO INT NULL,
    IDCONTAS NVARCHAR(4000) NULL,
    PAGOVALCONTA1 DECIMAL(18,2) NULL,
    CAMBIOCONTA1 DECIMAL(18,6) NULL,
    VALORNAMOEDA1 DECIMAL(18,2) NULL,
    CONTA2 INT NULL,
    PAGOVALCONTA2 DECIMAL(18,2) NULL,
    CAMBIOCONTA2 DECIMAL(18,6) NULL,
    VALORNAMOEDA2 DECIMAL(18,2) NULL,
    CONTA3 INT NULL,
    PAGOVALCONTA3 DECIMAL(18,2) NULL,
    CAMBIOCONTA3 DECIMAL(18,6) NULL,
    VALORNAMOEDA3 DECIMAL(18,2) NULL,
    CONTA4 INT NULL,
    PAGOVALCONTA4 DECIMAL(18,2) NULL,
    CAMBIOCONTA4 DECIMAL(18,6) NULL,
    VALORNAMOEDA4 DECIMAL(18,2) NULL,
    CONTA5 INT NULL,
    PAGOVALCONTA5 DECIMAL(18,2) NULL,
    CAMBIOCONTA5 DECIMAL(18,6) NULL,
    VALORNAMOEDA5 DECIMAL(18,2) NULL,
    CONTA6 INT NULL,
    PAGOVALCONTA6 DECIMAL(18,2) NULL,
    CAMBIOCONTA6 DECIMAL(18,6) NULL,
    VALORNAMOEDA6 DECIMAL(18,2) NULL
)
GO
-- Grouped settlements that were posted again (dadosinformados: what the user informed).
CREATE TABLE fatagrupadas_Rec (
    idfatagrupadarec INT IDENTITY(1,1) PRIMARY KEY,
    idfatagrupada INT NULL,
    dadosinformados NVARCHAR(4000) NULL
)
GO
-- Commissions generated by a commission invoice (idFatura) and the sales they cover.
CREATE TABLE comissoesgeradas (
    idcomissaogerada INT IDENTITY(1,1) PRIMARY KEY,
    idFatura INT NULL,
    idpessoa INT NULL,
    vlcomissao DECIMAL(18,2) NULL
)
GO
CREATE TABLE ComissoesGeradas_vendas (
    idcomissaogeradavenda INT IDENTITY(1,1) PRIMARY KEY,
    idFatura INT NULL,
    idvenda INT NULL
)
GO
-- The users' permissions under the name the commission check reads (cContas.getValidaComissaoEmissor).
CREATE VIEW usuariospermissoes AS
    SELECT * FROM usuariopermissoes
GO
-- The receivables as their old table name (cContas.buscaTitulo).
CREATE VIEW contasareceber AS
    SELECT * FROM contas WHERE tpconta = 1
GO
-- Each account with what was paid on it and its balance, in local currency and in its own.
CREATE VIEW vw_contas_saldo AS
    SELECT c.*,
           CAST(ISNULL((SELECT SUM(p.nvalor) FROM pagamentos p WHERE p.idconta = c.idconta), 0) AS DECIMAL(18,2)) AS vlpago,
           CAST(ISNULL((SELECT SUM(p.nvalormo) FROM pagamentos p WHERE p.idconta = c.idconta), 0) AS DECIMAL(18,2)) AS vlpagomo,
           CAST(ISNULL(c.vltitulo, 0) - ISNULL((SELECT SUM(p.nvalor) FROM pagamentos p WHERE p.idconta = c.idconta), 0) AS DECIMAL(18,2)) AS vlsaldoconta,
           CAST(ISNULL(c.vltitulomo, 0) - ISNULL((SELECT SUM(p.nvalormo) FROM pagamentos p WHERE p.idconta = c.idconta), 0) AS DECIMAL(18,2)) AS vlsaldocontamo
    FROM contas c
GO

-- ============================== accounts (cContas) ==============================

-- A client's advance balance: manual credits on the client account of the unit not yet used.
CREATE PROCEDURE saldo_antecipado_cliente @cliente INT, @filial INT = 1
AS
    SELECT CAST(ISNULL(SUM(l.vlvalor - ISNULL((SELECT SUM(r.nvalor) FROM RecebimentoAntecipado r WHERE r.idLancamentoAntecipado = l.idlancamento), 0)), 0) AS DECIMAL(18,2)) AS saldo
    FROM lancamentos l
    JOIN parametroscontabeis pc ON pc.IdUnidade = @filial
    WHERE l.idreduzido = pc.nCliente AND l.idexterno = @cliente AND l.dsoperacao = 'C' AND l.dssistemagerou = 'N'
GO
-- A supplier's advance balance: manual debits on the supplier account of the unit not yet used.
CREATE PROCEDURE saldo_antecipado_fornecedor @fornecedor INT, @filial INT = 1
AS
    SELECT CAST(ISNULL(SUM(l.vlvalor - ISNULL((SELECT SUM(r.nvalor) FROM RecebimentoAntecipado r WHERE r.idLancamentoAntecipado = l.idlancamento), 0)), 0) AS DECIMAL(18,2)) AS saldo
    FROM lancamentos l
    JOIN parametroscontabeis pc ON pc.IdUnidade = @filial
    WHERE l.idreduzido = pc.nFornece AND l.idexterno = @fornecedor AND l.dsoperacao = 'D' AND l.dssistemagerou = 'N'
GO
-- What a client owes: its open receivables minus its open payables, each less what was paid.
CREATE PROCEDURE saldo_devedorclienteWeb @cliente INT
AS
    SELECT @cliente AS idcliente,
           CAST(ISNULL(SUM(CASE WHEN c.tpconta = 1 THEN c.vltitulo ELSE 0 END), 0) AS DECIMAL(18,2)) AS vlreceber,
           CAST(ISNULL(SUM(CASE WHEN c.tpconta = 1 THEN 0 ELSE c.vltitulo END), 0) AS DECIMAL(18,2)) AS vlpagar,
           CAST(ISNULL(SUM(CASE WHEN c.tpconta = 1 THEN c.vlpago ELSE -c.vlpago END), 0) AS DECIMAL(18,2)) AS vlpago,
           CAST(ISNULL(SUM(CASE WHEN c.tpconta = 1 THEN c.vlsaldoconta ELSE -c.vlsaldoconta END), 0) AS DECIMAL(18,2)) AS vlsaldo
    FROM vw_contas_saldo c
    WHERE c.idcreddev = @cliente AND ISNULL(c.naberfech, 0) <> 1
GO
-- The titles selected (idcontas: ids joined by commas) of a person, with paid amount and balance.
CREATE PROCEDURE sp_contas_titulos_marcados @idcontas NVARCHAR(4000), @nrfatura INT = 0, @idpessoa INT = 0
AS
    SELECT c.idconta, c.idtitulo, c.idparcela, c.tpconta, c.idcreddev, c.dtemissao, c.dtvencimento, c.idmoeda,
           c.vltitulo, c.vltitulomo, CAST(c.vlpago AS DECIMAL(18,2)) AS vlpago, CAST(c.vlsaldoconta AS DECIMAL(18,2)) AS saldo, CAST(c.vlsaldocontamo AS DECIMAL(18,2)) AS saldomo, c.nrfatura
    FROM vw_contas_saldo c
    WHERE CHARINDEX(',' + CAST(c.idconta AS VARCHAR(12)) + ',', ',' + REPLACE(@idcontas, ' ', '') + ',') > 0
      AND (ISNULL(@nrfatura, 0) = 0 OR c.nrfatura = @nrfatura OR c.nrfatura IS NULL)
      AND (ISNULL(@idpessoa, 0) = 0 OR c.idcreddev = @idpessoa)
    ORDER BY c.dtvencimento, c.idconta
GO
-- Receptive accounts to invoice: the items' accounts by reservation (0), presentation (1) or due
-- date (2); Situacao 0 open, 10 invoiced, 40 not invoiced, 50 closed. Lists are ids joined by commas.
CREATE PROCEDURE SP_Contas_Receptivo_Fatura
    @DataInicial DATETIME, @DataFinal DATETIME, @Pessoa INT, @TipoTitulo NVARCHAR(500), @Situacao INT,
    @Filial NVARCHAR(500), @Servico INT, @QualPeriodo INT, @Fatura NVARCHAR(20), @idEscala NVARCHAR(500),
    @idPacote INT, @idVenda INT
AS
    SELECT c.idconta, c.idtitulo, c.idparcela, c.idvenda, c.idseqitens, vi.IDESCALA AS idEscala, c.idcreddev,
           p.dsRazao, s.dsnome AS Servico, vi.DATAAPRESENTACAO AS dataServico, vi.DDATARESERVA AS dataReserva,
           c.dtvencimento, c.dtconferencia, c.nrfatura AS Fatura, c.naberfech, c.tpconta, c.idtptitulo,
           c.vltitulo, c.vltitulomo, CAST(c.vlpago AS DECIMAL(18,2)) AS vlpago, CAST(c.vlsaldoconta AS DECIMAL(18,2)) AS saldo, vi.NPAX AS totalPax, c.dsobservacao
    FROM vw_contas_saldo c
    JOIN vendaitens vi ON vi.IDVENDA = c.idvenda AND vi.IDSEQITENS = c.idseqitens
    LEFT JOIN vendames vm ON vm.idVenda = c.idvenda
    LEFT JOIN pessoas p ON p.idPessoa = c.idcreddev
    LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
    WHERE ((@QualPeriodo = 0 AND vi.DDATARESERVA BETWEEN @DataInicial AND @DataFinal)
        OR (@QualPeriodo = 1 AND vi.DATAAPRESENTACAO BETWEEN @DataInicial AND @DataFinal)
        OR (@QualPeriodo NOT IN (0, 1) AND c.dtvencimento BETWEEN @DataInicial AND @DataFinal)
        OR (ISNULL(@Fatura, '') NOT IN ('', '0') AND CAST(c.nrfatura AS VARCHAR(20)) = @Fatura))
      AND (ISNULL(@Pessoa, 0) = 0 OR c.idcreddev = @Pessoa)
      AND (ISNULL(@TipoTitulo, '') = '' OR CHARINDEX(',' + CAST(c.idtptitulo AS VARCHAR(12)) + ',', ',' + REPLACE(@TipoTitulo, ' ', '') + ',') > 0)
      AND (ISNULL(@Filial, '') IN ('', '0') OR CHARINDEX(',' + CAST(vi.IDUNIDADE AS VARCHAR(12)) + ',', ',' + REPLACE(@Filial, ' ', '') + ',') > 0)
      AND (ISNULL(@Servico, 0) = 0 OR vi.IDSERVICO = @Servico)
      AND (ISNULL(@idEscala, '') = '' OR CHARINDEX(',' + CAST(vi.IDESCALA AS VARCHAR(12)) + ',', ',' + REPLACE(@idEscala, ' ', '') + ',') > 0)
      AND (ISNULL(@idPacote, 0) = 0 OR vm.IdPacote = @idPacote)
      AND (ISNULL(@idVenda, 0) = 0 OR c.idvenda = @idVenda)
      AND ((@Situacao = 0 AND c.naberfech IN (0, 2))
        OR (@Situacao = 10 AND c.nrfatura IS NOT NULL AND c.naberfech IN (0, 2))
        OR (@Situacao IN (20, 30, 40) AND c.nrfatura IS NULL AND c.naberfech = 0)
        OR (@Situacao = 50 AND c.naberfech = 1)
        OR @Situacao NOT IN (0, 10, 20, 30, 40, 50))
    ORDER BY p.dsRazao, c.idcreddev, vi.IDESCALA
GO
-- Emissive accounts to invoice: an invoice's accounts, or the open uninvoiced ones of the period
-- (qualPeriodo 0 emission, 1 due date) by person, units, clients of the sale, title types,
-- carrier and kind (TipoConta 1 receivable, 2 or 3 payable).
CREATE PROCEDURE SP_Contas_Emissivo
    @Fatura NVARCHAR(20), @idMoeda INT, @qualPeriodo INT, @numTitulo NVARCHAR(20), @Autorizacao NVARCHAR(100),
    @dataInicial DATETIME, @dataFinal DATETIME, @Pessoa INT, @Filial NVARCHAR(500), @Cliente NVARCHAR(500),
    @TipoTitulo NVARCHAR(500), @Agrupamento INT, @TipoConta INT
AS
    SELECT c.idconta, c.idtitulo, c.idparcela, c.idvenda, c.tpconta, CASE c.tpconta WHEN 1 THEN 'R' ELSE 'P' END AS TC,
           c.idcreddev, p.dsRazao AS NomePessoa, c.dsnfautorizacao, c.dtemissao, c.dtvencimento, c.idmoeda, m.dsSimbolo AS Moeda,
           c.vltitulo, c.vltitulomo, CAST(c.vlpago AS DECIMAL(18,2)) AS VlPago, CAST(c.vlsaldoconta AS DECIMAL(18,2)) AS Saldo, c.nrfatura, c.idtptitulo, t.dstipotitulo AS TipoTitulo,
           vm.idcliente, c.naberfech, c.dsobservacao
    FROM vw_contas_saldo c
    LEFT JOIN tipotitulo t ON t.idtipotitulo = c.idtptitulo
    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
    LEFT JOIN vendames vm ON vm.idVenda = c.idvenda
    LEFT JOIN pessoas p ON p.idPessoa = c.idcreddev
    WHERE (ISNULL(@Fatura, '') <> '' AND CAST(c.nrfatura AS VARCHAR(20)) = @Fatura)
       OR (ISNULL(@Fatura, '') = '' AND c.naberfech = 0 AND c.nrfatura IS NULL
           AND (ISNULL(@idMoeda, 0) = 0 OR c.idmoeda = @idMoeda)
           AND (ISNULL(@numTitulo, '') IN ('', '0') OR CAST(c.idtitulo AS VARCHAR(20)) = @numTitulo)
           AND (ISNULL(@Autorizacao, '') = '' OR UPPER(c.dsnfautorizacao) LIKE '%' + UPPER(@Autorizacao) + '%')
           AND ((@qualPeriodo = 0 AND c.dtemissao BETWEEN @dataInicial AND @dataFinal)
             OR (@qualPeriodo <> 0 AND c.dtvencimento BETWEEN @dataInicial AND @dataFinal)
             OR ISNULL(@numTitulo, '') NOT IN ('', '0') OR ISNULL(@Autorizacao, '') <> '')
           AND (ISNULL(@Pessoa, 0) = 0 OR c.idcreddev = @Pessoa)
           AND (ISNULL(@Filial, '') IN ('', '0') OR CHARINDEX(',' + CAST(c.idempresa AS VARCHAR(12)) + ',', ',' + REPLACE(@Filial, ' ', '') + ',') > 0)
           AND (ISNULL(@Cliente, '') = '' OR CHARINDEX(',' + CAST(vm.idcliente AS VARCHAR(12)) + ',', ',' + REPLACE(@Cliente, ' ', '') + ',') > 0)
           AND (ISNULL(@TipoTitulo, '') = '' OR CHARINDEX(',' + CAST(c.idtptitulo AS VARCHAR(12)) + ',', ',' + REPLACE(@TipoTitulo, ' ', '') + ',') > 0)
           AND (ISNULL(@Agrupamento, 0) = 0 OR t.idadmcc = @Agrupamento)
           AND (ISNULL(@TipoConta, 0) = 0 OR (@TipoConta = 1 AND c.tpconta = 1) OR (@TipoConta IN (2, 3) AND c.tpconta = 2)))
    ORDER BY c.dtvencimento, c.idconta
GO
-- The movement of the ledger accounts of a unit in a period (debits, credits, balance), with the
-- date up to which each account's movement is closed.
CREATE PROCEDURE fechar_movimento_contabil
    @PeriodoInicial DATETIME, @PeriodoFinal DATETIME, @idUnidade INT, @idContaContabil INT, @idExterno INT = 0
AS
    SELECT l.idreduzido AS idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil,
           CAST(SUM(CASE WHEN l.dsoperacao = 'D' THEN l.vlvalor ELSE 0 END) AS DECIMAL(18,2)) AS vldebito,
           CAST(SUM(CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor ELSE 0 END) AS DECIMAL(18,2)) AS vlcredito,
           CAST(SUM(CASE WHEN l.dsoperacao = 'D' THEN l.vlvalor ELSE -l.vlvalor END) AS DECIMAL(18,2)) AS vlsaldo,
           (SELECT MAX(cx.dtfechamento) FROM caixa cx WHERE cx.idcontacontabil = l.idreduzido) AS dtfechamento
    FROM lancamentos l
    LEFT JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido
    WHERE l.dtmovimento BETWEEN @PeriodoInicial AND @PeriodoFinal
      AND (ISNULL(@idUnidade, 0) = 0 OR l.idunidade = @idUnidade)
      AND (ISNULL(@idContaContabil, 0) = 0 OR l.idreduzido = @idContaContabil)
      AND (ISNULL(@idExterno, 0) = 0 OR l.idexterno = @idExterno)
    GROUP BY l.idreduzido, cc.dscodcontabil, cc.nmcontacontabil
    ORDER BY cc.dscodcontabil
GO
-- Agents' bonus of the sales issued in a period, by client, issuer, supplier, unit and requester.
CREATE PROCEDURE Consulta_Bonus
    @DataInicial DATETIME, @DataFinal DATETIME, @Emissor INT, @Cliente INT, @Fornecedor INT, @Filial INT,
    @Solicitante NVARCHAR(150), @Ordem INT, @Pacote INT
AS
    SELECT vm.idVenda, vm.dDataEmissao, vm.idcliente, p.dsRazao AS cliente, vm.dssolicitante, vm.nrfaturabonus,
           CAST(SUM(vi.NADICBONUS) AS DECIMAL(18,2)) AS vlbonus
    FROM vendames vm
    JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
    LEFT JOIN pessoas p ON p.idPessoa = vm.idcliente
    WHERE vm.dDataEmissao BETWEEN @DataInicial AND @DataFinal AND vm.nSituacao <> 3
      AND (ISNULL(@Emissor, 0) = 0 OR vm.idEmissor = @Emissor)
      AND (ISNULL(@Cliente, 0) = 0 OR vm.idcliente = @Cliente)
      AND (ISNULL(@Fornecedor, 0) = 0 OR vi.IDFORNECEDOR = @Fornecedor)
      AND (ISNULL(@Filial, 0) = 0 OR vm.idEmpresa = @Filial)
      AND (ISNULL(@Solicitante, '') = '' OR vm.dssolicitante = @Solicitante)
      AND (ISNULL(@Pacote, 0) = 0 OR vm.IdPacote = @Pacote)
    GROUP BY vm.idVenda, vm.dDataEmissao, vm.idcliente, p.dsRazao, vm.dssolicitante, vm.nrfaturabonus
    HAVING SUM(vi.NADICBONUS) > 0
    ORDER BY CASE WHEN @Ordem = 1 THEN p.dsRazao ELSE '' END, vm.dDataEmissao, vm.idVenda
GO
-- Bonus invoices: the bonus of the sales of a period already invoiced (Situacao 1) or not (0).
CREATE PROCEDURE Consulta_Bonus_Faturas
    @DataInicial DATETIME, @DataFinal DATETIME, @Filial INT, @Situacao INT, @QualFatura INT, @Cliente INT, @Solicitante NVARCHAR(150)
AS
    SELECT vm.nrfaturabonus, vm.idcliente, p.dsRazao AS cliente, vm.dssolicitante, COUNT(DISTINCT vm.idVenda) AS vendas, CAST(SUM(vi.NADICBONUS) AS DECIMAL(18,2)) AS vlbonus
    FROM vendames vm
    JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
    LEFT JOIN pessoas p ON p.idPessoa = vm.idcliente
    WHERE vm.dDataEmissao BETWEEN @DataInicial AND @DataFinal AND vm.nSituacao <> 3
      AND (ISNULL(@Filial, 0) = 0 OR vm.idEmpresa = @Filial)
      AND ((@Situacao = 1 AND ISNULL(vm.nrfaturabonus, 0) <> 0) OR (@Situacao <> 1 AND ISNULL(vm.nrfaturabonus, 0) = 0))
      AND (ISNULL(@QualFatura, 0) = 0 OR vm.nrfaturabonus = @QualFatura)
      AND (ISNULL(@Cliente, 0) = 0 OR vm.idcliente = @Cliente)
      AND (ISNULL(@Solicitante, '') = '' OR vm.dssolicitante = @Solicitante)
    GROUP BY vm.nrfaturabonus, vm.idcliente, p.dsRazao, vm.dssolicitante
    HAVING SUM(vi.NADICBONUS) > 0
GO
-- Statement of the accounts of the sales of a group package: all, open (0) or closed (1), by client.
CREATE PROCEDURE CTAS_EXTRATO_GRUPOS_PACOTES @idPacote INT, @idCliente INT, @AbertoFechado INT, @StatusPacote INT
AS
    SELECT c.idconta, c.idvenda, c.idtitulo, c.idparcela, c.tpconta, c.idcreddev, p.dsRazao, c.dtvencimento,
           c.vltitulo, CAST(c.vlpago AS DECIMAL(18,2)) AS vlpago, CAST(c.vlsaldoconta AS DECIMAL(18,2)) AS saldo, c.naberfech
    FROM vw_contas_saldo c
    JOIN vendames vm ON vm.idVenda = c.idvenda
    LEFT JOIN pessoas p ON p.idPessoa = c.idcreddev
    WHERE vm.IdPacote = @idPacote
      AND (ISNULL(@idCliente, 0) = 0 OR c.idcreddev = @idCliente)
      AND (ISNULL(@AbertoFechado, -1) NOT IN (0, 1) OR (@AbertoFechado = 0 AND c.naberfech <> 1) OR (@AbertoFechado = 1 AND c.naberfech = 1))
      AND (ISNULL(@StatusPacote, -1) < 0 OR vm.nSituacao = @StatusPacote)
    ORDER BY c.idvenda, c.idparcela
GO

-- ============================== accounting entries (cLancamentos) ==============================

-- Trial balance: for each account whose code is between @CONTAI and @CONTAF (empty: any), the
-- balance before @DATAI, the debits and credits up to @DATAF and the final balance, by movement
-- (@QUALDATA 0) or competence date (1); per package too when @COMQUEBRAPACOTE is 1.
CREATE PROCEDURE SP_BALANCETE_N
    @CONTAI NVARCHAR(30), @CONTAF NVARCHAR(30), @DATAI DATETIME, @DATAF DATETIME, @idempresa NVARCHAR(20),
    @PACOTE INT = 0, @QUALDATA INT = 0, @COMQUEBRAPACOTE INT = 0, @ACUMULADO INT = 0, @IDMOEDA INT = 0, @DSEMPRESA NVARCHAR(100) = N''
AS
    SELECT cc.idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil, cc.dstipo,
           CASE WHEN @COMQUEBRAPACOTE = 1 THEN ISNULL(l.idpacote, 0) ELSE 0 END AS idpacote,
           CAST(SUM(CASE WHEN t.dtref < @DATAI THEN (CASE WHEN l.dsoperacao = 'D' THEN l.vlvalor ELSE -l.vlvalor END) ELSE 0 END) AS DECIMAL(18,2)) AS vlsaldoanterior,
           CAST(SUM(CASE WHEN t.dtref >= @DATAI AND l.dsoperacao = 'D' THEN l.vlvalor ELSE 0 END) AS DECIMAL(18,2)) AS vldebito,
           CAST(SUM(CASE WHEN t.dtref >= @DATAI AND l.dsoperacao = 'C' THEN l.vlvalor ELSE 0 END) AS DECIMAL(18,2)) AS vlcredito,
           CAST(SUM(CASE WHEN l.dsoperacao = 'D' THEN l.vlvalor ELSE -l.vlvalor END) AS DECIMAL(18,2)) AS vlsaldoatual
    FROM lancamentos l
    JOIN (SELECT idlancamento, CASE WHEN @QUALDATA = 1 THEN dtcompetencia ELSE dtmovimento END AS dtref FROM lancamentos) t ON t.idlancamento = l.idlancamento
    JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido
    WHERE t.dtref <= @DATAF
      AND (ISNULL(@CONTAI, '') = '' OR cc.dscodcontabil >= @CONTAI)
      AND (ISNULL(@CONTAF, '') = '' OR cc.dscodcontabil <= @CONTAF)
      AND (ISNULL(@idempresa, '') IN ('', '0') OR CAST(l.idempresa AS VARCHAR(12)) = @idempresa)
      AND (ISNULL(@PACOTE, 0) = 0 OR l.idpacote = @PACOTE)
      AND (ISNULL(@IDMOEDA, 0) = 0 OR cc.idmoeda = @IDMOEDA)
    GROUP BY cc.idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil, cc.dstipo,
             CASE WHEN @COMQUEBRAPACOTE = 1 THEN ISNULL(l.idpacote, 0) ELSE 0 END
    ORDER BY cc.dscodcontabil
GO
-- Trial balance month by month: per account and month (yyyy-MM) of the period, its debits, credits
-- and movement; @PIVOT names the months shown ("[2024-01],[2024-02]"; empty: all of the period).
CREATE PROCEDURE SP_BALANCETE_MESMES_PIVOT
    @CONTAI NVARCHAR(30), @CONTAF NVARCHAR(30), @DATAI DATETIME, @DATAF DATETIME, @idempresa NVARCHAR(20),
    @PACOTE INT = 0, @QUALDATA INT = 0, @COMQUEBRAPACOTE INT = 0, @ACUMULADO INT = 0, @IDMOEDA INT = 0,
    @RATEIO INT = 0, @PIVOT NVARCHAR(4000) = N''
AS
    SELECT cc.idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil, t.mes,
           CAST(SUM(CASE WHEN l.dsoperacao = 'D' THEN l.vlvalor ELSE 0 END) AS DECIMAL(18,2)) AS vldebito,
           CAST(SUM(CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor ELSE 0 END) AS DECIMAL(18,2)) AS vlcredito,
           CAST(SUM(CASE WHEN l.dsoperacao = 'D' THEN l.vlvalor ELSE -l.vlvalor END) AS DECIMAL(18,2)) AS vlsaldo
    FROM lancamentos l
    JOIN (SELECT idlancamento, CASE WHEN @QUALDATA = 1 THEN dtcompetencia ELSE dtmovimento END AS dtref,
                 CONVERT(VARCHAR(7), CASE WHEN @QUALDATA = 1 THEN dtcompetencia ELSE dtmovimento END, 120) AS mes
          FROM lancamentos) t ON t.idlancamento = l.idlancamento
    JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido
    WHERE t.dtref BETWEEN @DATAI AND @DATAF
      AND (ISNULL(@PIVOT, '') = '' OR CHARINDEX('[' + t.mes + ']', @PIVOT) > 0)
      AND (ISNULL(@CONTAI, '') = '' OR cc.dscodcontabil >= @CONTAI)
      AND (ISNULL(@CONTAF, '') = '' OR cc.dscodcontabil <= @CONTAF)
      AND (ISNULL(@idempresa, '') IN ('', '0') OR CAST(l.idempresa AS VARCHAR(12)) = @idempresa)
      AND (ISNULL(@PACOTE, 0) = 0 OR l.idpacote = @PACOTE)
      AND (ISNULL(@RATEIO, 0) = 0 OR l.flrateio = 1)
    GROUP BY cc.idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil, t.mes
    ORDER BY cc.dscodcontabil, t.mes
GO
-- Income statement month by month: the result accounts (dstipo 'R') per month, revenue (credits)
-- minus expense (debits); @TIPO 'R' only revenue accounts, 'D' only expense ones, else both.
CREATE PROCEDURE SP_DR_MESMES_PIVOT
    @CONTAI NVARCHAR(30), @CONTAF NVARCHAR(30), @DATAI DATETIME, @DATAF DATETIME, @idempresa NVARCHAR(20),
    @PACOTE INT = 0, @QUALDATA INT = 0, @COMQUEBRAPACOTE INT = 0, @ACUMULADO INT = 0, @IDMOEDA INT = 0,
    @RATEIO INT = 0, @TIPO NVARCHAR(10) = N'', @PIVOT NVARCHAR(4000) = N''
AS
    SELECT cc.idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil, t.mes,
           CAST(SUM(CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor ELSE -l.vlvalor END) AS DECIMAL(18,2)) AS vlresultado
    FROM lancamentos l
    JOIN (SELECT idlancamento, CASE WHEN @QUALDATA = 1 THEN dtcompetencia ELSE dtmovimento END AS dtref,
                 CONVERT(VARCHAR(7), CASE WHEN @QUALDATA = 1 THEN dtcompetencia ELSE dtmovimento END, 120) AS mes
          FROM lancamentos) t ON t.idlancamento = l.idlancamento
    JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido AND cc.dstipo = 'R'
    WHERE t.dtref BETWEEN @DATAI AND @DATAF
      AND (ISNULL(@PIVOT, '') = '' OR CHARINDEX('[' + t.mes + ']', @PIVOT) > 0)
      AND (ISNULL(@CONTAI, '') = '' OR cc.dscodcontabil >= @CONTAI)
      AND (ISNULL(@CONTAF, '') = '' OR cc.dscodcontabil <= @CONTAF)
      AND (ISNULL(@idempresa, '') IN ('', '0') OR CAST(l.idempresa AS VARCHAR(12)) = @idempresa)
      AND (ISNULL(@PACOTE, 0) = 0 OR l.idpacote = @PACOTE)
      AND (ISNULL(@RATEIO, 0) = 0 OR l.flrateio = 1)
    GROUP BY cc.idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil, t.mes
    HAVING ISNULL(@TIPO, '') NOT IN ('R', 'D')
        OR (@TIPO = 'R' AND SUM(CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor ELSE -l.vlvalor END) >= 0)
        OR (@TIPO = 'D' AND SUM(CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor ELSE -l.vlvalor END) < 0)
    ORDER BY cc.dscodcontabil, t.mes
GO
-- Cash book: the entries of the period on cash accounts (dstipo 'A').
CREATE PROCEDURE Lancamentos_ListaCaixa @DataInicial DATETIME, @DataFinal DATETIME
AS
    SELECT l.idlancamento, l.dtmovimento, l.idreduzido, cc.dscodcontabil, cc.nmcontacontabil, l.dsoperacao,
           l.vlvalor, l.dscomplemento, l.idexterno
    FROM lancamentos l
    JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido
    WHERE cc.dstipo = 'A' AND l.dtmovimento BETWEEN @DataInicial AND @DataFinal
    ORDER BY l.dtmovimento, l.idlancamento
GO
-- Every entry of the period with its account and person.
CREATE PROCEDURE api_LancamentosContabeis @periodoinicial DATETIME, @periodofinal DATETIME
AS
    SELECT l.idlancamento, l.dtmovimento, l.dtcompetencia, l.idunidade, l.idreduzido, cc.dscodcontabil, cc.nmcontacontabil,
           l.dsoperacao, l.vlvalor, l.vlvalormo, l.idmoeda, l.idexterno, p.dsRazao, l.dscomplemento, l.idvenda, l.dsoperacaocontas
    FROM lancamentos l
    LEFT JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido
    LEFT JOIN pessoas p ON p.idPessoa = l.idexterno
    WHERE l.dtmovimento BETWEEN @periodoinicial AND @periodofinal
    ORDER BY l.dtmovimento, l.idlancamento
GO
-- The result (revenue/expense) entries of the period by competence date.
CREATE PROCEDURE api_LancamentosContabeis_resultado @periodoinicial DATETIME, @periodofinal DATETIME
AS
    SELECT l.idlancamento, l.dtcompetencia, l.idunidade, l.idreduzido, cc.dscodcontabil, cc.nmcontacontabil,
           l.dsoperacao, l.vlvalor, CAST(CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor ELSE -l.vlvalor END AS DECIMAL(18,2)) AS vlresultado,
           l.dscomplemento, l.idvenda, l.idpacote
    FROM lancamentos l
    JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido AND cc.dstipo = 'R'
    WHERE l.dtcompetencia BETWEEN @periodoinicial AND @periodofinal
    ORDER BY l.dtcompetencia, l.idlancamento
GO
-- The entries of the period on accounts of one type (dstipo; empty: all) and, when given, of a base year.
CREATE PROCEDURE api_LancamentosContabeisTodos @periodoinicial DATETIME, @periodofinal DATETIME, @tipoconta NVARCHAR(10), @anobase NVARCHAR(4)
AS
    SELECT l.idlancamento, l.dtmovimento, l.dtcompetencia, l.idunidade, l.idreduzido, cc.dscodcontabil, cc.nmcontacontabil, cc.dstipo,
           l.dsoperacao, l.vlvalor, l.idexterno, l.dscomplemento, l.idvenda
    FROM lancamentos l
    JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido
    WHERE l.dtmovimento BETWEEN @periodoinicial AND @periodofinal
      AND (ISNULL(@tipoconta, '') = '' OR cc.dstipo = @tipoconta)
      AND (ISNULL(@anobase, '') = '' OR CAST(YEAR(l.dtmovimento) AS VARCHAR(4)) = @anobase)
    ORDER BY l.dtmovimento, l.idlancamento
GO
-- Open accounts (not closed, with a balance) by emission (0) or due date (1) of the period.
CREATE PROCEDURE NK_apiContasAbertas @DataInicial DATETIME, @DataFinal DATETIME, @QualPeriodo INT
AS
    SELECT c.idconta, c.idtitulo, c.idparcela, CASE c.tpconta WHEN 1 THEN 'R' ELSE 'P' END AS TC, c.idcreddev, p.dsRazao,
           c.dtemissao, c.dtvencimento, c.idmoeda, c.vltitulo, CAST(c.vlpago AS DECIMAL(18,2)) AS vlpago, CAST(c.vlsaldoconta AS DECIMAL(18,2)) AS vlsaldo, c.idvenda, c.idtptitulo
    FROM vw_contas_saldo c
    LEFT JOIN pessoas p ON p.idPessoa = c.idcreddev
    WHERE ISNULL(c.naberfech, 0) <> 1 AND c.vlsaldoconta <> 0
      AND ((@QualPeriodo = 0 AND c.dtemissao BETWEEN @DataInicial AND @DataFinal)
        OR (@QualPeriodo <> 0 AND c.dtvencimento BETWEEN @DataInicial AND @DataFinal))
    ORDER BY c.dtvencimento, c.idconta
GO
-- The payments made in the period and the accounts they settled.
CREATE PROCEDURE api_ContasBaixadas @DataInicial DATETIME, @DataFinal DATETIME
AS
    SELECT pg.idpagamento, pg.ddata AS dtpagamento, pg.nvalor, pg.nvalormo, c.idconta, c.idtitulo, c.idparcela,
           CASE c.tpconta WHEN 1 THEN 'R' ELSE 'P' END AS TC, c.idcreddev, p.dsRazao, c.vltitulo, c.dtvencimento, c.idvenda
    FROM pagamentos pg
    JOIN contas c ON c.idconta = pg.idconta
    LEFT JOIN pessoas p ON p.idPessoa = c.idcreddev
    WHERE pg.ddata BETWEEN @DataInicial AND @DataFinal
    ORDER BY pg.ddata, pg.idpagamento
GO
-- Profitability of the sale items of a period, by emission (0) or presentation date (1), of one
-- system (@nSistema; -1 any): total sold, net cost and the difference.
CREATE PROCEDURE api_VendasRentabilidade_itens @DataInicial DATETIME, @DataFinal DATETIME, @QualPeriodo INT, @nSistema INT, @nLote INT = 0
AS
    SELECT vm.idVenda, vi.IDSEQITENS, vi.IDITEM, vi.IDSERVICO, vi.IDFORNECEDOR, vm.dDataEmissao, vi.DATAAPRESENTACAO,
           CAST(vi.NTOTALITEM AS DECIMAL(18,2)) AS vltotal, vi.NTOTALNET AS vlnet, CAST(ISNULL(vi.NTOTALITEM, 0) - ISNULL(vi.NTOTALNET, 0) AS DECIMAL(18,2)) AS vlrentabilidade
    FROM vendaitens vi
    JOIN vendames vm ON vm.idVenda = vi.IDVENDA
    WHERE vm.nSituacao <> 3
      AND ((@QualPeriodo = 0 AND vm.dDataEmissao BETWEEN @DataInicial AND @DataFinal)
        OR (@QualPeriodo <> 0 AND vi.DATAAPRESENTACAO BETWEEN @DataInicial AND @DataFinal))
      AND (@nSistema < 0 OR vm.nSistema = @nSistema)
    ORDER BY vm.idVenda, vi.IDSEQITENS
GO
-- What is still owed to the suppliers of products (passengers whose supplier is not settled), by
-- emission (0) or due date of the item (1).
CREATE PROCEDURE api_ContasAbertas_Produtos @DataInicial DATETIME, @DataFinal DATETIME, @QualPeriodo INT
AS
    SELECT vp.idVenda, vp.idSeqItens, vp.idSeqPax, vi.IDFORNECEDOR, pe.dsRazao, vi.IDMOEDACOB AS idmoeda,
           ISNULL(vi.DVENCIMENTOFORNECEDOR, vi.DDATAEMISSAOITEM) AS dtvencimento,
           CAST((ISNULL(vi.NTOTALNETCOB, 0) - ISNULL(vi.NVALORPREPAGTOCOB, 0)) / CASE WHEN ISNULL(vi.NPAX, 0) = 0 THEN 1 ELSE vi.NPAX END
                - ISNULL(vp.vlpagocob, 0) AS DECIMAL(18,2)) AS vlsaldo
    FROM vendapax vp
    JOIN vendaitens vi ON vi.IDVENDA = vp.idVenda AND vi.IDSEQITENS = vp.idSeqItens
    LEFT JOIN pessoas pe ON pe.idPessoa = vi.IDFORNECEDOR
    WHERE ISNULL(vp.nStatusFornecedor, 0) <> 1
      AND ((@QualPeriodo = 0 AND vi.DDATAEMISSAOITEM BETWEEN @DataInicial AND @DataFinal)
        OR (@QualPeriodo <> 0 AND ISNULL(vi.DVENCIMENTOFORNECEDOR, vi.DDATAEMISSAOITEM) BETWEEN @DataInicial AND @DataFinal))
    ORDER BY vi.IDFORNECEDOR, vp.idVenda
GO
-- The payments to product suppliers made in the period (per passenger).
CREATE PROCEDURE api_ContasBaixadas_produtos @DataInicial DATETIME, @DataFinal DATETIME
AS
    SELECT pp.IdVenda, pp.IdSeqItens, pp.IdSeqPax, pp.dDataPagamento, pp.nValor, pp.nValorMo, pp.IdFatAgrupada,
           vi.IDFORNECEDOR, pe.dsRazao
    FROM PagamentosPax pp
    LEFT JOIN vendaitens vi ON vi.IDVENDA = pp.IdVenda AND vi.IDSEQITENS = pp.IdSeqItens
    LEFT JOIN pessoas pe ON pe.idPessoa = vi.IDFORNECEDOR
    WHERE pp.dDataPagamento BETWEEN @DataInicial AND @DataFinal
    ORDER BY pp.dDataPagamento
GO
-- Revenue and expense per result account (all, or @idReduzido) and package in the period, by movement (0) or competence (1).
CREATE PROCEDURE sp_receitasDespesas @dtInicial DATETIME, @dtFinal DATETIME, @idFilial INT, @idPacote INT, @idReduzido INT, @qualPeriodo INT
AS
    SELECT cc.idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil, ISNULL(l.idpacote, 0) AS idpacote,
           CAST(SUM(CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor ELSE 0 END) AS DECIMAL(18,2)) AS vlreceita,
           CAST(SUM(CASE WHEN l.dsoperacao = 'D' THEN l.vlvalor ELSE 0 END) AS DECIMAL(18,2)) AS vldespesa,
           CAST(SUM(CASE WHEN l.dsoperacao = 'C' THEN l.vlvalor ELSE -l.vlvalor END) AS DECIMAL(18,2)) AS vlresultado
    FROM lancamentos l
    JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido AND cc.dstipo = 'R'
    WHERE ((@qualPeriodo = 0 AND l.dtmovimento BETWEEN @dtInicial AND @dtFinal)
        OR (@qualPeriodo <> 0 AND l.dtcompetencia BETWEEN @dtInicial AND @dtFinal))
      AND (ISNULL(@idFilial, 0) = 0 OR l.idempresa = @idFilial)
      AND (ISNULL(@idPacote, 0) = 0 OR l.idpacote = @idPacote)
      AND (ISNULL(@idReduzido, 0) = 0 OR cc.idcontacontabil = @idReduzido)
    GROUP BY cc.idcontacontabil, cc.dscodcontabil, cc.nmcontacontabil, ISNULL(l.idpacote, 0)
    ORDER BY cc.dscodcontabil
GO

-- ============================== grouped settlements and closings (cFatAgrupadaContas) ==============================

-- Open accounts (summary): not closed, with a balance, by emission (@Periodo 0), due date (1) or
-- all dates (2); @Situacao 1 only overdue; lists are ids joined by commas; '' or 0 means any.
CREATE PROCEDURE SP_Contas
    @DataInicial DATETIME, @DataFinal DATETIME, @Categoria NVARCHAR(100), @Pessoa INT, @Portador INT, @TipoTitulo NVARCHAR(500),
    @Emissor INT, @Filial NVARCHAR(500), @Pacote INT, @NumTitulo NVARCHAR(20), @Autorizacao NVARCHAR(100), @Moeda INT,
    @Periodo INT, @Situacao INT, @Bsp NVARCHAR(10), @CentroCusto INT, @TipoConta INT, @Filtro NVARCHAR(100),
    @AtualizarValores INT, @DataCambio NVARCHAR(20), @ClienteVenda INT
AS
    SELECT c.idconta, c.idtitulo, c.idparcela, CASE c.tpconta WHEN 1 THEN 'R' ELSE 'P' END AS TC, c.idcreddev, p.dsRazao AS NomePessoa,
           c.dsnfautorizacao, c.dtemissao, c.dtvencimento, c.idmoeda, m.dsSimbolo AS Moeda, c.vltitulo, c.vltitulomo,
           CAST(c.vlpago AS DECIMAL(18,2)) AS VlPago, CAST(c.vlsaldoconta AS DECIMAL(18,2)) AS Saldo, CAST(c.vlsaldocontamo AS DECIMAL(18,2)) AS SaldoMoeda, c.idtptitulo, t.dstipotitulo AS TipoTitulo,
           c.idvenda, vm.idcliente, c.idbanco, c.idunidade, c.nrfatura
    FROM vw_contas_saldo c
    LEFT JOIN tipotitulo t ON t.idtipotitulo = c.idtptitulo
    LEFT JOIN moedas m ON m.IdMoeda = c.idmoeda
    LEFT JOIN vendames vm ON vm.idVenda = c.idvenda
    LEFT JOIN pessoas p ON p.idPessoa = c.idcreddev
    WHERE ISNULL(c.naberfech, 0) <> 1 AND c.vlsaldoconta <> 0
      AND ((@Periodo = 0 AND c.dtemissao BETWEEN @DataInicial AND @DataFinal)
        OR (@Periodo = 1 AND c.dtvencimento BETWEEN @DataInicial AND @DataFinal) OR @Periodo NOT IN (0, 1))
      AND (ISNULL(@Situacao, 0) <> 1 OR c.dtvencimento < GETDATE())
      AND (ISNULL(@Pessoa, 0) = 0 OR c.idcreddev = @Pessoa)
      AND (ISNULL(@Portador, 0) = 0 OR c.idbanco = @Portador)
      AND (ISNULL(@TipoTitulo, '') IN ('', '0') OR CHARINDEX(',' + CAST(c.idtptitulo AS VARCHAR(12)) + ',', ',' + REPLACE(@TipoTitulo, ' ', '') + ',') > 0)
      AND (ISNULL(@Emissor, 0) = 0 OR vm.idEmissor = @Emissor)
      AND (ISNULL(@Filial, '') IN ('', '0') OR CHARINDEX(',' + CAST(c.idunidade AS VARCHAR(12)) + ',', ',' + REPLACE(@Filial, ' ', '') + ',') > 0)
      AND (ISNULL(@Pacote, 0) = 0 OR c.idservico = @Pacote)
      AND (ISNULL(@NumTitulo, '') IN ('', '0') OR CAST(c.idtitulo AS VARCHAR(20)) = @NumTitulo)
      AND (ISNULL(@Autorizacao, '') = '' OR c.dsnfautorizacao LIKE '%' + @Autorizacao + '%')
      AND (ISNULL(@Moeda, 0) = 0 OR c.idmoeda = @Moeda)
      AND (ISNULL(@CentroCusto, 0) = 0 OR c.idcentrocusto = @CentroCusto)
      AND (ISNULL(@TipoConta, 0) = 0 OR c.tpconta = @TipoConta)
      AND (ISNULL(@ClienteVenda, 0) = 0 OR vm.idcliente = @ClienteVenda)
    ORDER BY c.dtvencimento, c.idconta
GO
-- Settled accounts: the payments of the period (@Periodo 0 payment date, 1 due date of the
-- account) with their accounts; same filters as SP_Contas.
CREATE PROCEDURE ContasBaixadas
    @DataInicial DATETIME, @DataFinal DATETIME, @Categoria NVARCHAR(100), @Pessoa INT, @Portador INT, @TipoTitulo NVARCHAR(500),
    @Emissor INT, @Filial NVARCHAR(500), @Pacote INT, @NumTitulo NVARCHAR(20), @Autorizacao NVARCHAR(100), @Moeda INT,
    @Periodo INT, @Situacao INT, @Bsp NVARCHAR(10), @CentroCusto INT, @TipoConta INT, @Filtro NVARCHAR(100), @ClienteVenda INT
AS
    SELECT pg.idpagamento, pg.ddata AS dtpagamento, CAST(pg.nvalor AS DECIMAL(18,2)) AS vlpago, CAST(pg.nvalormo AS DECIMAL(18,2)) AS vlpagomo, c.idconta, c.idtitulo, c.idparcela,
           CASE c.tpconta WHEN 1 THEN 'R' ELSE 'P' END AS TC, c.idcreddev, p.dsRazao AS NomePessoa, c.dtemissao, c.dtvencimento,
           c.vltitulo, c.idmoeda, c.idtptitulo, t.dstipotitulo AS TipoTitulo, c.idvenda, c.idbanco, c.idunidade
    FROM pagamentos pg
    JOIN contas c ON c.idconta = pg.idconta
    LEFT JOIN tipotitulo t ON t.idtipotitulo = c.idtptitulo
    LEFT JOIN vendames vm ON vm.idVenda = c.idvenda
    LEFT JOIN pessoas p ON p.idPessoa = c.idcreddev
    WHERE ((ISNULL(@Periodo, 0) <> 1 AND pg.ddata BETWEEN @DataInicial AND @DataFinal)
        OR (@Periodo = 1 AND c.dtvencimento BETWEEN @DataInicial AND @DataFinal))
      AND (ISNULL(@Pessoa, 0) = 0 OR c.idcreddev = @Pessoa)
      AND (ISNULL(@Portador, 0) = 0 OR c.idbanco = @Portador)
      AND (ISNULL(@TipoTitulo, '') IN ('', '0') OR CHARINDEX(',' + CAST(c.idtptitulo AS VARCHAR(12)) + ',', ',' + REPLACE(@TipoTitulo, ' ', '') + ',') > 0)
      AND (ISNULL(@Emissor, 0) = 0 OR vm.idEmissor = @Emissor)
      AND (ISNULL(@Filial, '') IN ('', '0') OR CHARINDEX(',' + CAST(c.idunidade AS VARCHAR(12)) + ',', ',' + REPLACE(@Filial, ' ', '') + ',') > 0)
      AND (ISNULL(@Pacote, 0) = 0 OR c.idservico = @Pacote)
      AND (ISNULL(@NumTitulo, '') IN ('', '0') OR CAST(c.idtitulo AS VARCHAR(20)) = @NumTitulo)
      AND (ISNULL(@Autorizacao, '') = '' OR c.dsnfautorizacao LIKE '%' + @Autorizacao + '%')
      AND (ISNULL(@Moeda, 0) = 0 OR c.idmoeda = @Moeda)
      AND (ISNULL(@CentroCusto, 0) = 0 OR c.idcentrocusto = @CentroCusto)
      AND (ISNULL(@TipoConta, 0) = 0 OR c.tpconta = @TipoConta)
      AND (ISNULL(@ClienteVenda, 0) = 0 OR vm.idcliente = @ClienteVenda)
    ORDER BY pg.ddata, pg.idpagamento
GO
-- Grouped settlements: one (or all, 0) of a person (or all, 0) paid in a period.
CREATE PROCEDURE BX_AGRUPADA_CONTAS @Fatura INT, @Pessoa INT, @DataInicial DATETIME, @DataFinal DATETIME
AS
    SELECT f.IDFATAGRUPADA, f.IDPESSOA, p.dsRazao, f.DTPAGAMENTO, f.VLTOTAL, f.VLTOTALMO, f.IDMOEDA, f.DSFATURACONFERENCIA
    FROM FatAgrupadaContas f
    LEFT JOIN pessoas p ON p.idPessoa = f.IDPESSOA
    WHERE (ISNULL(@Fatura, 0) = 0 OR f.IDFATAGRUPADA = @Fatura)
      AND (ISNULL(@Pessoa, 0) = 0 OR f.IDPESSOA = @Pessoa)
      AND f.DTPAGAMENTO BETWEEN @DataInicial AND @DataFinal
    ORDER BY f.DTPAGAMENTO, f.IDFATAGRUPADA
GO
-- The accounts settled by a grouped settlement.
CREATE PROCEDURE BX_AGRUPADA_CONTAS_TITULOS_RES @Fatura INT
AS
    SELECT DISTINCT c.idconta AS IdConta, c.idtitulo, c.idparcela
    FROM pagamentos pg
    JOIN contas c ON c.idconta = pg.idconta
    WHERE pg.idfatagrupada = @Fatura
    ORDER BY c.idconta
GO
-- The grouped settlements paid in a period, to be posted again.
CREATE PROCEDURE RECONTABIL_FATAGRUPADA_CONTAS @DataInicial DATETIME, @DataFinal DATETIME
AS
    SELECT f.IDFATAGRUPADA, f.IDPESSOA, f.CONTA1, f.DTPAGAMENTO, f.VLTOTAL, f.VLCAMBIO, f.DSFATURACONFERENCIA
    FROM FatAgrupadaContas f
    WHERE f.DTPAGAMENTO BETWEEN @DataInicial AND @DataFinal
    ORDER BY f.IDFATAGRUPADA
GO
-- The marked accounts (ids joined by commas) with their balances and the accounting data that a
-- grouped settlement posts them with.
CREATE PROCEDURE TITULOS_MARCADOS_FATAGRUPADA @idcontas NVARCHAR(4000)
AS
    SELECT c.idconta, c.idtitulo, c.idparcela, c.idvenda, c.tpconta, c.idcreddev, p.dsRazao AS dsrazao, c.dsobservacao,
           c.idcategoria, c.idpartida, c.idcontrapartida, cp.dscodcontabil AS dscontrapartida, c.idcentrocusto, c.idmoeda,
           c.idservico, c.idempresa, c.flprovisao, c.dtvencimento, c.dtcompetencia, c.vltitulo, c.vlfaturamo, c.vltaxacobranca,
           CAST(c.vlsaldoconta AS DECIMAL(18,2)) AS saldo, CAST(c.vlsaldocontamo AS DECIMAL(18,2)) AS saldomo, pc.nDifeCambio, pc.nJurosRec AS njurosrec
    FROM vw_contas_saldo c
    LEFT JOIN pessoas p ON p.idPessoa = c.idcreddev
    LEFT JOIN contascontabeis cp ON cp.idcontacontabil = c.idcontrapartida
    LEFT JOIN parametroscontabeis pc ON pc.IdUnidade = c.idempresa
    WHERE CHARINDEX(',' + CAST(c.idconta AS VARCHAR(12)) + ',', ',' + REPLACE(@idcontas, ' ', '') + ',') > 0
    ORDER BY c.idconta
GO
-- Total of the marked accounts' balances per currency (receivables positive, payables negative).
CREATE PROCEDURE total_marcado_Fatagrupada @idcontas NVARCHAR(4000)
AS
    SELECT c.idmoeda,
           CAST(SUM(CASE WHEN c.tpconta = 1 THEN c.vlsaldoconta ELSE -c.vlsaldoconta END) AS DECIMAL(18,2)) AS vltotal,
           CAST(SUM(CASE WHEN c.tpconta = 1 THEN c.vlsaldocontamo ELSE -c.vlsaldocontamo END) AS DECIMAL(18,2)) AS vltotalmo
    FROM vw_contas_saldo c
    WHERE CHARINDEX(',' + CAST(c.idconta AS VARCHAR(12)) + ',', ',' + REPLACE(@idcontas, ' ', '') + ',') > 0
    GROUP BY c.idmoeda
GO
-- The supplier's share of each passenger still to pay: per pax, the item's net (gross of the
-- commission when @ComissaoDepois is 1) less prepayment, divided by the passengers, less what was paid.
CREATE VIEW vw_pax_apagar AS
    SELECT vp.idVendaPax, vp.idVenda, vp.idSeqItens, vp.idSeqPax, vp.dsfaturaconferencia, vp.idContaFatura, vp.idfatagrupada,
           ISNULL(vp.nCambioComprado, 0) AS CambioCompra, ISNULL(vi.IDMOEDACOB, 1) AS MoedaCobranca, vi.IDFORNECEDOR AS idfornecedor,
           ISNULL(vp.dsSobrenome, '') + '/' + ISNULL(vp.dsNome, '') AS NomePax, ISNULL(vp.nStatusFornecedor, 0) AS nStatusFornecedor,
           CASE WHEN ISNULL(vi.NPAX, 0) = 0 THEN 1 ELSE vi.NPAX END AS npax,
           ISNULL(vi.NTOTALNETCOB, 0) - ISNULL(vi.NVALORPREPAGTOCOB, 0) AS vlnetcob,
           ISNULL(vi.NCOMISSAOEMPRESACOB, 0) AS vlcomissaocob, ISNULL(vi.NCOMISSAOEMPRESA, 0) AS TotalComissaoOrigem,
           ISNULL(vi.NCAMBIOFORNECEDOR, 1) AS cambiofornecedor, ISNULL(vp.vlpagocob, 0) AS vlpagocob,
           vi.IDSERVICO, s.nContaCon AS ncontacon, cs.dscodcontabil AS dscodcontabilcomissao,
           vm.idEmpresa AS idempresa, vm.idCentroCusto AS idcentrocusto, vm.IdPacote AS idpacote,
           ISNULL(vi.DVENCIMENTOFORNECEDOR, vi.DDATAEMISSAOITEM) AS dtvencimento,
           pc.nFornece AS idcontacontabil, cf.dscodcontabil AS dsPartida
    FROM vendapax vp
    JOIN vendaitens vi ON vi.IDVENDA = vp.idVenda AND vi.IDSEQITENS = vp.idSeqItens
    JOIN vendames vm ON vm.idVenda = vp.idVenda
    LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
    LEFT JOIN contascontabeis cs ON cs.idcontacontabil = s.nContaCon
    LEFT JOIN parametroscontabeis pc ON pc.IdUnidade = vm.idEmpresa
    LEFT JOIN contascontabeis cf ON cf.idcontacontabil = pc.nFornece
GO
CREATE PROCEDURE TITULOS_MARCADOS_FATAGRUPADA_PAX @Param1 NVARCHAR(4000), @ComissaoDepois INT = 0, @idContaFatura INT = 0
AS
    SELECT x.*, CAST((x.vlnetcob + CASE WHEN @ComissaoDepois = 1 THEN x.vlcomissaocob ELSE 0 END) / x.npax - x.vlpagocob AS DECIMAL(18,2)) AS Apagar,
           CAST(((x.vlnetcob + CASE WHEN @ComissaoDepois = 1 THEN x.vlcomissaocob ELSE 0 END) / x.npax - x.vlpagocob) * x.cambiofornecedor AS DECIMAL(18,2)) AS ApagarOriginal,
           CAST(x.vlnetcob / x.npax * x.cambiofornecedor AS DECIMAL(18,2)) AS ValorNetOrigem
    FROM vw_pax_apagar x
    WHERE x.nStatusFornecedor <> 1
      AND (CHARINDEX(',' + CAST(x.idVendaPax AS VARCHAR(12)) + ',', ',' + REPLACE(ISNULL(@Param1, ''), ' ', '') + ',') > 0
           OR (ISNULL(@idContaFatura, 0) > 0 AND x.idContaFatura = @idContaFatura))
    ORDER BY x.idVenda, x.idSeqItens, x.idSeqPax
GO
CREATE PROCEDURE TOTAL_MARCADO_FATAGRUPADA_PAX @Param1 NVARCHAR(4000), @ComissaoDepois INT = 0, @IdMoeda INT = 0
AS
    SELECT x.MoedaCobranca AS idmoeda,
           CAST(SUM((x.vlnetcob + CASE WHEN @ComissaoDepois = 1 THEN x.vlcomissaocob ELSE 0 END) / x.npax - x.vlpagocob) AS DECIMAL(18,2)) AS vltotal
    FROM vw_pax_apagar x
    WHERE x.nStatusFornecedor <> 1
      AND CHARINDEX(',' + CAST(x.idVendaPax AS VARCHAR(12)) + ',', ',' + REPLACE(ISNULL(@Param1, ''), ' ', '') + ',') > 0
      AND (ISNULL(@IdMoeda, 0) = 0 OR x.MoedaCobranca = @IdMoeda)
    GROUP BY x.MoedaCobranca
GO
-- The passengers of a supplier's conference invoice still to pay.
CREATE PROCEDURE TITULOS_MARCADOS_CONFERENCIA_PAX @dsFaturaConferencia NVARCHAR(50)
AS
    SELECT x.*, CAST(x.vlnetcob / x.npax - x.vlpagocob AS DECIMAL(18,2)) AS Apagar,
           CAST((x.vlnetcob / x.npax - x.vlpagocob) * x.cambiofornecedor AS DECIMAL(18,2)) AS ApagarOriginal,
           CAST(x.vlnetcob / x.npax * x.cambiofornecedor AS DECIMAL(18,2)) AS ValorNetOrigem
    FROM vw_pax_apagar x
    WHERE x.dsfaturaconferencia = @dsFaturaConferencia AND x.nStatusFornecedor <> 1
    ORDER BY x.idVenda, x.idSeqItens, x.idSeqPax
GO
-- Accounts open on a date: emitted up to it and not fully paid by it, of a unit ('' or 0: all).
CREATE PROCEDURE SP_Contas_ABERTOSNADATA @Data DATETIME, @idUnidade NVARCHAR(20)
AS
    SELECT t.idconta, t.idtitulo, t.idparcela, t.TC, t.idcreddev, t.dsRazao, t.dtemissao, t.dtvencimento, t.idmoeda,
           CAST(t.vltitulo AS DECIMAL(18,2)) AS vltitulo, CAST(t.vlpagonadata AS DECIMAL(18,2)) AS vlpagonadata, CAST(t.vlsaldo AS DECIMAL(18,2)) AS vlsaldo
    FROM (
        SELECT c.idconta, c.idtitulo, c.idparcela, CASE c.tpconta WHEN 1 THEN 'R' ELSE 'P' END AS TC, c.idcreddev, p.dsRazao,
               c.dtemissao, c.dtvencimento, c.idmoeda, c.vltitulo,
               CAST(ISNULL((SELECT SUM(x.nvalor) FROM pagamentos x WHERE x.idconta = c.idconta AND x.ddata <= @Data), 0) AS DECIMAL(18,2)) AS vlpagonadata,
               CAST(ISNULL(c.vltitulo, 0) - ISNULL((SELECT SUM(x.nvalor) FROM pagamentos x WHERE x.idconta = c.idconta AND x.ddata <= @Data), 0) AS DECIMAL(18,2)) AS vlsaldo
        FROM contas c
        LEFT JOIN pessoas p ON p.idPessoa = c.idcreddev
        WHERE c.dtemissao <= @Data
          AND (ISNULL(@idUnidade, '') IN ('', '0') OR CAST(c.idunidade AS VARCHAR(12)) = @idUnidade)) t
    WHERE t.vlsaldo <> 0
    ORDER BY t.dsRazao, t.dtvencimento, t.idconta
GO
-- Supplier closing on a date: the payables emitted up to the date and not fully paid by it.
CREATE PROCEDURE FECHAMENTOFORNECEDOR_ABERTOSNADATA @Data DATETIME, @idUnidade NVARCHAR(20)
AS
    SELECT t.idfornecedor, t.dsRazao, t.idconta, t.idtitulo, t.idparcela, t.idvenda, t.dtemissao, t.dtvencimento, t.idmoeda,
           CAST(t.vltitulo AS DECIMAL(18,2)) AS vltitulo, CAST(t.vlpagonadata AS DECIMAL(18,2)) AS vlpagonadata, CAST(t.vlsaldo AS DECIMAL(18,2)) AS vlsaldo
    FROM (
        SELECT c.idcreddev AS idfornecedor, p.dsRazao, c.idconta, c.idtitulo, c.idparcela, c.idvenda,
               c.dtemissao, c.dtvencimento, c.idmoeda, c.vltitulo,
               CAST(ISNULL((SELECT SUM(x.nvalor) FROM pagamentos x WHERE x.idconta = c.idconta AND x.ddata <= @Data), 0) AS DECIMAL(18,2)) AS vlpagonadata,
               CAST(ISNULL(c.vltitulo, 0) - ISNULL((SELECT SUM(x.nvalor) FROM pagamentos x WHERE x.idconta = c.idconta AND x.ddata <= @Data), 0) AS DECIMAL(18,2)) AS vlsaldo
        FROM contas c
        LEFT JOIN pessoas p ON p.idPessoa = c.idcreddev
        WHERE c.tpconta = 2 AND c.dtemissao <= @Data
          AND (ISNULL(@idUnidade, '') IN ('', '0') OR CAST(c.idunidade AS VARCHAR(12)) = @idUnidade)) t
    WHERE t.vlsaldo <> 0
    ORDER BY t.dsRazao, t.idfornecedor, t.dtvencimento, t.idconta
GO
-- A supplier's payables open on a date, per sale.
CREATE PROCEDURE FECHAMENTOFORNECEDOR_ABERTOSNADATA_PORVENDA @Data DATETIME, @idPessoa INT
AS
    SELECT t.idfornecedor, t.idvenda, CAST(SUM(t.vltitulo) AS DECIMAL(18,2)) AS vltitulo, CAST(SUM(t.vlpagonadata) AS DECIMAL(18,2)) AS vlpagonadata, CAST(SUM(t.vlsaldo) AS DECIMAL(18,2)) AS vlsaldo
    FROM (
        SELECT c.idcreddev AS idfornecedor, ISNULL(c.idvenda, 0) AS idvenda, c.vltitulo,
               CAST(ISNULL((SELECT SUM(x.nvalor) FROM pagamentos x WHERE x.idconta = c.idconta AND x.ddata <= @Data), 0) AS DECIMAL(18,2)) AS vlpagonadata,
               CAST(ISNULL(c.vltitulo, 0) - ISNULL((SELECT SUM(x.nvalor) FROM pagamentos x WHERE x.idconta = c.idconta AND x.ddata <= @Data), 0) AS DECIMAL(18,2)) AS vlsaldo
        FROM contas c
        WHERE c.tpconta = 2 AND c.dtemissao <= @Data AND (ISNULL(@idPessoa, 0) = 0 OR c.idcreddev = @idPessoa)) t
    GROUP BY t.idfornecedor, t.idvenda
    HAVING SUM(t.vlsaldo) <> 0
    ORDER BY t.idfornecedor, t.idvenda
GO
-- A client's accounts on a ledger account (@idPartida; '' or 0: any) open on a date, per sale:
-- receivables add, payables subtract.
CREATE PROCEDURE SP_Contas_ABERTOSNADATA_PORVENDA @Data DATETIME, @idCliente NVARCHAR(20), @idPartida NVARCHAR(20)
AS
    SELECT t.idcliente, t.idvenda, CAST(SUM(t.vlsaldo) AS DECIMAL(18,2)) AS vlsaldo
    FROM (
        SELECT c.idcreddev AS idcliente, ISNULL(c.idvenda, 0) AS idvenda,
               CAST((CASE WHEN c.tpconta = 1 THEN 1 ELSE -1 END) * (ISNULL(c.vltitulo, 0)
                 - ISNULL((SELECT SUM(x.nvalor) FROM pagamentos x WHERE x.idconta = c.idconta AND x.ddata <= @Data), 0)) AS DECIMAL(18,2)) AS vlsaldo
        FROM contas c
        WHERE c.dtemissao <= @Data
          AND (ISNULL(@idCliente, '') IN ('', '0') OR CAST(c.idcreddev AS VARCHAR(12)) = @idCliente)
          AND (ISNULL(@idPartida, '') IN ('', '0') OR CAST(c.idpartida AS VARCHAR(12)) = @idPartida)) t
    GROUP BY t.idcliente, t.idvenda
    HAVING SUM(t.vlsaldo) <> 0
    ORDER BY t.idcliente, t.idvenda
GO
-- A supplier's (0: every supplier's) statement for a period: the balance owed before it, the
-- payables emitted and the payments made in it, and the balance at its end (receivables of the
-- supplier subtract).
CREATE PROCEDURE FECHAMENTOFORNECEDOR_SALDORETROATIVO @DataInicial DATETIME, @DataFinal DATETIME, @idFornecedor INT
AS
    SELECT m.idfornecedor, p.dsRazao,
           CAST(SUM(CASE WHEN m.data < @DataInicial THEN m.valor ELSE 0 END) AS DECIMAL(18,2)) AS vlsaldoanterior,
           CAST(SUM(CASE WHEN m.data >= @DataInicial AND m.tipo = 'T' THEN m.valor ELSE 0 END) AS DECIMAL(18,2)) AS vltitulos,
           CAST(SUM(CASE WHEN m.data >= @DataInicial AND m.tipo = 'P' THEN -m.valor ELSE 0 END) AS DECIMAL(18,2)) AS vlpagamentos,
           CAST(SUM(m.valor) AS DECIMAL(18,2)) AS vlsaldofinal
    FROM (
        SELECT c.idcreddev AS idfornecedor, c.dtemissao AS data, 'T' AS tipo,
               CASE WHEN c.tpconta = 2 THEN ISNULL(c.vltitulo, 0) ELSE -ISNULL(c.vltitulo, 0) END AS valor
        FROM contas c
        WHERE c.dtemissao <= @DataFinal AND (ISNULL(@idFornecedor, 0) = 0 OR c.idcreddev = @idFornecedor)
        UNION ALL
        SELECT c.idcreddev, pg.ddata, 'P', CASE WHEN c.tpconta = 2 THEN -ISNULL(pg.nvalor, 0) ELSE ISNULL(pg.nvalor, 0) END
        FROM pagamentos pg JOIN contas c ON c.idconta = pg.idconta
        WHERE pg.ddata <= @DataFinal AND (ISNULL(@idFornecedor, 0) = 0 OR c.idcreddev = @idFornecedor)) m
    LEFT JOIN pessoas p ON p.idPessoa = m.idfornecedor
    GROUP BY m.idfornecedor, p.dsRazao
    ORDER BY p.dsRazao
GO
-- A person's statement on a ledger account (@idpartida; '' or 0: any) for a period: balance before
-- it, titles and payments in it, balance at its end (receivables add, payables subtract).
CREATE PROCEDURE SP_CONTAS_SALDORETROATIVO @DataInicial DATETIME, @DataFinal DATETIME, @idpartida NVARCHAR(20), @idPessoa INT
AS
    SELECT m.idpessoa, p.dsRazao,
           CAST(SUM(CASE WHEN m.data < @DataInicial THEN m.valor ELSE 0 END) AS DECIMAL(18,2)) AS vlsaldoanterior,
           CAST(SUM(CASE WHEN m.data >= @DataInicial AND m.tipo = 'T' THEN m.valor ELSE 0 END) AS DECIMAL(18,2)) AS vltitulos,
           CAST(SUM(CASE WHEN m.data >= @DataInicial AND m.tipo = 'P' THEN -m.valor ELSE 0 END) AS DECIMAL(18,2)) AS vlpagamentos,
           CAST(SUM(m.valor) AS DECIMAL(18,2)) AS vlsaldofinal
    FROM (
        SELECT c.idcreddev AS idpessoa, c.dtemissao AS data, 'T' AS tipo,
               CASE WHEN c.tpconta = 1 THEN ISNULL(c.vltitulo, 0) ELSE -ISNULL(c.vltitulo, 0) END AS valor
        FROM contas c
        WHERE c.dtemissao <= @DataFinal AND (ISNULL(@idPessoa, 0) = 0 OR c.idcreddev = @idPessoa)
          AND (ISNULL(@idpartida, '') IN ('', '0') OR CAST(c.idpartida AS VARCHAR(12)) = @idpartida)
        UNION ALL
        SELECT c.idcreddev, pg.ddata, 'P', CASE WHEN c.tpconta = 1 THEN -ISNULL(pg.nvalor, 0) ELSE ISNULL(pg.nvalor, 0) END
        FROM pagamentos pg JOIN contas c ON c.idconta = pg.idconta
        WHERE pg.ddata <= @DataFinal AND (ISNULL(@idPessoa, 0) = 0 OR c.idcreddev = @idPessoa)
          AND (ISNULL(@idpartida, '') IN ('', '0') OR CAST(c.idpartida AS VARCHAR(12)) = @idpartida)) m
    LEFT JOIN pessoas p ON p.idPessoa = m.idpessoa
    GROUP BY m.idpessoa, p.dsRazao
    ORDER BY p.dsRazao
GO
-- Balance per title type on a date (titles by emission, @FFperiodo 0, or due date, 1) less what
-- was paid by it; types are ids joined by commas ('' or 0: all).
CREATE PROCEDURE SP_Contas_SaldoRetroativoPorTitulo @DataFinal DATETIME, @idtptitulo NVARCHAR(500), @FFperiodo INT
AS
    SELECT c.idtptitulo, t.dstipotitulo, CASE c.tpconta WHEN 1 THEN 'R' ELSE 'P' END AS TC,
           CAST(SUM(ISNULL(c.vltitulo, 0) - ISNULL((SELECT SUM(x.nvalor) FROM pagamentos x WHERE x.idconta = c.idconta AND x.ddata <= @DataFinal), 0)) AS DECIMAL(18,2)) AS vlsaldo
    FROM contas c
    LEFT JOIN tipotitulo t ON t.idtipotitulo = c.idtptitulo
    WHERE ((ISNULL(@FFperiodo, 0) = 0 AND c.dtemissao <= @DataFinal) OR (@FFperiodo = 1 AND c.dtvencimento <= @DataFinal))
      AND (ISNULL(@idtptitulo, '') IN ('', '0') OR CHARINDEX(',' + CAST(c.idtptitulo AS VARCHAR(12)) + ',', ',' + REPLACE(@idtptitulo, ' ', '') + ',') > 0)
    GROUP BY c.idtptitulo, t.dstipotitulo, CASE c.tpconta WHEN 1 THEN 'R' ELSE 'P' END
    ORDER BY c.idtptitulo
GO
-- A supplier's balance per sale on a date (titles by emission, @QualPeriodo 0, or due date, 1).
CREATE PROCEDURE FechamentoFornecedor_SaldoRetroativoPorVenda @DataFinal DATETIME, @idFornecedor INT, @idVenda INT, @QualPeriodo INT
AS
    SELECT c.idcreddev AS idfornecedor, ISNULL(c.idvenda, 0) AS idvenda,
           CAST(SUM(CASE WHEN c.tpconta = 2 THEN 1 ELSE -1 END * (ISNULL(c.vltitulo, 0)
               - ISNULL((SELECT SUM(x.nvalor) FROM pagamentos x WHERE x.idconta = c.idconta AND x.ddata <= @DataFinal), 0))) AS DECIMAL(18,2)) AS vlsaldo
    FROM contas c
    WHERE ((ISNULL(@QualPeriodo, 0) = 0 AND c.dtemissao <= @DataFinal) OR (@QualPeriodo = 1 AND c.dtvencimento <= @DataFinal))
      AND (ISNULL(@idFornecedor, 0) = 0 OR c.idcreddev = @idFornecedor)
      AND (ISNULL(@idVenda, 0) = 0 OR c.idvenda = @idVenda)
    GROUP BY c.idcreddev, ISNULL(c.idvenda, 0)
    ORDER BY c.idcreddev, ISNULL(c.idvenda, 0)
GO
-- The exchange-rate difference entries of a period (on the units' exchange-difference accounts).
CREATE PROCEDURE DiferencaCambio @DataInicial DATETIME, @DataFinal DATETIME
AS
    SELECT l.idlancamento, l.dtmovimento, l.idreduzido, cc.dscodcontabil, l.dsoperacao, l.vlvalor, l.idexterno,
           l.idvenda, l.idtitulo, l.idfatagrupada, l.dscomplemento
    FROM lancamentos l
    LEFT JOIN contascontabeis cc ON cc.idcontacontabil = l.idreduzido
    WHERE l.dtmovimento BETWEEN @DataInicial AND @DataFinal
      AND l.idreduzido IN (SELECT pc.nDifeCambio FROM parametroscontabeis pc)
    ORDER BY l.dtmovimento, l.idlancamento
GO
