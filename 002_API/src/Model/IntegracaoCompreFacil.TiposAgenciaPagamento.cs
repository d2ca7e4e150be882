using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serialization.Json;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using RestRequest = RestSharp.RestRequest;
using static Seguranca.cTarifarios;
using System.Data.SqlTypes;
using DateTime = System.DateTime;
using Exception = System.Exception;
using Thread = System.Threading.Thread;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        /// <summary>
        /// Looks up the tariff for a service bundle (combo) by passenger counts, date and category.
        /// The four extra passenger counts are always passed as zero, so only ADT and CHD affect
        /// the lookup. An empty result is treated as an error rather than returned as an empty
        /// tariff.
        /// </summary>
        private static TarifaItem BuscarTarifaComboPorServico(int ADT, int CHD, int idTipoTransfer, int idPacoteServico, int idMoedaItem, string DataServico, string CategServico)
        {
            List<Dictionary<string, string>> tarifas = new List<Dictionary<string, string>>();
            Seguranca.cTarifariosItensCombo tarifario = new Seguranca.cTarifariosItensCombo();

            try
            {
                var tarifasCombo = tarifario.BuscarTarifarioCombo(ADT, CHD, 0, 0, 0, 0, DataServico, 0, idTipoTransfer, 1, idPacoteServico, CategServico, true);
                // An empty list means nothing matched this bundle on this date. Stopping here
                // keeps MontarTarifa from ever receiving an empty list.
                if (tarifasCombo.Count == 0)
                {
                    throw new Exception(String.Format("Tarifa NÃO ENCONTRADA Combo: {0}", idPacoteServico));
                }

                TarifaItem tarifa = tarifario.MontarTarifa(tarifasCombo);
                return tarifa;

            }
            catch (Exception e)
            {
                // Every failure reaches the caller as a plain Exception whose message starts with
                // "#Erro ao buscar Tarifa: ", including the not-found case thrown above. Only the
                // message is carried over, so the original exception type and stack trace do not
                // reach the caller.
                throw new Exception("#Erro ao buscar Tarifa: " + e.Message);
            }
        }
        /// <summary>
        /// Looks up the tariff for a single service. The category is read from the service record
        /// loaded by idServico, not taken from the caller. dsCateg is written only after a tariff
        /// has been built, so on any exception the caller's value is left as it was.
        /// </summary>
        private static TarifaItem BuscarTarifaPorServico(int ADT, int CHD, int idTipoTransfer, int idServico, int idMoedaItem, string DataServico, ref string dsCateg)
        {
            List<Dictionary<string, string>> tarifas = new List<Dictionary<string, string>>();
            Seguranca.cTarifarios tarifario = new Seguranca.cTarifarios();

            try
            {
                // Only 1 maps to REGULAR. Any other value, including 0 or a negative number, is
                // treated as PRIVATIVO. For example, 1 gives REGULAR while 2 and 0 both give
                // PRIVATIVO.
                String tipoTarifario = idTipoTransfer == 1 ? "REGULAR" : "PRIVATIVO";
                int APO = 0, B22 = 0, B11 = 0, BAE = 0;
                // For private tariffs BAE passengers are added to the adult count. With BAE at 0,
                // as set on the line above, ADT passes through unchanged; for example, 3 adults
                // stay 3.
                ADT = tipoTarifario == "PRIVATIVO" ? ADT + BAE : ADT;
                Seguranca.cServicos Servico;
                using (Servico = new Seguranca.cServicos())
                {
                    Servico.addWhere("idservico", idServico);
                    Servico.CarregarObj();
                }
                // The four extra counts are all zero here, as in the combo lookup, so only ADT and
                // CHD vary between calls. The category argument comes from the service record
                // loaded just above.
                var tarifasServico = tarifario.BuscarTarifario(ADT, CHD, APO, B11, B22, BAE, DataServico, 0, idTipoTransfer, 1, idServico, Servico.dsCateg, true);
                if (tarifasServico.Count == 0)
                {
                    throw new Exception(String.Format("Tarifa NÃO ENCONTRADA Tipo: {0} Serviço: {1}", tipoTarifario, idServico));
                }

                TarifaItem tarifa = tarifario.MontarTarifa(tarifasServico);
                // Assigned only on success, after MontarTarifa returns, so a failed lookup never
                // overwrites the caller's category.
                dsCateg = Servico.dsCateg;
                return tarifa;

            }
            catch (Exception e)
            {
                throw new Exception("#Erro ao buscar Tarifa: " + e.Message);
            }
        }
        /// <summary>
        /// These fields are static, so each holds a single value per application domain. Every
        /// caller of this class reads and writes that same value, not a per-request copy.
        /// </summary>
        static decimal pagamentoDiretoFornecedor = 0, descontoPromocional = 0;
        static bool converterMoeda = false;
        static int contratoVenda = 0, _pagamentoId = 0;
        static string statusContrato = "";
        static int flreceptivo = 0, ComissaoCategoria = 0, ComissaoCategoriaExterna = 0, TotalPaxReceptivo = 0;
        static decimal PercentualPromotor = 0.0M;
        static String[] Empresas = new String[] { "SELLENO" };
        /// <summary>
        /// "0001-01-01" converts to the same value as DateTime.MinValue. Any check against MinValue
        /// therefore sees this field as holding that value until it is assigned.
        /// </summary>
        static DateTime DataVencimentoPromotor = Convert.ToDateTime("0001-01-01");
        static decimal descontoPagamento = 0.00M;
        static bool isComboReceptivo = false;
        static int idComboReceptivo = 0, promotor = 0;

        /// <summary>
        /// telefonePax starts as "0" rather than empty, so a check for an empty string will not
        /// match it before it is assigned.
        /// </summary>
        static string telefonePax = "0", NomeHotelTransfer = "", AeroportoChegadaReceptivo = "", AeroportoSaidaReceptivo = "", Servidor = "", AgenciasBloqueadas = "";
        static bool FornecedorAereoCiaValidadora = true;
        static string ConsolidadoraAereo = "";
        static string nomePaxPrincipal = "";
        static bool temPaxPrincipal = false;
        static bool flDesconsiderarRepasseAdicionais = false;
        static string EmailConsultor = "";
        /// <summary>
        /// None of these has an initializer, so all four start as false.
        /// </summary>
        static bool TaxaAdicionada, valorTaxaUasa, MarkupTermometro, MarkupTaxaEmbarque;
        static string tipoValor = "";

        /// <summary>
        /// localizador is lower case. Newtonsoft.Json matches property names case-insensitively
        /// when reading, so a "Localizador" key still binds to it.
        /// </summary>
        public class Reserva
        {
            public int localizador { get; set; }
        }


        public class RetornoCompreFacil
        {
            public string Message { get; set; }
        }

        private class MoedaVenda
        {
            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int? Id { get; set; }
        }
        /// <summary>
        /// Id, ReservaId, the other int ids and Partida/Retorno are non-nullable. A JSON null in
        /// any of them makes Newtonsoft.Json throw during deserialization, and a missing key leaves
        /// 0 or DateTime.MinValue. Members typed object take whatever token arrives, so a nested
        /// JSON object shows up as a JObject and must be read through Newtonsoft.Json.Linq.
        /// </summary>
        public class Seguro
        {
            public DateTime Partida { get; set; }
            public DateTime Retorno { get; set; }
            public int DestinoCodigo { get; set; }
            public string DestinoNome { get; set; }
            public int Adt { get; set; }
            public int Chd { get; set; }
            public int Snr { get; set; }
            public string Fornecedor { get; set; }
            public int WebServiceId { get; set; }
            public WebService WebService { get; set; }
            public int Status { get; set; }
            public string StatusDesc { get; set; }
            public string Codigo { get; set; }
            public string TarifaCodigo { get; set; }
            public string Nome { get; set; }
            public string Modalidade { get; set; }
            public string LocalizadorIntegrador { get; set; }
            public string ReferenciaInterna { get; set; }
            public string Vouchers { get; set; }
            public string CodigoInterno { get; set; }
            public string MoedaCodigo { get; set; }
            public object CodigoCliente { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            /// <summary>
            /// Audit data is nested in its own object, which may be null when the key is absent.
            /// </summary>
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public MoedaNet MoedaNet { get; set; }
            public double ValorNet { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public double ValorVenda { get; set; }
            public object Markup { get; set; }
            public object Markdown { get; set; }
            public DateTime? DataReserva { get; set; }
            public object DataCancelamento { get; set; }
            public object DataPagamento { get; set; }
            public object PoliticaCancelamento { get; set; }
            public int MoedaNetId { get; set; }
            public object TaxaId { get; set; }
            public int MarkupId { get; set; }
            public object MarkdownId { get; set; }
            public object Reserva { get; set; }
            public int ReservaId { get; set; }
            public object VoucherKey { get; set; }
            public object VoucherValidacao { get; set; }
            public DateTime? PrazoCancelamento { get; set; }
            public object VoucherLogo { get; set; }
            public double ValorIRRF { get; set; }
            public double ValorIRRFListagem { get; set; }
            public double ValorIRRFFechamento { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public int MoedaListagemId { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public int MoedaFechamentoId { get; set; }
            public double ValorIOF { get; set; }
            public double ValorIOFListagem { get; set; }
            public double ValorIOFFechamento { get; set; }
            public object ListaDetalhes { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// All four dates are nullable, so a record with no change history deserializes with nulls
        /// instead of throwing.
        /// </summary>
        public class Alteracoes
        {
            public string CriadoPor { get; set; }
            public string AlteradoPor { get; set; }
            public DateTime? CriadoEm { get; set; }
            public DateTime? AlteradoEm { get; set; }
        }

        public class MoedaPagamento
        {
            public string Nome { get; set; }
            public string Simbolo { get; set; }
            public string Sigla { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public class Empresa
        {
            public string RazaoSocial { get; set; }
            public string NomeFantasia { get; set; }
            public string CNPJ { get; set; }
            public string InscricaoEstadual { get; set; }
            public string InscricaoMunicipal { get; set; }
            public string Telefone { get; set; }
            public string EmailPadrao { get; set; }
            public string EmailFinanceiro { get; set; }
            public string WebSite { get; set; }
            public string LogoIntranet { get; set; }
            public string LogoInternet { get; set; }
            public string DescricaoEmergencia { get; set; }
            public bool Visivel { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<object> Agencias { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }
            public MoedaPagamento MoedaPagamento { get; set; }
            public int? MoedaPagamentoId { get; set; }
            public string ConfiguracoesAdicionais { get; set; }
            public bool Internacional { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public class WebService
        {
            public string Descricao { get; set; }
            public string Sigla { get; set; }
            public string SiglaInterna { get; set; }
            public int? IdErp { get; set; }
            public string Url { get; set; }
            public string Senha { get; set; }
            public int? TipoEmpresa { get; set; }
            public bool Producao { get; set; }
            public int? Timeout { get; set; }
            public bool TemSubFornecedor { get; set; }
            public bool AereoOperacao { get; set; }
            public bool TemIRRF { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<object> Markups { get; set; }
            public bool Aereo { get; set; }
            public bool Hotel { get; set; }
            public bool Ingresso { get; set; }
            public bool Transfer { get; set; }
            public bool Carro { get; set; }
            public bool Seguro { get; set; }
            public bool Pagamento { get; set; }
            public bool Financiamento { get; set; }
            public string SenhaDecrypted { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
            public string PortalID { get; set; }
            public string PortalSenha { get; set; }
            public string CodigoCorporativo { get; set; }
            public string EchoToken { get; set; }
            public string CodigoEscritorio { get; set; }
            public string OpcaoBusca { get; set; }
            public string Login { get; set; }
            public string AgentSine { get; set; }
            public string PseudoCityCode { get; set; }
            public string ISOCountry { get; set; }
            public string ISOCurrency { get; set; }
            public string AirportCode { get; set; }
            public string ERSP_UserID { get; set; }
            public string PortalSenhaDecrypted { get; set; }
            public string UrlAlternativa { get; set; }
            public string Token { get; set; }
        }

        /// <summary>
        /// Id and WebServiceId are strings here, while most other models use int? for ids. Matching
        /// a Markup against those ids needs an explicit conversion.
        /// </summary>
        public class Markup
        {
            public string Descricao { get; set; }
            public double MarkupDireto { get; set; }
            public double MarkupInternacional { get; set; }
            public string WebServiceId { get; set; }
            public WebService WebService { get; set; }
            public string Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Markups is left null, not empty, when the key is absent from the JSON, so enumerating it
        /// needs a null check.
        /// </summary>
        public class PerfilMarkup
        {
            public string Descricao { get; set; }
            public List<Markup> Markups { get; set; }
            public List<object> Agencias { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public class Agencia
        {
            public string RazaoSocial { get; set; }
            public string NomeFantasia { get; set; }
            public string CNPJ { get; set; }
            public string TelefonePrincipal { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }
            public string Email { get; set; }
            public int? EmpresaId { get; set; }
            public Empresa Empresa { get; set; }
            public int? ComercialId { get; set; }
            public double Meta { get; set; }
            public double Promotor { get; set; }
            public double Comissao { get; set; }
            public int? NumMaxParcelas { get; set; }
            public bool UsaOffline { get; set; }
            public int? PerfilMarkupId { get; set; }
            public PerfilMarkup PerfilMarkup { get; set; }
            public object GrupoEconomicoId { get; set; }
            public string Idioma { get; set; }
            public bool BonusAereo { get; set; }
            public int CodigoERP { get; set; }
            public bool ListaMoedaFornecedor { get; set; }
            public int? MoedaListagemId { get; set; }
            public bool LiberaVoucherAutomatico { get; set; }
            public bool AgenciaPadrao { get; set; }
            public int? Situacao { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public string Observacoes { get; set; }
            public string DadosBancarios { get; set; }
            public bool Internacional { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public class Consultor
        {
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string Senha { get; set; }
            public string Email { get; set; }
            /// <summary>
            /// IdErp is a string here but an int? on Agente, so the same ERP id is typed
            /// differently on the two staff models.
            /// </summary>
            public string IdErp { get; set; }
            public DateTime? Validade { get; set; }
            public string Telefone { get; set; }
            public DateTime? DataNascimento { get; set; }
            public int? EmpresaId { get; set; }
            public double MetaVendaMensal { get; set; }
            /// <summary>
            /// Written in lower case because C# does not allow a member to have the same name as
            /// its enclosing type. Newtonsoft.Json still binds a "Consultor" key to it on read, but
            /// writes it back out as "consultor".
            /// </summary>
            public bool consultor { get; set; }
            public bool Agente { get; set; }
            public bool AgenteAdmin { get; set; }
            public bool FornecedorHotelServico { get; set; }
            public bool TrocarSenha { get; set; }
            public int? Tentativas { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }
            public bool UsaApi { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public class Agente
        {
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string Cpf { get; set; }
            public string Senha { get; set; }
            public string Email { get; set; }
            public DateTime? Validade { get; set; }
            public int? IdErp { get; set; }
            public string Telefone { get; set; }
            public DateTime? DataNascimento { get; set; }
            public int? EmpresaId { get; set; }
            public double MetaVendaMensal { get; set; }
            public bool Consultor { get; set; }
            /// <summary>
            /// Lower case for the same reason as Consultor.consultor: a member cannot share the
            /// name of its enclosing type. On read a "Agente" key still binds through
            /// case-insensitive matching.
            /// </summary>
            public bool agente { get; set; }
            public bool AgenteAdmin { get; set; }
            public bool FornecedorHotelServico { get; set; }
            public bool TrocarSenha { get; set; }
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
            public List<object> Erros { get; set; }
        }

        public class FormaPagamento
        {
            public string Descricao { get; set; }
            public double ValorMinimoParcela { get; set; }
            public int? TipoPagamento { get; set; }
            public bool Ativo { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public List<object> Condicoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public class CondicaoPagamento
        {
            public string Descricao { get; set; }
            public int Parcelas { get; set; }
            public int MaxDiasPrimeiraParcela { get; set; }
            public double Coeficiente { get; set; }
            public bool Ativo { get; set; }
            public FormaPagamento FormaPagamento { get; set; }
            public int? FormaPagamentoId { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// Nearly every field is nullable. DataPrimeiroVencimento is the exception: it is
        /// non-nullable, so a JSON null there makes Newtonsoft.Json throw, and a missing key leaves
        /// DateTime.MinValue.
        /// </summary>
        public class Financiamento
        {
            public int? ReservaPagamentoId { get; set; }
            public int? WebServiceId { get; set; }
            public int? ResponsavelId { get; set; }
            public int? ReservaId { get; set; }
            public bool Proprio { get; set; }
            public string Produto { get; set; }
            public double ValorTotal { get; set; }
            public double ValorEntrada { get; set; }
            public int? Parcelas { get; set; }
            public int? QuantidadePax { get; set; }
            public DateTime? DataEmbarque { get; set; }
            public int? Status { get; set; }
            public string StatusDesc { get; set; }
            public string Link { get; set; }
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string CPF { get; set; }
            public string RG { get; set; }
            public string OrgaoEmissor { get; set; }
            public DateTime? DataNascimento { get; set; }
            public string Email { get; set; }
            public string Celular { get; set; }
            public string TelefoneResidencial { get; set; }
            public string TelefoneComercial { get; set; }
            public string Ramal { get; set; }
            public string Profissao { get; set; }
            public int? ProfissaoCodigo { get; set; }
            public string ReferenciaComercial { get; set; }
            public string Cep { get; set; }
            public string Logradouro { get; set; }
            public string Numero { get; set; }
            public string Complemento { get; set; }
            public string Bairro { get; set; }
            public int? CidadeId { get; set; }
            public string CidadeDs { get; set; }
            public string EstadoDs { get; set; }
            public string EnderecoComercial { get; set; }
            public double Renda { get; set; }
            public string BancoNumero { get; set; }
            public string ClienteDesde { get; set; }
            public string AgenciaNumero { get; set; }
            public string AgenciaDigito { get; set; }
            public string ContaNumero { get; set; }
            public string ContaDigito { get; set; }
            public string AgenciaNome { get; set; }
            public string AgenciaEmail { get; set; }
            public string AgenciaTelefone { get; set; }
            public string CodigoInterno { get; set; }
            /// <summary>
            /// The only non-nullable date in this model. See the class comment for how null and
            /// missing values behave.
            /// </summary>
            public DateTime DataPrimeiroVencimento { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public class Cartoes
        {
            public int? ReservaPagamentoId { get; set; }
            public string Nome { get; set; }
            public string Numero { get; set; }
            public string DigitoVerificador { get; set; }
            /// <summary>
            /// Kept as text, so no date parsing or validation happens when the JSON is read. The
            /// same holds for Boleto.Vencimento.
            /// </summary>
            public string DataValidade { get; set; }
            public string Bandeira { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public string WebServiceDesc { get; set; }
            public int? WebServiceId { get; set; }
            public string CodigoInterno { get; set; }
            public string CodigoPedido { get; set; }
            public string ExtrasIntegrador { get; set; }
            public string Transacao { get; set; }
            /// <summary>
            /// Non-nullable. A missing key yields DateTime.MinValue, and a JSON null throws during
            /// deserialization.
            /// </summary>
            public DateTime DateTransacao { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        public class Boleto
        {
            public int? ReservaPagamentoId { get; set; }
            public string LinhaDigitavel { get; set; }
            public int? Parcela { get; set; }
            /// <summary>
            /// A string, not a DateTime. Any comparison by due date needs an explicit parse first.
            /// </summary>
            public string Vencimento { get; set; }
            public double Valor { get; set; }
            public string Status { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int? EmpresaId { get; set; }
            public int? WebServiceId { get; set; }
            public int? Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// The ids here are plain int, unlike the int? ids on Boleto and Cartoes. A JSON null for
        /// ReservaId, ReservaPagamentoId, WebServiceId, Expiracao or Id makes deserialization fail,
        /// and a missing key leaves 0.
        /// </summary>
        public class PagamentoPix
        {
            public int ReservaId { get; set; }
            public int ReservaPagamentoId { get; set; }
            public object WebService { get; set; }
            public int WebServiceId { get; set; }
            public int Expiracao { get; set; }
            public string DevedorNome { get; set; }
            public string DevedorCpf { get; set; }
            /// <summary>
            /// The amount is held as text, so it is never turned into a number while reading. Any
            /// arithmetic on it needs an explicit parse first.
            /// </summary>
            public string ValorOriginal { get; set; }
            public string Chave { get; set; }
            public string SolicitacaoPagador { get; set; }
            public object Aprovador { get; set; }
            public object AprovadorId { get; set; }
            public string Status { get; set; }
            /// <summary>
            /// Non-nullable. A missing key leaves DateTime.MinValue.
            /// </summary>
            public DateTime Criacao { get; set; }
            public object Location { get; set; }
            public string Txid { get; set; }
            public object Revisao { get; set; }
            public string TextoImagemQRcode { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public object JustificativaAlteracao { get; set; }
            public bool Deletado { get; set; }
            public object DeletadoPor { get; set; }
            public object DeletadoEm { get; set; }
            public int Id { get; set; }
            public List<object> Erros { get; set; }
        }

        /// <summary>
        /// CondicaoPagamentoId and Id are non-nullable while the other ids are int?. The four
        /// payment lists (Financiamentos, Cartoes, Boletos, PagamentoPixs) stay null when their
        /// keys are absent, so each needs a null check before enumerating.
        /// </summary>
        public class Pagamento
        {
            public double Valor { get; set; }
            public double Juros { get; set; }
            public double Taxas { get; set; }
            public string TipoDesc { get; set; }
            public PaxPagante PaxPagante { get; set; }
            public int? ReservaId { get; set; }
            public CondicaoPagamento CondicaoPagamento { get; set; }
            public int CondicaoPagamentoId { get; set; }
            /// <summary>
            /// A double, so amounts are binary floating point. Summing or comparing them exactly to
            /// the cent may not give the decimal result.
            /// </summary>
            public double SaldoPendente { get; set; }
            public double ValorComJuros { get; set; }
            public int? MoedaId { get; set; }
            public int? Status { get; set; }
            public int? TipoPagamento { get; set; }
            public int? Guid { get; set; }
            public List<Financiamento> Financiamentos { get; set; }
            public List<Cartoes> Cartoes { get; set; }
            public List<Boleto> Boletos { get; set; }
            public List<PagamentoPix> PagamentoPixs { get; set; }
            public Alteracoes Alteracoes { get; set; }
            public int Id { get; set; }
            public string StatusDesc { get; set; }
            public List<object> Erros { get; set; }
        }

        public partial class Casa
        {
            public string Titulo { get; set; }
            public string Descricao { get; set; }
            public int Quartos { get; set; }
            public int Hospedes { get; set; }
            public int Banheiros { get; set; }
            public string Latitude { get; set; }
            public string Longitude { get; set; }
            public string Endereco { get; set; }
            public Cidade Cidade { get; set; }
            public int CidadeId { get; set; }
            public string ImagemPrincipal { get; set; }
            public int Tipo { get; set; }
            public string Fornecedor { get; set; }
            public WebService WebService { get; set; }
            public int WebServiceId { get; set; }
            /// <summary>
            /// Checkin, Checkout, DataReserva and PrazoCancelamentoWs are non-nullable. A missing
            /// key leaves DateTime.MinValue, and a JSON null throws.
            /// </summary>
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            public string Localizador { get; set; }
            public object Detalhes { get; set; }
            public MoedaNet MoedaNet { get; set; }
            public double ValorNet { get; set; }
            public double ValorVenda { get; set; }
            public MoedaListagem MoedaListagem { get; set; }
            public double ValorListagem { get; set; }
            public MoedaFechamento MoedaFechamento { get; set; }
            public double ValorFechamento { get; set; }
            public double Taxa { get; set; }
            public bool Multiplica { get; set; }
            public double ValorIRRF { get; set; }
            public double ValorIRRFListagem { get; set; }
            public double ValorIRRFFechamento { get; set; }
            public double ValorIOF { get; set; }
            public double ValorIOFListagem { get; set; }
            public double ValorIOFFechamento { get; set; }
            public object Markup { get; set; }
            public object Markdown { get; set; }
            public DateTime DataReserva { get; set; }
            public object DataCancelamento { get; set; }
            public object DataPagamento { get; set; }
            public DateTime PrazoCancelamentoWs { get; set; }
            public string PoliticaCancelamento { get; set; }
            public int MoedaNetId { get; set; }
            /// <summary>
            /// TaxaId is a non-nullable int here but object on Seguro. A JSON null is accepted
            /// there yet makes deserialization throw here.
            /// </summary>
            public int TaxaId { get; set; }
        }
    }
}
