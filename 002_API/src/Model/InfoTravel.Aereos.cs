/*
 * Turns each confirmed air service of a booking into one sale item, plus a separate infant item
 * when the service has infants. The booking's bookings are checked first: an air service still in
 * RESERVED status aborts the whole load with an exception. For each remaining service, supplier
 * and airline data come from the integrator lookup and tariffs come from ConverterTarifas.
 * Commissions, net totals, profit and billing-currency values are then derived from those tariffs,
 * passengers are attached, and the item is added to the returned list. The sequenceItens counter
 * is passed by ref, so numbering continues across calls made by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seguranca;
using System.Data;
using System.Numerics;
using RestSharp;

namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// Carrega os disparos do infotravel separado por serviço
        /// </summary>
        static private List<VendaItensEmissivo> CarregarAereos(BookingDetail booking, ref int sequenciaItens, VendasEmissivo Vendas, ref Dictionary<string, object> consultor)
        {
            // A single working instance is filled per iteration and replaced at the end of the
            // loop, because the list keeps a reference to each added item.
            VendaItensEmissivo ItemEmissivo = new VendaItensEmissivo();
            List<VendaItensEmissivo> SalvarItens = new List<VendaItensEmissivo>();
            ValorTarifas Tarifas = new ValorTarifas();
            Rooms Quarto = new Rooms();
            int indice = 0;
            // With no bookings at all, an empty list is returned and the sequence counter is left
            // unchanged.
            if (booking.bookings == null)
            {
                return SalvarItens;
            }

            // Any air service still RESERVED stops the import, so by the time the loop runs only
            // CONFIRMED air services remain in its filter.
            if (booking.bookings.Where(x => x.bookingAir != null && x.status == "RESERVED").Select(x => x).Any())
            {
                throw new Exception(String.Format("#Serviço Aereo não foi emitido. Reserva: {0}", booking.id));
            }

            foreach (Booking Servico in booking.bookings.Where(x => x.bookingAir != null && (x.status == "CONFIRMED" || x.status == "RESERVED")).Select(x => x).ToList())
            {
                // Tariffs are recreated per service so currency, rate and DU values from a
                // previous flight are not carried over.
                Tarifas = new ValorTarifas();
                // Pre-increment also updates the caller's counter through ref: a counter at 3
                // gives this item 4 and leaves the caller holding 4.
                ItemEmissivo.IDSEQITENS = (sequenciaItens += 1);
                ItemEmissivo.DDATAIN = Servico.bookingAir.flights[0].segments[0].departure;
                ItemEmissivo.DSTIPOPAX = "ADT";
                // Infants are excluded here, so NPAX and NQUANTIDADE count only non-INF
                // passengers; infants get their own item below.
                ItemEmissivo.NPAX = Servico.names.Where(x => x.type != "INF").Count();
                ItemEmissivo.NNOITES = 1;
                ItemEmissivo.NQUANTIDADE = ItemEmissivo.NPAX;
                ItemEmissivo.NFORMALANCAMENTO = 0;
                ItemEmissivo.NFORMAPAGAMENTO = 1;
                // The INTERNAL locator is parsed to an integer and turned back to text, so a code
                // like "00123" is stored as "123".
                ItemEmissivo.IDINFOTRAVEL = Convert.ToInt32(Servico.locators.Where(x => x.type == "INTERNAL").Select(x => x.code).FirstOrDefault()).ToString();
                dynamic fornecedor = Integrador.PegarDadoIntegrador(Servico.provider.name, ServicosPadroes["Aereo"]);
                ItemEmissivo.IDFORNECEDOR = fornecedor["Id"];
                dynamic CiaAerea = Integrador.PegarDadoIntegrador(Servico.bookingAir.flights[0].segments[0].airline.code, ServicosPadroes["Aereo"]);
                ItemEmissivo.IDPRESTADOR = CiaAerea["Id"];
                ItemEmissivo.DSNOMEPRESTADOR = CiaAerea["Nome"];
                // When the consultant's Sigla equals the destination country code the supplier's
                // national service id is used, otherwise the international one.
                ItemEmissivo.IDSERVICO = ((dynamic)consultor["Sigla"] == Servico.destination.countryCode) ? fornecedor["Nacional"] : fornecedor["InterNacional"];
                // Every calculation below reads NTARIFA, NTARIFANET, taxes, extras and
                // Tarifas.Cambio/MoedaItem after this call, so it must run before them.
                ConverterTarifas(booking, null, null, Servico, null, ItemEmissivo, Tarifas);
                // With a single flight the index is 0 and DDATAOUT stays unset; with two flights,
                // say outbound and return, DDATAOUT is the arrival of the first segment of
                // flights[1].
                indice = Servico.bookingAir.flights.Count() - 1;
                if (indice > 0)
                {
                    ItemEmissivo.DDATAOUT = Servico.bookingAir.flights[indice].segments[0].arrival;
                }
                ItemEmissivo.NIMPORTADORVENDA = $"IT{booking.id}";
                // The item's emission date is taken from the first payment of the booking, so a
                // booking needs at least one payment.
                ItemEmissivo.DDATAEMISSAOITEM = booking.payments[0].include;
                ItemEmissivo.DSDESCRICAO1 = MontaTrechosAereo(Servico.bookingAir.flights);
                ItemEmissivo.DSORIGEM = Servico.bookingAir.flights[0].segments[0].origin;
                ItemEmissivo.DSDESTINOS = Servico.bookingAir.flights[0].segments[0].destination;
                decimal valorComissionadoMigrTkt = 0.00m;

                ItemEmissivo.NPERPROMOTOR = PercentualPromotor;
                ItemEmissivo.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                ItemEmissivo.NCAMBIOCLIENTE = Tarifas.Cambio;
                ItemEmissivo.NCAMBIOFORNECEDOR = Tarifas.Cambio;
                ItemEmissivo.IDMOEDA = Tarifas.MoedaItem["Id"];
                ItemEmissivo.DSTAXABRL = "S";
                ItemEmissivo.NFORMAPAGAMENTO = 1;
                // Reads the "percentualBonus" parameter; without a record the value stays 0.00.
                using (Seguranca.cParametros par = new Seguranca.cParametros())
                {
                    par.addWhere("nmparametro", "percentualBonus");
                    par.CarregarObj();
                    if (par.temregistro)
                    {
                        valorComissionadoMigrTkt = Convert.ToDecimal(par.vlparametro);
                    }
                }
                ItemEmissivo.NADICBONUSMO = 0.00m;
                ItemEmissivo.NADICBONUS = 0.00m;

                // Commission is gross minus net per passenger, e.g. tariff 1000 and net 900 give
                // 100, used both as normal and company commission.
                decimal ValorComissao = ItemEmissivo.NTARIFA - ItemEmissivo.NTARIFANET;
                decimal ValorComissaoMoedaOriginal = ItemEmissivo.NTARIFAMO - ItemEmissivo.NTARIFANETMO;
                // Promoter commission is a percentage of the tariff, e.g. 1000 at 2% gives 20.00.
                ItemEmissivo.NCOMISSAOPROMOTORMO = Math.Round(ItemEmissivo.NTARIFAMO * ItemEmissivo.NPERPROMOTOR / 100, 2);
                ItemEmissivo.NCOMISSAOPROMOTOR = Math.Round(ItemEmissivo.NTARIFA * ItemEmissivo.NPERPROMOTOR / 100, 2);
                ItemEmissivo.NCOMISSAONORMALMO = ValorComissaoMoedaOriginal;
                ItemEmissivo.NCOMISSAONORMAL = ValorComissao;
                ItemEmissivo.NBASECOMISSAO = ItemEmissivo.NTARIFA;
                ItemEmissivo.NCOMISSAOEMPRESAMO = ValorComissaoMoedaOriginal;
                ItemEmissivo.NCOMISSAOEMPRESA = ValorComissao;
                ItemEmissivo.DSLOCALIZADORHOTEL = PegarLocalizadorServico(Servico);
                ItemEmissivo.NFORMAPAGAMENTO = 1;
                ItemEmissivo.NFORMALANCAMENTO = 0;
                ItemEmissivo.NPERIRRF = 0;
                ItemEmissivo.NVALORIRRF = 0;
                ItemEmissivo.NVALORIRRFMO = 0;

                // Per-passenger tariff plus DU and boarding tax, times NPAX, plus total additions:
                // tariff 1000, DU 50, boarding 30 and 2 passengers give 2160.00 before additions.
                decimal TarifaMoedaOriginal = Math.Round((ItemEmissivo.NTARIFA + ItemEmissivo.NTAXADU + ItemEmissivo.NTAXAEMBARQUE) * ItemEmissivo.NPAX, 2) + ItemEmissivo.NADICBONUS + ItemEmissivo.NADICDESPESA + ItemEmissivo.NADICLUCRO;
                decimal TarifaMoedaCliente = Math.Round((ItemEmissivo.NTARIFAMO + ItemEmissivo.NTAXADUMO + ItemEmissivo.NTAXAEMBARQUEMO) * ItemEmissivo.NPAX, 2) + ItemEmissivo.NADICBONUSMO + ItemEmissivo.NADICDESPESAMO + ItemEmissivo.NADICLUCROMO;

                decimal ValorLancamento = ItemEmissivo.NTAXADU + ItemEmissivo.NTAXAEMBARQUE + ItemEmissivo.NADICBONUS + ItemEmissivo.NADICDESPESA + ItemEmissivo.NADICLUCRO;
                // Net plus DU plus boarding tax is rounded per passenger and then multiplied, e.g.
                // (900 + 50 + 30) * 2 = 1960.
                ItemEmissivo.NTOTALNETMO = Math.Round(ItemEmissivo.NTARIFANETMO + Tarifas.DU + ItemEmissivo.NTAXAEMBARQUEMO, 2) * ItemEmissivo.NPAX;
                // With NFORMALANCAMENTO set to 0 above, the net total is converted with the
                // currency's operator and the tariff exchange rate.
                ItemEmissivo.NTOTALNET = (ItemEmissivo.NFORMALANCAMENTO != 0) ? ItemEmissivo.NTOTALNETMO : Math.Round(Seguranca.funcoes.calculacambio(Tarifas.MoedaItem["Operador"], ItemEmissivo.NTOTALNETMO, Tarifas.Cambio), 2);
                 
                ItemEmissivo.NBASECOMISSAO = ItemEmissivo.NTARIFA;
                ItemEmissivo.NBASECOMISSAOMO = ItemEmissivo.NTARIFAMO;
                // The repasse base adds the per-passenger share of NADICLUCRO to the tariff, using
                // the shared division helper.
                ItemEmissivo.NBASEREPASSE = ItemEmissivo.NTARIFA + Seguranca.funcoes.CalcularValorItem("/", ItemEmissivo.NADICLUCRO, ItemEmissivo.NPAX);
                ItemEmissivo.NBASEREPASSEMO = ItemEmissivo.NTARIFAMO + Seguranca.funcoes.CalcularValorItem("/", ItemEmissivo.NADICLUCROMO, ItemEmissivo.NPAX);
                // A zero or negative tariff gives a repasse percentage of 0 instead of calling the
                // company percentage calculation.
                ItemEmissivo.NPERCOMISSAOREPASSE = ItemEmissivo.NTARIFA > 0 ? PercentualEmpresa.CalcularComissaoRepasse(ItemEmissivo, Vendas, Tarifas.PercentualRepasse) : 0;
                ItemEmissivo.NPAGODIRETOMO = 0;
                ItemEmissivo.NPAGODIRETO = 0;
                // The whole item total is recorded as paid through others, with nothing paid
                // directly.
                ItemEmissivo.NPAGOOUTROSMO = ItemEmissivo.NTOTALITEMMO;
                ItemEmissivo.NPAGOOUTROS = ItemEmissivo.NTOTALITEM;

                // Total discounts are spread per passenger through the same division helper used
                // for the repasse base.
                ItemEmissivo.NVALORDESCONTO = Seguranca.funcoes.CalcularValorItem("/", ItemEmissivo.NTOTALDESCONTO, ItemEmissivo.NPAX);
                ItemEmissivo.NVALORDESCONTOMO = Seguranca.funcoes.CalcularValorItem("/", ItemEmissivo.NTOTALDESCONTOMO, ItemEmissivo.NPAX);
                // NTARIFAMO * NPAX is the divisor; when it is zero the discount percentage is 0.
                ItemEmissivo.NPERDESCONTO = (ItemEmissivo.NTARIFAMO * ItemEmissivo.NPAX) != 0 ? Math.Round((ItemEmissivo.NTOTALDESCONTOMO * 100) / (ItemEmissivo.NTARIFAMO * ItemEmissivo.NPAX), 2) : 0;

                // Repasse commission is the base times the percentage, e.g. base 1000 at 5% gives
                // 50.00; RAV is then added only to the NCOMISSAOREPASSE fields, not the normal
                // ones.
                decimal ValorComissaoRepasseNew = Math.Round(ItemEmissivo.NBASEREPASSE * ItemEmissivo.NPERCOMISSAOREPASSE / 100, 2);
                decimal ValorComissaoRepasseMoedaOriginalNew = Math.Round(ItemEmissivo.NBASEREPASSEMO * ItemEmissivo.NPERCOMISSAOREPASSE / 100, 2);
                ItemEmissivo.NCOMISSAOREPASSEMO = ValorComissaoRepasseMoedaOriginalNew + ItemEmissivo.NRAVMO;
                ItemEmissivo.NCOMISSAOREPASSE = ValorComissaoRepasseNew + ItemEmissivo.NRAV;
                ItemEmissivo.NCOMISSAONORMALREPASSEMO = ValorComissaoRepasseMoedaOriginalNew;
                ItemEmissivo.NCOMISSAONORMALREPASSE = ValorComissaoRepasseNew;
                // Sale profit is company commission minus repasse and promoter commission plus
                // per-passenger extra profit, e.g. 100 - 50 - 20 + 0 = 30.
                ItemEmissivo.NLUCROVENDAMO = ItemEmissivo.NCOMISSAOEMPRESAMO - ValorComissaoRepasseMoedaOriginalNew - ItemEmissivo.NCOMISSAOPROMOTORMO + Math.Round(ItemEmissivo.NADICEXTRASLUCROMO / ItemEmissivo.NPAX, 2);
                ItemEmissivo.NLUCROVENDA = ItemEmissivo.NCOMISSAOEMPRESA - ValorComissaoRepasseNew - ItemEmissivo.NCOMISSAOPROMOTOR + Math.Round(ItemEmissivo.NADICEXTRASLUCRO / ItemEmissivo.NPAX, 2);
                // The client net is the full tariff total plus extras minus the repasse commission
                // for all passengers, e.g. 2160 - 50 * 2 = 2060.
                ItemEmissivo.NETCLIENTEMO = Math.Round(TarifaMoedaCliente + ItemEmissivo.NADICEXTRASMO - (ItemEmissivo.NCOMISSAOREPASSEMO * ItemEmissivo.NPAX), 2);
                ItemEmissivo.NETCLIENTE = Math.Round(TarifaMoedaOriginal + ItemEmissivo.NADICEXTRAS - (ItemEmissivo.NCOMISSAOREPASSE * ItemEmissivo.NPAX), 2);
                ItemEmissivo.NPAGODIRETOCOB = 0;
                // When the billing currency id is not 1 the values are converted with the tariff
                // rate; otherwise the item values are copied unchanged.
                ItemEmissivo.NTARIFACOB = (ItemEmissivo.IDMOEDACOB != 1) ? Seguranca.funcoes.calculacambio(Tarifas.MoedaItem["Operador"], ItemEmissivo.NTARIFA, Tarifas.Cambio) : ItemEmissivo.NTARIFA;
                ItemEmissivo.NTARIFANETCOB = (ItemEmissivo.IDMOEDACOB != 1) ? Seguranca.funcoes.calculacambio(Tarifas.MoedaItem["Operador"], ItemEmissivo.NTARIFANET, Tarifas.Cambio) : ItemEmissivo.NTARIFANET;
                ItemEmissivo.NTAXAEMBARQUECOB = (ItemEmissivo.IDMOEDACOB != 1) ? Seguranca.funcoes.calculacambio(Tarifas.MoedaItem["Operador"], ItemEmissivo.NTAXAEMBARQUE, Tarifas.Cambio) : ItemEmissivo.NTAXAEMBARQUE;
                ItemEmissivo.NCOMISSAONORMALCOB = (ItemEmissivo.IDMOEDACOB != 1) ? Seguranca.funcoes.calculacambio(Tarifas.MoedaItem["Operador"], ItemEmissivo.NCOMISSAOEMPRESA, Tarifas.Cambio) : ItemEmissivo.NCOMISSAOEMPRESA;
                ItemEmissivo.NCOMISSAOEMPRESACOB = (ItemEmissivo.IDMOEDACOB != 1) ? Seguranca.funcoes.calculacambio(Tarifas.MoedaItem["Operador"], ItemEmissivo.NCOMISSAOEMPRESA, Tarifas.Cambio) : ItemEmissivo.NCOMISSAOEMPRESA;
                // The billing net total is filled only for billing currency 1; any other billing
                // currency leaves it at 0.
                ItemEmissivo.NTOTALNETCOB = ItemEmissivo.IDMOEDACOB == 1 ? (ItemEmissivo.NFORMALANCAMENTO == 0 ? ItemEmissivo.NTOTALNETMO : ItemEmissivo.NTOTALNET) : 0;

                ItemEmissivo.NTAXADUCOB = 0;
                ItemEmissivo.NSEGUROSCOB = 0;
                ItemEmissivo.NOUTRASTAXASCOB = 0;
                ItemEmissivo.NCOMISSAOOVERCOB = 0;
                ItemEmissivo.NTAXACCCFCOB = 0;

                // Non-infant passengers are attached to the main item before it is added to the
                // list.
                List<Name> passageiros = Servico.names.Where(x => x.type != "INF").ToList();
                AdicionarPax(passageiros, ItemEmissivo, "AEREO");
                SalvarItens.Add(ItemEmissivo);

                // Infants become a separate item built from the main item just added, taking the
                // next sequence number through the same ref counter.
                if (Servico.names.Count(x => x.type == "INF") > 0)
                {
                    ItemEmissivo = new VendaItensEmissivo
                    {
                        NPAX = Servico.names.Count(x => x.type == "INF"),
                        NQUANTIDADE = Servico.names.Count(x => x.type == "INF")
                    };
                    passageiros = Servico.names.Where(x => x.type == "INF").ToList();
                    SalvarItens.Add(AdicionarItemINF(SalvarItens.Last(), ItemEmissivo, ref sequenciaItens, passageiros));
                }

                ItemEmissivo = new VendaItensEmissivo();
            }

            return SalvarItens;
        }
    }
}
