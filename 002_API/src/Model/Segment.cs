using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public class Segment
        {
            public string departureAirport { get; set; }
            public string arrivalAirport { get; set; }
            public string departureAirportName { get; set; }
            public string arrivalAirportName { get; set; }
            /// <summary>
            /// Departure and arrival are parsed DateTime values; a JSON null throws on read.
            /// </summary>
            public DateTime departureDate { get; set; }
            public DateTime arrivalDate { get; set; }
            public string marketingAirlineCode { get; set; }
            public string operatingAirlineCode { get; set; }
            public string flightNumber { get; set; }
            public string cabinClass { get; set; }
            /// <summary>
            /// Binds as 0 when absent; on the same time basis, 10:00 to 12:30 gives 150 minutes.
            /// </summary>
            public int durationInMinutes { get; set; }
            public string transportType { get; set; }
            public string airlineReference { get; set; }
            /// <summary>
            /// technicalStops and seat elements stay untyped JSON tokens.
            /// </summary>
            public List<object> technicalStops { get; set; }
            public string segmentKey { get; set; }
            public List<object> seat { get; set; }
        }
    }
}
