/*
 * Turns a booking's transfer and ticket services into sale item records, each with its passenger
 * list. CarregarTransfer and CarregarIngressos keep only services whose status is "BOOKED" and
 * fill one VendaItensEmissivo per service. For each item they set fares through MontarTarifas and
 * the supplier through PegarDadoIntegrador, then derive commission, profit and net values and call
 * AdicionarPax. The calculations after MontarTarifas read fare fields that these methods never
 * assign, so that call must come first. The ref counter sequenciaItens is shared with the caller,
 * so item sequence numbers carry on across calls.
 */
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using static API.Model.Integrador;

namespace API.Model
{
    public static partial class TravelCompositor
    {

        /// <summary>
        /// Builds one sale item per booked transfer. The item's supplier is looked up under the
        /// "Servico" default service, and its passenger count comes from the booking's distribution
        /// rather than from the transfer itself.
        /// </summary>
        private static List<VendaItensEmissivo> CarregarTransfer(TravelCompositorBooking booking, VendasEmissivo vendas, ref int sequenciaItens)
        {
            List<VendaItensEmissivo> itens = new List<VendaItensEmissivo>();
            VendaItensEmissivo item = new VendaItensEmissivo();
            // nrItens is never changed here, so it stays 1 for every item.
            int nrItens = 1;
            ValorTarifas moedaPadrao = new ValorTarifas();

            if (booking.transferservice.Any())
            {
                // ToList takes a snapshot of the filtered services. A service with any other
                // status yields no item.
                foreach (var transferservice in booking.transferservice.Where(x => x.status == "BOOKED").ToList())
                {
                    // The counter is incremented before use. If the caller passes 3, the first
                    // item gets 4, and the caller sees the last number assigned.
                    item.IDSEQITENS = ++sequenciaItens;
                    item.DSTIPOPAX = "ADT";
                    item.NFORMALANCAMENTO = 0;
                    item.NFORMAPAGAMENTO = 1;
                    item.NIMPORTADORVENDA = booking.id;
                    item.DVENCIMENTOFORNECEDOR = DataVencimento;
                    item.DSCIDADEPRESTADOR = transferservice.destinationCode;
                    item.NNOITES = funcoes.PegarIntervaloDeDias(transferservice.startDate, transferservice.endDate);
                    // A day interval of 0 is stored as 1, so a service that starts and ends on the
                    // same date still counts as one.
                    item.NNOITES = item.NNOITES == 0 ? 1 : item.NNOITES;
                    // NPAX counts the persons inside every distribution entry that has a person
                    // list. AdicionarPax stops adding passengers once it reaches this
                    // count.
                    item.NPAX = booking.distribution.Where(x => x.person != null).Sum(x => x.person.Count);
                    // Fills the fare fields and moedaPadrao. NCAMBIOCLIENTE and NCAMBIOFORNECEDOR
                    // below read moedaPadrao.cambio from it.
                    MontarTarifas(booking, item, transferservice.pricebreakdown, moedaPadrao);
                    item.DDATAEMISSAOITEM = PegarDataEmissao(booking);
                    // The hotel name is taken from the destination place if its type contains
                    // "Hotel", otherwise from the origin place. For an airport-to-hotel transfer
                    // this gives the hotel's name; if neither place is a hotel, it is empty.
                    item.DSDESTINOHOTEL = transferservice.toPlace.type.Contains("Hotel") ? transferservice.toPlace.name : transferservice.fromPlace.type.Contains("Hotel") ? transferservice.fromPlace.name : "";
                    item.DSCIDADEPRESTADOR = transferservice.destinationCode;
                    item.ESTADO = "";
                    item.NADT = item.NPAX;
                    item.NCHD = 0;
                    item.DSTAXABRL = "S";
                    item.NQUANTIDADE = item.NPAX;
                    item.DSLOCALIZADORHOTEL = transferservice.bookingReference;
                    decimal valorJurosTarifa = 0.00m;
                    // The returned dictionary is read under the keys "Id", "Nome", "Nacional" and
                    // "InterNacional".
                    Dictionary<string, dynamic> dadosIntegrador = PegarDadoIntegrador(transferservice.provider, ServicosPadroes["Servico"], false, item);
                    item.IDFORNECEDOR = dadosIntegrador["Id"];
                    item.DSNOMEPRESTADOR = dadosIntegrador["Nome"];
                    // The service is treated as national when the booking user's country id equals
                    // the transfer's country, and as international otherwise.
                    item.IDSERVICO = Convert.ToInt32(dadosIntegrador[booking.user.country.id == transferservice.country ? "Nacional" : "InterNacional"]);
                    item.NPERPROMOTOR = PercentualPromotor;
                    item.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                    item.NBASECOMISSAOMO = item.NTARIFAMO;
                    item.NBASECOMISSAO = item.NTARIFA;
                    item.NCOMISSAOOVERMO = 0.00m;
                    item.NCOMISSAOOVER = 0.00m;
                    item.NCOMISSAOEMPRESAMO = item.NCOMISSAONORMALMO;
                    item.NCOMISSAOEMPRESA = item.NCOMISSAONORMAL;
                    item.NPERCOMISSAOREPASSE = 0.00m;
                    item.NFORMAPAGAMENTO = 1;
                    item.NFORMALANCAMENTO = 0;
                    item.NCAMBIOCLIENTE = moedaPadrao.cambio;
                    item.NCAMBIOFORNECEDOR = moedaPadrao.cambio;
                    decimal valorTaxa = 0.00m + valorJurosTarifa;
                    // The promoter commission is the fare times the promoter percentage, rounded
                    // to two places. A fare of 200 at 5 percent gives 10.00.
                    item.NCOMISSAOPROMOTORMO = Math.Round((item.NTARIFAMO * item.NPERPROMOTOR / 100), 2);
                    item.NCOMISSAOPROMOTOR = Math.Round((item.NTARIFA * item.NPERPROMOTOR / 100), 2);
                    decimal valorIRSource = 0.00m;
                    item.NVALORIRRFMO = valorIRSource;
                    item.NVALORIRRF = valorIRSource;
                    item.NVALORDESCONTOMO = funcoes.CalcularValorItem("/", item.NTOTALDESCONTOMO, item.NPAX, 0, 3);
                    item.NVALORDESCONTO = funcoes.CalcularValorItem("/", item.NTOTALDESCONTO, item.NPAX, 0, 3);
                    // The check on NTARIFAMO times NPAX avoids dividing by zero. A total discount
                    // of 30 on a fare of 100 for 3 passengers gives 10.00 percent.
                    item.NPERDESCONTO = item.NTARIFAMO * item.NPAX == 0 ? 0.00m : Math.Round((item.NTOTALDESCONTOMO * 100 / (item.NTARIFAMO * item.NPAX)), 2);
                    // NPERCOMISSAOREPASSE was set to 0 above, so both repasse amounts are 0.
                    // NCOMISSAOREPASSE then equals NRAV alone.
                    decimal comissaoRepasse = Math.Round((item.NTARIFA * item.NPERCOMISSAOREPASSE / 100), 2);
                    decimal comissaoRepasseMO = Math.Round((item.NTARIFAMO * item.NPERCOMISSAOREPASSE / 100), 2);
                    item.NCOMISSAOREPASSEMO = comissaoRepasseMO + item.NRAVMO;
                    item.NCOMISSAOREPASSE = comissaoRepasse + item.NRAV;
                    item.NCOMISSAONORMALREPASSEMO = comissaoRepasseMO;
                    item.NCOMISSAONORMALREPASSE = comissaoRepasse;
                    item.NCOMISSAOREMARCREPASSEMO = 0.00m;
                    item.NCOMISSAOREMARCREPASSE = 0.00m;
                    // Profit is the normal commission, minus repasse, minus the promoter
                    // commission, plus the per-passenger share of extras profit. With commission
                    // 20, promoter 10 and extras profit 6 over 3 passengers: 20 - 0 - 10 + 2 = 12.
                    item.NLUCROVENDAMO = item.NCOMISSAONORMALMO - comissaoRepasseMO - item.NCOMISSAOPROMOTORMO + Math.Round((item.NADICEXTRASLUCROMO / item.NPAX), 2);
                    item.NLUCROVENDA = item.NCOMISSAONORMAL - comissaoRepasse - item.NCOMISSAOPROMOTOR + Math.Round((item.NADICEXTRASLUCRO / item.NPAX), 2);
                    item.NTOTALREPASSE = item.NCOMISSAOREPASSE * item.NPAX;
                    item.NTOTALREPASSEMO = item.NCOMISSAOREPASSEMO * item.NPAX;
                    item.NPAGODIRETO = 0.00m;
                    item.NPAGODIRETOMO = 0.00m;
                    // Because nrItens is 1, the full item total is recorded as paid by others.
                    item.NPAGOOUTROSMO = nrItens == 1 ? item.NTOTALITEMMO : 0.00m;
                    item.NPAGOOUTROS = nrItens == 1 ? item.NTOTALITEM : 0.00m;
                    // The client net is the item total plus extras, minus the repasse for all
                    // passengers, plus IRRF and the tax value. IRRF and the tax value are both 0
                    // here.
                    item.NETCLIENTEMO = (item.NTOTALITEMMO + item.NADICEXTRASMO) - (item.NCOMISSAOREPASSEMO * item.NPAX) + item.NVALORIRRFMO + valorTaxa;
                    item.NETCLIENTE = (item.NTOTALITEM + item.NADICEXTRAS) - (item.NCOMISSAOREPASSE * item.NPAX) + item.NVALORIRRF + valorTaxa;
                    item.NTAXADUCOB = 0.00m;
                    item.NSEGUROSCOB = 0.00m;
                    item.NOUTRASTAXASCOB = 0.00m;
                    item.NCOMISSAOOVERCOB = 0.00m;
                    item.NTAXACCCFCOB = 0.00m;
                    item.NPAGODIRETOCOB = 0.00m;
                    // An IDMOEDACOB of 1 selects the plain fields; any other value selects the MO
                    // fields.
                    item.NTARIFACOB = item.IDMOEDACOB == 1 ? item.NTARIFA : item.NTARIFAMO;
                    item.NTARIFANETCOB = item.IDMOEDACOB == 1 ? item.NTARIFANET : item.NTARIFANETMO;
                    item.NTAXAEMBARQUECOB = 0.00m;
                    item.NCOMISSAONORMALCOB = item.IDMOEDACOB == 1 ? item.NCOMISSAONORMAL : item.NCOMISSAONORMALMO;
                    item.NCOMISSAOEMPRESACOB = item.IDMOEDACOB == 1 ? item.NCOMISSAOEMPRESA : item.NCOMISSAOEMPRESAMO;
                    // NFORMALANCAMENTO is 0 at this point, so NTOTALNETCOB takes NTOTALNETMO.
                    item.NTOTALNETCOB = item.NFORMALANCAMENTO == 0 ? item.NTOTALNETMO : item.NTOTALNET;
                    item.NTAXADUCOB = 0.00m;
                    item.NSEGUROSCOB = 0.00m;
                    item.NOUTRASTAXASCOB = 0.00m;
                    item.NCOMISSAOOVERCOB = 0.00m;
                    item.NTAXACCCFCOB = 0.00m;
                    // Must run after NPAX, IDSEQITENS, NIMPORTADORVENDA and DSLOCALIZADORHOTEL are
                    // set, because AdicionarPax copies or caps on them. With "ticket", the locator
                    // is copied whole.
                    AdicionarPax(booking.distribution, item, "ticket");
                    itens.Add(item);
                    // A fresh instance is needed so the next iteration does not overwrite the item
                    // already added to the list.
                    item = new VendaItensEmissivo();
                }

            }
            // The list is empty when the booking has no booked transfers.
            return itens;
        }
        /// <summary>
        /// Builds one sale item per booked ticket, using the same calculations as CarregarTransfer.
        /// The differences are that the passenger count is the first price entry's quantity, the
        /// supplier comes from the "Ingresso" default service, and the ticket name and id fill the
        /// hotel and locator fields.
        /// </summary>
        private static List<VendaItensEmissivo> CarregarIngressos(TravelCompositorBooking booking, VendasEmissivo Vendas, ref int sequenciaItens)
        {
            List<VendaItensEmissivo> itens = new List<VendaItensEmissivo>();
            VendaItensEmissivo item = new VendaItensEmissivo();
            int nrItens = 1;
            ValorTarifas moedaPadrao = new ValorTarifas();

            if (booking.ticketservice.Any())
            {
                foreach (var ticketservice in booking.ticketservice.Where(x => x.status == "BOOKED").ToList())
                {
                    item.IDSEQITENS = ++sequenciaItens;
                    item.DSTIPOPAX = "ADT";
                    // Reads only the first price entry, so every booked ticket needs at least one
                    // price.
                    item.NPAX = ticketservice.prices[0].quantity;
                    item.NNOITES = funcoes.PegarIntervaloDeDias(ticketservice.startDate, ticketservice.endDate);
                    item.NNOITES = item.NNOITES == 0 ? 1 : item.NNOITES;
                    item.NFORMALANCAMENTO = 0;
                    item.NFORMAPAGAMENTO = 1;
                    item.NIMPORTADORVENDA = booking.id;
                    item.DVENCIMENTOFORNECEDOR = DataVencimento;
                    item.DSCIDADEPRESTADOR = ticketservice.destination;
                    MontarTarifas(booking, item, ticketservice.pricebreakdown, moedaPadrao);
                    item.DDATAEMISSAOITEM = PegarDataEmissao(booking);
                    item.DSDESTINOHOTEL = ticketservice.ticketName;
                    // This overwrites the destination set a few lines above, so the provider is
                    // the value stored.
                    item.DSCIDADEPRESTADOR = ticketservice.provider;
                    item.ESTADO = "";

                    item.NADT = item.NPAX;
                    item.NCHD = 0;
                    item.DSTAXABRL = "S";
                    item.NQUANTIDADE = item.NPAX;
                    item.DSLOCALIZADORHOTEL = ticketservice.ticketId;
                    decimal valorJurosTarifa = 0.00m;
                    Dictionary<string, dynamic> dadosIntegrador = PegarDadoIntegrador(ticketservice.provider, ServicosPadroes["Ingresso"], false, item);
                    item.IDFORNECEDOR = dadosIntegrador["Id"];
                    item.DSNOMEPRESTADOR = dadosIntegrador["Nome"];
                    item.IDSERVICO = Convert.ToInt32(dadosIntegrador[booking.user.country.id == ticketservice.country ? "Nacional" : "InterNacional"]);
                    item.NPERPROMOTOR = PercentualPromotor;
                    item.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                    item.NBASECOMISSAOMO = item.NTARIFAMO;
                    item.NBASECOMISSAO = item.NTARIFA;
                    item.NCOMISSAOOVERMO = 0.00m;
                    item.NCOMISSAOOVER = 0.00m;
                    item.NCOMISSAOEMPRESAMO = item.NCOMISSAONORMALMO;
                    item.NCOMISSAOEMPRESA = item.NCOMISSAONORMAL;
                    item.NPERCOMISSAOREPASSE = 0.00m;
                    item.NFORMAPAGAMENTO = 1;
                    item.NFORMALANCAMENTO = 0;
                    item.NCAMBIOCLIENTE = moedaPadrao.cambio;
                    item.NCAMBIOFORNECEDOR = moedaPadrao.cambio;
                    decimal valorTaxa = 0.00m + valorJurosTarifa;
                    item.NCOMISSAOPROMOTORMO = Math.Round((item.NTARIFAMO * item.NPERPROMOTOR / 100), 2);
                    item.NCOMISSAOPROMOTOR = Math.Round((item.NTARIFA * item.NPERPROMOTOR / 100), 2);
                    decimal valorIRSource = 0.00m;
                    item.NVALORIRRFMO = valorIRSource;
                    item.NVALORIRRF = valorIRSource;
                    item.NVALORDESCONTOMO = funcoes.CalcularValorItem("/", item.NTOTALDESCONTOMO, item.NPAX, 0, 3);
                    item.NVALORDESCONTO = funcoes.CalcularValorItem("/", item.NTOTALDESCONTO, item.NPAX, 0, 3);
                    item.NPERDESCONTO = item.NTARIFAMO * item.NPAX == 0 ? 0.00m : Math.Round((item.NTOTALDESCONTOMO * 100 / (item.NTARIFAMO * item.NPAX)), 2);
                    decimal comissaoRepasse = Math.Round((item.NTARIFA * item.NPERCOMISSAOREPASSE / 100), 2);
                    decimal comissaoRepasseMO = Math.Round((item.NTARIFAMO * item.NPERCOMISSAOREPASSE / 100), 2);
                    item.NCOMISSAOREPASSEMO = comissaoRepasseMO + item.NRAVMO;
                    item.NCOMISSAOREPASSE = comissaoRepasse + item.NRAV;
                    item.NCOMISSAONORMALREPASSEMO = comissaoRepasseMO;
                    item.NCOMISSAONORMALREPASSE = comissaoRepasse;
                    item.NCOMISSAOREMARCREPASSEMO = 0.00m;
                    item.NCOMISSAOREMARCREPASSE = 0.00m;
                    // Same profit formula as for transfers, with the extras profit split over the
                    // ticket quantity.
                    item.NLUCROVENDAMO = item.NCOMISSAONORMALMO - comissaoRepasseMO - item.NCOMISSAOPROMOTORMO + Math.Round((item.NADICEXTRASLUCROMO / item.NPAX), 2);
                    item.NLUCROVENDA = item.NCOMISSAONORMAL - comissaoRepasse - item.NCOMISSAOPROMOTOR + Math.Round((item.NADICEXTRASLUCRO / item.NPAX), 2);
                    item.NTOTALREPASSE = item.NCOMISSAOREPASSE * item.NPAX;
                    item.NTOTALREPASSEMO = item.NCOMISSAOREPASSEMO * item.NPAX;
                    item.NPAGODIRETO = 0.00m;
                    item.NPAGODIRETOMO = 0.00m;
                    item.NPAGOOUTROSMO = nrItens == 1 ? item.NTOTALITEMMO : 0.00m;
                    item.NPAGOOUTROS = nrItens == 1 ? item.NTOTALITEM : 0.00m;
                    item.NETCLIENTEMO = (item.NTOTALITEMMO + item.NADICEXTRASMO) - (item.NCOMISSAOREPASSEMO * item.NPAX) + item.NVALORIRRFMO + valorTaxa;
                    item.NETCLIENTE = (item.NTOTALITEM + item.NADICEXTRAS) - (item.NCOMISSAOREPASSE * item.NPAX) + item.NVALORIRRF + valorTaxa;
                    item.NTAXADUCOB = 0.00m;
                    item.NSEGUROSCOB = 0.00m;
                    item.NOUTRASTAXASCOB = 0.00m;
                    item.NCOMISSAOOVERCOB = 0.00m;
                    item.NTAXACCCFCOB = 0.00m;
                    item.NPAGODIRETOCOB = 0.00m;
                    item.NTARIFACOB = item.IDMOEDACOB == 1 ? item.NTARIFA : item.NTARIFAMO;
                    item.NTARIFANETCOB = item.IDMOEDACOB == 1 ? item.NTARIFANET : item.NTARIFANETMO;
                    item.NTAXAEMBARQUECOB = 0.00m;
                    item.NCOMISSAONORMALCOB = item.IDMOEDACOB == 1 ? item.NCOMISSAONORMAL : item.NCOMISSAONORMALMO;
                    item.NCOMISSAOEMPRESACOB = item.IDMOEDACOB == 1 ? item.NCOMISSAOEMPRESA : item.NCOMISSAOEMPRESAMO;
                    item.NTOTALNETCOB = item.NFORMALANCAMENTO == 0 ? item.NTOTALNETMO : item.NTOTALNET;
                    item.NTAXADUCOB = 0.00m;
                    item.NSEGUROSCOB = 0.00m;
                    item.NOUTRASTAXASCOB = 0.00m;
                    item.NCOMISSAOOVERCOB = 0.00m;
                    item.NTAXACCCFCOB = 0.00m;
                    // Passengers are capped at the ticket quantity. If the distribution lists
                    // fewer persons, fewer are added; if it lists more, the extra ones are left
                    // out.
                    AdicionarPax(booking.distribution, item, "ticket");
                    itens.Add(item);
                    item = new VendaItensEmissivo();
                }

            }
            return itens;
        }

        /// <summary>
        /// Replaces item.PAX with one VendaPax per person across all distribution entries, in order
        /// and numbered from 1. It stops as soon as the sequence passes item.NPAX.
        /// </summary>
        private static void AdicionarPax(List<Distribution> distribution, VendaItensEmissivo item, string tipoServico)
        {
            VendaPax pax = new VendaPax();
            int paxSequencia = 1;
            // Splits a semicolon list of locators and returns the one at the current passenger
            // number, or the last one when there are fewer entries. For "A;B", passenger 3 gets
            // "B". It reads paxSequencia from the enclosing method at call time.
            string PegarBilhete(string bilhetes)
            {
                string[] arrBilhetes = bilhetes.Split(';');

                if (paxSequencia > arrBilhetes.Length)
                    return arrBilhetes[arrBilhetes.Length - 1];

                return arrBilhetes[paxSequencia - 1];

            }
            item.PAX = new List<VendaPax>();
            foreach (var dis in distribution)
            {
                // Entries without a person list add no passengers and do not advance the sequence.
                if (dis.person == null)
                    continue;
                for (var pax2 = 0; pax2 < dis.person.Count; pax2++)
                {
                    pax.idVenda = item.IDVENDA;
                    pax.idSeqItens = item.IDSEQITENS;
                    pax.idSeqPax = paxSequencia;
                    pax.dsNome = dis.person[pax2].name;
                    pax.dsSobrenome = dis.person[pax2].lastName;
                    // A person is ADT when calculaIdade on the parsed birth date gives more than
                    // 17, and CHD otherwise.
                    pax.dsTipoPax = Convert.ToDateTime(dis.person[pax2].birthDate).calculaIdade() > 17 ? "ADT" : "CHD";
                    pax.nimportadorvenda = item.NIMPORTADORVENDA;
                    // Only the "transporte" type splits the locator per passenger. Both callers
                    // above pass "ticket", so each passenger gets the whole locator.
                    pax.dsBilheteLocInicial = tipoServico == "transporte" ? PegarBilhete(item.DSLOCALIZADORHOTEL) : item.DSLOCALIZADORHOTEL;
                    pax.dsBilheteLocFinal = item.DSLOCALIZADORHOTEL;
                    item.PAX.Add(pax);
                    // Each passenger needs its own object, since the previous one is already in
                    // the list.
                    pax = new VendaPax();
                    paxSequencia += 1;
                    // The return leaves the whole method, not just the inner loop. With NPAX 2 and
                    // three persons, two are added; with NPAX 0, the first passenger is still
                    // added before the check.
                    if (paxSequencia > item.NPAX)
                        return;
                }
            }
        }
    }
}
