using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class User
        {
            public string username { get; set; }
            /// <summary>
            /// microsite and Operator are strings here, unlike the Microsite and Operator types
            /// used in price parts; operator is a keyword.
            /// </summary>
            public string microsite { get; set; }
            public string Operator { get; set; }
            public string name { get; set; }
            public string surname { get; set; }
            public string email { get; set; }
            public Country country { get; set; }
            public bool active { get; set; }
            public Agency agency { get; set; }
            public bool b2c { get; set; }
            public List<object> providerConfigs { get; set; }
        }
    }
}
