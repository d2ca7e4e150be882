using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class ToPlace
        {
            /// <summary>
            /// All three fields stay raw strings; no type or code value is checked here.
            /// </summary>
            public string type { get; set; }
            public string code { get; set; }
            public string name { get; set; }
        }
    }
}
