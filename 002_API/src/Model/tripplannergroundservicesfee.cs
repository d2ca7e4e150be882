using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class TripplannerGroundServicesFee
        {
            /// <summary>
            /// amount is double; perPassenger binds as false when omitted.
            /// </summary>
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }
    }
}
