-- The Wooba import: the card an imported sale was paid with (cIntegracaoCartoes) and
-- the flights of its air items (cDadosVoo).
CREATE TABLE integracaocartoes (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Venda INT NOT NULL,
    Titular NVARCHAR(200) NULL,
    Bandeira NVARCHAR(50) NULL,
    NumeroCartao NVARCHAR(50) NULL,
    Validade NVARCHAR(20) NULL,
    Emissao DATETIME NULL,
    Parcelas INT NULL,
    Valor DECIMAL(18,2) NULL,
    Autorizacao NVARCHAR(50) NULL,
    Moeda NVARCHAR(10) NULL,
    PagamentoId INT NULL
)
GO
CREATE TABLE dadosvoo (
    idDadosVoo INT IDENTITY(1,1) PRIMARY KEY,
    idVenda INT NOT NULL,
    idSeqItens INT NOT NULL,
    dsVoo NVARCHAR(50) NULL,
    dData DATETIME NULL,
    dsOrigem NVARCHAR(10) NULL,
    dsHorario NVARCHAR(10) NULL,
    dDataChegada DATETIME NULL,
    dsDestino NVARCHAR(10) NULL,
    dsHorarioChegada NVARCHAR(10) NULL
)
GO
