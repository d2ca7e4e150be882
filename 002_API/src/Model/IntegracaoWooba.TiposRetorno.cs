using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System;
using System.Web;
using Seguranca;
using RestSharp;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace API.Model
{
    public static partial class IntegracaoWooba
    {
        // Classes para desserializar a resposta JSON
        public class Register
        {
            public int Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Typed as object, so Newtonsoft fills it with a JToken (JValue, JObject or JArray)
            /// shaped like whatever the JSON holds. Read it through JToken members, not by casting
            /// to a known class. The same holds for every object-typed property here.
            /// </summary>
            public object Document { get; set; }
            public BackofficeDetail BackofficeDetail { get; set; }
            public object Iata { get; set; }
        }

        public class Requests
        {
            public string TransactionUniqueId { get; set; }
            public object AccessCredentials { get; set; }
        }

        public class Transactions
        {

            public Header Header { get; set; }
            public Context Context { get; set; }
            public User User { get; set; }
            /// <summary>
            /// A missing key leaves these lists null rather than empty.
            /// </summary>
            public List<Payment> Payments { get; set; }
            public List<Link> Links { get; set; }
            public List<CorporateField> CorporateFields { get; set; }
            public CommercialDetail CommercialDetail { get; set; }
            public ProductDetail ProductDetail { get; set; }
            public object BackofficeDetail { get; set; }
        }
        #region objetos jsonUser
        public class User
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Email { get; set; }
            public Document Document { get; set; }
            public string BackofficeCode { get; set; }
            public string BackofficeCostumerCode { get; set; }
        }
        #endregion

        #region objetos do retorno do wooba
        /// <summary>
        /// Root shape of the sale response. Property names must keep matching the JSON keys
        /// (matched regardless of case), or the value is silently left at its default.
        /// </summary>
        public class DadosDaVenda
        {
            public Requests Request { get; set; }
            public Transactions Transaction { get; set; }
            /// <summary>
            /// Each entry arrives as a JToken, since the element type is object.
            /// </summary>
            public List<object> Errors { get; set; }
            public bool Success { get; set; }
            /// <summary>
            /// Non-nullable, so a JSON null here makes deserialization throw, while a missing key
            /// leaves DateTime.MinValue. Checkin, Checkout and Deadline behave the same way.
            /// </summary>
            public DateTime RequestDate { get; set; }
        }
        #endregion

        #region objetos da reserva do hotel

        public class HotelReservationDetail
        {
            public string ProviderBookingId { get; set; }
            public string ProviderCityCode { get; set; }
            public HotelDetail HotelDetail { get; set; }
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            /// <summary>
            /// Taken as sent; nothing here checks it against Checkin and Checkout.
            /// </summary>
            public int Nights { get; set; }
            public List<MonetaryDetail> MonetaryDetail { get; set; }
            public string Comments { get; set; }
            public string CancellationPolicies { get; set; }
            public DateTime Deadline { get; set; }
            public List<Rooms> Rooms { get; set; }
            public object SupplierName { get; set; }
            public object SupplierCode { get; set; }
            public object Company { get; set; }
        }

        public class HotelDetail
        {
            public string ProviderCode { get; set; }
            public string Name { get; set; }
            public string ImageUrl { get; set; }
            public Address Address { get; set; }
            public object Phones { get; set; }
            public object Document { get; set; }
            public string Category { get; set; }
        }

        public class Address
        {
            public string Street { get; set; }
            public string CityCode { get; set; }
            public string CityName { get; set; }
            public string RegionCode { get; set; }
            public string RegionName { get; set; }
            public string CountryCode { get; set; }
            public string CountryName { get; set; }
            /// <summary>
            /// Coordinates stay as text, so any parsing must handle a null or non-numeric value.
            /// </summary>
            public string Latitude { get; set; }
            public string Longitude { get; set; }
        }

        

        public class Board
        {
            public string Code { get; set; }
            public string Name { get; set; }
        }

        public class Guest
        {
            public Person Person { get; set; }
            public string TypeCode { get; set; }
            /// <summary>
            /// A JSON null here throws, and a missing key gives 0.
            /// </summary>
            public int Age { get; set; }
        }

        public class Rooms
        {
            public string RoomName { get; set; }
            public string RoomTypeCode { get; set; }
            public string RoomDescription { get; set; }
            public string RatePlanCode { get; set; }
            public Board Board { get; set; }
            public List<Passenger> Guests { get; set; }
        }
        #endregion
    }
}
