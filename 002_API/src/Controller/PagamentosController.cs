/*
 * Exposes ASP.NET Web API endpoints under the Pagamentos prefix that create charges with PagBank
 * (PagSeguro), Pagar.me and Cielo, take their webhooks, check payment links, and return imported
 * or batch payment data. Webhook and link-check paths follow one flow. The provider is asked again
 * for the order or charge, and the cPagamentosPixPagSeguro link record is found by its reference
 * and must be PENDENTE. A cCartoesDaVenda row is then inserted with gross and net amounts from the
 * cTaxasJurosOperCC fee table, and the link is set to PAGO with that row's key. Provider addresses
 * and tokens come from Utils.DadosAPI, direct cWS lookups, cParametros or application settings.
 */
using System;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net;
using RestSharp;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using API.Model;
using System.Linq;
using static System.Collections.Specialized.BitVector32;
using RestSharp.Extensions;
using System.Numerics;
using static API.Model.IntegracaoMercadoPago;
using System.Security.Cryptography;

namespace API.Controller
{
    /// <summary>
    /// Actions marked [Authorize] need an authenticated caller. As far as this class declares, the
    /// others need none: every provider webhook, the Cielo sale, the fee and authorization lookups,
    /// buscaPagamentosPagSeguro and consultaPagamentos.
    /// </summary>
    [RoutePrefix("Pagamentos")]
    public class PagamentosController : ApiController
    {
        /// <summary>
        /// One HttpClient shared by every request for the life of the process. In this class only
        /// NotificarSistemaExternoAsync uses it; provider calls go through RestSharp clients built
        /// per request.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Imports payments found by ConsultaPagamentosTurpag. That call returns one
        /// autorizacao/nsu pair per payment and fills listaTurp with the full details, and each
        /// pair is matched back to its details before SalvarPagamentoTurpag stores it. The answer
        /// is a one-element list with the imported authorization codes under Importadas and a
        /// status text.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("ImportaTurpag")]
        public List<Dictionary<string, object>> ImportarPagamentosTurpag()
        {
            List<Dictionary<string, string>> localisadores = new List<Dictionary<string, string>>();
            List<Dictionary<string, object>> retorno = new List<Dictionary<string, object>>();
            Dictionary<string, object> listaRetorno = new Dictionary<string, object>();
            var listaTurp = new List<API.Model.ImportacaoPagamentos.InfoPagamento>();
            try
            {
                // listaTurp is filled through ref by this same call, so it holds the details that
                // the returned pairs refer to.
                localisadores = API.Model.ImportacaoPagamentos.ConsultaPagamentosTurpag("Importação Automática", ref listaTurp);
            }
            catch (Exception ex)
            {
                // A failing query is logged with GravarErro and rethrown with the same message, so
                // nothing is imported in that case.
                Seguranca.funcoes.GravarErro("#Importacao Turpag: " + ex.Message + ".");
                throw new Exception(ex.Message);
            }
            
            var importadas = new List<string>();
            Model.ImportacaoPagamentos.InfoPagamento dadosEncontrados = new Model.ImportacaoPagamentos.InfoPagamento();
            // Each pair is handled on its own. An exception while saving one is caught and
            // ignored, that authorization is left out of Importadas, and the loop goes on with the
            // next pair.
            foreach (var localizador in localisadores)
            {
                try
                {
                    // Matching looks only at the first transaction of each payment:
                    // tra_autorizacao_arp and tra_nsu of transacoes[0] must both equal the pair.
                    // When nothing matches, FirstOrDefault passes null to SalvarPagamentoTurpag.
                    API.Model.ImportacaoPagamentos.SalvarPagamentoTurpag(listaTurp.Where(pag => pag.transacoes[0].tra_autorizacao_arp == localizador["autorizacao"] && pag.transacoes[0].tra_nsu == localizador["nsu"]).FirstOrDefault(),
                        localizador["autorizacao"]);
                    // Added only after SalvarPagamentoTurpag returns without throwing, so
                    // Importadas lists exactly the pairs that were saved.
                    importadas.Add(localizador["autorizacao"]);
                }
                catch (Exception e)
                {
                }
            }
            
            listaRetorno.Add("Importadas", importadas);
            listaRetorno.Add("status", "OK'");
            retorno.Add(listaRetorno);
            return retorno;

        }
        /// <summary>
        /// Returns a person's overdue financings from cPessoas.listaFinanciamentosVencidos. The
        /// action is routed as GET but takes its two values from a JSON body when one is bound, and
        /// otherwise from the idPessoa and dtVencimento query parameters.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("apiFinanciamentosVencidos")]
        public List<Dictionary<string, object>> finaciamentosVencidos(JObject data, [FromUri(Name = "idPessoa")] string idPessoaConsulta = null, [FromUri(Name = "dtVencimento")] string dtVencimentoConsulta = null)
        {
            List<Dictionary<string, object>> retorno = new List<Dictionary<string, object>>();
            Seguranca.cPessoas pes = new Seguranca.cPessoas();

            // With no body, the query parameters are copied into a JObject so both sources are
            // read the same way below. When a body is present it wins and the query parameters are
            // ignored.
            data = data ?? new JObject { ["idPessoa"] = idPessoaConsulta, ["dtVencimento"] = dtVencimentoConsulta };
            String idPessoa = data["idPessoa"].ToString();
            // The date is parsed by Convert.ToDateTime and rewritten as yyyy-MM-dd, so any time
            // part is dropped. This runs before the try block, so a parse failure here is not
            // logged by its catch.
            String dtVencimento = Convert.ToDateTime(data["dtVencimento"]).ToString("yyyy-MM-dd");


            try
            {
                retorno = pes.listaFinanciamentosVencidos(idPessoa, dtVencimento);

            }
            catch (Exception e)
            {
                // Errors from the person query are logged and rethrown with their original stack.
                Seguranca.funcoes.GravarErro("apiFinanciamentosVencidos: Erro: " + e.Message);
                throw;
            }
            return retorno;
        }
        /// <summary>
        /// Builds a PagBank order from the incoming request (customer, items, payments, optional QR
        /// codes), posts it to the provider's orders endpoint and returns the provider's
        /// ResponseOrder. Both the sent JSON and the raw answer go to cPagSeguroLog before the
        /// result is inspected. After an HTTP failure, the returned object carries only the
        /// provider's error body in erros.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("pagamentoPagSeguro")]
        public API.Model.IntegracaoPagSeguro.ResponseOrder pagamentoPagSeguro([FromBody] Model.IntegracaoPagSeguro.PedidoBriverix data)
        {
            Model.IntegracaoPagSeguro.ResponseOrder confirmacao = new Model.IntegracaoPagSeguro.ResponseOrder();
            Model.Erro erro = new Model.Erro();
            // Fallback tax id, used only when the client's cpf_cnpj is an empty string; a null
            // cpf_cnpj is passed through unchanged.
            string cpfSemFormatacao = "12345678909";
            // The sale id becomes reference_id of both the order and its charge, and is the key
            // under which both log entries are written.
            string referenceid = data.idVenda.ToString();
            string Nome = (string)data.cliente.nome;
            string Email = (string)data.cliente.email;
            string Cpf = (string)(data.cliente.cpf_cnpj == "" ? cpfSemFormatacao : data.cliente.cpf_cnpj);
            string tipoPagamento = "";
            Seguranca.cWS response = null;
            string valor = "";

            try
            {
                // Loads the PGS provider entry; its dsurl, Token and dsUrlNotificacao are used
                // below.
                response = Model.Utils.DadosAPI("PGS");

                Model.IntegracaoPagSeguro.ObjectCharge pedido = new Model.IntegracaoPagSeguro.ObjectCharge();
                pedido.reference_id = referenceid;
                var customer = new Model.IntegracaoPagSeguro.CustomerCharge();

                customer.name = Nome;
                customer.email = Email;
                customer.tax_id = Cpf;
                pedido.customer = customer;

                    // Items are always sent: one ItemCharge per request item, carrying its service
                    // name, quantity and unit amount.
                    List<Model.IntegracaoPagSeguro.ItemCharge> items = new List<Model.IntegracaoPagSeguro.ItemCharge>();
                    foreach (Model.IntegracaoPagSeguro.ItemPedido item in data.items)
                    {
                        var itemRetorno = new Model.IntegracaoPagSeguro.ItemCharge();
                        itemRetorno.name = item.servico;
                        itemRetorno.quantity = item.quantidade;
                        // The unit price becomes an integer amount by stripping every comma and
                        // dot from its string form. For example, a price that prints as 89,90
                        // becomes 8990, so the price is expected to print with two decimals.
                        valor = item.valor_unitario.ToString().Replace(",", string.Empty).Replace(".", string.Empty);
                        // A zero price is sent as 1 instead of 0, so every item carries a positive
                        // unit_amount.
                        itemRetorno.unit_amount = Convert.ToInt32(valor) == 0 ? 1 : Convert.ToInt32(valor);
                        items.Add(itemRetorno);
                    }

                    pedido.items = items;
                

                // At most one charge is built, however many cobrancas are sent: the order gets a
                // single ChargeCharge whose description comes from the first payment.
                if (data.pagamentos.Any())
                {
                    var charges = new List<Model.IntegracaoPagSeguro.ChargeCharge>();
                    var chargePayment = new Model.IntegracaoPagSeguro.ChargeCharge();
                    chargePayment.reference_id = referenceid;
                    chargePayment.description = data.pagamentos[0].descricao;


                    Model.IntegracaoPagSeguro.PaymentMethodCharge paymentMethod = new Model.IntegracaoPagSeguro.PaymentMethodCharge();

                    Model.IntegracaoPagSeguro.AmountCharge amount = new Model.IntegracaoPagSeguro.AmountCharge();
                    // Every pass writes into the same amount and paymentMethod objects. After the
                    // loop they hold the values of the last cobranca, and tipoPagamento is that
                    // cobranca's type.
                    foreach (Model.IntegracaoPagSeguro.Cobranca cobranca in data.pagamentos)
                    {
                        // The amount keeps its digits and loses its dots, e.g. 120.50 becomes
                        // 12050; commas are not removed here.
                        amount.value = cobranca.valor.valor.Replace(".", string.Empty);
                        amount.currency = "BRL";
                        paymentMethod.installments = cobranca.metodo_pagamento.parcelas;
                        paymentMethod.capture = true;
                        paymentMethod.soft_descriptor = cobranca.metodo_pagamento.descricao;
                        paymentMethod.installments = cobranca.metodo_pagamento.parcelas;
                        paymentMethod.type = cobranca.metodo_pagamento.tipo;
                        tipoPagamento = cobranca.metodo_pagamento.tipo;

                        // Only CREDIT_CARD adds card data; BOLETO, DEBIT_CARD and any other type
                        // leave card unset.
                        switch (paymentMethod.type)
                        {
                            case "CREDIT_CARD":
                                var card = new Model.IntegracaoPagSeguro.CardCharge();
                                // A null or empty encrypted value is sent as an empty string. The
                                // holder reuses the customer's tax id, including the fallback set
                                // above.
                                var enc = string.IsNullOrEmpty(cobranca.metodo_pagamento.cartao.encrypted) ? "" : cobranca.metodo_pagamento.cartao.encrypted;
                                card.encrypted = enc;
                                card.security_code = cobranca.metodo_pagamento.cartao.cod_seguranca;
                                var holder = new Model.IntegracaoPagSeguro.HolderCharge();
                                holder.name = cobranca.metodo_pagamento.cartao.titular.nome;
                                holder.tax_id = customer.tax_id;
                                card.holder = holder;
                                paymentMethod.card = card;
                                break;
                            case "BOLETO":
                                break;
                            case "DEBIT_CARD":
                                break;
                        }
                    }

                    chargePayment.amount = amount;
                   
                        chargePayment.payment_method = paymentMethod;
                    charges.Add(chargePayment);
                    pedido.charges = charges;
                }
                // QR codes are attached whenever the last payment type is not CREDIT_CARD. This
                // also covers a request with no payments, because tipoPagamento then stays empty.
                if (tipoPagamento != "CREDIT_CARD")
                {
                    if (data.qr_codes.Any())
                    {
                        var qrCodes = new List<Model.IntegracaoPagSeguro.QrCode>();
                        foreach (Model.IntegracaoPagSeguro.QrCode qrcode in data.qr_codes)
                        {
                            var qrcodePG = new Model.IntegracaoPagSeguro.QrCode();
                            var amount = new Model.IntegracaoPagSeguro.Amount();
                            // Each QR code copies only its amount, with dots removed; no other QR
                            // code field from the request is set on qrcodePG.
                            amount.value = qrcode.valor.valor.Replace(".", string.Empty);
                            qrcodePG.amount = amount;
                            qrCodes.Add(qrcodePG);
                        }
                        pedido.qr_codes = qrCodes;
                    }
                }
                List<string> notificationsUrls = new List<string>();
                // A missing notification URL is sent as one empty entry instead of an empty list.
                notificationsUrls.Add(response.dsUrlNotificacao ?? "");
                pedido.notification_urls = notificationsUrls;

                // ServicePointManager is static, so setting TLS 1.2 here affects every later
                // connection in the application, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Posts to dsurl + /orders with the version header and the PGS bearer token.
                RestClient restClient1 = new RestClient(response.dsurl + "/orders");
                RestRequest restRequest1 = new RestRequest(Method.POST);
                restRequest1.AddHeader("accept", "application/json");
                restRequest1.AddHeader("x-api-version", "4.0");
                restRequest1.AddHeader("Authorization", "Bearer " + response.Token);
                restRequest1.AddJsonBody(Seguranca.funcoes.Serialize(pedido));
                // The same serialized text is kept for the request log below.
                string json = Seguranca.funcoes.Serialize(pedido);

                IRestResponse testResult1 = restClient1.Execute((IRestRequest)restRequest1);

                // The request is logged and committed in its own cPagSeguroLog before the response
                // is examined, so the sent JSON is kept even when the call fails.
                using (Seguranca.cPagSeguroLog log = new Seguranca.cPagSeguroLog())
                {
                    log.addCampo("idPagSeguro", referenceid, true);
                    log.addCampo("DataInclsão", DateTime.Now, true);
                    log.addCampo("Json", json, true);
                    log.addCampo("Operacao", "EnvioOrder", true);
                    log.Insert();
                    log.trasacao.Commit();
                }

                API.Model.ErrorMessage mensagem = new API.Model.ErrorMessage();
                List<API.Model.ErrorMessage> listaerro = new List<ErrorMessage>();
                // A status message built from the HTTP status and success flag. It reaches the
                // caller only on success, attached as erros.
                mensagem.description = String.Format("StatusCode: {0}, Response: {1}", testResult1.StatusCode, testResult1.IsSuccessful);

                // The raw response body is logged as RetornoOrder under the same reference,
                // whatever the outcome.
                using (Seguranca.cPagSeguroLog log = new Seguranca.cPagSeguroLog())
                {
                    log.addCampo("idPagSeguro", referenceid, true);
                    log.addCampo("DataInclsão", DateTime.Now, true);
                    log.addCampo("Json", testResult1.Content, true);
                    log.addCampo("Operacao", "RetornoOrder", true);
                    log.Insert();
                    log.trasacao.Commit();
                }

                listaerro.Add(mensagem);
                erro = new Model.Erro();
                erro.error_messages = listaerro;

                // In RestSharp, IsSuccessful means a completed call with a 2xx status. Otherwise
                // the body is parsed as the provider's error list and returned inside the
                // otherwise empty ResponseOrder created at the start.
                if (testResult1.IsSuccessful )
                {
                    confirmacao = JsonConvert.DeserializeObject<Model.IntegracaoPagSeguro.ResponseOrder>(testResult1.Content);
                    confirmacao.erros = erro;
                }
                else
                {
                    erro = JsonConvert.DeserializeObject<Model.Erro>(testResult1.Content);
                    confirmacao.erros = erro;
                    return confirmacao;
                }

                return confirmacao;
            }
            catch (Exception ex)
            {
                // Any exception, including a parse failure or a missing part of the request, is
                // logged and rethrown with the PagBank prefix, so the caller gets an exception
                // instead of a ResponseOrder.
                Model.Utils.GravarErro("#Erro ao pagar. PagBank: " + ex.Message);
                throw new Exception("#Erro ao pagar. PagBank: " + ex.Message);
            }
        }

        /// <summary>
        /// Polls PagBank for each order that SelecionaPedidosPagosPagSeguro selects and saves it
        /// through IntegracaoPagSeguro.SalvarPagamentoPagSeguro. The answer is a single dictionary
        /// holding either the save messages plus an accumulated error text, a no-content message
        /// when nothing is selected, or an error message.
        /// </summary>
        [HttpGet]
        [Route("buscaPagamentosPagSeguro")]
        public List<Dictionary<string, object>> buscaPagamentosPagSeguro()
        {
            Model.IntegracaoPagSeguro.ResponseOrder confirmacao = new Model.IntegracaoPagSeguro.ResponseOrder();
            List<Dictionary<string, object>> retorno = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> listaPagamentos = new List<Dictionary<string, object>>();
            Seguranca.cCartoesDaVenda pagamentos = new Seguranca.cCartoesDaVenda();
            Model.Erro erro = new Model.Erro();
            string alerrt = "";
            Seguranca.cWS response = null;
            Dictionary<string, object> responseRetorno = new Dictionary<string, object>();
            try
            {


                // Each selected row must carry a reference key, used below as the PagBank order
                // id.
                listaPagamentos = pagamentos.SelecionaPedidosPagosPagSeguro();

                List<string> listaImportadas = new List<string>();
                if (listaPagamentos.Any())
                {
                    // The provider entry is loaded directly by its PGS code instead of through
                    // DadosAPI. Only dsurl is used, and it is read after the using block has
                    // disposed the object.
                    using (response = new Seguranca.cWS())
                    {
                        response.addWhere("dssigla", "PGS");
                        response.CarregarObj();
                    }

                    foreach (Dictionary<string, object> pagamento in listaPagamentos)
                    {
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                        RestClient restClient1 = new RestClient(String.Format("{0}/orders/{1}", response.dsurl, pagamento["reference"]));
                        RestRequest restRequest1 = new RestRequest(Method.GET);
                        restRequest1.AddHeader("accept", "application/json");
                        restRequest1.AddHeader("x-api-version", "4.0");
                        // The bearer token comes from the tokenPagSeguro row in cParametros, not
                        // from the provider entry. A missing row throws, which ends the whole loop
                        // and leaves only Mensagem Erro in the answer.
                        using (Seguranca.cParametros response1 = new Seguranca.cParametros())
                        {
                            response1.addWhere("nmparametro", "tokenPagSeguro");
                            response1.CarregarObj();
                            if (!response1.temregistro)
                                throw new Exception("Token PagSeguro não encontrado");
                            restRequest1.AddHeader("Authorization", "Bearer " + response1.vlparametro);
                        }

                        IRestResponse testResult1 = restClient1.Execute((IRestRequest)restRequest1);

                        // Only 200 counts as success here. SalvarPagamentoPagSeguro reports its
                        // outcome through the ref string, which is collected as it is.
                        if (testResult1.StatusCode == HttpStatusCode.OK)
                        {
                            string alertaCC = "";
                            API.Model.IntegracaoPagSeguro.SalvarPagamentoPagSeguro(testResult1.Content, ref alertaCC);
                            listaImportadas.Add(alertaCC);
                        }
                        else
                        {

                            confirmacao =
                                JsonConvert.DeserializeObject<Model.IntegracaoPagSeguro.ResponseOrder>(
                                    testResult1.Content);
                            API.Model.ErrorMessage mensagem = new API.Model.ErrorMessage();
                            List<API.Model.ErrorMessage> listaerro = new List<ErrorMessage>();
                            mensagem.description = String.Format("StatusCode: {0}, Response: {1}", testResult1.StatusCode, testResult1.IsSuccessful);
                            listaerro.Add(mensagem);
                            erro.error_messages = listaerro;
                            erro = JsonConvert.DeserializeObject<Model.Erro>(testResult1.Content);
                            confirmacao.erros = erro;
                            // The failure text is the code and description of the first entry of
                            // the body parsed as the provider's error list, followed by a bar. For
                            // example, two failed orders give two such segments in one string.
                            alerrt += "Code: " + erro.error_messages[0].code + "  - " + erro.error_messages[0].description + " |";
                        }
                    }
                    // Key names differ between branches: the filled branch uses Status Code: with
                    // a colon, the empty branch Status Code without one. Readers of this answer
                    // must check both.
                    responseRetorno.Add("Erro", alerrt);
                    responseRetorno.Add("Importação Pagamentos OK", listaImportadas);
                    responseRetorno.Add("Status Code:", HttpStatusCode.OK);
                }
                else
                {
                    // Returned when SelecionaPedidosPagosPagSeguro yields no rows; no provider
                    // call is made.
                    responseRetorno.Add("Mensagem", "Sem Pagamentos para importar");
                    responseRetorno.Add("Status Code", HttpStatusCode.NoContent);
                }

            }
            catch (Exception ex)
            {
                Model.Utils.GravarErro("Salva QRCODES Pagos PagSeguro: " + ex.Message);
                responseRetorno.Add("Mensagem Erro", ex.Message + ". ");
            }
            retorno.Add(responseRetorno);
            return retorno;
        }
        /// <summary>
        /// Asks PagBank to calculate credit card installment fees for an amount and card BIN, and
        /// returns the parsed Juros result. The keys valor, bin, maxParcelasCC and
        /// maxParcelasSJurosCC are read before the try block, so a missing key fails without the
        /// logging below.
        /// </summary>
        [HttpPost]
        [Route("consultaJurosCartao")]
        public API.Model.IntegracaoPagSeguro.Juros consultaJurosCartão([FromBody] JObject data)
        {

            // The amount is sent as an integer by removing dots and commas, e.g. 1.234,56 becomes
            // 123456.
            string valor = data["valor"].ToString().Replace(".", string.Empty).Replace(",", string.Empty);
            string bin = data["bin"].ToString();
            string maxParcelasCC = data["maxParcelasCC"].ToString();
            string maxParcelasSJurosCC = data["maxParcelasSJurosCC"].ToString();

            // The posted interest-free count is replaced. It always equals maxParcelasCC, except
            // that 1 becomes 2: maxParcelasCC 6 sends 6 and 6, while maxParcelasCC 1 sends 1 and
            // 2.
            maxParcelasSJurosCC = maxParcelasCC == "1" ? "2" : maxParcelasCC;

            Seguranca.cWS response = null;

            try
            {
                response = API.Model.Utils.DadosAPI("PGS");

                // The path is appended to dsurl2 with no separator added, so that base must end
                // with a slash.
                string apiJuros = response.dsurl2 + "charges/fees/calculate?payment_methods=CREDIT_CARD&value=" + valor + "&max_installments=" + maxParcelasCC + "&max_installments_no_interest=" + maxParcelasSJurosCC + "&credit_card_bin=" + bin + "";

                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                RestClient clientrequest = new RestClient(apiJuros);
                RestRequest request = new RestRequest(Method.GET);

                request.AddHeader("accept", "application/json");
                request.AddHeader("x-api-version", "4.0");
                request.AddHeader("Authorization", "Bearer " + response.Token);


                IRestResponse restResponse = clientrequest.Execute((IRestRequest)request);

                // On a provider error the body is parsed as erro_retorno and logged with the
                // inputs. The exception thrown here is caught below, logged a second time and
                // rethrown with the juros prefix.
                if (!restResponse.IsSuccessful)
                {
                    var retorno = JsonConvert.DeserializeObject<erro_retorno>(restResponse.Content);
                    API.Model.Utils.GravarErro("retorno erro valor: " + valor + "  -  bin" + bin + " -  maxParcelasCC: " + maxParcelasCC + " - maxParcelasSJurosCC:" + maxParcelasSJurosCC );
                    API.Model.Utils.GravarErro(string.Format("Mensagem de erro: {0}  -  Code{1} -  Description: {2} - Exception:{3}",
                                                                                         retorno.error_messages[0].error,
                                                                                         retorno.error_messages[0].parameter_name,
                                                                                         retorno.error_messages[0].description,
                                                                                         restResponse.ErrorException));

                    throw new Exception("Erro ao Consultar Juros Cartao " + restResponse.ErrorMessage);
                }

                Model.IntegracaoPagSeguro.Juros juros = JsonConvert.DeserializeObject<Model.IntegracaoPagSeguro.Juros>(restResponse.Content);

                return juros;
            }
            catch (Exception ex)
            {
                Model.Utils.GravarErro("Erro ao Consultar Juros Cartao: " + ex.Message);
                throw new Exception("#Erro buscar juros PagBank: " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the acquirer authorization code of the first charge of a PagBank order, or the
        /// provider's first error description when the lookup is not a 200. Exceptions inside the
        /// try are only logged, and the caller then receives an empty string.
        /// </summary>
        [HttpPost]
        [Route("autorizacaoCartao")]
        public string buscarAutorizacaoCartao(JObject data)
        {
            API.Model.IntegracaoPagSeguro.ResponseOrder confirmacao = new Model.IntegracaoPagSeguro.ResponseOrder();
            Model.Erro erro = new Model.Erro();
            int idLancamento = Convert.ToInt32(data["idLancamento"]);
            string referenceid = data["reference"].ToString();
            string alerrt = "";

            try
            {

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // The base address comes from the UrlPagSeguro application setting, with a fixed
                // default when it is absent. This is the only RestSharp call here whose address
                // does not come from a provider entry.
                RestClient restClient1 = new RestClient((System.Configuration.ConfigurationManager.AppSettings["UrlPagSeguro"] ?? "https://api.pagseguro.com") + "/orders/" + referenceid);
                RestRequest restRequest1 = new RestRequest(Method.GET);
                restRequest1.AddHeader("accept", "application/json");
                restRequest1.AddHeader("x-api-version", "4.0");

                using (Seguranca.cParametros response1 = new Seguranca.cParametros())
                {
                    response1.addWhere("nmparametro", "tokenPagSeguro");
                    response1.CarregarObj();
                    if (!response1.temregistro)
                        throw new Exception("Token PagSeguro não encontrado");
                    restRequest1.AddHeader("Authorization", "Bearer " + response1.vlparametro);
                }
                IRestResponse testResult1 = restClient1.Execute((IRestRequest)restRequest1);

                if (testResult1.StatusCode == HttpStatusCode.OK)
                {
                    var alertaCC = JsonConvert.DeserializeObject<Model.IntegracaoPagSeguro.ResponseOrder>(testResult1.Content);
                    // A missing level anywhere in charges[0].payment_response.raw_data throws, is
                    // logged, and leaves the result empty.
                    alerrt = alertaCC.charges[0].payment_response.raw_data.authorization_code;
                }
                else
                {

                    confirmacao =
                        JsonConvert.DeserializeObject<Model.IntegracaoPagSeguro.ResponseOrder>(
                            testResult1.Content);
                    API.Model.ErrorMessage mensagem = new API.Model.ErrorMessage();
                    List<API.Model.ErrorMessage> listaerro = new List<ErrorMessage>();
                    mensagem.description = String.Format("StatusCode: {0}, Response: {1}", testResult1.StatusCode, testResult1.IsSuccessful);
                    listaerro.Add(mensagem);
                    erro.error_messages = listaerro;
                    erro = JsonConvert.DeserializeObject<Model.Erro>(testResult1.Content);
                    // After a non-200 lookup, the caller gets the first error description from the
                    // body instead of an authorization code.
                    alerrt = erro.error_messages[0].description;
                }

            }
            catch (Exception ex)
            {
                Model.Utils.GravarErro("Salva autorizacao PagSeguro: " + ex.Message);
            }
            return alerrt;
        }

        /// <summary>
        /// PagBank webhook. The posted body is used only for its order id; the order is read again
        /// from the provider with the PGS token, and that fetched copy drives
        /// AtualizarPagamentosPagSeguro. A null body, an empty id or a non-200 lookup throws before
        /// anything is updated.
        /// </summary>
        [HttpPost]
        [Route("ReceberNotificacao")]
        public async Task<string> notificacoes([FromBody] Model.IntegracaoPagSeguro.ResponseOrder order)
        {
            if (order == null || string.IsNullOrEmpty(order.id))
            {
                throw new Exception("ID INVÁLIDO");
            }

            Seguranca.cWS response = Model.Utils.DadosAPI("PGS");

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // The id is escaped with Uri.EscapeDataString, so a slash or similar character stays
            // part of the id and does not change the path.
            RestClient restClient = new RestClient(response.dsurl + "/orders/" + Uri.EscapeDataString(order.id));
            RestRequest restRequest = new RestRequest(Method.GET);
            restRequest.AddHeader("accept", "application/json");
            restRequest.AddHeader("x-api-version", "4.0");
            restRequest.AddHeader("Authorization", "Bearer " + response.Token);

            IRestResponse resultado = restClient.Execute((IRestRequest)restRequest);
            if (resultado.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("Erro ao consultar pedido PagBank: " + resultado.StatusCode);
            }

            // The provider's copy, not the posted body, is what gets recorded.
            Model.IntegracaoPagSeguro.ResponseOrder confirmacao =
                JsonConvert.DeserializeObject<Model.IntegracaoPagSeguro.ResponseOrder>(resultado.Content);

            var retornoRequest = await AtualizarPagamentosPagSeguro(confirmacao);
            return retornoRequest;
        }

        /// <summary>
        /// Records a PagBank order against its pending link. Payment inserts and link updates share
        /// one transaction, closed by fechaTransacao on success and abandoned by cancelaTransacao
        /// in the catch, which then rethrows with the Erro Salvar Pagamento prefix. Card links are
        /// handled per charge (in analysis, paid with nothing captured, paid) and other links per
        /// QR code. Each paid item inserts one payment row and points the link at it. The webhook
        /// and ConsultarLinkPagamentos call this; it ends by calling the external notification.
        /// </summary>
        private async Task<string> AtualizarPagamentosPagSeguro(Model.IntegracaoPagSeguro.ResponseOrder order)
        {
            Dictionary<string, object> moedaSelecionada = new Dictionary<string, object>();
            int idPagamento;
            string status = "";
            string tipoPagamento = "";
            Seguranca.cCartoesDaVenda pagamentos = new Seguranca.cCartoesDaVenda();
            // Built on pagamentos' transaction, so link updates and payment inserts are settled
            // together.
            Seguranca.cPagamentosPixPagSeguro pagamentoPix = new Seguranca.cPagamentosPixPagSeguro(pagamentos.trasacao);
            int idVenda = 0;
            string Reference = "";
            string emaillnvenda = "";
            int link = 0;
            int idLink = 0;
            string nomePagante = "";

            try
            {
                // An order without charges skips every lookup and write. Control still reaches
                // fechaTransacao and the notification, which then goes out with idVenda 0, an
                // empty e-mail and idLink 0.
                if (order.charges != null)
                {

                    // Here the row is read through getValorAsString and getValorAsInt; later
                    // updates reload it with CarregarObj and set typed properties. With no
                    // matching row, status stays empty and the order is rejected below.
                    pagamentoPix.addWhere("reference", order.id);
                    pagamentoPix.Carregar();
                    if (pagamentoPix.temregistro)
                    {
                        status = pagamentoPix.getValorAsString("status");
                        tipoPagamento = pagamentoPix.getValorAsString("tipoPagamento");
                        link = pagamentoPix.getValorAsInt("idUsuario");
                        idLink = pagamentoPix.getValorAsInt("id");
                    }

                    string json = Seguranca.funcoes.Serialize(order);
                    // The received order is logged under the link's idVenda and committed in its
                    // own log transaction, so the entry stays even if the payment writes are
                    // abandoned.
                    using (Seguranca.cPagSeguroLog log = new Seguranca.cPagSeguroLog())
                    {
                        log.addCampo("idPagSeguro", pagamentoPix.getValorAsInt("idVenda"), true);
                        log.addCampo("DataInclsão", DateTime.Now, true);
                        log.addCampo("Json", json, true);
                        log.addCampo("Operacao", "RETORNOORDER", true);
                        log.Insert();
                        log.trasacao.Commit();
                    }

                    // Only a PENDENTE link is processed. Any other stored status, including empty
                    // for a missing link, is thrown as the message and sent to cancelaTransacao,
                    // so a link already marked PAGO never gets a second payment.
                    if (status == "PENDENTE")
                    {

                        // reference_id holds the sale id that pagamentoPagSeguro sets on the
                        // order, so it must parse as an int.
                        idVenda = Convert.ToInt32(order.reference_id);
                        emaillnvenda = order.customer.email;
                        nomePagante = order.customer.name;

                        // The link's tipoPagamento picks the branch, not the order's content:
                        // CARTAO walks the charges, and any other type walks the QR codes when
                        // present.
                        if (tipoPagamento == "CARTAO")
                        {
                            for (int i = 0; i < order.charges.Count; i++)
                            {
                                // A charge in analysis marks the link IN_ANALYSIS with the first
                                // charge's creation time and returns at once. The transaction is
                                // closed and both the remaining charges and the notification are
                                // skipped.
                                if (order.charges[i].status == "IN_ANALYSIS")
                                {
                                    pagamentoPix.AllClean();
                                    pagamentoPix.addWhere("reference", order.id);
                                    pagamentoPix.CarregarObj();
                                    if (pagamentoPix.temregistro)
                                    {
                                        pagamentoPix.status = "IN_ANALYSIS";
                                        pagamentoPix.dataCriacao = order.charges[0].created_at;
                                        pagamentoPix.UpdateObj();
                                    }
                                    pagamentos.fechaTransacao();
                                    return "IN_ANALYSIS";

                                }
                                else if (order.charges[i].status == "PAID" && order.charges[i].payment_response.message == "SUCESSO")
                                {
                                    // A charge paid with SUCESSO but with nothing in
                                    // amount.summary.paid sets the link to the provider's PAID
                                    // status and returns PENDENTE, without inserting a payment or
                                    // sending the notification.
                                    if (order.charges[i].amount.summary.paid == 0)
                                    {
                                        pagamentoPix.AllClean();
                                        pagamentoPix.addWhere("reference", order.id);
                                        pagamentoPix.CarregarObj();
                                        if (pagamentoPix.temregistro)
                                        {
                                            pagamentoPix.status = order.charges[i].status;
                                            pagamentoPix.dataCriacao = order.charges[0].created_at;
                                            pagamentoPix.UpdateObj();
                                        }
                                        pagamentos.fechaTransacao();
                                        return "PENDENTE";
                                    }
                                    var x = order.charges[i].amount.value.ToString();
                                    string beginningOfX = x.Substring(x.Length - 2, 2);
                                    int lenghtToRemove = x.Length - 2;
                                    x = x.Substring(0, lenghtToRemove) + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + beginningOfX;

                                    string bandeira = order.charges[i].payment_method.card.brand;
                                    
                                    // Brand matching uses case-sensitive Contains: a brand
                                    // containing mastercard or visa uses the PGS_VISA_MASTERCARD
                                    // account, and every other brand uses PGS_OUTRAS.
                                    string ContaOperadora = bandeira.Contains("mastercard") || bandeira.Contains("visa") ? "PGS_VISA_MASTERCARD" : "PGS_OUTRAS";
                                    double taxaCC = 0;

                                    // BuscarTipoPagamento maps the account code to a dictionary
                                    // whose operator-id and agrupamento entries feed the fee
                                    // lookup and the payment row.
                                    moedaSelecionada = API.Model.IntegracaoPagSeguro.BuscarTipoPagamento(ContaOperadora);

                                    using (Seguranca.cTaxasJurosOperCC taxa = new Seguranca.cTaxasJurosOperCC())
                                    {
                                        // The fee row is chosen by installment count and operator.
                                        // Without a row, the fee stays 0 and net equals gross.
                                        // With one, fee = gross × rate / 100: for example, 200 at
                                        // a rate of 2.5 gives a fee of 5 and a net of 195. Both
                                        // rate fields are copied to the payment row either way.
                                        taxa.addWhere("idparcela", order.charges[i].payment_method.installments);
                                        taxa.addWhere("idoperadora", moedaSelecionada["briverix"]);
                                        taxa.CarregarObj();
                                        if (taxa.temregistro)
                                        {
                                            taxaCC = Convert.ToDouble(x) * Convert.ToDouble(taxa.ntaxaoperacao / 100);
                                        }
                                        pagamentos.nTaxaAntecip = Convert.ToDecimal(taxa.ntaxaantecipacao);
                                        pagamentos.nTaxaCC = Convert.ToDecimal(taxa.ntaxaoperacao);
                                    }

                                    pagamentos.nNumParcelas = order.charges[i].payment_method.installments;
                                    double valorLiquidoCC = Convert.ToDouble(x) - taxaCC;
                                    var dataPagamento = order.charges[i].created_at;


                                    pagamentos.IdOperadora = Convert.ToInt32(Convert.ToInt32(moedaSelecionada["briverix"]));
                                    pagamentos.idAgrupamentoPagamento = Convert.ToInt32(Convert.ToInt32(moedaSelecionada["agrupamento"]));
                                    pagamentos.idMoeda = 1;
                                    pagamentos.IdVenda = idVenda;
                                    pagamentos.dDataEmissao = dataPagamento;
                                    pagamentos.dPrimeiroVcto = dataPagamento;
                                    pagamentos.idUsuario = link;
                                    // The authorization code, the masked card number (first
                                    // digits, six asterisks, last digits) and the charge id stored
                                    // as localizador tie the row to the provider's charge.
                                    pagamentos.dsAutorizacao = order.charges[i].payment_response.raw_data.authorization_code;
                                    pagamentos.dscpfcnpj = order.customer.tax_id;
                                    pagamentos.dsemail = emaillnvenda;
                                    pagamentos.dsnome = order.charges[i].payment_method.card.holder.name;
                                    pagamentos.dsTipo = "C";
                                    pagamentos.nNumeroCartao = order.charges[i].payment_method.card.first_digits + "******" + order.charges[i].payment_method.card.last_digits;
                                    pagamentos.nNumParcelas = order.charges[i].payment_method.installments;
                                    pagamentos.nValorCartao = Convert.ToDecimal(x);
                                    pagamentos.nValorCartaoMO = Convert.ToDecimal(x);
                                    pagamentos.nValorLiquido = Convert.ToDecimal(valorLiquidoCC);
                                    pagamentos.nValorLiquidoMO = Convert.ToDecimal(valorLiquidoCC);
                                    pagamentos.juros = Convert.ToDecimal(pagamentos.juros);
                                    pagamentos.localizador = order.charges[i].id;
                                    //OPERADORA ORIGEM
                                    pagamentos.tpConta = 1;
                                    // InsertObj sets chave, which becomes the link's idLancamento
                                    // so the link points at the payment just created.
                                    pagamentos.InsertObj();
                                    try
                                    {
                                        idPagamento = pagamentos.chave;
                                        pagamentoPix.AllClean();
                                        pagamentoPix.addWhere("reference", order.id);
                                        pagamentoPix.CarregarObj();
                                        if (pagamentoPix.temregistro)
                                        {
                                            // The link takes paid_at from the first charge,
                                            // whichever charge is being processed.
                                            pagamentoPix.status = order.charges[i].status == "PAID" ? "PAGO" : order.charges[i].status;
                                            pagamentoPix.idLancamento = idPagamento;
                                            pagamentoPix.dataCriacao = order.charges[0].paid_at;
                                            pagamentoPix.UpdateObj();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Model.Utils.GravarErro(ex.Message);
                                        throw new Exception(ex.Message);
                                    }
                                    // Moves on to the next charge. Each charge must be in analysis
                                    // or paid with SUCESSO.
                                    continue;

                                }
                                else
                                {
                                    // Any other charge status is thrown as the message, which
                                    // sends the whole call to cancelaTransacao.
                                    throw new Exception(order.charges[i].status);
                                }
                            }

                        }
                        else if (order.qr_codes != null)
                        {
                            // The loop runs over the QR codes but reads order.charges at the same
                            // index, so the order must carry at least one charge per QR code.
                            for (int i = 0; i < order.qr_codes.Count; i++)
                            {
                                // Pix always uses the PIX account and the one-installment fee row.
                                string ContaOperadora = "PIX";
                                double taxaCC = 0;

                                var x = order.charges[i].amount.value.ToString();
                                string beginningOfX = x.Substring(x.Length - 2, 2);
                                int lenghtToRemove = x.Length - 2;
                                x = x.Substring(0, lenghtToRemove) + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + beginningOfX;

                                moedaSelecionada = API.Model.IntegracaoPagSeguro.BuscarTipoPagamento(ContaOperadora);
                                using (Seguranca.cTaxasJurosOperCC taxa = new Seguranca.cTaxasJurosOperCC())
                                {
                                    taxa.addWhere("idparcela", 1);
                                    taxa.addWhere("idoperadora", moedaSelecionada["briverix"]);
                                    taxa.CarregarObj();
                                    if (taxa.temregistro)
                                    {
                                        taxaCC = Convert.ToDouble(x) * Convert.ToDouble(taxa.ntaxaoperacao / 100);
                                    }
                                    pagamentos.nTaxaAntecip = Convert.ToDecimal(taxa.ntaxaantecipacao);
                                    pagamentos.nTaxaCC = Convert.ToDecimal(taxa.ntaxaoperacao);
                                }

                                double valorLiquidoCC = Convert.ToDouble(x) - taxaCC;
                                var dataPagamento = order.charges[i].created_at;

                                pagamentos.idAgrupamentoPagamento = Convert.ToInt32(Convert.ToInt32(moedaSelecionada["agrupamento"]));
                                pagamentos.idContaContabil = Convert.ToInt32(Convert.ToInt32(moedaSelecionada["briverix"]));
                                pagamentos.dscpfcnpj = order.customer.tax_id;
                                pagamentos.idMoeda = 1;
                                pagamentos.IdVenda = idVenda;
                                pagamentos.dDataEmissao = dataPagamento;
                                pagamentos.dPrimeiroVcto = dataPagamento;
                                pagamentos.nNumParcelas = 1;
                                Reference = order.id;
                                // The Pix row has no card data. dsAutorizacao is PIX plus the
                                // order id, the payer's trimmed name fills both dsnome and
                                // nNumeroCartao, and idContaContabil is set where card rows set
                                // IdOperadora.
                                pagamentos.dsAutorizacao = "PIX " + Reference;
                                pagamentos.dsemail = emaillnvenda;
                                pagamentos.idUsuario = link;
                                pagamentos.tpConta = 1;
                                pagamentos.dsnome = order.charges[i].payment_method.pix.holder.name.Trim();
                                pagamentos.nNumeroCartao = pagamentos.dsnome;
                                pagamentos.nValorCartao = Convert.ToDecimal(x);
                                pagamentos.nValorCartaoMO = Convert.ToDecimal(x);
                                pagamentos.nValorLiquido = Convert.ToDecimal(valorLiquidoCC);
                                pagamentos.nValorLiquidoMO = Convert.ToDecimal(valorLiquidoCC);
                                pagamentos.juros = Convert.ToDecimal(pagamentos.juros);
                                pagamentos.localizador = order.charges[i].id;
                                // No charge status is checked in this branch: every QR code
                                // inserts a payment. The link becomes PAGO only when the charge
                                // status is PAID, and otherwise takes that raw status.
                                pagamentos.InsertObj();
                                pagamentos.AllClean();
                                try
                                {
                                    idPagamento = pagamentos.chave;
                                    pagamentoPix.AllClean();
                                    pagamentoPix.addWhere("reference", order.id);
                                    pagamentoPix.CarregarObj();
                                    if (pagamentoPix.temregistro)
                                    {
                                        pagamentoPix.status = order.charges[i].status == "PAID" ? "PAGO" : order.charges[i].status;
                                        pagamentoPix.idLancamento = idPagamento;
                                        pagamentoPix.dataCriacao = order.charges[0].paid_at;
                                        pagamentoPix.UpdateObj();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Model.Utils.GravarErro(ex.Message);
                                    throw new Exception(ex.Message);
                                }
                                
                                // Records the Pix discount on the sale inside the same
                                // transaction, once per QR code.
                                Seguranca.cVendaItensReceptivo venda = new Seguranca.cVendaItensReceptivo(pagamentos.trasacao);
                                venda.SalvarDescontosVenda(venda.trasacao,1, Convert.ToInt32(order.reference_id),0,0,"Desconto pagamento PIX","",true);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(status);
                    }
                }
                // fechaTransacao runs before the notification. The notification swallows its own
                // failures, so it cannot send the call into the catch below.
                pagamentos.fechaTransacao();
                
                //envia notificacao sistema externo             
                    await NotificarSistemaExternoAsync(idVenda, emaillnvenda, idLink, nomePagante);
                
                return "webHook: ok";
            }
            
            catch (Exception ex)
            {
                // Any failure, from a missing link to an unexpected charge status, abandons the
                // shared transaction and is rethrown with the Erro Salvar Pagamento prefix.
                pagamentos.cancelaTransacao();
                throw new Exception("Erro Salvar Pagamento " + ex.Message);
            }
        }

        /// <summary>
        /// Calls the external endpoint with acao=EnviaEmail and the sale id, e-mail and link id in
        /// the query string, over the shared HttpClient. The base address comes from a DadosAPI
        /// entry looked up on every call. Every error, including a non-success status, is
        /// swallowed, so callers always continue.
        /// </summary>
        private async Task NotificarSistemaExternoAsync(int idVenda, string Email, int Link,  string NomePagante)
        {
            
            try
            {
                string urlAPI = Utils.DadosAPI("Briverix Email").dsurl;
                string url = $"{urlAPI}proxy/proxyImpressaoFatura.ashx?acao=EnviaEmail&idVenda={idVenda}&Email={Email}&idLink={Link}";
                var responseRetorno = await httpClient.GetAsync(url);


                // EnsureSuccessStatusCode turns a non-2xx answer into an exception, which the
                // catch below then discards.
                responseRetorno.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Forwards the OrderPagarMe body to Pagar.me's orders endpoint and maps the answer to an
        /// HTTP result. A success gives 200 with the parsed order. A failed order gives 400 with a
        /// readable refusal message, an HTTP error gives 400 with the raw body, and an exception
        /// gives 500. Every outcome except the exception is logged in cPagarMeLog.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("pagamentoPagarMe")]
        public IHttpActionResult pagamentoPagarme([FromBody] Model.IntegracaoPagarMe.OrderPagarMe data) 
        {
            Seguranca.cWS response = null;
            try
            {
                response = Model.Utils.DadosAPI("PM");

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                RestClient restClient = new RestClient(response.dsurl + "/orders");
                RestRequest restRequest = new RestRequest(Method.POST);
                // Basic authentication with the token as user name and an empty password: the text
                // token: is Base64-encoded, so a token abc becomes YWJjOg==.
                string apiKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(response.Token + ":"));
                restRequest.AddHeader("accept", "application/json");
                restRequest.AddHeader("content-type", "application/json");
                restRequest.AddHeader("Authorization", "Basic " + apiKey);

                restRequest.AddJsonBody(data);

                IRestResponse responsePagarMe = restClient.Execute(restRequest);

                if (responsePagarMe.IsSuccessful)
                {
                    dynamic retornoRequest = JsonConvert.DeserializeObject<dynamic>(responsePagarMe.Content);

                    // The HTTP call can succeed while the order itself failed, so the order's
                    // status is checked separately.
                    if ((string)retornoRequest.status == "failed")
                    {
                        // The caller's message is taken, in order, from the first charge's
                        // acquirer_message, then the first gateway error, then a fixed Portuguese
                        // text. The null-conditional chain means a missing charge or transaction
                        // just moves on to the next source.
                        dynamic lastTransaction = retornoRequest.charges?[0]?.last_transaction;
                        string mensagemErro = lastTransaction?.acquirer_message;
                        if (string.IsNullOrEmpty(mensagemErro))
                        {
                            dynamic gatewayResponse = lastTransaction?.gateway_response;
                            dynamic errors = gatewayResponse?.errors;
                            if (errors != null && errors.Count > 0)
                            {
                                mensagemErro = errors[0].message;
                            }
                        }
                        if (string.IsNullOrEmpty(mensagemErro))
                            mensagemErro = "Transação não autorizada. Verifique os dados do cartão.";

                        using (Seguranca.cPagarMeLog log = new Seguranca.cPagarMeLog())
                        {
                            log.addCampo("Reference", retornoRequest.id , false);
                            log.addCampo("DataInclusão", DateTime.Now, true);
                            log.addCampo("Json", Seguranca.funcoes.Serialize(responsePagarMe.Content), false);
                            log.addCampo("Operacao", "Retorno_failed", false);
                            log.Insert();
                            log.trasacao.Commit();
                        }

                        return BadRequest(mensagemErro);
                    }
                    else
                    {
                        using (Seguranca.cPagarMeLog log = new Seguranca.cPagarMeLog())
                        {
                            log.addCampo("Reference", retornoRequest.id, false);
                            log.addCampo("DataInclusão", DateTime.Now, true);
                            log.addCampo("Json", Seguranca.funcoes.Serialize(responsePagarMe.Content), false);
                            log.addCampo("Operacao", "RetornoOrder", false);
                            log.Insert();
                            log.trasacao.Commit();
                        }
                    }
                    return Ok(retornoRequest);
                }
                // Reached only when the HTTP call failed. No order id is known, so the log uses
                // reference 0.
                using (Seguranca.cPagarMeLog log1 = new Seguranca.cPagarMeLog())
                {
                    log1.addCampo("Reference", "0", false);
                    log1.addCampo("DataInclusão", DateTime.Now, true);
                    log1.addCampo("Json", Seguranca.funcoes.Serialize(responsePagarMe.Content), false);
                    log1.addCampo("Operacao", "Erro", false);
                    log1.Insert();
                    log1.trasacao.Commit();
                }
                // The provider's raw error body goes back to the caller unchanged.
                return BadRequest(responsePagarMe.Content);
            }
            catch (Exception ex)
            {
                Model.Utils.GravarErro("#Erro ao pagar. PagarMe: " + ex.Message);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Pagar.me webhook. It logs the posted body, reads the charge named in data.id back from
        /// the provider, and hands that fetched charge to AtualizarPagamentoPagarMe. A failed
        /// lookup throws after the log has been committed.
        /// </summary>
        [HttpPost]
        [Route("NotificacaoPagarMe")]
        public async Task<string> notificacaoPagarMe([FromBody] Model.IntegracaoPagarMe.WebHookPagarMe order)
        {
            // The webhook body is committed to the log first, so even rejected notifications leave
            // a record.
            string json = Seguranca.funcoes.Serialize(order);

            using (Seguranca.cPagarMeLog log = new Seguranca.cPagarMeLog())
            {
                log.addCampo("Reference", order.id, false);
                log.addCampo("DataInclusão", DateTime.Now, true);
                log.addCampo("Json", json, false);
                log.addCampo("Operacao", "RetornoOrderWebHook", false);
                log.Insert();
                log.trasacao.Commit();
            }

            // A cobrança é consultada na PagarMe: o corpo da notificação não é prova de pagamento
            Seguranca.cWS response = Model.Utils.DadosAPI("PM");
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Queries the charge endpoint, not the order endpoint; the charge's order.id is used
            // later to find the link.
            RestClient restClient = new RestClient(response.dsurl + "/charges/" + Uri.EscapeDataString(order.data.id));
            RestRequest restRequest = new RestRequest(Method.GET);
            restRequest.AddHeader("accept", "application/json");
            restRequest.AddHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(response.Token + ":")));
            IRestResponse cobranca = restClient.Execute(restRequest);
            if (!cobranca.IsSuccessful)
                throw new Exception("Erro ao consultar cobrança PagarMe: " + cobranca.StatusCode);

            var retornoRequest = await AtualizarPagamentoPagarMe(JsonConvert.DeserializeObject<Model.IntegracaoPagarMe.Data>(cobranca.Content));
            return retornoRequest;
        }

        /// <summary>
        /// Applies a paid Pagar.me charge to its link; any charge not paid is acknowledged without
        /// changes. The link, found by the charge's order id, must still be PENDENTE. A payment row
        /// is then created by SalvaPagamentoPix or SalvaPagamentoCartao, each with its own
        /// transaction, and the link is set to PAGO with that row's key. Pix payments also record
        /// the sale discount, and the external notification is sent last.
        /// </summary>
        private async Task<string> AtualizarPagamentoPagarMe(Model.IntegracaoPagarMe.Data response)
        {
            int idVenda = 0;
            string emailVenda = "";
            string nomePagante = "";
            int link = 0;
            int idPagamento = 0;
            
            try
            {
                //Processa pagamentos confirmados como PAGO
                if (response.status.ToLower() != "paid") 
                    return "webHook: ok";   

                // The payment method alone picks the account code: pix becomes PIX_PM, which
                // SalvaPagamentoPix passes to BuscarTipoPagamento, and anything else is treated as
                // a card.
                string tipoPagamento = response.payment_method.ToLower() == "pix" ? "PIX_PM" : "CARTAO_PM";


                using (Seguranca.cPagamentosPixPagSeguro pag = new Seguranca.cPagamentosPixPagSeguro())
                {
                    try
                    {
                        pag.addWhere("reference", response.order.id);
                        pag.Carregar();
                        // When no link matches the order id, nothing is updated here, but the Pix
                        // discount and the notification below still run with idVenda 0.
                        if (pag.temregistro)
                        {
                            // A link already past PENDENTE, such as PAGO after an earlier
                            // delivery, returns ok without writing, so repeated notifications add
                            // no second payment.
                            if (pag.getValorAsString("status") != "PENDENTE")
                                return "webHook: ok";

                            idVenda = pag.getValorAsInt("idVenda");
                            emailVenda = response.customer.email;
                            nomePagante = response.customer.name;
                            link = pag.getValorAsInt("idUsuario");
                            idPagamento = pag.getValorAsInt("id");                          

                            pag.AllClean();
                            pag.addWhere("reference", response.order.id);

                            pag.status = response.status.ToLower() == "paid" ? "PAGO" : response.status;
                            // The payment row is written through a separate cCartoesDaVenda object
                            // whose transaction is closed before that method returns. The link
                            // update and the Commit below are a separate unit.
                            pag.idLancamento = tipoPagamento == "PIX_PM" ? SalvaPagamentoPix(idVenda, response.last_transaction, emailVenda, tipoPagamento, link) : SalvaPagamentoCartao(idVenda, response.last_transaction, emailVenda, link);

                            pag.dataCriacao = DateTime.Now;
                            pag.UpdateObj();
                        }

                    }
                    catch (Exception ex)
                    {
                        Model.Utils.GravarErro(ex.Message);
                        throw new Exception(ex.Message);
                    };
                    // Commits the link update; the early returns above leave the using block
                    // before this line.
                    pag.trasacao.Commit();

                }

                // Only Pix payments record the discount, in a new object with its own committed
                // transaction.
                if (tipoPagamento == "PIX_PM")
                {
                    using (Seguranca.cVendaItensReceptivo venda = new Seguranca.cVendaItensReceptivo())
                    {
                        venda.SalvarDescontosVenda(venda.trasacao, 1, idVenda, 0, 0, "Desconto pagamento PIX", "", true);
                        venda.trasacao.Commit();
                    }
                }
                // GravarErro here writes an informational line that the charge was paid.
                Model.Utils.GravarErro("Webhook PagarMe: Cobrança " + response.id + " da order " + response.order.id + " foi paga.");

                //envia notificacao sistema externo             
                await NotificarSistemaExternoAsync(idVenda, emailVenda, idPagamento, nomePagante);

                return "webHook: ok";
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Inserts one Pix payment row for a paid Pagar.me transaction and returns its new key. The
        /// amount arrives in integer cents and is rebuilt with the server's decimal separator, and
        /// the fee comes from the one-installment row of the account returned for tipoPagamento. On
        /// failure the row's own transaction is cancelled and the error rethrown; on success the
        /// transaction is closed.
        /// </summary>
        private int SalvaPagamentoPix(int idVenda, API.Model.IntegracaoPagarMe.LastTransaction charge, string email, string tipoPagamento, int idUsuario)
        {
            Seguranca.cCartoesDaVenda pagamento = new Seguranca.cCartoesDaVenda();
            int idpagamento = 0;
            try
            {
                Dictionary<string, object> moedaSelecionada = new Dictionary<string, object>();
                moedaSelecionada = API.Model.IntegracaoPagSeguro.BuscarTipoPagamento(tipoPagamento);
                double taxaCC = 0;

                var x = charge.amount.ToString();
                string beginningOfX = x.Substring(x.Length - 2, 2);
                int lenghtToRemove = x.Length - 2;
                x = x.Substring(0, lenghtToRemove) + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + beginningOfX;

                using (Seguranca.cTaxasJurosOperCC taxa = new Seguranca.cTaxasJurosOperCC())
                {
                    taxa.addWhere("idparcela", 1);
                    taxa.addWhere("idoperadora", moedaSelecionada["briverix"]);
                    taxa.CarregarObj();
                    if (taxa.temregistro)
                    {
                        taxaCC = Convert.ToDouble(x) * Convert.ToDouble(taxa.ntaxaoperacao / 100);
                    }
                    pagamento.nTaxaAntecip = Convert.ToDecimal(taxa.ntaxaantecipacao);
                    pagamento.nTaxaCC = Convert.ToDecimal(taxa.ntaxaoperacao);
                }

                double valorLiquidoCC = Convert.ToDouble(x) - taxaCC;
                // The transaction time is moved three hours earlier before it becomes both the
                // issue date and the first due date.
                var dataPagamento = charge.created_at.AddHours(-3);

                pagamento.idAgrupamentoPagamento = Convert.ToInt32(Convert.ToInt32(moedaSelecionada["agrupamento"]));
                pagamento.idContaContabil = Convert.ToInt32(Convert.ToInt32(moedaSelecionada["briverix"]));
                pagamento.dscpfcnpj = charge.payer.document;
                pagamento.idMoeda = 1;
                pagamento.IdVenda = idVenda;
                pagamento.dDataEmissao = dataPagamento;
                pagamento.dPrimeiroVcto = dataPagamento;
                pagamento.nNumParcelas = 1;
                // pix_provider_tid goes into dsAutorizacao after PIX, while the transaction id is
                // stored as localizador.
                String Reference = charge.pix_provider_tid;
                pagamento.dsAutorizacao = "PIX " + Reference;
                pagamento.dsemail = email;
                pagamento.tpConta = 1;
                pagamento.idUsuario = idUsuario;
                pagamento.dsnome = charge.payer.name.Trim();
                pagamento.nNumeroCartao = pagamento.dsnome;
                pagamento.nValorCartao = Convert.ToDecimal(x);
                pagamento.nValorCartaoMO = Convert.ToDecimal(x);
                pagamento.nValorLiquido = Convert.ToDecimal(valorLiquidoCC);
                pagamento.nValorLiquidoMO = Convert.ToDecimal(valorLiquidoCC);
                pagamento.juros = Convert.ToDecimal(pagamento.juros);
                pagamento.localizador = charge.id;
                pagamento.InsertObj();
                idpagamento = pagamento.chave;
                
                Seguranca.cVendaItensReceptivo venda = new Seguranca.cVendaItensReceptivo(pagamento.trasacao);
            }
            catch (Exception ex)
            {
                pagamento.cancelaTransacao();
                throw;
            }
            pagamento.fechaTransacao();
            return idpagamento;
        }

        /// <summary>
        /// Inserts one card payment row for a paid Pagar.me transaction and returns its key. It
        /// follows the same cents conversion, fee lookup and transaction handling as
        /// SalvaPagamentoPix, but chooses the account by card brand and uses the charge's
        /// installment count.
        /// </summary>
        private int SalvaPagamentoCartao(int idVenda, API.Model.IntegracaoPagarMe.LastTransaction charge, string email, int idUsuario)
        {
            int idpagamento = 0;
            Seguranca.cCartoesDaVenda pagamentos = new Seguranca.cCartoesDaVenda();
            try
            {
                Dictionary<string, object> moedaSelecionada = new Dictionary<string, object>();
                
                string bandeira = charge.card.brand.ToLower();
                string ContaOperadora = "";

                // The lower-cased brand picks the account: mastercard, visa and any unknown brand
                // use PM_MASTER_VISA; elo uses PM_ELO; amex uses PM_AMEX.
                switch (bandeira)
                {
                    case "mastercard":
                    case "visa":
                        ContaOperadora = "PM_MASTER_VISA";
                        break;
                    case "elo":
                        ContaOperadora = "PM_ELO";
                        break;
                    case "amex":
                        ContaOperadora = "PM_AMEX";
                        break;
                    default:
                        ContaOperadora = "PM_MASTER_VISA";
                        break;
                }
                
                    var x = charge.amount.ToString();
                    string beginningOfX = x.Substring(x.Length - 2, 2);
                    int lenghtToRemove = x.Length - 2;
                    x = x.Substring(0, lenghtToRemove) + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + beginningOfX;

                    double taxaCC = 0;
                    moedaSelecionada = API.Model.IntegracaoPagSeguro.BuscarTipoPagamento(ContaOperadora);

                    // The installment count is set before the fee lookup because the lookup reads
                    // it from this row, so the fee matches the number of installments charged.
                    pagamentos.nNumParcelas = charge.installments;
                    using (Seguranca.cTaxasJurosOperCC taxa = new Seguranca.cTaxasJurosOperCC())
                    {
                        taxa.addWhere("idparcela", pagamentos.nNumParcelas);
                        taxa.addWhere("idoperadora", moedaSelecionada["briverix"]);
                        taxa.CarregarObj();
                        if (taxa.temregistro)
                        {
                            taxaCC = Convert.ToDouble(x) * Convert.ToDouble(taxa.ntaxaoperacao / 100);
                        }
                        pagamentos.nTaxaAntecip = Convert.ToDecimal(taxa.ntaxaantecipacao);
                        pagamentos.nTaxaCC = Convert.ToDecimal(taxa.ntaxaoperacao);
                    }

                    double valorLiquidoCC = Convert.ToDouble(x) - taxaCC;
                    // As in the Pix case, the transaction time is moved three hours earlier.
                    var dataPagamento = charge.created_at.AddHours(-3);


                    pagamentos.IdOperadora = Convert.ToInt32(Convert.ToInt32(moedaSelecionada["briverix"]));
                    pagamentos.idAgrupamentoPagamento = Convert.ToInt32(Convert.ToInt32(moedaSelecionada["agrupamento"]));
                //OPERADORA ORIGEM
                pagamentos.tpConta = 1;
                pagamentos.idMoeda = 1;
                    pagamentos.IdVenda = idVenda;
                    pagamentos.dDataEmissao = dataPagamento;
                    pagamentos.dPrimeiroVcto = dataPagamento;
                    pagamentos.dsAutorizacao = charge.acquirer_auth_code;
                    pagamentos.dscpfcnpj = charge.card.holder_document;
                    pagamentos.dsemail = email;
                    pagamentos.idUsuario = idUsuario;
                    pagamentos.dsnome = charge.card.holder_name;
                    pagamentos.dsTipo = "C";
                    // Stored as the first six digits, six asterisks and the last four digits.
                    pagamentos.nNumeroCartao = charge.card.first_six_digits + "******" + charge.card.last_four_digits;
                    pagamentos.nValorCartao = Convert.ToDecimal(x);
                    pagamentos.nValorCartaoMO = Convert.ToDecimal(x);
                    pagamentos.nValorLiquido = Convert.ToDecimal(valorLiquidoCC);
                    pagamentos.nValorLiquidoMO = Convert.ToDecimal(valorLiquidoCC);
                    pagamentos.juros = Convert.ToDecimal(pagamentos.juros);
                    pagamentos.localizador = charge.id;
                    pagamentos.InsertObj();
                    idpagamento = pagamentos.chave;
                
            }
            catch (Exception ex)
            {
                pagamentos.cancelaTransacao();
                throw;
            }
            pagamentos.fechaTransacao();
            return idpagamento;
        }

        /// <summary>
        /// Mercado Pago webhook. It fetches the payment named in data.id and, when the payment is
        /// accredited and its link is PENDENTE, inserts a payment row and marks the link PAGO
        /// within one shared transaction. Unlike the other webhooks, processing errors come back as
        /// the response text instead of being thrown, and a link in any other state is acknowledged
        /// with webHook: ok.
        /// </summary>
        [HttpPost]
        [Route("ReceberNotificacaoMercadoPago")]
        public string notificacoesMercadoPago([FromBody] Model.IntegracaoMercadoPago.Notificacao data)
        {
            
            Seguranca.cWS response = null;
            Notificacao novoPagamento = new Notificacao();
            Model.IntegracaoMercadoPago.ResponseMP confirmacao = new Model.IntegracaoMercadoPago.ResponseMP();
            // Realizar a conexão http e buscar o pagamento
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // The provider entry is loaded before the null check, so a failing lookup throws even
            // for an empty notification.
            response = API.Model.Utils.DadosAPI("MP");

            if (data == null)
            {
                throw new Exception("ID INVÁLIDO");
            }

            RestClient clientrequest = new RestClient($"{response.dsurl}/v1/payments/{data.data.id}");
            RestRequest request = new RestRequest(Method.GET);

            request.AddHeader("accept", "application/json");
            request.AddHeader("x-api-version", "4.0");
            request.AddHeader("Authorization", $"Bearer {response.Token}");


            var resultado = clientrequest.Execute(request);

            try
            {
                // A failed HTTP call leaves confirmacao as the empty ResponseMP created above.
                // Only a status_detail of accredited leads to any write below.
                if (resultado.IsSuccessful)
                {
                    confirmacao = JsonConvert.DeserializeObject<Model.IntegracaoMercadoPago.ResponseMP>(resultado.Content);
                }

            }
            catch (Exception ex)
            {
                return ex.Message;
            }




            List<Dictionary<string, object>> listaPagamentos = new List<Dictionary<string, object>>();
            Seguranca.cCartoesDaVenda pagamentos = new Seguranca.cCartoesDaVenda();
            Seguranca.cPagamentosPixPagSeguro pagamento = new Seguranca.cPagamentosPixPagSeguro(pagamentos.trasacao);
            Dictionary<string, object> moedaSelecionada = new Dictionary<string, object>();
            Model.Erro erro = new Model.Erro();
            string idPagamento, status = "";
            string tipoPagamento = "";
            Dictionary<string, object> Pagamentos = new Dictionary<string, object>();
            int IdLancamento = 0;



            try
            {

                // Only accredited payments are recorded; the link is found by the provider's
                // payment id, stored as its reference.
                if (confirmacao.status_detail == "accredited")
                {
                    pagamento.addWhere("reference", confirmacao.id);
                    pagamento.Carregar();
                    if (pagamento.temregistro)
                    {
                        status = pagamento.getValorAsString("status");
                        tipoPagamento = pagamento.getValorAsString("tipoPagamento");
                    }

                    // A link that is not PENDENTE, including a missing one whose status stays
                    // empty, falls through to fechaTransacao and returns ok without writing.
                    if (status == "PENDENTE")
                    {

                        // The link's tipoPagamento CREDIT_CARD selects the card path; every other
                        // type is treated as Pix.
                        if (tipoPagamento == "CREDIT_CARD")
                        {
                            // transaction_amount is used as it comes, without the cents split done
                            // in the PagBank and Pagar.me paths.
                            var x = confirmacao.transaction_amount;

                            string ContaOperadora = "MERCADOPAGO";
                            double taxaCC = 0;

                            Pagamentos = API.Model.IntegracaoPagSeguro.BuscarTipoPagamento(ContaOperadora);
                            using (Seguranca.cTaxasJurosOperCC taxa = new Seguranca.cTaxasJurosOperCC())
                            {
                                taxa.addWhere("idparcela", confirmacao.installments);
                                taxa.addWhere("idoperadora", Pagamentos["briverix"]);
                                taxa.CarregarObj();
                                if (taxa.temregistro)
                                {
                                    taxaCC = Convert.ToDouble(x) * Convert.ToDouble(taxa.ntaxaoperacao / 100);
                                }
                                pagamentos.nTaxaAntecip = Convert.ToDecimal(taxa.ntaxaantecipacao);
                                pagamentos.nTaxaCC = Convert.ToDecimal(taxa.ntaxaoperacao);
                            }

                            pagamentos.IdOperadora = Convert.ToInt32(Convert.ToInt32(Pagamentos["briverix"]));
                            pagamentos.idAgrupamentoPagamento = Convert.ToInt32(Convert.ToInt32(Pagamentos["agrupamento"]));
                            pagamentos.nNumParcelas = confirmacao.installments;
                            //OPERADORA ORIGEM
                            pagamentos.tpConta = 1;
                            double valorLiquidoCC = Convert.ToDouble(x) - taxaCC;

                            pagamentos.idMoeda = 1;
                            // external_reference carries the sale id and must parse as an int.
                            // date_last_updated serves as issue date, first due date and later the
                            // link's dataCriacao.
                            pagamentos.IdVenda = Convert.ToInt32(confirmacao.external_reference);
                            pagamentos.dDataEmissao =Convert.ToDateTime(confirmacao.date_last_updated);
                            pagamentos.dPrimeiroVcto = Convert.ToDateTime(confirmacao.date_last_updated);
                            pagamentos.dsAutorizacao = confirmacao.authorization_code;
                            pagamentos.dscpfcnpj = confirmacao.payer.identification.number;
                            pagamentos.dsemail = confirmacao.payer.email;
                            pagamentos.dsnome = confirmacao.card.cardholder.name;
                            pagamentos.dsTipo = "C";
                            pagamentos.nNumeroCartao = confirmacao.card.first_six_digits + "******" + confirmacao.card.last_four_digits;
                            pagamentos.nNumParcelas = confirmacao.installments;
                            pagamentos.nValorCartao = Convert.ToDecimal(x);
                            pagamentos.nValorCartaoMO = Convert.ToDecimal(x);
                            pagamentos.nValorLiquido = Convert.ToDecimal(valorLiquidoCC);
                            pagamentos.nValorLiquidoMO = Convert.ToDecimal(valorLiquidoCC);
                            pagamentos.juros = Convert.ToDecimal(pagamentos.juros);
                            pagamentos.localizador = confirmacao.id.ToString();
                            pagamentos.InsertObj();

                            try
                            {
                                IdLancamento = pagamentos.chave;
                                pagamento.AllClean();
                                pagamento.addWhere("reference", confirmacao.id);
                                pagamento.CarregarObj();
                                if (pagamento.temregistro)
                                {
                                    pagamento.status = confirmacao.status_detail == "accredited" ? "PAGO" : confirmacao.status_detail;
                                    pagamento.idLancamento = IdLancamento;
                                    pagamento.dataCriacao = Convert.ToDateTime(confirmacao.date_last_updated);
                                    pagamento.UpdateObj();
                                }
                            }
                            catch (Exception ex)
                            {
                                Model.Utils.GravarErro(ex.Message);
                                throw new Exception(ex.Message);
                            }
                                

                            

                        }
                        else
                        {
                            string ContaOperadora = "PIXMP";
                            double taxaCC = 0;

                            var x = confirmacao.transaction_amount;

                         

                            Pagamentos = API.Model.IntegracaoPagSeguro.BuscarTipoPagamento(ContaOperadora);
                            using (Seguranca.cTaxasJurosOperCC taxa = new Seguranca.cTaxasJurosOperCC())
                            {
                                taxa.addWhere("idparcela", 1);
                                taxa.addWhere("idoperadora", Pagamentos["briverix"]);
                                taxa.CarregarObj();
                                if (taxa.temregistro)
                                {
                                    taxaCC = Convert.ToDouble(x) * Convert.ToDouble(taxa.ntaxaoperacao / 100);
                                }
                                pagamentos.nTaxaAntecip = Convert.ToDecimal(taxa.ntaxaantecipacao);
                                pagamentos.nTaxaCC = Convert.ToDecimal(taxa.ntaxaoperacao);
                            }

                            double valorLiquidoCC = Convert.ToDouble(x) - taxaCC;

                            pagamentos.idAgrupamentoPagamento = Convert.ToInt32(Convert.ToInt32(Pagamentos["agrupamento"]));
                            pagamentos.idContaContabil = Convert.ToInt32(Convert.ToInt32(Pagamentos["briverix"]));
                            pagamentos.dscpfcnpj = confirmacao.payer.identification.number;
                            pagamentos.idMoeda = 1;
                            pagamentos.IdVenda = Convert.ToInt32(confirmacao.external_reference);
                            pagamentos.dDataEmissao =Convert.ToDateTime(confirmacao.date_last_updated);
                            pagamentos.dPrimeiroVcto =Convert.ToDateTime(confirmacao.date_last_updated);

                            pagamentos.nNumParcelas = 1;
                            pagamentos.dsAutorizacao = $"PIX {confirmacao.id}";
                            pagamentos.dsemail = confirmacao.payer.email;
                            //OPERADORA ORIGEM
                            pagamentos.tpConta = 1;
                            // The Pix row takes the payer's first and last names joined by a
                            // space, and that name also fills nNumeroCartao.
                            pagamentos.dsnome = confirmacao.payer.first_name + " " + confirmacao.payer.last_name;
                            pagamentos.nNumeroCartao = pagamentos.dsnome;
                            pagamentos.nValorCartao = Convert.ToDecimal(x);
                            pagamentos.nValorCartaoMO = Convert.ToDecimal(x);
                            pagamentos.nValorLiquido = Convert.ToDecimal(valorLiquidoCC);
                            pagamentos.nValorLiquidoMO = Convert.ToDecimal(valorLiquidoCC);
                            pagamentos.juros = Convert.ToDecimal(pagamentos.juros);
                            pagamentos.localizador = confirmacao.id.ToString();
                            pagamentos.InsertObj();
                            IdLancamento = pagamentos.chave;
                            pagamentos.AllClean();
                            try
                            {
                                pagamento.AllClean();
                                pagamento.addWhere("reference", confirmacao.id);
                                pagamento.CarregarObj();
                                if (pagamento.temregistro)
                                {
                                    pagamento.status = confirmacao.status_detail == "accredited" ? "PAGO" : confirmacao.status_detail;
                                    pagamento.idLancamento = IdLancamento;
                                    pagamento.dataCriacao = Convert.ToDateTime(confirmacao.date_last_updated);
                                    pagamento.UpdateObj();
                                }
                            }
                            catch (Exception ex)
                            {
                                Model.Utils.GravarErro(ex.Message);
                                throw new Exception(ex.Message);
                            }




                            // The Pix discount is written on the shared transaction, so it is
                            // settled together with the payment row.
                            Seguranca.cVendaItensReceptivo venda = new Seguranca.cVendaItensReceptivo(pagamentos.trasacao);
                            venda.SalvarDescontosVenda(venda.trasacao, 1, Convert.ToInt32(confirmacao.external_reference), 0, 0, "Desconto pagamento PIX", "", true);
                        }
                    }
                }

                pagamentos.fechaTransacao();
            }

            
            catch (Exception ex)
            {
                // On failure the shared transaction is abandoned and the exception text is
                // returned as the response body.
                pagamentos.cancelaTransacao();
                return ex.Message;
            }
           
            return "webHook: ok";
        }
        /// <summary>
        /// Checks a payment link by id and returns one status dictionary. Only the first row from
        /// selecionaPagamentosPorID is examined, because every path through the loop body returns.
        /// References containing ORDE are PagBank orders and run through
        /// AtualizarPagamentosPagSeguro; any other reference is treated as a Mercado Pago payment
        /// and saved by SalvarPagamentoMercadoPago.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("ConsultarLinkPagamentos/{id}")]
        public async Task<List<Dictionary<string, object>>> ConsultarLinkPagamentos(string id)
        {
            List<Dictionary<string, object>> listaRetorno = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> listaPagamentos = new List<Dictionary<string, object>>();
            Seguranca.UrlAPI uriPag = new Seguranca.UrlAPI();
            Seguranca.cWS response;
            Seguranca.cPagamentosPixPagSeguro pagamentos = new Seguranca.cPagamentosPixPagSeguro();
            Dictionary<string, object> retorno = new Dictionary<string, object>();


            try
            {
                listaPagamentos = pagamentos.selecionaPagamentosPorID(id);
                var listaImportadas = new List<string>();
                if (listaPagamentos.Any())
                {
                    // Rows come back as Dictionary<string, object>. Viewing them as
                    // Dictionary<string, dynamic> is the same runtime type and lets status and
                    // reference be compared and searched without casts.
                    foreach (Dictionary<string, dynamic> pagamento in listaPagamentos)
                    {
                        // A link already PAGO is answered with 412 Precondition Failed, and no
                        // provider call is made.
                        if (pagamento["status"] == "PAGO")
                        { 
                            retorno.Add("Status Code:", HttpStatusCode.PreconditionFailed);
                            retorno.Add("status", "Link " + id + " está PAGO");
                            listaRetorno.Add(retorno);
                            return listaRetorno;
                        }
                        if (pagamento["reference"].Contains("ORDE")) //consulta PGS
                        {
                            response = Model.Utils.DadosAPI("PGS");
                            // The URI joins dsurl, the ConsultaPagamentoPagSeguro path from
                            // UrlAPI, a slash and the reference.
                            string uri = $"{response.dsurl}{uriPag.ConsultaPagamentoPagSeguro}/{pagamento["reference"]}";
                            IRestResponse orders = Seguranca.funcoes.APIConsultaPagamento(response.Token, Method.GET, uri, "");

                            if (orders.StatusCode == HttpStatusCode.OK)
                            {
                                Model.IntegracaoPagSeguro.ResponseOrder confirmacao =
                                    JsonConvert.DeserializeObject<Model.IntegracaoPagSeguro.ResponseOrder>(
                                        orders.Content);

                                // This reuses the webhook update. When the order has charges and
                                // the link is not PENDENTE, the update throws; that error reaches
                                // the catch below and is answered as Mensagem Erro.
                                await AtualizarPagamentosPagSeguro(confirmacao);

                                // The status text depends only on whether the order has charges,
                                // not on what the update did.
                                retorno.Add("status", confirmacao.charges != null ?
                                                        "LINK: " + id + " Pagamento Efetuado." : "LINK: " + id + " Pagamento Pendente.");
                                    

                            }
                            else
                            {
                                retorno.Add("status", orders.Content);
                            }

                            retorno.Add("Status Code:", orders.StatusCode);

                        }
                        else //consulta MP
                        {
                            response = Model.Utils.DadosAPI("MP");

                            // No slash is added here, so ConsultaPagamentoMP must end with one.
                            string uri = $"{response.dsurl}{uriPag.ConsultaPagamentoMP}{pagamento["reference"]}";
                            IRestResponse ordersMP = Seguranca.funcoes.APIConsultaPagamento(response.Token, Method.GET, uri, "");

                            string alertaCC = "";

                            if (ordersMP.StatusCode == HttpStatusCode.OK)
                            {

                                // SalvarPagamentoMercadoPago reports its result through alertaCC,
                                // which is echoed in the status text.
                                API.Model.IntegracaoMercadoPago.SalvarPagamentoMercadoPago(ordersMP.Content, ref alertaCC);

                                retorno.Add("status", "LINK: " + id + " : " + alertaCC);

                            }
                            else
                            {
                                retorno.Add("status", ordersMP.Content);
                            }

                            retorno.Add("Status Code:", ordersMP.StatusCode);

                        }
                        listaRetorno.Add(retorno);
                        return listaRetorno;
                    }

                }
                else
                {
                    retorno.Add("Mensagem", "Sem Pagamentos para importar");
                    retorno.Add("Status Code", HttpStatusCode.NoContent);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged with the same prefix as buscaPagamentosPagSeguro and returned
                // in the dictionary instead of being thrown.
                Model.Utils.GravarErro("Salva QRCODES Pagos PagSeguro: " + ex.Message);
                retorno.Add("Mensagem Erro", ex.Message + ". ");
            }
            listaRetorno.Add(retorno);
            return listaRetorno;
        }
        /// <summary>
        /// Does the same first-row check as ConsultarLinkPagamentos, but saves PagBank orders with
        /// SalvarPagamentoPagSeguro using the tokenPagSeguro parameter. Provider entries are loaded
        /// directly, and the PagBank one must have flativo 1. Each branch returns a one-element
        /// list with status and Status Code:.
        /// </summary>
        [HttpGet]
        [Route("consultaPagamentos/{id}")]
        public List<Dictionary<string, object>> consultaPagamentos(string id)
        {
            Model.IntegracaoPagSeguro.ResponseOrder confirmacao = new Model.IntegracaoPagSeguro.ResponseOrder();
            List<Dictionary<string, object>> retorno = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> listaPagamentos = new List<Dictionary<string, object>>();
            Seguranca.cPagamentosPixPagSeguro pagamentos = new Seguranca.cPagamentosPixPagSeguro();
            Model.Erro erro = new Model.Erro();
            Seguranca.cWS response = null;
            Dictionary<string, object> listaRetorno = new Dictionary<string, object>();


            try
            {
                listaPagamentos = pagamentos.selecionaPagamentosPorID(id);
                var listaImportadas = new List<string>();
                if (listaPagamentos.Any())
                {
                    foreach (Dictionary<string, dynamic> pagamento in listaPagamentos)
                    {
                        if (pagamento["status"] == "PAGO")
                        {
                            listaRetorno.Add("Status Code:", HttpStatusCode.PreconditionFailed);
                            listaRetorno.Add("status", "Link " + id + " está PAGO");
                            retorno.Add(listaRetorno);
                            return retorno;
                        }
                        if (pagamento["reference"].Contains("ORDE"))
                        {
                            //consulta PGS
                            using (response = new Seguranca.cWS())
                            {
                                // Only an active PGS entry is loaded; its dsurl is read after the
                                // using block has disposed the object.
                                response.addWhere("flativo", 1);
                                response.addWhere("dssigla", "PGS");
                                response.CarregarObj();
                            }

                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                            RestClient restClient1 = new RestClient(String.Format("{0}/orders/{1}", response.dsurl, pagamento["reference"]));
                            RestRequest restRequest1 = new RestRequest(Method.GET);
                            restRequest1.AddHeader("accept", "application/json");
                            restRequest1.AddHeader("x-api-version", "4.0");
                            // As in buscaPagamentosPagSeguro, a missing tokenPagSeguro row throws
                            // and ends up as Mensagem Erro.
                            using (Seguranca.cParametros response1 = new Seguranca.cParametros())
                            {
                                response1.addWhere("nmparametro", "tokenPagSeguro");
                                response1.CarregarObj();
                                if (!response1.temregistro)
                                    throw new Exception("Token PagSeguro não encontrado");
                                restRequest1.AddHeader("Authorization", "Bearer " + response1.vlparametro);
                            }

                            IRestResponse testResult1 = restClient1.Execute((IRestRequest)restRequest1);
                            string alertaCC = "";

                            if (testResult1.StatusCode == HttpStatusCode.OK)
                            {
                                // The outcome reported by SalvarPagamentoPagSeguro is echoed in
                                // the status text.
                                API.Model.IntegracaoPagSeguro.SalvarPagamentoPagSeguro(testResult1.Content, ref alertaCC);
                                listaImportadas.Add(alertaCC);
                                listaRetorno.Add("status", "LINK: " + id + " importado: " + alertaCC);
                            }
                            else
                            {
                                listaRetorno.Add("status", testResult1.Content);
                            }

                            listaRetorno.Add("Status Code:", testResult1.StatusCode);
                            retorno.Add(listaRetorno);
                            return retorno;
                        }
                        else
                        {

                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                            response = Model.Utils.DadosAPI("MP");

                            // The Mercado Pago payment id from the link goes straight into the
                            // path, authorized with the MP entry's bearer token.
                            RestClient restClient1 = new RestClient(String.Format("{0}/v1/payments/{1}", response.dsurl, pagamento["reference"]));
                            RestRequest restRequest1 = new RestRequest(Method.GET);
                            restRequest1.AddHeader("accept", "application/json");
                            restRequest1.AddHeader("x-api-version", "4.0");
                            restRequest1.AddHeader("Authorization", "Bearer " + response.Token);

                            IRestResponse testResult1 = restClient1.Execute((IRestRequest)restRequest1);
                            string alertaCC = "";

                            if (testResult1.StatusCode == HttpStatusCode.OK)
                            {

                                API.Model.IntegracaoMercadoPago.SalvarPagamentoMercadoPago(testResult1.Content, ref alertaCC);

                                listaRetorno.Add("status", "LINK: " + id + " : " + alertaCC);

                            }
                            else
                            {
                                listaRetorno.Add("status", testResult1.Content);
                            }

                            listaRetorno.Add("Status Code:", testResult1.StatusCode);

                            retorno.Add(listaRetorno);
                            return retorno;

                        }

                        
                    }
                }
                else
                {
                    listaRetorno.Add("Mensagem", "Sem Pagamentos para importar");
                    listaRetorno.Add("Status Code", HttpStatusCode.NoContent);
                }

            }
            catch (Exception ex)
            {
                Model.Utils.GravarErro("Salva QRCODES Pagos PagSeguro: " + ex.Message);
                listaRetorno.Add("Mensagem Erro", ex.Message + ". ");
            }
            retorno.Add(listaRetorno);
            return retorno;
        }


        /// <summary>
        /// Creates a Cielo sale from the posted PagamentoCielo and returns the parsed
        /// ResponseCielo. The merchant id and key come from the CIELO entry, and the response body
        /// is logged before its status is checked. On failure, the provider's Code and Message
        /// reach Utils.OnException; if that returns, the caller gets the empty ResponseCielo
        /// created at the start.
        /// </summary>
        [HttpPost]
        [Route("PagamentoCielo")]
        public API.Model.IntegracaoCheckoutCielo.ResponseCielo pagamentoCielo([FromBody] Model.IntegracaoCheckoutCielo.PagamentoCielo order)
        {
            Seguranca.cWS response = null;
            Model.IntegracaoCheckoutCielo.ResponseCielo responseCielo = new Model.IntegracaoCheckoutCielo.ResponseCielo();

            try
            {

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                response = Model.Utils.DadosAPI("CIELO");

                // A new GUID on each call is sent as RequestId.
                var requestid = Guid.NewGuid();

                RestClient restClient1 = new RestClient(response.dsurl2 + "/1/sales");
                RestRequest restRequest1 = new RestRequest(Method.POST);

                restRequest1.AddHeader("accept", "application/json");
                restRequest1.AddHeader("x-api-version", "4.0");
                // MerchantId is taken from ChavePublica and MerchantKey from Token of the same
                // entry.
                restRequest1.AddHeader("MerchantId", response.ChavePublica);
                restRequest1.AddHeader("MerchantKey", response.Token);
                restRequest1.AddHeader("RequestId", requestid.ToString());
                restRequest1.AddJsonBody(Seguranca.funcoes.Serialize(order));
                string json = Seguranca.funcoes.Serialize(order);

                IRestResponse testResult1 = restClient1.Execute((IRestRequest)restRequest1);
                // Logged under MerchantOrderId with the operation CIELO_RetornoOrder, whether or
                // not the call succeeded.
                using (Seguranca.cPagSeguroLog log = new Seguranca.cPagSeguroLog())
                {
                    log.addCampo("idPagSeguro", order.MerchantOrderId, true);
                    log.addCampo("DataInclsão", DateTime.Now, true);
                    log.addCampo("Json", testResult1.Content, true);
                    log.addCampo("Operacao", "CIELO_RetornoOrder", true);
                    log.Insert();
                    log.trasacao.Commit();
                }

                if (!testResult1.IsSuccessful)
                {
                    var erro = JsonConvert.DeserializeObject<API.Model.IntegracaoCheckoutCielo.ErroCielo>(testResult1.Content);
                    throw new Exception($"{erro.Code} : {erro.Message}");
                }

                responseCielo = JsonConvert.DeserializeObject<Model.IntegracaoCheckoutCielo.ResponseCielo>(testResult1.Content);
            }
            catch (Exception ex)
            {

                HttpResponseMessage crashResponse = new HttpResponseMessage(HttpStatusCode.BadRequest);
                crashResponse.Content = new StringContent(ex.Message, System.Text.Encoding.UTF8, "text/plain");
                crashResponse.StatusCode = HttpStatusCode.BadRequest;
                // OnException receives the message and 400. If it returns normally, execution
                // continues to the return below.
                API.Model.Utils.OnException(ex.Message, HttpStatusCode.BadRequest, true);
            }

            return responseCielo;


        }

        /// <summary>
        /// Cielo webhook in two stages. First, the sale named by PaymentID is read again from the
        /// CIELO_query entry and logged. Then the fetched copy is applied to its link: a PENDENTE
        /// card link with Payment.Status 2 gets a payment row and becomes PAGO, on a transaction
        /// shared with the link record. Lookup errors are returned as text, processing errors are
        /// logged and rethrown, and success answers a small JSON status.
        /// </summary>
        [HttpPost]
        [Route("ReceberNotificacaoCielo")]
        public string WebHookCielo([FromBody] Model.IntegracaoCheckoutCielo.ResponseCielo retorno)
        {
            Seguranca.cCartoesDaVenda pagamentos = new Seguranca.cCartoesDaVenda();
            Seguranca.cPagamentosPixPagSeguro pagamentoPix = new Seguranca.cPagamentosPixPagSeguro(pagamentos.trasacao);
            Dictionary<string, object> moedaSelecionada = new Dictionary<string, object>();
            Model.Erro erro = new Model.Erro();
            Seguranca.cWS response = null;
            Model.IntegracaoCheckoutCielo.ResponseCielo order = new Model.IntegracaoCheckoutCielo.ResponseCielo();
            try
            {

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                response = Model.Utils.DadosAPI("CIELO_query");

                // dsurl2 is joined with sales/ directly, so it must end with a slash.
                RestClient restClient1 = new RestClient(response.dsurl2 + "sales/" + retorno.PaymentID);
                RestRequest restRequest1 = new RestRequest(Method.GET);

                restRequest1.AddHeader("accept", "application/json");
                restRequest1.AddHeader("x-api-version", "4.0");
                restRequest1.AddHeader("Content-Type", "text/json");
                restRequest1.AddHeader("MerchantId", response.ChavePublica);
                restRequest1.AddHeader("MerchantKey", response.Token);

                var orders = restClient1.Execute((IRestRequest)restRequest1);

                // A failed lookup abandons the transaction and returns the provider's body as the
                // answer.
                if (!orders.IsSuccessful)
                {
                    pagamentos.cancelaTransacao();
                    return orders.Content;
                }

                string json = Seguranca.funcoes.Serialize(orders);

                order = JsonConvert.DeserializeObject<Model.IntegracaoCheckoutCielo.ResponseCielo>(orders.Content);
                // The log holds the posted webhook body, filed under the MerchantOrderId of the
                // fetched sale.
                using (Seguranca.cPagSeguroLog log = new Seguranca.cPagSeguroLog())
                {
                    log.addCampo("idPagSeguro", order.MerchantOrderId, true);
                    log.addCampo("DataInclsão", DateTime.Now, true);
                    log.addCampo("Json", Seguranca.funcoes.Serialize(retorno), true);
                    log.addCampo("Operacao", "CIELO_WebHook", true);
                    log.Insert();
                    log.trasacao.Commit();
                }
            }
            catch (Exception ex)
            {
                pagamentos.cancelaTransacao();
                using (Seguranca.cPagSeguroLog log = new Seguranca.cPagSeguroLog())
                {
                    log.addCampo("idPagSeguro", retorno.MerchantOrderId, true);
                    log.addCampo("DataInclsão", DateTime.Now, true);
                    log.addCampo("Json", ex.Message, true);
                    log.addCampo("Operacao", "ERRO_CIELO_WEBHOOK", true);
                    log.Insert();
                    log.trasacao.Commit();
                }
                return ex.Message;
            }


            string alerrt = "";

            string tipoPagamento = "";
            string status = "";
            int idPagamento = 0;
            int link = 0;
            Dictionary<string, object> Pagamentos = new Dictionary<string, object>();

            try
            {
                // A sale without Payment is rejected. From here on, payment data comes only from
                // the fetched order, never from the posted body.
                if (order.Payment == null)
                {
                    throw new Exception("Sem Pagamento");
                }
                if (order.Payment != null)
                {
                    pagamentoPix.addWhere("reference", order.Payment.PaymentId);
                    pagamentoPix.Carregar();
                    // The link is found by PaymentId. A missing link, or a status other than
                    // PENDENTE, throws and is logged as ERRO_CIELO_WEBHOOK.
                    if (!pagamentoPix.temregistro)
                    {
                        throw new Exception("Pagamento não encontrado");
                    }

                    if (pagamentoPix.temregistro)
                    {
                        status = pagamentoPix.getValorAsString("status");
                        tipoPagamento = pagamentoPix.getValorAsString("tipoPagamento");
                        link = pagamentoPix.getValorAsInt("idUsuario");
                    }
                    if (status == "PENDENTE")
                    {
                        // A link whose type is not CARTAO writes nothing, yet the transaction is
                        // closed and the call still answers OK.
                        if (tipoPagamento == "CARTAO")
                        {
                            // Only Payment.Status 2 is recorded; any other value throws with
                            // ReturnMessage as the text.
                            if (order.Payment.Status == 2)
                            {
                                // CapturedAmount is integer cents split before the last two
                                // digits; 9990 becomes 99,90 or 99.90 depending on the server
                                // culture.
                                var x = order.Payment.CapturedAmount.ToString();
                                string beginningOfX = x.Substring(x.Length - 2, 2);
                                int lenghtToRemove = x.Length - 2;
                                x = x.Substring(0, lenghtToRemove) + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + beginningOfX;

                                string ContaOperadora = "CIELO";
                                double taxaCC = 0;

                                moedaSelecionada = API.Model.IntegracaoPagSeguro.BuscarTipoPagamento(ContaOperadora);
                                using (Seguranca.cTaxasJurosOperCC taxa = new Seguranca.cTaxasJurosOperCC())
                                {
                                    // The fee row is chosen by installments and the CIELO
                                    // operator; without a row, the net equals the captured amount.
                                    taxa.addWhere("idparcela", order.Payment.Installments);
                                    taxa.addWhere("idoperadora", moedaSelecionada["briverix"]);
                                    taxa.CarregarObj();
                                    if (taxa.temregistro)
                                    {
                                        taxaCC = Convert.ToDouble(x) * Convert.ToDouble(taxa.ntaxaoperacao / 100);
                                    }
                                    pagamentos.nTaxaAntecip = Convert.ToDecimal(taxa.ntaxaantecipacao);
                                    pagamentos.nTaxaCC = Convert.ToDecimal(taxa.ntaxaoperacao);
                                }

                                pagamentos.nNumParcelas = order.Payment.Installments;
                                double valorLiquidoCC = Convert.ToDouble(x) - taxaCC;
                                var dataPagamento = Convert.ToDateTime(order.Payment.CapturedDate);


                                pagamentos.IdOperadora = Convert.ToInt32(Convert.ToInt32(moedaSelecionada["briverix"]));
                                pagamentos.idAgrupamentoPagamento = Convert.ToInt32(Convert.ToInt32(moedaSelecionada["agrupamento"]));
                                pagamentos.idMoeda = 1;
                                pagamentos.IdVenda = pagamentoPix.getValorAsInt("idVenda");
                                pagamentos.dDataEmissao = dataPagamento;
                                pagamentos.dPrimeiroVcto = dataPagamento;
                                pagamentos.dsAutorizacao = order.Payment.AuthorizationCode;
                                pagamentos.dscpfcnpj = order.Customer.Identity;
                                pagamentos.dsemail = order.Customer.Email;
                                pagamentos.idUsuario = link;
                                pagamentos.dsnome = order.Payment.CreditCard.Holder;
                                //OPERADORA ORIGEM
                                pagamentos.tpConta = 1;
                                // The card number is stored as Cielo returns it, with no masking
                                // applied here.
                                pagamentos.nNumeroCartao = order.Payment.CreditCard.CardNumber;
                                pagamentos.nValorCartao = Convert.ToDecimal(x);
                                pagamentos.nValorCartaoMO = Convert.ToDecimal(x);
                                pagamentos.nValorLiquido = Convert.ToDecimal(valorLiquidoCC);
                                pagamentos.nValorLiquidoMO = Convert.ToDecimal(valorLiquidoCC);
                                pagamentos.juros = Convert.ToDecimal(pagamentos.juros);
                                pagamentos.localizador = order.Payment.PaymentId;
                                pagamentos.InsertObj();
                                idPagamento = pagamentos.chave;
                                try
                                {
                                    pagamentoPix.AllClean();
                                    pagamentoPix.addWhere("reference", order.Payment.PaymentId);
                                    pagamentoPix.CarregarObj();
                                    if (pagamentoPix.temregistro)
                                    {
                                        // Always PAGO here, since this branch only runs for Status
                                        // 2.
                                        pagamentoPix.status = order.Payment.Status == 2 ? "PAGO" : "PENDENTE";
                                        pagamentoPix.idLancamento = idPagamento;
                                        pagamentoPix.dataCriacao = dataPagamento;
                                        pagamentoPix.UpdateObj();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Model.Utils.GravarErro(ex.Message);
                                    throw new Exception(ex.Message);
                                }
                            }
                            else
                            {
                                throw new Exception(order.Payment.ReturnMessage);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(status);
                    }
                }

                pagamentos.fechaTransacao();
            }
            catch (Exception ex)
            {
                pagamentos.cancelaTransacao();
                using (Seguranca.cPagSeguroLog log = new Seguranca.cPagSeguroLog())
                {
                    log.addCampo("idPagSeguro", retorno.MerchantOrderId, true);
                    log.addCampo("DataInclsão", DateTime.Now, true);
                    log.addCampo("Json", ex.Message, true);
                    log.addCampo("Operacao", "ERRO_CIELO_WEBHOOK", true);
                    log.Insert();
                    log.trasacao.Commit();
                }
                throw new Exception("Erro Salvar Pagamento " + ex.Message);
            }
            

            // fechaConexao runs after the transaction has been closed. HttpStatusCode.OK renders
            // as its name, so the answer is {"status":"OK"}.
            pagamentos.fechaConexao();
            return "{" + $"\"status\":\"{HttpStatusCode.OK}\"" + "}";
        }

        /// <summary>
        /// Returns the payments of a batch (Lote) on a date, as payment objects built from the rows
        /// of cPagamentos.api_PagamentosMultiPag. A null request or an unset date
        /// (DateTime.MinValue) gives 400. An empty result gives 200 with an empty list, and an
        /// exception gives 500 after logging.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("MultiPag")]
        public IHttpActionResult PagamentosMultiPag([FromBody] payloadMultiPag request)
        {
            if (request == null)
            {
                return BadRequest("Dados inválidos");
            }
            if (request.DataPagamento == DateTime.MinValue)
            {
                return BadRequest("Data inválida");
            }

            var pagamento = new Seguranca.cPagamentos();
            List<BriverixPayment> response = new List<BriverixPayment>();

            // Normalizes a column value: null, blank or the text NULL in any case becomes null,
            // and anything else is returned trimmed. For example, "  null " gives null and " 42 "
            // gives "42".
            string TratarNull(object valor)
            {
                if (valor == null)
                {
                    return null;
                }
                
                string valorString = valor.ToString().Trim();
                if (string.IsNullOrEmpty(valorString) || valorString.ToUpper() == "NULL")
                {
                    return null;
                }
                return valorString;
            }

            try
            {
                // Each returned row is a column dictionary. A missing column name makes the
                // indexer throw, and the whole call answers 500.
                var details = pagamento.api_PagamentosMultiPag(request.Lote, request.DataPagamento);
                if (details != null && details.Any())
                {
                    foreach (Dictionary<string, object> detail in details)
                    {
                        // Every column except amount goes through TratarNull, so amount must hold
                        // a value Convert.ToDecimal accepts. Dates that are present are
                        // reformatted as yyyy-MM-dd, and pix_key is read from the prix_key column.
                        BriverixPayment oPayment = new BriverixPayment
                        {
                            id_briverix = TratarNull(detail["id_briverix"]),
                            id_banco_pagante = TratarNull(detail["id_banco_pagante"]),
                            amount = Convert.ToDecimal(detail["amount"]),
                            id_fatura = TratarNull(detail["id_fatura"]),
                            due_date = TratarNull(detail["due_date"]) == null ? null : Convert.ToDateTime(detail["due_date"]).ToString("yyyy-MM-dd"),
                            payment_date = TratarNull(detail["payment_date"]) == null ? null : Convert.ToDateTime(detail["payment_date"]).ToString("yyyy-MM-dd"),
                            moeda = TratarNull(detail["id_moeda"]),
                            payment_method = TratarNull(detail["payment_method"]),
                            id_categoria = TratarNull(detail["id_categoria"]),
                            description = TratarNull(detail["description"]),
                            beneficiary = new Beneficiary
                            {
                                name = TratarNull(detail["name"]),
                                tax_id = TratarNull(detail["tax_id"]),
                            },
                            payment_details = new PaymentDetails
                            {
                                pix_key = TratarNull(detail["prix_key"]),
                                pix_key_type = TratarNull(detail["pix_key_type"]),
                                bank_code = TratarNull(detail["bank_code"]),
                                branch = TratarNull(detail["branch"]),
                                branch_digit = TratarNull(detail["branch_digit"]),
                                account = TratarNull(detail["account"]),
                                account_digit = TratarNull(detail["account_digit"]),
                                account_type = TratarNull(detail["account_type"]),
                                barcode = TratarNull(detail["barcode"]),
                            }                            
                        };
                        response.Add(oPayment);
                    }
                    return Ok(response);
                }
                // Both a null and an empty result from the query give an empty list with 200.
                return Ok(new List<BriverixPayment>());
            }
            catch (Exception ex)
            {
                Model.Utils.GravarErro("Erro PagamentosMultiPag: " + ex.Message);
                return InternalServerError(ex);
            }
        }
    }
}
