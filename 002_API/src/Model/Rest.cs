/*
 * Sends GET calls to integrator APIs and keeps one access token per integrator in the Token table,
 * renewing it when needed. ValidarToken loads the integrator's row; when none exists or its
 * validade has passed, NovoToken reads the active web-service settings and builds a login POST in
 * that integrator's format. PegarToken then runs the POST, stores the new token and updates or
 * inserts the row. GetRequest takes a filled Token and puts it in the header the integrator
 * expects.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using static API.Model.Token;

namespace API.Model
{
    public class Rest
    {
        public static IRestResponse GetRequest(string integrador, string parametros, string url, Token tokens)
        {
            // ServicePointManager settings are process-wide, so they apply to every later
            // connection in the process, not only this request.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var client = new RestClient(url);

            client.Timeout = -1;
            var request = new RestRequest(Method.GET);

            // A JSON body goes on the GET only when parametros has text; null or empty sends none.
            if (!string.IsNullOrEmpty(parametros))
            {
                request.AddParameter("application/json", parametros, ParameterType.RequestBody);
            }


            request.AddHeader("Accept", "*/*");
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Access-Control-Allow-Methods", "get");
            // Travel Compositor takes the bare token in "auth-token", and its stored token_type is
            // empty. Every other integrator gets an "Authorization" header built as type, a space,
            // then token, for example "bearer abc".
            if (integrador == "Travel Compositor")
            {
                request.AddHeader("auth-token", tokens.token);
            }
            else
            {
                request.AddHeader("Authorization", tokens.token_type + " " + tokens.token);
            }

            IRestResponse response = client.Execute(request);
            return response;
        }

        /// <summary>
        /// Same GET as GetRequest, with no body and no authorization header.
        /// </summary>
        public static IRestResponse GetRequestAfiliados(string url)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var client = new RestClient(url);

            client.Timeout = -1;
            var request = new RestRequest(Method.GET);

            request.AddHeader("Accept", "*/*");
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Access-Control-Allow-Methods", "get");

            IRestResponse response = client.Execute(request);
            return response;
        }
    }

    public class Token : Seguranca.cGeradorSql
    {
        public Token() : base("Token") { }


        /// <summary>
        /// Joins the caller's transaction and its connection so token reads and writes belong to
        /// that work. A null transaction leaves the base defaults.
        /// </summary>
        public Token(System.Data.SqlClient.SqlTransaction ttransacao) : base("Token")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Seguranca.Atributo(IsPk = true)]
        public int idToken { get; set; }
        public DateTime criado { get; set; }
        /// <summary>
        /// Lifetime in seconds from the token response. validade is criado plus this value, so 3600
        /// from 10:00:00 gives 11:00:00.
        /// </summary>
        public int expira_em { get; set; }
        public string integrador { get; set; }
        public string token { get; set; }
        public string token_type { get; set; }
        public DateTime validade { get; set; }
        /// <summary>
        /// StatusCode and Erro are set on this instance when ValidarToken fails.
        /// </summary>
        public string StatusCode { get; set; }
        public string Erro { get; set; }

        /// <summary>
        /// tokens is filtered by integrator and loaded; a missing row or a validade earlier than
        /// now triggers NovoToken, which refreshes the same object in place. On success the
        /// transaction is closed. On any exception, this instance records BadRequest and the
        /// message, the transaction is cancelled and the exception is rethrown.
        /// </summary>
        public void ValidarToken(string integrador, ref Token tokens)
        {
            try
            {
                tokens.addWhere("integrador", integrador);
                tokens.CarregarObj();
                if (!tokens.temregistro || tokens.validade < DateTime.Now)
                {
                    NovoToken(integrador, ref tokens);
                }

                tokens.fechaTransacao();
            }
            catch (Exception e)
            {
                this.StatusCode = System.Net.HttpStatusCode.BadRequest.ToString();
                this.Erro = e.Message;
                tokens.cancelaTransacao();
                throw;
            }
        }

        /// <summary>
        /// Reads the active (flativo 1) web-service row whose dsws equals the integrator, and
        /// builds the login POST from its URL, user, password, client_id and codintegrador.
        /// </summary>
        public void NovoToken(string integrador, ref Token tokens)
        {
            Seguranca.cWS ws;
            string json = "";
            using (ws = new Seguranca.cWS())
            {
                ws.addWhere("dsws", integrador);
                ws.addWhere("flativo", "1");
                ws.CarregarObj();
            }

            var restClient = new RestClient(ws.dsurl);

            var restRequest = new RestRequest(Method.POST);
            // The Portal integrators use a form-encoded password grant with username, password and
            // client_id.
            if (integrador == "Portal" || integrador == "Portal Genius" || integrador == "FRT Onasys" || integrador == "Portal PY" || integrador == "Portal BR")
            {
                restRequest.AddParameter("username", ws.dsuser); 
                restRequest.AddParameter("password", ws.dssenha);
                restRequest.AddParameter("grant_type", "password");
                restRequest.AddParameter("client_id", ws.client_id);
                restRequest.AddHeader("ContentType", "application/x-www-form-urlencoded");
            }
            else if (integrador == "InfoTravel")
            {
                // InfoTravel takes a JSON body with username, password, client, and codintegrador
                // as agency.
                restRequest.AddHeader("Content-type", "application/json");

                json = "{\r\n                            \n    \"username\": \"" + ws.dsuser + "\",\r\n                            \n    \"password\": \"" + ws.dssenha + "\",\r\n                            \n    \"client\": \"" + ws.client_id + "\",\r\n                            \n    \"agency\": \"" + ws.codintegrador + "\"\r\n                            \n}";

                restRequest.AddParameter("application/json", json, ParameterType.RequestBody);

            }
            else if (integrador == "Travel Compositor")
            {
                // Travel Compositor takes JSON with username, password, and codintegrador as
                // micrositeId.
                restRequest.AddHeader("Content-type", "application/json");

                json = @"{""username"":    """ + ws.dsuser + @""",
	                             ""password"":    """ + ws.dssenha + @""",
	                             ""micrositeId"": """ + ws.codintegrador + @"""
	                           }";


                restRequest.AddParameter("application/json", json, ParameterType.RequestBody);
            }
            else
            {
                // Any other integrator name fails here, before a request is sent.
                throw new Exception("Integrador " + integrador + " não encontrado.");
            }

            PegarToken(tokens, integrador, restRequest, ws, restClient);
        }

        /// <summary>
        /// Executes the login request and, on success, maps that integrator's response shape onto
        /// tokens.
        /// </summary>
        private static void PegarToken(Token tokens, string integrador, RestRequest Request, Seguranca.cWS ws, RestClient Client)
        {
            Request.AddHeader("Accept", "application/json");
            var response = Client.Execute(Request);

            if (response.IsSuccessful)
            {
                if (integrador == "InfoTravel")
                {
                    TokenInfoTravel TokenInfo = JsonConvert.DeserializeObject<TokenInfoTravel>(response.Content);

                    tokens.AllClean();
                    tokens.integrador = integrador;
                    tokens.criado = DateTime.Now;
                    tokens.expira_em = TokenInfo.expire_seconds;
                    tokens.validade = tokens.criado.AddSeconds((double)tokens.expira_em);
                    tokens.token_type = TokenInfo.type;
                    tokens.token = TokenInfo.accessToken;
                }
                else if (integrador == "Travel Compositor")
                {
                    TokenTravelCompositor TokenInfo = JsonConvert.DeserializeObject<TokenTravelCompositor>(response.Content);

                    tokens.AllClean();
                    tokens.integrador = integrador;
                    tokens.criado = DateTime.Now;
                    tokens.expira_em = TokenInfo.expirationInSeconds;
                    tokens.validade = tokens.criado.AddSeconds((double)TokenInfo.expirationInSeconds);
                    tokens.token_type = "";
                    tokens.token = TokenInfo.token;
                }
                else
                {
                    // For the Portal integrators, token_type is stored as "bearer" whatever the
                    // response carries.
                    NewToken newToken = JsonConvert.DeserializeObject<NewToken>(response.Content);

                    tokens.AllClean();
                    tokens.criado = System.DateTime.Now;
                    tokens.integrador = integrador;
                    tokens.token_type = "bearer";
                    tokens.expira_em = newToken.expires_in;
                    tokens.validade = tokens.criado.AddSeconds((double)tokens.expira_em);
                    tokens.token = newToken.access_token;
                }

                // temregistro decides whether the integrator's existing row is updated or a new
                // row is inserted.
                if (tokens.temregistro)
                {
                    tokens.addWhere("integrador", integrador);
                    tokens.UpdateObj();
                }
                else
                {
                    tokens.InsertObj();
                }
            }
            else
            {
                // A failed call throws with the response body in the message and RestSharp's
                // ErrorMessage as the inner exception, so nothing is stored.
                throw new Exception("Erro ao buscar o token - Integrador: " + integrador + "  - " + response.Content, new Exception(response.ErrorMessage)); 
            }
        }

        /// <summary>
        /// Property names match the JSON fields of each integrator's token response, which Json.NET
        /// maps by name: InfoTravel here, Portal in NewToken and Travel Compositor below.
        /// </summary>
        public class TokenInfoTravel
        {
            public string accessToken { get; set; }
            public string type { get; set; }
            public int expire_seconds { get; set; }
        }

        public class NewToken
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int expires_in { get; set; }
        }

        public class TokenTravelCompositor
        {
            public string token { get; set; }
            public int expirationInSeconds { get; set; }
        }
    }
}
