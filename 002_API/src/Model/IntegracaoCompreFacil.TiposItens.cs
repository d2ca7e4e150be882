using System;
using System.Collections.Generic;
using System.Dynamic;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        #region DIRETAS
        public partial class Casa
        {
            /// <summary>
            /// Both currency ids here are plain int, unlike the nullable ids on Quarto, Servico and
            /// the other items. A payload without them leaves 0, not null, so "absent" and an id of
            /// 0 look the same.
            /// </summary>
            public int MoedaFechamentoId { get; set; }
            public int MoedaListagemId { get; set; }
            public int MarkupId { get; set; }
            /// <summary>
            /// Members of a dynamic property bind only at run time. A misspelt member name still
            /// compiles and throws only when that line runs.
            /// </summary>
            public dynamic MarkdownId { get; set; }
            public dynamic VoucherKey { get; set; }
            public dynamic VoucherValidacao { get; set; }
            public dynamic Reserva { get; set; }
            public int ReservaId { get; set; }
            public dynamic VoucherLogo { get; set; }
            public string CodigoCliente { get; set; }
            public string Condominio { get; set; }
            public string Extras { get; set; }
            /// <summary>
            /// Amounts are double, a binary type, so 0.1 + 0.2 gives 0.30000000000000004. Compare
            /// and total money after rounding or within a tolerance, not with ==.
            /// </summary>
            public double TaxaVenda { get; set; }
            public double ValorTaxaVendaListagem { get; set; }
            public double ValorTaxaVendaFechamento { get; set; }
            public double TaxaTurista { get; set; }
            public double ValorTaxaTuristaListagem { get; set; }
            public double ValorTaxaTuristaFechamento { get; set; }
            public double TaxaServicos { get; set; }
            public double ValorTaxaServicosListagem { get; set; }
            public double ValorTaxaServicosFechamento { get; set; }
            public double ValorNetExtra { get; set; }
            public double ValorTaxaExtra { get; set; }
            public double ValorTotalListagem { get; set; }
            /// <summary>
            /// The totals are stored fields. Nothing in this type derives them from the individual
            /// fee amounts above.
            /// </summary>
            public double ValorTotalFechamento { get; set; }
            public double ValorTotalTaxasFechamento { get; set; }
            public double ValorTotalTaxasListagem { get; set; }
            /// <summary>
            /// Status is a plain int here, so a missing value reads as 0. On Hotel, Quarto and
            /// Servico it is int?, and a missing value reads as null.
            /// </summary>
            public int Status { get; set; }
            public string StatusDesc { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public dynamic Inventario { get; set; }
            public int Id { get; set; }
            /// <summary>
            /// Erros is not initialised, so it stays null until assigned. Enumerate it only after a
            /// null check.
            /// </summary>
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// Cidade nests Estado, which nests Pais, giving the chain city, state, country. Id and
        /// IdErp are nullable and may both be null.
        /// </summary>
        public class Cidade
        {
            public string Nome { get; set; }
            public Estado Estado { get; set; }
            public int? IdErp { get; set; }
            public bool MostraOpcaoBusca { get; set; }
            public int? EstadoId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }

        /// <summary>
        /// Estado has no Id of its own, only PaisId. PaisId is a plain int and reads as 0 when the
        /// country is missing.
        /// </summary>
        public class Estado
        {
            public string Nome { get; set; }
            public string Iata { get; set; }
            public int PaisId { get; set; }
            public Pais Pais { get; set; }
            public List<dynamic> Erros { get; set; }
        }

        public class Pais
        {
            public string Nome { get; set; }
            public string Iata { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// Each priced item keeps three amounts: ValorNet in MoedaNet, ValorListagem in
        /// MoedaListagem and ValorFechamento in MoedaFechamento. Each currency also has a nullable
        /// id beside the object, and nothing here keeps the id and the object in agreement.
        /// </summary>
        public class Quarto
        {
            public int? HotelId { get; set; }
            public int? ReservaId { get; set; }
            public string Descricao { get; set; }
            public string CodigoQuarto { get; set; }
            public string CodigoPensao { get; set; }
            public string DescricaoPensao { get; set; }
            public int? Quantidade { get; set; }
            public int? Disponivel { get; set; }
            public string Localizador { get; set; }
            public string SubFornecedor { get; set; }
            public dynamic ReferenciaFornecedor { get; set; }
            public dynamic Agrupador { get; set; }
            public dynamic Observacoes { get; set; }
            /// <summary>
            /// Typed dynamic here but string on Servico, Transfer, Aereo, Voo and PaxesTarifa. In
            /// none of them is it the ExtraIntegracao class declared in this file.
            /// </summary>
            public dynamic ExtraIntegracao { get; set; }
            public int? Status { get; set; }
            public dynamic Token { get; set; }
            public string StatusDesc { get; set; }
            /// <summary>
            /// Adultos and Criancas are plain ints and default to 0. The children's ages travel
            /// separately as the string IdadeCriancas, whose format this type does not enforce.
            /// </summary>
            public int Adultos { get; set; }
            public int Criancas { get; set; }
            public string IdadeCriancas { get; set; }
            public bool Reembolsavel { get; set; }
            public int Pesquisa { get; set; }
            public bool Promocao { get; set; }
            public dynamic DescricaoPromocao { get; set; }
            public bool Pacote { get; set; }
            public bool IncluiMarkup { get; set; }
            public double ValorVenda { get; set; }
            public double ValorIRRF { get; set; }
            public dynamic TemDisponibilidade { get; set; }
            public dynamic PossuiMinNoites { get; set; }
            public MoedaNet MoedaNet { get; set; }
            public double ValorNet { get; set; }
            /// <summary>
            /// Inside Quarto, Taxa in an expression means this double property. The fee class has
            /// to be written as IntegracaoCompreFacil.Taxa there. List&lt;Taxa&gt; below still names
            /// the class, because a type position looks up only types.
            /// </summary>
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public Markup Markup { get; set; }
            public string Markdown { get; set; }
            public DateTime? DataReserva { get; set; }
            public DateTime? DataCancelamento { get; set; }
            public DateTime? DataPagamento { get; set; }
            public dynamic PoliticaCancelamento { get; set; }
            public dynamic PoliticaObjeto { get; set; }
            public dynamic CodigoCliente { get; set; }
            public int? MoedaNetId { get; set; }
            public int? TaxaId { get; set; }
            public int? MarkupId { get; set; }
            public dynamic MarkdownId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public dynamic Reserva { get; set; }
            public dynamic VoucherKey { get; set; }
            public dynamic VoucherValidacao { get; set; }
            public dynamic VoucherLogo { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public bool ExigePrePagamento { get; set; }
            public bool TemDesconto { get; set; }
            public double ValorIOF { get; set; }
            public double ValorIOFListagem { get; set; }
            public double ValorIOFFechamento { get; set; }
            public List<Taxa> Taxas { get; set; }
            public int? Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// ValorTotalVenda is stored alongside Quartos. Nothing in this type recomputes it from the
        /// rooms.
        /// </summary>
        public class Hotel
        {
            public int? ReservaId { get; set; }
            public string Nome { get; set; }
            public int? WebServiceId { get; set; }
            public string Fornecedor { get; set; }
            public string CodigoFornecedor { get; set; }
            /// <summary>
            /// Checkin and Checkout are non-nullable. When the payload omits them they stay
            /// DateTime.MinValue rather than null.
            /// </summary>
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            public int? CidadeId { get; set; }
            public Cidade Cidade { get; set; }
            public int? Opcao { get; set; }
            public string Endereco { get; set; }
            /// <summary>
            /// Estrelas is a double, so fractional ratings such as 3.5 can be held.
            /// </summary>
            public double Estrelas { get; set; }
            /// <summary>
            /// Coordinates are strings, and turning them into numbers depends on culture. Under a
            /// culture that uses a comma for decimals, double.Parse reads "-23.5" as -235, treating
            /// the dot as a group separator. Under the invariant culture the same text gives -23.5.
            /// </summary>
            public string Latitude { get; set; }
            public string Longitude { get; set; }
            public string HotelImagem { get; set; }
            public bool ExigePrePagamento { get; set; }
            public bool Offline { get; set; }
            public bool Internacional { get; set; }
            public double ValorTotalVenda { get; set; }
            public int? Status { get; set; }
            public bool PossuiQuartoIsento { get; set; }
            public string StatusDesc { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<Quarto> Quartos { get; set; }
            public double ValorVendaMoedaDestino { get; set; }
            public int? Id { get; set; }
            /// <summary>
            /// ERPId and Id are separate keys, and either may be null independently.
            /// </summary>
            public int? ERPId { get; set; }
            /// <summary>
            /// PacoteReservaId and PacoteReserva are both int?. Neither holds an object.
            /// </summary>
            public int? PacoteReservaId { get; set; }
            public int? PacoteReserva { get; set; }
            public string ReferenciaInterna { get; set; }
            public Markup Markup { get; set; }
            public double ValorTaxa { get; set; }
            public List<dynamic> Erros { get; set; }
        }

        /// <summary>
        /// Pessoa's ReservaId and Id are plain ints, so a missing value reads as 0.
        /// </summary>
        public class Pessoa
        {
            public int ReservaId { get; set; }
            public dynamic Reserva { get; set; }
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            /// <summary>
            /// Quarto here is an int, not the Quarto class. Inside Pessoa, Quarto in an expression
            /// means this property, so the room type must be qualified. The dynamic Pais below
            /// likewise hides the Pais class in expressions.
            /// </summary>
            public int Quarto { get; set; }
            public int Tipo { get; set; }
            public string TipoDesc { get; set; }
            /// <summary>
            /// Nascimento is nullable while Idade is a plain int. Both can be set at once, and
            /// nothing here keeps them consistent.
            /// </summary>
            public DateTime? Nascimento { get; set; }
            public string Email { get; set; }
            public dynamic DDD { get; set; }
            public string Telefone { get; set; }
            public dynamic Celular { get; set; }
            public string Sexo { get; set; }
            public string CPF { get; set; }
            public dynamic Passaporte { get; set; }
            public string BilheteAereo { get; set; }
            public dynamic Rg { get; set; }
            public dynamic Endereco { get; set; }
            public dynamic TelefoneFixo { get; set; }
            public dynamic Pais { get; set; }
            public bool IdadeCertaVoltaViagem { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public int Idade { get; set; }
            public int Sequencia { get; set; }
            public dynamic PaxPagante { get; set; }
            public dynamic PaxPaganteId { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// Servico keeps Adt and Chd as plain ints, while Transfer uses int? for the same counts. A
        /// missing count is therefore 0 on one and null on the other.
        /// </summary>
        public class Servico
        {
            public int? ReservaId { get; set; }
            public string Titulo { get; set; }
            public string Descricao { get; set; }
            public string Fornecedor { get; set; }
            public int? TipoServico { get; set; }
            public int? WebServiceId { get; set; }
            /// <summary>
            /// De and Ate are non-nullable DateTime and read as DateTime.MinValue when omitted.
            /// DatasDisponiveis stays null until assigned, whatever DataUnica says.
            /// </summary>
            public DateTime De { get; set; }
            public DateTime Ate { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public string CodigoFornecedor { get; set; }
            public int Adt { get; set; }
            public int Chd { get; set; }
            public Cidade Cidade { get; set; }
            public string ExtraIntegracao { get; set; }
            /// <summary>
            /// The property has the same name as its element class. Inside Servico, Perguntas in an
            /// expression means the list.
            /// </summary>
            public List<Perguntas> Perguntas { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<DateTime> DatasDisponiveis { get; set; }
            public bool DataUnica { get; set; }
            public string DiasSemana { get; set; }
            public string ReferenciaInterna { get; set; }
            public MoedaNet MoedaNet { get; set; }
            public double ValorNet { get; set; }
            public double Taxa { get; set; }
            public double ValorTaxa { get; set; }
            public bool Multiplica { get; set; }
            public double ValorVenda { get; set; }
            public string PoliticaCancelamento { get; set; }
            public string Localizador { get; set; }
            public string Agrupador { get; set; }
            public int? MoedaNetId { get; set; }
            public int? MarkupId { get; set; }
            public double ValorIRRF { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public double ValorIOF { get; set; }
            public double ValorIOFListagem { get; set; }
            public double ValorIOFFechamento { get; set; }
            public bool Offline { get; set; }
            public bool Destaque { get; set; }
            public int? Id { get; set; }
            public int? ERPId { get; set; }
            public string EmailConsultor { get; set; }
            public string CodigoCliente { get; set; }
            public Markup Markup { get; set; }
            public List<dynamic> Erros { get; set; }
            public List<Taxa> Taxas { get; set; }
        }
        /// <summary>
        /// The currency ids here are plain int, unlike the nullable ids on the items, so an absent
        /// currency reads as 0. The fee amount appears once per currency: net, listing and closing.
        /// </summary>
        public class Taxa
        {
            public int TipoItem { get; set; }
            public int TipoCalculo { get; set; }
            public double ItemValorNetOriginal { get; set; }
            public int ItemId { get; set; }
            public dynamic Item { get; set; }
            public string TaxaNome { get; set; }
            public double TaxaValor { get; set; }
            public int MoedaId { get; set; }
            public Moeda Moeda { get; set; }
            public double TaxaValorNet { get; set; }
            public double TaxaValorListagem { get; set; }
            public int MoedaListagemId { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double TaxaValorFechamento { get; set; }
            public int MoedaFechamentoId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public int TaxaAdministrativaId { get; set; }
            public TaxaAdministrativa TaxaAdministrativa { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public bool AlteracaoDeValor { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }

        public class TaxaAdministrativa
        {
            public dynamic CodigosItem { get; set; }
            public dynamic Moedas { get; set; }
            public dynamic TiposItem { get; set; }
            public dynamic WebServices { get; set; }
            public string Nome { get; set; }
            public string Descricao { get; set; }
            public double Valor { get; set; }
            public bool Ativo { get; set; }
            public int TipoCalculo { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public dynamic JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public dynamic DeletadoPor { get; set; }
            public dynamic DeletadoEm { get; set; }
            public int Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }

        public class ExtraIntegracao
        {
            public string NomeFornecedor { get; set; }
            public string EnderecoFornecedor { get; set; }
            public string TelefoneFornecedor { get; set; }
            public string CidadeFornecedor { get; set; }
            public string EstadoFornecedor { get; set; }
            public string PaisFornecedor { get; set; }
            public string CategoriaServico { get; set; }
            public string CNPJ { get; set; }
            public string IdErp { get; set; }
            public string IdERPServico { get; set; }
        }
        public class Perguntas
        {
            public string Pergunta { get; set; }
            public string Resposta { get; set; }
        }
        /// <summary>
        /// One entry per passenger type, linked back to its Aereo by AereoId. Each amount comes in
        /// base, Listagem and Fechamento form, and the subtotals are stored rather than computed
        /// here.
        /// </summary>
        public class PaxesTarifa
        {
            public int TipoPax { get; set; }
            public string TipoPaxDesc { get; set; }
            public string ExtraIntegracao { get; set; }
            public int QtdPax { get; set; }
            public double ColchaoTaxa { get; set; }
            public double ValorTarifaNet { get; set; }
            public double ValorOver { get; set; }
            public double ValorFee { get; set; }
            public double ValorTarifa { get; set; }
            public double ValorTaxa { get; set; }
            public double ValorTaxaDU { get; set; }
            public double ValorTaxaServico { get; set; }
            public double ValorTarifaListagem { get; set; }
            public double ValorTaxaListagem { get; set; }
            public double ValorTaxaDUListagem { get; set; }
            public double ValorTaxaServicoListagem { get; set; }
            public double ValorTarifaFechamento { get; set; }
            public double ValorTaxaFechamento { get; set; }
            public double ValorTaxaDUFechamento { get; set; }
            public double ValorTaxaServicoFechamento { get; set; }
            public double SubTotal { get; set; }
            public double TotalTaxas { get; set; }
            public double SubTotalListagem { get; set; }
            public double TotalTaxasListagem { get; set; }
            public double SubTotalFechamento { get; set; }
            public double TotalTaxasFechamento { get; set; }
            public int? AereoId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// Status is a string here, while the booking items use a numeric Status with a separate
        /// StatusDesc.
        /// </summary>
        public class Voo
        {
            public string NumeroVoo { get; set; }
            public string AeroportoPartida { get; set; }
            public string AeroportoChegada { get; set; }
            public string AeroportoPartidaNome { get; set; }
            public string AeroportoChegadaNome { get; set; }
            public DateTime DataPartida { get; set; }
            public DateTime DataChegada { get; set; }
            public string CiaOperacao { get; set; }
            public string CiaMarketing { get; set; }
            /// <summary>
            /// Nullable, so an unknown stop count (null) stays distinct from a nonstop flight (0).
            /// </summary>
            public int? QuantidadeParada { get; set; }
            public string EquipamentoAereo { get; set; }
            /// <summary>
            /// Duracao is a string, not a TimeSpan. It must be parsed before any arithmetic, and
            /// this type does not fix its format.
            /// </summary>
            public string Duracao { get; set; }
            public string Status { get; set; }
            public string ExtraIntegracao { get; set; }
            public string ClasseTarifaria { get; set; }
            public string BaseTarifaria { get; set; }
            public int? SeguimentoId { get; set; }
            public bool ARUNK { get; set; }
            public int? Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        /// <summary>
        /// A Seguimento groups its Voos and points to its Aereo through AereoId. Its DataPartida
        /// and DataChegada are non-nullable.
        /// </summary>
        public class Seguimento
        {
            public string AeroportoPartida { get; set; }
            public string AeroportoChegada { get; set; }
            public DateTime DataPartida { get; set; }
            public List<Voo> Voos { get; set; }
            public string BaseTarifaria { get; set; }
            public int? AereoId { get; set; }
            public int? BagagemQuantidade { get; set; }
            public string FamiliaTarifaria { get; set; }
            public string FamiliaTarifariaCodigo { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public DateTime DataChegada { get; set; }
            public int? Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }

        /// <summary>
        /// Adt, Chd and Inf are plain ints and default to 0. ReservaId and Status are plain ints as
        /// well.
        /// </summary>
        public class Aereo
        {
            public int Adt { get; set; }
            public int Chd { get; set; }
            public int Inf { get; set; }
            public int ReservaId { get; set; }
            public int Status { get; set; }
            public List<PaxesTarifa> PaxesTarifa { get; set; }
            /// <summary>
            /// LimiteTempoEmissao is a string rather than a DateTime, so it has to be parsed before
            /// it can be compared with a clock.
            /// </summary>
            public string LimiteTempoEmissao { get; set; }
            public bool Emitido { get; set; }
            public string LocalizadorAereo { get; set; }
            public string CiaValidadora { get; set; }
            public string Fornecedor { get; set; }
            public bool AereoOperacao { get; set; }
            public string CodigoNegociacao { get; set; }
            public string ReferenciaInterna { get; set; }
            public List<Seguimento> Seguimentos { get; set; }
            public int? WebServiceId { get; set; }
            public BloqueioAereo BloqueioAereo { get; set; }
            public string ExtraIntegracao { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public bool Nacional { get; set; }
            public int? MoedaNetId { get; set; }
            public int? MarkupId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<string> TempoPorSeguimento { get; set; }
            public double ValorIRRF { get; set; }
            /// <summary>
            /// The fare and tax totals are stored fields. Nothing in this type recomputes them from
            /// PaxesTarifa.
            /// </summary>
            public double TarifasTotal { get; set; }
            public double TarifasListagemTotal { get; set; }
            public double TarifasFechamentoTotal { get; set; }
            public double TarifasNetTotal { get; set; }
            public double TaxasTotal { get; set; }
            public double TaxasListagemTotal { get; set; }
            public double TaxasFechamentoTotal { get; set; }
            public double ValorVenda { get; set; }
            public double ValorNet { get; set; }
            public double ValorMarkupTaxa { get; set; }
            public string StatusDesc { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public double ValorIOF { get; set; }
            public double ValorIOFListagem { get; set; }
            public double ValorIOFFechamento { get; set; }
            public int? Id { get; set; }
            /// <summary>
            /// Erros is List&lt;string&gt; here, unlike the List&lt;dynamic&gt; on the other types
            /// that carry it. Code handling Erros across types cannot assume one element type.
            /// </summary>
            public List<string> Erros { get; set; }
            public MoedaNet MoedaNet { get; set; }
        }
        /// <summary>
        /// Transfer keeps its passenger counts as int?. Unlike Servico, it has no ValorNet,
        /// ValorTaxa or Taxas list.
        /// </summary>
        public class Transfer
        {
            public int? ReservaId { get; set; }
            public string Titulo { get; set; }
            public string Descricao { get; set; }
            public string Fornecedor { get; set; }
            public int? TipoServico { get; set; }
            public int? WebServiceId { get; set; }
            public DateTime De { get; set; }
            public DateTime Ate { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public string CodigoFornecedor { get; set; }
            public int? Adt { get; set; }
            public int? Chd { get; set; }
            public Cidade Cidade { get; set; }
            public string ExtraIntegracao { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<DateTime> DatasDisponiveis { get; set; }
            public bool DataUnica { get; set; }
            public string DiasSemana { get; set; }
            public MoedaNet MoedaNet { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public double ValorVenda { get; set; }
            public string PoliticaCancelamento { get; set; }
            public int? MoedaNetId { get; set; }
            public int? MarkupId { get; set; }
            public double ValorIRRF { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int? MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int? MoedaFechamentoId { get; set; }
            public bool Offline { get; set; }
            public bool Destaque { get; set; }
            public int? Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        public class Solicitante
        {
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string Senha { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// Validade is a plain DateTime. An unset value is DateTime.MinValue, which compares
            /// earlier than any real date.
            /// </summary>
            public DateTime Validade { get; set; }
            public string Telefone { get; set; }
            public DateTime? DataNascimento { get; set; }
            public int? EmpresaId { get; set; }
            public double MetaVendaMensal { get; set; }
            public bool Consultor { get; set; }
            public bool Agente { get; set; }
            public bool AgenteAdmin { get; set; }
            public bool FornecedorHotelServico { get; set; }
            public bool TrocarSenha { get; set; }
            /// <summary>
            /// Tentativas is nullable, so "never counted" (null) is distinct from zero attempts.
            /// </summary>
            public int? Tentativas { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }
            public bool UsaApi { get; set; }
            public bool AtualizarDados { get; set; }
            public int? Id { get; set; }
            public List<dynamic> Erros { get; set; }
        }
        public partial class Desconto
        {
            /// <summary>
            /// Both ids are nullable, so a discount can carry neither a reservation nor a requester
            /// id. Nothing here checks ValorDesconto against ValorMinimoOrcamento.
            /// </summary>
            public int? ReservaId { get; set; }
            public int? SolicitanteId { get; set; }
            public Solicitante Solicitante { get; set; }
            public double ValorDesconto { get; set; }
            public double ValorMinimoOrcamento { get; set; }
        }
        #endregion
    }
}
