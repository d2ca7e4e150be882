/*
 * Converts a TravelCompositor price breakdown into fare values on a sale item. MontarTarifas first
 * fills the caller's ValorTarifas with per-unit and total fare and net amounts. Each amount is
 * tagged with a currency dictionary taken either from MoedaPadrao or from a cMoeda lookup. It then
 * compares those currencies' Sigla with the default's and writes the item's fare, net, commission,
 * boarding tax and RAV fields. These are either converted through an exchange rate derived from
 * the net totals or copied one-to-one with a rate of 1.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Web;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        /// <summary>
        /// Results reach the caller only by changing Item and Tarifas. The item's NPAX, NNOITES and
        /// extras fields must already be set, because they feed the per-unit splits and the RAV.
        /// </summary>
        private static void MontarTarifas(TravelCompositorBooking booking, VendaItensEmissivo Item, Pricebreakdown priceBreakDown, ValorTarifas Tarifas)
        {

            var moeda = new cMoeda();

            // Every call replaces all six Tarifas objects, so values from an earlier call on the
            // same ValorTarifas are discarded; operatorFee is never filled afterwards but is still
            // read below.
            Tarifas.tarifa = new Tarifas();
            Tarifas.totalTarifa = new Tarifas();
            Tarifas.net = new Tarifas();
            Tarifas.totalNet = new Tarifas();
            Tarifas.operatorFee = new Tarifas();
            Tarifas.operatorFeePax = new Tarifas();

            // tarifa holds the operator total after Utils.CalcularValorPorPax with "/" and the pax
            // and night counts, while totalTarifa keeps the raw amount; valor and valorMO get the
            // same figures here.
            Tarifas.tarifa.valor = Utils.CalcularValorPorPax("/", Convert.ToDecimal(priceBreakDown.totalPrice.Operator.amount), Item.NPAX, Item.NNOITES);
            // A currency whose code equals the default Sigla reuses the MoedaPadrao dictionary
            // itself. Any other code is resolved through BuscarMoedaPorTipo and cast, so the
            // lookup must return a Dictionary<string, object> with the Sigla, Id and
            // OperadorInverso keys read further down.
            Tarifas.tarifa.moeda = ((priceBreakDown.totalPrice.Operator.currency == MoedaPadrao["Sigla"])) ? MoedaPadrao : (Dictionary<string, object>) moeda.BuscarMoedaPorTipo(priceBreakDown.totalPrice.Operator.currency, false);
            Tarifas.tarifa.valorMO = Utils.CalcularValorPorPax("/", Convert.ToDecimal(priceBreakDown.totalPrice.Operator.amount), Item.NPAX, Item.NNOITES);
            Tarifas.tarifa.moedaMO = ((priceBreakDown.totalPrice.Operator.currency == MoedaPadrao["Sigla"])) ? MoedaPadrao : (Dictionary<string, object>)moeda.BuscarMoedaPorTipo(priceBreakDown.totalPrice.Operator.currency, false);
            Tarifas.totalTarifa.valor = Convert.ToDecimal(priceBreakDown.totalPrice.Operator.amount);
            Tarifas.totalTarifa.moeda = Tarifas.tarifa.moeda;
            Tarifas.totalTarifa.valorMO = Convert.ToDecimal(priceBreakDown.totalPrice.Operator.amount); ;
            Tarifas.totalTarifa.moedaMO = Tarifas.tarifa.moedaMO;


            // The net side draws on several sources: valor comes from netProvider.microsite,
            // valorMO from netProviderPrice, and totalNet.valorMO from providerNetPrice.
            Tarifas.net.valor = Utils.CalcularValorPorPax("/", Convert.ToDecimal(priceBreakDown.netProvider.microsite.amount), Item.NPAX, Item.NNOITES);
            Tarifas.net.moeda = ((priceBreakDown.netProvider.microsite.currency == MoedaPadrao["Sigla"])) ? MoedaPadrao : (Dictionary<string, object>) moeda.BuscarMoedaPorTipo(priceBreakDown.netProvider.microsite.currency, false);
            Tarifas.net.valorMO = Utils.CalcularValorPorPax("/", Convert.ToDecimal(priceBreakDown.netProviderPrice.amount), Item.NPAX, Item.NNOITES);
            Tarifas.net.moedaMO = ((priceBreakDown.netProviderPrice.currency == MoedaPadrao["Sigla"])) ? MoedaPadrao : (Dictionary<string, object>)moeda.BuscarMoedaPorTipo(priceBreakDown.netProviderPrice.currency, false);
            Tarifas.totalNet.valor = Convert.ToDecimal(priceBreakDown.netProvider.microsite.amount);
            Tarifas.totalNet.moeda = Tarifas.net.moeda;
            Tarifas.totalNet.valorMO = Convert.ToDecimal(priceBreakDown.providerNetPrice.amount); ;
            Tarifas.totalNet.moedaMO = Tarifas.net.moedaMO;

            // Takes the conversion branch when either the fare currency or the net currency
            // differs from the default; the else branch covers both being the default.
            if (!Equals(Tarifas.tarifa.moedaMO["Sigla"], MoedaPadrao["Sigla"]) || !Equals(Tarifas.net.moedaMO["Sigla"], MoedaPadrao["Sigla"]))
            {
                // Item fields are written in this branch only when the fare is in the default
                // currency and the net is in another.
                if (Equals(Tarifas.tarifa.moedaMO["Sigla"], MoedaPadrao["Sigla"]) && !Equals(Tarifas.net.moedaMO["Sigla"], MoedaPadrao["Sigla"]))
                {
                    Item.IDMOEDA = Convert.ToInt32(Tarifas.net.moedaMO["Id"]);
                    // The rate is derived from the two net totals using the net currency's
                    // OperadorInverso, and the same helper then applies that rate to each per-unit
                    // value to produce the MO fields.
                    Tarifas.cambio = funcoes.calculacambio(Convert.ToString(Tarifas.net.moedaMO["OperadorInverso"]), Tarifas.totalNet.valor, Tarifas.totalNet.valorMO);
                    Item.NTARIFA = Tarifas.tarifa.valor;
                    Item.NTARIFAMO = funcoes.calculacambio(Convert.ToString(Tarifas.net.moeda["OperadorInverso"]), Item.NTARIFA, Tarifas.cambio);
                    Item.NTARIFANET = Tarifas.net.valor;
                    Item.NTARIFANETMO = funcoes.calculacambio(Convert.ToString(Tarifas.net.moeda["OperadorInverso"]), Item.NTARIFANET, Tarifas.cambio);
                    Item.NTOTALNET = Tarifas.totalNet.valor;
                    Item.NTOTALNETMO = funcoes.calculacambio(Convert.ToString(Tarifas.net.moeda["OperadorInverso"]), Item.NTOTALNET, Tarifas.cambio);
                    Item.NADICLUCRO = Tarifas.operatorFee.valor;
                    Item.NADICLUCROMO = funcoes.calculacambio(Convert.ToString(Tarifas.net.moeda["OperadorInverso"]), Item.NADICLUCRO, Tarifas.cambio);
                    // Commission is fare minus net per unit, rounded to two decimals; e.g. a fare
                    // of 120.00 and a net of 100.00 give 20.00.
                    Item.NCOMISSAONORMAL = Math.Round(Item.NTARIFA - Item.NTARIFANET,2);
                    Item.NCOMISSAONORMALMO = Math.Round(Item.NTARIFAMO - Item.NTARIFANETMO,2);
                    Item.NTAXAEMBARQUEMO = 0;
                    Item.NTAXAEMBARQUE = Item.NTAXAEMBARQUEMO;
                    Item.NTOTALITEM = Utils.CalcularValorPorPax("*", Item.NTARIFA, Item.NPAX, Item.NNOITES);
                    Item.NTOTALITEMMO = Utils.CalcularValorPorPax("*", Item.NTARIFAMO, Item.NPAX, Item.NNOITES);
                    // RAV is extras minus their profit, spread over pax times nights; e.g. extras
                    // 50, profit 10, 2 pax and 2 nights give 40 / 4 = 10.00.
                    Item.NRAVMO = Math.Round((Item.NADICEXTRASMO - Item.NADICEXTRASLUCROMO) / (Item.NPAX * Item.NNOITES), 2);
                    Item.NRAV = Math.Round((Item.NADICEXTRAS - Item.NADICEXTRASLUCRO) / (Item.NPAX * Item.NNOITES), 2);
                }
            }
            else
            {
                Item.IDMOEDA = Convert.ToInt32(Tarifas.tarifa.moeda["Id"]);
                // With both currencies at the default, the rate is 1 and each MO field copies its
                // local counterpart, so no conversion call is made.
                Tarifas.cambio = 1;
                Item.NTARIFA = Tarifas.tarifa.valor;
                Item.NTARIFAMO = Item.NTARIFA;
                Item.NTARIFANET = Tarifas.net.valor;
                Item.NTARIFANETMO = Tarifas.net.valor;
                Item.NTOTALNET = Tarifas.totalNet.valor;
                Item.NTOTALNETMO = Tarifas.totalNet.valor;
                Item.NADICLUCROMO = Tarifas.operatorFee.valor;
                Item.NADICLUCRO = Item.NADICLUCROMO;
                Item.NCOMISSAONORMAL = Math.Round(Item.NTARIFA - Item.NTARIFANET, 2);
                Item.NCOMISSAONORMALMO = Item.NCOMISSAONORMAL;
                Item.NTAXAEMBARQUEMO = 0;
                Item.NTAXAEMBARQUE = Item.NTAXAEMBARQUEMO;
                Item.NTOTALITEM = Utils.CalcularValorPorPax("*", Item.NTARIFA, Item.NPAX, Item.NNOITES);
                Item.NTOTALITEMMO = Item.NTOTALITEM;
                Item.NRAVMO = Math.Round((Item.NADICEXTRASMO - Item.NADICEXTRASLUCROMO) / (Item.NPAX * Item.NNOITES), 2);
                Item.NRAV = Math.Round((Item.NADICEXTRAS - Item.NADICEXTRASLUCRO) / (Item.NPAX * Item.NNOITES), 2);

            }
        }
    }
}
