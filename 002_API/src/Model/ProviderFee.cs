using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class ProviderFee
        {
            /// <summary>
            /// Amount binds as 0 when absent and only means something with its currency.
            /// </summary>
            public double amount { get; set; }
            public string currency { get; set; }
        }
    }
}
