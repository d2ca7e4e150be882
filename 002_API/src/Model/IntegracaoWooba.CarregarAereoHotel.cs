/*
 * Turns a sale's detail records into sale items with their passengers, one path for air and one
 * for hotel. The air path groups passengers by type code (ADT, then CHD, then INF) and builds one
 * item per non-empty group, adding up each passenger's prices. The hotel path builds one item per
 * room of each reservation and shares the reservation's amounts evenly among rooms, guests and
 * nights. Both paths reset the shared static fields (Markups, MkpFarePrice, FuelFee, sequenciaPax,
 * Over) before each item, and AdicionarPax reads sequenciaPax, so the counter must be raised
 * before each passenger is added. Errors are passed to Utils.OnException together with the first
 * record's locator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using Seguranca;
using System.Data.Common;
using System.Data;

namespace API.Model
{
	public static partial class IntegracaoWooba
	{
		/// <summary>
		/// Builds one item per group from SepararVendaPorTipoDePaxAereo.
		/// FlightPassengersPricingData is handed the group's first passenger, which is the one that
		/// SepararVendaPorTipoDePaxAereo gave the group's CommercialDetail. If Utils.OnException
		/// returns, the list of items finished so far is returned.
		/// </summary>
		static List<VendaItensEmissivo> CarregarDadosAereo(cWS API, List<DadosDaVenda> DetalhesDaVenda, Seguranca.cMoeda moedaPadrao, VendasEmissivo DadosGerais, decimal TotalRepasse, ref List<Flight> Flights, ref string nImportadorVenda)
		{
			VendaItensEmissivo item;
			cPerEmpresa PerComercialEmpresa;
			cPerRepasse PerComercialRepasse;
			decimal valorConvertido;

			List<VendaItensEmissivo> _item = new List<VendaItensEmissivo>();
			List<List<Passenger>> flightBookingsRoutesGroups;
			// Separar Paxs por tipo
			flightBookingsRoutesGroups = SepararVendaPorTipoDePaxAereo(DetalhesDaVenda);

			try
			{
				// Each id is joined with a leading space, so ids "A" and "B" give " A B".
				string WoobaId = DetalhesDaVenda.Aggregate("", (current, venda) => current + " " + venda.Request.TransactionUniqueId);
				foreach (List<Passenger> flightBookingGroup in flightBookingsRoutesGroups)
				{
					// Zerando valores
					Markups = new decimal(0, 0, 0, false, 2);
					MkpFarePrice = new decimal(0, 0, 0, false, 2); ;
					FuelFee = new decimal(0, 0, 0, false, 2);
					sequenciaPax = 0;
					item = new VendaItensEmissivo();
					Over = new MonetaryInfo();

					CarregarDadosItemAereo(DetalhesDaVenda, ref item, ref Flights);
					ParamentrosDoServico(DadosGerais, item, out PerComercialEmpresa, out PerComercialRepasse);
					// Pegar valores
					FlightPassengersPricingData(flightBookingGroup[0]);


					List<VendaPax> PAX = new List<VendaPax>();
					foreach (Passenger itemPax in flightBookingGroup)
					{
						// Valor de tarifa
						item.NTARIFAMO += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "FarePrice", out valorConvertido);
						item.NTARIFA += valorConvertido;

						// Taxa de Embarque
						item.NTAXAEMBARQUEMO += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "Tax", out valorConvertido);
						item.NTAXAEMBARQUE += valorConvertido;

						// DU
						item.NTAXADUMO += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "Du", out valorConvertido);
						item.NTAXADU += valorConvertido;

						// Operadora decides where Fee goes. When it is 1, Fee goes to NADICLUCRO.
						// Otherwise it goes to NOUTRASTAXAS, which also receives RemissionFee and
						// the EMD amounts.
						if (Operadora == 1)
						{
							// FEE
							item.NADICLUCROMO += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "Fee", out valorConvertido);
							item.NADICLUCRO += valorConvertido;
						}
						else
						{
							// FEE
							item.NOUTRASTAXASMO += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "Fee", out valorConvertido);
							item.NOUTRASTAXAS += valorConvertido;
						}

						// Rav
						item.NRAVMO += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "Rav", out valorConvertido);
						item.NRAV += valorConvertido;

						// Remission FEE
						item.NOUTRASTAXASMO += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "RemissionFee", out valorConvertido);
						item.NOUTRASTAXAS += valorConvertido;

						// Markup
						Markups += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "Markup", out valorConvertido);
						MkpFarePrice += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "MkpFarePrice", out valorConvertido);
						FuelFee += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "FuelFee", out valorConvertido);

						//SeatFee
						item.SEATFEE += FlightPassengerPrice(itemPax, moedaPadrao, "Sale", "SeatFee", out valorConvertido);

						// The counter is raised before AdicionarPax, so the first passenger of
						// each group gets idSeqPax 1.
						sequenciaPax++;

						item.NPAX += 1;
						// These are rewritten on every pass, so after the loop they hold the
						// values for the whole group.
						item.NQUANTIDADE = item.NPAX;
						item.NTAXADUCOB = item.NTAXADU;
						item.NPERDESCONTO = item.NTARIFA > decimal.Zero ? decimal.Zero / item.NTARIFA : decimal.Zero;
						item.NVALORDESCONTO = decimal.Zero;
						item.NVALORDESCONTOMO = decimal.Zero;
						// An EMD counts for every passenger whose first name and surname match it.
						// Its amount is added unchanged to both other-tax fields.
						decimal valorEmd = EMDS.Where(x => x.Passenger.Person.FirstName == itemPax.Person.FirstName && x.Passenger.Person.Surname == itemPax.Person.Surname).Select(x => x.Amount).Sum();
						item.NOUTRASTAXASMO += valorEmd;
						item.NOUTRASTAXAS += valorEmd;
						// Adiciona os passageiros
						AdicionarPax(PAX, DetalhesDaVenda[0], itemPax, item);
					}
					item.PAX = PAX;
					item.WOOBAID = WoobaId;
					// Calcular valores
					CalcularValoresItem(API, DadosGerais, ref item, ref TotalRepasse, PerComercialEmpresa, PerComercialRepasse, moedaPadrao);
					nImportadorVenda = item.NIMPORTADORVENDA;
					_item.Add(item);
					item = new VendaItensEmissivo();
				}

			}
			catch (Exception ex)
			{
				Utils.OnException("#Erro ao carregar dados do item - Localizador: " + DetalhesDaVenda[0].Transaction.Header.Locator + " - " + ex.Message, HttpStatusCode.BadRequest, false);
			}

			return _item;
		}
		/// <summary>
		/// Returns an empty list when no record has a hotel reservation. Each room of each
		/// reservation becomes an item. Every room gets the full guest list from
		/// SepararVendaPorTipoDePaxHotel, and the reservation's amounts are divided evenly among
		/// its rooms.
		/// </summary>
		static List<VendaItensEmissivo> CarregarDadosHotel(cWS API, List<DadosDaVenda> DetalhesDaVenda, Seguranca.cMoeda moedaPadrao, VendasEmissivo DadosGerais, decimal TotalRepasse, ref string nImportadorVenda)
		{
			VendaItensEmissivo item;
			cPerEmpresa PerComercialEmpresa;
			cPerRepasse PerComercialRepasse;
			decimal valorConvertido;
			List<VendaItensEmissivo> _item = new List<VendaItensEmissivo>();

			try
			{
				string WoobaId = DetalhesDaVenda.Aggregate("", (current, venda) => current + " " + venda.Request.TransactionUniqueId);

				// Reservations are collected from every sale record that has a
				// HotelReservationDetail.
				List<HotelReservationDetail> ReservationDetails = DetalhesDaVenda.Where(x => x.Transaction.ProductDetail.HotelReservationDetail != null).Select(x => x.Transaction.ProductDetail.HotelReservationDetail).ToList();

				// Existe alguma hospedagem?
				if (!ReservationDetails.Any())
				{
					return _item;
				}

				// The guests come from the first room of each record, ordered ADT, then CHD, then
				// INF.
				List<Passenger> PaxType = SepararVendaPorTipoDePaxHotel(DetalhesDaVenda);


				foreach (HotelReservationDetail RD in ReservationDetails)
				{
					foreach (Rooms Room in RD.Rooms)
					{
						List<VendaPax> PAX = new List<VendaPax>();
						item = new VendaItensEmissivo();
						// The shared static fields are reset for each room as the air path resets them for
						// each passenger group, so guests are numbered from 1 and no air values carry over.
						Markups = MkpFarePrice = FuelFee = 0.00M;
						sequenciaPax = 0;
						Over = new MonetaryInfo();

						// Carregar dados que são do item
						CarregarDadosItemHotel(DetalhesDaVenda, ref item);
						ParamentrosDoServico(DadosGerais, item, out PerComercialEmpresa, out PerComercialRepasse);

						decimal TarifaSemMarkup = new decimal(0, 0, 0, false, 2);
						decimal Tarifa = new decimal(0, 0, 0, false, 2);

						// Adiciona os passageiros
						foreach (Passenger Pax in PaxType)
						{
							sequenciaPax++;
							item.NPAX += 1;
							AdicionarPax(PAX, DetalhesDaVenda[0], Pax, item);
						}

						// Separa passageiros
						item.NADT = PaxType.Where(x => x.TypeCode == "ADT").Count();
						item.NCHD = PaxType.Where(x => x.TypeCode == "CHD").Count();
						item.NCOLO = PaxType.Where(x => x.TypeCode == "INF").Count();


						item.NPERDESCONTO = item.NTARIFA > decimal.Zero ? decimal.Zero / item.NTARIFA : decimal.Zero;
						item.NVALORDESCONTO = decimal.Zero;
						item.NVALORDESCONTOMO = decimal.Zero;

						// Captura valores
						TarifaSemMarkup = HotelPrice(RD, moedaPadrao, "Sale", "FarePrice", out valorConvertido) / RD.Rooms.Count();
						Tarifa += valorConvertido / RD.Rooms.Count();

						// Captura valores e diviri por dias e pessoas
						decimal tarifaRateada = Seguranca.funcoes.CalcularValorItem("/", Convert.ToDecimal(Tarifa), item.NPAX, item.NNOITES, 3);
						decimal tarifaSemMarkupRateada = Seguranca.funcoes.CalcularValorItem("/", Convert.ToDecimal(TarifaSemMarkup), item.NPAX, item.NNOITES, 3);

						// Captura valores
						decimal Taxa = HotelPrice(RD, moedaPadrao, "Sale", "Tax", out valorConvertido) / RD.Rooms.Count();
						decimal TaxaRav = valorConvertido / RD.Rooms.Count();

						// Captura valores e diviri por dias e pessoas
						decimal taxaRateada = Seguranca.funcoes.CalcularValorItem("/", Convert.ToDecimal(TaxaRav), item.NPAX, item.NNOITES, 3);
						decimal taxaEmbarque = Seguranca.funcoes.CalcularValorItem("/", Convert.ToDecimal(Taxa), item.NPAX, item.NNOITES, 3);

						// Setar valores
						item.NTAXAEMBARQUEMO = taxaRateada;
						item.NTAXAEMBARQUE = taxaEmbarque;
						item.NTARIFAMO = tarifaRateada;
						item.NTARIFA = tarifaSemMarkupRateada;

						// Calcular valores
						CalcularValoresItemHotel(API, DadosGerais, ref item, ref TotalRepasse, PerComercialEmpresa, PerComercialRepasse, moedaPadrao);

						item.PAX = PAX;
						item.WOOBAID = WoobaId;
						nImportadorVenda = item.NIMPORTADORVENDA;
						_item.Add(item);
					}
				}


			}
			catch (Exception ex)
			{
				Utils.OnException("#Erro ao carregar dados do item Hotel - Localizador: " + DetalhesDaVenda[0].Transaction.Header.Locator + " - " + ex.Message, HttpStatusCode.BadRequest, false);
			}

			return _item;
		}

		#region Métodos auxiliares


		/// <summary>
		/// Collects the guests of Rooms[0] from every record, so each record needs a
		/// HotelReservationDetail with at least one room. Otherwise the exception is reported with
		/// true as the last argument.
		/// </summary>
		static List<Passenger> SepararVendaPorTipoDePaxHotel(List<DadosDaVenda> dadosDaVenda)
		{
			List<Passenger> SeparPorTipoPax(string tipoPax)
			{
				return dadosDaVenda.SelectMany(vendas => vendas.Transaction.ProductDetail.HotelReservationDetail.Rooms[0].Guests, (vendas, Pax) => new { vendas, Pax })
								   .Where(x => x.Pax.TypeCode == tipoPax)
								   .Select(x => x.Pax).ToList();
			}
			List<Passenger> list = new List<Passenger>();
			try
			{
				list.AddRange(SeparPorTipoPax("ADT"));
				list.AddRange(SeparPorTipoPax("CHD"));
				list.AddRange(SeparPorTipoPax("INF"));
			}
			catch (Exception ex)
			{
				Utils.OnException("#Erro ao separar item por pax - Localizador: " + dadosDaVenda[0].Transaction.Header.Locator + " - " + ex.Message, HttpStatusCode.BadRequest, true);
			}
			return list;
		}
		/// <summary>
		/// Groups are built only when the first record has an AirTicketDetail. Every record is then
		/// expected to have one, because the lambdas read it from each record.
		/// </summary>
		private static List<List<Passenger>> SepararVendaPorTipoDePaxAereo(List<DadosDaVenda> dadosDaVenda)
		{

			List<Passenger> SeparPorTipoPax(string tipoPax)
			{
				return dadosDaVenda.SelectMany(vendas => vendas.Transaction.ProductDetail.AirTicketDetail.Passengers, (vendas, Pax) => new { vendas, Pax })
								   .Where(x => x.Pax.TypeCode == tipoPax)
								   .Select(x => x.Pax).ToList();
			}
			List<List<Passenger>> paxType = new List<List<Passenger>>();

			try
			{
				if (dadosDaVenda[0].Transaction.ProductDetail.AirTicketDetail != null)
				{
					// Adt
					List<Passenger> ADT = SeparPorTipoPax("ADT");

					// The MonetaryDetail of the first record that holds an ADT passenger is
					// attached to the first ADT passenger. The pricing for the whole group is read
					// from that passenger.
					List<MonetaryDetail> ValoresADT = dadosDaVenda.Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Any(y => y.TypeCode == "ADT")).Select(x => x.Transaction.CommercialDetail.MonetaryDetail).FirstOrDefault();
					if (ADT.Any())
					{
						ADT[0].CommercialDetail = ValoresADT;
						paxType.Add(ADT);
					}

					// Chd
					List<Passenger> CHD = SeparPorTipoPax("CHD");
					List<MonetaryDetail> ValoresCHD = dadosDaVenda.Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Where(y => y.TypeCode == "CHD").Count() > 0).Select(x => x.Transaction.CommercialDetail.MonetaryDetail).FirstOrDefault();
					// Empty groups are skipped, so a group's position in the result does not show
					// its type. For example, a sale with only ADT and INF passengers yields two
					// groups.
					if (CHD.Any())
					{
						CHD[0].CommercialDetail = ValoresCHD;
						paxType.Add(CHD);
					}

					// INf
					List<Passenger> INF = SeparPorTipoPax("INF");
					List<MonetaryDetail> ValoresINF = dadosDaVenda.Where(x => x.Transaction.ProductDetail.AirTicketDetail.Passengers.Where(y => y.TypeCode == "INF").Count() > 0).Select(x => x.Transaction.CommercialDetail.MonetaryDetail).FirstOrDefault();
					if (INF.Any())
					{
						INF[0].CommercialDetail = ValoresINF;
						paxType.Add(INF);
					}
				}
			}
			catch (Exception ex)
			{
				Utils.OnException("#Erro ao separar item por pax - Localizador: " + dadosDaVenda[0].Transaction.Header.Locator + " - " + ex.Message, HttpStatusCode.BadRequest, true);
			}
			return paxType;
		}
		/// <summary>
		/// Builds the VendaPax record with zero ids and the date 0001-01-01 as birth date. idSeqPax
		/// comes from the shared sequenciaPax counter.
		/// </summary>
		static void AdicionarPax(List<VendaPax> _pax, DadosDaVenda DadosDaVenda, Passenger itemPax, VendaItensEmissivo item)
		{

			// Adiciona o Pax
			VendaPax Pax = new VendaPax();
			Pax.idVenda = 0;
			Pax.IDITEM = 0;
			Pax.idSeqPax = sequenciaPax;
			Pax.dsNome = itemPax.Person.FirstName;
			Pax.dsSobrenome = itemPax.Person.Surname;
			Pax.idFatAgrupada = 0;
			Pax.IdFatAgrupadaComissao = 0;
			Pax.dsLocalizador = DadosDaVenda.Transaction.Header.Locator;
			Pax.idCentroCustoPessoa = 0;
			Pax.dNascimento = Convert.ToDateTime("0001-01-01");

			// For air sales, this also sets the static TipoTicket from the first flight's
			// ClassOfService. For airline code "AD" the ticket field holds the locator, and for
			// other airlines it holds the passenger's ticket. The start and end ticket fields are
			// given the same value.
			if (DadosDaVenda.Transaction.ProductDetail.AirTicketDetail != null)
			{
				string Cia = DadosDaVenda.Transaction.ProductDetail.AirTicketDetail.Airline.Code;
				TipoTicket = DadosDaVenda.Transaction.ProductDetail.AirTicketDetail.Flights[0].ClassOfService;
				string Loc = DadosDaVenda.Transaction.Header.Locator;
				Pax.dsBilheteLocInicial = Cia == "AD" ? Loc : itemPax.Ticket;
				Pax.dsBilheteLocFinal = Pax.dsBilheteLocInicial;
			}

			_pax.Add(Pax);
		}


		#endregion
	}
}
