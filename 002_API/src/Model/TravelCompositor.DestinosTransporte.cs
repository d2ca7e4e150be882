using System.Linq;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        /// <summary>
        /// The route of a transport service as its destinations (every segment's departure and
        /// arrival, as MontarTrechos gives them: "GRU / LIS / LIS / MAD") and its origin (the first segment's
        /// departure, "GRU"); without segments, the service's own departure and arrival airports.
        /// </summary>
        private static (string DSDESTINOS, string DSORIGEM) MontarOrigemDestinos(Transportservice transporte)
        {
            if (transporte.segment == null || !transporte.segment.Any())
                return (transporte.departureAirport + " / " + transporte.arrivalAirport, transporte.departureAirport);
            return (MontarTrechos(transporte).voo, transporte.segment[0].departureAirport);
        }
    }
}
