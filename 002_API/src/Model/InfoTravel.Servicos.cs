/*
 * Turns each confirmed booking that carries a transfer, ticket, tour, package, circuit, vehicle,
 * insurance, chip, experience or other service into a VendaItensEmissivo sale item.
 * CarregarServicos filters the bookings with SelecionarServicos, then for each one fills a single
 * reused item in order: fixed defaults, dates and supplier from CarregarDadosDoServico, tariffs
 * from ConverterTarifas, and then commissions, profit, client net and billing-currency amounts
 * derived from those tariffs. Item numbers carry on from the caller's sequenciaItens counter,
 * which is advanced by reference. Passengers are attached through AdicionarPax before the item is
 * stored and a fresh one is started.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seguranca;

namespace API.Model
{
	public static partial class InfoTravel
    {
		#region Metodos

		/// <summary>
		/// Returns one item per selected booking, or an empty list when bookingDetail.bookings is
		/// null; sequenciaItens ends at the last number used.
		/// </summary>
		private static List<VendaItensEmissivo> CarregarServicos(BookingDetail bookingDetail, ref int sequenciaItens, VendasEmissivo Vendas, ref Dictionary<string, object> consultor)
		{
			// Output is grouped by service type in this fixed order, with all transfers first and
			// all others last; within a group the input order is kept.
			IEnumerable<Booking> SelecionarServicos(List<Booking> bookings)
			{
				List<Booking> bookinglst = new List<Booking>();

				if(bookings == null)
                {
					return bookinglst;
                }

				bookinglst = bookings.Where(x => x.transfer != null && x.status == "CONFIRMED").Select(x => x).ToList();
				bookinglst.AddRange(bookings.Where(x => x.ticket != null && x.status == "CONFIRMED").Select(x => x).ToList());
				bookinglst.AddRange(bookings.Where(x => x.tour != null && x.status == "CONFIRMED").Select(x => x).ToList());
				bookinglst.AddRange(bookings.Where(x => x.servicePackage != null && x.status == "CONFIRMED").Select(x => x).ToList());
				bookinglst.AddRange(bookings.Where(x => x.bookingCircuit != null && x.status == "CONFIRMED").Select(x => x).ToList());
				bookinglst.AddRange(bookings.Where(x => x.vehicle != null && x.status == "CONFIRMED").Select(x => x).ToList());
				bookinglst.AddRange(bookings.Where(x => x.insurance != null && x.status == "CONFIRMED").Select(x => x).ToList());
				bookinglst.AddRange(bookings.Where(x => x.chip != null && x.status == "CONFIRMED").Select(x => x).ToList());
				bookinglst.AddRange(bookings.Where(x => x.experience != null && x.status == "CONFIRMED").Select(x => x).ToList());
				bookinglst.AddRange(bookings.Where(x => x.others != null && x.status == "CONFIRMED").Select(x => x).ToList());
				return bookinglst;
			}

			IEnumerable<Booking> servicos = SelecionarServicos(bookingDetail.bookings);
			List<VendaItensEmissivo> ret = new List<VendaItensEmissivo>();
			// Shared by the local function and the loop, so CarregarDadosDoServico writes straight
			// into the item currently being built.
			VendaItensEmissivo _servico = new VendaItensEmissivo();

			// Branches are not exclusive, so a booking with several service types ends up with the
			// dates, name and supplier of the last matching branch.
			void CarregarDadosDoServico(Booking servico)
			{
				Dictionary<string, dynamic> ident = new Dictionary<string, dynamic>();

				if(servico.transfer != null)
				{
					_servico.DDATAIN = servico.transfer.date;
					_servico.DDATAOUT = servico.transfer.endDate;
					_servico.DSDESCRICAO1 = servico.transfer.name;
					// Transfer, insurance, chip and experience look up the supplier by
					// servico.integrator; the other types use servico.provider.name. When the
					// returned Id is 19723, an internal note asks for that supplier to be
					// registered.
					ident = Integrador.PegarDadoIntegrador(servico.integrator, ServicosPadroes["Servico"], false);
					_servico.DSOBSINTERNA = ident["Id"] == 19723 ? "Cadastrar no integrador o fornecedor: " + servico.integrator : "";
				}

				if(servico.servicePackage != null)
                {
					_servico.DDATAIN = servico.servicePackage.date;
					_servico.DDATAOUT = servico.servicePackage.date;
					_servico.DSSERVICO = servico.servicePackage.name;
					ident = Integrador.PegarDadoIntegrador(servico.provider.name, ServicosPadroes["Servico"], false);
					_servico.DSOBSINTERNA = ident["Id"] == 19723 ? "Cadastrar no integrador o fornecedor: " + servico.provider.name : "";
				}

				if(servico.ticket != null)
                {
					_servico.DDATAIN = servico.ticket.date;
					_servico.DDATAOUT = servico.ticket.endDate;
					_servico.DSSERVICO = servico.ticket.name;
					ident = Integrador.PegarDadoIntegrador(servico.provider.name, ServicosPadroes["Servico"], false);
					_servico.DSOBSINTERNA = ident["Id"] == 19723 ? "Cadastrar no integrador o fornecedor: " + servico.provider.name : "";
				}

				if(servico.tour != null)
                {
					_servico.DDATAIN = servico.tour.date;
					_servico.DDATAOUT = servico.tour.date;
					_servico.DSSERVICO = servico.tour.name;
					ident = Integrador.PegarDadoIntegrador(servico.provider.name, ServicosPadroes["Servico"], false);
					_servico.DSOBSINTERNA = ident["Id"] == 19723 ? "Cadastrar no integrador o fornecedor: " + servico.provider.name : "";
				}

				if(servico.bookingCircuit != null)
                {
					_servico.DDATAIN = servico.bookingCircuit.startDate;
					_servico.DDATAOUT = servico.bookingCircuit.endDate;
					_servico.DSSERVICO = servico.bookingCircuit.name;
					ident = Integrador.PegarDadoIntegrador(servico.provider.name, ServicosPadroes["Servico"], false);
					_servico.DSOBSINTERNA = ident["Id"] == 19723 ? "Cadastrar no integrador o fornecedor: " + servico.provider.name : "";
				}

				if(servico.vehicle != null)
                {
					_servico.DDATAIN = servico.vehicle.pickUpDate;
					_servico.DDATAOUT = servico.vehicle.dropOffDate;
					_servico.DSSERVICO = servico.vehicle.name;
					ident = Integrador.PegarDadoIntegrador(servico.provider.name, ServicosPadroes["Servico"], false);
					_servico.DSOBSINTERNA = ident["Id"] == 19723 ? "Cadastrar fornecedor " + servico.provider.name + " no integrador." : "";
				}

				if(servico.insurance != null)
                {
					_servico.DDATAIN = servico.insurance.date;
					_servico.DDATAOUT = servico.insurance.endDate;
					_servico.DSSERVICO = servico.insurance.name;
					ident = Integrador.PegarDadoIntegrador(servico.integrator, ServicosPadroes["Servico"], false);
					_servico.DSOBSINTERNA = ident["Id"] == 19723 ? "Cadastrar fornecedor " + servico.integrator + " no integrador." : "";
				}

				// Chip sets no dates, so DDATAIN and DDATAOUT keep the values of the freshly
				// created item.
				if(servico.chip != null)
                {
					_servico.DSSERVICO = servico.chip.name;
					ident = Integrador.PegarDadoIntegrador(servico.integrator, ServicosPadroes["Servico"], false);
					_servico.DSOBSINTERNA = ident["Id"] == 19723 ? "Cadastrar fornecedor " + servico.integrator + " no integrador." : "";
				}

				if(servico.experience != null)
                {
					_servico.DSSERVICO = servico.experience.name;
					_servico.DDATAIN = servico.experience.date;
					_servico.DDATAOUT = servico.experience.date;
					ident = Integrador.PegarDadoIntegrador(servico.integrator, ServicosPadroes["Servico"], false);
					_servico.DSOBSINTERNA = ident["Id"] == 19723 ? "Cadastrar fornecedor " + servico.integrator + " no integrador." : "";
                }

				if(servico.others != null)
                {
					_servico.DSSERVICO = servico.others.name;
					_servico.DDATAIN = servico.others.date;
					_servico.DDATAOUT = servico.others.date;
					ident = Integrador.PegarDadoIntegrador(servico.provider.name, ServicosPadroes["Servico"], false);
					_servico.DSOBSINTERNA = ident["Id"] == 19723 ? "Cadastrar fornecedor " + servico.integrator + " no integrador." : "";
                }

				// Every booking that reaches here matched at least one branch above, so ident
				// holds the lookup keys. The national service id is used when the destination
				// country code equals the booking's nationality; otherwise the international one
				// is used.
				_servico.IDSERVICO = servico.destination.countryCode == servico.nationality ? ident["Nacional"] : ident["InterNacional"];
				_servico.IDMOEDACOB = ident["MoedaCobranca"];
				_servico.IDFORNECEDOR = ident["Id"];
				_servico.IDPRESTADOR = 0;
				// Transfers name the provider from the booking itself; every other type takes the
				// name returned by the lookup.
				_servico.DSNOMEPRESTADOR = servico.transfer != null ? servico.provider.name : ident["Nome"];

			};

			int sequencia = 1;
			ValorTarifas _ValorTarifas = new ValorTarifas();

			// SelecionarServicos already yields nothing for null bookings, so this only makes the
			// empty result explicit.
			if(bookingDetail.bookings == null)
            {
				return ret;
            }

			foreach (Booking servico in servicos)
            {
				// Pre-increment, so a caller passing 4 gets items 5, 6 and onward.
				_servico.IDSEQITENS = ++sequenciaItens;
				_servico.DSTIPOPAX = "ADT";
				// NPAX counts every name, while NADT and NCHD below count only ADT and CHD names,
				// so other types are in NPAX only.
				_servico.NPAX = servico.names.Count;
				_servico.NNOITES = 1;
				_servico.NFORMALANCAMENTO = 0;
				_servico.NFORMAPAGAMENTO = 1;
				_servico.NIMPORTADORVENDA = string.Format("IT{0}", bookingDetail.id);
				_servico.DVENCIMENTOFORNECEDOR = DataVencimento;

				CarregarDadosDoServico(servico);

				// _ValorTarifas is created once, outside the loop, and handed to ConverterTarifas
				// for every booking; its currency, exchange rate and pass-on percentage are read
				// further down.
				ConverterTarifas(bookingDetail, null, null, null, servico, _servico, _ValorTarifas);
				// The first INTERNAL locator is read; with none, Convert.ToInt32 of a null string
				// gives 0, so the id becomes "0". A non-numeric code throws FormatException.
				_servico.IDINFOTRAVEL = Convert.ToInt32(servico.locators.Where(x => x.type == "INTERNAL").Select(x => x.code).FirstOrDefault()).ToString();
				// Needs at least one payment on the booking detail; an empty list throws.
				_servico.DDATAEMISSAOITEM = bookingDetail.payments[0].include;
				_servico.DSDESTINOHOTEL = servico.destination.name;
				_servico.DSCIDADEPRESTADOR = servico.destination.name;
				_servico.ESTADO = "";
				_servico.NADT = servico.names.Where(x => x.type == "ADT").Count();
				_servico.NCHD = servico.names.Where(x => x.type == "CHD").Count();
				_servico.DSTAXABRL = "S";
				_servico.NQUANTIDADE = _servico.NPAX;
				_servico.DSLOCALIZADORHOTEL = PegarLocalizadorServico(servico);

				// Stays zero, so it adds nothing to the client net below.
				decimal valorTaxaTransito = 0.00M;

				_servico.IDMOEDA = _ValorTarifas.MoedaItem["Id"];
				_servico.NBASECOMISSAOMO = _servico.NTARIFAMO;
				_servico.NBASECOMISSAO = _servico.NTARIFA;
				_servico.NCOMISSAOOVERMO = 0;
				_servico.NCOMISSAOOVER = 0;
                _servico.NPERPROMOTOR = PercentualPromotor;
                _servico.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                _servico.NCOMISSAOEMPRESAMO = _servico.NCOMISSAONORMALMO;
				_servico.NCOMISSAOEMPRESA = _servico.NCOMISSAONORMAL;
				_servico.NPERCOMISSAOREPASSE = PercentualEmpresa.CalcularComissaoRepasse(_servico, Vendas, _ValorTarifas.PercentualRepasse);
				_servico.NFORMAPAGAMENTO = 1;
				_servico.NFORMALANCAMENTO = 0;
				_servico.NCAMBIOCLIENTE = _ValorTarifas.Cambio;
				_servico.NCAMBIOFORNECEDOR = _ValorTarifas.Cambio;
				// For example, a tariff of 200.00 with a 5% promoter share gives 10.00.
				_servico.NCOMISSAOPROMOTORMO = Math.Round((_servico.NTARIFAMO * _servico.NPERPROMOTOR) / 100, 2);
				_servico.NCOMISSAOPROMOTOR = Math.Round((_servico.NTARIFA * _servico.NPERPROMOTOR) / 100, 2);
				decimal NVALORIRRFMO = 0.00M;
				// NVALORIRRFMO is passed by value and stays 0.00, so both IRRF amounts stored
				// below are zero.
				_servico.NPERIRRF = CalcularPercentualIRRF(NVALORIRRFMO, _servico.NTOTALNET);
				_servico.NVALORIRRFMO = NVALORIRRFMO;
				_servico.NVALORIRRF = NVALORIRRFMO;
				_servico.NVALORDESCONTOMO = Seguranca.funcoes.CalcularValorItem("/", _servico.NTOTALDESCONTOMO, _servico.NPAX, 0, 3);
				_servico.NVALORDESCONTO = Seguranca.funcoes.CalcularValorItem("/", _servico.NTOTALDESCONTO, _servico.NPAX, 0, 3);
				// This is the discount share of the full foreign tariff. For example, 30.00
				// discount over 2 pax at 150.00 gives 10.00%. A zero tariff gives 0.
				_servico.NPERDESCONTO = (_servico.NTARIFAMO * _servico.NPAX) != 0 ? Math.Round((_servico.NTOTALDESCONTOMO * 100) / (_servico.NTARIFAMO * _servico.NPAX), 2) : 0;
				// For example, a tariff of 300.00 at 10% pass-on gives 30.00; with an NRAV of 5.00
				// the line after next stores 35.00, while the normal pass-on fields keep 30.00.
				decimal comissaoRepasse = Math.Round((_servico.NTARIFA * _servico.NPERCOMISSAOREPASSE) / 100, 2);
				decimal comissaoRepasseMO = Math.Round((_servico.NTARIFAMO * _servico.NPERCOMISSAOREPASSE) / 100, 2);
				_servico.NCOMISSAOREPASSEMO = comissaoRepasseMO + _servico.NRAVMO;
				_servico.NCOMISSAOREPASSE = comissaoRepasse + _servico.NRAV;
				_servico.NCOMISSAONORMALREPASSEMO = comissaoRepasseMO;
				_servico.NCOMISSAONORMALREPASSE = comissaoRepasse;
				_servico.NCOMISSAOREMARCREPASSEMO = 0;
				_servico.NCOMISSAOREMARCREPASSE = 0;
				// Per-pax profit is the normal commission minus pass-on and promoter commission,
				// plus the extras profit spread over the pax. NPAX must not be zero here, as
				// decimal division by zero throws.
				_servico.NLUCROVENDAMO = _servico.NCOMISSAONORMALMO - comissaoRepasseMO - _servico.NCOMISSAOPROMOTORMO + Math.Round((_servico.NADICEXTRASLUCROMO / _servico.NPAX), 2);
				_servico.NLUCROVENDA = _servico.NCOMISSAONORMAL - comissaoRepasse - _servico.NCOMISSAOPROMOTOR + Math.Round((_servico.NADICEXTRASLUCRO / _servico.NPAX), 2); 
				
				// Pass-on totals are the per-pax amounts times the pax count, including RAV.
				_servico.NTOTALREPASSE = _servico.NCOMISSAOREPASSE * _servico.NPAX;
				_servico.NTOTALREPASSEMO = _servico.NCOMISSAOREPASSEMO * _servico.NPAX;
				_servico.NPAGODIRETO = 0;
				_servico.NPAGODIRETOMO = 0;
				// With sequencia at 1 for the whole loop, each item is recorded as fully paid by
				// other means.
				_servico.NPAGOOUTROSMO = sequencia == 1 ? _servico.NTOTALITEMMO : 0.00M;
				_servico.NPAGOOUTROS = sequencia == 1 ? _servico.NTOTALITEM : 0.00M;
				// For example, a 500.00 total, 20.00 extras and 35.00 pass-on for 2 pax gives 500
				// + 20 − 70 = 450.00, as IRRF and transit fee are zero.
				_servico.NETCLIENTEMO = _servico.NTOTALITEMMO + _servico.NADICEXTRASMO - (_servico.NCOMISSAOREPASSEMO * _servico.NPAX) + _servico.NVALORIRRFMO + valorTaxaTransito;
				_servico.NETCLIENTE = _servico.NTOTALITEM + _servico.NADICEXTRAS - (_servico.NCOMISSAOREPASSE * _servico.NPAX) + _servico.NVALORIRRF + valorTaxaTransito;
				_servico.NTAXADUCOB = 0;
				_servico.NSEGUROSCOB = 0;
				_servico.NOUTRASTAXASCOB = 0;
				_servico.NCOMISSAOOVERCOB = 0;
				_servico.NTAXACCCFCOB = 0;
				_servico.NPAGODIRETOCOB = 0;
				// An IDMOEDACOB of 1 picks the fields without the MO suffix; any other value picks
				// the MO ones.
				_servico.NTARIFACOB = _servico.IDMOEDACOB == 1 ? _servico.NTARIFA : _servico.NTARIFAMO;
				_servico.NTARIFANETCOB = _servico.IDMOEDACOB == 1 ? _servico.NTARIFANET : _servico.NTARIFANETMO;
				_servico.NTAXAEMBARQUECOB = 0;
				_servico.NCOMISSAONORMALCOB = _servico.IDMOEDACOB == 1 ? _servico.NCOMISSAONORMAL : _servico.NCOMISSAONORMALMO;
				_servico.NCOMISSAOEMPRESACOB = _servico.IDMOEDACOB == 1 ? _servico.NCOMISSAOEMPRESA : _servico.NCOMISSAOEMPRESAMO;
				// NFORMALANCAMENTO was set to 0 above, so this takes the MO net total.
				_servico.NTOTALNETCOB = _servico.NFORMALANCAMENTO == 0 ? _servico.NTOTALNETMO : _servico.NTOTALNET;
				_servico.NTAXADUCOB = 0;
				_servico.NSEGUROSCOB = 0;
				_servico.NOUTRASTAXASCOB = 0;
				_servico.NCOMISSAOOVERCOB = 0;
				_servico.NTAXACCCFCOB = 0;

				// Passengers are added before the item is stored. The new instance after it is
				// needed because _servico is reused, and without it every list entry would point
				// to the same object.
				AdicionarPax(servico.names, _servico, "SERVICOS");
				ret.Add(_servico);
				_servico = new VendaItensEmissivo();
			}

			return ret;
		}
		#endregion
	}
}
