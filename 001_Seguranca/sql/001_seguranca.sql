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
    dsemail NVARCHAR(100) NULL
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
