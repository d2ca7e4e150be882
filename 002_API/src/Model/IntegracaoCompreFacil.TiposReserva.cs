using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Seguranca;
using System.Data.SqlClient;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        public partial class Desconto
        {
            /// <summary>
            /// No type here has JsonProperty attributes, so each property's name is its JSON key.
            /// Renaming a property makes it stop filling without any error. Newtonsoft falls back
            /// to a case-insensitive match, so a change of case alone still binds when reading.
            /// </summary>
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            /// <summary>
            /// Elements come in as JToken values, so their shape is never checked during
            /// deserialization.
            /// </summary>
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// Moeda.Id is a plain int. A currency object whose id is null fails to bind, while one
        /// without an Id key gets 0.
        /// </summary>
        public class Moeda
        {
            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        public class OfflineProdutoFornecedor
        {
            public string RazaoSocial { get; set; }
            public string NomeFantasia { get; set; }
            public string CNPJ { get; set; }
            /// <summary>
            /// Members typed dynamic get whatever Newtonsoft builds for the token, such as a
            /// JObject, JArray or JValue, not a typed model. Member access on them is resolved only
            /// at run time, so a wrong member name compiles.
            /// </summary>
            public dynamic PessoaContato { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public dynamic Cidade { get; set; }
            public int CidadeId { get; set; }
            public dynamic TelefoneContato { get; set; }
            public dynamic TelefoneEmergencial { get; set; }
            public string Email { get; set; }
            public dynamic NumeroIata { get; set; }
            public dynamic Observacoes { get; set; }
            public bool Aereo { get; set; }
            public bool Hotel { get; set; }
            public bool Servico { get; set; }
            public bool Circuito { get; set; }
            public List<dynamic> OfflineProdutos { get; set; }
            public int IdErp { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        public class OfflineProduto
        {
            public string Titulo { get; set; }
            public string Descritivo { get; set; }
            /// <summary>
            /// If the payload nests the booking, it lands here as raw JSON. ReservaId is the
            /// strongly typed link.
            /// </summary>
            public dynamic Reserva { get; set; }
            public int ReservaId { get; set; }
            public OfflineProdutoTipo OfflineProdutoTipo { get; set; }
            public int OfflineProdutoTipoId { get; set; }
            /// <summary>
            /// dtIn and dtOut are not nullable. When absent they are DateTime.MinValue, and a JSON
            /// null throws.
            /// </summary>
            public DateTime dtIn { get; set; }
            public DateTime dtOut { get; set; }
            public OfflineProdutoFornecedor OfflineProdutoFornecedor { get; set; }
            /// <summary>
            /// Only the supplier link is nullable, so a product can arrive without a supplier.
            /// ReservaId, OfflineProdutoTipoId, CidadeId and MoedaId are plain ints, so a JSON null
            /// at any of them throws.
            /// </summary>
            public int? OfflineProdutoFornecedorId { get; set; }
            public int NumQuarto { get; set; }
            public string Localizador { get; set; }
            public int QtdInf { get; set; }
            public int QtdChd { get; set; }
            public int QtdAdt { get; set; }
            public double ValorTaxaAdt { get; set; }
            public double ValorTaxaChd { get; set; }
            public double ValorTaxaInf { get; set; }
            public double ValorNetInf { get; set; }
            public double ValorNetChd { get; set; }
            public double ValorNetAdt { get; set; }
            public double ValorVendaInf { get; set; }
            public double ValorVendaChd { get; set; }
            public double ValorVendaAdt { get; set; }
            public double ValorFechamentoInf { get; set; }
            public double ValorFechamentoChd { get; set; }
            public double ValorFechamentoAdt { get; set; }
            public double ValorOver { get; set; }
            public bool PossuiIRRF { get; set; }
            public dynamic RegraTarifaria { get; set; }
            public dynamic PoliticaCancelamento { get; set; }
            public double Over { get; set; }
            public double OverFechamento { get; set; }
            public dynamic Cidade { get; set; }
            public int CidadeId { get; set; }
            public dynamic DayByDay { get; set; }
            public dynamic Inclui { get; set; }
            public dynamic NaoInclui { get; set; }
            public List<dynamic> OfflineProdutoItems { get; set; }
            public string Cia { get; set; }
            public string Fornecedor { get; set; }
            public string ReferenciaInterna { get; set; }
            public Moeda Moeda { get; set; }
            public int MoedaId { get; set; }
            public dynamic VoucherKey { get; set; }
            public dynamic VoucherLogo { get; set; }
            public dynamic VoucherValidacao { get; set; }
            public double ValorTotal { get; set; }
            public double ValorTotalFechamento { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public dynamic CodigoCliente { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        public class OfflineProdutoTipo
        {
            public string Descricao { get; set; }
            public bool TemSubItem { get; set; }
            public int IdErp { get; set; }
            public string Sigla { get; set; }
            public List<dynamic> OfflineProdutos { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// Only PaxPaganteId, UsuarioId and DataNascimento accept null. DataHora and
        /// DataHoraConferido fall to DateTime.MinValue when absent.
        /// </summary>
        public class Assinatura
        {
            public int ContratoId { get; set; }
            public int? PaxPaganteId { get; set; }
            public int? UsuarioId { get; set; }
            public int TipoPessoaAssinatrua { get; set; }
            public string Nome { get; set; }
            public string Email { get; set; }
            public string Telefone { get; set; }
            public string CEP { get; set; }
            public string Estado { get; set; }
            public string Cidade { get; set; }
            public string Bairro { get; set; }
            public string Rua { get; set; }
            public string Numero { get; set; }
            public string Cpf { get; set; }
            public DateTime? DataNascimento { get; set; }
            /// <summary>
            /// This binds separately from DataNascimento. Being dynamic, it takes any JSON shape,
            /// while DataNascimento accepts only a parsable date or null.
            /// </summary>
            public dynamic DataNascimento2 { get; set; }
            public DateTime DataHora { get; set; }
            public string Ip { get; set; }
            public string Localizacao { get; set; }
            public dynamic Selfie { get; set; }
            public dynamic Documento { get; set; }
            public dynamic DocumentoVerso { get; set; }
            public dynamic FotoComDocumento { get; set; }
            public string AssinaturaDigitalizada { get; set; }
            /// <summary>
            /// ConferidoPor and DataHoraConferido are not nullable. A signature that was never
            /// checked comes out as 0 and DateTime.MinValue when the keys are absent, and it throws
            /// if the payload sends null.
            /// </summary>
            public int ConferidoPor { get; set; }
            public DateTime DataHoraConferido { get; set; }
            public int Status { get; set; }
            public string SSP { get; set; }
            public string RG { get; set; }
            public string Celular { get; set; }
            public string Complemento { get; set; }
            public string Desde { get; set; }
            public string TipoResidencia { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public dynamic InseridoEm { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// ReservaPagamentoId and ReservaId are plain ints. A contract whose payment link is null
        /// therefore cannot deserialize.
        /// </summary>
        public class Contrato
        {
            public DateTime DataHoraAssinatura { get; set; }
            public dynamic DadosContrato { get; set; }
            public int ReservaPagamentoId { get; set; }
            public dynamic ReservaPagamento { get; set; }
            public int ReservaId { get; set; }
            public dynamic Reserva { get; set; }
            public int Status { get; set; }
            public dynamic Justificativa { get; set; }
            public List<Assinatura> Assinaturas { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public dynamic InseridoEm { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// Every date here is non-nullable. The seat counters are plain ints that default to 0 when
        /// absent, so a missing count reads as zero seats.
        /// </summary>
        public class BloqueioAereo
        {
            public string Descricao { get; set; }
            public string CiaValidadora { get; set; }
            public double Tarifa { get; set; }
            public Moeda Moeda { get; set; }
            public int MoedaId { get; set; }
            public double Markup { get; set; }
            public double Taxa { get; set; }
            public string LocalizadorAereo { get; set; }
            public string AeroportoPartida { get; set; }
            public string AeroportoChegada { get; set; }
            public DateTime DataIn { get; set; }
            public DateTime DataOut { get; set; }
            public DateTime PrazoEmissaoAte { get; set; }
            public int TotalAssentos { get; set; }
            public int Disponivel { get; set; }
            public int Reservado { get; set; }
            public int Emitido { get; set; }
            public int ReservadoTotal { get; set; }
            public int EmitidoTotal { get; set; }
            public dynamic Voos { get; set; }
            public dynamic AgenciasExclusivas { get; set; }
            public bool Ativo { get; set; }
            public bool Pacote { get; set; }
            public bool Deletado { get; set; }
            public int Bagagem { get; set; }
            public string ObservacaoInterna { get; set; }
            public dynamic ObservacaoVoucher { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        public class Pacote
        {
            public string Nome { get; set; }
            public Cidade Cidade { get; set; }
            public int CidadeId { get; set; }
            public Moeda Moeda { get; set; }
            public int MoedaId { get; set; }
            public double ValorServico { get; set; }
            public double ValorServicoChd1 { get; set; }
            public DateTime ValidadeDe { get; set; }
            public DateTime ValidadeAte { get; set; }
            public dynamic DadosVoucher { get; set; }
            public string ReferenciaInterna { get; set; }
            public dynamic Imagem { get; set; }
            public string Introducao { get; set; }
            public int MinimoDeNoites { get; set; }
            public int QuantidadeChdFree { get; set; }
            public int IdadeChdFree { get; set; }
            public dynamic Chd1IdadeDe { get; set; }
            public dynamic Chd1IdadeAte { get; set; }
            public bool Ativo { get; set; }
            public bool Destaque { get; set; }
            public dynamic Markup { get; set; }
            public bool Fixo { get; set; }
            public bool ControlaQuantidade { get; set; }
            public bool ControlaPorCategoria { get; set; }
            public int QuantidadeDisponivel { get; set; }
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            public double Multa { get; set; }
            /// <summary>
            /// DataLimite is the only nullable date in Pacote. A JSON null at ValidadeDe,
            /// ValidadeAte, Checkin or Checkout throws instead.
            /// </summary>
            public DateTime? DataLimite { get; set; }
            public dynamic Fornecedor { get; set; }
            public string CidadeSaida { get; set; }
            public dynamic PacoteHoteis { get; set; }
            public List<dynamic> PacotesInclui { get; set; }
            public List<dynamic> PacoteTarifas { get; set; }
            /// <summary>
            /// This is a list even though it shares its element type's name. The payload must give
            /// an array here, because a single JSON object fails to bind to
            /// List&lt;BloqueioAereo&gt;.
            /// </summary>
            public List<BloqueioAereo> BloqueioAereo { get; set; }
            public dynamic OfflineServicos { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        public class PacoteReserva
        {
            public int ReservaId { get; set; }
            public dynamic Reserva { get; set; }
            public string Nome { get; set; }
            public int CodigoFornecedor { get; set; }
            public Pacote Pacote { get; set; }
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            public int Adt { get; set; }
            public int Chd { get; set; }
            public dynamic IdadesChd { get; set; }
            public int CidadeId { get; set; }
            public Cidade Cidade { get; set; }
            public dynamic Descritivo { get; set; }
            public dynamic Fornecedor { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            /// <summary>
            /// Net, listing and closing values each have their own currency object and id, so
            /// ValorVenda, ValorListagem and ValorFechamento are not assumed to share one currency.
            /// </summary>
            public MoedaNet MoedaNet { get; set; }
            public int MoedaNetId { get; set; }
            public double ValorVenda { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public int MoedaListagemId { get; set; }
            public double ValorListagem { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public int MoedaFechamentoId { get; set; }
            public double ValorFechamento { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public double ValorIRRF { get; set; }
            public double ValorIRRFListagem { get; set; }
            public double ValorIRRFFechamento { get; set; }
            public dynamic Markup { get; set; }
            public dynamic Markdown { get; set; }
            public dynamic DataCancelamento { get; set; }
            public dynamic DataPagamento { get; set; }
            public dynamic PoliticaCancelamento { get; set; }
            public dynamic TaxaId { get; set; }
            public int MarkupId { get; set; }
            public dynamic MarkdownId { get; set; }
            public int CodigoTarifa { get; set; }
            public double ValorNet { get; set; }
            public int Status { get; set; }
            public double ValorTaxaAereo { get; set; }
            public double ValorTaxa { get; set; }
            /// <summary>
            /// These use the same Hotel, Servico and Aereo types as the root booking's lists. Items
            /// nested under a package arrive here, apart from the root lists.
            /// </summary>
            public List<Hotel> Hoteis { get; set; }
            public List<Servico> Servicos { get; set; }
            public List<Aereo> Aereos { get; set; }
            public dynamic CodigoQuarto { get; set; }
            /// <summary>
            /// The underscore is part of the key, so _ValorFechamento and ValorFechamento bind to
            /// two separate JSON keys. Neither one fills the other.
            /// </summary>
            public double _ValorFechamento { get; set; }
            public string StatusDesc { get; set; }
            public dynamic Token { get; set; }
            public dynamic VoucherKey { get; set; }
            public dynamic VoucherValidacao { get; set; }
            public dynamic VoucherLogo { get; set; }
            public dynamic CodigoCliente { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public string ReferenciaInterna { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        public class PaxPagante
        {
            public int ReservaId { get; set; }
            public dynamic Reserva { get; set; }
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public int Quarto { get; set; }
            public int Tipo { get; set; }
            public string TipoDesc { get; set; }
            /// <summary>
            /// Nascimento is not nullable, so a passenger sent with a null birth date makes the
            /// whole payload fail to deserialize.
            /// </summary>
            public DateTime Nascimento { get; set; }
            public string Email { get; set; }
            public dynamic DDD { get; set; }
            public string Telefone { get; set; }
            public string Celular { get; set; }
            public string Sexo { get; set; }
            public string CPF { get; set; }
            public dynamic Passaporte { get; set; }
            public dynamic BilheteAereo { get; set; }
            public dynamic Rg { get; set; }
            public dynamic Endereco { get; set; }
            public dynamic TelefoneFixo { get; set; }
            public string Pais { get; set; }
            public bool IdadeCertaVoltaViagem { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public int Idade { get; set; }
            public int Sequencia { get; set; }
            public dynamic PaxPaganteId { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// This is the booking root. No list property has an initializer, so a collection missing
        /// from the payload stays null rather than empty. Nullable ids accept a JSON null. Plain
        /// int, double, bool and DateTime members become 0, false or DateTime.MinValue when the key
        /// is absent, but an explicit JSON null throws JsonSerializationException.
        /// </summary>
        public class ReservaCompreFacil
        {
            public int? AgenciaId { get; set; }
            public Agencia Agencia { get; set; }
            public dynamic GrupoEconomicoId { get; set; }
            public int? ConsultorId { get; set; }
            public Consultor Consultor { get; set; }
            public bool Quitada { get; set; }
            public int? AgenteId { get; set; }
            public Agente Agente { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public int? MoedaId { get; set; }
            public int? ClienteId { get; set; }
            public double ValorTotalPago { get; set; }
            public double? ValorDescontoComissao { get; set; }
            public double ValorTotalComJuros { get; set; }
            public double? ValorOver { get; set; }
            public DateTime? DataPagamento { get; set; }
            public List<Pagamento> Pagamentos { get; set; }
            public List<Hotel> Hoteis { get; set; }
            public bool ReservaApi { get; set; }
            public List<Pessoa> Pessoas { get; set; }
            public List<Servico> Servicos { get; set; }
            public List<Aereo> Aereos { get; set; }
            public List<Carros> Carros { get; set; }
            public List<Seguro> Seguros { get; set; }
            public List<Casa> Casas { get; set; }
            public List<Circuitos> Circuitos { get; set; }
            public List<BetoCarrero> BetoCarreroIngressos { get; set; }
            public List<Desconto> Descontos { get; set; }
            public double ValorDesconto { get; set; }
            public List<OfflineProduto> OfflineProdutos { get; set; }
            public List<Contrato> Contratos { get; set; }
            public bool AereoConsolidacao { get; set; }
            public List<dynamic> Tickets { get; set; }
            public bool TemReserva { get; set; }
            public List<Transfer> Transfers { get; set; }
            public string Pax { get; set; }
            public double ValorPago { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public bool Simplificado { get; set; }
            public double ValorMkpTaxa { get; set; }
            public double TaxaTotal { get; set; }
            public double TaxaTotalMkp { get; set; }
            public bool PagoComTaxaMkp { get; set; }
            public double ValorTotal { get; set; }
            public double TarifaTotal { get; set; }
            public int Id { get; set; }
            public List<PacoteReserva> PacoteReservas { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        public class ListaReservas
        {
            /// <summary>
            /// This holds one object, not a collection. A JSON array at this key fails to
            /// deserialize.
            /// </summary>
            public Reservas Reservas { get; set; }
        }
        /// <summary>
        /// Id is nullable but DataPagamento is not. A JSON null at DataPagamento throws. An absent
        /// DataPagamento leaves DateTime.MinValue, which reads the same as a real earliest date.
        /// </summary>
        public class Reservas
        {
            public int? Id { get; set; }
            public DateTime DataPagamento { get; set; }
        }
        /// <summary>
        /// DataInicial and DataFinal are not nullable. A request that omits them gets
        /// DateTime.MinValue rather than a binding error, so a range check built on them starts at
        /// MinValue.
        /// </summary>
        public class ParametrosManuais
        {
            public int Reserva { get; set; }
            public DateTime DataInicial { get; set; }
            public DateTime DataFinal { get; set; }
            public int Venda { get; set; }
            public string TipoImportacao { get; set; }
            public int Unidade { get; set; }
            public int Emissor { get; set; }
            public string ambiente { get; set; }
            public string Empresa { get; set; }
            public string Integrador { get; set; }
        }
        /// <summary>
        /// Reading matches juros and taxas regardless of case. With the default contract resolver,
        /// serializing writes the keys exactly as declared, in lowercase.
        /// </summary>
        public class Juros
        {
            public double juros { get; set; }
            public double taxas { get; set; }
        }
        /// <summary>
        /// Every member has a zero default, so a Retorno whose StatusCode or Venda was never set
        /// looks the same as one explicitly set to 0.
        /// </summary>
        public class Retorno
        {
            public int StatusCode { get; set; }
            public string Menssagem { get; set; }
            public int Venda { get; set; }
        }
        /// <summary>
        /// A circuit (a guided tour of several days) of the booking, priced as the other items:
        /// net in MoedaNet, listing and closing values, Taxa the exchange rate.
        /// </summary>
        public class Circuitos
        {
            public int ReservaId { get; set; }
            public string Titulo { get; set; }
            public string Descricao { get; set; }
            public string Fornecedor { get; set; }
            public DateTime De { get; set; }
            public DateTime Ate { get; set; }
            public int Adt { get; set; }
            public int Chd { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public string Localizador { get; set; }
            public string ReferenciaInterna { get; set; }
            public Cidade Cidade { get; set; }
            public MoedaNet MoedaNet { get; set; }
            public double ValorNet { get; set; }
            public double Taxa { get; set; }
            public double ValorVenda { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public double ValorTaxa { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// A Beto Carrero park ticket of the booking (BetoCarreroIngressos): the same fields as a
        /// circuit; De is the day of the visit.
        /// </summary>
        public class BetoCarrero : Circuitos { }

    }
}
