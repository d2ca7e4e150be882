using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class Price
        {
            public string code { get; set; }
            public string name { get; set; }
            /// <summary>
            /// Quantity binds as 0 when the JSON omits it.
            /// </summary>
            public int quantity { get; set; }
            public bool canBookAlone { get; set; }
        }
    }
}
