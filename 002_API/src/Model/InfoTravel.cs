/*
 * Imports InfoTravel bookings as emissive sales. BuscarReservasIDs checks the token, finds the
 * active integrator record, calls the InfoTravel backoffice for one booking by locator or for the
 * confirmed bookings created on an issue date, and returns the bookings that still need importing.
 * IntegrarVendaInfoTravel then imports one of those bookings. It fetches the booking detail and
 * loads default services, the extra profit percentage and the next item sequence into the class's
 * static fields. It builds payments and the sale header, and merges package services into the flat
 * booking list. Hotel, air and other service items are then numbered from one shared counter
 * before the sale is saved.
 */
using API.Controller;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;

namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// Static properties hold state for one import. Every caller in the process shares them,
        /// and the import steps read and write them between calls.
        /// </summary>
        private static DateTime DataVencimento { get; set; }
        private static Dictionary<string, object> MoedaPadrao { get; set; }
        private static Dictionary<string, Dictionary<string, object>> ServicosPadroes { get; set; }
        private static DateTime DataVencimentoPromotor { get; set; }
        private static decimal PercentualPromotor { get; set; }
        private static decimal PerextraLucro { get; set; }
        /// <summary>
        /// Reset at the start of every IntegrarVendaInfoTravel call, so a flag set while importing
        /// one sale does not carry over to the next.
        /// </summary>
        private static bool ExtraCalculado { get; set; }
        private static int Empresa { get; set; }

        /// <summary>
        /// Returns the pending bookings found by SelecionarReservasNaoImportadas. Each one is a
        /// dictionary that holds at least the keys "situacao" and "venda". On any validation
        /// failure it throws an exception whose message starts with "#".
        /// </summary>
        public static List<Dictionary<string, object>> BuscarReservasIDs(IntegradorController.Parametros parametros, ref Token token)
        {
            cWS ws;
            List<Dictionary<string, dynamic>> pendentes = new List<Dictionary<string, dynamic>>();
            var url = "";
            var reserva = "";
            // Replaces the caller's token through ref with a new token validated for "InfoTravel",
            // and that token is then passed to the REST call.
            using (token = new Token())
            {
                token.ValidarToken("InfoTravel", ref token);
            }

            using (ws = new cWS())
            {
                // The integrator is looked up by its name and must be active (flativo = 1). Its
                // dsurl2 is the base URL of the backoffice API.
                ws.addWhere("dsws", parametros.Integrador);
                ws.addWhere("flativo", 1);
                ws.CarregarObj();
                if (!ws.temregistro)
                    throw new Exception("#Integrador " + parametros.Integrador + " não foi localizado.");
                                
                var parans = "";
                if (!string.IsNullOrEmpty(parametros.Localizador))
                {
                    url = ws.dsurl2 + "backoffice/booking/" + parametros.Localizador;
                }
                else
                {
                    // Without a locator, the search covers the whole issue date: start and end are
                    // both DataEmissao, from 00:00 to 23:59, limited to bookings created in that
                    // window with status CONFIRMED.
                    parans = "start=" + (string.IsNullOrEmpty(parametros.DataEmissao) ? "" : parametros.DataEmissao);
                    parans += "&end=" + (string.IsNullOrEmpty(parametros.DataEmissao) ? "" : parametros.DataEmissao);
                    parans += string.IsNullOrEmpty(parans) ? "" : "&";
                    parans += "&searchType=CREATION";
                    parans += "&bookingStatus=CONFIRMED";
                    parans += "&hourStart=00:00";
                    parans += "&hourEnd=23:59";
                    url = ws.dsurl2 + "backoffice/booking/search?" + parans;
                }

                IRestResponse response;
                response = Rest.GetRequest(parametros.Integrador, "", url, token);

                #region Valida retorno da integração
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    Utils.GravarErro("Retorno info travel " + response.Content);
                    error erro = JsonConvert.DeserializeObject<error>(response.Content);
                    // An error body whose code is 400 is reported as "booking not found". Every
                    // other non-OK status gives a generic portal error.
                    if (erro.code == 400)
                        throw new Exception("#Reserva " + parametros.Localizador + " não foi localizada.");
                    else
                        throw new Exception("#Portal InfoTravel retornou com erro.");
                }

                int venda = 0;
                if (!string.IsNullOrEmpty(parametros.Localizador))
                {
                    InfoTravelBooking info = JsonConvert.DeserializeObject<InfoTravelBooking>(response.Content);
                    BookingID b = new BookingID();
                    b.id = info.bookingDetail.id;
                    venda = info.bookingDetail.id;
                    b.status = info.bookingDetail.status;
                    // For a single booking, reserva depends on the booking status and import type.
                    // If the booking is not CONFIRMED, reserva is empty. If it is confirmed and
                    // the import type is "Importação Automática", reserva is an insert into
                    // #temp_reservas_IT. For any other import type, reserva is just the code, for
                    // example "IT12345" when the id is 12345.
                    reserva = b.status == "CONFIRMED" ? parametros.TipoImportacao == "Importação Automática" ? "insert into #temp_reservas_IT (reserva) values ('IT"+ b.id+"'); " : "IT" + b.id : ""; 
                }
                else
                {
                    // The search returns a list of ids. An empty list throws, and otherwise each
                    // id becomes one insert statement, so ids 10 and 11 give two concatenated
                    // inserts of 'IT10' and 'IT11'. In this branch venda stays 0.
                    List<BookingID> quantidade = JsonConvert.DeserializeObject<List<BookingID>>(response.Content);
                    if (!quantidade.Any())
                    {
                        throw new Exception("#Não foram encontras reservas para essa data.");
                    }
                    reserva = string.Concat(quantidade.Select(b => "insert into #temp_reservas_IT (reserva) values ('IT" + b.id + "'); "));
                }
                #endregion

                using (cVendaItensEmissivo venda_emissivo = new cVendaItensEmissivo())
                {
                    // An empty reserva means no confirmed booking was read (the status was not
                    // CONFIRMED).
                    if (string.IsNullOrEmpty(reserva))
                    {
                        throw new Exception(string.Format("#Verifique o status da reserva {0} se está confirmada.", venda));
                    }
                    // The inserts or code built above are handed to the query that selects which
                    // of these bookings have not yet been imported.
                    pendentes = venda_emissivo.SelecionarReservasNaoImportadas(reserva, parametros.TipoImportacao, false);
                    if (!pendentes.Any() && parametros.TipoImportacao == "Importação Automática")
                        throw new Exception(string.Format("#Não tem reservas {0} para importar {1}", venda, System.Net.HttpStatusCode.BadRequest));

                    // For a manual import, a first row whose situacao is 0 or 1 means the booking
                    // already belongs to a sale, so the import stops and reports that sale number.
                    if (pendentes.Any() && (pendentes[0]["situacao"] == 0 || pendentes[0]["situacao"] == 1) && parametros.TipoImportacao == "IMP.MANUAL")
                                throw new Exception(string.Format("#Reserva {0} Importada para venda {1}", parametros.Localizador, pendentes[0]["venda"]));
                }
            }
                return pendentes;
        }

        public static void IntegrarVendaInfoTravel(IntegradorController.Parametros parametros, string reserva, ref Token token, ref int venda)
        {
            // The steps run in a fixed order. GerarParametosVenda loads the static defaults and
            // the starting sequence before any items are built. DistribuirServicosPacotes runs
            // before the Carregar methods, so that services inside packages are included as
            // ordinary bookings.
            ExtraCalculado = false;
            BookingDetail bookingDetail = BuscarResarvaPorID(parametros, reserva, token);
            int sequenciaDeItensDaVenda = 0;
            Dictionary<string, object> parametrosIntregrador = new Dictionary<string, object>();
            List<VendaItensEmissivo> itensEmissivo = new List<VendaItensEmissivo>();

            sequenciaDeItensDaVenda = GerarParametosVenda(parametros);

            List<Pagamentos> pagamentos = GerarPagamentos(bookingDetail);
            VendasEmissivo vendasEmissivo = GerarVenda(bookingDetail, parametros, ref parametrosIntregrador);
            DistribuirServicosPacotes(bookingDetail);
            // sequenciaDeItensDaVenda and parametrosIntregrador are passed by ref through hotels,
            // then air, then services. This keeps item numbers going up across all three lists
            // instead of restarting for each one.
            itensEmissivo.AddRange(CarregarHoteis(bookingDetail, ref sequenciaDeItensDaVenda, vendasEmissivo, ref parametrosIntregrador));
            itensEmissivo.AddRange(CarregarAereos(bookingDetail, ref sequenciaDeItensDaVenda, vendasEmissivo, ref parametrosIntregrador));
            itensEmissivo.AddRange(CarregarServicos(bookingDetail, ref sequenciaDeItensDaVenda, vendasEmissivo, ref parametrosIntregrador));
            SalvarVenda(bookingDetail, vendasEmissivo, itensEmissivo, pagamentos, parametros, ref venda);
        }

        /// <summary>
        /// Copies every booking nested in bookingDetail.bookingPackages into
        /// bookingDetail.bookings, creating that list if it is null. Each package booking becomes a
        /// new Booking carrying its locators, status, fares, names and other shared fields, plus
        /// whichever service parts are set. If there are no packages, nothing changes.
        /// </summary>
        private static void DistribuirServicosPacotes(BookingDetail bookingDetail)
        {
            // Copies only the service parts that are not null (air, hotel, circuit, transfer,
            // tour, package, ticket, vehicle, insurance), so the parts the package booking does
            // not use stay null on the target.
            void SelecionarServico(Booking servico, Booking booking)
            {
                if (servico.bookingAir != null)
                {
                    booking.bookingAir = servico.bookingAir;
                }
                if (servico.bookingHotel != null)
                {
                    booking.bookingHotel = servico.bookingHotel;
                }
                if (servico.bookingCircuit != null)
                {
                    booking.bookingCircuit = servico.bookingCircuit;
                }
                if (servico.transfer != null)
                {
                    booking.transfer = servico.transfer;
                }
                if (servico.tour != null)
                {
                    booking.tour = servico.tour;
                }
                if (servico.servicePackage != null)
                {
                    booking.servicePackage = servico.servicePackage;
                }
                if (servico.ticket != null)
                {
                    booking.ticket = servico.ticket;
                }
                if (servico.vehicle != null)
                {
                    booking.vehicle = servico.vehicle;
                }
                if (servico.insurance != null)
                {
                    booking.insurance = servico.insurance;
                }
            }

            if (bookingDetail.bookingPackages == null)
                return;

            Booking booking = new Booking();
            if (bookingDetail.bookings == null)
            {
                bookingDetail.bookings = new List<Booking>();
            }
            foreach (Booking servicosDoPacote in bookingDetail.bookingPackages.SelectMany(pacotes => pacotes.bookings))
            {
                booking.locators = servicosDoPacote.locators;
                booking.status = servicosDoPacote.status;
                booking.cancellationPolicies = servicosDoPacote.cancellationPolicies;
                booking.provider = servicosDoPacote.provider;
                booking.integrator = servicosDoPacote.integrator;
                booking.destination = servicosDoPacote.destination;
                booking.names = servicosDoPacote.names;
                booking.fares = servicosDoPacote.fares;
                booking.nationality = servicosDoPacote.nationality;
                booking.remarks = servicosDoPacote.remarks;
                booking.credentialId = servicosDoPacote.credentialId;
                booking.version = servicosDoPacote.version;
                booking.expirationDate = servicosDoPacote.expirationDate;
                booking.destination = servicosDoPacote.destination;
                
                SelecionarServico(servicosDoPacote, booking);

                bookingDetail.bookings.Add(booking);
                // A fresh Booking is created after every Add, so each list entry is its own object
                // rather than one instance overwritten on every pass.
                booking = new Booking();
            }
        }

        /// <summary>
        /// Besides returning the next item sequence for parametros.Venda, this method sets the
        /// static ServicosPadroes and PerextraLucro as side effects. The parameter and sale-item
        /// helpers are built on the integrator's transaction, so all three reads share it.
        /// </summary>
        private static int GerarParametosVenda(IntegradorController.Parametros parametros)
        {
            int sequenciaDeItensDaVenda;
            using (cIntegrador integrador = new cIntegrador())
            {
                ServicosPadroes = integrador.BuscarServicoPadrao(false);
                cParametros parametro = new cParametros(integrador.trasacao);
                PerextraLucro = parametro.BuscarPercentualComissionamentoExtra();
                cVendaItensEmissivo vendaEmissivo = new cVendaItensEmissivo(integrador.trasacao);
                sequenciaDeItensDaVenda = vendaEmissivo.BuscarSequenciaDeItens(parametros.Venda);
            }

            return sequenciaDeItensDaVenda;
        }
    }
}
