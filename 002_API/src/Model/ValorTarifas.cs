using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class ValorTarifas
        {
            public Tarifas tarifa { get; set; }
            public Tarifas totalTarifa { get; set; }
            public Tarifas net { get; set; }
            public Tarifas totalNet { get; set; }
            public Tarifas operatorFee { get; set; }
            public Tarifas operatorFeePax { get; set; }
            /// <summary>
            /// cambio is decimal, while the source exchange rates are double and need an explicit
            /// conversion.
            /// </summary>
            public decimal cambio { get; set; }
        }
    }
}
