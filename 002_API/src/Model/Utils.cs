using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;

namespace API.Model
{
    /// <summary>Helpers shared by the controllers and the integrations.</summary>
    public static class Utils
    {
        /// <summary>
        /// Ends the request with the status and the message as plain text.
        /// </summary>
        public static void OnException(string mensagem, HttpStatusCode status, bool showDev = true)
        {
            throw new HttpResponseException(new HttpResponseMessage(status)
            {
                Content = new StringContent(mensagem ?? "", Encoding.UTF8, "text/plain")
            });
        }

        /// <summary>The outside service's row of table ws (dssigla, active); throws when there is none.</summary>
        public static Seguranca.cWS DadosAPI(string sigla)
        {
            using (Seguranca.cWS ws = new Seguranca.cWS())
            {
                ws.addWhere("dssigla", sigla);
                ws.addWhere("flativo", 1);
                ws.CarregarObj();
                if (!ws.temregistro)
                    throw new System.Exception("Serviço " + sigla + " não cadastrado");
                return ws;
            }
        }

        /// <summary>Records the message in the error log (Seguranca.funcoes.GravarErro).</summary>
        public static void GravarErro(string mensagem)
        {
            Seguranca.funcoes.GravarErro(mensagem);
        }

        /// <summary>A debugging note (title, message and the status it came with) in the error log.</summary>
        public static void debug(string titulo, string mensagem, HttpStatusCode status)
        {
            Seguranca.funcoes.GravarErro($"{titulo}: {mensagem} ({(int)status} {status})");
        }

        /// <summary>
        /// Records the message with the data it is about (as JSON) in the error log, then ends the
        /// request as OnException does.
        /// </summary>
        public static void OnException(object dados, string mensagem, HttpStatusCode status)
        {
            Seguranca.funcoes.GravarErro(mensagem + " " + Seguranca.funcoes.Serialize(dados));
            OnException(mensagem, status);
        }

        /// <summary>
        /// As OnException(dados, mensagem, status) with status 400 (Bad Request).
        /// </summary>
        public static void OnException(object dados, string mensagem)
        {
            OnException(dados, mensagem, HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// Ends the request as OnException does; LogarErro tells whether the message and its data
        /// are recorded in the error log first.
        /// </summary>
        public static void OnException(object dados, string mensagem, HttpStatusCode status, bool LogarErro)
        {
            if (LogarErro)
                Seguranca.funcoes.GravarErro(mensagem + " " + Seguranca.funcoes.Serialize(dados));
            OnException(mensagem, status);
        }

        /// <summary>
        /// A value per passenger and night ("/": divided by pax and noites) or for all of them
        /// ("*": multiplied); a noites of 0 counts as 1. Rounded to 2 places (funcoes.CalcularValorItem).
        /// </summary>
        public static decimal CalcularValorPorPax(string operador, decimal valor, int pax, int noites)
        {
            return Seguranca.funcoes.CalcularValorItem(operador, valor, pax, noites, 2);
        }

        /// <summary>
        /// A tariff with a discount factor: operador "/" divides by fator (a zero factor leaves the
        /// value as it is), any other ("*") multiplies; rounded to 2 places.
        /// </summary>
        public static decimal CalcularDescontoItem(string operador, decimal valor, decimal fator)
        {
            return Seguranca.funcoes.calculacambio(operador, valor, fator, 2);
        }
    }
}
