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

        /// <summary>
        /// A value written with either decimal separator ("12.5" or "12,5") as a decimal; a number
        /// is taken as it is.
        /// </summary>
        public static decimal PontoPorVirgula(object valor)
        {
            if (valor is decimal)
                return (decimal)valor;
            string texto = Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture).Trim().Replace(",", ".");
            return decimal.Parse(texto, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The back office's records that an integrator's code stands for (table Integrador: dsChave
        /// such as "clientenaolocalizado" or a payment method): each row with "onasys" (the back
        /// office's id) and "agrupamento" (the payment grouping, "" when none). somenteAtivos leaves
        /// out the rows that are not active.
        /// </summary>
        public static System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> BuscarDadosIntegrador(string chave, bool somenteAtivos = true)
        {
            using (cGeradorSql integrador = new cGeradorSql("Integrador"))
            {
                return integrador.executaQuerySqlList("SELECT onasys, agrupamento FROM Integrador WHERE dsChave = @chave" +
                    (somenteAtivos ? " AND flativo = 1" : "") + " ORDER BY idIntegrador", true,
                    new System.Data.SqlClient.SqlParameter("@chave", chave ?? ""));
            }
        }

        /// <summary>
        /// The operator ("onasys") and payment grouping ("agrupamento") of a payment method or card
        /// brand, from its active Integrador row; empty when there is none.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> BuscarTipoPagamento(string tipo)
        {
            var linhas = BuscarDadosIntegrador(tipo, true);
            return linhas.Count > 0 ? linhas[0] : new System.Collections.Generic.Dictionary<string, string>();
        }

        /// <summary>
        /// A CPF or CNPJ with its first and last digits hidden ("***.456.789-**",
        /// "**.345.678/0001-**"); any other text keeps only its last 3 characters.
        /// </summary>
        public static string MascararDocumento(string documento)
        {
            string d = new string((documento ?? "").Where(char.IsDigit).ToArray());
            if (d.Length == 11)
                return $"***.{d.Substring(3, 3)}.{d.Substring(6, 3)}-**";
            if (d.Length == 14)
                return $"**.{d.Substring(2, 3)}.{d.Substring(5, 3)}/{d.Substring(8, 4)}-**";
            string texto = documento ?? "";
            return texto.Length <= 3 ? texto : new string('*', texto.Length - 3) + texto.Substring(texto.Length - 3);
        }
    }
}
