-- Users, units and the companies that use the API.
CREATE TABLE unidades (
    idunidade INT IDENTITY(1,1) PRIMARY KEY,
    nmunidade NVARCHAR(100) NOT NULL,
    dsrazao NVARCHAR(150) NULL,
    dscnpj NVARCHAR(20) NULL,
    dsendereco NVARCHAR(200) NULL,
    dscidade NVARCHAR(100) NULL,
    dsuf NVARCHAR(2) NULL,
    dstelefone NVARCHAR(30) NULL,
    dsemail NVARCHAR(100) NULL,
    idUnidadeOperacional INT NULL,
    dsnumero NVARCHAR(20) NULL,
    dsbairro NVARCHAR(100) NULL,
    dsdadosbancarios NVARCHAR(500) NULL,
    dslogo NVARCHAR(200) NULL,
    TokenFocus NVARCHAR(100) NULL,
    -- 1: the unit sells as a receptive agency (its imported bookings become receptive sales).
    flreceptivo INT NULL
)
GO
CREATE TABLE usuarios (
    idusuario INT IDENTITY(1,1) PRIMARY KEY,
    nmusuario NVARCHAR(100) NOT NULL,
    dssenha NVARCHAR(64) NOT NULL,
    idpessoa INT NULL,
    idunidade INT NULL,
    flativo BIT NOT NULL DEFAULT 1
)
GO
CREATE TABLE EmpresaAPI (
    idempresa INT IDENTITY(1,1) PRIMARY KEY,
    Nome NVARCHAR(150) NOT NULL,
    cnpj NVARCHAR(20) NOT NULL,
    IpExterno NVARCHAR(50) NULL,
    IpInterno NVARCHAR(50) NULL,
    ativo BIT NOT NULL DEFAULT 1
)
GO
CREATE TABLE parametros (
    idparametro INT IDENTITY(1,1) PRIMARY KEY,
    nmparametro NVARCHAR(100) NOT NULL,
    vlparametro NVARCHAR(500) NULL
)
GO
-- The outside services (payment gateways, integrators, NFS-e...), one row each by dssigla:
-- base URLs, notification URL, credentials and the integrator's sale settings (cWS).
CREATE TABLE ws (
    idws INT IDENTITY(1,1) PRIMARY KEY,
    dssigla NVARCHAR(50) NOT NULL,
    dsws NVARCHAR(100) NULL,
    flativo BIT NOT NULL DEFAULT 1,
    dsurl NVARCHAR(500) NULL,
    dsurl2 NVARCHAR(500) NULL,
    dsUrlNotificacao NVARCHAR(500) NULL,
    dsuser NVARCHAR(150) NULL,
    dssenha NVARCHAR(150) NULL,
    Token NVARCHAR(1000) NULL,
    ChavePublica NVARCHAR(1000) NULL,
    client_id NVARCHAR(150) NULL,
    CodigoAcesso NVARCHAR(150) NULL,
    codintegrador NVARCHAR(50) NULL,
    tourcode NVARCHAR(500) NULL,
    floperadora INT NULL,
    emailconsultor INT NULL,
    idCategoriaComissao INT NULL,
    idCategoriaComissaoExterno INT NULL,
    perRepasse DECIMAL(18,4) NULL,
    vlRav DECIMAL(18,2) NULL,
    idEmissorPadrao INT NULL,
    idClientePadrao INT NULL
)
GO
