using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class Transferservice
        {
            public string id { get; set; }
            public string bookingReference { get; set; }
            public string provider { get; set; }
            public string providerDescription { get; set; }
            public int providerConfigurationId { get; set; }
            public string priceType { get; set; }
            /// <summary>
            /// startDate and endDate throw on a JSON null and hold MinValue when absent.
            /// </summary>
            public DateTime startDate { get; set; }
            public DateTime endDate { get; set; }
            public string status { get; set; }
            public bool reav { get; set; }
            public string country { get; set; }
            public List<object> amendments { get; set; }
            public FromPlace fromPlace { get; set; }
            public ToPlace toPlace { get; set; }
            public string destinationCode { get; set; }
            public string name { get; set; }
            public string transferType { get; set; }
            public string productType { get; set; }
            public string vehicleType { get; set; }
            public List<string> remarks { get; set; }
            /// <summary>
            /// Binds as 0 when absent, which cannot be told apart from a real zero wait.
            /// </summary>
            public int maximumWaitMinutes { get; set; }
            public string telephoneAssistance { get; set; }
            public bool confirmedPickupTime { get; set; }
            public string providerTransferCode { get; set; }
            /// <summary>
            /// flightNumber is a plain string, with no link to any Segment.
            /// </summary>
            public string flightNumber { get; set; }
            /// <summary>
            /// Per-transfer price breakdown, separate from the booking-level one.
            /// </summary>
            public Pricebreakdown pricebreakdown { get; set; }
            public List<CancelPolicy> cancelPolicy { get; set; }
        }
    }
}
