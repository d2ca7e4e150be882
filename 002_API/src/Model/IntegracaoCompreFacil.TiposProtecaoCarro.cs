#pragma warning disable 1591

using System;
using System.Collections.Generic;
using static API.Model.IntegracaoCompreFacil;

namespace API.Model
{
    #pragma warning restore 1591

    /// <summary>
    /// Audit record shared by Protecao and Carros through their Alteracoes property. Deletion state
    /// is not kept here; those types hold it in their own Deletado, DeletadoPor and DeletadoEm.
    /// CriadoEm is a non-nullable DateTime, so an instance whose CriadoEm is never set holds
    /// DateTime.MinValue rather than null, and a check for a missing creation date has to test for
    /// that value. AlteradoEm is nullable and stays null until something assigns it, so code that
    /// reads it must handle the null case before using the date. CriadoPor and AlteradoPor are
    /// plain strings with no default and may be null or empty. Neither date fixes a DateTimeKind,
    /// so whether a value is local or UTC depends on whoever sets it, and comparing dates from
    /// different sources can shift them by the offset.
    /// </summary>
    public class Alteracoes
    {
        /// <summary>
        /// Gets or Sets CriadoPor
        /// </summary>
        public string CriadoPor { get; set; }

        /// <summary>
        /// Gets or Sets AlteradoPor
        /// </summary>
        public string AlteradoPor { get; set; }

        /// <summary>
        /// Gets or Sets CriadoEm
        /// </summary>
        public DateTime CriadoEm { get; set; }

        /// <summary>
        /// Gets or Sets AlteradoEm
        /// </summary>
        public DateTime? AlteradoEm { get; set; }

    }

    #pragma warning disable 1591
}
#pragma warning disable 1591

namespace API.Model
{
    #pragma warning restore 1591

    /// <summary>
    /// Markup a ser aplicado endereço para checkout de item referido
    /// </summary>
    public class Markup
    {
        /// <summary>
        /// Gets or Sets Descricao
        /// </summary>
        public string Descricao { get; set; }

        /// <summary>
        /// Gets or Sets MarkupDireto
        /// </summary>
        public double MarkupDireto { get; set; }

        /// <summary>
        /// Gets or Sets MarkupInternacional
        /// </summary>
        public double MarkupInternacional { get; set; }

        /// <summary>
        /// Gets or Sets WebServiceId
        /// </summary>
        public int WebServiceId { get; set; }

        /// <summary>
        /// Gets or Sets WebService
        /// </summary>
        public WebService WebService { get; set; }

        /// <summary>
        /// Gets or Sets Deletado
        /// </summary>
        public bool Deletado { get; set; }

        /// <summary>
        /// Gets or Sets DeletadoPor
        /// </summary>
        public object DeletadoPor { get; set; }

        /// <summary>
        /// Gets or Sets DeletadoEm
        /// </summary>
        public object DeletadoEm { get; set; }

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or Sets Erros
        /// </summary>
        public List<object> Erros { get; set; }

    }

    #pragma warning disable 1591
}
#pragma warning disable 1591

namespace API.Model
{
    #pragma warning restore 1591

    /// <summary>
    /// Moeda do Fechamento
    /// </summary>
    public class MoedaFechamento
    {
        /// <summary>
        /// Gets or Sets Nome
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Gets or Sets Simbolo
        /// </summary>
        public string Simbolo { get; set; }

        /// <summary>
        /// Gets or Sets Sigla
        /// </summary>
        public string Sigla { get; set; }

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or Sets Erros
        /// </summary>
        public List<object> Erros { get; set; }

    }

    #pragma warning disable 1591
}
#pragma warning disable 1591

namespace API.Model
{
    #pragma warning restore 1591

    /// <summary>
    /// Moeda do Listagem
    /// </summary>
    public class MoedaListagem
    {
        /// <summary>
        /// Gets or Sets Nome
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Gets or Sets Simbolo
        /// </summary>
        public string Simbolo { get; set; }

        /// <summary>
        /// Gets or Sets Sigla
        /// </summary>
        public string Sigla { get; set; }

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or Sets Erros
        /// </summary>
        public List<object> Erros { get; set; }

    }

    #pragma warning disable 1591
}
#pragma warning disable 1591

namespace API.Model
{
    #pragma warning restore 1591

    /// <summary>
    /// Moeda da Net
    /// </summary>
    public class MoedaNet
    {
        /// <summary>
        /// Gets or Sets Nome
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Gets or Sets Simbolo
        /// </summary>
        public string Simbolo { get; set; }

        /// <summary>
        /// Gets or Sets Sigla
        /// </summary>
        public string Sigla { get; set; }

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or Sets Erros
        /// </summary>
        public List<object> Erros { get; set; }

    }

    #pragma warning disable 1591
}
#pragma warning disable 1591

namespace API.Model
{
    #pragma warning restore 1591

    /// <summary>
    /// Proteção do veículo
    /// </summary>
    public class Protecao
    {
        /// <summary>
        /// Gets or Sets OfflineCarroProtecaoId
        /// </summary>
        public object OfflineCarroProtecaoId { get; set; }

        /// <summary>
        /// Gets or Sets Comodidade
        /// </summary>
        public bool Comodidade { get; set; }

        /// <summary>
        /// Gets or Sets Quantidade
        /// </summary>
        public int Quantidade { get; set; }

        /// <summary>
        /// Gets or Sets ControlaPorQuantidade
        /// </summary>
        public bool ControlaPorQuantidade { get; set; }

        /// <summary>
        /// Gets or Sets QuantidadeMinima
        /// </summary>
        public int QuantidadeMinima { get; set; }

        /// <summary>
        /// Gets or Sets QuantidadeMaxima
        /// </summary>
        public int QuantidadeMaxima { get; set; }

        /// <summary>
        /// Gets or Sets Extra
        /// </summary>
        public object Extra { get; set; }

        /// <summary>
        /// Gets or Sets Tipo
        /// </summary>
        public string Tipo { get; set; }

        /// <summary>
        /// Gets or Sets Codigo
        /// </summary>
        public string Codigo { get; set; }

        /// <summary>
        /// Gets or Sets Titulo
        /// </summary>
        public string Titulo { get; set; }

        /// <summary>
        /// Gets or Sets Descricao
        /// </summary>
        public string Descricao { get; set; }

        /// <summary>
        /// Gets or Sets CarroId
        /// </summary>
        public int CarroId { get; set; }

        /// <summary>
        /// Gets or Sets ValorNet
        /// </summary>
        public double ValorNet { get; set; }

        /// <summary>
        /// Gets or Sets ValorVenda
        /// </summary>
        public double ValorVenda { get; set; }

        /// <summary>
        /// Gets or Sets ValorHoraExtra
        /// </summary>
        public double ValorHoraExtra { get; set; } = 0;

        /// <summary>
        /// Gets or Sets ValorNetHoraExtra
        /// </summary>
        public double ValorNetHoraExtra { get; set; } = 0;

        /// <summary>
        /// Gets or Sets TaxaAdm
        /// </summary>
        public double TaxaAdm { get; set; }

        /// <summary>
        /// Gets or Sets Deletado
        /// </summary>
        public bool Deletado { get; set; } = false;

        /// <summary>
        /// Gets or Sets DeletadoPor
        /// </summary>
        public object DeletadoPor { get; set; }

        /// <summary>
        /// Gets or Sets DeletadoEm
        /// </summary>
        public object DeletadoEm { get; set; }

        /// <summary>
        /// Gets or Sets Alteracoes
        /// </summary>
        public Alteracoes Alteracoes { get; set; }

        /// <summary>
        /// Gets or Sets JustificativaAlteracao
        /// </summary>
        public object JustificativaAlteracao { get; set; }

        /// <summary>
        /// Gets or Sets ProtecaoObrigatoria
        /// </summary>
        public bool ProtecaoObrigatoria { get; set; }

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or Sets Erros
        /// </summary>
        public List<object> Erros { get; set; }

    }

    #pragma warning disable 1591
}
#pragma warning restore 1591

#pragma warning restore 1591
