/*
 * Imports bookings from several external integrators as sales, and passes ticket operations
 * through IntegracaoLimber, all as Web API actions under the "Integrador" prefix. The import
 * actions follow one path: obtain a Token, list bookings, then either import every listed booking
 * when TipoImportacao is "Importação Automática" (logging each failure and moving on) or validate
 * and import the single given locator. Most import actions build their reply from static
 * StatusCode and message fields on IntegracaoCompreFacil, ImportacaoReceptivo or IntegracaoWooba,
 * read after the import calls. Every IntegracaoLimber action first calls
 * IntegracaoLimber.Autenticacao and passes its token to the model call. The affiliate webhooks
 * write the incoming payload to cAfiliadosLog before processing it, except the sandbox route.
 */
using API.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web.Http;
using static API.Model.IntegracaoLimber;

namespace API.Controller
{
    /// <summary>
    /// Actions are stateless per request; the state shared between calls lives in the static fields
    /// of the model classes they read after importing.
    /// </summary>
    [RoutePrefix("Integrador")]
    public class IntegradorController : ApiController
    {
        /// <summary>
        /// Lists the reservations for the requested period with a validated Token, then imports
        /// them. In automatic mode each distinct "reserva" value is imported once and a failed one
        /// is logged without stopping the loop. In manual mode only the first listed reservation is
        /// validated and imported, and its exceptions are not caught here. The returned Venda comes
        /// from IntegracaoCompreFacil.Venda when positive, otherwise from the collected locators.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("ImportarReservasCompreFacil")]
        public Retorno ImportarReservasCompreFacil([FromBody] API.Model.IntegracaoCompreFacil.ParametrosManuais parametros)
        {
            Token Token = new Token();
            Retorno Retorno = new Retorno();
            // Localizador collects the locator returned by each successful automatic import, while
            // SingleLocalizador is the ref slot every ImportarCompreFacil call writes into.
            List<string> Localizador = new List<string>();
            string SingleLocalizador = "";
            List<Dictionary<string, string>> Reservas = new List<Dictionary<string, string>>();
            string VendaRetornada;
            // Busca o Localizador
            try
            {
                // When no integrator name is sent, the fixed default name is used so that
                // ValidarToken still has a key to look up.
                if (string.IsNullOrEmpty(parametros.Integrador))
                    parametros.Integrador = "Portal Genius";

                // ValidarToken fills the Token passed by ref, and that same Token goes to the
                // period search and to every import call below.
                Token.ValidarToken(parametros.Integrador, ref Token);
                Reservas = IntegracaoCompreFacil.BuscarReservaPorPeriodo(parametros, ref Token);
            }
            catch (Exception ex)
            {
                // A listing failure is logged with message, stack and inner exception before
                // Utils.OnException reports it as BadRequest.
                Utils.GravarErro($"Erro Portal listar reservas: {ex.Message} - {ex.StackTrace} - {ex.InnerException}");
                Utils.OnException(ex.Message, HttpStatusCode.BadRequest, true);
            }


            // Verifica se é Integração Manual ou Automática
            if (parametros.TipoImportacao == "Importação Automática")
            {
                List<string> ReservaImportada = new List<string>();
                string loc = "";

                // Each row of Reservas is a dictionary and only its "reserva" key is read.
                foreach (var reserva in Reservas)
                {
                    try
                    {
                        // zera idvenda caso for integração manual e automatica
                        parametros.Venda = 0;
                        // Reservas can hold several rows with the same "reserva" value.
                        // ReservaImportada makes each value import once, so rows 10, 10, 11 give
                        // two imports.
                        if (!ReservaImportada.Contains(reserva["reserva"]))
                        {
                            // loc is set before the import so that the catch below can name the
                            // reservation that failed.
                            loc = reserva["reserva"];
                            // Convert.ToInt32 throws FormatException on a non-numeric code. The
                            // catch logs it and the loop goes on to the next row.
                            IntegracaoCompreFacil.ImportarCompreFacil(Convert.ToInt32(reserva["reserva"]), Token, parametros, ref SingleLocalizador);
                            // The locator and the code are recorded only after a successful
                            // import. A failed reservation is therefore not marked as done, and a
                            // later row with the same code tries it again.
                            Localizador.Add(SingleLocalizador);
                            ReservaImportada.Add(reserva["reserva"]);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged, so one bad reservation does not stop the rest of
                        // the batch.
                        Utils.GravarErro($"Erro ao integrar a reserva: {loc} - {ex.Message} - {ex.StackTrace} - {ex.InnerException}");

                    }
                }
            }
            else
            {
                // Only the first row is used in manual mode. An empty Reservas makes the indexer
                // throw ArgumentOutOfRangeException, which is not caught in this method.
                IntegracaoCompreFacil.ValidarLocalizador(Reservas[0]["reserva"]);


                // Chama função de importação da reserva
                IntegracaoCompreFacil.ImportarCompreFacil(Convert.ToInt32(Reservas[0]["reserva"]), Token, parametros, ref SingleLocalizador);
            }
            // Validação de mensagem...
            Retorno.StatusCode = IntegracaoCompreFacil.StatusCode == 0 ? HttpStatusCode.OK : IntegracaoCompreFacil.StatusCode;
            // The message is whatever the import calls left in the static
            // IntegracaoCompreFacil.Menssagem.
            Retorno.Menssagem = IntegracaoCompreFacil.Menssagem;
            // The first collected locator takes priority, then SingleLocalizador, and an empty
            // string becomes "0" so that Convert.ToInt32 below does not throw. For example, with
            // IntegracaoCompreFacil.Venda at 0 and Localizador ["501","502"], the reply carries
            // Venda 501.
            VendaRetornada = Localizador.Count > 0 ? Localizador[0] : SingleLocalizador == "" ? "0" : SingleLocalizador;
            // Validação de venda...
            Retorno.Venda = IntegracaoCompreFacil.Venda > 0 ? IntegracaoCompreFacil.Venda : Convert.ToInt32(VendaRetornada);

            return Retorno;
        }

        /// <summary>
        /// Delegates to the private infoTravel so that this authorized route and the webhook below
        /// share the same import logic.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("InfoTravel")]
        public Retorno InfoTravel([FromBody] Parametros parametros)
        {
            return infoTravel(parametros);
        }

        /// <summary>
        /// This GET route has no [Authorize] and takes the booking id from the path. It builds
        /// automatic-import parameters for the "InfoTravel" integrator and discards the Retorno, so
        /// a completed call answers 204 No Content as any void Web API action does.
        /// </summary>
        [HttpGet]
        [Route("WebHookIT/{ID}")]
        public void WebHookIT(string ID)
        {
            Parametros parametros = new Parametros();
            parametros.Localizador = ID;
            parametros.Venda = 0;
            parametros.DataEmissao = "";
            parametros.TipoImportacao = "Importação Automática";
            parametros.Integrador = "InfoTravel";
            infoTravel(parametros);
        }

        /// <summary>
        /// Lists bookings through API.Model.InfoTravel.BuscarReservasIDs, which also fills the
        /// Token by ref, then imports them. In automatic mode every listed booking is imported and
        /// each sale id is collected; otherwise only parametros.Localizador is imported. Status and
        /// message come from the static IntegracaoCompreFacil fields. Venda is the first collected
        /// id, or else the value left in VendaRetornada.
        /// </summary>
        private static Retorno infoTravel(Parametros parametros)
        {
            List<Dictionary<string, dynamic>> Reservas = new List<Dictionary<string, dynamic>>();
            Token Token = new Token();
            List<string> Localizador = new List<string>();
            // Venda receives the sale id from each successful automatic import, in listing order.
            List<int> Venda = new List<int>();
            int VendaRetornada = 0;
            // Busca a Reserva
            try
            {
                // The Token filled here is reused by every IntegrarVendaInfoTravel call, so the
                // listing must run before any import.
                Reservas = API.Model.InfoTravel.BuscarReservasIDs(parametros, ref Token);
            }
            catch (Exception ex)
            {
                Utils.GravarErro($"Erro ao listar reserva IT:<br /> {ex.Message} - {ex.StackTrace} - {ex.InnerException}");
                // A listing failure is logged first and then reported as BadRequest through
                // Utils.OnException.
                Utils.OnException(ex.Message, HttpStatusCode.BadRequest, false);
            }

            // Verifica se é Integração Manual ou Automática
            if (parametros.TipoImportacao == "Importação Automática")
            {
                // Each booking dictionary exposes its code under "reserva", and that code is
                // passed on as the locator to import.
                foreach (var reserva in Reservas)
                {
                    try
                    {
                        // Chama função de importação da reserva
                        API.Model.InfoTravel.IntegrarVendaInfoTravel(parametros, reserva["reserva"], ref Token, ref VendaRetornada);
                        // The add runs only when IntegrarVendaInfoTravel returns without throwing,
                        // so a failed booking contributes no id.
                        Venda.Add(VendaRetornada);
                    }
                    catch (Exception ex)
                    {
                        // The failing booking's code goes into the log text and the loop continues
                        // with the next booking.
                        Utils.GravarErro($"Erro ao integrar a reserva: {reserva["reserva"]}  - {ex.Message} - {ex.StackTrace} - {ex.InnerException}");
                    }
                }
            }
            else
            {
                // The locator is validated with an "IT" prefix, so "12345" is checked as
                // "IT12345", while the import call below receives the bare value.
                IntegracaoCompreFacil.ValidarLocalizador("IT" + parametros.Localizador);
                // Manual mode has no try, so a validation or import exception leaves the action
                // unhandled.
                API.Model.InfoTravel.IntegrarVendaInfoTravel(parametros, parametros.Localizador, ref Token, ref VendaRetornada);
            }

            // Validação de mensagem...
            return new Retorno()
            {
                StatusCode = IntegracaoCompreFacil.StatusCode == 0 ? HttpStatusCode.OK : IntegracaoCompreFacil.StatusCode,
                Menssagem = IntegracaoCompreFacil.Menssagem,
                Venda = Venda.Any() ? Venda[0] : VendaRetornada == 0 ? 0 : VendaRetornada,
                Localizador = Localizador
            };
        }

        /// <summary>
        /// Delegates to the private Travelcompositor with the posted parameters.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("TravelCompositor")]
        public Retorno TravelCompositor([FromBody] Parametros parametros)
        {
            return Travelcompositor(parametros);
        }

        /// <summary>
        /// Lists bookings through API.Model.TravelCompositor.BuscarReservasTravelCompositor and
        /// imports them in the same automatic or manual shape as infoTravel. The reply always has
        /// status OK and an empty message. Its Venda is the last value written into VendaRetornada,
        /// so after several automatic imports it is the last booking's sale id.
        /// </summary>
        private static Retorno Travelcompositor(Parametros parametros)
        {
            Retorno Retorno = new Retorno();
            Token Token = new Token();
            List<Dictionary<string, dynamic>> Reservas = new List<Dictionary<string, dynamic>>();
            List<int> Venda = new List<int>();
            int VendaRetornada = 0;

            try
            {
                // The Token is filled by ref here and then shared by every import call.
                Reservas = API.Model.TravelCompositor.BuscarReservasTravelCompositor(parametros, ref Token);
            }
            catch (Exception ex)
            {
                Utils.GravarErro($"Erro ao listar reserva TC:<br /> {ex.Message} - {ex.StackTrace} - {ex.InnerException}");
                Utils.OnException(ex.Message, HttpStatusCode.BadRequest, false);
            }


            // Verifica se é Integração Manual ou Automática
            if (parametros.TipoImportacao == "Importação Automática")
            {
                foreach (var reserva in Reservas)
                {
                    try
                    {
                        IntegracaoCompreFacil.ValidarLocalizador(parametros.Localizador);
                        // Each booking's "reserva" value is imported with the shared Token, and
                        // the sale id comes back through VendaRetornada.
                        API.Model.TravelCompositor.IntegrarVendaTravelCompositor(parametros, reserva["reserva"], ref Token, ref VendaRetornada);
                        Venda.Add(VendaRetornada);
                    }
                    catch (Exception ex)
                    {
                        Utils.GravarErro($"Erro ao integrar a reserva: {reserva["reserva"]}  - {ex.Message} - {ex.StackTrace} - {ex.InnerException}");
                    }

                }
            }
            else
            {
                // Manual mode validates and imports parametros.Localizador directly, without
                // catching exceptions.
                IntegracaoCompreFacil.ValidarLocalizador(parametros.Localizador);
                API.Model.TravelCompositor.IntegrarVendaTravelCompositor(parametros, parametros.Localizador, ref Token, ref VendaRetornada);
            }
            // The status is set to OK unconditionally; unlike infoTravel, the static
            // IntegracaoCompreFacil fields are not read here.
            Retorno.StatusCode = HttpStatusCode.OK;
            Retorno.Menssagem = "";
            Retorno.Venda = VendaRetornada;
            return Retorno;
        }

        /// <summary>
        /// Returns the raw JSON text an integrator holds for the given parameters, carried in
        /// Menssagem. Only "InfoTravel" and the default integrator name are handled, and any other
        /// name leaves Menssagem as "". On an exception the error is only logged, and Retorno comes
        /// back with StatusCode at its default 0 and Menssagem null.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("IntegradorJson")]
        public Retorno IntegradorJson([FromBody] API.Controller.Parametros parametros)
        {
            string retorno = "";
            Retorno Retorno = new Retorno();
            try
            {
                switch (parametros.Integrador)
                {
                    case "InfoTravel":
                        retorno = API.Model.InfoTravel.BuscarJsonInfoTravel(parametros);
                        break;
                    case "Portal Genius":
                        retorno = IntegracaoCompreFacil.BuscarJsonPortalGenius(parametros);
                        break;
                }

                Retorno.Menssagem = retorno;
            }
            catch (Exception ex)
            {
                Utils.GravarErro("Erro ao consultar IntegradorJson: " + ex.Message);
            }

            return Retorno;
        }

        /// <summary>
        /// Reads "idParceiro" and "SKU" from the body and returns the first SKU listed for them.
        /// Every exception is swallowed, including a missing key (the JObject indexer yields null,
        /// so ToString throws) or an empty list, and a new empty SKU is returned instead.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("consultaSKU")]
        public API.Model.IntegracaoLimber.SKU consultaSKU([FromBody] JObject data)
        {
            AutenticacaoLimber autenticacao = new AutenticacaoLimber();
            List<API.Model.IntegracaoLimber.SKU> dados = new List<SKU>();
            SKU retorno = new SKU();
            try
            {
                autenticacao = IntegracaoLimber.Autenticacao();
                dados = API.Model.IntegracaoLimber.ListaSKUDisponiveis(data["idParceiro"].ToString(), data["SKU"].ToString(), autenticacao.token);
                retorno = dados[0];
            }
            catch { }


            return retorno;
        }

        /// <summary>
        /// Returns stock availability for one SKU. The keys are read in lower case ("sku",
        /// "idParceiro") and outside the try, so a missing key throws before authentication. The
        /// availability call receives the whole body, the token, a recipe id and the first SKU's
        /// categories.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("ConsultaEstoque")]
        public List<ResponseEstoque> ConsultaEstoque([FromBody] JObject data)
        {
            AutenticacaoLimber autenticacao = new AutenticacaoLimber();
            List<SKU> list = new List<SKU>();
            List<ResponseEstoque> retorno = new List<ResponseEstoque>();

            string sku = data["sku"].ToString();
            string idParceiro = data["idParceiro"].ToString();
            try
            {
                autenticacao = IntegracaoLimber.Autenticacao();
                list = IntegracaoLimber.ListaSKUDisponiveis(idParceiro, sku, autenticacao.token);
                int idReceita = 0;
                foreach (var i in list)
                {
                    // Each pass overwrites idReceita with the first recipe of the first category,
                    // so the id passed on comes from the last SKU in the list. A SKU without
                    // categories or recipes throws here.
                    idReceita = i.categorias[0].receitas[0].idReceita;
                }
                retorno = API.Model.IntegracaoLimber.disponibilidadeEstoque(data, autenticacao.token, idReceita, list[0].categorias);
            }
            catch (Exception ex)
            {
                // Rethrowing as a new Exception keeps only the message, so callers see a plain
                // Exception whatever the original type was.
                throw new Exception(ex.Message);
            }
            return retorno;
        }

        [HttpPost]
        [Authorize]
        [Route("geraLocalizador")]
        public Localizador GeraLocalizador([FromBody] JObject data)
        {

            AutenticacaoLimber autenticacao = new AutenticacaoLimber();
            Localizador retorno = new Localizador();
            Localizador localizador = new Localizador();
            try
            {
                autenticacao = IntegracaoLimber.Autenticacao(); // valida o token
                // The JObject is serialized back to text and deserialized into ReservaIngresso, so
                // the body must match that model's property names for the reservation to carry its
                // data.
                retorno = API.Model.IntegracaoLimber.reservaIngresso(JsonConvert.DeserializeObject<ReservaIngresso>(data.ToString()), autenticacao.token); // Manda a reserva para api da limber pra gerar o localizador
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return retorno;
        }

        /// <summary>
        /// Cancels an approved reservation through IntegracaoLimber and then marks the matching
        /// voucherEmitidoLimber rows with STATUS 'C'. The remote cancellation happens first, so a
        /// failure in the local update leaves it cancelled remotely while the local transaction is
        /// rolled back and the error is rethrown.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("CancelarReserva")]
        public ResponseCancelamento cancelarReserva([FromBody] CancelarReserva data)
        {
            AutenticacaoLimber autenticacao = new AutenticacaoLimber();
            ResponseCancelamento retorno = new ResponseCancelamento();
            try
            {
                autenticacao = IntegracaoLimber.Autenticacao(); // valida o token
                retorno = API.Model.IntegracaoLimber.cancelamentoReservaAprovada(data, autenticacao.token); // Manda o cancelamento e recebe o localizador pra identificar visita

                // A null localizador becomes "" and single quotes are doubled so the value stays
                // inside the SQL literal; O'X becomes O''X.
                string localizador = (retorno.localizador ?? "").Replace("'", "''");

                string query = $"UPDATE voucherEmitidoLimber SET STATUS = 'C' WHERE localizador = '{localizador}' ;";
                cVendaItensReceptivo vendaEmissivo = new cVendaItensReceptivo();
                try
                {
                    vendaEmissivo.executaNaoQuery(query, false);
                }
                catch (Exception ex)
                {
                    // Each path ends the vendaEmissivo transaction: cancelaTransacao here on
                    // failure, and fechaTransacao below on success.
                    vendaEmissivo.cancelaTransacao();
                    throw new Exception(ex.Message);
                }

                vendaEmissivo.fechaTransacao();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return retorno;
        }

        /// <summary>
        /// Same flow as cancelarReserva but through cancelamentoLocalizador, with no update of
        /// voucherEmitidoLimber afterwards.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("CancelarLocalizador")]
        public ResponseCancelamento CancelarLocalizador([FromBody] CancelarReserva data)
        {
            AutenticacaoLimber autenticacao = new AutenticacaoLimber();
            ResponseCancelamento retorno = new ResponseCancelamento();
            try
            {
                autenticacao = IntegracaoLimber.Autenticacao(); // valida o token
                retorno = API.Model.IntegracaoLimber.cancelamentoLocalizador(data, autenticacao.token); // Manda o cancelamento e recebe o localizador pra identificar visita

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

            return retorno;
        }

        /// <summary>
        /// Fetches the partner's reservations for the visit date and time, then returns the one
        /// whose codigo equals the locator minus its first two characters read as an integer, so
        /// "AB1234" matches codigo 1234. When nothing matches, an empty ReservasParceiro is
        /// returned.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("consultaReserva")]
        public API.Model.IntegracaoLimber.ReservasParceiro consultaReserva([FromBody] consultaLocalizador data)
        {
            AutenticacaoLimber autenticacao = new AutenticacaoLimber();
            List<API.Model.IntegracaoLimber.ReservasParceiro> retorno = new List<API.Model.IntegracaoLimber.ReservasParceiro>();
            API.Model.IntegracaoLimber.ReservasParceiro reserva = new API.Model.IntegracaoLimber.ReservasParceiro();


            try
            {
                autenticacao = IntegracaoLimber.Autenticacao();
                retorno = API.Model.IntegracaoLimber.consultaReservas(data.idParceiro, data.dataVisita, data.dataHoraUso, autenticacao.token);
                for (int i = 0; i < retorno.Count; i++)
                {
                    // Substring(2) throws for locators shorter than two characters and
                    // Convert.ToInt32 throws for non-digits. Both are rethrown by the catch below.
                    if (System.Convert.ToInt32(data.localizador.Substring(2)) == retorno[i].codigo)
                    {
                        reserva = retorno[i];
                        return reserva;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return reserva;
        }

        /// <summary>
        /// Forwards the rebooking body to remarcarReserva and returns its string reply unchanged.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("remarcaReserva")]
        public string remarcaReserva([FromBody] ObjectRemarcacao data)
        {
            AutenticacaoLimber autenticacao = new AutenticacaoLimber();
            string retorno = "";
            try
            {
                autenticacao = IntegracaoLimber.Autenticacao();
                retorno = API.Model.IntegracaoLimber.remarcarReserva(data, autenticacao.token);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return retorno;
        }

        /// <summary>
        /// Body of remarcaReserva: the locator to rebook, the partner and the replacement tickets.
        /// </summary>
        public class ObjectRemarcacao
        {
            public string localizador { get; set; }
            public int idParceiro { get; set; }
            public List<Ingresso> ingressos { get; set; }
        }

        /// <summary>
        /// Forwards the confirmation and payment data to confirmarReserva and returns its string
        /// reply unchanged.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("confirmaReserva")]
        public string confirmaReserva([FromBody] ObjectConfirmacao data)
        {
            AutenticacaoLimber autenticacao = new AutenticacaoLimber();
            string retorno = "";
            try
            {
                autenticacao = IntegracaoLimber.Autenticacao();
                retorno = API.Model.IntegracaoLimber.confirmarReserva(data, autenticacao.token);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return retorno;
        }

        /// <summary>
        /// Body of confirmaReserva, carrying the payment form and card details alongside the
        /// locator and partner.
        /// </summary>
        public class ObjectConfirmacao
        {
            public string localizador { get; set; }
            public int idParceiro { get; set; }
            public int formaPag { get; set; }
            public string cartaoBandeira { get; set; }
            public string cartaoNSU { get; set; }
            public string cartaoAutorizacao { get; set; }
            public string parcelas { get; set; }
        }

        /// <summary>
        /// Lists every SKU for the partner id stored in the parametros table under the name
        /// "idParceiroLimber". This route has no [Authorize]. If no such row exists, the id stays 0
        /// and is sent as "0".
        /// </summary>
        [HttpPost]
        [Route("listaSKUs")]
        public List<API.Model.IntegracaoLimber.SKU> listaSKUs()
        {
            AutenticacaoLimber autenticacao = new AutenticacaoLimber();
            List<API.Model.IntegracaoLimber.SKU> retorno = new List<API.Model.IntegracaoLimber.SKU>();
            API.Model.IntegracaoLimber.SKU sku = new API.Model.IntegracaoLimber.SKU();
            int idParceiroLimber = 0;
            try
            {
                autenticacao = IntegracaoLimber.Autenticacao();

                // The using block disposes cParametros once the single parameter value has been
                // read.
                using (cParametros par = new cParametros())
                {

                    par.addWhere("nmparametro", "idParceiroLimber");
                    par.Carregar();

                    if (par.temregistro)
                    {
                        idParceiroLimber = par.getValorAsInt("vlparametro");
                    }

                }

                retorno = API.Model.IntegracaoLimber.ListaSKUDisponiveis(idParceiroLimber.ToString(), "0", autenticacao.token);
            }
            catch (Exception ex)
            {
                Utils.GravarErro(ex.Message);
                throw new Exception(ex.Message);
            }
            return retorno;
        }

        /// <summary>
        /// Fetches the country list and rebuilds the paisesLimber table from it in one batch: a
        /// delete followed by one insert per country, so two countries give three statements. An
        /// empty list leaves only the delete, which empties the table. The transaction is cancelled
        /// on any failure and closed after success.
        /// </summary>
        [HttpPost]
        [Route("listaPaises")]
        public List<Paises> listaPaises()
        {
            AutenticacaoLimber autenticacao = new AutenticacaoLimber();
            List<Paises> paises = new List<Paises>();
            cPais pais = new cPais();
            try
            {
                autenticacao = IntegracaoLimber.Autenticacao();
                paises = IntegracaoLimber.listaAPIPaises(autenticacao.token);

                string queryDelete = "delete from paisesLimber; ";
                foreach (Paises p in paises)
                {
                    // Both values have single quotes doubled before being placed inside the SQL
                    // literals.
                    string idPais = (Convert.ToString(p.idPais) ?? "").Replace("'", "''");
                    string nomePais = (p.nomePais ?? "").Replace("'", "''");
                    queryDelete += $"insert into paisesLimber (idPais, nomePais) values ('{idPais}', '{nomePais}'); ";
                }

                // The whole batch is sent in one executaNaoQuery call, so the delete and the
                // inserts run together.
                pais.executaNaoQuery(queryDelete, false);
            }
            catch (Exception ex)
            {
                pais.cancelaTransacao();
                Utils.GravarErro(ex.Message);

                throw new Exception(ex.Message);
            }
            pais.fechaTransacao();
            return paises;
        }

        /// <summary>
        /// Runs the automatic affiliate import: ConsultaOSAfiliadosII fills Reserva by ref and
        /// returns the products to import, and ImportarAfiliadosII fills VendasRetornadas with the
        /// imported sale ids. This route has no [Authorize]. Status and message are read from the
        /// static ImportacaoReceptivo fields afterwards.
        /// </summary>
        [HttpPost]
        [Route("ImportarReceptivo")]
        public RetornoReceptivo ImportarReceptivo()
        {
            Token Token = new Token();
            RetornoReceptivo Retorno = new RetornoReceptivo();
            List<int> VendasRetornadas = new List<int>();
            List<string> Produtos = new List<string>();
            List<API.Model.ImportacaoReceptivo.ReservaAfiliados> Reserva = new List<API.Model.ImportacaoReceptivo.ReservaAfiliados>();
            string Tipo = "Importação Automática";
            try
            {
                Produtos = ImportacaoReceptivo.ConsultaOSAfiliadosII(Tipo, ref Reserva);

            }
            catch (Exception ex)
            {
                // objeto only supplies the BadRequest code to the debug text and is not returned.
                // The action continues with the empty Produtos list.
                HttpResponseMessage objeto = new HttpResponseMessage(HttpStatusCode.BadRequest);
                objeto.Content = new StringContent(ex.Message, System.Text.Encoding.UTF8, "text/plain");
                objeto.StatusCode = HttpStatusCode.BadRequest;
                Utils.GravarErro("Erro ao listar as Vendas Afiliados " + ex.Message);
                Utils.debug("Erro ao listar as Vendas ", $"{ex.Message} - Status Code: {objeto.StatusCode}", HttpStatusCode.OK);

            }

            // The import runs only when the listing produced products, so a failed or empty
            // listing returns an empty nVendasImportadas.
            if (Produtos.Any())
            {
                ImportacaoReceptivo.ImportarAfiliadosII(Produtos, ref Reserva, ref VendasRetornadas);
            }

            Retorno.StatusCode = ImportacaoReceptivo.StatusCode == 0 ? HttpStatusCode.OK : ImportacaoReceptivo.StatusCode;
            Retorno.Mensagem = ImportacaoReceptivo.Mensagem;
            Retorno.nVendasImportadas = VendasRetornadas;

            return Retorno;
        }

        /// <summary>
        /// Requests a token from the service named by the UrlFunPay app setting (or the built-in
        /// default base), posting the configured user and password as JSON. It then calls the
        /// approved-financing listing with that token. Nothing is returned; the response status is
        /// only kept in a local. This action has no Route or [Authorize] attribute.
        /// </summary>
        [HttpGet]
        public void FunPay()
        {
            try
            {
                var client = new RestClient((System.Configuration.ConfigurationManager.AppSettings["UrlFunPay"] ?? "https://portal.funpay.tur.br/api") + "/Token");
                var request = new RestRequest(Method.POST);
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("grant_type", "password");
                var json = JsonConvert.SerializeObject(new { Usuario = System.Configuration.ConfigurationManager.AppSettings["UsuarioFunPay"], Senha = System.Configuration.ConfigurationManager.AppSettings["SenhaFunPay"] });
                request.AddParameter("application/json", json, ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);


                // The token reply is deserialized into Tokens, and its token value is sent
                // verbatim as the Authorization header of the second request.
                var deserialObject = JsonConvert.DeserializeObject<Tokens>(response.Content);

                var client2 = new RestClient((System.Configuration.ConfigurationManager.AppSettings["UrlFunPay"] ?? "https://portal.funpay.tur.br/api") + "/Financiamentos/ListaAprovadosPorReferencia");
                client2.Timeout = -1;
                var request2 = new RestRequest(Method.GET);
                request.AddHeader("Accept", "application/json");
                request2.AddHeader("Content-Type", "application/json");
                request2.AddHeader("Authorization", deserialObject.token);
                // RestSharp sends no body with a GET (it refuses the request): the date goes in the query string.
                request2.AddParameter("DataProcessamento", "2022-03-23");
                IRestResponse response2 = client2.Execute(request2);
                var statusCode = response2.StatusCode;

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // throw; rethrows the same exception with its original stack after writing it to
                // the console.
                throw;
            }
        }

        /// <summary>
        /// Lists sales through IntegracaoWooba (filling ws by ref), picks the locators to integrate
        /// and loads the receptive default codes. Then, for each locator, it gathers every sale
        /// with that Locator and integrates them as one group. With sales A, A, B and locators [A,
        /// B], IntegrarVenda is called twice, the first time with two transactions. The reply
        /// carries the integrated locators and a table of imported sales for the emission date.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("IntegrarWooba")]
        public Retorno IntegrarWooba([FromBody] Parametros parametros)
        {
            cWS ws = new cWS();
            List<String> Localizador = new List<string>();
            Retorno Retorno = new Retorno();
            List<API.Model.IntegracaoWooba.Transaction> Vendas = new List<API.Model.IntegracaoWooba.Transaction>();
            List<Dictionary<string, dynamic>> Localizadores = new List<Dictionary<string, dynamic>>();
            cIntegrador integrador = new cIntegrador();
            Dictionary<string, cIntegrador.Integrador> codigosPadrao = new Dictionary<string, cIntegrador.Integrador>();
            // The sale id from the request is captured once and passed to every IntegrarVenda
            // call.
            int idVenda = parametros.Venda;

            // Busca a Reserva
            try
            {
                Vendas = IntegracaoWooba.ListarVendas(parametros, ref ws);
                Localizadores = IntegracaoWooba.ValidarLocalizadores(Vendas, parametros);
                // The argument false is passed through to BuscarCodigoPadrao, which returns the
                // codes keyed by string, each mapped to a cIntegrador.Integrador.
                codigosPadrao = integrador.BuscarCodigoPadrao(false); // busca os códigos do receptivo
            }
            catch (Exception ex)
            {
                Utils.GravarErro($"Erro ao listar locs: {ex.Message} - {ex.InnerException} - {ex.StackTrace}");
                Utils.OnException("Erro ao listar locs: " + ex.Message, HttpStatusCode.BadRequest, false);
            }


            foreach (var localizador in Localizadores)
            {
                try
                {
                    // The dynamic dictionary value is cast to string so the comparison with
                    // Locator is a string comparison.
                    var encontrados = Vendas.Where(venda => venda.Locator == (string)localizador["localizador"]).ToList();
                    Localizador.Add(IntegracaoWooba.IntegrarVenda(ws, encontrados, codigosPadrao, idVenda));
                }
                catch (Exception ex)
                {
                    // A failed locator is logged and left out of Localizador, so it also drops out
                    // of the table lookup below.
                    Utils.GravarErro("Integração WOOBA - " + ex.Message);
                }

            }


            // Validação de mensagem...
            var Tabela = IntegracaoWooba.ListarVendasImportadas(Localizador, parametros.DataEmissao, "");

            // A StatusCodeWooba of 0 means none was set and is reported as OK.
            Retorno.StatusCode = IntegracaoWooba.StatusCodeWooba == 0 ? HttpStatusCode.OK : IntegracaoWooba.StatusCodeWooba;
            Retorno.Menssagem = IntegracaoWooba.MenssagemWooba;
            Retorno.Localizador = Localizador;
            Retorno.Tabela = Tabela;

            return Retorno;
        }


        /// <summary>
        /// Returns the table of already imported sales. Given only a Localizador, it looks up that
        /// one locator with a "WB-" prefix. Given a DataEmissao, it lists the day's sales, prefixes
        /// and dedupes their locators and builds INSERT statements for #temp_ReservasWooba,
        /// ignoring any Localizador sent. Tabela starts as "" and is replaced only by a successful
        /// lookup.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("ConsultarVendasIntegradasWooba")]
        public string ConsultarVendasIntegradasWooba([FromBody] Parametros parametros)
        {
            cWS ws = new cWS();
            List<API.Model.IntegracaoWooba.Transaction> Vendas = new List<API.Model.IntegracaoWooba.Transaction>(1);
            List<String> Localizador = new List<string>();
            List<string> Localizadores = new List<string>();
            string values = "";
            string Tabela = "";

            try
            {
                // The single-locator lookup applies only without a date, and values stays "" in
                // that case.
                if (!string.IsNullOrEmpty(parametros.Localizador) && string.IsNullOrEmpty(parametros.DataEmissao))
                    Localizador.Add("WB-" + parametros.Localizador);


                if (!string.IsNullOrEmpty(parametros.DataEmissao))
                {
                    // Locators X, X, Y become ["WB-X", "WB-Y"] after the prefix and Distinct.
                    Localizador = IntegracaoWooba.ListarVendas(parametros, ref ws)
                        .Select(x => ("WB-" + x.Locator)).Distinct().ToList();


                    // Aggregate concatenates one INSERT per locator into a single string, doubling
                    // single quotes in each value.
                    values = Localizador.Aggregate("", (atual, lista) =>
                    {
                        return atual + " INSERT INTO #temp_ReservasWooba (localizador) VALUES('" + lista.Replace("'", "''") + "'); ";
                    });
                }

                Tabela = IntegracaoWooba.ListarVendasImportadas(Localizador, parametros.DataEmissao, values);
            }
            catch (Exception ex)
            {
                Utils.OnException(ex.Message ?? "", HttpStatusCode.BadRequest, false);
            }

            return Tabela;
        }


        /// <summary>
        /// In phase one, finds sales without a card id and keeps, for each, the first row returned
        /// by getDataINeDataOUTBitrix. In phase two, creates a card per kept row through
        /// criaCardPassageiroBitrix and saves the returned email, deal id and contact id on the
        /// sale. This route has no [Authorize]. It returns "ok" even when individual sales fail;
        /// only a phase-one failure returns an error text.
        /// </summary>
        [HttpPost]
        [Route("CriaCardBitrix")]
        public string CriaCardBitrix()
        {

            List<Dictionary<string, dynamic>> lista = new List<Dictionary<string, dynamic>>();
            List<Dictionary<string, dynamic>> vendasSemBitrix = new List<Dictionary<string, dynamic>>();

            // consulta as vendas que não tem codigo bitrix
            try
            {
                using (cVendasEmissivo venda = new cVendasEmissivo())
                {
                    lista = venda.ConsultaVendasSemBitrix();
                }


                // A second cVendasEmissivo is opened for the per-sale lookups after the first one
                // is disposed.
                using (cVendasEmissivo venda = new cVendasEmissivo())
                {
                    foreach (var id in lista)
                    {
                        dynamic ultimoPax = venda.getDataINeDataOUTBitrix(id["idVenda"]);
                        // Sales with a null result or no rows are skipped, so only those with
                        // passenger data get a card.
                        if (ultimoPax != null && ultimoPax.Count > 0)
                        {
                            vendasSemBitrix.Add(ultimoPax[0]);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                return "Erro ao carregar lista de vendas: " + ex.Message;
            }


            foreach (var venda in vendasSemBitrix)
            {
                try
                {
                    int idDeal = 0;
                    int idContato = 0;
                    string emailBitrix = "";
                    // The three ref variables start empty for each sale and receive the values to
                    // store.
                    API.Model.ImportacaoReceptivo.criaCardPassageiroBitrix(venda, ref emailBitrix, ref idDeal, ref idContato);

                    using (cVendasEmissivo salvaCodigo = new cVendasEmissivo())
                    {
                        salvaCodigo.addWhere("idVenda", (venda["idVenda"]));
                        salvaCodigo.CarregarObj();
                        // idVenda above zero shows the sale was loaded. Otherwise the ids of the
                        // card just created are not saved.
                        if (salvaCodigo.idVenda > 0)
                        {
                            salvaCodigo.idDealBitrix = idDeal;
                            salvaCodigo.idContatoBitrix = idContato;
                            salvaCodigo.dsemail = emailBitrix;
                            salvaCodigo.UpdateObj(1, true);
                            // Each sale is committed separately, so earlier sales stay saved when
                            // a later one fails.
                            salvaCodigo.trasacao.Commit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // GRAVA ERRO caso ocorra erro em situacoes que não conseguimos mapear
                    try
                    {
                        // The failure is logged with zero ids, the sale id when present, and the
                        // message plus any inner message.
                        using (cBitrixLog log = new cBitrixLog())
                        {
                            log.addCampo("idDeal", 0, true);
                            log.addCampo("idContato", 0, true);
                            log.addCampo("idVenda", venda.ContainsKey("idVenda") ? venda["idVenda"] : 0, true);
                            log.addCampo("DataInclusão", DateTime.Now, true);
                            log.addCampo("Operacao", "ERRO_PROCESSAMENTO", true);
                            string erroMsg = ex.Message;
                            if(ex.InnerException != null) erroMsg += " | Inner: " + ex.InnerException.Message;
                            log.addCampo("Json", erroMsg, true);
                            log.Insert(1);
                            log.trasacao.Commit();
                        }
                    }
                    catch{}
                }
            }


            return "ok";
        }

        /// <summary>
        /// Loads the active cWS row whose dsws matches Integrador, which Web API binds from the
        /// query string because it is a simple type without [FromBody]. Returns its URL, user and
        /// password plus an access code. The code is CodigoAcesso + "|" + the server's current date
        /// as dd/MM/yyyy, RSA-encrypted with the row's XML public key and Base64-encoded. This
        /// route has no [Authorize].
        /// </summary>
        [HttpPost]
        [Route("WoobaAccessCode")]
        public AccessCode WoobaAccessCode(string Integrador)
        {
            cWS ws = new cWS();
            AccessCode retorno = new AccessCode();

            try
            {
                ws.addWhere("dsws", Integrador);
                ws.addWhere("FLATIVO", 1);
                ws.CarregarObj();
                // The connection is closed right after loading, and the row's fields are read
                // afterwards from the loaded object.
                ws.fechaConexao();

                // No matching active row raises an error, which the catch rewraps with the "Erro
                // ao gerar Access Code" prefix.
                if (!ws.temregistro)
                    throw new Exception("Integrador: " + Integrador + " não foi encontrado.");

                retorno.url = ws.dsurl;
                retorno.userWooba = ws.dsuser;
                retorno.passwordWooba = ws.dssenha;
            }
            catch (Exception ex)
            {
                ws.cancelaTransacao();
                throw new Exception("Erro ao gerar Access Code " + ex.Message);
            }


            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(ws.ChavePublica);
                // The false argument selects PKCS#1 v1.5 padding, which limits the plaintext to
                // the key size in bytes minus 11; 245 bytes for a 2048-bit key.
                var encryptedDataBytes = rsa.Encrypt(System.Text.Encoding.UTF8.GetBytes(ws.CodigoAcesso + "|" + DateTime.Now.ToString("dd/MM/yyyy")), false);
                retorno.encryptBase64 = Convert.ToBase64String(encryptedDataBytes);
            }

            return retorno;
        }

        /// <summary>
        /// Routes the affiliate webhook into ProcessarImportacao under the operation name that both
        /// logs the payload and saves the sale.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("ImportarAfiliados")]
        public retornoAfiliados ImportarAfiliadosWebHook([FromBody] JObject json)
        {
            return ProcessarImportacao(json, "Importação Automática WebHook");
        }

        /// <summary>
        /// Routes the sandbox webhook into ProcessarImportacao, which then only validates the
        /// payload shape.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("ImportarAfiliados/sandbox")]
        public retornoAfiliados ImportarAfiliadosWebHookSandbox([FromBody] JObject json)
        {
            return ProcessarImportacao(json, "Importação Sandbox");
        }

        /// <summary>
        /// Logs the raw payload (except for the sandbox), converts it to ReservaAfiliadosWebHook
        /// and rejects it with BadRequest when it has no items or no payments. For the webhook
        /// operation, the reply is whatever SalvarVendaWebHookAfiliados returns. For the sandbox,
        /// it is an OK message whose idVenda is 0, because the sandbox skips the log that sets
        /// idValue. Processing exceptions become InternalServerError with the message.
        /// </summary>
        private retornoAfiliados ProcessarImportacao(JObject jsonRaw, string operacaoNome)
        {
            retornoAfiliados Retorno = new retornoAfiliados();
            int idValue = 0;

            // 1. Logar o json bruto assim que chega (exceto sandbox)
            if (operacaoNome != "Importação Sandbox")
            {
                // The log is written before parsing, so even a malformed payload is recorded. Its
                // insert and commit sit outside the try, so a logging failure is not turned into a
                // reply.
                using (cAfiliadosLog log = new cAfiliadosLog())
                {
                    log.addCampo("DataInclusão", DateTime.Now, true);
                    log.addCampo("Operacao", operacaoNome, true);
                    log.addCampo("Json", jsonRaw.ToString(Newtonsoft.Json.Formatting.None), false);
                    log.Insert(1);
                    log.trasacao.Commit();
                    // idValue takes log.chave after the insert and is returned as idVenda when the
                    // payload is rejected.
                    idValue = log.chave;
                }
            }

            API.Model.ImportacaoReceptivo.ReservaAfiliadosWebHook Reserva = new API.Model.ImportacaoReceptivo.ReservaAfiliadosWebHook();

            try
            {

                // 2. Tentar converter para Obj logo na primeira transição
                Reserva = jsonRaw.ToObject<API.Model.ImportacaoReceptivo.ReservaAfiliadosWebHook>();

                // Null or empty ITENS or PAGAMENTOS are rejected before any save is attempted.
                if (Reserva == null || Reserva.ITENS == null || Reserva.ITENS.Count == 0 ||
                    Reserva.PAGAMENTOS == null || Reserva.PAGAMENTOS.Count == 0)
                {
                    return new retornoAfiliados()
                    {
                        StatusCode = HttpStatusCode.BadRequest,
                        Mensagem = "Não foi possível importar, não há itens ou pagamentos válidos na reserva.",
                        idVenda = idValue
                    };

                }

                if (operacaoNome == "Importação Automática WebHook")
                {
                    // The model's reply replaces Retorno entirely.
                    Retorno = API.Model.ImportacaoReceptivo.SalvarVendaWebHookAfiliados(Reserva);
                }
                else if (operacaoNome == "Importação Sandbox")
                {
                    Retorno.idVenda = idValue;
                    Retorno.StatusCode = HttpStatusCode.OK;
                    Retorno.Mensagem = "Log Sandbox gravado com sucesso.";
                }
            }
            catch (Exception ex)
            {
                Retorno.ReservaAfiliados = 0;
                Retorno.StatusCode = HttpStatusCode.InternalServerError;
                Retorno.Mensagem = "Erro no processamento: " + ex.Message;
            }

            return Retorno;
        }

        /// <summary>
        /// Logs the serialized body, then answers 200 with the result of SalvarIngressoAfiliados.
        /// The logging is inside the try, so a failure there, like a save failure, answers 400 with
        /// a Status/Content JSON object.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("ImportaIngressosAfiliados")]
        public IHttpActionResult integrarIngressosAfiliados([FromBody] IngressoAfiliados json)
        {
            JObject retorno = new JObject();
            try
            {
                using (cAfiliadosLog log = new cAfiliadosLog())
                {
                    log.addCampo("DataInclusão", DateTime.Now, true);
                    log.addCampo("Operacao", "Importação Ingressos WebHook", true);
                    log.addCampo("Json", Newtonsoft.Json.JsonConvert.SerializeObject(json), false);
                    log.Insert(1);
                    log.trasacao.Commit();
                }

                return Ok<RetornoIngresso>(API.Model.ImportacaoReceptivo.SalvarIngressoAfiliados(json));
            }
            catch (Exception ex)
            {
                retorno.Add("Status", "BadRequest");
                retorno.Add("Content", ex.Message);
                return Content(HttpStatusCode.BadRequest, retorno);
            }

        }

        /// <summary>
        /// Body type of the 200 reply from ImportaIngressosAfiliados.
        /// </summary>
        public class RetornoIngresso
        {
            public int Status { get; set; }
            public string Mensagem { get; set; }
        }

        /// <summary>
        /// Device details nested in NotificacaoLeituraVoucher; they are only stored through the
        /// logged JSON.
        /// </summary>
        public class DeviceInfo
        {
            public string app_version { get; set; }
            public string device_marca { get; set; }
            public string device_modelo { get; set; }
            public string device_os_versao { get; set; }
        }

        /// <summary>
        /// Returns the token string that ValidarToken fills for the given integrator name.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("PegarTokenIntegracao")]
        public string PegarTokenIntegracao([FromBody] Parametros parametros)
        {
            Token Token = new Token();
            Token.ValidarToken(parametros.Integrador, ref Token);

            return Token.token;
        }

        /// <summary>
        /// Logs the notification, then, when confirmacao is "ok", checks that voucher item voucher
        /// exists in sale os_id and sets its IDSTATUSSERVICO to 2. Any other confirmacao changes
        /// nothing and answers OK with voucher 0. For example, voucher "123" with os_id "55"
        /// updates item 123 and answers {"status":"OK","voucher":123}.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("NotificacaoAfiliados")]
        public IHttpActionResult NotificacaoAfiliados([FromBody] NotificacaoLeituraVoucher json)
        {

            cVendaItensReceptivo item = new cVendaItensReceptivo();
            JObject retorno = new JObject();
            using (cAfiliadosLog log = new cAfiliadosLog())
            {
                log.addCampo("DataInclusão", DateTime.Now, true);
                log.addCampo("Operacao", "Notificao Leitura Voucher", true);
                log.addCampo("Json", Newtonsoft.Json.JsonConvert.SerializeObject(json), false);
                log.Insert(1);
                log.trasacao.Commit();
            }

            int retornoVoucher = 0;
            try
            {
                if (json.confirmacao == "ok")
                {
                    string idVenda = json.os_id;
                    // A non-numeric voucher makes Convert.ToInt32 throw FormatException, which is
                    // answered as BadRequest.
                    retornoVoucher = System.Convert.ToInt32(json.voucher);
                    item.addWhere("IDITEM", retornoVoucher);
                    item.addWhere("idVenda", idVenda);
                    item.Carregar();

                    if (!item.temregistro)
                    { 
                        throw new Exception($"Voucher não encontrado OS:{idVenda} | Voucher: {retornoVoucher}"); 
                    }

                    // AllClean drops the lookup's filters before the update is built. The update
                    // then filters on IDITEM alone, after the load has already matched it to
                    // os_id.
                    item.AllClean();
                    item.addWhere("IDITEM", retornoVoucher);
                    // considera tudo como validado
                    item.addCampo("IDSTATUSSERVICO", 2, true);
                    item.Update(1);
                }
            }
            catch (Exception ex)
            {
                retorno = new JObject();
                retorno.Add("status", "BadRequest");
                retorno.Add("Content", ex.Message);
                // The transaction is cancelled on any failure and closed only after a successful
                // path.
                item.cancelaTransacao();
                return Content(HttpStatusCode.BadRequest, retorno);
            }
            
            item.fechaTransacao();
            retorno.Add("status", "OK");
            retorno.Add("voucher", retornoVoucher);
            return Content(HttpStatusCode.OK, retorno);
        }

        /// <summary>
        /// Records which device opened a sale: one row with the sale id, the current time, the full
        /// body as JSON and the platform, committed at once. This route has no [Authorize]. Any
        /// failure answers 400 with Vinculado "BadRequest" and the message.
        /// </summary>
        [HttpPost]
        [Route("VinculaDispositivo")]
        public IHttpActionResult VinculaDispositivo([FromBody] JsonDispositivo json)
        {
            int os = 0;
            try
            {
                using (cDispositivoVinculado item = new cDispositivoVinculado())
                {
                    // os is kept outside the using block so the success reply can return it.
                    os = json.os;

                    item.addCampo("IdVenda", os, true);
                    item.addCampo("DataEmissao", DateTime.Now, true);
                    item.addCampo("Json", Newtonsoft.Json.JsonConvert.SerializeObject(json), false);
                    item.addCampo("plataforma", json.plataforma, false);
                    item.Insert(1);
                    item.trasacao.Commit();


                }


            }
            catch (Exception ex)
            {
                JObject retorno = new JObject();
                retorno.Add("Vinculado", "BadRequest");
                retorno.Add("Content", ex.Message);
                return Content(HttpStatusCode.BadRequest, retorno);
            }

            JObject retornando = new JObject();
            retornando.Add("Vinculado", "OK");
            retornando.Add("OS", os);
            return Ok(retornando);
        }

        /// <summary>
        /// Only logs the body under a fixed operation label and answers with a constant JSON
        /// object; no import takes place.
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("AfiliadosImportacaoAutomatica")]
        public IHttpActionResult AfiliadosImportacaoAutomatica([FromBody] JObject json)
        {
            JObject retorno = new JObject();
            using (cAfiliadosLog log = new cAfiliadosLog())
            {
                log.addCampo("DataInclusão", DateTime.Now, true);
                log.addCampo("Operacao", "teste cron marcos", true);

                log.addCampo("Json", Newtonsoft.Json.JsonConvert.SerializeObject(json), false);
                log.Insert(1);
                log.trasacao.Commit();
            }

            retorno.Add("Vai", "Corinthians");
            return Ok(retorno);
        }




        /// <summary>
        /// Reply of WoobaAccessCode; encryptBase64 holds the RSA-encrypted access code.
        /// </summary>
        public class AccessCode
        {
            public string userWooba { get; set; }
            public string passwordWooba { get; set; }
            public string encryptBase64 { get; set; }
            public string url { get; set; }
        }

        /// <summary>
        /// Reply of the affiliate import routes. Only the webhook save path can fill Itens.
        /// </summary>
        public class retornoAfiliados
        {
            public int idVenda { get; set; }
            public int ReservaAfiliados { get; set; }
            public HttpStatusCode StatusCode { get; set; }
            public string Mensagem { get; set; }
            public List<ItensImportados> Itens { get; set; }
        }
        /// <summary>
        /// One imported affiliate item linked to its sale, voucher, service and combo.
        /// </summary>
        public class ItensImportados
        {

            public int idVenda { get; set; }
            public int ReservaAfiliados { get; set; }
            public int idItemAfiliados { get; set; }
            public int idSeqItens { get; set; }
            public int Voucher { get; set; }
            public int idServico { get; set; }
            public string Servico { get; set; }
            public int idCombo { get; set; }
        }
        /// <summary>
        /// Body of ImportaIngressosAfiliados: the holder and the tickets issued for one affiliate
        /// sale.
        /// </summary>
        public class IngressoAfiliados
        {
            public string uuid { get; set; }
            public int osBriverix { get; set; }
            public Titular titular { get; set; }
            public List<Ingresso> ingressos { get; set; }
        }
        /// <summary>
        /// Ticket record used in IngressoAfiliados, ObjectRemarcacao and, nested again, in
        /// StatusResponse.
        /// </summary>
        public class Ingresso
        {
            public int idItem { get; set; }
            public int osBriverixVoucher { get; set; }
            public string ingressoUrl { get; set; }
            public int codVendaExt { get; set; }
            public string localizador { get; set; }
            public string statusIntegrador { get; set; }
            public StatusResponse statusResponse { get; set; }
            public string integradorSlug { get; set; }
            public string criadoEm { get; set; }
            public string atualizadoEm { get; set; }
            public int sku { get; set; }
            public int seq { get; set; }
            public int idcategoria { get; set; }
            public string qrcode { get; set; }
        }
        /// <summary>
        /// Integrator status attached to a ticket, which can carry its own list of tickets.
        /// </summary>
        public class StatusResponse
        {
            public string localizador { get; set; }
            public string statusvenda { get; set; }
            public List<Ingresso> ingressos { get; set; }
        }
        public class Titular
        {
            public string nome { get; set; }
            public string email { get; set; }
        }

        /// <summary>
        /// Body of VinculaDispositivo; os becomes IdVenda and the whole object is stored as JSON.
        /// </summary>
        public class JsonDispositivo
        {
            public int os { get; set; }
            public string nome { get; set; }
            public string sobrenome { get; set; }
            public string plataforma { get; set; }
        }

        /// <summary>
        /// Only confirmacao, os_id and voucher drive NotificacaoLeituraVoucher; the other fields
        /// reach only the log.
        /// </summary>
        public class NotificacaoLeituraVoucher
        {
            public string id { get; set; }
            public string os_id { get; set; }
            public string voucher { get; set; }
            public string confirmacao { get; set; }
            public DateTime lido_em { get; set; }
            public double lido_lat { get; set; }
            public double lido_lng { get; set; }
            public string device_uid { get; set; }
            public DeviceInfo device_info { get; set; }
            public string usuario_nome { get; set; }
            public string usuario_sobrenome { get; set; }
        }

        // classes conpre fácil
        public class Parametros
        {
            /// <summary>
            /// Shared request body for the InfoTravel, TravelCompositor, IntegradorJson, Wooba and
            /// token routes. TipoImportacao "Importação Automática" selects the import-everything
            /// mode, and any other value selects the single-locator mode.
            /// </summary>
            public int Venda { get; set; }
            public string Integrador { get; set; }
            public string Localizador { get; set; }
            public string DataEmissao { get; set; }
            public string TipoImportacao { get; set; }
        }

        /// <summary>
        /// A StatusCode of 0 taken from the model statics is replaced with OK by the actions, and
        /// Tabela is filled only by IntegrarWooba.
        /// </summary>
        public class Retorno
        {
            public HttpStatusCode StatusCode { get; set; }
            public string Menssagem { get; set; }
            public int Venda { get; set; }
            public List<string> Localizador { get; set; }
            public string Tabela { get; set; }
        }

        /// <summary>
        /// Reply of ImportarReceptivo; nVendasImportadas lists the sale ids ImportarAfiliadosII
        /// returned.
        /// </summary>
        public class RetornoReceptivo
        {
            public HttpStatusCode StatusCode { get; set; }
            public string Mensagem { get; set; }
            public List<int> nVendasImportadas { get; set; }
        }

        /// <summary>
        /// Body of consultaReserva. The dates are passed through as strings, and localizador is
        /// matched after dropping its first two characters.
        /// </summary>
        public class consultaLocalizador
        {
            public string localizador { get; set; }
            public string idParceiro { get; set; }
            public string dataVisita { get; set; }
            public string dataHoraUso { get; set; }
        }

    }
}
