using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class ProviderNetPrice
        {
            /// <summary>
            /// Carries its own currency, which may differ from other price parts.
            /// </summary>
            public double amount { get; set; }
            public string currency { get; set; }
        }
    }
}
