-- The API's sales routes (Vendas/…): the services' tariffs that the receptive sells
-- (Vendas/GetTarifario lists them, Vendas/CadastrarVendasReceptivo takes the service and
-- supplier of the chosen one).
CREATE TABLE tarifaservicos (
    idtarifaservicos INT IDENTITY(1,1) PRIMARY KEY,
    idservico INT NOT NULL,
    idfornecedor INT NULL,
    nValorADT DECIMAL(18,2) NULL,
    nValorCHD DECIMAL(18,2) NULL,
    nValorReduzida DECIMAL(18,2) NULL,
    nValorMelhorIdade DECIMAL(18,2) NULL,
    -- the import's tariff lookup (cTarifarios): infant value, net values, validity, kind of
    -- transfer (1 regular, 2 private; NULL both), currency and group size (NULL: open)
    nValorINF DECIMAL(18,2) NULL,
    nNetADT DECIMAL(18,2) NULL,
    nNetCHD DECIMAL(18,2) NULL,
    nNetINF DECIMAL(18,2) NULL,
    nNetMelhorIdade DECIMAL(18,2) NULL,
    nNetReduzida DECIMAL(18,2) NULL,
    dtInicial DATETIME NULL,
    dtFinal DATETIME NULL,
    idTipoTransfer INT NULL,
    idMoeda INT NULL,
    nPaxMin INT NULL,
    nPaxMax INT NULL
)
GO
