using API.Model;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using static API.Controller.IntegradorController;
using static API.Model.TravelCompositor;
using static System.Net.WebRequestMethods;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        /// <summary>
        /// Looks up the active partner registered under parametros.Integrador, issues a fresh token
        /// for it, queries the platform for parametros.Localizador, and returns the matching
        /// bookings not yet imported into sales. The new token goes back to the caller through the
        /// ref parameter.
        /// </summary>
        public static List<Dictionary<string, object>> BuscarReservasTravelCompositor(Parametros parametros, ref Token token)
        {
            List<Dictionary<string, object>> reservasImportar = new List<Dictionary<string, object>>();
            string uRL = "";
            TravelCompositorBooking travelCompositorBooking = new TravelCompositorBooking();
            using (cWS ws = new cWS())
            {

                //Buscar assinante pelo dominio 
                ws.addWhere("dsws", parametros.Integrador);
                // Only active partners match, so a partner with flativo other than 1 fails here
                // the same way as an unknown one.
                ws.addWhere("flativo", 1);
                ws.CarregarObj();
                if (!ws.temregistro)
                    throw new Exception("#Integrador " + parametros.Integrador + " não foi localizado.");

                // The caller's token is replaced before the remote call, so the request below
                // always uses a token issued for this partner.
                token = new Token(ws.trasacao);
                token.NovoToken(parametros.Integrador, ref token);

                if (!string.IsNullOrEmpty(parametros.Localizador))
                {
                    // Example: codintegrador 42 and locator ABC123 give
                    // "{dsurl2}/booking/getBookings/42/ABC123".
                    uRL = ws.dsurl2 + "/booking/getBookings/" + ws.codintegrador + "/" + parametros.Localizador;
                }

                //Faz chamada da API TravelCompositor para realizar a busca das reservas.
                var retorno = Rest.GetRequest(parametros.Integrador, "", uRL, token);
                // The response body is parsed only when the status is not OK. A successful body is
                // never read here, and the bookings come from the local query below.
                if (retorno.StatusCode != HttpStatusCode.OK)
                {
                    travelCompositorBooking = JsonConvert.DeserializeObject<TravelCompositorBooking>(retorno.Content);
                    // error[0] assumes the platform sends at least one error entry along with
                    // NOT_FOUND.
                    if (travelCompositorBooking.status == "NOT_FOUND")
                        throw new Exception("#Reserva " + parametros.Localizador + " não foi localizada. </br> " + travelCompositorBooking.error[0]);
                    throw new Exception("#Portal VelveRa retornou com erro.");

                }

                string temp_reservas = "";

                // For automatic import the locator becomes an insert into the #temp_reservas_TC
                // temp table, with single quotes doubled so it fits inside the quoted literal.
                // Example: O'K becomes 'O''K'. For any other mode the raw locator is passed on as
                // it is.
                if (!string.IsNullOrEmpty(parametros.Localizador) && parametros.TipoImportacao == "Importação Automática")
                    temp_reservas = "insert into #temp_reservas_TC (reserva) values ('" + parametros.Localizador.Replace("'", "''") + "');";
                else
                    temp_reservas = parametros.Localizador;

                using (cVendaItensEmissivo itensVenda = new cVendaItensEmissivo())
                {
                    // Both branches above leave temp_reservas null or empty only when no locator
                    // was given, so a call without a locator always ends here.
                    if (string.IsNullOrEmpty(temp_reservas))
                        throw new Exception("#Verifique o status da reserva se está confirmada.");

                    // In automatic mode an empty result is an error. In IMP.MANUAL mode only the
                    // first row is checked, and situacao 0 or 1 on it means the booking is already
                    // tied to a sale. Any other mode, or an empty manual result, returns the list
                    // unchanged.
                    reservasImportar = itensVenda.SelecionarReservasNaoImportadas(temp_reservas, parametros.TipoImportacao, false);

                    // string.Format writes the enum name, so the message reads "#Não tem reservas
                    // para importar BadRequest".
                    if (reservasImportar.Any() == false && parametros.TipoImportacao == "Importação Automática")
                        throw new Exception(string.Format("#Não tem reservas para importar {0}", HttpStatusCode.BadRequest));

                    //Verifica se a reserva já foi importada.
                    if (reservasImportar.Any() && ((dynamic)reservasImportar[0]["situacao"] == 0 ||
                        (dynamic)reservasImportar[0]["situacao"] == 1) &&
                         parametros.TipoImportacao == "IMP.MANUAL")
                        throw new Exception(String.Format("#Reserva {0} Importada para venda {1}", parametros.Localizador, reservasImportar[0]["venda"]));

                    // The caller receives the rows exactly as SelecionarReservasNaoImportadas
                    // built them, one dictionary per row keyed by column name.
                    return reservasImportar;
                }

            }
        }

        /// <summary>
        /// Fetches one booking by the given locator with a token the caller already holds. No new
        /// token is requested here.
        /// </summary>
        private static TravelCompositorBooking BuscarReservaPorID(Parametros parametros, string localizador, Token token)
        {


            string uRL = "";
            TravelCompositorBooking reserva = new TravelCompositorBooking();
            using (cWS ws = new cWS())
            {

                //Buscar assinante pelo dominio 
                ws.addWhere("dsws", parametros.Integrador);
                ws.addWhere("flativo", 1);
                ws.CarregarObj();
                if (!ws.temregistro)
                    throw new Exception("#Integrador " + parametros.Integrador + " não foi localizado.");

                // The URL is built while the partner record is loaded. The record is disposed
                // before the request is sent.
                uRL = ws.dsurl2 + "/booking/getBookings/" + ws.codintegrador + "/" + localizador;
            }

            //Faz chamada da API TravelCompositor para realizar a busca das reservas.
            var retorno = Rest.GetRequest(parametros.Integrador, "", uRL, token);
            // The body is deserialized before the status check so that the error path can read
            // status and error. On OK the same object is returned.
            reserva = JsonConvert.DeserializeObject<TravelCompositorBooking>(retorno.Content);
            // Both failure messages read error[0], so an error response has to carry at least one
            // entry.
            if (retorno.StatusCode != HttpStatusCode.OK)
            {
                if (reserva.status == "NOT_FOUND")
                    throw new Exception("#Reserva " + parametros.Localizador + " não foi localizada. </br> " + reserva.error[0]);
                throw new Exception("#Portal TravelCompositor - erro: </br> " + reserva.error[0]);
            }
            return reserva;


        }

        /// <summary>
        /// Joins every segment's departure and arrival airports and returns the last segment's
        /// arrival as the destination. Example: segments GRU→LIS and LIS→MAD give ("GRU / LIS / LIS
        /// / MAD", "MAD").
        /// </summary>
        internal static (string voo, string destinoArrivalToFlight) MontarTrechos(Transportservice transporte)
        {
            string TransportService = "";
            // The index below needs at least one segment. With an empty list, segment[-1] throws
            // ArgumentOutOfRangeException.
            var totalLeg = transporte.segment.Count;
            string destinoArrivalToFlight = "";
            foreach (var item in transporte.segment)
            {
                TransportService += item.departureAirport + " / " + item.arrivalAirport + " / ";
            }
            // Drops the three characters of the trailing " / " left by the loop.
            TransportService = funcoes.RemoverUltimosCaracteres(TransportService, 3);
            destinoArrivalToFlight = transporte.segment[totalLeg - 1].arrivalAirport; ;
            return (TransportService, destinoArrivalToFlight);
        }


        /// <summary>
        /// Types from here on mirror the platform's booking JSON for Newtonsoft.Json. Property
        /// names must match the JSON keys, and Newtonsoft matches them without regard to case.
        /// </summary>
        public class Agency
        {
            public string externalId { get; set; }
            public int agencyManagerId { get; set; }
            public string name { get; set; }
            public string addressText { get; set; }
            public string postalCode { get; set; }
            public string city { get; set; }
            public string province { get; set; }
            public Country country { get; set; }
            public string phoneNumber { get; set; }
            public string documentNumber { get; set; }
            public string contactPersonName { get; set; }
            public string contactPersonLastName { get; set; }
            public string email { get; set; }
            public Fee fee { get; set; }
            public double taxes { get; set; }
            public string invoiceType { get; set; }
            public bool active { get; set; }
            public bool deferredPaymentAllowed { get; set; }
            public int deferredDays { get; set; }
            public double deferredLimit { get; set; }
            public List<object> providerConfigs { get; set; }
            public string logoUrl { get; set; }
            public string logoContentType { get; set; }
            public SocialNetworks socialNetworks { get; set; }
            public string region { get; set; }
            public string businessName { get; set; }
        }

        public class AgencyFee
        {
            public Microsite microsite { get; set; }
            /// <summary>
            /// The property is capitalized because operator is a C# keyword. A lower-case
            /// "operator" key still binds because the match ignores case.
            /// </summary>
            public Operator Operator { get; set; }
        }

        public class AgencyManagementFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class AgencyManagerFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class Amount
        {
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class AuditData
        {
            public string timestamp { get; set; }
            public int processTime { get; set; }
            public string authToken { get; set; }
            public string traceId { get; set; }
            public string server { get; set; }
        }

        public class CancellationPolicy
        {
            public string date { get; set; }
            public Amount amount { get; set; }
        }

        public class CancelPolicy
        {
            public string date { get; set; }
            public Amount amount { get; set; }
        }

        public class ContactPerson
        {
            public string id { get; set; }
            public string name { get; set; }
            public string lastName { get; set; }
            public int requestedAge { get; set; }
            public string birthDate { get; set; }
            public string documentNumber { get; set; }
            public string courtesyTitle { get; set; }
            public string documentType { get; set; }
            public string email { get; set; }
            public string phoneCountryCode { get; set; }
            public string phone { get; set; }
            public string country { get; set; }
            public string countryId { get; set; }
            public string passportExpirationDate { get; set; }
        }

        public class Country
        {
            public string id { get; set; }
            public string name { get; set; }
        }

        public class Distribution
        {
            public string id { get; set; }
            public List<Person> person { get; set; }
        }

        /// <summary>
        /// Has no members, so every property inside this JSON object is ignored on deserialization.
        /// </summary>
        public class EmergencyContact
        {
        }

        /// <summary>
        /// Every fee type below has the same shape, amount plus currency plus perPassenger, kept as
        /// separate classes one per JSON key. Adding a property to one does not change the others.
        /// </summary>
        public class Fee
        {
            public OnlyFlightTransportFee onlyFlightTransportFee { get; set; }
            public FlightHotelTransportFee flightHotelTransportFee { get; set; }
            public MultidestinationTransportFee multidestinationTransportFee { get; set; }
            public TripplannerTransportFee tripplannerTransportFee { get; set; }
            public OnlyFlightGroundFee onlyFlightGroundFee { get; set; }
            public OnlyHotelGroundFee onlyHotelGroundFee { get; set; }
            public FlightHotelGroundServicesFee flightHotelGroundServicesFee { get; set; }
            public MultidestinationGroundServicesFee multidestinationGroundServicesFee { get; set; }
            public TripplannerGroundServicesFee tripplannerGroundServicesFee { get; set; }
            public OnlyTicketFee onlyTicketFee { get; set; }
            public OnlyItemFee onlyItemFee { get; set; }
            public OnlyHotelInsuranceFee onlyHotelInsuranceFee { get; set; }
            public OnlyFlightInsuranceFee onlyFlightInsuranceFee { get; set; }
            public FlightHotelInsuranceFee flightHotelInsuranceFee { get; set; }
            public MultidestinationInsuranceFee multidestinationInsuranceFee { get; set; }
            public TripplannerInsuranceFee tripplannerInsuranceFee { get; set; }
            public OnlyTicketInsuranceFee onlyTicketInsuranceFee { get; set; }
            public OnlyHotelFee onlyHotelFee { get; set; }
            public FlightHotelHotelFee flightHotelHotelFee { get; set; }
            public MultidestinationHotelFee multidestinationHotelFee { get; set; }
            public TripPlannerHotelFee tripPlannerHotelFee { get; set; }
        }

        public class FlightHotelGroundServicesFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class FlightHotelHotelFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class FlightHotelInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class FlightHotelTransportFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class FromPlace
        {
            public string type { get; set; }
            public string code { get; set; }
            public string name { get; set; }
        }

        public class FromIdeaSharedByUser
        {
            public string username { get; set; }
            public string microsite { get; set; }
            public string Operator { get; set; }
            public string name { get; set; }
            public string surname { get; set; }
            public string email { get; set; }
            public string telephone { get; set; }
            public Country country { get; set; }
            public bool active { get; set; }
            public Agency agency { get; set; }
            public bool b2c { get; set; }
            public List<object> providerConfigs { get; set; }
        }

        public class Historical
        {
            public string message { get; set; }
            /// <summary>
            /// A non-nullable DateTime makes deserialization throw if the platform sends null for
            /// this field.
            /// </summary>
            public DateTime dateTime { get; set; }
        }

        public class HotelData
        {
            public string address { get; set; }
            public string postalCode { get; set; }
            public string phoneNumber { get; set; }
            public string accomodationType { get; set; }
        }

        public class Hotelservice
        {
            public string id { get; set; }
            public string bookingReference { get; set; }
            public string provider { get; set; }
            public string providerDescription { get; set; }
            public int providerConfigurationId { get; set; }
            public string priceType { get; set; }
            /// <summary>
            /// startDate, endDate and lastUpdateDate are non-nullable, so a null in the JSON fails
            /// the whole booking's deserialization.
            /// </summary>
            public DateTime startDate { get; set; }
            public DateTime endDate { get; set; }
            public DateTime lastUpdateDate { get; set; }
            public string status { get; set; }
            public string confirmationErrorCause { get; set; }
            public bool reav { get; set; }
            public string country { get; set; }
            public List<object> amendments { get; set; }
            public string hotelId { get; set; }
            public string hotelName { get; set; }
            public string providerHotelId { get; set; }
            public int globalMappingId { get; set; }
            public int nights { get; set; }
            public string mealPlan { get; set; }
            public string locationName { get; set; }
            public string destinationCode { get; set; }
            public string destinationName { get; set; }
            public HotelData hotelData { get; set; }
            public List<string> remarks { get; set; }
            public string category { get; set; }
            public Pricebreakdown pricebreakdown { get; set; }
            /// <summary>
            /// cancelPolicy and room stay null when the key is absent from the JSON, so readers
            /// have to allow for null lists.
            /// </summary>
            public List<CancelPolicy> cancelPolicy { get; set; }
            public List<Room> room { get; set; }
        }

        public class InvoiceInfo
        {
            public bool requested { get; set; }
        }

        public class ManualServices
        {
            public List<object> accountingAdjustment { get; set; }
            public List<object> transport { get; set; }
            public List<object> hotel { get; set; }
            public List<object> closedTour { get; set; }
            public List<object> ticket { get; set; }
            public List<object> insurance { get; set; }
            public List<object> transfer { get; set; }
            public List<object> carRental { get; set; }
            public List<object> cruise { get; set; }
            public List<object> other { get; set; }
        }

        public class Microsite
        {
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class MicrositeFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class MultidestinationGroundServicesFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class MultidestinationHotelFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class MultidestinationInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class MultidestinationTransportFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class NetProvider
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class NetProviderPrice
        {
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class NonCommissionableNetPrice
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class OnlyFlightGroundFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyFlightInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyFlightTransportFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyHotelFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyHotelGroundFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyHotelInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyItemFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyTicketFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyTicketInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class Operator
        {
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class OperatorFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class OperatorManagementFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public partial class Payment
        {
            public int id { get; set; }
            public string orderNumber { get; set; }
        }

    }
}
