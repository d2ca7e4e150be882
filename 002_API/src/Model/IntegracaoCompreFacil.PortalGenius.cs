using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;


namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        /// <summary>
        /// Returns 0 when no supplier matches the date, and uses only the first row when several
        /// do.
        /// </summary>
        private static int BuscaFornecedorPorIdServico(int idServico, string dtValidade)
        {
            int fornecedor = 0;
            cTarifaServicos obj = new cTarifaServicos();
            List<Dictionary<string, dynamic>> lista = obj.buscaFornecedorPorIDServico(idServico, dtValidade);
            if (lista.Count == 0)
            {
                fornecedor = 0;
            }
            else
            {
                fornecedor = lista[0]["fornecedor"];
            }
            return fornecedor;
        }

        public static string BuscarJsonPortalGenius(Controller.Parametros parametros)
        {
            string resultadoJSon = "";
            var consulta = "";
            using (var obj = new cWS())
            {
                obj.addWhere("dsws", parametros.Integrador);
                obj.addWhere("flativo", 1);
                obj.CarregarObj();
                if (!obj.temregistro)
                {
                    throw new Exception("#Integrador " + parametros.Integrador + " não foi localizado.");
                }
                // No separator is added, so dsurl2 must already end with "/".
                consulta = obj.dsurl2 + "Reserva/" + parametros.Localizador;
                Token token = new Token(obj.trasacao);
                // The token is passed by ref, so the instance whose fields build the Authorization
                // header is whatever ValidarToken leaves.
                token.ValidarToken(parametros.Integrador, ref token);
                var responseBackData = GetRequest(parametros.Integrador, "", consulta, token);
                if (responseBackData.StatusCode != HttpStatusCode.OK)
                {
                    Utils.GravarErro("Retorno info travel " + responseBackData.Content);
                    throw new Exception("#Portal retornou com erro.");
                }
                resultadoJSon = responseBackData.Content;
            }
            return resultadoJSon;
        }
        
        public static IRestResponse GetRequest(string integrador, string parametros, string url, Token tokens)
        {
            // These ServicePointManager settings are process-wide and affect every later HTTP call
            // in the app domain.
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            var client = new RestClient(url);
            // In RestSharp a timeout of -1 means no limit, so a portal that never answers holds
            // this thread indefinitely.
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            if (!string.IsNullOrEmpty(parametros))
            {
                request.AddParameter("application/json", parametros, ParameterType.RequestBody);
            }
            request.AddHeader("Accept", "*/*");
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Access-Control-Allow-Methods", "get");
            request.AddHeader("Authorization", tokens.token_type + " " + tokens.token);
            IRestResponse response = client.Execute(request);
            // Only a 200 whose body lacks "message:" is returned; any other response throws with
            // the raw body, so callers never receive a failed response.
            if (response.StatusCode == HttpStatusCode.OK && response.Content.IndexOf("message:") == -1)
            {
                return response;
            }
            else
            {
                throw new Exception("#Erro ao buscar Token do Portal: " + response.Content);
            }
        }
    }
}
