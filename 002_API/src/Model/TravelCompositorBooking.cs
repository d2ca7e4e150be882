using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class TravelCompositorBooking
        {
            public AuditData auditData { get; set; }
            public string id { get; set; }
            public string bookingReference { get; set; }
            public string customBookingReference { get; set; }
            public string status { get; set; }
            public string tripType { get; set; }
            public List<object> countryTaxes { get; set; }
            public int nightsCount { get; set; }
            public int destinationCount { get; set; }
            /// <summary>
            /// These DateTime fields make Newtonsoft throw on a JSON null, and hold
            /// DateTime.MinValue when the key is absent.
            /// </summary>
            public DateTime creationDate { get; set; }
            public DateTime lastUpdateDate { get; set; }
            public DateTime startDate { get; set; }
            /// <summary>
            /// Unlike startDate, endDate stays a string and is not parsed on read.
            /// </summary>
            public string endDate { get; set; }
            /// <summary>
            /// Passenger counts bind as 0 when omitted.
            /// </summary>
            public int adultCount { get; set; }
            public int childCount { get; set; }
            public int infantCount { get; set; }
            public ContactPerson contactPerson { get; set; }
            public User user { get; set; }
            public FromIdeaSharedByUser fromIdeaSharedByUser { get; set; }
            public List<CancellationPolicy> cancellationPolicies { get; set; }
            public Payment payment { get; set; }
            public List<object> manualPayments { get; set; }
            public string notes { get; set; }
            public List<Historical> historical { get; set; }
            public InvoiceInfo invoiceInfo { get; set; }
            public string language { get; set; }
            public string salesChannel { get; set; }
            public List<object> pdfs { get; set; }
            public string ideaUrl { get; set; }
            public string voucherUrl { get; set; }
            public List<object> themesAssociated { get; set; }
            public string webSessionId { get; set; }
            public SourceMarket sourceMarket { get; set; }
            public EmergencyContact emergencyContact { get; set; }
            /// <summary>
            /// Booking-level price breakdown; each service entry carries its own breakdown as well.
            /// </summary>
            public Pricebreakdown pricebreakdown { get; set; }
            public List<Distribution> distribution { get; set; }
            /// <summary>
            /// Service lists are null rather than empty when the JSON omits them, so check before
            /// iterating.
            /// </summary>
            public List<Hotelservice> hotelservice { get; set; }
            public List<Transportservice> transportservice { get; set; }
            public List<Ticketservice> ticketservice { get; set; }
            public List<object> insuranceservice { get; set; }
            public List<Transferservice> transferservice { get; set; }
            public List<object> carservice { get; set; }
            public ManualServices manualServices { get; set; }
            public List<object> closedtourservice { get; set; }
            public List<object> cruiseservice { get; set; }
            public List<object> itemservice { get; set; }
            public List<object> invoices { get; set; }
            public List<object> clientrequest { get; set; }
            /// <summary>
            /// Property names must match the JSON keys; renaming one without a JsonProperty
            /// attribute stops it binding.
            /// </summary>
            public List<string> error { get; set; }
        }

    }
}
