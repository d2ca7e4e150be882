/*
 * Turns the services marked "BOOKED" in a TravelCompositorBooking into VendaItensEmissivo sale
 * items: one per transport service, and one per room of each hotel service. Both methods follow
 * the same path for each item. They set fixed defaults and the passenger count, then call
 * MontarTarifas to fill in the tariff values. Next they look up the supplier through
 * Integrador.PegarDadoIntegrador, and derive commission, discount, profit, net and COB figures
 * from those tariffs before calling AdicionarPax. The caller's sequenciaItens counter is passed by
 * ref and pre-incremented, so numbering carries on across calls. Class-level settings such as
 * DataVencimento, PercentualPromotor, MoedaPadrao and ServicosPadroes are read, never written.
 */
using API.Model;
using Newtonsoft.Json;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using static API.Model.Integrador;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        /// <summary>
        /// Builds one sale item per transport service with status "BOOKED", priced as a whole with
        /// the service's own price breakdown and counted against every person of the booking.
        /// </summary>
        private static List<VendaItensEmissivo> CarregarTransporte(TravelCompositorBooking booking, VendasEmissivo vendas, ref int sequenciaItens)
        {
            var listaItens = new List<VendaItensEmissivo>();
            var itemVenda = new VendaItensEmissivo();
            // One ValorTarifas instance serves every item; MontarTarifas refills it for each item
            // before its cambio and currency are read.
            var tarifas = new ValorTarifas();
            // contador is never changed here, so it stays 1 and the paid-by-others values below
            // always take the item totals.
            var contador = 1;

            // The status match is exact and case-sensitive; any other status is skipped, and no
            // match gives an empty list.
            var itens_servicos = booking.transportservice.Where(x => x.status == "BOOKED").ToList();
            foreach (var itemServico in itens_servicos)
            {
                // Pre-increment: if the caller passes 4, the first item gets 5 and the caller's
                // counter ends at the last number used.
                itemVenda.IDSEQITENS = ++sequenciaItens;

                itemVenda.DSTIPOPAX = "ADT";
                itemVenda.DDATAIN = itemServico.startDate;
                itemVenda.NFORMALANCAMENTO = 0;
                itemVenda.NFORMAPAGAMENTO = 1;
                itemVenda.NIMPORTADORVENDA = booking.id;
                itemVenda.DVENCIMENTOFORNECEDOR = DataVencimento;
                itemVenda.DSCIDADEPRESTADOR = "";
                itemVenda.NNOITES = 1;
                // The passenger count is the persons of the distribution entries that have them, and
                // it is the same for every item of the booking.
                itemVenda.NPAX = booking.distribution.Where(x => x.person != null).Sum(x => x.person.Count);

                // Must run before the lines that read NTARIFA, NTARIFAMO, the commissions or
                // tarifas.net.moedaMO, since it is what fills them.
                MontarTarifas(booking, itemVenda, itemServico.pricebreakdown, tarifas);

                itemVenda.DDATAEMISSAOITEM = PegarDataEmissao(booking);
                // For transport, the hotel-destination field holds the arrival airport.
                itemVenda.DSDESTINOHOTEL = itemServico.arrivalAirport;
                itemVenda.DSCIDADEPRESTADOR = "";
                itemVenda.ESTADO = "";
                itemVenda.NADT = itemVenda.NPAX;
                itemVenda.NCHD = 0;
                itemVenda.DSTAXABRL = "S";
                (string DSDESTINOS, string DSORIGEM) = MontarOrigemDestinos(itemServico);
                // The destination text from MontarOrigemDestinos serves as both the item
                // description and its destinations.
                itemVenda.DSDESCRICAO1 = DSDESTINOS;
                itemVenda.DSDESTINOS = DSDESTINOS;
                itemVenda.DSORIGEM = DSORIGEM;
                itemVenda.NQUANTIDADE = itemVenda.NPAX;
                itemVenda.DSLOCALIZADORHOTEL = itemServico.bookingReference;

                decimal moedaPadraoDiferente = 0.00M;

                decimal tarifaDiferenteTotal = 0.00M;

                // Transport suppliers are looked up under the air service default.
                var integrador = Integrador.PegarDadoIntegrador(itemServico.provider, ServicosPadroes["Aereo"], false, itemVenda);

                itemVenda.IDFORNECEDOR = integrador["Id"];
                itemVenda.DSNOMEPRESTADOR = integrador["Nome"];
                // The service is international when the net currency differs from the default one;
                // e.g. a default of BRL and a net currency of USD picks "InterNacional".
                itemVenda.IDSERVICO = !Equals(MoedaPadrao["Sigla"], tarifas.net.moedaMO["Sigla"]) ? Convert.ToInt32(integrador["InterNacional"]) : Convert.ToInt32(integrador["Nacional"]);

                itemVenda.NPERPROMOTOR = PercentualPromotor;
                itemVenda.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                itemVenda.NBASECOMISSAOMO = itemVenda.NTARIFAMO;
                itemVenda.NBASECOMISSAO = itemVenda.NTARIFA;
                itemVenda.NCOMISSAOOVERMO = 0;
                itemVenda.NCOMISSAOOVER = 0;
                itemVenda.NCOMISSAOEMPRESAMO = itemVenda.NCOMISSAONORMALMO;
                itemVenda.NCOMISSAOEMPRESA = itemVenda.NCOMISSAONORMAL;
                itemVenda.NPERCOMISSAOREPASSE = 0.00M;
                itemVenda.NFORMAPAGAMENTO = 1;
                itemVenda.NFORMALANCAMENTO = 0;
                itemVenda.NCAMBIOCLIENTE = tarifas.cambio;
                itemVenda.NCAMBIOFORNECEDOR = tarifas.cambio;

                decimal taxaEmbarqueMO = 0.00M;
                decimal taxaEmbarque = 0.00M;
                decimal totalGeralTaxas = taxaEmbarqueMO + taxaEmbarque;

                // Promoter commission is a percentage of the tariff, rounded to cents: a tariff of
                // 200 at 5% gives 10.00.
                itemVenda.NCOMISSAOPROMOTORMO = Math.Round(((itemVenda.NTARIFAMO * itemVenda.NPERPROMOTOR) / 100), 2);
                itemVenda.NCOMISSAOPROMOTOR = Math.Round(((itemVenda.NTARIFA * itemVenda.NPERPROMOTOR) / 100), 2);
                decimal nVALORIRFF = 0.00M;
                itemVenda.NVALORIRRFMO = nVALORIRFF;
                itemVenda.NVALORIRRF = nVALORIRFF;
                itemVenda.NVALORDESCONTOMO = funcoes.CalcularValorItem("/", itemVenda.NTOTALDESCONTOMO, itemVenda.NPAX, 0, 3);
                itemVenda.NVALORDESCONTO = funcoes.CalcularValorItem("/", itemVenda.NTOTALDESCONTO, itemVenda.NPAX, 0, 3);
                // Discount percentage of the whole fare; e.g. a discount of 30 on a tariff of 100
                // for 2 passengers gives 15.00. A zero divisor yields 0 instead of throwing.
                itemVenda.NPERDESCONTO = (itemVenda.NTARIFAMO * itemVenda.NPAX) == 0 ? 0 : Math.Round(((itemVenda.NTOTALDESCONTOMO * 100) / (itemVenda.NTARIFAMO * itemVenda.NPAX)), 2);
                // NPERCOMISSAOREPASSE was just set to 0, so both values are 0 and the repasse
                // commission below equals the RAV amount alone.
                decimal comissaoreasse = Math.Round(((itemVenda.NTARIFA * itemVenda.NPERCOMISSAOREPASSE) / 100), 2);
                decimal comissaoreasseMO = Math.Round(((itemVenda.NTARIFAMO * itemVenda.NPERCOMISSAOREPASSE) / 100), 2);
                itemVenda.NCOMISSAOREPASSEMO = comissaoreasseMO + itemVenda.NRAVMO;
                itemVenda.NCOMISSAOREPASSE = comissaoreasse + itemVenda.NRAV;
                itemVenda.NCOMISSAONORMALREPASSEMO = comissaoreasseMO;
                itemVenda.NCOMISSAONORMALREPASSE = comissaoreasse;
                itemVenda.NCOMISSAOREMARCREPASSEMO = 0;
                itemVenda.NCOMISSAOREMARCREPASSE = 0;
                // Profit is normal commission minus repasse and promoter commission, plus the
                // extras profit per passenger. This division has no zero check, so NPAX must be
                // above zero or decimal division throws DivideByZeroException.
                itemVenda.NLUCROVENDAMO = itemVenda.NCOMISSAONORMALMO - comissaoreasseMO - itemVenda.NCOMISSAOPROMOTORMO + Math.Round((itemVenda.NADICEXTRASLUCROMO / itemVenda.NPAX), 2);
                itemVenda.NLUCROVENDA = itemVenda.NCOMISSAONORMAL - comissaoreasse - itemVenda.NCOMISSAOPROMOTOR + Math.Round((itemVenda.NADICEXTRASLUCRO / itemVenda.NPAX), 2);
                // Repasse per passenger times passengers: an RAV of 10 with 3 passengers gives 30.
                itemVenda.NTOTALREPASSE = itemVenda.NCOMISSAOREPASSE * itemVenda.NPAX;
                itemVenda.NTOTALREPASSEMO = itemVenda.NCOMISSAOREPASSEMO * itemVenda.NPAX;
                itemVenda.NPAGODIRETO = 0;
                itemVenda.NPAGODIRETOMO = 0;
                itemVenda.NPAGOOUTROSMO = contador == 1 ? itemVenda.NTOTALITEMMO : moedaPadraoDiferente;
                itemVenda.NPAGOOUTROS = contador == 1 ? itemVenda.NTOTALITEM : tarifaDiferenteTotal;
                // Net to client is total plus extras, less the total repasse, plus IRRF and taxes
                // (both 0 here). Example: total 500, extras 20, RAV 10, 2 passengers gives 500.
                itemVenda.NETCLIENTEMO = itemVenda.NTOTALITEMMO + itemVenda.NADICEXTRASMO - (itemVenda.NCOMISSAOREPASSEMO * itemVenda.NPAX) + itemVenda.NVALORIRRFMO + totalGeralTaxas;
                itemVenda.NETCLIENTE = itemVenda.NTOTALITEM + itemVenda.NADICEXTRAS - (itemVenda.NCOMISSAOREPASSE * itemVenda.NPAX) + itemVenda.NVALORIRRF + totalGeralTaxas;
                itemVenda.NTAXADUCOB = 0;
                itemVenda.NSEGUROSCOB = 0;
                itemVenda.NOUTRASTAXASCOB = 0;
                itemVenda.NCOMISSAOOVERCOB = 0;
                itemVenda.NTAXACCCFCOB = 0;
                itemVenda.NPAGODIRETOCOB = 0;
                // IDMOEDACOB of 1 picks the local-currency values for the COB fields; any other
                // value picks the MO values.
                itemVenda.NTARIFACOB = itemVenda.IDMOEDACOB == 1 ? itemVenda.NTARIFA : itemVenda.NTARIFAMO;
                itemVenda.NTARIFANETCOB = itemVenda.IDMOEDACOB == 1 ? itemVenda.NTARIFANET : itemVenda.NTARIFANETMO;
                itemVenda.NTAXAEMBARQUECOB = 0;
                itemVenda.NCOMISSAONORMALCOB = itemVenda.IDMOEDACOB == 1 ? itemVenda.NCOMISSAONORMAL : itemVenda.NCOMISSAONORMALMO;
                itemVenda.NCOMISSAOEMPRESACOB = itemVenda.IDMOEDACOB == 1 ? itemVenda.NCOMISSAOEMPRESA : itemVenda.NCOMISSAOEMPRESAMO;
                // NFORMALANCAMENTO was set to 0 above, so the COB net total takes the MO value.
                itemVenda.NTOTALNETCOB = itemVenda.NFORMALANCAMENTO == 0 ? itemVenda.NTOTALNETMO : itemVenda.NTOTALNET;
                itemVenda.NTAXADUCOB = 0;
                itemVenda.NSEGUROSCOB = 0;
                itemVenda.NOUTRASTAXASCOB = 0;
                itemVenda.NCOMISSAOOVERCOB = 0;
                itemVenda.NTAXACCCFCOB = 0;

                // The transport item receives the whole booking distribution.
                AdicionarPax(booking.distribution, itemVenda, "transporte");

                listaItens.Add(itemVenda);

                // A fresh object is needed after each Add; reusing the same instance would make
                // every list entry point to the last item's values.
                itemVenda = new VendaItensEmissivo();
            }

            return listaItens;
        }
        /// <summary>
        /// Builds one sale item per room of each hotel service with status "BOOKED". The rooms share
        /// the service: each room item carries the persons of its own distribution entry (the
        /// booking has one per room) and an equal part of the service price breakdown.
        /// </summary>
        private static List<VendaItensEmissivo> CarregarHotel(TravelCompositorBooking booking, VendasEmissivo vendas, ref int sequenciaItens)
        {
            // As in CarregarTransporte, tarifas is shared across items and contador stays 1.
            var listaItens = new List<VendaItensEmissivo>();
            var itemVenda = new VendaItensEmissivo();
            var tarifas = new ValorTarifas();
            var contador = 1;

            // A booking with no hotel services returns the empty list before any filtering.
            if (!booking.hotelservice.Any())
            {
                return listaItens;
            }

            // Only services whose status is exactly "BOOKED" produce items.
            var itens_servicos = booking.hotelservice.Where(x => x.status == "BOOKED").ToList();
            foreach (var itemServico in itens_servicos)
            {
                // The service's price is for all its rooms, so each room is priced with its part.
                var precoQuarto = JsonConvert.DeserializeObject<Pricebreakdown>(JsonConvert.SerializeObject(itemServico.pricebreakdown));
                // The split is made on the JSON round-trip copy, so the service's own breakdown
                // stays whole. Example: 900 over 3 rooms gives 300 per room.
                precoQuarto.totalPrice.Operator.amount /= itemServico.room.Count;
                precoQuarto.netProvider.microsite.amount /= itemServico.room.Count;
                precoQuarto.netProviderPrice.amount /= itemServico.room.Count;
                precoQuarto.providerNetPrice.amount /= itemServico.room.Count;
                foreach (var room in itemServico.room)
                {
                    // A room's passengers are the persons of its distribution entry; a booking whose
                    // entries do not match its rooms puts all its persons on each room.
                    var distribuicaoQuarto = booking.distribution.Count == itemServico.room.Count ? booking.distribution.GetRange(itemServico.room.IndexOf(room), 1) : booking.distribution;
                    // Numbering runs per room, so a service with 2 rooms uses two sequence
                    // numbers.
                    itemVenda.IDSEQITENS = ++sequenciaItens;
                    itemVenda.DSTIPOPAX = "ADT";
                    itemVenda.NNOITES = 1;
                    itemVenda.NFORMALANCAMENTO = 0;
                    itemVenda.NFORMAPAGAMENTO = 1;
                    itemVenda.NIMPORTADORVENDA = booking.id;
                    itemVenda.DVENCIMENTOFORNECEDOR = DataVencimento;
                    itemVenda.DSCIDADEPRESTADOR = itemServico.destinationCode;
                    // Nights are the day interval from start to end date; a same-day stay counts
                    // as 0 and is raised to 1.
                    itemVenda.NNOITES = funcoes.PegarIntervaloDeDias(itemServico.startDate, itemServico.endDate);
                    itemVenda.NNOITES = itemVenda.NNOITES == 0 ? 1 : itemVenda.NNOITES;
                    // Counts only the room's own persons when the distribution was narrowed to one
                    // entry.
                    itemVenda.NPAX = distribuicaoQuarto.Where(x => x.person != null).Sum(x => x.person.Count);

                    // The per-room breakdown is used here, not the service's full price.
                    MontarTarifas(booking, itemVenda, precoQuarto, tarifas);

                    itemVenda.DDATAEMISSAOITEM = PegarDataEmissao(booking);
                    itemVenda.DSDESTINOHOTEL = itemServico.hotelName;
                    // locationName replaces the destinationCode set earlier and is the value the
                    // item keeps.
                    itemVenda.DSCIDADEPRESTADOR = itemServico.locationName;
                    itemVenda.ESTADO = "";
                    itemVenda.NADT = itemVenda.NPAX;
                    itemVenda.NCHD = 0;
                    itemVenda.DSTAXABRL = "S";
                    itemVenda.NQUANTIDADE = itemVenda.NPAX;
                    itemVenda.DSLOCALIZADORHOTEL = itemServico.bookingReference;

                    decimal moedaPadraoDiferente = 0.00M;

                    decimal tarifaDiferenteTotal = 0.00M;

                    // Hotel suppliers are looked up under the hotel service default.
                    var integrador = Integrador.PegarDadoIntegrador(itemServico.provider, ServicosPadroes["Hotel"], false, itemVenda);

                    itemVenda.IDFORNECEDOR = integrador["Id"];
                    itemVenda.DSNOMEPRESTADOR = integrador["Nome"];
                    // Hotel items are national only when the service country is "BR"; every other
                    // code, including an empty one, picks "InterNacional".
                    itemVenda.IDSERVICO = itemServico.country == "BR" ? Convert.ToInt32(integrador["Nacional"]) : Convert.ToInt32(integrador["InterNacional"]);

                    itemVenda.NPERPROMOTOR = PercentualPromotor;
                    itemVenda.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                    itemVenda.NBASECOMISSAOMO = itemVenda.NTARIFAMO;
                    itemVenda.NBASECOMISSAO = itemVenda.NTARIFA;
                    itemVenda.NCOMISSAOOVERMO = 0;
                    itemVenda.NCOMISSAOOVER = 0;
                    itemVenda.NCOMISSAOEMPRESAMO = itemVenda.NCOMISSAONORMALMO;
                    itemVenda.NCOMISSAOEMPRESA = itemVenda.NCOMISSAONORMAL;
                    itemVenda.NPERCOMISSAOREPASSE = 0.00M;
                    itemVenda.NFORMAPAGAMENTO = 1;
                    itemVenda.NFORMALANCAMENTO = 0;
                    itemVenda.NCAMBIOCLIENTE = tarifas.cambio;
                    itemVenda.NCAMBIOFORNECEDOR = tarifas.cambio;

                    decimal taxaEmbarqueMO = 0.00M;
                    decimal taxaEmbarque = 0.00M;
                    decimal totalGeralTaxas = taxaEmbarqueMO + taxaEmbarque;

                    itemVenda.NCOMISSAOPROMOTORMO = Math.Round(((itemVenda.NTARIFAMO * itemVenda.NPERPROMOTOR) / 100), 2);
                    itemVenda.NCOMISSAOPROMOTOR = Math.Round(((itemVenda.NTARIFA * itemVenda.NPERPROMOTOR) / 100), 2);
                    decimal nVALORIRFF = 0.00M;
                    itemVenda.NVALORIRRFMO = nVALORIRFF;
                    itemVenda.NVALORIRRF = nVALORIRFF;
                    itemVenda.NVALORDESCONTOMO = funcoes.CalcularValorItem("/", itemVenda.NTOTALDESCONTOMO, itemVenda.NPAX, 0, 3);
                    itemVenda.NVALORDESCONTO = funcoes.CalcularValorItem("/", itemVenda.NTOTALDESCONTO, itemVenda.NPAX, 0, 3);
                    // Computed over the room's passengers, so each room's percentage reflects only
                    // its own fare.
                    itemVenda.NPERDESCONTO = (itemVenda.NTARIFAMO * itemVenda.NPAX) == 0 ? 0 : Math.Round(((itemVenda.NTOTALDESCONTOMO * 100) / (itemVenda.NTARIFAMO * itemVenda.NPAX)), 2);
                    decimal comissaoreasse = Math.Round(((itemVenda.NTARIFA * itemVenda.NPERCOMISSAOREPASSE) / 100), 2);
                    decimal comissaoreasseMO = Math.Round(((itemVenda.NTARIFAMO * itemVenda.NPERCOMISSAOREPASSE) / 100), 2);
                    itemVenda.NCOMISSAOREPASSEMO = comissaoreasseMO + itemVenda.NRAVMO;
                    itemVenda.NCOMISSAOREPASSE = comissaoreasse + itemVenda.NRAV;
                    itemVenda.NCOMISSAONORMALREPASSEMO = comissaoreasseMO;
                    itemVenda.NCOMISSAONORMALREPASSE = comissaoreasse;
                    itemVenda.NCOMISSAOREMARCREPASSEMO = 0;
                    itemVenda.NCOMISSAOREMARCREPASSE = 0;
                    // As with transport, NPAX of 0 makes this division throw; a room whose
                    // distribution entry has no persons leads there.
                    itemVenda.NLUCROVENDAMO = itemVenda.NCOMISSAONORMALMO - comissaoreasseMO - itemVenda.NCOMISSAOPROMOTORMO + Math.Round((itemVenda.NADICEXTRASLUCROMO / itemVenda.NPAX), 2);
                    itemVenda.NLUCROVENDA = itemVenda.NCOMISSAONORMAL - comissaoreasse - itemVenda.NCOMISSAOPROMOTOR + Math.Round((itemVenda.NADICEXTRASLUCRO / itemVenda.NPAX), 2);
                    itemVenda.NTOTALREPASSE = itemVenda.NCOMISSAOREPASSE * itemVenda.NPAX;
                    itemVenda.NTOTALREPASSEMO = itemVenda.NCOMISSAOREPASSEMO * itemVenda.NPAX;
                    itemVenda.NPAGODIRETO = 0;
                    itemVenda.NPAGODIRETOMO = 0;
                    itemVenda.NPAGOOUTROSMO = contador == 1 ? itemVenda.NTOTALITEMMO : moedaPadraoDiferente;
                    itemVenda.NPAGOOUTROS = contador == 1 ? itemVenda.NTOTALITEM : tarifaDiferenteTotal;
                    itemVenda.NETCLIENTEMO = itemVenda.NTOTALITEMMO + itemVenda.NADICEXTRASMO - (itemVenda.NCOMISSAOREPASSEMO * itemVenda.NPAX) + itemVenda.NVALORIRRFMO + totalGeralTaxas;
                    itemVenda.NETCLIENTE = itemVenda.NTOTALITEM + itemVenda.NADICEXTRAS - (itemVenda.NCOMISSAOREPASSE * itemVenda.NPAX) + itemVenda.NVALORIRRF + totalGeralTaxas;
                    itemVenda.NTAXADUCOB = 0;
                    itemVenda.NSEGUROSCOB = 0;
                    itemVenda.NOUTRASTAXASCOB = 0;
                    itemVenda.NCOMISSAOOVERCOB = 0;
                    itemVenda.NTAXACCCFCOB = 0;
                    itemVenda.NPAGODIRETOCOB = 0;
                    itemVenda.NTARIFACOB = itemVenda.IDMOEDACOB == 1 ? itemVenda.NTARIFA : itemVenda.NTARIFAMO;
                    itemVenda.NTARIFANETCOB = itemVenda.IDMOEDACOB == 1 ? itemVenda.NTARIFANET : itemVenda.NTARIFANETMO;
                    itemVenda.NTAXAEMBARQUECOB = 0;
                    itemVenda.NCOMISSAONORMALCOB = itemVenda.IDMOEDACOB == 1 ? itemVenda.NCOMISSAONORMAL : itemVenda.NCOMISSAONORMALMO;
                    itemVenda.NCOMISSAOEMPRESACOB = itemVenda.IDMOEDACOB == 1 ? itemVenda.NCOMISSAOEMPRESA : itemVenda.NCOMISSAOEMPRESAMO;
                    itemVenda.NTOTALNETCOB = itemVenda.NFORMALANCAMENTO == 0 ? itemVenda.NTOTALNETMO : itemVenda.NTOTALNET;
                    itemVenda.NTAXADUCOB = 0;
                    itemVenda.NSEGUROSCOB = 0;
                    itemVenda.NOUTRASTAXASCOB = 0;
                    itemVenda.NCOMISSAOOVERCOB = 0;
                    itemVenda.NTAXACCCFCOB = 0;

                    // Receives only the room's distribution entries, unlike the transport item,
                    // which receives all of them.
                    AdicionarPax(distribuicaoQuarto, itemVenda, "ticket");

                    listaItens.Add(itemVenda);

                    // Each room gets its own object so earlier list entries keep their values.
                    itemVenda = new VendaItensEmissivo();
                }
                
            }

            // Rooms are listed service by service, in room order.
            return listaItens;
        }
    }
}
