using System;
using System.Linq;

namespace Seguranca
{
    /// <summary>Static helpers shared by the data classes and the API.</summary>
    public static class funcoes
    {
        /// <summary>
        /// The whole intervals from inicio to fim (negative when fim is earlier): 'd' days (of the
        /// dates, the hours left aside), 'm' months, 'y' years, 'h' hours, 'n' minutes, 's' seconds.
        /// </summary>
        public static int dateDiff(char intervalo, DateTime inicio, DateTime fim)
        {
            switch (char.ToLowerInvariant(intervalo))
            {
                case 'y': return fim.Year - inicio.Year;
                case 'm': return (fim.Year - inicio.Year) * 12 + fim.Month - inicio.Month;
                case 'h': return (int)(fim - inicio).TotalHours;
                case 'n': return (int)(fim - inicio).TotalMinutes;
                case 's': return (int)(fim - inicio).TotalSeconds;
                default: return (int)(fim.Date - inicio.Date).TotalDays;
            }
        }

        /// <summary>The days between two dates (of the dates, the hours left aside): 10th to 13th gives 3.</summary>
        public static int PegarIntervaloDeDias(DateTime inicio, DateTime fim)
        {
            return dateDiff('d', inicio, fim);
        }

        /// <summary>The age in whole years, today, of someone born on nascimento.</summary>
        public static int calculaIdade(this DateTime nascimento)
        {
            DateTime hoje = DateTime.Today;
            int idade = hoje.Year - nascimento.Year;
            if (nascimento.Date > hoje.AddYears(-idade))
                idade--;
            return idade;
        }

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

        /// <summary>
        /// Undoes calculacambio with the same operator: "/" multiplies by cambio, any other divides
        /// by it (a zero rate leaves the value as it is); rounded to casas places.
        /// </summary>
        public static decimal calculacambioinverso(string operador, decimal valor, decimal cambio, int casas = 2)
        {
            decimal resultado;
            if ((operador ?? "").Trim() == "/")
                resultado = valor * cambio;
            else
                resultado = cambio == 0 ? valor : valor / cambio;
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

        /// <summary>A list (or any object) as JSON; formatado indents it.</summary>
        public static string List2Json(object lista, bool formatado = false)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(lista, formatado ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// A value per unit: operador "/" divides valor by quantidade and, when noites is more than
        /// 0, by noites too (a zero quantidade gives 0); "*" multiplies by them; any other operator
        /// leaves valor as it is. Rounded to casas places.
        /// </summary>
        public static decimal CalcularValorItem(string operador, decimal valor, decimal quantidade, decimal noites = 0, int casas = 2)
        {
            decimal fator = quantidade * (noites > 0 ? noites : 1);
            decimal resultado;
            switch ((operador ?? "").Trim())
            {
                case "/": resultado = fator == 0 ? 0 : valor / fator; break;
                case "*": resultado = valor * fator; break;
                default: resultado = valor; break;
            }
            return Math.Round(resultado, casas);
        }

        /// <summary>
        /// The text without what the flags name: acentos turns accented letters into plain ones
        /// (and drops other marks), pontuacao drops punctuation (. , - / : ; etc.), simbolos drops
        /// other symbols, espacos drops spaces, numeros drops digits, letras drops letters. Null
        /// gives "".
        /// </summary>
        public static string RemoveCaracterEspeciais(string texto, bool acentos, bool pontuacao, bool simbolos, bool espacos = false, bool numeros = false, bool letras = false)
        {
            if (string.IsNullOrEmpty(texto))
                return "";
            string resultado = texto;
            if (acentos)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char c in resultado.Normalize(System.Text.NormalizationForm.FormD))
                    if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                        sb.Append(c);
                resultado = sb.ToString().Normalize(System.Text.NormalizationForm.FormC);
            }
            return new string(resultado.Where(c =>
                !(pontuacao && char.IsPunctuation(c)) &&
                !(simbolos && (char.IsSymbol(c) || (!char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c) && !char.IsPunctuation(c)))) &&
                !(espacos && char.IsWhiteSpace(c)) &&
                !(numeros && char.IsDigit(c)) &&
                !(letras && char.IsLetter(c))).ToArray());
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
