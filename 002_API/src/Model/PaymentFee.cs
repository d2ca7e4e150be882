using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class PaymentFee
        {
            public Microsite microsite { get; set; }
            /// <summary>
            /// operator is a C# keyword; Newtonsoft's default case-insensitive matching still binds
            /// it.
            /// </summary>
            public Operator Operator { get; set; }
        }
    }
}
