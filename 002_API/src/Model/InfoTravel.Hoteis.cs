/*
 * Turns the confirmed hotel reservations of a booking into sale item records, one item per room.
 * For each confirmed hotel reservation it reads the service locator once. Then, for each room, it
 * looks up supplier data, fills dates, pax and nights, and calls ConverterTarifas. From the fare
 * and currency values that follow, it derives commissions, profit, discounts and billing-currency
 * amounts, attaches the guests and adds the item. The caller's sequenciaItens counter is shared by
 * reference and advances once per room, so item numbers continue across calls; consultor supplies
 * the "Sigla" compared with each destination's country code.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Web;
using Seguranca;
using System.Runtime.Remoting.Contexts;
using Microsoft.SqlServer.Server;
using System.Net.Mail;
using RestSharp;
using System.Data.SqlClient;


namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// Returns an empty list when booking.bookings is null or when no reservation passes the
        /// filter.
        /// </summary>
        static List<VendaItensEmissivo> CarregarHoteis(BookingDetail booking, ref int sequenciaItens, VendasEmissivo Vendas, ref Dictionary<string, dynamic> consultor)
        {
            List<VendaItensEmissivo> itens = new List<VendaItensEmissivo>();
            VendaItensEmissivo item = new VendaItensEmissivo();
            ValorTarifas valor = new ValorTarifas();
            Booking resposta = new Booking();
            int numero = 0;
            decimal nTarifa = 0m;
            decimal nTarifaMo = 0m;
            decimal numeroPAX = 0m;
            int quantidadenoites = 0;
            if (booking.bookings == null)
                return itens;
            // Only reservations that have a hotel part and whose status is exactly "CONFIRMED"
            // (case-sensitive) produce items; the query continuation only re-selects the filtered
            // entries.
            foreach (var hotel in (from x in booking.bookings
                                  where x.bookingHotel != null && x.status == "CONFIRMED"
                                  select
                     x
                     into x
                     select x
                                 ).ToList())
            {
                // The locator is read once per reservation and shared by all of its rooms.
                string localizador = PegarLocalizadorServico(hotel);

                foreach (var room in hotel.bookingHotel.rooms)
                {
                    // A fresh ValorTarifas per room keeps one room's currency and totals from
                    // leaking into the next.
                    valor = new ValorTarifas();
                    quantidadenoites = quantidadenoites + quantidadenoites;
                    // The returned dictionary is read below by the keys Nacional, InterNacional,
                    // Id and MoedaCobranca.
                    Dictionary<string, dynamic> infoFornecedor = Pessoas.BuscarDadosFornecedorHotel(hotel.integrator, hotel, localizador, ServicosPadroes);
                    // The national service is used when the consultant's Sigla equals the
                    // destination country code (e.g. both "BR"); any other destination takes the
                    // international service.
                    item.IDSERVICO =
                        (consultor["Sigla"] ==
                        hotel.destination.countryCode) ?
                        Convert.ToInt32(infoFornecedor["Nacional"]) :
                        Convert.ToInt32(infoFornecedor["InterNacional"]);

                    // Nights are the day difference between check-in and check-out, e.g. the 10th
                    // to the 13th gives 3; a same-day stay gives 0 and is counted as 1 night.
                    numero = funcoes.dateDiff('d', room.checkIn, room.checkOut);
                    item.NNOITES = (numero == 0) ? 1 : numero;
                    item.NPAX = room.names.Count();
                    // Quantity is guests times nights, e.g. 2 names over 3 nights gives 6.
                    item.NQUANTIDADE = item.NPAX * item.NNOITES;
                    item.IDFORNECEDOR = infoFornecedor["Id"];
                    // A provider id is set only for the OMNIBEES integrator with a positive
                    // supplier id; otherwise it is 0.
                    item.IDPRESTADOR =
                        (hotel.integrator == "OMNIBEES") && (infoFornecedor["Id"] > 0) ?
                        infoFornecedor["Id"] : 0;
                    // Must run before the lines below, which read the item's fare, commission,
                    // discount and extras fields and valor's currency, exchange rate and totals.
                    ConverterTarifas(booking, hotel, room, null, null, item, valor);
                    // Pre-increments the shared counter: entering with 4, the first room gets 5
                    // and the caller later sees the last number used.
                    item.IDSEQITENS = sequenciaItens = sequenciaItens + 1;
                    item.DSLOCALIZADORHOTEL = localizador ?? "";
                    item.DDATAEMISSAOITEM = string.IsNullOrEmpty(room.checkIn.ToString()) ? room.checkIn : booking.confirmationDate;
                    item.NPERPROMOTOR = PercentualPromotor;
                    item.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                    // Takes the first INTERNAL locator code and round-trips it through
                    // Convert.ToInt32; when there is none, the null converts to 0 and the field
                    // becomes "0".
                    item.IDINFOTRAVEL = Convert.ToInt32(
                        (from x in hotel.locators
                         where x.type == "INTERNAL"
                         select
                                 x
                                 into x
                         select x.code).FirstOrDefault()).ToString();
                    item.NFORMAPAGAMENTO = 1;
                    item.NFORMALANCAMENTO = 0;
                    item.DVENCIMENTOFORNECEDOR = DataVencimento;
                    item.DSOBSINTERNA = ((infoFornecedor["Id"] == 19723)) ? "Cadastrar fornecedor " + hotel.provider.name + " no integrador." : "";
                    item.DSNOMEPRESTADOR = hotel.bookingHotel.hotel.name;
                    item.DSDESTINOHOTEL = funcoes.RemoveCaracterEspeciais(hotel.destination.name, true, true, true, false, false, false);
                    item.DSCIDADEPRESTADOR = hotel.destination.name;
                    item.ESTADO = "";
                    item.PAIS = hotel.destination.countryCode;
                    item.DDATAIN = room.checkIn;
                    item.DDATAOUT = room.checkOut;
                    item.DSTIPOAPARTAMENTO = room.room.type;
                    // The regime is the room description cut to its first 50 characters, or ""
                    // when the description is null or empty.
                    item.DSREGIME = !
                        string.IsNullOrEmpty(room.room.description) ?
                        ((room.room.description.Length > 50) ?
                        room.room.description.Substring(0, 50) :
                        room.room.description) :
                        "";
                    item.DSTAXABRL = "S";
                    item.IDMOEDA = valor.MoedaItem["Id"];
                    // The commission base mirrors the fare, and the company commission mirrors the
                    // normal commission; nTarifa keeps the normal commission for the profit and
                    // billing conversions further down.
                    item.NBASECOMISSAO = item.NTARIFA;
                    item.NBASECOMISSAOMO = item.NTARIFAMO;
                    item.NCOMISSAOOVER = decimal.Zero;
                    item.NCOMISSAOOVERMO = decimal.Zero;
                    item.NCOMISSAOEMPRESA = item.NCOMISSAONORMAL;
                    item.NCOMISSAOEMPRESAMO = item.NCOMISSAONORMALMO;
                    nTarifa = item.NCOMISSAONORMAL;
                    nTarifaMo = item.NCOMISSAONORMALMO;
                    // The extra profit plus expense totals go to CalcularValorItem with "/", pax,
                    // nights and 3; the result is added to the fare to form the pass-on base,
                    // rounded to 2 places.
                    decimal baseRepasseCotacaoMo = funcoes.CalcularValorItem(
                        "/", (item.NADICLUCROMO + item.NADICDESPESAMO), item.NPAX, item.NNOITES, 3);
                    decimal beseRepasseCotacao = funcoes.CalcularValorItem(
                        "/", (item.NADICLUCRO + item.NADICDESPESA), item.NPAX, item.NNOITES, 3);
                    item.NBASEREPASSEMO = Math.Round(item.NTARIFAMO + baseRepasseCotacaoMo, 2);
                    item.NBASEREPASSE = Math.Round(item.NTARIFA + beseRepasseCotacao, 2);
                    item.NPERCOMISSAOREPASSE = PercentualEmpresa.CalcularComissaoRepasse(item, Vendas, valor.PercentualRepasse);
                    item.NTOTALNETMO = valor.TotalNet;
                    // Local total net is the foreign total net converted with the item currency's
                    // operator and rate.
                    item.NTOTALNET = Math.Round(funcoes.calculacambio(valor.MoedaItem["Operador"], item.NTOTALNETMO, valor.Cambio), 2);
                    item.NCOMISSAOREMARCREPASSE = decimal.Zero;
                    item.NCOMISSAOREMARCREPASSEMO = decimal.Zero;
                    // Exchange rates are recorded only when the currency id is above 1; otherwise
                    // they stay zero.
                    item.NCAMBIOCLIENTE = item.IDMOEDA > 1 ? valor.Cambio : decimal.Zero;
                    item.NCAMBIOFORNECEDOR = item.IDMOEDA > 1 ? valor.Cambio : decimal.Zero;
                    // effectiveCommissionPercentage starts at 0 here, and the IRRF value fields
                    // and the base below are built from it.
                    var effectiveCommissionPercentage = 0m;
                    var effectiveCommission = (valor.Cambio > 1) ? Math.Round(funcoes.calculacambio(valor.MoedaItem["Operador"], effectiveCommissionPercentage, valor.Cambio), 2) : effectiveCommissionPercentage;
                    var nTarifaEfetiva = effectiveCommission;
                    item.NPERIRRF = CalcularPercentualIRRF(nTarifaEfetiva, item.NTOTALNET);
                    item.NVALORIRRF = nTarifaEfetiva;
                    item.NVALORIRRFMO = effectiveCommissionPercentage;
                    // The base is the total fare plus the effective commission, then converted to
                    // local currency and rounded to 2 places.
                    var valorbase = valor.TotalTarifa + nTarifaEfetiva;
                    var valorbaseConvertido = Math.Round(funcoes.calculacambio(valor.MoedaItem["Operador"], valorbase, valor.Cambio), 2);
                    // Promoter commission is fare times PercentualPromotor over 100, e.g. 200 × 5
                    // / 100 = 10.00.
                    item.NCOMISSAOPROMOTORMO = Math.Round(((item.NTARIFAMO * PercentualPromotor) / 100), 2);
                    item.NCOMISSAOPROMOTOR = Math.Round(((item.NTARIFA * PercentualPromotor) / 100), 2);
                    // Per-unit discount divides the total by pax and then by nights, e.g. 60 / 2 /
                    // 3 = 10.00.
                    item.NVALORDESCONTOMO = Convert.ToDecimal(Math.Round(item.NTOTALDESCONTOMO / item.NPAX / item.NNOITES, 2));
                    item.NVALORDESCONTO = Convert.ToDecimal(Math.Round(item.NTOTALDESCONTO / item.NPAX / item.NNOITES, 2));
                    // The discount percentage is the total discount over the fare times pax times
                    // nights; a zero NTARIFAMO gives 0.
                    item.NPERDESCONTO = (item.NTARIFAMO * item.NPAX * item.NNOITES) != 0 ? Math.Round((item.NTOTALDESCONTOMO * 100) / (item.NTARIFAMO * item.NPAX * item.NNOITES), 2) : 0;
                    // The pass-on commission is fare times the pass-on percentage over 100; the
                    // RAV is added only to NCOMISSAOREPASSE, while the normal pass-on fields keep
                    // it out.
                    var comissaoTarifaRepasse = Math.Round(((item.NTARIFA * item.NPERCOMISSAOREPASSE) / 100), 2);
                    var comissaoTarifaRepasseMO = Math.Round(((item.NTARIFAMO * item.NPERCOMISSAOREPASSE) / 100), 2);
                    item.NCOMISSAOREPASSE = (comissaoTarifaRepasse + item.NRAV);
                    item.NCOMISSAOREPASSEMO = (comissaoTarifaRepasseMO + item.NRAVMO);
                    item.NCOMISSAONORMALREPASSE = comissaoTarifaRepasse;
                    item.NCOMISSAONORMALREPASSEMO = comissaoTarifaRepasseMO;
                    // Per-unit profit is normal commission minus pass-on commission minus promoter
                    // commission plus extras profit per guest per night, e.g. 30 − 12 − 10 +
                    // 12/2/3 = 10.
                    item.NLUCROVENDA = nTarifa - comissaoTarifaRepasse - item.NCOMISSAOPROMOTOR + Math.Round((item.NADICEXTRASLUCRO / item.NPAX / item.NNOITES), 2);
                    item.NLUCROVENDAMO = nTarifaMo - comissaoTarifaRepasseMO - item.NCOMISSAOPROMOTORMO + Math.Round((item.NADICEXTRASLUCROMO / item.NPAX / item.NNOITES), 2);
                    // Total pass-on multiplies by guests only, not by nights.
                    item.NTOTALREPASSE = item.NCOMISSAOREPASSE * item.NPAX;
                    item.NTOTALREPASSEMO = item.NCOMISSAOREPASSEMO * item.NPAX;
                    // Client net is base plus extras minus pass-on commission times guests times
                    // nights, minus numeroPAX, which stays at its initial 0 in this method.
                    item.NETCLIENTEMO = (((valorbase + item.NADICEXTRASMO) - (item.NCOMISSAOREPASSEMO * item.NPAX * item.NNOITES)) - numeroPAX);
                    item.NETCLIENTE = (((valorbaseConvertido + item.NADICEXTRAS) - (item.NCOMISSAOREPASSE * item.NPAX * item.NNOITES)) - numeroPAX);
                    item.NPAGOOUTROS = item.NTOTALITEM;
                    item.NPAGOOUTROSMO = item.NTOTALITEMMO;

                    // The billing currency is the supplier's MoedaCobranca when that is non-empty;
                    // otherwise it is the item's own currency id.
                    var moedaOperadora = !string.IsNullOrEmpty(infoFornecedor["MoedaCobranca"].ToString()) ? infoFornecedor["MoedaCobranca"] : valor.MoedaItem["Id"];
                    List<Dictionary<string, string>> infoMoeda = new List<Dictionary<string, string>>();
                    // The currency object is disposed right after the lookup; the conversions
                    // below read the "operador" of the first returned row.
                    using (cMoeda moe = new cMoeda())
                    {
                        infoMoeda = moe.BuscarMoedaPorId(moedaOperadora);
                    }
                    item.IDMOEDACOB = Convert.ToInt32(moedaOperadora);
                    // Fare, net fare and commissions are converted into the billing currency with
                    // 3 passed to calculacambio, then rounded to 2 places.
                    item.NTARIFACOB = Math.Round(funcoes.calculacambio(infoMoeda[0]["operador"], item.NTARIFA, valor.Cambio, 3), 2);
                    item.NTARIFANETCOB = Math.Round(funcoes.calculacambio(infoMoeda[0]["operador"], item.NTARIFANET, valor.Cambio, 3), 2);
                    item.NTAXADUCOB = decimal.Zero;
                    item.NTAXAEMBARQUECOB = decimal.Zero;
                    item.NSEGUROSCOB = decimal.Zero;
                    item.NOUTRASTAXASCOB = decimal.Zero;
                    item.NCOMISSAOOVERCOB = decimal.Zero;
                    item.NCOMISSAONORMALCOB = Math.Round((funcoes.calculacambio(infoMoeda[0]["operador"], nTarifa, valor.Cambio, 3)), 2);
                    item.NTAXACCCFCOB = decimal.Zero;
                    item.NCOMISSAOEMPRESACOB = Math.Round((funcoes.calculacambio(infoMoeda[0]["operador"], nTarifa, valor.Cambio, 3)), 2);
                    // NFORMALANCAMENTO was set to 0 above, so the billing total net takes the
                    // foreign-currency total net.
                    item.NTOTALNETCOB = (item.NFORMALANCAMENTO == 0) ? item.NTOTALNETMO : item.NTOTALNET;
                    // The importer tag is "IT" plus the booking id, e.g. 123 gives "IT123".
                    item.NIMPORTADORVENDA = $"IT{booking.id}";
                    item.NPAGODIRETO = decimal.Zero;
                    item.NPAGODIRETOMO = decimal.Zero;

                    AdicionarPax(room.names, item, "HOTEL");

                    itens.Add(item);
                    // The list holds a reference to the added item, so a new instance is needed
                    // before the next room to avoid overwriting it.
                    item = new VendaItensEmissivo();
                }
            }
            return itens;
        }
    }
}
