using Newtonsoft.Json;
using RestSharp;
using Microsoft.CSharp.RuntimeBinder;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using API.Controller;
using Parametros = API.Controller.IntegradorController.Parametros;

namespace API.Model
{
    public static partial class IntegracaoWooba
    {
        /// <summary>
        /// Voos must hold at least one flight, since First throws on an empty list. Each departure
        /// code is followed by " / ", and the last arrival closes the text. Flights GRU→MIA and
        /// MIA→GRU give " GRU /  MIA / GRU".
        /// </summary>
        private static void CarregarTrecho(VendaItensEmissivo item, List<Flight> Voos)
        {
            string grupoDestino = ""; grupoDestino = Voos.Aggregate("", (atual, voo) => atual + " " + voo.DepartureAirportCode + " / ");

            Flight voo1 = Voos.First();
            Flight voo2 = Voos.Last();

            // Both dates are departure dates: DDATAOUT is when the last flight leaves, not when it
            // lands.
            item.DDATAIN = voo1.DepartureDate;
            item.DDATAOUT = voo2.DepartureDate;
            item.DSORIGEM = voo1.DepartureAirportCode;
            item.DSDESTINOS = grupoDestino + voo2.ArrivalAirportCode;
            item.DSDESCRICAO1 = item.DSDESTINOS;
        }
        /// <summary>
        /// Loads the company's service parameters and the customer's repasse, and hands both back
        /// through the out parameters.
        /// </summary>
        private static void ParamentrosDoServico(VendasEmissivo DadosGerais, VendaItensEmissivo item, out cPerEmpresa perEmpresa, out cPerRepasse perRepasse)
        {
            using (perEmpresa = new cPerEmpresa())
            {
                perEmpresa.addWhere("IdEmpresa", DadosGerais.idEmpresa);
                perEmpresa.addWhere("IdServico", item.IDSERVICO);
                perEmpresa.addWhere("IdFornecedor", item.IDFORNECEDOR);
                perEmpresa.addWhere("idPrestador", item.IDPRESTADOR);

                perEmpresa.CarregarObj();

                //vai buscar os dadosda matriz caso n tenha o parametro por empresa
                if (!perEmpresa.temregistro)
                {
                    perEmpresa.addWhere("IdEmpresa", 1);
                    perEmpresa.addWhere("IdServico", item.IDSERVICO);
                    perEmpresa.addWhere("IdFornecedor", item.IDFORNECEDOR);
                    perEmpresa.addWhere("idPrestador", item.IDPRESTADOR);

                    perEmpresa.CarregarObj();
                }
            }

            using (perRepasse = new cPerRepasse())
            {
                //Busca o estado da pessoa
                int estado = new cPessoas(perRepasse.trasacao).BuscarEstadoCliente(Cliente.id);

                // Looked up in perRepasse's transaction for the static Cliente, by company,
                // service, supplier, provider and state.
                Dictionary<string, dynamic> busca = perRepasse.BuscarRepasseCadastrado(DadosGerais.idEmpresa, item.IDSERVICO, item.IDFORNECEDOR, item.IDPRESTADOR, Cliente.id, estado);

                // Every key read below must be in busca, since a missing one throws. Without a
                // match all values are zero, temtaxadu is "N", and temregistro stays as the new
                // object had it.
                if (busca.Any())
                {
                    perRepasse.taxaduate = busca["taxaduate"];
                    perRepasse.pertaxadu = busca["pertaxadu"];
                    perRepasse.indice_repasse = busca["indice_repasse"];
                    perRepasse.over_repasse = busca["over_repasse"];
                    perRepasse.perrepasse = busca["perrepasse"];
                    perRepasse.temtaxadu = busca["temtaxadu"];

                    perRepasse.temregistro = true;
                }
                else
                {
                    perRepasse.taxaduate = 0;
                    perRepasse.pertaxadu = 0;
                    perRepasse.indice_repasse = 0;
                    perRepasse.over_repasse = 0;
                    perRepasse.perrepasse = 0;
                    perRepasse.temtaxadu = "N";
                }
            }
        }

        /// <summary>
        /// Groups the passengers of all sales by type code, in the order ADT, CHD, INF; other codes
        /// are dropped. A type with no passengers adds no list, so a position in the result doesn't
        /// identify the type.
        /// </summary>
        private static List<List<Passenger>> SepararVendaPorTipoDePax(List<DadosDaVenda> dadosDaVenda)
        {
            List<Passenger> SeparPorTipoPax(string tipoPax)
            {
                return dadosDaVenda
                        .SelectMany(vendas => vendas.Transaction.ProductDetail.AirTicketDetail.Passengers, (vendas, Pax) => new { vendas, Pax })
                        .Where(@in => @in.Pax.TypeCode == tipoPax)
                        .Select(x => x.Pax)
                        .ToList();
            }

            List<List<Passenger>> vendas = new List<List<Passenger>>();

            try
            {
                var Adt = SeparPorTipoPax("ADT");
                var diaria_adt = dadosDaVenda.Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Any(y => y.TypeCode == "ADT")).Select(x => x.Transaction.CommercialDetail.MonetaryDetail).FirstOrDefault();

                if (Adt.Any())
                {
                    // Only the first passenger of each group gets a CommercialDetail: the monetary
                    // detail of the first sale that has a passenger of that type. The others keep
                    // what came in the response.
                    Adt[0].CommercialDetail = diaria_adt;
                    vendas.Add(Adt);
                }

                var Chd = SeparPorTipoPax("CHD");
                var diaria_chd = dadosDaVenda.Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Where(y => y.TypeCode == "CHD").Count() > 0).Select(x => x.Transaction.CommercialDetail.MonetaryDetail).FirstOrDefault();

                if (Chd.Any())
                {
                    Chd[0].CommercialDetail = diaria_chd;
                    vendas.Add(Chd);
                }

                var Inf = SeparPorTipoPax("INF");
                var diaria_inf = dadosDaVenda.Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Where(y => y.TypeCode == "INF").Count() > 0).Select(x => x.Transaction.CommercialDetail.MonetaryDetail).FirstOrDefault();

                if (Inf.Any())
                {
                    Inf[0].CommercialDetail = diaria_inf;
                    vendas.Add(Inf);
                }
            }
            catch(Exception ex)
            {
                Utils.OnException("#Erro ao separar item por pax - Localizador: " + dadosDaVenda[0].Transaction.Header.Locator + " - " + ex.Message, HttpStatusCode.BadRequest, true);
            }

            return vendas;
        }
        /// <summary>
        /// Sends one Details request per transaction, and the results keep the order of vendas.
        /// PostRequest doesn't check the status, so an error body fails only if it can't be read as
        /// DadosDaVenda.
        /// </summary>
        private static List<DadosDaVenda> BuscarDetalhesDaVenda(cWS API, List<Transaction> vendas)
        {
            var dadosDaVenda = new List<DadosDaVenda>();

            foreach (var venda in vendas)
            {
                var body = MonatarCorpoVenda(API, venda.UniqueId);

                var venda_json = PostRequest(API, body, "Details");

                var details = JsonConvert.DeserializeObject<DadosDaVenda>(venda_json.Content);

                dadosDaVenda.Add(details);
            }

            return dadosDaVenda;
        }

        /// <summary>
        /// API is replaced by the active ws row named in parametros.Integrador and reaches the
        /// caller through ref. Its fields are read after the using block.
        /// </summary>
        public static List<Transaction> ListarVendas(Parametros parametros, ref cWS API)
        {
            using (API = new cWS())
            {
                API.addWhere("dsws", parametros.Integrador);
                API.addWhere("flativo", 1);

                API.CarregarObj();
            }
            
            var vendas = new List<Transaction>();

            // tourcode is a comma-separated list of transaction types. One list request goes out
            // per type, and the results are concatenated.
            var tips = API.tourcode.Split(',');

            foreach (var item in tips)
            {
                var body = MonatarCorpoLista(API, parametros, item);
                var lista_vendas = PostRequest(API, body, "list");

                var _vendas = JsonConvert.DeserializeObject<Lista>(lista_vendas.Content);

                // The first response with errors aborts the whole listing, dropping what earlier
                // types returned.
                if (_vendas.Errors.Any())
                {
                    throw new Exception("Erro ao Listar Vendas: " + _vendas.Errors[0].Message);
                }

                vendas.AddRange(_vendas.Transactions);
            }

            // Never returns an empty list. With no sales it throws, and the message depends on
            // whether a locator was asked for.
            if (vendas.Any())
            {
                return vendas;
            }
            else
            {
                if (!string.IsNullOrEmpty(parametros.Localizador))
                {
                    throw new Exception("Não foi encontrado o Localizadores informado.");
                }
                else
                {
                    throw new Exception("Não foi encontrado Localizadores para a data informada.");
                }
            }
        }
        /// <summary>
        /// Any failure cancels the transaction and yields an empty string instead of throwing.
        /// Vendas is disposed either way.
        /// </summary>
        public static string ListarVendasImportadas(List<string> localizador, string dataEmissao, string InsertLoc = "")
        {
            var Vendas = new cVendaItensEmissivo();
            string retorno = "";

            try
            {
                retorno = funcoes.List2Json(Vendas.MontarVendaImportada(localizador, dataEmissao, insertTemp: InsertLoc), false);
            }
            catch (Exception)
            {
                Vendas.cancelaTransacao();
            }
            finally
            {
                Vendas.Dispose();
            }

            return retorno;
        }
        /// <summary>
        /// Without a locator, every listed transaction becomes one insert into #temp_localizadores,
        /// and only those not yet imported come back; if none are left it throws. With a locator,
        /// only that one is validated, and its result is returned even when empty.
        /// </summary>
        public static List<Dictionary<string, object>> ValidarLocalizadores(List<Transaction> Localizadores, Parametros parametros)
        {
            var ret = new List<Dictionary<string, object>>();

            if (string.IsNullOrEmpty(parametros.Localizador))
            {
                // Quotes are doubled for SQL text, so Locator AB'C is stored as 'WB-AB''C'. The
                // emission date is LastUpdate's day as yyyy-MM-dd.
                string loc = Localizadores.Aggregate("", (atual, localizador) => atual + "insert into #temp_localizadores (localizador, woobaid, emissao) values " +
                                                                                 "('WB-" + localizador.Locator?.Replace("'", "''") + "'," +
                                                                                 "'" + localizador.UniqueId?.Replace("'", "''") + "'," +
                                                                                 "'" + localizador.LastUpdate.ToString("yyyy-MM-dd") + "'); ");

                using (var vem = new cVendaItensEmissivo())
                {
                    ret = vem.SelecionarReservasNãoImportadas(loc);
                }

                if (!ret.Any())
                {
                    throw new Exception("#Não tem reservas para importar");
                }
            }
            else
            {
                using (var vem = new cVendaItensEmissivo())
                {
                    ret = vem.ValidarLocalizadorImportado(parametros.Localizador);
                }
            }

            return ret;
        }
        private static cMoeda BuscarMoedaPadrao()
        {
            using (cMoeda moeda = new cMoeda())
            {
                moeda.addWhere("idmoeda", 1);

                moeda.CarregarObj();

                return moeda;
            }
        }
        /// <summary>
        /// ChavePublic is an RSA key in XML form. PKCS#1 v1.5 padding (false) adds random bytes, so
        /// two calls give different text for the same input. It also limits the plain text to the
        /// key size less 11 bytes, which is 245 bytes for a 2048-bit key.
        /// </summary>
        public static string WoobaAccessCode(string ChavePublic, string CodigoAcesso)
        {
            var value = "";

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(ChavePublic);

                // The text changes with the day on the server's clock. In a .NET format string "/"
                // is the current culture's date separator, so the thread culture shapes the date
                // part.
                value = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(CodigoAcesso + "|" + DateTime.Now.ToString("dd/MM/yyyy")), false));

            }

            return value;
        }
        private static IRestResponse PostRequest(cWS API, string body, string endPoint)
        {
            // This sets the protocol for the whole process, not only for this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // A fresh access code is built for every request.
            var autorization = WoobaAccessCode(API.ChavePublica, API.CodigoAcesso);

            var client = new RestClient(API.dsurl + "/" + endPoint);
            client.Timeout = -1;

            var request = new RestRequest(RestSharp.Method.POST);

            request.AddHeader("developer-token", API.Token);
            request.AddHeader("developer-access-code", autorization);
            request.AddHeader("Content-Type", "application/json");

            request.AddParameter("application/json", body, ParameterType.RequestBody);

            // Returned without checking the status; callers parse Content themselves.
            return client.Execute(request);
        }

        /// <summary>
        /// A locator takes precedence over the date; with neither, the locator and both dates go
        /// out empty. A date covers its whole day, from 00:00:00 to 23:59:59.0000000. Only
        /// transactions in state "4" are requested.
        /// </summary>
        public static string MonatarCorpoLista(cWS API, Parametros parametros, string servico)
        {
            string localizador = "";
            string dataini = "";
            string dataend = "";

            if (!string.IsNullOrEmpty(parametros.Localizador))
            {
                localizador = parametros.Localizador;
            }
            else if (!string.IsNullOrEmpty(parametros.DataEmissao))
            {
                dataini = (Convert.ToDateTime(parametros.DataEmissao).ToString("yyyy-MM-ddT00:00:00.0000000"));
                dataend = (Convert.ToDateTime(parametros.DataEmissao).ToString("yyyy-MM-ddT23:59:59.0000000"));
            }

            var body = @"
                            {
                                ""DateFrom""            : """+ dataini + @""",
                                ""DateTo""              : """+ dataend + @""",
                                ""TransactionTypes""    : [ """ + servico + @""" ], 
                                ""TransactionStates""   : [ ""4"" ], 
                                ""FilterLinkType""      : ""ANY"",
                                ""FilterImportState""   : ""ANY"", 
                                ""Locator""             : """ + localizador + @""",
                                ""Ticket""              : """",
                                ""AccessCredentials""   : {
                                    ""Company""         : {
                                        ""Identifier""  : """ + API.dsuser + @""", 
                                        ""Password""    : """ + API.dssenha + @""" 
                                    }
                                }
                            }
            ";

            return body;
        }
        private static string MonatarCorpoVenda(cWS API, string UniqueId)
        {
            var body = @"
                {
                    ""TransactionUniqueId"" : """ + UniqueId + @""",                     
                    ""AccessCredentials""   : {
                        ""Company""         : {
                            ""Identifier""  : """ + API.dsuser + @""",
                            ""Password""    : """ + API.dssenha + @"""
                        }
                    }
                }
            ";

            return body;
        }
        /// <summary>
        /// Tries three sources in order: the digits of BackofficeCode as a user code, then the
        /// email, then the integrator's "emissornaolocalizado" entry. A later step runs only when
        /// the earlier ones found nothing.
        /// </summary>
        private static Dictionary<string, object> BuscarDadosDoEmissor(User _emissor)
        {
            int cdemissor = 0;

            Dictionary<string, object> emissor = new Dictionary<string, object>();

            if (Int32.TryParse(funcoes.RemoveCaracterEspeciais(_emissor.BackofficeCode, true, true, true, false, false, false), out cdemissor))
            {
                using (var pessoa = new cUsuario())
                {
                    emissor = pessoa.BuscarDadosEmissor(cdemissor);
                }
            }
            if (!string.IsNullOrEmpty(_emissor.Email) && emissor.Count == 0)
            {
                using (var pessoa = new cUsuario())
                {
                    emissor = pessoa.BuscarDadosEmissor(_emissor.Email, 1);
                }
            }

            if (emissor.Count == 0)
            {
                emissor = BuscarDadosIntegrador("emissornaolocalizado");


            }

            return emissor;
        }
        /// <summary>
        /// Any failure here, such as a missing Document or a CostumerCode that isn't a number,
        /// becomes one exception naming the agency, and the original message is dropped. An empty
        /// CostumerCode is sent as 0.
        /// </summary>
        public static Dictionary<string, object> BuscarDadosComercial(Agency agencia, int operadora)
        {
            cPessoas pessoa = new cPessoas();
            Dictionary<string, object> dados = new Dictionary<string, object>();

            string cnpj = "";
            int code = 0;

            try
            {
                 cnpj = funcoes.RemoveCaracterEspeciais(agencia.Document.Number, true, true, true, false, false, false);
                 code = string.IsNullOrEmpty(agencia.BackofficeDetail.CostumerCode) ? 0 : Convert.ToInt32(agencia.BackofficeDetail.CostumerCode);

                dados = pessoa.BuscarDadosComercial(cnpj, code);
            }
            catch (Exception)
            {
                throw new Exception("Erro ao litar dados do comercial. Agencia: " + agencia.Name);
            }

            return dados;
        }
    }
}
