#pragma warning disable 1591

using System;
using System.Collections.Generic;

namespace API.Model
{
    #pragma warning restore 1591

    /// <summary>
    /// Detalhes do carro
    /// </summary>
    public class Carros
    {
        /// <summary>
        /// Agrupador do veículo
        /// </summary>
        public object Agrupador { get; set; }

        /// <summary>
        /// Email do consultor
        /// </summary>
        public object EmailConsultor { get; set; }

        /// <summary>
        /// Descricao do Carro - Normalmente vem no idioma europeu do fornecedor (inglês, espanhol ou português)
        /// </summary>
        public string Descricao { get; set; }

        /// <summary>
        /// Codigo do Carro no Fornecedor
        /// </summary>
        public object Codigo { get; set; }

        /// <summary>
        /// Gets or Sets ModeloCodigo
        /// </summary>
        public string ModeloCodigo { get; set; }

        /// <summary>
        /// Gets or Sets ModeloNome
        /// </summary>
        public string ModeloNome { get; set; }

        /// <summary>
        /// Gets or Sets Pax
        /// </summary>
        public int Pax { get; set; }

        /// <summary>
        /// Gets or Sets Bagagem
        /// </summary>
        public int Bagagem { get; set; }

        /// <summary>
        /// Gets or Sets TemAirCondicionado
        /// </summary>
        public bool TemAirCondicionado { get; set; }

        /// <summary>
        /// Gets or Sets KmLivre
        /// </summary>
        public bool KmLivre { get; set; }

        /// <summary>
        /// Gets or Sets Categoria
        /// </summary>
        public string Categoria { get; set; }

        /// <summary>
        /// Gets or Sets Offline
        /// </summary>
        public bool Offline { get; set; }

        /// <summary>
        /// Gets or Sets Tipo
        /// </summary>
        public string Tipo { get; set; }

        /// <summary>
        /// Gets or Sets TransmissaoTipo
        /// </summary>
        public string TransmissaoTipo { get; set; }

        /// <summary>
        /// Gets or Sets Tracao
        /// </summary>
        public string Tracao { get; set; }

        /// <summary>
        /// Gets or Sets Combustivel
        /// </summary>
        public string Combustivel { get; set; }

        /// <summary>
        /// Gets or Sets Portas
        /// </summary>
        public int Portas { get; set; }

        /// <summary>
        /// Gets or Sets Imagem
        /// </summary>
        public string Imagem { get; set; }

        /// <summary>
        /// Gets or Sets LocalOrigem
        /// </summary>
        public string LocalOrigem { get; set; }

        /// <summary>
        /// Gets or Sets LocalDevolucao
        /// </summary>
        public string LocalDevolucao { get; set; }

        /// <summary>
        /// Gets or Sets EnderecoOrigem
        /// </summary>
        public string EnderecoOrigem { get; set; }

        /// <summary>
        /// Gets or Sets EnderecoDevolucao
        /// </summary>
        public string EnderecoDevolucao { get; set; }

        /// <summary>
        /// Gets or Sets EnderecoLatOrigem
        /// </summary>
        public object EnderecoLatOrigem { get; set; }

        /// <summary>
        /// Gets or Sets EnderecoLatDevolucao
        /// </summary>
        public object EnderecoLatDevolucao { get; set; }

        /// <summary>
        /// Gets or Sets EnderecoLongOrigem
        /// </summary>
        public object EnderecoLongOrigem { get; set; }

        /// <summary>
        /// Gets or Sets EnderecoLongDevolucao
        /// </summary>
        public object EnderecoLongDevolucao { get; set; }

        /// <summary>
        /// Gets or Sets DataHoraOrigem
        /// </summary>
        public DateTime DataHoraOrigem { get; set; }

        /// <summary>
        /// Gets or Sets DataHoraDevolucao
        /// </summary>
        public DateTime DataHoraDevolucao { get; set; }

        /// <summary>
        /// Gets or Sets Reserva
        /// </summary>
        public object Reserva { get; set; }

        /// <summary>
        /// Gets or Sets ReservaId
        /// </summary>
        public int ReservaId { get; set; }

        /// <summary>
        /// Gets or Sets LocalizadorIntegrador
        /// </summary>
        public string LocalizadorIntegrador { get; set; }

        /// <summary>
        /// Gets or Sets CodigoInterno
        /// </summary>
        public object CodigoInterno { get; set; }

        /// <summary>
        /// Fornecedor do veículo
        /// </summary>
        public string Fornecedor { get; set; }

        /// <summary>
        /// Status do veículo
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Gets or Sets StatusDesc
        /// </summary>
        public string StatusDesc { get; set; }

        /// <summary>
        /// Gets or Sets CondutorNome
        /// </summary>
        public string CondutorNome { get; set; }

        /// <summary>
        /// Gets or Sets CondutorSobrenome
        /// </summary>
        public string CondutorSobrenome { get; set; }

        /// <summary>
        /// Gets or Sets CondutorDocumento
        /// </summary>
        public string CondutorDocumento { get; set; }

        /// <summary>
        /// Gets or Sets CondutorDocumentoTipo
        /// </summary>
        public string CondutorDocumentoTipo { get; set; }

        /// <summary>
        /// Gets or Sets CondutorEmail
        /// </summary>
        public string CondutorEmail { get; set; }

        /// <summary>
        /// Gets or Sets CondutorTelefone
        /// </summary>
        public string CondutorTelefone { get; set; }

        /// <summary>
        /// Gets or Sets PagamentoCodigo
        /// </summary>
        public string PagamentoCodigo { get; set; }

        /// <summary>
        /// Gets or Sets CodigoCliente
        /// </summary>
        public string CodigoCliente { get; set; }

        /// <summary>
        /// Gets or Sets WebService
        /// </summary>
        public object WebService { get; set; }

        /// <summary>
        /// Gets or Sets WebServiceId
        /// </summary>
        public int WebServiceId { get; set; }

        /// <summary>
        /// Gets or Sets Extra
        /// </summary>
        public string Extra { get; set; }

        /// <summary>
        /// Gets or Sets ExtraIntegracao
        /// </summary>
        public object ExtraIntegracao { get; set; }

        /// <summary>
        /// Moeda de compra no fornecedor
        /// </summary>
        public MoedaNet MoedaNet { get; set; }

        /// <summary>
        /// Gets or Sets ValorNet
        /// </summary>
        public double ValorNet { get; set; }

        /// <summary>
        /// Gets or Sets ValorNetDiarias
        /// </summary>
        public double ValorNetDiarias { get; set; }

        /// <summary>
        /// Gets or Sets ValorDiarias
        /// </summary>
        public double ValorDiarias { get; set; }

        /// <summary>
        /// Gets or Sets QuantidadeHoraExtraProtecao
        /// </summary>
        public object QuantidadeHoraExtraProtecao { get; set; }

        /// <summary>
        /// Gets or Sets TaxaAdm
        /// </summary>
        public double TaxaAdm { get; set; }

        /// <summary>
        /// Gets or Sets TaxaExtra
        /// </summary>
        public double TaxaExtra { get; set; }

        /// <summary>
        /// Gets or Sets Markup
        /// </summary>
        public Markup Markup { get; set; }

        /// <summary>
        /// Gets or Sets Markdown
        /// </summary>
        public object Markdown { get; set; }

        /// <summary>
        /// Gets or Sets DataReserva
        /// </summary>
        public object DataReserva { get; set; }

        /// <summary>
        /// Gets or Sets DataCancelamento
        /// </summary>
        public object DataCancelamento { get; set; }

        /// <summary>
        /// Gets or Sets DataPagamento
        /// </summary>
        public object DataPagamento { get; set; }

        /// <summary>
        /// Gets or Sets MoedaNetId
        /// </summary>
        public int MoedaNetId { get; set; }

        /// <summary>
        /// Gets or Sets MarkupId
        /// </summary>
        public int MarkupId { get; set; }

        /// <summary>
        /// Gets or Sets MarkdownId
        /// </summary>
        public object MarkdownId { get; set; }

        /// <summary>
        /// Gets or Sets Protecoes
        /// </summary>
        public List<Protecao> Protecoes { get; set; }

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
        /// Gets or Sets Alteracoes
        /// </summary>
        public Alteracoes Alteracoes { get; set; }

        /// <summary>
        /// Gets or Sets JustificativaAlteracao
        /// </summary>
        public object JustificativaAlteracao { get; set; }

        /// <summary>
        /// Gets or Sets VoucherValidacao
        /// </summary>
        public string VoucherValidacao { get; set; }

        /// <summary>
        /// Gets or Sets VoucherKey
        /// </summary>
        public string VoucherKey { get; set; }

        /// <summary>
        /// Gets or Sets VoucherLogo
        /// </summary>
        public object VoucherLogo { get; set; }

        /// <summary>
        /// Gets or Sets ValorIRRF
        /// </summary>
        public double ValorIRRF { get; set; }

        /// <summary>
        /// Gets or Sets ValorIRRFListagem
        /// </summary>
        public double ValorIRRFListagem { get; set; }

        /// <summary>
        /// Gets or Sets ValorIRRFFechamento
        /// </summary>
        public double ValorIRRFFechamento { get; set; }

        /// <summary>
        /// Gets or Sets Multiplica
        /// </summary>
        public bool Multiplica { get; set; }

        /// <summary>
        /// Gets or Sets OfflineCarroId
        /// </summary>
        public object OfflineCarroId { get; set; }

        /// <summary>
        /// Gets or Sets PoliticaCancelamento
        /// </summary>
        public string PoliticaCancelamento { get; set; }

        /// <summary>
        /// Gets or Sets ReferenciaInterna
        /// </summary>
        public string ReferenciaInterna { get; set; }

        /// <summary>
        /// Gets or Sets Taxa
        /// </summary>
        public double Taxa { get; set; }

        /// <summary>
        /// Gets or Sets TaxaId
        /// </summary>
        public object TaxaId { get; set; }

        /// <summary>
        /// Moeda do Listagem
        /// </summary>
        public MoedaListagem MoedaListagem { get; set; }

        /// <summary>
        /// Gets or Sets ValorListagem
        /// </summary>
        public double ValorListagem { get; set; }

        /// <summary>
        /// Gets or Sets MoedaListagemId
        /// </summary>
        public int MoedaListagemId { get; set; }

        /// <summary>
        /// Moeda do Fechamento
        /// </summary>
        public MoedaFechamento MoedaFechamento { get; set; }

        /// <summary>
        /// Gets or Sets ValorFechamento
        /// </summary>
        public double ValorFechamento { get; set; }

        /// <summary>
        /// Gets or Sets MoedaFechamentoId
        /// </summary>
        public int MoedaFechamentoId { get; set; }

        /// <summary>
        /// Gets or Sets ValorVenda
        /// </summary>
        public double ValorVenda { get; set; }

        /// <summary>
        /// Gets or Sets TaxaAdmPercentual
        /// </summary>
        public double TaxaAdmPercentual { get; set; }

        /// <summary>
        /// Gets or Sets ValorTotalListagem
        /// </summary>
        public double ValorTotalListagem { get; set; }

        /// <summary>
        /// Gets or Sets ValorTotalFechamento
        /// </summary>
        public double ValorTotalFechamento { get; set; }

        /// <summary>
        /// Gets or Sets TaxaAdmProtecoes
        /// </summary>
        public double TaxaAdmProtecoes { get; set; }

        /// <summary>
        /// Gets or Sets ValorIOF
        /// </summary>
        public double ValorIOF { get; set; }

        /// <summary>
        /// Gets or Sets ValorIOFListagem
        /// </summary>
        public double ValorIOFListagem { get; set; }

        /// <summary>
        /// Gets or Sets ValorIOFFechamento
        /// </summary>
        public double ValorIOFFechamento { get; set; }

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
