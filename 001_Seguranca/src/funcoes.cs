using System;
using System.Linq;

namespace Seguranca
{
    /// <summary>Static helpers shared by the data classes and the API.</summary>
    public static class funcoes
    {
        /// <summary>
        /// Checks the digits of a CPF (11) or CNPJ (14) found in the text; throws when there is
        /// neither or a check digit is wrong.
        /// </summary>
        public static void ValidaDocumento(string documento)
        {
            int[] d = (documento ?? "").Where(char.IsDigit).Select(c => c - '0').ToArray();
            int[] pesos;
            if (d.Length == 11)
                pesos = new[] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            else if (d.Length == 14)
                pesos = new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            else
                throw new ArgumentException("Documento inválido");
            for (int digito = d.Length - 2; digito < d.Length; digito++)
            {
                int soma = 0;
                for (int i = 0; i < digito; i++)
                    soma += d[i] * pesos[pesos.Length - digito + i];
                int resto = soma % 11;
                if (d[digito] != (resto < 2 ? 0 : 11 - resto))
                    throw new ArgumentException("Documento inválido");
            }
        }

        /// <summary>
        /// Converts valor with an exchange rate: operador "/" divides by cambio (a zero rate leaves
        /// the value as it is), any other operator ("*" or empty) multiplies; rounded to casas places.
        /// </summary>
        public static decimal calculacambio(string operador, decimal valor, decimal cambio, int casas = 2)
        {
            decimal resultado;
            if ((operador ?? "").Trim() == "/")
                resultado = cambio == 0 ? valor : valor / cambio;
            else
                resultado = valor * cambio;
            return Math.Round(resultado, casas);
        }

        /// <summary>The text without its last quantidade characters ("" when it is not longer than that).</summary>
        public static string RemoverUltimosCaracteres(string texto, int quantidade)
        {
            if (texto == null || texto.Length <= quantidade)
                return "";
            return texto.Substring(0, texto.Length - quantidade);
        }

        /// <summary>True when dataFinal is not before dataInicial.</summary>
        public static bool ValidacaoEntreDatas(DateTime dataInicial, DateTime dataFinal)
        {
            return dataFinal >= dataInicial;
        }

        /// <summary>True when the text is a date (current culture).</summary>
        public static bool ValidarData(string data)
        {
            DateTime d;
            return DateTime.TryParse(data, out d);
        }

        /// <summary>
        /// Records an error line (with date and time) in the error log, seguranca-erros.log in the
        /// temp folder; a failure to write is ignored.
        /// </summary>
        public static void GravarErro(string mensagem)
        {
            string arquivo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "seguranca-erros.log");
            try
            {
                System.IO.File.AppendAllText(arquivo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + mensagem + Environment.NewLine);
            }
            catch (Exception) { }
        }

        /// <summary>The object as JSON (Newtonsoft), leaving out null members and references back to an object already written.</summary>
        public static string Serialize(object objeto)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(objeto, new Newtonsoft.Json.JsonSerializerSettings
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore,
            });
        }

        /// <summary>
        /// Calls a payment gateway's URL with its bearer token (JSON, x-api-version 4.0), sending
        /// corpo as the JSON body when there is one; the gateway's answer.
        /// </summary>
        public static RestSharp.IRestResponse APIConsultaPagamento(string token, RestSharp.Method metodo, string uri, string corpo)
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            RestSharp.RestRequest request = new RestSharp.RestRequest(metodo);
            request.AddHeader("accept", "application/json");
            request.AddHeader("x-api-version", "4.0");
            request.AddHeader("Authorization", "Bearer " + token);
            if (!string.IsNullOrEmpty(corpo))
                request.AddJsonBody(corpo);
            return new RestSharp.RestClient(uri).Execute(request);
        }
    }
}
