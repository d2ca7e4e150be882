-- The booking integrations InfoTravel and TravelCompositor.

-- The company's commission settings for a service, supplier and provider (cPerEmpresa):
-- commission and over percentages, the pass-on percentage and over, the deflators of commission
-- and pass-on, the card fee, and whether the DU fee applies (TemTaxaDu 'S'/'N').
CREATE TABLE PerEmpresa (
    idPerEmpresa INT IDENTITY(1,1) PRIMARY KEY,
    IdEmpresa INT NOT NULL DEFAULT 0,
    IdServico INT NOT NULL DEFAULT 0,
    IdFornecedor INT NOT NULL DEFAULT 0,
    idPrestador INT NOT NULL DEFAULT 0,
    PerEmpresa DECIMAL(9,4) NULL,
    PerOver DECIMAL(9,4) NULL,
    PerOverAdic DECIMAL(9,4) NULL,
    PerRepasse DECIMAL(9,4) NULL,
    OverRepasse DECIMAL(9,4) NULL,
    IndiceComissao DECIMAL(9,4) NULL,
    IndiceRepasse DECIMAL(9,4) NULL,
    TaxaCCCF DECIMAL(9,4) NULL,
    TemTaxaDu NVARCHAR(1) NULL
)
GO
