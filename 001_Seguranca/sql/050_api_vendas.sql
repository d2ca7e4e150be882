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
    nValorMelhorIdade DECIMAL(18,2) NULL
)
GO
