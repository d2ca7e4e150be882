-- The booking integrations InfoTravel and Travel Compositor, whose default currency
-- (id 1, MoedaPadrao) 091_comprefacil.sql puts in: the default records of each kind of service
-- (cIntegrador.BuscarServicoPadrao): a booking's supplier, card brand, hotel or airline without a
-- row of its own in Integrador takes these; onasys 19723 is the supplier to be registered (the
-- imports note "Cadastrar ... no integrador" on an item that takes it).
INSERT INTO Integrador (dsChave, onasys, agrupamento, flativo, servicopadrao, tipoagrupamento) VALUES
    ('fornecedornaolocalizado', 19723, NULL, 1, 'Servico', NULL),
    ('fornecedornaolocalizadoHotel', 19723, NULL, 1, 'Hotel', NULL),
    ('fornecedornaolocalizadoAereo', 19723, NULL, 1, 'Aereo', NULL),
    ('fornecedornaolocalizadoIngresso', 19723, NULL, 1, 'Ingresso', NULL),
    ('cartaonaolocalizado', 19723, 0, 1, 'Cartao', 'contas')
GO
-- The payer's address of a sale's payment (InfoTravel's import): postal code, street, number,
-- complement, district, city, state and the city's IBGE code.
ALTER TABLE cartoesdavenda ADD
    cep NVARCHAR(10) NULL,
    endereco NVARCHAR(300) NULL,
    numero NVARCHAR(20) NULL,
    complemento NVARCHAR(100) NULL,
    bairro NVARCHAR(100) NULL,
    cidade NVARCHAR(100) NULL,
    estado NVARCHAR(2) NULL,
    idibge INT NULL
GO
-- The country (ISO code, e.g. BR) of a unit: its issuers' (cUsuario.PegarDadosEmissor, Sigla); an
-- InfoTravel hotel or flight to that country takes the supplier's national service.
ALTER TABLE unidades ADD dssiglapais NVARCHAR(2) NULL
GO
