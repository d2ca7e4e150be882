using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class Tarifas
        {
            /// <summary>
            /// Decimal fields bind as 0 when absent.
            /// </summary>
            public decimal valor { get; set; }
            /// <summary>
            /// moeda and moedaMO hold object values, so cast each value read.
            /// </summary>
            public Dictionary<string, object> moeda { get; set; }
            public decimal valorMO { get; set; }
            public Dictionary<string, object> moedaMO { get; set; }
            public decimal cambio { get; set; }
        }
    }
}
