using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class Room
        {
            /// <summary>
            /// Only these two keys bind; Newtonsoft ignores the other JSON keys by default.
            /// </summary>
            public string id { get; set; }
            public string roomTypeDescription { get; set; }
        }
    }
}
