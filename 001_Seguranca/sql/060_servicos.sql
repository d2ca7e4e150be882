-- What the API sends to outside services: the invoices and notices sent by mail,
-- the NFS-e sent to the provider with their log and control sequence, and the seed rows that
-- point each outside service (table ws) at its stand-in (stubs/services, default port 9100;
-- start.sh and the tests put their own port in) and the mail templates and addresses the jobs read.

-- Invoices (tipoFatura FATURA or a title type) and financing notices (Financiamento) sent by
-- mail: to whom, about which invoice or sale and due date; flvencida 1: an overdue notice.
CREATE TABLE faturasenviadas (
    idfaturaenviada INT IDENTITY(1,1) PRIMARY KEY,
    idCliente INT NULL,
    fatura INT NULL,
    tipoFatura NVARCHAR(30) NULL,
    vencimento DATETIME NULL,
    dataEnvio DATETIME NULL,
    email NVARCHAR(300) NULL,
    documento NVARCHAR(30) NULL,
    flvencida INT NULL
)
GO
-- The invoices whose mail could not be sent (no address, or the server refused it).
CREATE TABLE faturasnaoenviadas (
    idfaturanaoenviada INT IDENTITY(1,1) PRIMARY KEY,
    idCliente INT NULL,
    fatura INT NULL,
    tipoFatura NVARCHAR(30) NULL,
    vencimento DATETIME NULL,
    dataEnvio DATETIME NULL,
    email NVARCHAR(300) NULL,
    documento NVARCHAR(30) NULL
)
GO
-- The NFS-e sent to the provider, by reference (ref); the provider's callback fills Numero and the links.
CREATE TABLE NFSe (
    idNFSe INT IDENTITY(1,1) PRIMARY KEY,
    ref NVARCHAR(60) NOT NULL,
    idLancamento INT NULL,
    idVendaPax INT NULL,
    Status NVARCHAR(50) NULL,
    DataEmissao DATETIME NULL,
    LoteNFSe NVARCHAR(50) NULL,
    Serie NVARCHAR(10) NULL,
    RPS NVARCHAR(20) NULL,
    DocTomador NVARCHAR(20) NULL,
    Valor DECIMAL(18,2) NULL,
    DtHoraEnvio DATETIME NULL,
    idUsuario INT NULL,
    idVenda INT NULL,
    Unidade INT NULL,
    Numero NVARCHAR(30) NULL,
    UrlPortal NVARCHAR(500) NULL,
    UrlDanfse NVARCHAR(500) NULL,
    CaminhoXML NVARCHAR(500) NULL,
    DtHoraProc DATETIME NULL,
    mensagem NVARCHAR(500) NULL
)
GO
-- What was sent to and received from the NFS-e provider, by reference.
CREATE TABLE NotasFiscais_Log (
    id INT IDENTITY(1,1) PRIMARY KEY,
    reference NVARCHAR(60) NULL,
    [DataInclusão] DATETIME NULL,
    Json NVARCHAR(MAX) NULL,
    Operacao NVARCHAR(200) NULL
)
GO
-- Each row takes the next number of the NFS-e references.
CREATE TABLE sequenciacontrole_nf (
    idsequencia INT IDENTITY(1,1) PRIMARY KEY,
    dsprocedimento NVARCHAR(100) NULL,
    dtinclusao DATETIME NULL DEFAULT GETDATE()
)
GO
INSERT INTO ws (dssigla, dsws, flativo, dsurl) VALUES ('FOCUSNFSE', 'Focus NFe', 1, 'http://127.0.0.1:9100/nfse/v2')
GO
INSERT INTO parametros (nmparametro, vlparametro) VALUES ('EmailNotificacaoNFSe', 'nfse@agencia.example')
INSERT INTO parametros (nmparametro, vlparametro) VALUES ('EmailFaturaAssunto', 'Fatura com vencimento em #VENCIMENTO')
INSERT INTO parametros (nmparametro, vlparametro) VALUES ('EmailFaturaCorpo', '<p>#TITULO, com vencimento em #VENCIMENTO, estão disponíveis.</p>')
INSERT INTO parametros (nmparametro, vlparametro) VALUES ('EmailFaturaVencidaAssunto', 'Faturas vencidas')
INSERT INTO parametros (nmparametro, vlparametro) VALUES ('EmailFaturaVencidaCorpo', '<p>Consta em aberto o pagamento das faturas abaixo:</p>')
GO
