-- The Wooba sales integration (IntegracaoWooba): the ws row that points it at the
-- services stand-in (stubs/services, /wooba on the default port 9100): dsurl the API's base
-- address, dsuser and dssenha the company's credentials, Token the developer token, ChavePublica
-- (RSA, XML) the key that the access code (CodigoAcesso and the day) is encrypted with, tourcode the
-- transaction types listed (comma-separated), floperadora the operator (API.Model.Wooba.Operadoras).
INSERT INTO ws (dssigla, dsws, flativo, dsurl, dsuser, dssenha, Token, ChavePublica, CodigoAcesso, tourcode, floperadora) VALUES
    ('WOOBA', 'Wooba', 1, 'http://127.0.0.1:9100/wooba', 'agencia', 'standin', 'standin',
     '<RSAKeyValue><Modulus>tM+j4vcRS3KWPhyFLR6eHuH4xQejfnrmevtz3CfiV6b+qT0XwBqtHVJs0C2f7EENFfel4dfBwSNaiT0SjoBhkkyl/WGAiGxnYEruURLXEvWJS3z27gM438UfFx0rABleKbT5BJML6AFeZI2jZeqXHj99E7HLR87w5npineQCZQU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>',
     'standin', '1', 1)
GO
-- The integrations' default supplier settings (servicopadrao 'Fornecedor'): its markup.
INSERT INTO Integrador (dsChave, onasys, flativo, markup, servicopadrao) VALUES ('Fornecedor', 0, 1, 0, 'Fornecedor')
GO
