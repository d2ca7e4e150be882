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
    }
}
