-- The affiliates' system and the CRM: the ws rows that point them at the
-- services stand-in (stubs/services, default port 9100 on 127.0.0.1). Afiliados: dsurl the paged
-- list of bookings (ConsultaOSAfiliadosII), idCategoriaComissao/idCategoriaComissaoExterno the
-- commission categories of the import (none here); AfiliadosWebHook: the webhook's default issuer and
-- client (idEmissorPadrao, idClientePadrao: none here); BitrixCard: dsurl the card creation
-- (criaCardPassageiroBitrix).
INSERT INTO ws (dssigla, dsws, flativo, dsurl) VALUES
    ('AF', 'Afiliados', 1, 'http://127.0.0.1:9100/afiliados/reservas'),
    ('AFW', 'AfiliadosWebHook', 1, 'http://127.0.0.1:9100/afiliados/'),
    ('BITRIX', 'BitrixCard', 1, 'http://127.0.0.1:9100/bitrix/cards')
GO
