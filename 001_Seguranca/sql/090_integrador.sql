-- IntegradorController: the tokens kept per integrator, the partner ticket API's
-- countries and issued vouchers, its partner id, and the ws rows that point each integrator at the
-- services stand-in (stubs/services, default port 9100 on 127.0.0.1): dsurl the token (or, for
-- Limber, the API's base address), dsurl2 the bookings.

-- The token of each integrator and its validity (API.Model.Token).
CREATE TABLE Token (
    idToken INT IDENTITY(1,1) PRIMARY KEY,
    integrador NVARCHAR(100) NULL,
    token NVARCHAR(MAX) NULL,
    token_type NVARCHAR(50) NULL,
    criado DATETIME NULL,
    expira_em INT NULL,
    validade DATETIME NULL
)
GO
CREATE TABLE paisesLimber (
    idPais NVARCHAR(20) NULL,
    nomePais NVARCHAR(150) NULL
)
GO
-- The partner's vouchers by locator; STATUS 'C' once cancelled.
CREATE TABLE voucherEmitidoLimber (
    id INT IDENTITY(1,1) PRIMARY KEY,
    localizador NVARCHAR(50) NULL,
    STATUS NVARCHAR(1) NULL
)
GO
INSERT INTO ws (dssigla, dsws, flativo, dsurl, dsurl2, dsuser, dssenha, client_id, codintegrador) VALUES
    ('LIMBER', 'Limber', 1, 'http://127.0.0.1:9100/limber/', NULL, 'agencia', 'standin', NULL, NULL),
    ('PORTAL', 'Portal Genius', 1, 'http://127.0.0.1:9100/portalgenius/token', 'http://127.0.0.1:9100/portalgenius/api/', 'agencia', 'standin', 'backoffice', NULL),
    ('IT', 'InfoTravel', 1, 'http://127.0.0.1:9100/infotravel/token', 'http://127.0.0.1:9100/infotravel/', 'agencia', 'standin', 'backoffice', '77'),
    ('TC', 'Travel Compositor', 1, 'http://127.0.0.1:9100/travelcompositor/token', 'http://127.0.0.1:9100/travelcompositor', 'agencia', 'standin', NULL, '42')
GO
INSERT INTO parametros (nmparametro, vlparametro) VALUES ('idParceiroLimber', '10')
GO
