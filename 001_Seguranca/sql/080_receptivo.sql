-- Receptive imports (ImportacaoReceptivo): the integrators' codes, the logs of
-- the affiliates portal and of the CRM, and the combos' tariffs.

-- What an integrator's code stands for in the back office (funcoes.BuscarDadosIntegrador and
-- BuscarTipoPagamento): dsChave such as "clientenaolocalizado", "fornecedornaolocalizado" or a
-- payment method / card brand; onasys is the back office's id (client, supplier or operator),
-- agrupamento the payment grouping of a payment method. For cIntegrador: the integrator's person
-- and unit, provider name (emissor), air services (nacional, internacional), markup, and the kind
-- of service the row is the default for (servicopadrao). For API.Model.Integrador: how a payment
-- method's onasys is grouped (tipoagrupamento "pessoas": the card operator, else the accounting
-- account).
CREATE TABLE Integrador (
    idIntegrador INT IDENTITY(1,1) PRIMARY KEY,
    dsChave NVARCHAR(100) NOT NULL,
    onasys INT NOT NULL,
    agrupamento INT NULL,
    flativo BIT NOT NULL DEFAULT 1,
    pessoa INT NULL,
    unidade INT NULL,
    emissor NVARCHAR(200) NULL,
    nacional INT NULL,
    internacional INT NULL,
    markup INT NULL,
    servicopadrao NVARCHAR(50) NULL,
    tipoagrupamento NVARCHAR(20) NULL
)
GO
-- What the affiliates portal sent and the failures importing it (cAfiliadosLog).
CREATE TABLE AfiliadosLog (
    id INT IDENTITY(1,1) PRIMARY KEY,
    [DataInclusão] DATETIME NULL,
    Operacao NVARCHAR(100) NULL,
    Json NVARCHAR(MAX) NULL
)
GO
-- The CRM (Bitrix) card of a sale: the request and the reply, with the deal and contact ids (cBitrixLog).
CREATE TABLE BitrixLog (
    id INT IDENTITY(1,1) PRIMARY KEY,
    idDeal INT NULL,
    idContato INT NULL,
    idVenda INT NULL,
    [DataInclusão] DATETIME NULL,
    Operacao NVARCHAR(50) NULL,
    Json NVARCHAR(MAX) NULL
)
GO
-- The services of a combo (package idPacote) for a period: the service, its supplier and its
-- tariff (tarifaservicos) (cTarifariosPacoteServico).
CREATE TABLE TarifariosPacoteServico (
    idTarifarioPacoteServico INT IDENTITY(1,1) PRIMARY KEY,
    idPacote INT NOT NULL,
    idServico INT NULL,
    idFornecedor INT NULL,
    idTarifario INT NULL,
    dtInicial DATETIME NULL,
    dtFinal DATETIME NULL
)
GO
-- The combo prices of a combo's service, by period, kind of transfer (1 regular, 2 private; NULL
-- both), currency and group size (nPaxMin..nPaxMax): sale and net value per passenger type
-- (cTarifariosItensCombo).
CREATE TABLE TarifariosItensCombo (
    idTarifarioItemCombo INT IDENTITY(1,1) PRIMARY KEY,
    idTarifarioPacoteServico INT NOT NULL,
    dtInicial DATETIME NULL,
    dtFinal DATETIME NULL,
    idTipoTransfer INT NULL,
    idMoeda INT NULL,
    nPaxMin INT NULL,
    nPaxMax INT NULL,
    nValorADT DECIMAL(18,2) NULL,
    nValorCHD DECIMAL(18,2) NULL,
    nValorINF DECIMAL(18,2) NULL,
    nValorMelhorIdade DECIMAL(18,2) NULL,
    nValorReduzida DECIMAL(18,2) NULL,
    nNetADT DECIMAL(18,2) NULL,
    nNetCHD DECIMAL(18,2) NULL,
    nNetINF DECIMAL(18,2) NULL,
    nNetMelhorIdade DECIMAL(18,2) NULL,
    nNetReduzida DECIMAL(18,2) NULL
)
GO
