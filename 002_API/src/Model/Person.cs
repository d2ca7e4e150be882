using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class Person
        {
            public string id { get; set; }
            public string name { get; set; }
            public string lastName { get; set; }
            /// <summary>
            /// requestedAge binds as 0 when absent, so it cannot be told apart from a real age of
            /// 0.
            /// </summary>
            public int requestedAge { get; set; }
            /// <summary>
            /// Birth date and passport expiry stay as strings; parse them before comparing.
            /// </summary>
            public string birthDate { get; set; }
            public string documentNumber { get; set; }
            public string courtesyTitle { get; set; }
            public string documentType { get; set; }
            public string email { get; set; }
            public string phoneCountryCode { get; set; }
            public string phone { get; set; }
            public string country { get; set; }
            public string countryId { get; set; }
            public string passportExpirationDate { get; set; }
        }
    }
}
