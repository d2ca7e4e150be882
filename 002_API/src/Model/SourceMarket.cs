using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class SourceMarket
        {
            /// <summary>
            /// id is a string, so compare it as text, not as a number.
            /// </summary>
            public string id { get; set; }
            public string name { get; set; }
        }
    }
}
