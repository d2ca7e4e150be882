using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json.Linq;

namespace Seguranca
{
    public class PagamentoNota
    {
        /// <summary>
        /// Static, so one running total is shared by the whole application domain.
        /// </summary>
        public static decimal valorTotalPagtoNota { get; set; }
    }
}
