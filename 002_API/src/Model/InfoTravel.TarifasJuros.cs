using System;
using System.Collections.Generic;
using System.Linq;
using Seguranca;

namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// Fills an item's fares from the portal's pricing lines (Fare) of one room (hotel, room),
        /// one flight (aereo) or one other service (servico): the sale and net fares per passenger
        /// and night (NTARIFA*, NTARIFANET*), the normal commission, the embark and DU taxes per
        /// passenger, the discounts, the fees as extras (of which PerextraLucro percent is profit,
        /// the rest RAV), the totals, and the IOF line; and in tarifas the item's currency
        /// (MoedaItem), its rate to the default currency (Cambio), the totals in the item's
        /// currency (TotalTarifa, TotalNet), DU and the company's pass-on percentage for the
        /// item's supplier and service (PercentualRepasse). The *MO fields are in the item's
        /// currency, the others converted to the default one. The booking's own pricing lines
        /// (bookingDetail.fares) are extras of the first item converted in an import only.
        /// </summary>
        private static void ConverterTarifas(BookingDetail bookingDetail, Booking hotel, Rooms room, Booking aereo, Booking servico, VendaItensEmissivo item, ValorTarifas tarifas)
        {
            // The pricing lines of the service: the room's (else the hotel's), or the service's
            // own (else those of its passengers, infants apart: they get an item of their own).
            Booking reserva = hotel ?? aereo ?? servico;
            List<Fare> fares = new List<Fare>();
            if (room != null && room.fares != null && room.fares.Any())
                fares = room.fares;
            else if (reserva != null && reserva.fares != null && reserva.fares.Any())
                fares = reserva.fares;
            else if (reserva != null && reserva.names != null)
                fares = reserva.names.Where(n => n.type != "INF" && n.fares != null).SelectMany(n => n.fares).ToList();
            fares = fares.Where(f => f != null).ToList();

            // Fees of the whole booking go to the first item converted.
            List<Fare> extrasDaReserva = new List<Fare>();
            if (!ExtraCalculado && bookingDetail.fares != null)
            {
                extrasDaReserva = bookingDetail.fares.Where(f => f != null).ToList();
                ExtraCalculado = true;
            }

            string Tipo(Fare f) => (f.type ?? "").ToUpperInvariant();
            decimal Venda(Fare f) => f.priceSale != null ? Convert.ToDecimal(f.priceSale.amount) : f.price != null ? Convert.ToDecimal(f.price.amount) : 0;
            decimal Net(Fare f) => f.priceNet != null ? Convert.ToDecimal(f.priceNet.amount) : Venda(f);
            decimal Desconto(Fare f) => f.priceSale != null && f.priceSale.disconts != null ? f.priceSale.disconts.Sum(d => Convert.ToDecimal(d.discount)) : 0;

            tarifas.TaxaIOF = fares.FirstOrDefault(f => Tipo(f).Contains("IOF"));
            tarifas.TaxaIRRF = fares.FirstOrDefault(f => Tipo(f).Contains("IRRF"));
            List<Fare> taxasDu = fares.Where(f => Tipo(f) == "DU").ToList();
            List<Fare> taxas = fares.Where(f => Tipo(f).Contains("TAX") && !Tipo(f).Contains("IOF") && !Tipo(f).Contains("IRRF")).ToList();
            List<Fare> fees = fares.Where(f => Tipo(f).Contains("FEE")).Concat(extrasDaReserva).ToList();
            List<Fare> tarifasBase = fares.Where(f => !Tipo(f).Contains("IOF") && !Tipo(f).Contains("IRRF") && Tipo(f) != "DU"
                                                      && !Tipo(f).Contains("TAX") && !Tipo(f).Contains("FEE")).ToList();
            tarifas.TaxaTarifa = tarifasBase.FirstOrDefault();
            tarifas.TaxaFee = fees.FirstOrDefault();

            // The item's currency is the one of its fare (else of any line), the default one
            // (MoedaPadrao, loaded by GerarVenda) when none is given or known.
            tarifas.MoedaPadrao = MoedaPadrao;
            Fare principal = tarifas.TaxaTarifa ?? fares.FirstOrDefault();
            string sigla = principal == null ? null : principal.priceSale?.currency ?? principal.priceNet?.currency ?? principal.price?.currency;
            Dictionary<string, object> moedaItem = null;
            if (!string.IsNullOrEmpty(sigla) && !string.Equals(sigla, Convert.ToString(MoedaPadrao["Sigla"]), StringComparison.OrdinalIgnoreCase))
            {
                using (cMoeda moeda = new cMoeda())
                {
                    moedaItem = moeda.BuscarMoedaPorTipo(sigla, false);
                }
            }
            bool moedaPadrao = moedaItem == null || !moedaItem.ContainsKey("Id");
            tarifas.MoedaItem = moedaPadrao ? MoedaPadrao : moedaItem;
            tarifas.moedaTarifa = Convert.ToString(tarifas.MoedaItem["Sigla"]);
            tarifas.moedaNet = tarifas.moedaTarifa;

            // The rate: 1 in the default currency; else the booking's rate for that currency, or
            // the one the fare carries.
            decimal cambio = 1;
            if (!moedaPadrao)
            {
                if (bookingDetail.exchange != null && bookingDetail.exchange.amount > 0
                    && string.Equals(bookingDetail.exchange.currency, sigla, StringComparison.OrdinalIgnoreCase))
                    cambio = Convert.ToDecimal(bookingDetail.exchange.amount);
                else if (principal.priceSale != null && principal.priceSale.exchange > 0)
                    cambio = Convert.ToDecimal(principal.priceSale.exchange);
            }
            tarifas.Cambio = cambio;
            string operador = Convert.ToString(tarifas.MoedaItem["Operador"]);
            decimal Converter(decimal valor) => Math.Round(funcoes.calculacambio(operador, valor, cambio, 3), 2);

            int pax = item.NPAX;
            int noites = item.NNOITES > 0 ? item.NNOITES : 1;

            // Totals in the item's currency.
            tarifas.TotalTarifa = tarifasBase.Sum(Venda);
            tarifas.TotalNet = tarifasBase.Sum(Net);
            tarifas.Taxas = taxas.Sum(Venda);
            decimal totalDu = taxasDu.Sum(Venda);
            tarifas.TaxaServicoMO = fees.Sum(Venda);
            tarifas.TaxaServico = Converter(tarifas.TaxaServicoMO);
            tarifas.DescontoTarifa = tarifasBase.Sum(Desconto);
            tarifas.DescontoNet = tarifasBase.Where(f => f.priceNet != null && f.priceNet.disconts != null).Sum(f => f.priceNet.disconts.Sum(d => Convert.ToDecimal(d.discount)));
            tarifas.Comissao = tarifasBase.Where(f => f.comissionPayable != null).Sum(f => Convert.ToDecimal(f.comissionPayable.amount));
            Fare comMarkup = tarifasBase.FirstOrDefault(f => f.markup != null);
            tarifas.TaxaMarkup = comMarkup == null ? 0 : Convert.ToInt32(comMarkup.markup.percent);

            // Per passenger and night (CalcularPorPaxNoites rounds to 3 places).
            tarifas.Tarifa = pax > 0 ? CalcularPorPaxNoites("/", tarifas.TotalTarifa, pax, noites) : 0;
            tarifas.Net = pax > 0 ? CalcularPorPaxNoites("/", tarifas.TotalNet, pax, noites) : 0;
            tarifas.DU = pax > 0 ? CalcularPorPaxNoites("/", totalDu, pax) : 0;
            decimal taxaEmbarque = pax > 0 ? CalcularPorPaxNoites("/", tarifas.Taxas, pax) : 0;

            item.IDMOEDA = Convert.ToInt32(tarifas.MoedaItem["Id"]);
            if (item.IDMOEDACOB == 0)
                item.IDMOEDACOB = item.IDMOEDA;
            item.NCAMBIOCLIENTE = cambio;
            item.NCAMBIOFORNECEDOR = cambio;

            item.NTARIFAMO = Math.Round(tarifas.Tarifa, 2);
            item.NTARIFA = Converter(tarifas.Tarifa);
            item.NTARIFANETMO = Math.Round(tarifas.Net, 2);
            item.NTARIFANET = Converter(tarifas.Net);
            item.NCOMISSAONORMALMO = item.NTARIFAMO - item.NTARIFANETMO;
            item.NCOMISSAONORMAL = item.NTARIFA - item.NTARIFANET;
            item.NTAXAEMBARQUEMO = Math.Round(taxaEmbarque, 2);
            item.NTAXAEMBARQUE = Converter(taxaEmbarque);
            item.NTAXADUMO = Math.Round(tarifas.DU, 2);
            item.NTAXADU = Converter(tarifas.DU);
            item.NTOTALDESCONTOMO = Math.Round(tarifas.DescontoTarifa, 2);
            item.NTOTALDESCONTO = Converter(tarifas.DescontoTarifa);
            item.TAXAMARKUP = tarifas.TaxaMarkup;
            item.NMARKUP = tarifas.TaxaMarkup;

            // The fees are extras: PerextraLucro percent of them is profit, the rest is RAV per
            // passenger and night.
            item.NADICEXTRASMO = Math.Round(tarifas.TaxaServicoMO, 2);
            item.NADICEXTRAS = tarifas.TaxaServico;
            item.NADICEXTRASLUCROMO = Math.Round(item.NADICEXTRASMO * PerextraLucro / 100, 2);
            item.NADICEXTRASLUCRO = Math.Round(item.NADICEXTRAS * PerextraLucro / 100, 2);
            item.NRAVMO = pax > 0 ? Math.Round((item.NADICEXTRASMO - item.NADICEXTRASLUCROMO) / (pax * noites), 2) : 0;
            item.NRAV = pax > 0 ? Math.Round((item.NADICEXTRAS - item.NADICEXTRASLUCRO) / (pax * noites), 2) : 0;
            tarifas.ComissaoRAVMO = item.NRAVMO;
            tarifas.ComissaoRAV = item.NRAV;

            // Totals: the fares plus the taxes, and the net plus the taxes.
            item.NTOTALITEMMO = Math.Round(tarifas.TotalTarifa + tarifas.Taxas + totalDu, 2);
            item.NTOTALITEM = Converter(tarifas.TotalTarifa + tarifas.Taxas + totalDu);
            item.NTOTALNETMO = Math.Round(tarifas.TotalNet + tarifas.Taxas + totalDu, 2);
            item.NTOTALNET = Converter(tarifas.TotalNet + tarifas.Taxas + totalDu);
            if (item.NTOTALNET != 0)
                CalcularValorIOF(item, item.NTOTALNET, tarifas);

            // The company's pass-on percentage for the item's supplier and service (0 without one).
            cPerEmpresa perEmpresa = BuscarComissaoEmpesa(Empresa, item.IDFORNECEDOR, item.IDSERVICO);
            tarifas.PercentualRepasse = perEmpresa == null ? 0 : perEmpresa.PerRepasse;
            tarifas.Repasse = Math.Round(item.NTARIFA * tarifas.PercentualRepasse / 100, 2);
        }

        /// <summary>The card fees of a payment.</summary>
        public static class Juros
        {
            /// <summary>
            /// The fees of a card payment (pg) with the operator that its integrator record names
            /// (integracao["Onasys"]): the operator's rates (taxasjurosopercc) for the payment's
            /// number of instalments (0 counts as 1), else the portal's administration fee
            /// (taxAdm) with no advance rate. Gives (the fees' value on the amount, rounded to 2
            /// places; the card fee percent; the advance fee percent): 500.00 at 4% and 1% gives
            /// (25.00, 4, 1).
            /// </summary>
            public static Tuple<decimal, decimal, decimal> BuscarValorJuros(Payment pg, Dictionary<string, dynamic> integracao)
            {
                int parcelas = pg.installments == 0 ? 1 : pg.installments;
                int operadora = integracao != null && integracao.ContainsKey("Onasys") ? Convert.ToInt32(integracao["Onasys"]) : 0;
                decimal taxaCC = Convert.ToDecimal(pg.taxAdm);
                decimal taxaAntecipacao = 0;
                using (cTaxasJurosOperCC taxas = new cTaxasJurosOperCC())
                {
                    taxas.addWhere("idoperadora", operadora);
                    taxas.addWhere("idparcela", parcelas);
                    taxas.CarregarObj();
                    if (taxas.temregistro)
                    {
                        taxaCC = taxas.ntaxaoperacao;
                        taxaAntecipacao = taxas.ntaxaantecipacao;
                    }
                }
                decimal valor = pg.value == null ? 0 : Convert.ToDecimal(pg.value.amount);
                decimal juros = Math.Round(valor * (taxaCC + taxaAntecipacao) / 100, 2);
                return Tuple.Create(juros, taxaCC, taxaAntecipacao);
            }
        }
    }
}
