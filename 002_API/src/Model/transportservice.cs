using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class Transportservice
        {
            public string id { get; set; }
            public string bookingReference { get; set; }
            public string provider { get; set; }
            public string providerDescription { get; set; }
            public int providerConfigurationId { get; set; }
            public string priceType { get; set; }
            /// <summary>
            /// DateTime fields throw on a JSON null and hold MinValue when absent.
            /// </summary>
            public DateTime startDate { get; set; }
            public DateTime endDate { get; set; }
            public DateTime lastUpdateDate { get; set; }
            public string status { get; set; }
            public string confirmationErrorCause { get; set; }
            public bool reav { get; set; }
            public string country { get; set; }
            public List<object> amendments { get; set; }
            public string providerBookingReference { get; set; }
            public string departureAirport { get; set; }
            public string arrivalAirport { get; set; }
            /// <summary>
            /// onewayPrice binds as false when the JSON omits it.
            /// </summary>
            public bool onewayPrice { get; set; }
            public string includedBaggage { get; set; }
            public List<object> remarks { get; set; }
            public Pricebreakdown pricebreakdown { get; set; }
            public List<CancelPolicy> cancelPolicy { get; set; }
            /// <summary>
            /// Flight legs keep the JSON array order; the list is null when the key is absent.
            /// </summary>
            public List<Segment> segment { get; set; }
            public List<object> baggage { get; set; }
        }
    }
}
