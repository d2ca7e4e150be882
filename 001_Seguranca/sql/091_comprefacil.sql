-- The CompreFacil import (IntegracaoCompreFacil, job P15) of the bookings of Portal Genius (ws row
-- 'Portal Genius' in 090_integrador.sql): the currencies that a booking's items come in, found by
-- their code (dssigla). The default currency is the one of id 1 (the real): an item in any other
-- is converted at the item's rate. Each is put in only where no currency has its code yet.
INSERT INTO Moedas (dsNome, dsSimbolo, dsFatorConversao, dsFatorConversaoInverso, cultureinfo, dssigla)
    SELECT 'Real', 'R$', '*', '/', 'pt-BR', 'BRL' WHERE NOT EXISTS (SELECT 1 FROM Moedas WHERE dssigla = 'BRL')
GO
INSERT INTO Moedas (dsNome, dsSimbolo, dsFatorConversao, dsFatorConversaoInverso, cultureinfo, dssigla)
    SELECT 'Dolar', 'US$', '*', '/', 'en-US', 'USD' WHERE NOT EXISTS (SELECT 1 FROM Moedas WHERE dssigla = 'USD')
GO
