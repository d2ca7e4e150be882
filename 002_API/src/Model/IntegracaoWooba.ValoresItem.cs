/*
 * Works out, for one sale item, the per-passenger fare, commission, pass-on (repasse), net, profit
 * and payment split, and adds the results into running totals. CalcularValoresItem first divides
 * the item's totals by NPAX. It then takes the repasse parameters from perRepasse or perEmpresa
 * and branches on Operadora and on whether NTAXADU is positive. Next it derives company
 * commission, repasse, net and profit and calls CalculaImposto and
 * calcularReservaProvisaoEmissivo. It also reads and changes static members of the partial class
 * (Markups, FuelFee, Cambio, Comissao, Over and others), so their values at call time shape the
 * result.
 */
using System;
using System.Web.Http;
using RestSharp;
using Seguranca;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace API.Model
{
    public static partial class IntegracaoWooba
    {
        /// <summary>
        /// Updates item in place. It adds the item's repasse times NQUANTIDADE to TotalRepasse and
        /// to DadosGerais.nValorRepasse, and also adds to three more DadosGerais totals, so callers
        /// must reset those accumulators themselves.
        /// </summary>
        private static void CalcularValoresItem(cWS API, VendasEmissivo DadosGerais, ref VendaItensEmissivo item, ref decimal TotalRepasse, cPerEmpresa perEmpresa, cPerRepasse perRepasse, cMoeda moedaPadrao)
        {
            // Turns the item's totals into per-passenger amounts; for example NTARIFA 300 with
            // NPAX 3 becomes 100. A zero NPAX throws DivideByZeroException here.
            item.NTARIFAMO /= item.NPAX;
            item.NTARIFA /= item.NPAX;
            item.NTAXAEMBARQUEMO /= item.NPAX;
            item.NTAXAEMBARQUE /= item.NPAX;
            item.NTAXADUMO /= item.NPAX;
            item.NTAXADU /= item.NPAX;
            item.NADICLUCROMO /= item.NPAX;
            item.NADICLUCRO /= item.NPAX;
            item.NRAVMO /= item.NPAX;
            item.NRAV /= item.NPAX;
            item.NOUTRASTAXASMO /= item.NPAX;
            item.NOUTRASTAXAS /= item.NPAX;
            // These are shared static values divided in place, so each call divides whatever they
            // hold at that moment.
            Markups /= item.NPAX;
            MkpFarePrice /= item.NPAX; 
            FuelFee /= item.NPAX;
            item.SEATFEE /= item.NPAX;
            item.NTARIFACOB = item.NTARIFA;
            item.NOUTRASTAXASCOB = item.NOUTRASTAXAS;
            item.NCAMBIOCLIENTE = Cambio;
            item.NCAMBIOFORNECEDOR = Cambio;
            // FuelFee, already per passenger, is folded into the boarding tax, and the plain field
            // is then overwritten with the MO value.
            item.NTAXAEMBARQUEMO += FuelFee;
            item.NTAXAEMBARQUE = item.NTAXAEMBARQUEMO;
            item.IDMOEDA = moedaPadrao.IdMoeda;
            item.NFORMALANCAMENTO = 0;

            // perRepasse takes precedence over perEmpresa; if neither has a record, the repasse
            // deflator and percentages keep whatever the item already held.
            if (perRepasse.temregistro)
            {
                item.NDEFLATORREPASSE = perRepasse.indice_repasse;
                item.NPEROVERREPASSE = perRepasse.over_repasse;
                item.NPEROVERREPASSE2 = 0;
                item.NPERCOMISSAOREPASSE = perRepasse.perrepasse; 
            }
            else if (perEmpresa.temregistro)
            {
                item.NDEFLATORREPASSE = perEmpresa.IndiceRepasse;
                item.NPEROVERREPASSE = perEmpresa.OverRepasse;
                item.NPEROVERREPASSE2 = 0;
                item.NPERCOMISSAOREPASSE = perEmpresa.PerRepasse;
            }

            decimal Lucro = 0.00M;
            decimal OverPrice = 0.00M;

            // Comissao picks up the item's NMARKUP only when Markup is zero; the value is applied
            // later only for Operadora 1.
            if (item.NMARKUP > 0 && Markup == 0)
            {
                Comissao = item.NMARKUP; ;
            }

            // Operadora values other than 0 and 1 skip both cases and go straight to the base
            // calculation.
            switch (Operadora)
            {
                case 0:
                    // RAV is moved into NADICLUCRO, falling back to API.vlRav, and then zeroed so
                    // it is not added again into repasse or the item total.
                    item.NADICLUCRO = item.NRAV > 0 ? item.NRAV : API.vlRav;
                    item.NADICLUCROMO = item.NRAV > 0 ? item.NRAV : API.vlRav;
                    item.NRAV = 0.00M;
                    item.NRAVMO = 0.00M;

                    if (perEmpresa.temregistro)
                    {
                        item.NPEROVER = perEmpresa.PerOver;
                        item.NPEROVER2 = perEmpresa.PerOverAdic;
                        item.NPERTAXACCCF = perEmpresa.TaxaCCCF;
                        item.NDEFLATOR = perEmpresa.IndiceComissao;
                    }
                    break;
                case 1:
                    decimal markups = Over != null ? Over.Amount : 0.00M;
                    // A zero OverRepasse amount falls back to perRepasse.over_repasse.
                    decimal overPrice = OverRepasse.Amount == 0.00M ? perRepasse.over_repasse : OverRepasse.Amount;
                    item.NRAV = item.NRAV > 0 ? item.NRAV : 0.00M;
                    item.NRAVMO = item.NRAV;
                    
                    if (perRepasse.temregistro)
                    {
                        item.NDEFLATOR = 0.00M;
                        item.NPEROVER = perEmpresa.PerOver;
                        // Example: PerOver 10 and NTARIFA 200 give 20.00.
                        item.NCOMISSAOOVER = Math.Round(((perEmpresa.PerOver / 100) * item.NTARIFA), 2);
                        item.NCOMISSAOOVERMO = Math.Round(((perEmpresa.PerOver / 100) * item.NTARIFA), 2);
                    }
                    else
                    {
                        if (Over != null)
                        {
                            // Lucro stays zero unless Over is present, and OverPrice stays zero in
                            // every other path of this method.
                            Lucro = MkpFarePrice + item.NMARKUP + markups;
                            OverPrice = overPrice;
                        }

                        if (Lucro > 0.00M && item.NTARIFA > 0.00M)
                        {
                            item.NDEFLATOR = 0.00M;
                            // Expresses the profit as a percentage of the fare; Lucro 15 over
                            // NTARIFA 150 gives NPEROVER 10.
                            item.NPEROVER = Lucro * 100 / item.NTARIFA;
                            item.NCOMISSAOOVER = Lucro;
                            item.NCOMISSAOOVERMO = Lucro;
                        }
                    }
                    break;
            }

            // A nonzero deflator shrinks the base: NTARIFA 100 with deflator 1.25 gives 80, while
            // a zero deflator leaves the base equal to the fare.
            item.NBASECOMISSAO = item.NDEFLATOR != 0.00M ? item.NTARIFA / item.NDEFLATOR : item.NTARIFA;
            item.NBASECOMISSAOMO = item.NDEFLATOR != 0.00M ? item.NTARIFA / item.NDEFLATOR : item.NTARIFA;
            item.NBASEREPASSE = item.NDEFLATORREPASSE != 0.00M ? item.NTARIFA / item.NDEFLATORREPASSE : item.NTARIFA;
            item.NBASEREPASSEMO = item.NDEFLATORREPASSE != 0.00M ? item.NTARIFA / item.NDEFLATORREPASSE : item.NTARIFA;
            
            // With a positive NTAXADU, the normal commission is the NTAXADU amount itself and the
            // over percentages apply to the full base. Otherwise commission comes from
            // AdditionalOver or the company percentage.
            if (item.NTAXADU > 0)
            {
                item.NCOMISSAONORMAL = item.NTAXADU;
                item.NCOMISSAONORMALMO = item.NTAXADU;
                item.NCOMISSAOOVER = item.NBASECOMISSAO * item.NPEROVER / 100;
                item.NCOMISSAOOVER += item.NBASECOMISSAO * item.NPEROVER2 / 100;
                item.NCOMISSAOOVERMO = item.NBASECOMISSAO * item.NPEROVER / 100;
                item.NCOMISSAOOVERMO += item.NBASECOMISSAO * item.NPEROVER2 / 100;
                item.NCOMISSAONORMALREPASSE = item.NBASEREPASSE * item.NPERCOMISSAOREPASSE / 100;
                item.NCOMISSAONORMALREPASSEMO = item.NBASEREPASSE * item.NPERCOMISSAOREPASSE / 100;

                // A nonzero OverPrice replaces the configured percentage; OverPrice 5 on NTARIFA
                // 200 gives 10.00.
                if (OverPrice == 0.00M)
                {
                    item.NCOMISSAOOVERREPASSE = item.NBASEREPASSE * item.NPEROVERREPASSE / 100;
                    item.NCOMISSAOOVERREPASSEMO = item.NBASEREPASSE * item.NPEROVERREPASSE / 100; ;
                }
                else if (OverPrice > 0.00M)
                {
                    item.NPEROVERREPASSE = OverPrice;
                    item.NCOMISSAOOVERREPASSE = Math.Round(((OverPrice / 100) * item.NTARIFA), 2);
                    item.NCOMISSAOOVERREPASSEMO = item.NCOMISSAOOVERREPASSE;
                }

                // When NTAXADU is at or below perRepasse.taxaduate, the normal repasse is taken as
                // a percentage of NTAXADU instead of the repasse base.
                if (perRepasse.temregistro && item.NTAXADU <= perRepasse.taxaduate)
                {
                    item.NCOMISSAONORMALREPASSE = item.NTAXADU * perRepasse.pertaxadu / 100;
                    item.NCOMISSAONORMALREPASSEMO = item.NTAXADU * perRepasse.pertaxadu / 100;
                }
            }
            else
            {
                item.NPERCOMISSAO = 0.00M;
                item.NCOMISSAONORMAL = AdditionalOver != null ? AdditionalOver.Amount : 0.00M;
                item.NCOMISSAONORMALMO = AdditionalOver != null ? AdditionalOver.Amount : 0.00M;
                item.NCOMISSAONORMALREPASSE = 0.00M;
                item.NCOMISSAONORMALREPASSEMO = 0.00M;

                // Either side reporting "N" switches to percentage-based commission on the bases.
                if (perEmpresa.TemTaxaDu == "N" || perRepasse.temtaxadu == "N")
                {
                    item.NPERCOMISSAO = perEmpresa.PerEmpresa;
                    item.NCOMISSAONORMAL = item.NBASECOMISSAO * perEmpresa.PerEmpresa / 100;
                    item.NCOMISSAONORMALMO = item.NBASECOMISSAOMO * perEmpresa.PerEmpresa / 100;
                    item.NCOMISSAONORMALREPASSE = item.NBASEREPASSE * perEmpresa.PerRepasse / 100;
                    item.NCOMISSAONORMALREPASSEMO = item.NBASEREPASSEMO * perEmpresa.PerRepasse / 100;
                }

                if (OverPrice == 0.00M)
                {
                    // The over repasse is charged only on what remains after the normal repasse:
                    // base 100, normal repasse 10 and 5% give 4.50.
                    item.NCOMISSAOOVERREPASSE = (item.NBASEREPASSE - item.NCOMISSAONORMALREPASSE) * item.NPEROVERREPASSE / 100;
                    item.NCOMISSAOOVERREPASSEMO = (item.NBASEREPASSE - item.NCOMISSAONORMALREPASSE) * item.NPEROVERREPASSE / 100;
                }
                else
                {
                    decimal repasse;
                    repasse = 0;
                    // The guard avoids dividing by zero or a negative remainder. Example:
                    // OverPrice 9, fare 100 and normal repasse 10 give 10%.
                    if (item.NTARIFA - item.NCOMISSAONORMALREPASSE > 0)
                    {
                        repasse = OverPrice * 100 / (item.NTARIFA - item.NCOMISSAONORMALREPASSE);
                    }
                    item.NPEROVERREPASSE = repasse;
                    item.NCOMISSAOOVERREPASSE = OverPrice;
                    item.NCOMISSAOOVERREPASSEMO = OverPrice;
                }

                // The over amounts cascade. Base 100, normal 10 and NPEROVER 10 give 9; NPEROVER2
                // 5 then adds (100 - 10 - 9) × 5% = 4.05, for 13.05.
                item.NCOMISSAOOVER = (item.NBASECOMISSAO - item.NCOMISSAONORMAL) * item.NPEROVER / 100;
                item.NCOMISSAOOVER += ((item.NBASECOMISSAO - item.NCOMISSAONORMAL - item.NCOMISSAOOVER) * item.NPEROVER2 / 100);
            }
            
            // For Operadora 1 a positive Comissao overrides the computed normal commission and
            // resets the base to the fare.
            if(Operadora == 1 && Comissao > 0.00M)
            {
                item.NCOMISSAONORMAL = Comissao;
                item.NCOMISSAONORMALMO = Comissao;
                item.NBASECOMISSAO = item.NTARIFA;
                item.NBASECOMISSAOMO = item.NTARIFA;
            }

            item.NCOMISSAONORMALCOB = item.NCOMISSAONORMALMO;
            // The percentages are zeroed here and rebuilt below from the final amounts, so they
            // stay zero when the matching base is zero.
            item.NPERCOMISSAOREPASSE = 0.00M;
            item.NPERCOMISSAO = 0.00M;
            item.NCOMISSAOOVERMO = item.NCOMISSAOOVER;
            item.NCOMISSAOOVERCOB = item.NCOMISSAOOVERMO;

            // Zero amounts clear their percentages so no rate is stored without a value.
            if (item.NCOMISSAOOVERREPASSE.Equals(0.00M))
            {
                item.NPEROVERREPASSE = 0.00M;
                item.NPEROVERREPASSE2 = 0.00M;
            }
            if (item.NCOMISSAOOVER.Equals(0.00M))
            {
                item.NPEROVER = 0.00M;
                item.NPEROVER2 = 0.00M;
            }

            if (item.NBASEREPASSE != 0.00M)
            {
                // Ratios above 9999 are stored as zero.
                item.NPERCOMISSAOREPASSE = (item.NCOMISSAONORMALREPASSE / item.NBASEREPASSE) * 100;
                item.NPERCOMISSAOREPASSE = item.NPERCOMISSAOREPASSE > 9999 ? 0.00M : item.NPERCOMISSAOREPASSE;
            }
            if (item.NBASECOMISSAO != 0.00M)
            {
                // Example: normal commission 12 on base 80 gives 15.0000.
                item.NPERCOMISSAO = Math.Round((item.NCOMISSAONORMAL / item.NBASECOMISSAO) * 100, 4);
                item.NPERCOMISSAO = item.NPERCOMISSAO > 9999 ? 0.00M : item.NPERCOMISSAO;
            }

            // The card fee is a percentage of NTAXADU using NPERTAXACCCF. That field is set here
            // only in Operadora 0 with a company record; otherwise it keeps the item's prior
            // value.
            if (CartaoCCCF)
            {
                item.NTAXACCCF = item.NTAXADU * item.NPERTAXACCCF / 100;
                item.NTAXACCCFCOB = item.NTAXACCCF;
                item.NTAXACCCFMO = item.NTAXACCCF;
            }

            // Company commission is normal plus over, less the card fee.
            item.NCOMISSAOEMPRESA = item.NCOMISSAONORMAL + item.NCOMISSAOOVER - item.NTAXACCCF;
            item.NCOMISSAOEMPRESAMO = item.NCOMISSAOEMPRESA;
            item.NCOMISSAOEMPRESACOB = item.NCOMISSAOEMPRESAMO;
            item.NCOMISSAOREPASSE = item.NCOMISSAONORMALREPASSE + item.NCOMISSAOOVERREPASSE;

            // The card fee is deducted from repasse only when repasse is positive; RAV is then
            // added on top.
            if (item.NCOMISSAOREPASSE > 0.00M)
            {
                item.NCOMISSAOREPASSE -= item.NTAXACCCF;
            }

            item.NCOMISSAOREPASSE += item.NRAV;
            item.NCOMISSAOREPASSEMO = item.NCOMISSAOREPASSE;
            // The running total counts repasse once per unit of NQUANTIDADE.
            TotalRepasse += (item.NCOMISSAOREPASSE * item.NQUANTIDADE);

            item.NTARIFANET = (item.NTARIFA - item.NCOMISSAOEMPRESA);
            item.NTARIFANETCOB = item.NTARIFANET;

            // A Cambio of zero or less leaves the MO net equal to the local net.
            if (Cambio > 0.00M)
            {
                item.NTARIFANETMO = (item.NTARIFANET / Cambio);
            }
            else
            {
                item.NTARIFANETMO = item.NTARIFANET;
            }

            int formaAntecipatedTax = 0;
            CalculaImposto(item, moedaPadrao.IdMoeda);

            // formaAntecipatedTax is always 0 here. A non-card sale is 1, a corporate card is 4,
            // and any other card sale is 2 when NRAV is zero, else 3.
            item.NFORMAPAGAMENTO = (CartaoCCCF ? (CartaoCorporativo ? 4 : (formaAntecipatedTax == 0 && item.NRAV == 0.00M ? 2 : 3)) : 1);

            item.NCOMISSAOEMISSOR = 0.00M;
            item.NCOMISSAOEMISSORMO = item.NCOMISSAOEMISSOR;

            // Total RAV across passengers, rounded to cents, used for the direct/other payment
            // split.
            decimal RAV = Math.Round(item.NRAV * item.NPAX, 2);
            decimal vlrLucro = 0.00M;

            vlrLucro = (item.NCOMISSAOREPASSEMO) - item.NRAVMO;

            // Profit uses the per-passenger NADICLUCRO before it is scaled by NPAX below.
            item.NLUCROVENDAMO = (item.NCOMISSAOEMPRESAMO + item.NADICLUCRO) - (item.NVALORDESCONTOMO + vlrLucro);
            item.NLUCROVENDA = item.NLUCROVENDAMO;

            item.NADICLUCRO = item.NADICLUCRO * item.NPAX;
            item.NADICLUCROMO = item.NADICLUCROMO * item.NPAX;
            item.NTAXAPROVISAOMO = 0;
            item.NTAXAPROVISAO = 0;

            // The provision runs only on positive profit. Its base is (NTARIFAMO - discount) ×
            // NNOITES × NPAX, so zero nights give a zero base. Whatever NTAXAPROVISAO holds after
            // the call is then subtracted.
            if (item.NLUCROVENDA > 0)
            {
                calcularReservaProvisaoEmissivo(item, (item.NTARIFAMO - item.NVALORDESCONTOMO) * item.NNOITES * item.NPAX, DadosGerais.dDataEmissao, DadosGerais.idEmpresa);
                item.NLUCROVENDA = item.NLUCROVENDA - item.NTAXAPROVISAO;
                item.NLUCROVENDAMO = item.NLUCROVENDAMO - item.NTAXAPROVISAO;
            }

            // The per-passenger components are multiplied by NPAX, then NVALORIRRF and the
            // already-scaled NADICLUCRO are added once.
            item.NTOTALITEM = ((item.NTARIFA + item.NTAXADU + item.NTAXAEMBARQUE + item.NRAV + item.NOUTRASTAXAS - item.NVALORDESCONTO) * item.NPAX);
            item.NTOTALITEM = item.NTOTALITEM + (item.NVALORIRRF) + (item.NADICLUCRO);
            item.NTOTALITEMMO = item.NTOTALITEM;

            // Form 1 routes the whole total to NPAGOOUTROS. Other forms pay directly all but
            // NVALORIRRF, and for Operadora 1 also all but RAV and NADICLUCRO.
            if (item.NFORMAPAGAMENTO != 1)
            {
                if(Operadora == 1)
                {
                    item.NPAGODIRETO = item.NTOTALITEM - (item.NVALORIRRF + RAV + item.NADICLUCRO);
                    item.NPAGODIRETOMO = item.NPAGODIRETO; 
                    item.NPAGODIRETOCOB = item.NPAGODIRETO;
                    item.NPAGOOUTROS = (item.NVALORIRRF + RAV + item.NADICLUCRO); 
                    item.NPAGOOUTROSMO = (item.NVALORIRRF + RAV + item.NADICLUCRO); 
                }
                else
                {
                    item.NPAGODIRETO = item.NTOTALITEM - item.NVALORIRRF;
                    item.NPAGODIRETOMO = item.NPAGODIRETO; 
                    item.NPAGODIRETOCOB = item.NPAGODIRETO;
                    item.NPAGOOUTROS = item.NVALORIRRF;
                    item.NPAGOOUTROSMO = item.NVALORIRRF;
                }
                
            }
            else
            {
                item.NPAGODIRETO = 0.00M;
                item.NPAGODIRETOMO = 0.00M;
                item.NPAGOOUTROS = item.NTOTALITEM;
                item.NPAGOOUTROSMO = item.NTOTALITEMMO;
            }

            // NETCLIENTE is the item total less repasse for all passengers.
            item.NETCLIENTE = (item.NTOTALITEM - item.NCOMISSAOREPASSE * item.NPAX);
            item.NETCLIENTEMO = item.NTOTALITEMMO - ((item.NCOMISSAOREPASSEMO * item.NPAX));

            item.NTOTALNET = (item.NTARIFA + item.NTAXADU + item.NTAXAEMBARQUE + item.NOUTRASTAXAS);
            item.NTOTALNET = item.NTOTALNET - item.NCOMISSAOEMPRESA;
            item.NTOTALNET = item.NTOTALNET * item.NPAX;

            // Nights multiply the net only when positive, so zero nights leave it unchanged.
            if(item.NNOITES > 0)
            {
                item.NTOTALNET = item.NTOTALNET * item.NNOITES;
            }

            // Whatever was paid directly is removed from the net total.
            item.NTOTALNET = item.NTOTALNET - item.NPAGODIRETO;
            item.NTOTALNETMO = item.NTOTALNET;
            item.NTOTALNETCOB = item.NTOTALNET;

            // These totals accumulate across items; nPagoCartaoCccf receives NPAGODIRETO even when
            // it is zero for form 1.
            DadosGerais.nPagoCartaoCccf += item.NPAGODIRETO;
            DadosGerais.nTotaldaVenda += item.NPAGOOUTROS + item.NPAGODIRETO;
            DadosGerais.nValorRepasse += (item.NCOMISSAOREPASSE * item.NQUANTIDADE);
            DadosGerais.nPagoCreditoLoja += item.NPAGOOUTROS;
        }

    }
}
