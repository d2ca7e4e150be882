/*
 * Models the JSON of a reservation returned by the InfoTravel back-office API and holds helpers
 * that fetch it, look up supporting records and compute fare values. To fetch a reservation, the
 * integrator name is matched against an active cWS row to get its base address, and a GET to
 * backoffice/booking/{id} is sent. The result is either deserialized into the InfoTravelBooking →
 * BookingDetail → Booking tree or returned as raw JSON text. Error bodies are read as error
 * objects, where code 400 means the reservation does not exist. CalcularValorIOF moves an IOF fare
 * from ValorTarifas into an item's totals in both the default and the original currency.
 * CalcularPorPaxNoites scales a value by passengers and nights, and ConsultarOpenCEP is a separate
 * postal-code lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.UI;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;

namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// Root object of the booking response. BuscarResarvaPorID deserializes into it and returns
        /// only bookingDetail, so a body without that key yields null rather than an exception.
        /// </summary>
        public class InfoTravelBooking
        {
            public BookingDetail bookingDetail { get; set; }
        }

        /// <summary>
        /// Shared by Client and Provider. Every part, including city and coordenates, stays null
        /// when its key is absent.
        /// </summary>
        public class Address
        {
            public string zipcode { get; set; }
            public string address { get; set; }
            public string number { get; set; }
            public string neighborhood { get; set; }
            public City city { get; set; }
            public string complement { get; set; }
            public Coordenates coordenates { get; set; }
        }

        public class City
        {
            public string name { get; set; }
            public string state { get; set; }
        }

        public class Attendant
        {
            public int id { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public string email { get; set; }
            public List<Document> documents { get; set; }
        }

        public class Bank
        {
            public string code { get; set; }
            public string name { get; set; }
        }

        public class BoardType
        {
            public string code { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// One product inside a reservation, with one sub-object per product kind (hotel, air,
        /// transfer, ticket, tour, circuit, vehicle, insurance and so on). Any of them absent from
        /// the JSON stays null, so readers must null-check the one they need. Passengers sit in
        /// names and price lines in fares.
        /// </summary>
        public class Booking
        {
            public List<Locator> locators { get; set; }
            public string status { get; set; }
            public Chip chip { get; set; }
            public BookingHotel bookingHotel { get; set; }
            public BookingAir bookingAir { get; set; }
            public Transfer transfer { get; set; }
            public ServicePackage servicePackage { get; set; }
            public Ticket ticket { get; set; }
            public Tour tour { get; set; }
            public BookingCircuit bookingCircuit { get; set; }
            public Vehicle vehicle { get; set; }
            public Insurance insurance { get; set; }
            public Experience experience { get; set; }
            public Others others { get; set; }
            public List<Name> names { get; set; }
            public List<Fare> fares { get; set; }
            public CancellationPolicies cancellationPolicies { get; set; }
            public List<Remark> remarks { get; set; }
            public Provider provider { get; set; }
            public string integrator { get; set; }
            public int credentialId { get; set; }
            public int version { get; set; }
            /// <summary>
            /// expirationDate and createdAt are non-nullable. A missing key leaves
            /// DateTime.MinValue, and a JSON null makes Newtonsoft throw during deserialization.
            /// </summary>
            public DateTime expirationDate { get; set; }
            public DateTime createdAt { get; set; }
            public Destination destination { get; set; }
            public string nationality { get; set; }
        }

        /// <summary>
        /// Top-level reservation. It holds who sold and who bought it (unit, client, contact, user,
        /// attendant) and its products, either directly in bookings or grouped per package in
        /// bookingPackages. Payments, checkouts and fares can also sit at this level.
        /// </summary>
        public class BookingDetail
        {
            public int id { get; set; }
            public string status { get; set; }
            public string businessType { get; set; }
            public string type { get; set; }
            /// <summary>
            /// Like the other plain DateTime members, these four dates read as DateTime.MinValue
            /// when missing and throw on a JSON null.
            /// </summary>
            public DateTime createdAt { get; set; }
            public DateTime confirmationDate { get; set; }
            public string company { get; set; }
            public DateTime expirationDate { get; set; }
            public DateTime updateDate { get; set; }
            public string category { get; set; }
            public string categoryAlias { get; set; }
            public Unit unit { get; set; }
            public Client client { get; set; }
            public Contact contact { get; set; }
            public User user { get; set; }
            public Attendant attendant { get; set; }
            public List<Booking> bookings { get; set; }
            public List<BookingPackage> bookingPackages { get; set; }
            public List<Payment> payments { get; set; }
            public Exchange exchange { get; set; }
            public List<Checkout> checkouts { get; set; }
            public List<Fare> fares { get; set; }
            public double pctB2E { get; set; }
            public bool stLogado { get; set; }
        }

        public class BookingHotel
        {
            public Hotel hotel { get; set; }
            public List<Rooms> rooms { get; set; }
            /// <summary>
            /// Defaults to false when the key is absent.
            /// </summary>
            public bool rebooking { get; set; }
        }

        /// <summary>
        /// Groups several Booking entries under one Package, so a reservation's products can be
        /// found either here or in BookingDetail.bookings.
        /// </summary>
        public class BookingPackage
        {
            public Package package { get; set; }
            public List<Booking> bookings { get; set; }
        }

        public class BookingAir
        {
            public List<Flight> flights { get; set; }
            public List<Fare> fares { get; set; }
            /// <summary>
            /// Nullable, so both a JSON null and a missing key give null instead of failing as the
            /// non-nullable dates would.
            /// </summary>
            public DateTime? issueDate { get; set; }
        }

        public class Transfer
        {
            public string name { get; set; }
            public DateTime date { get; set; }
            public DateTime endDate { get; set; }
            public string code { get; set; }
            public List<Segment> segments { get; set; }
        }

        public class ServicePackage
        {
            public string code { get; set; }
            public string name { get; set; }
            public DateTime date { get; set; }
            public List<Segment> segments { get; set; }
        }

        public class Ticket
        {
            public string key { get; set; }
            public string name { get; set; }
            public DateTime date { get; set; }
            public DateTime endDate { get; set; }
        }

        public class Tour
        {
            public string name { get; set; }
            public string code { get; set; }
            public DateTime date { get; set; }
        }

        public class BookingCircuit
        {
            public string code { get; set; }
            public string name { get; set; }
            public int numberNights { get; set; }
            public DateTime startDate { get; set; }
            public DateTime endDate { get; set; }
            public bool available { get; set; }
        }

        public class Flight
        {
            /// <summary>
            /// A flight is only its list of segments, so origin, destination and times of the whole
            /// flight come from its first and last segment.
            /// </summary>
            public List<Segment> segments { get; set; }
        }

        public class Segment
        {
            public Airline airline { get; set; }
            public AirlineOperation airlineOperation { get; set; }
            public string origin { get; set; }
            public string destination { get; set; }
            public string flightType { get; set; }
            public string number { get; set; }
            public DateTime departure { get; set; }
            public DateTime arrival { get; set; }
            public string classcode { get; set; }
            /// <summary>
            /// The @ makes the keyword usable as a name and is not part of it, so Newtonsoft binds
            /// this property to the JSON key "class".
            /// </summary>
            public string @class { get; set; }
            public Baggage baggage { get; set; }
            public string destinationTerminal { get; set; }
            public string aircraft { get; set; }
            public string originTerminal { get; set; }
        }
        public class Baggage
        {
            public int quantity { get; set; }
            /// <summary>
            /// weight is nullable while quantity is not, so a missing quantity reads as 0 but a
            /// missing weight reads as null.
            /// </summary>
            public int? weight { get; set; }
        }

        public class Airline
        {
            public string code { get; set; }
            public string name { get; set; }
            public string logo { get; set; }
        }

        public class AirlineOperation
        {
            public string code { get; set; }
        }

        public class CancellationPolicies
        {
            /// <summary>
            /// Both flags read as false when absent. Each Penalty carries its own start date and
            /// price.
            /// </summary>
            public bool refundable { get; set; }
            public bool immediateFine { get; set; }
            public List<Penalty> penalties { get; set; }
        }

        public class Checkout
        {
            public int id { get; set; }
            public DateTime createdAt { get; set; }
            public DateTime closed { get; set; }
        }

        public class Chip
        {
            public string name { get; set; }
            public string code { get; set; }
            public DateTime date { get; set; }
        }

        public class Client
        {
            public int id { get; set; }
            public string name { get; set; }
            public string corporateName { get; set; }
            public string type { get; set; }
            public string email { get; set; }
            public List<Document> documents { get; set; }
            public Address address { get; set; }
            public List<Telephone> telephones { get; set; }
            /// <summary>
            /// Nullable DateTime here, whereas Name.birth is a string, so a passenger's birth text
            /// is never parsed as a date.
            /// </summary>
            public DateTime? birth { get; set; }
        }

        public class ComissionPayable
        {
            public int code { get; set; }
            public double percent { get; set; }
            public string currency { get; set; }
            public double amount { get; set; }
        }

        public class ComissionReceible
        {
            public string currency { get; set; }
            public double amount { get; set; }
        }

        public class Contact
        {
            public string name { get; set; }
            public string mail { get; set; }
            public string telephone { get; set; }
        }

        public class Coordenates
        {
            public double latitude { get; set; }
            public double longitude { get; set; }
        }

        public class Destination
        {
            public int code { get; set; }
            public string name { get; set; }
            public string countryCode { get; set; }
        }

        public class Discont
        {
            public string type { get; set; }
            public string description { get; set; }
            public double discount { get; set; }
        }

        public class Document
        {
            public string number { get; set; }
            public string type { get; set; }
        }

        public class Exchange
        {
            public string currency { get; set; }
            public double amount { get; set; }
        }

        /// <summary>
        /// One price line with net and sale prices, commissions and markup. The amounts are double,
        /// and CalcularValorIOF converts the IOF fare's priceSale.amount to decimal.
        /// </summary>
        public class Fare
        {
            public string type { get; set; }
            public PriceNet priceNet { get; set; }
            public PriceSale priceSale { get; set; }
            public ComissionPayable comissionPayable { get; set; }
            public ComissionReceible comissionReceible { get; set; }
            public Markups markup { get; set; }
            public Price price { get; set; }
            /// <summary>
            /// Plain int, so a line without this key reads as 0.
            /// </summary>
            public int checkout_id { get; set; }
            public DateTime dueDate { get; set; }
            public string providerPaymentType { get; set; }
            public bool isDiscount { get; set; }
            public bool isPaid { get; set; }
            public string iataCode { get; set; }
            public string description { get; set; }
            public int providerId { get; set; }
        }

        public class Hotel
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        public class InstallmentOption
        {
            public int installment { get; set; }
            public Value value { get; set; }
            public DateTime due { get; set; }
        }

        public class Locator
        {
            public string code { get; set; }
            public string type { get; set; }
        }

        public class Markups
        {
            public int code { get; set; }
            public double percent { get; set; }
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class Name
        {
            public bool isMain { get; set; }
            public string firstName { get; set; }
            public string lastName { get; set; }
            public int age { get; set; }
            /// <summary>
            /// Kept as text, unlike Client.birth, so its format is whatever the API sends.
            /// </summary>
            public string birth { get; set; }
            public string type { get; set; }
            public string gender { get; set; }
            public List<Locator> locators { get; set; }
            public List<Fare> fares { get; set; }
            public List<NameDetail> nameDetails { get; set; }
        }

        public class NameDetail
        {
            public string code { get; set; }
            public string value { get; set; }
        }

        public class Package
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        public class Payment
        {
            public string type { get; set; }
            public string status { get; set; }
            public int id { get; set; }
            public Client client { get; set; }
            public Value value { get; set; }
            public DateTime include { get; set; }
            public int checkout_id { get; set; }
            public string payment_status { get; set; }
            public Provider provider { get; set; }
            public string integrator { get; set; }
            public int credentialId { get; set; }
            public bool isProviderPayment { get; set; }
            public string name { get; set; }
            public string number { get; set; }
            public int installments { get; set; }
            public string code { get; set; }
            public string nsu { get; set; }
            public string authorizationCode { get; set; }
            public string tid { get; set; }
            public DateTime date { get; set; }
            public DateTime dueDate { get; set; }
            public DateTime due { get; set; }
            public double taxAdm { get; set; }
            public string establishment { get; set; }
            public string antiFraud { get; set; }
            public string cardFlag { get; set; }
            public Bank bank { get; set; }
            public string accountNumber { get; set; }
            public string agencyNumber { get; set; }
            public string clientNumber { get; set; }
            public List<InstallmentOption> installmentOptions { get; set; }
        }

        public class Penalty
        {
            public DateTime from { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public Price price { get; set; }
        }

        /// <summary>
        /// Price, PriceNet and PriceSale have the same four members. They are separate types only
        /// because they bind to different JSON keys.
        /// </summary>
        public class Price
        {
            public string currency { get; set; }
            public double amount { get; set; }
            public List<Discont> disconts { get; set; }
            public double exchange { get; set; }
        }

        public class PriceNet
        {
            public string currency { get; set; }
            public double amount { get; set; }
            public List<Discont> disconts { get; set; }
            public double exchange { get; set; }
        }

        public class PriceSale
        {
            public string currency { get; set; }
            public double amount { get; set; }
            public List<Discont> disconts { get; set; }
            public double exchange { get; set; }
        }

        public class Provider
        {
            public int id { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public Address address { get; set; }
        }

        public class Remark
        {
            public string name { get; set; }
            public string description { get; set; }
            public string type { get; set; }
        }

        public class Rooms
        {
            public Room room { get; set; }
            public List<Fare> fares { get; set; }
            public BoardType boardType { get; set; }
            public DateTime checkIn { get; set; }
            public DateTime checkOut { get; set; }
            public List<Name> names { get; set; }
        }

        public class Room
        {
            public string code { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public string type { get; set; }
        }

        public class Telephone
        {
            public string number { get; set; }
            public string type { get; set; }
        }

        public class Unit
        {
            public int id { get; set; }
            public string name { get; set; }
            public string type { get; set; }
        }

        public class User
        {
            public int id { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public List<Telephone> telephones { get; set; }
        }

        public class Value
        {
            public string currency { get; set; }
            public double amount { get; set; }
        }

        /// <summary>
        /// Body of a non-OK response. Both fetch methods read only code, and treat 400 as
        /// reservation not found.
        /// </summary>
        public class error
        {
            public int code { get; set; }
            public string status { get; set; }
            public string message { get; set; }
            public string description { get; set; }
        }

        public class BookingID
        {
            public int id { get; set; }
            public string status { get; set; }
        }

        /// <summary>
        /// Wrapper for a list of id and status pairs.
        /// </summary>
        public class BookingIDs
        {
            public List<BookingID> bookings { get; set; }
        }

        public partial class ValorTarifas
        {
            /// <summary>
            /// Working values for one fare are kept in decimal, while the Fare objects they come
            /// from use double, so amounts pass through Convert.ToDecimal when moved in.
            /// </summary>
            public string moedaTarifa { get; set; }
            public decimal Tarifa { get; set; }
            public decimal TotalTarifa { get; set; }
            public string moedaNet { get; set; }
            public decimal Net { get; set; }
            public decimal TotalNet { get; set; }
            public decimal Repasse { get; set; }
            public decimal Taxas { get; set; }
            public decimal TaxaServicoMO { get; set; }
            public decimal TaxaServico { get; set; }
            /// <summary>
            /// These four hold whole Fare objects rather than amounts. CalcularValorIOF treats a
            /// null TaxaIOF as no IOF to add.
            /// </summary>
            public Fare TaxaFee { get; set; }
            public Fare TaxaIRRF { get; set; }
            public Fare TaxaIOF { get; set; }
            public Fare TaxaTarifa { get; set; }
            public decimal Over { get; set; }
            public decimal OverMO { get; set; }
            public decimal Fee { get; set; }
            public decimal FeeMO { get; set; }
            public decimal DU { get; set; }
            public decimal ComissaoRAV { get; set; }
            public decimal ComissaoRAVMO { get; set; }
            public decimal DescontoTarifa { get; set; }
            public decimal DescontoNet { get; set; }
            public int TaxaMarkup { get; set; }
            /// <summary>
            /// Rate passed to funcoes.calculacambio, together with MoedaItem["Operador"], when a
            /// fare's currency differs from the default one.
            /// </summary>
            public decimal Cambio { get; set; }
            public decimal Comissao { get; set; }
            public decimal PercentualRepasse { get; set; }
            /// <summary>
            /// Dictionaries of dynamic values read by string key, as MoedaItem["Operador"] is.
            /// CalcularValorIOF compares currencies against the enclosing class's static
            /// MoedaPadrao, not against this property.
            /// </summary>
            public Dictionary<string, dynamic> MoedaPadrao { get; set; }
            public Dictionary<string, dynamic> MoedaItem { get; set; }
        }

        /// <summary>
        /// Adds the IOF tax to an already priced item. It stores the tax in the default currency in
        /// NVALORIOF and in the fare's own currency in NVALORIOFMO, adds both to the item totals
        /// and records IOF as a percentage of totalNet. It must run after NTOTALITEM and
        /// NTOTALITEMMO hold the item's other values, because it adds to them instead of setting
        /// them. Each call adds the tax again.
        /// </summary>
        private static void CalcularValorIOF(VendaItensEmissivo itens, decimal totalNet, ValorTarifas tarifas)
        {
            // No IOF fare means the item is left untouched, including NPERIOF.
            if (tarifas.TaxaIOF == null)
            {
                return;
            }
            // If the sale currency equals the default currency's "Sigla", the amount is used as it
            // is. Otherwise it is converted with the item currency's operator and the rate in
            // tarifas.Cambio. TaxaIOF.priceSale must be present for this line to run.
            itens.NVALORIOF = Convert.ToDecimal(tarifas.TaxaIOF.priceSale.currency == Convert.ToString(MoedaPadrao["Sigla"]) ? Convert.ToDecimal(tarifas.TaxaIOF.priceSale.amount) : funcoes.calculacambio(tarifas.MoedaItem["Operador"], Convert.ToDecimal(tarifas.TaxaIOF.priceSale.amount), tarifas.Cambio));
            // The MO value is always the fare's raw amount, whatever its currency.
            itens.NVALORIOFMO = Convert.ToDecimal(tarifas.TaxaIOF.priceSale.amount);
            itens.NTOTALITEM += itens.NVALORIOF;
            itens.NTOTALITEMMO += itens.NVALORIOFMO;
            // Example: NVALORIOF 12 and totalNet 400 give 100 × 12 / 400 = 3.0000. A totalNet of
            // zero makes this decimal division throw DivideByZeroException.
            itens.NPERIOF = Math.Round(((100 * itens.NVALORIOF) / totalNet), 4);
        }

        /// <summary>
        /// Loads the cPerEmpresa row for a company, service and supplier. It returns the loaded
        /// object when a row exists and null otherwise.
        /// </summary>
        private static cPerEmpresa BuscarComissaoEmpesa(int empresa, int fornecedor, int servico)
        {
            cPerEmpresa per;
            using (per = new cPerEmpresa())
            {
                per.addWhere("IdEmpresa", empresa);
                per.addWhere("IdServico", servico);
                per.addWhere("IdFornecedor", fornecedor);
                // The same supplier id filters both IdFornecedor and idPrestador, so only rows
                // where the two columns match are found.
                per.addWhere("idPrestador", fornecedor);
                per.CarregarObj();
            }
            return per.temregistro == false ? null : per;
        }

        /// <summary>
        /// Fetches one reservation from the InfoTravel back office and returns its BookingDetail.
        /// It fails with an exception when the integrator is not active, the reservation is not
        /// found or the portal answers with any other error. The token comes from the caller and is
        /// used as given.
        /// </summary>
        private static BookingDetail BuscarResarvaPorID(API.Controller.IntegradorController.Parametros parametros,string reserva, Token token)
        {
            string url = "";
            using (var ws = new Seguranca.cWS())
            {
                ws.addWhere("dsws", parametros.Integrador);
                // Only active integrator rows (flativo = 1) are accepted, and dsurl2 supplies the
                // base address the path is appended to.
                ws.addWhere("flativo", 1);
                ws.CarregarObj();
                if (!ws.temregistro){ throw new Exception($"#Integrador {parametros.Integrador} não foi localizado.");  }
                // Every "IT" in the reference is removed, not only a leading one. For example,
                // "IT12345" becomes ".../backoffice/booking/12345".
                url = ws.dsurl2 + "backoffice/booking/" + reserva.Replace("IT", "");
            }


            var response = Rest.GetRequest(parametros.Integrador, "", url, token);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // The error body is parsed only to read its code. An empty or non-JSON body makes
                // this line throw its own exception instead of either message below.
                if(JsonConvert.DeserializeObject<error>(response.Content).code == 400)
                {
                    throw new Exception($"#Reserva ID {reserva} não foi localizada.");
                }
                throw new Exception($"#Portal InfoTravel retornou com erro: {response.Content} - {response.ErrorException}.");
            }
            // A 200 body is expected to wrap the reservation under bookingDetail.
            return JsonConvert.DeserializeObject<InfoTravelBooking>(response.Content).bookingDetail;

        }
        /// <summary>
        /// Same lookup as BuscarResarvaPorID, but returns the response body as raw JSON text. It
        /// validates its own token and never throws. Any failure, including an unknown reservation,
        /// is logged and turns into an empty string, so callers must check for "" instead of
        /// catching.
        /// </summary>
        public static string BuscarJsonInfoTravel(API.Controller.Parametros parametros)
        {
            string url = "";
            string result = "";
            var clientws = new Seguranca.cWS();
            try
            {
                clientws.addWhere("dsws", parametros.Integrador);
                clientws.addWhere("flativo", 1);
                clientws.CarregarObj();
                if (clientws.temregistro == false) { throw new Exception($"#Integrador {parametros.Integrador} não foi localizado."); }
                // The locator is appended unchanged here, with no "IT" removal.
                url = clientws.dsurl2 + "backoffice/booking/" + parametros.Localizador;
                var Tok = new Token(clientws.trasacao);
                // The token is built from the integrator row's transaction and passed by
                // reference, so ValidarToken may replace it before the request uses it.
                Tok.ValidarToken(parametros.Integrador, ref Tok);
                var response = Rest.GetRequest(parametros.Integrador, "", url, Tok);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // The raw error body is logged before it is parsed, so it is kept even when
                    // parsing fails.
                    Utils.GravarErro($"Retorno info travel {response.Content}");
                    if (JsonConvert.DeserializeObject<error>(response.Content).code == 400)
                    {
                        throw new Exception($"#Reserva {parametros.Localizador} não foi localizada.");
                    }
                    throw new Exception($"#Portal InfoTravel retornou com erro.");
                }
                result = response.Content;
            }
            catch (Exception ex)
            {
                // Every exception thrown above, including the "#" messages, ends here. The
                // transaction is cancelled, only the message is logged and result stays "".
                clientws.cancelaTransacao();
                Utils.GravarErro(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Looks up a Brazilian postal code on OpenCEP. It returns the parsed address on 200 and an
        /// empty OpenCEP object on 404, and throws with the response body for any other status,
        /// including when no response arrives at all.
        /// </summary>
        public static cCEP.OpenCEP ConsultarOpenCEP(string CEP)
        {
            // This base address is set on the client, but the request below carries a full URL of
            // its own. Each setting falls back to a built-in default when absent.
            var client = new RestSharp.RestClient(System.Configuration.ConfigurationManager.AppSettings["UrlCorreios"] ?? "https://apps.correios.com.br");
            var result = new cCEP.OpenCEP();
            // In RestSharp, -1 means the request has no timeout, so a silent server blocks the
            // caller.
            client.Timeout = -1;
            // The request is built with a full address of its own: OpenCEP's (setting UrlOpenCEP).
            var request = new RestSharp.RestRequest($"{System.Configuration.ConfigurationManager.AppSettings["UrlOpenCEP"] ?? "https://opencep.com/v1/"}{CEP}", RestSharp.Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=UTF-8");
            RestSharp.IRestResponse response = client.Execute(request);
            // 404 is not treated as an error, so an unknown CEP does not throw. The exception
            // message falls back to "" when there is no body.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.NotFound)
            {
                throw new Exception(response.Content ?? "");
            }
            // On 404 the freshly created, empty OpenCEP is returned, so callers tell "not found"
            // apart by its empty members.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                result = Newtonsoft.Json.JsonConvert.DeserializeObject<cCEP.OpenCEP>(response.Content);
            }
            return result;
        }

        /// <summary>
        /// Scales a value by passengers and nights: "*" multiplies by both, "/" divides by both,
        /// and the result is rounded to 3 decimals. noites defaults to 1, so the method also works
        /// per passenger only.
        /// </summary>
        internal static decimal CalcularPorPaxNoites(string operador, decimal valor, int pax, int noites = 1)
        {
            decimal? r  = 0.00M;
            // Any operator other than "*" or "/" leaves the result at 0 instead of failing.
            switch (operador)
            {
                case "*":
                    // Example: valor 100, pax 2, noites 3 gives 600.000.
                    r = Math.Round(valor * pax * noites, 3);
                    break;
                case "/":
                    // Example: valor 100, pax 2, noites 3 gives 16.666…, rounded to 16.667.
                    // Math.Round on decimal rounds halves to even. A pax or noites of 0 throws
                    // DivideByZeroException.
                    r = Math.Round(valor / pax / noites, 3);
                    break;
            }
            // r starts at 0 and is only ever given values, so .Value never fails.
            return r.Value;
        }

    }
}
