-- Packages, tariffs, catalogue lookups, online-shop content, service orders and surveys
-- (library jobs L9-L14), with the shared tables their queries join (accounts and entries: 040_contabil.sql).

-- Shared lookups: people, services, currencies, cities, room types and board plans.
CREATE TABLE pessoas (
    idPessoa INT IDENTITY(1,1) PRIMARY KEY,
    dsRazao NVARCHAR(150) NULL,
    nmfantasia NVARCHAR(150) NULL,
    idCategoria NVARCHAR(50) NULL,
    tpimposto NVARCHAR(10) NULL,
    nPerImposto DECIMAL(18,2) NULL,
    idmoedacobranca INT NULL,
    dsfatura NVARCHAR(50) NULL,
    nrcep NVARCHAR(10) NULL
)
GO
CREATE TABLE Servicos (
    IdServico INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(150) NOT NULL,
    dsCateg NVARCHAR(5) NULL,
    nNacInt INT NULL
)
GO
CREATE TABLE Moedas (
    IdMoeda INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(50) NOT NULL,
    dsSimbolo NVARCHAR(10) NULL,
    dsFatorConversao NVARCHAR(20) NULL,
    cultureinfo NVARCHAR(10) NULL
)
GO
CREATE TABLE cepcidades (
    idcepcidade INT IDENTITY(1,1) PRIMARY KEY,
    dscidade NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE TipoQuartos (
    IdTipoQuarto INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(50) NOT NULL
)
GO
CREATE TABLE OcupacaoQuartos (
    idOcupacaoQuartos INT IDENTITY(1,1) PRIMARY KEY,
    dsDescricao NVARCHAR(50) NOT NULL
)
GO
CREATE TABLE RegimeHotel (
    IdRegimeHotel INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE perpromotor (
    idperpromotor INT IDENTITY(1,1) PRIMARY KEY,
    idpromotor INT NOT NULL,
    percomissao DECIMAL(18,2) NOT NULL
)
GO
CREATE TABLE vendames (
    idvenda INT IDENTITY(1,1) PRIMARY KEY,
    ididioma INT NULL
)
GO
CREATE TABLE VendaItens (
    iditem INT IDENTITY(1,1) PRIMARY KEY,
    idvenda INT NOT NULL,
    idguia INT NULL
)
GO

-- L9: packages, their items, hotel blocks and prices.
CREATE TABLE Pacotes (
    IdPacote INT IDENTITY(1,1) PRIMARY KEY,
    DsNome NVARCHAR(150) NOT NULL,
    dtinicio DATETIME NULL,
    dtfim DATETIME NULL,
    nativo INT NULL,
    nNacInt INT NULL,
    nSistema INT NULL,
    qtdias INT NULL,
    descricaoCompleta NVARCHAR(MAX) NULL,
    aditivoPacote NVARCHAR(MAX) NULL,
    aditivoHotel NVARCHAR(MAX) NULL
)
GO
CREATE TABLE Pacotes_Itens (
    idChave INT IDENTITY(1,1) PRIMARY KEY,
    idPacote INT NOT NULL,
    idServico INT NULL,
    idFornecedor INT NULL,
    idPrestador INT NULL,
    idMoeda INT NULL,
    idBaseTarifaria INT NULL,
    idDestino INT NULL,
    idRegime INT NULL,
    idTipoQuarto INT NULL,
    dsLocalizador NVARCHAR(50) NULL,
    dsOpcao NVARCHAR(100) NULL,
    dsOrigem NVARCHAR(100) NULL,
    dsDestinos NVARCHAR(200) NULL,
    dsDescricao1 NVARCHAR(500) NULL,
    dsDescricao2 NVARCHAR(500) NULL,
    dsDescricao3 NVARCHAR(500) NULL,
    dsDescricao4 NVARCHAR(500) NULL,
    dDataIn DATETIME NULL,
    dDataOut DATETIME NULL,
    nNoites INT NULL,
    nEmitirNaInclusao INT NULL,
    nTarifa DECIMAL(18,2) NULL,
    nTarifaNet DECIMAL(18,2) NULL,
    nTaxasBRL INT NULL,
    nTaxaDU DECIMAL(18,2) NULL,
    nTaxaEmbarque DECIMAL(18,2) NULL,
    nOutrasTaxas DECIMAL(18,2) NULL,
    nperComissaoRepasse DECIMAL(18,2) NULL,
    nperPromotor DECIMAL(18,2) NULL,
    nperEmissor DECIMAL(18,2) NULL
)
GO
CREATE TABLE Pacotes_Bloq_Hotel (
    idPacoteBloqHotel INT IDENTITY(1,1) PRIMARY KEY,
    idPacote INT NOT NULL,
    idHotel INT NULL,
    idFornecedor INT NULL,
    idRegime INT NULL,
    idServico INT NULL,
    qtdias INT NULL
)
GO
CREATE TABLE Pacotes_Bloqueio_Quartos (
    idbloqueioquarto INT IDENTITY(1,1) PRIMARY KEY,
    idPacoteBloqHotel INT NOT NULL,
    dia DATETIME NULL,
    guid NVARCHAR(50) NULL,
    qtdQuartos INT NULL,
    quartosDisponiveis INT NULL
)
GO
CREATE TABLE Pacotes_TarifaHotel (
    idPacoteTarifaHotel INT IDENTITY(1,1) PRIMARY KEY,
    idpacote INT NULL,
    idPacoteBloqHotel INT NULL,
    dsOpcao NVARCHAR(100) NULL,
    nOrdemPrecos INT NULL
)
GO
CREATE TABLE Pacotes_ValorVenda (
    idPacotes_ValorVenda INT IDENTITY(1,1) PRIMARY KEY,
    idpacote INT NOT NULL,
    idMoeda INT NULL,
    idtipoquarto INT NULL,
    qtdeVagas INT NULL,
    dsOpcao NVARCHAR(100) NULL,
    dsOpcaoPacote NVARCHAR(100) NULL,
    nValorComissao DECIMAL(18,2) NULL,
    nTipoValorComissao INT NULL
)
GO
-- A package's closing: its accounting entries totalled per account (@tpFechamento 1) or per sale (any other value).
CREATE PROCEDURE Grupo_Fechamento @idPacote INT, @tpFechamento INT
AS
BEGIN
    IF @tpFechamento = 1
        SELECT lan.idreduzido, con.nmcontacontabil, lan.dsoperacao, SUM(lan.vlvalor) AS vlvalor
        FROM lancamentos lan
        LEFT JOIN contascontabeis con ON con.idcontacontabil = lan.idreduzido
        WHERE lan.idpacote = @idPacote
        GROUP BY lan.idreduzido, con.nmcontacontabil, lan.dsoperacao
        ORDER BY lan.idreduzido, lan.dsoperacao
    ELSE
        SELECT lan.idvenda, lan.dsoperacao, SUM(lan.vlvalor) AS vlvalor
        FROM lancamentos lan
        WHERE lan.idpacote = @idPacote
        GROUP BY lan.idvenda, lan.dsoperacao
        ORDER BY lan.idvenda, lan.dsoperacao
END
GO
-- The hotel blocks of a package: each hotel with its days and its blocked, free and reserved rooms.
CREATE PROCEDURE Pacotes_ListaBloqueioHotel @idPacote INT
AS
BEGIN
    SELECT pbh.idPacoteBloqHotel, pbh.idHotel, p.dsRazao AS hotel, pbh.qtdias,
           MIN(pbq.dia) AS dtinicio, MAX(pbq.dia) AS dtfim,
           ISNULL(SUM(pbq.qtdQuartos), 0) AS qtdQuartos,
           ISNULL(SUM(pbq.quartosDisponiveis), 0) AS quartosDisponiveis,
           ISNULL(SUM(pbq.qtdQuartos - pbq.quartosDisponiveis), 0) AS reservados
    FROM Pacotes_Bloq_Hotel pbh
    LEFT JOIN Pacotes_Bloqueio_Quartos pbq ON pbq.idPacoteBloqHotel = pbh.idPacoteBloqHotel
    LEFT JOIN pessoas p ON p.idPessoa = pbh.idHotel
    WHERE pbh.idPacote = @idPacote
    GROUP BY pbh.idPacoteBloqHotel, pbh.idHotel, p.dsRazao, pbh.qtdias
    ORDER BY pbh.idPacoteBloqHotel
END
GO

-- L10: tariffs of guides and hotel items.
CREATE TABLE Idiomas (
    idIdioma INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(50) NOT NULL,
    flidioma BIT NOT NULL DEFAULT 0
)
GO
CREATE TABLE TarifarioGuia (
    idTarifarioGuia INT IDENTITY(1,1) PRIMARY KEY,
    idIdioma INT NOT NULL,
    valor DECIMAL(18,2) NOT NULL
)
GO
CREATE TABLE TarifarioItemGuia (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    IdTarifarioItem INT NULL,
    Idioma INT NULL,
    Valor DECIMAL(18,2) NULL
)
GO
CREATE TABLE Tarifario (
    idTarifario INT IDENTITY(1,1) PRIMARY KEY,
    idServico INT NULL,
    idForncedor INT NULL,
    dtVendaInicial DATETIME NULL,
    dtVendaFinal DATETIME NULL
)
GO
CREATE TABLE TarifarioItemHotel (
    idTarifarioItemHotel INT IDENTITY(1,1) PRIMARY KEY,
    idTarifario INT NOT NULL,
    idSeqItensHotel INT NULL,
    idTipoRegime INT NOT NULL,
    idTipoQuarto INT NOT NULL,
    idMoedaVenda INT NOT NULL,
    nValorVendaSgl DECIMAL(18,2) NULL,
    nValorVendaDpl DECIMAL(18,2) NULL,
    nValorVendaTpl DECIMAL(18,2) NULL,
    nValorVendaQdp DECIMAL(18,2) NULL,
    nValorVendaQui DECIMAL(18,2) NULL,
    nValorVendaSex DECIMAL(18,2) NULL,
    idMoedaNet INT NOT NULL,
    nValorNetSgl DECIMAL(18,2) NULL,
    nValorNetDpl DECIMAL(18,2) NULL,
    nValorNetTpl DECIMAL(18,2) NULL,
    nValorNetQdp DECIMAL(18,2) NULL,
    nValorNetQui DECIMAL(18,2) NULL,
    nValorNetSex DECIMAL(18,2) NULL
)
GO

-- L11: catalogue lookups.
CREATE TABLE hof_regimes (
    idregime INT IDENTITY(1,1) PRIMARY KEY,
    dsregime NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE RegioesBrasil (
    IdRegiaoBrasil INT IDENTITY(1,1) PRIMARY KEY,
    dsNome NVARCHAR(50) NOT NULL
)
GO
CREATE TABLE regioesestado (
    idregiaoestado INT IDENTITY(1,1) PRIMARY KEY,
    dsnome NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE GruposDeGrupoServico (
    idGrupo INT IDENTITY(1,1) PRIMARY KEY,
    nomeGrupo NVARCHAR(100) NOT NULL,
    qtdeLinhas INT NULL
)
GO
CREATE TABLE roomlist_eventos (
    idroomlist INT IDENTITY(1,1) PRIMARY KEY,
    idpacote INT NULL,
    idPacoteBloqHotel INT NULL,
    nmhospede NVARCHAR(150) NULL
)
GO
CREATE TABLE reservaspessoas (
    idreservapessoa INT IDENTITY(1,1) PRIMARY KEY,
    idreservahotel INT NOT NULL,
    dsnomepessoa NVARCHAR(100) NULL,
    dssobrenome NVARCHAR(100) NULL,
    dstipo NVARCHAR(10) NULL,
    nridade INT NULL
)
GO
CREATE TABLE contratos (
    idcontrato INT IDENTITY(1,1) PRIMARY KEY,
    nrcontrato NVARCHAR(30) NULL,
    idpessoa INT NULL
)
GO
CREATE TABLE arquivoremessa (
    idarquivoremessa INT IDENTITY(1,1) PRIMARY KEY,
    idbanco INT NOT NULL,
    nrnsnumero NVARCHAR(30) NOT NULL,
    nrparcela INT NULL,
    dtvencimento DATETIME NULL
)
GO
CREATE TABLE ocorrencias (
    idocorrencia INT PRIMARY KEY,
    dsdescricao NVARCHAR(200) NOT NULL
)
GO
CREATE TABLE ocorrenciasmotivo (
    idocorrenciamotivo INT IDENTITY(1,1) PRIMARY KEY,
    idmotivo INT NOT NULL,
    dsmotivo NVARCHAR(200) NULL
)
GO
CREATE TABLE retornoocorrencia (
    idretornoerro INT IDENTITY(1,1) PRIMARY KEY,
    idbanco INT NULL,
    idcontrato INT NULL,
    nrnsnumero NVARCHAR(30) NULL,
    ocorrencia INT NULL,
    idmotivo INT NULL,
    dsocorrencia NVARCHAR(200) NULL,
    dsmotivo NVARCHAR(200) NULL,
    dtocorrencia DATETIME NULL,
    nmarquivo NVARCHAR(200) NULL
)
GO
CREATE TABLE oticasirregulares (
    idoticasirregulares INT IDENTITY(1,1) PRIMARY KEY,
    nmfantasia NVARCHAR(150) NOT NULL,
    dsTelefones NVARCHAR(100) NULL,
    dsendereco NVARCHAR(200) NULL
)
GO
CREATE TABLE oficiootica (
    idoficiootica INT IDENTITY(1,1) PRIMARY KEY,
    idoficio INT NOT NULL,
    idoticasirregulares INT NOT NULL
)
GO

-- L12: online-shop content.
CREATE TABLE OtaBanners (
    idbanner INT IDENTITY(1,1) PRIMARY KEY,
    imgbanner NVARCHAR(300) NULL,
    dsbanner NVARCHAR(300) NULL,
    dslink NVARCHAR(300) NULL,
    dtperidode DATETIME NULL,
    dtperiodoate DATETIME NULL,
    flativo BIT NOT NULL DEFAULT 1
)
GO
CREATE TABLE OtaSlider (
    idslider INT IDENTITY(1,1) PRIMARY KEY,
    imgslider NVARCHAR(300) NULL,
    dsslider NVARCHAR(300) NULL,
    dslink NVARCHAR(300) NULL,
    dstipo NVARCHAR(50) NOT NULL DEFAULT '',
    dtperiodode DATETIME NULL,
    dtperiodoate DATETIME NULL,
    flativo BIT NOT NULL DEFAULT 1
)
GO
CREATE TABLE paises (
    idpais INT IDENTITY(1,1) PRIMARY KEY,
    dspais NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE estados (
    idestado INT IDENTITY(1,1) PRIMARY KEY,
    dsestado NVARCHAR(100) NOT NULL,
    idpais INT NOT NULL
)
GO
CREATE TABLE cidades (
    idcidade INT IDENTITY(1,1) PRIMARY KEY,
    dscidade NVARCHAR(100) NOT NULL,
    idestado INT NOT NULL,
    dsimagem NVARCHAR(300) NULL
)
GO
CREATE TABLE aeroportos (
    idaeroporto INT IDENTITY(1,1) PRIMARY KEY,
    dsaeroporto NVARCHAR(150) NOT NULL,
    dsiata NVARCHAR(3) NOT NULL,
    idcidade INT NULL
)
GO
CREATE TABLE OtaCidadeAereoSugestao (
    idaereosugestao INT IDENTITY(1,1) PRIMARY KEY,
    idcidade INT NULL
)
GO
CREATE TABLE OtaSugestaoAereo (
    idsugestaoaereo INT IDENTITY(1,1) PRIMARY KEY,
    idaereosugestao INT NOT NULL,
    idaeroportoorigem INT NOT NULL,
    idaeroportodestino INT NOT NULL,
    vltarifa MONEY NULL,
    dtinicial DATETIME NULL,
    dtfinal DATETIME NULL
)
GO
CREATE TABLE OtaCidadeHotelariaSugestao (
    idcidadehotelariasugestao INT IDENTITY(1,1) PRIMARY KEY,
    idcidade INT NOT NULL,
    nradt INT NULL,
    flativo BIT NOT NULL DEFAULT 1
)
GO
CREATE TABLE OtaSugestaoHotel (
    idhsugestaohotel INT IDENTITY(1,1) PRIMARY KEY,
    idcidadehotelariasugestao INT NULL,
    idcidade INT NOT NULL,
    idhotel INT NULL,
    dshotel NVARCHAR(150) NULL,
    vldiaria MONEY NULL,
    nradt INT NULL,
    dtinicial DATETIME NULL,
    dtfinal DATETIME NULL
)
GO
-- A suggested city's daily rate: the lowest of its hotel suggestions that have not ended; NULL when none.
CREATE FUNCTION fnVlTarifaCidade (@idcidade INT)
RETURNS MONEY
AS
BEGIN
    RETURN (SELECT MIN(vldiaria) FROM OtaSugestaoHotel WHERE idcidade = @idcidade AND dtfinal > GETDATE())
END
GO

-- L13: service orders and the templates that generate them.
CREATE TABLE ostemplates (
    idtemplate INT IDENTITY(1,1) PRIMARY KEY,
    dstitulo NVARCHAR(200) NOT NULL,
    dsos NVARCHAR(MAX) NULL,
    dsmovimentacao NVARCHAR(MAX) NULL,
    idusuariocriacao INT NOT NULL,
    idusuariodestino INT NULL,
    idetapadadestino INT NULL,
    idnivel INT NULL,
    dsperiodicidade NVARCHAR(1) NOT NULL,
    dsfrequencia NVARCHAR(200) NULL,
    dshora NVARCHAR(5) NULL,
    flativo BIT NOT NULL DEFAULT 1
)
GO
CREATE TABLE ostemplatesanexos (
    idanexo INT IDENTITY(1,1) PRIMARY KEY,
    idos INT NOT NULL,
    dsarquivo NVARCHAR(300) NOT NULL
)
GO
CREATE TABLE os (
    idos INT IDENTITY(1,1) PRIMARY KEY,
    dstitulo NVARCHAR(200) NOT NULL,
    dsos NVARCHAR(MAX) NULL,
    idusuarioabertura INT NOT NULL,
    dthoraabertura DATETIME NOT NULL,
    idnivel INT NULL
)
GO
CREATE TABLE osmovimentacoes (
    idmovimentacao INT IDENTITY(1,1) PRIMARY KEY,
    idos INT NOT NULL,
    dsmovimentacao NVARCHAR(MAX) NULL,
    idusuariomovimentacao INT NOT NULL,
    idusuariodestino INT NULL,
    idetapadestino INT NULL,
    dthoramovimentacaosaida DATETIME NULL
)
GO
CREATE TABLE osanexos (
    idanexo INT IDENTITY(1,1) PRIMARY KEY,
    idmovimentacao INT NOT NULL,
    dsarquivo NVARCHAR(300) NOT NULL,
    dthoraanexo DATETIME NULL
)
GO

-- L14: guest surveys.
CREATE TABLE pesqsetores (
    idsetor INT IDENTITY(1,1) PRIMARY KEY,
    nmsetor NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE pesqcategorias (
    idcategoria INT IDENTITY(1,1) PRIMARY KEY,
    dscategoria NVARCHAR(100) NOT NULL
)
GO
CREATE TABLE pesqperguntas (
    idpergunta INT IDENTITY(1,1) PRIMARY KEY,
    idsetor INT NOT NULL,
    idcategoria INT NOT NULL,
    dspergunta NVARCHAR(500) NOT NULL,
    nrordem INT NULL,
    flativa BIT NOT NULL DEFAULT 1,
    respostas_fixas BIT NOT NULL DEFAULT 0
)
GO
CREATE TABLE pesqperguntasrespostas (
    idpergunta_resposta INT IDENTITY(1,1) PRIMARY KEY,
    idpergunta INT NOT NULL,
    dsresposta NVARCHAR(300) NOT NULL,
    flrespostaaberta BIT NOT NULL DEFAULT 0,
    nrordem INT NULL
)
GO
CREATE TABLE pesqhospedes (
    idpesqhospede INT IDENTITY(1,1) PRIMARY KEY,
    idpergunta INT NOT NULL,
    idpergunta_resposta INT NULL,
    dsresposta NVARCHAR(500) NULL,
    nmhospede NVARCHAR(150) NULL,
    dtresposta DATETIME NULL
)
GO
