using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class Ticketservice
        {
            public string id { get; set; }
            public string bookingReference { get; set; }
            public string provider { get; set; }
            public string providerDescription { get; set; }
            public int providerConfigurationId { get; set; }
            public string priceType { get; set; }
            public DateTime startDate { get; set; }
            public DateTime endDate { get; set; }
            public string status { get; set; }
            public bool reav { get; set; }
            public string country { get; set; }
            public List<object> amendments { get; set; }
            public string ticketName { get; set; }
            /// <summary>
            /// modalitytName must keep this exact spelling to bind the JSON key of the same name.
            /// </summary>
            public string modalitytName { get; set; }
            public string ticketModality { get; set; }
            public string ticketType { get; set; }
            public string ticketId { get; set; }
            public string duration { get; set; }
            public string meetingPoint { get; set; }
            public List<string> included { get; set; }
            public string description { get; set; }
            public string destination { get; set; }
            public List<string> remarks { get; set; }
            public string voucherUrl { get; set; }
            public string providerCode { get; set; }
            /// <summary>
            /// eventDate and eventTime stay separate strings, while startDate and endDate are
            /// parsed DateTime values.
            /// </summary>
            public string eventDate { get; set; }
            public string eventTime { get; set; }
            /// <summary>
            /// A null list means the JSON omitted prices; an empty one means none were sent.
            /// </summary>
            public List<Price> prices { get; set; }
            public string eventLanguage { get; set; }
            /// <summary>
            /// Per-ticket price breakdown, separate from the booking-level one.
            /// </summary>
            public Pricebreakdown pricebreakdown { get; set; }
            public List<CancelPolicy> cancelPolicy { get; set; }
            public string providerBookingReference { get; set; }
        }
    }
}
