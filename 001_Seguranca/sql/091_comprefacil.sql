-- The currencies that the integrators' bookings come in, found by their code (dssigla). The default
-- currency, which the imports (CompreFacil, InfoTravel, Travel Compositor, Wooba) load as the one of
-- id 1, is the real: an item in any other is converted at the item's rate.
INSERT INTO Moedas (dsNome, dsSimbolo, dsFatorConversao, dsFatorConversaoInverso, cultureinfo, dssigla) VALUES
    ('Real', 'R$', '*', '/', 'pt-BR', 'BRL'),
    ('Dolar', 'US$', '*', '/', 'en-US', 'USD')
GO
