using API.Model;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;


namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {

        private static void BuscarPercentualComissao(IntegracaoCompreFacil.ReservaCompreFacil reserva, ref decimal comissao)
        {
            // A zero agency commission means none is set, so the system parameter is used instead.
            if (reserva.Agencia.Comissao == 0.0)
            {
                cParametros cparametros = new cParametros();
                comissao = cparametros.BuscarPercentualComissao(false);
            }
            else
                comissao = Convert.ToDecimal(reserva.Agencia.Comissao);
        }

        private static void BuscarPercentualExtraLucro(ref decimal perextralucro)
        {
            cParametros cparametros = new cParametros();
            perextralucro = cparametros.BuscarPercentualComissionamentoExtra();
        }

        private static void BuscarPercentualComissaoPromotor(IntegracaoCompreFacil.ReservaCompreFacil reserva)
        {
            cPerPromotor cperPromotor = new cPerPromotor();
            // The promoter code comes from the agent's IdErp only on the "DALTELIX" server, and
            // from the agency ERP code elsewhere.
            promotor = Servidor == "DALTELIX" ? Convert.ToInt32(reserva.Agente.IdErp) : reserva.Agencia.CodigoERP;
            System.Data.DataTable percentualTrablho = cperPromotor.getPerPromotorComprefacil(promotor, Convert.ToDateTime(reserva.DataPagamento).ToString("yyyy-MM-dd"));
            // A dated promoter row takes precedence; without one the agency's own Promotor
            // percentage is used.
            PercentualPromotor = percentualTrablho.Rows.Count > 0 ? Convert.ToDecimal(percentualTrablho.Rows[0]["percomissao"]) : Convert.ToDecimal(reserva.Agencia.Promotor);

            if (percentualTrablho.Rows.Count > 0)
            {
                // The due date is the 8th of the month after payment. Only month and year are
                // kept, so the day clipping done by AddMonths has no effect. A December payment
                // gives the 8th of January of the next year.
                var DataPagamento = Convert.ToDateTime(reserva.DataPagamento);
                DataPagamento = DataPagamento.AddMonths(1);
                int mes = DataPagamento.Month;
                int ano = DataPagamento.Year;
                DataVencimentoPromotor = Convert.ToDateTime(string.Format("{0}-{1}-08", ano, mes.ToString().PadLeft(2, '0')));
            }
            else
                DataVencimentoPromotor = Convert.ToDateTime((string)null);
        }

        public static List<Dictionary<string, string>> BuscarDadosComercial(int agencia, int operadora)
        {
            cPessoas cpessoas = new cPessoas();
            List<Dictionary<string, string>> stringList = new List<Dictionary<string, string>>();
            try
            {
                stringList = cpessoas.BuscarDadosComercial(agencia);
                // Only operadora 1 falls back to the integrator's "emissornaolocalizado" record
                // when no commercial data exists.
                if (operadora == 1 && stringList.Count == 0)
                    stringList = IntegracaoCompreFacil.BuscarDadosIntegrador("emissornaolocalizado", true);
            }
            catch (Exception ex)
            {
                cpessoas.fechaConexao();
                IntegracaoCompreFacil.EnviarErro(new IntegracaoCompreFacil.ReservaCompreFacil(), ex);
            }
            return stringList;
        }

        private static List<Dictionary<string, string>> BuscarDadosAgencia(int agencia)
        {
            cPessoas cpessoas = new cPessoas();
            List<Dictionary<string, string>> stringList;
            try
            {
                stringList = cpessoas.BuscarDadosAgencia(agencia);
            }
            catch (Exception ex)
            {
                cpessoas.fechaConexao();
                IntegracaoCompreFacil.EnviarErro(new IntegracaoCompreFacil.ReservaCompreFacil(), ex);
                stringList = new List<Dictionary<string, string>>();
            }
            return stringList;
        }

        private static List<Dictionary<string, object>> buscaDadosSolicitante(IntegracaoCompreFacil.ReservaCompreFacil reserva)
        {
            return new cDependentePessoa().buscaAgentePorCPF(reserva.Agente.Cpf);
        }

        private static Dictionary<string, object> BuscarDadosDoConsultor(IntegracaoCompreFacil.ReservaCompreFacil reserva, string emailEmissor, int operadora)
        {
            Dictionary<string, object> dadosEmissor = new Dictionary<string, object>();
            new cUsuario();
            Dictionary<string, dynamic> consultor = new cUsuario().BuscaEmailEmissor(Convert.ToInt32(reserva.Consultor.IdErp));
            // The consultant's email replaces the given one only when the row has both DSEMAIL and
            // IDCATEGORIA filled.
            emailEmissor = consultor.Any() && !string.IsNullOrEmpty(consultor["DSEMAIL"]) && !string.IsNullOrEmpty(consultor["IDCATEGORIA"]) ? consultor["DSEMAIL"] : emailEmissor;
            dadosEmissor = new cUsuario().BuscarDadosEmissor(emailEmissor, operadora);
            // When no emitter data is found, the integrator's "emissornaolocalizado" record is
            // used.
            if (!dadosEmissor.Any())
                dadosEmissor = IntegracaoCompreFacil.BuscarDadosdoIntegrador("emissornaolocalizado", true);
            return dadosEmissor;
        }

        private static Dictionary<string, object> BuscarDadosdoIntegrador(string tipoBusca, bool fechaConexao = false)
        {
            cIntegrador cintegrador = new cIntegrador();
            Dictionary<string, object> dictionary;
            try
            {
                List<Dictionary<string, object>> dictionaryList = cintegrador.BuscarDadosDoIntegrador(tipoBusca, fechaConexao);
                // Only the first integrator row is used, and none gives an empty dictionary.
                dictionary = dictionaryList.Any() ? dictionaryList[0] : new Dictionary<string, object>();
            }
            catch (Exception ex)
            {
                cintegrador.fechaConexao();
                IntegracaoCompreFacil.EnviarErro(new IntegracaoCompreFacil.ReservaCompreFacil(), ex);
                dictionary = new Dictionary<string, object>();
            }
            return dictionary;
        }

        private static List<Dictionary<string, string>> BuscarDadosIntegrador(string tipoBusca, bool fechaConexao = false)
        {
            cIntegrador cintegrador = new cIntegrador();
            List<Dictionary<string, string>> stringList;
            try
            {
                stringList = cintegrador.BuscarDadosIntegrador(tipoBusca, fechaConexao);
            }
            catch (Exception ex)
            {
                cintegrador.fechaConexao();
                IntegracaoCompreFacil.EnviarErro(new IntegracaoCompreFacil.ReservaCompreFacil(), ex);
                stringList = new List<Dictionary<string, string>>();
            }
            return stringList;
        }

        private static IntegracaoCompreFacil.ReservaCompreFacil BuscarReservaCompraFacil(int localizador, Token token, ref int idConsultorAgencia, IntegracaoCompreFacil.ParametrosManuais param)
        {
            cWS cws = new cWS();
            IntegracaoCompreFacil.ReservaCompreFacil reservaCompreFacil = new IntegracaoCompreFacil.ReservaCompreFacil();
            try
            {
                // An empty integrator name defaults to "Portal".
                if (string.IsNullOrEmpty(param.Integrador))
                    param.Integrador = "Portal";
                cws.addWhere("dsws", param.Integrador);
                cws.addWhere("flativo", 1);
                cws.CarregarObj();
                if (cws.temregistro)
                {
                    // This is assigned before the request, so the caller receives it even when the
                    // portal call fails.
                    idConsultorAgencia = cws.emailconsultor;
                    RestClient restClient = new RestClient(string.Format("{0}Reserva/{1}", cws.dsurl2, localizador));
                    // A timeout of -1 means the request waits as long as the portal takes.
                    restClient.Timeout = -1;
                    RestRequest request = new RestRequest(Method.GET);
                    request.AddHeader("Authorization", token.token_type + " " + token.token);
                    request.AddParameter("text/plain", (object)"", ParameterType.RequestBody);
                    IRestResponse response = restClient.Execute(request);
                    ComissaoCategoriaExterna = cws.idCategoriaComissaoExterno;
                    ComissaoCategoria = cws.idCategoriaComissao;
                    // A 200 response whose body contains "message:" counts as a failure. It falls
                    // to the non-401 branch and raises a portal error.
                    if (response.StatusCode == HttpStatusCode.OK && response.Content.IndexOf("message:") == -1)
                    {
                        reservaCompreFacil = Newtonsoft.Json.JsonConvert.DeserializeObject<IntegracaoCompreFacil.ReservaCompreFacil>(response.Content);
                        // A null payment date becomes the current time.
                        reservaCompreFacil.DataPagamento = string.IsNullOrEmpty(reservaCompreFacil.DataPagamento.ToString()) ? new DateTime?(DateTime.Now) : reservaCompreFacil.DataPagamento;
                    }
                    else
                    {
                        // On 401 a new token is requested and the request is sent once more with it.
                        // A second failure raises a portal error.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            Token token1 = new Token(cws.trasacao);
                            try
                            {
                                token1.NovoToken(param.Integrador, ref token1);
                                cws.fechaConexao();
                            }
                            catch (Exception)
                            {
                                cws.fechaConexao();
                                throw new Exception("#Erro ao buscar Token do POrtal: " + response.Content);
                            }
                            RestRequest request1 = new RestRequest(Method.GET);
                            request1.AddHeader("Authorization", token1.token_type + " " + token1.token);
                            request1.AddParameter("text/plain", (object)"", ParameterType.RequestBody);
                            response = restClient.Execute(request1);
                            if (response.StatusCode != HttpStatusCode.OK || response.Content.IndexOf("message:") != -1)
                                throw new Exception("#Portal Retornou erro ao buscar Reserva: " + response.Content);
                            reservaCompreFacil = Newtonsoft.Json.JsonConvert.DeserializeObject<IntegracaoCompreFacil.ReservaCompreFacil>(response.Content);
                            reservaCompreFacil.DataPagamento = string.IsNullOrEmpty(reservaCompreFacil.DataPagamento.ToString()) ? new DateTime?(DateTime.Now) : reservaCompreFacil.DataPagamento;
                            return reservaCompreFacil;
                        }
                        else
                            throw new Exception("#Portal Retornou erro ao buscar Reserva: " + response.Content);
                    }
                }
                else
                    throw new Exception("#Integrador não encontrado.");
            }
            catch (Exception ex)
            {
                // Errors are reported here, not rethrown. The caller gets the empty reservation,
                // or whatever had been deserialized before the failure.
                IntegracaoCompreFacil.EnviarErro(reservaCompreFacil, ex, localizador);
            }
            finally
            {
                // This also runs after the 401 path has already closed the connection.
                cws.fechaConexao();
            }
            return reservaCompreFacil;
        }

        private static void EnviarErro(IntegracaoCompreFacil.ReservaCompreFacil reserva, Exception e, int localizador = 0)
        {
            new Email();

            // The message is prefixed with '#' and reported as BadRequest.
            Utils.OnException(reserva, "#" + e.Message, HttpStatusCode.BadRequest, true);
        }

        private static void CalcularComissaoOver(VendaItensEmissivo _items, decimal over, string operador)
        {
            // The over fields are zeroed before the early return. With over ≤ 0 they stay zero and
            // the net fares are left untouched.
            _items.NCOMISSAOOVER = 0M;
            _items.NPEROVER = 0M;
            _items.NCOMISSAOOVERMO = 0M;
            if (over <= 0M)
                return;
            _items.NCOMISSAOOVER = _items.IDMOEDA == 1 ? over : Math.Round(funcoes.calculacambio(operador, over, _items.NCAMBIOFORNECEDOR, 3), 2);

            // The over percentage is taken on the full fare when NTAXADU is positive, otherwise on
            // the fare less the normal commission. For example, fare 1000, normal commission 100,
            // no DU and over 45 give 45 / 900 = 0.0500, stored as 5.00. A zero denominator yields
            // 0 rather than a division error.
            decimal denominador = (_items.NTAXADU > 0.000M) ? _items.NTARIFA : (_items.NTARIFA - _items.NCOMISSAONORMAL);
            _items.NPEROVER = denominador == 0.0M ? 0.0M : Math.Round(_items.NCOMISSAOOVER / denominador, 4) * 100M;
            _items.NCOMISSAOOVERMO = _items.NCOMISSAOOVER;
            // NTARIFANET is reduced in place, so this must run only once per item. A second call
            // subtracts the over again.
            _items.NTARIFANET = _items.NTARIFANET - _items.NCOMISSAOOVER;
            _items.NTARIFANETMO = _items.IDMOEDA == 1 ? _items.NTARIFANET : Math.Round(funcoes.calculacambioinverso(operador, _items.NTARIFANET, _items.NCAMBIOFORNECEDOR, 3), 2);
        }


        private static decimal CalcularPercentualTermometro(IntegracaoCompreFacil.ReservaCompreFacil reserva, decimal valorTotalDoItem)
        {
            // This returns the item's share of the total with interest, excluding over and
            // JurosTaxas.juros. For example, 250 over 1000 gives 0.2500. A zero base throws
            // DivideByZeroException.
            decimal baseTermometro = Convert.ToDecimal(reserva.ValorTotalComJuros - reserva.ValorOver - JurosTaxas.juros);
            return Math.Round(valorTotalDoItem / baseTermometro, 4);
        }

        private static void CalcularDescontoPromocional(IntegracaoCompreFacil.ReservaCompreFacil reserva)
        {
            descontoPromocional = 0M;
            // The calculation runs only when the first discount entry is positive. The rate itself
            // uses reserva.ValorDesconto.
            if (reserva.Descontos.Count <= 0 || reserva.Descontos[0].ValorDesconto <= 0.0)
                return;
            double totalTaxasAereo = reserva.Aereos.SelectMany(x => x.PaxesTarifa, (x, y) => new { x, y }).Sum(par =>
            {
                return par.y.ValorTaxa * par.y.QtdPax;
            });
            double valorDesconto = reserva.ValorDesconto;
            // Air taxes (ValorTaxa × QtdPax per fare) are kept out of the base. For example, total
            // 1100, taxes 100 and discount 50 give 0.0500. A zero base yields an infinite double,
            // which Convert.ToDecimal rejects with OverflowException.
            double dividendo = reserva.ValorTotal - totalTaxasAereo;
            descontoPromocional = Convert.ToDecimal(Math.Round(valorDesconto / dividendo, 4));
        }

        public static List<Dictionary<string, string>> BuscarReservaPorPeriodo(IntegracaoCompreFacil.ParametrosManuais parametros, ref Token token)
        {
        string str1 = "";
            IntegracaoCompreFacil.StatusCode = HttpStatusCode.OK;
            IntegracaoCompreFacil.Menssagem = "";
            IntegracaoCompreFacil.Venda = 0;
            string queryString = "";
            // A positive reservation id takes priority, and the date range is sent empty.
            if (!string.IsNullOrEmpty(parametros.Reserva.ToString()) && parametros.Reserva > 0)
            {
                queryString = string.Format("?ReservaId={0}&DataInicial=&DataFinal=", parametros.Reserva);
            }
            else
            {
                // Without an id both dates are required; they are sent as yyyy-MM-dd.
                if (string.IsNullOrEmpty(parametros.DataInicial.ToString()) || string.IsNullOrEmpty(parametros.DataFinal.ToString()))
                    throw new Exception(string.Format("#Falta parametros para busca da reserva, código: {0}", HttpStatusCode.BadRequest));

                queryString = "?ReservaId=&DataInicial=" + parametros.DataInicial.ToString("yyyy-MM-dd") + "&DataFinal=" + parametros.DataFinal.ToString("yyyy-MM-dd");
            }
            if (string.IsNullOrEmpty(parametros.Integrador))
                parametros.Integrador = "Portal";
            cWS cws;
            // The object is disposed here, and only fields already loaded are read afterwards.
            using (cws = new cWS())
            {
                cws.addWhere("dsws", parametros.Integrador);
                cws.addWhere("flativo", 1);
                cws.CarregarObj();
            }
            // These ServicePointManager settings are process-wide and affect every later HTTP
            // connection.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            RestClient restClient = new RestClient(cws.dsurl2 + "reservas/reservasporperiodo/" + queryString);
            restClient.Timeout = -1;
            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", token.token_type + " " + token.token);
            request.AddParameter("text/plain", (object)"", ParameterType.RequestBody);
            IRestResponse irestResponse = restClient.Execute(request);
            
            if (!irestResponse.IsSuccessful)
            {
                IntegracaoCompreFacil.Menssagem = string.Format("#Erro: Portal de Vendas não disponibilizou a venda para Importação, código: {0} -###- Excep {1} -###- ErrMsg{2}  -###- RespStatus {3} -###- Content {4}", irestResponse.StatusCode, irestResponse.ErrorException, irestResponse.ErrorMessage, irestResponse.ResponseStatus, irestResponse.Content);
                throw new Exception(IntegracaoCompreFacil.Menssagem);
            }
           
                List <IntegracaoCompreFacil.Reservas> reservaSourceList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<IntegracaoCompreFacil.Reservas>>(irestResponse.Content);

                if (!reservaSourceList.Any())
                {
                IntegracaoCompreFacil.Menssagem = string.Format("#Reserva: {0} não disponibilizada pelo Portal. código: {1}", parametros.Reserva, HttpStatusCode.BadRequest);
                throw new Exception(IntegracaoCompreFacil.Menssagem);
            }
            string reservasSql = "";
            // Automatic import sends a batch of inserts into #temp_reservas, one per returned id.
            // Manual import passes only the first id.
            if (parametros.TipoImportacao == "Importação Automática")
            {
                foreach (IntegracaoCompreFacil.Reservas reservas in reservaSourceList)
                    reservasSql += string.Format("insert into #temp_reservas (reserva) values ({0}); ", reservas.Id);
            }
            else
                reservasSql = reservaSourceList[0].Id.ToString();
            cVendaItensEmissivo vendaItensEmissivo = new cVendaItensEmissivo();
            List<Dictionary<string, string>> reservasNaoImportadas;
            try
            {
                reservasNaoImportadas = vendaItensEmissivo.SelecionarReservasNaoImportadas(reservasSql, parametros.TipoImportacao);
            }
            catch (Exception ex)
            {
                Utils.GravarErro(string.Format("Erro ao tentar inserir -  Reserva: {0} - {1} - {2}", str1, ex.Message, ex.InnerException));
                IntegracaoCompreFacil.Menssagem = string.Format("#{0} - {1}", ex.Message, HttpStatusCode.BadRequest);
                throw new Exception(IntegracaoCompreFacil.Menssagem);
            }
            finally
            {
                // The list of an automatic import is written to a temporary table, in a
                // transaction that ends here with the connection.
                vendaItensEmissivo.fechaConexao();
            }
            // The company title comes from the "titulosistema" parameter and is empty when that
            // parameter is absent.
            using (cParametros cparametros = new cParametros())
            {
                cparametros.addWhere("nmparametro", "titulosistema");
                cparametros.CarregarObj();
                parametros.Empresa = cparametros.temregistro ? cparametros.vlparametro : "";
            }

            // An automatic run with nothing left to import is reported as an error, not as an
            // empty result.
            if (reservasNaoImportadas.Count == 0 && parametros.TipoImportacao == "Importação Automática")
            {
                IntegracaoCompreFacil.Menssagem = string.Format("#Não tem reservas para importar {0}", HttpStatusCode.BadRequest);
                throw new Exception(IntegracaoCompreFacil.Menssagem);
            }
            // Situacao "0" or "1" means the reservation already belongs to a sale. The type string
            // must match exactly, including its trailing space.
            if (reservasNaoImportadas.Count > 0 && (reservasNaoImportadas[0]["situacao"] == "0" || reservasNaoImportadas[0]["situacao"] == "1") && parametros.TipoImportacao == "IMP.MANUAL ")
            {
                IntegracaoCompreFacil.Menssagem = string.Format("#Reserva Importada para venda {0} - {1}", reservasNaoImportadas[0]["venda"], HttpStatusCode.BadRequest);
                throw new Exception(IntegracaoCompreFacil.Menssagem);
            }
            return reservasNaoImportadas;
        }
        private static decimal CalcularValorAgencia(decimal valor, decimal percentual, string tipo = "")
        {
            decimal resultado;
            // "quartoNet" returns the value less the percentage; any other type returns the
            // percentage amount. For example, 200 and 10 give 180.00 and 20.00.
            if (tipo == "quartoNet")
            {
                resultado = valor - valor * percentual / 100M;
            }
            else
            {
                resultado = valor * percentual / 100M;
            }
            return Math.Round(resultado, 2);
            
        }
    }
}
