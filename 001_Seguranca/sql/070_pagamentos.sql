-- Payment gateways (PagamentosController): their log and the ws rows that point each
-- gateway at the services stand-in (stubs/services, default port 9100 on 127.0.0.1). The accounts
-- their payments are booked to are Integrador rows (dsChave PGS_VISA_MASTERCARD, PGS_OUTRAS, PIX,
-- PIX_PM, PM_MASTER_VISA, PM_ELO, PM_AMEX, MERCADOPAGO, PIXMP, CIELO, TURPAG).

-- Log of each call to PagSeguro and Cielo and of their notifications (cPagSeguroLog).
CREATE TABLE PagSeguroLog (
    id INT IDENTITY(1,1) PRIMARY KEY,
    idPagSeguro NVARCHAR(100) NULL,
    [DataInclsão] DATETIME NULL,
    Json NVARCHAR(MAX) NULL,
    Operacao NVARCHAR(50) NULL
)
GO
INSERT INTO ws (dssigla, dsws, flativo, dsurl, dsurl2, dsUrlNotificacao, Token, ChavePublica) VALUES
    ('PGS', 'PagSeguro', 1, 'http://127.0.0.1:9100/pagseguro', 'http://127.0.0.1:9100/pagseguro/', 'http://127.0.0.1:8080/Pagamentos/ReceberNotificacao', 'pagseguro-standin', NULL),
    ('PM', 'Pagar.me', 1, 'http://127.0.0.1:9100/pagarme', NULL, NULL, 'sk_pagarme_standin', NULL),
    ('MP', 'Mercado Pago', 1, 'http://127.0.0.1:9100/mercadopago', NULL, NULL, 'mercadopago-standin', NULL),
    ('CIELO', 'Cielo', 1, NULL, 'http://127.0.0.1:9100/cielo', NULL, 'cielo-merchantkey-standin', 'cielo-merchantid-standin'),
    ('CIELO_query', 'Cielo (consultas)', 1, NULL, 'http://127.0.0.1:9100/cielo/1/', NULL, 'cielo-merchantkey-standin', 'cielo-merchantid-standin'),
    ('TURPAG', 'Turpag', 1, 'http://127.0.0.1:9100/turpag', NULL, NULL, 'turpag-standin', NULL),
    ('Briverix Email', 'Briverix (recibo por e-mail)', 1, 'http://127.0.0.1:9100/recibos/', NULL, NULL, NULL, NULL)
GO
INSERT INTO parametros (nmparametro, vlparametro) VALUES ('tokenPagSeguro', 'pagseguro-standin')
GO
-- service status ids that ListarItensPagamentosDistribuidos leaves out; "0" lists every item
INSERT INTO parametros (nmparametro, vlparametro) VALUES ('statusservicoscancelados', '0')
GO
