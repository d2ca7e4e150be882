/*
 * Recalculates the money fields of one hotel sale item and adds its totals to the sale header, so
 * the item matches the figures the legacy sale records expect. CalcularValoresItemHotel works
 * through the item in one fixed pass: per-unit values, operator-specific commission and over,
 * repasse and company commissions, tax, profit and provision, then the total and its payment
 * split. It reads and writes static members of the partial class, such as Markups, MkpFarePrice,
 * Comissao, Cambio, Operadora and Cliente, so it should run once per item with those members
 * already set. calcularReservaProvisaoEmissivo and CalculaImposto load parameters and client data
 * from the database and write their results into the item.
 */
using RestSharp;
using Seguranca;
using System;
using System.Web;
using API;

namespace API.Model
{
    public static partial class IntegracaoWooba
    {
        #region RECALCULO VALORES PARA HOTEL PARA ACERTAR COM O SEU CODIGO LEGADO
        private static void CalcularValoresItemHotel(cWS API, VendasEmissivo DadosGerais, ref VendaItensEmissivo item, ref decimal TotalRepasse, cPerEmpresa perEmpresa, cPerRepasse perRepasse, cMoeda moedaPadrao)
        {
            decimal nPercentual = Convert.ToDecimal("0.00");

            // Each amount here goes through funcoes.CalcularValorItem with "/" and the pax and
            // night counts. Later steps multiply results back by NPAX and NNOITES, so these fields
            // are treated as per-unit values from this point on.
            item.NADICLUCROMO = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NADICLUCROMO), item.NPAX, item.NNOITES);
            item.NADICLUCRO = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NADICLUCRO), item.NPAX, item.NNOITES);

            item.NRAVMO = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NRAVMO), item.NPAX, item.NNOITES);
            item.NRAV = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NRAV), item.NPAX, item.NNOITES);

            item.NOUTRASTAXASMO = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NOUTRASTAXASMO), item.NPAX, item.NNOITES);
            item.NOUTRASTAXAS = funcoes.CalcularValorItem("/", Convert.ToDecimal(item.NOUTRASTAXAS), item.NPAX, item.NNOITES);

            // Markups and MkpFarePrice are shared static fields, and this reassigns them in place.
            // Running the method again on the same state would divide them a second time.
            Markups = funcoes.CalcularValorItem("/", Convert.ToDecimal(Markups), item.NPAX, item.NNOITES);
            MkpFarePrice = funcoes.CalcularValorItem("/", Convert.ToDecimal(MkpFarePrice), item.NPAX, item.NNOITES);

            item.NTARIFACOB = item.NTARIFA;

            item.NOUTRASTAXASCOB = item.NOUTRASTAXAS;

            // NQUANTIDADE (pax × nights) is the multiplier later applied to the per-unit repasse,
            // in TotalRepasse and in the client net.
            item.NQUANTIDADE = item.NPAX * item.NNOITES;
            item.NCAMBIOCLIENTE = Cambio;
            item.NCAMBIOFORNECEDOR = Cambio;

            item.NTAXAEMBARQUEMO += FuelFee;
            item.NTAXAEMBARQUE = item.NTAXAEMBARQUEMO;

            item.IDMOEDA = moedaPadrao.IdMoeda;

            item.NFORMALANCAMENTO = 0;

            // Repasse parameters from perRepasse take precedence over perEmpresa. If neither has a
            // record, the item keeps its incoming deflator and percentages.
            if (perRepasse.temregistro)
            {
                item.NDEFLATORREPASSE = perRepasse.indice_repasse;
                item.NPEROVERREPASSE = perRepasse.over_repasse;
                item.NPEROVERREPASSE2 = Convert.ToDecimal("0.00");

                item.NPERCOMISSAOREPASSE = perRepasse.perrepasse;
            }
            else if (perEmpresa.temregistro)
            {
                item.NDEFLATORREPASSE = perEmpresa.IndiceRepasse;
                item.NPEROVERREPASSE = perEmpresa.OverRepasse;
                item.NPEROVERREPASSE2 = Convert.ToDecimal("0.00");

                item.NPERCOMISSAOREPASSE = perEmpresa.PerRepasse;
            }

            decimal nOver = Convert.ToDecimal("0.00");
            decimal overRepasse = Convert.ToDecimal("0.00");

            // SE O NMARKUP RECEBIDO NO METODO EXTERNO FOR MAIOR QUE ZERO
            // E O PARAMETRO FOR = 0 PARAMETRIZADO PARA MARKUP = 1
            // ENTAO ATRIBUI O MESMO VALOR DO NMARKUP PARA A COMISSÃO
            if (item.NMARKUP > 0 && Markup == 0) { Comissao = item.NMARKUP; }

            // Only Travelport and Despegar are handled here. Any other operator goes straight to
            // the base calculation with the item's incoming NDEFLATOR and NPEROVER.
            switch (Operadora)
            {
                case (int)Wooba.Operadoras.Travelport:

                    // A negative RAV is clamped to 0, and the MO copy follows the clamped value.
                    item.NRAV = item.NRAV > 0 ? item.NRAV : 0;

                    item.NRAVMO = item.NRAV;

                    // overRepasse is only set in this branch. For every other operator it stays 0,
                    // which decides the repasse branches further down.
                    nOver = item.NMARKUP + MkpFarePrice + Over.Amount;
                    overRepasse = OverRepasse.Amount;

                    if (nOver > 0 && item.NTARIFA > 0)
                    {
                        item.NDEFLATOR = 0;
                        // Over is stored as a percentage of the fare. Example: nOver 15 on a fare
                        // of 300 gives NPEROVER 5.
                        item.NPEROVER = nOver * 100 / item.NTARIFA;

                        item.NCOMISSAOOVER = nOver;
                        item.NCOMISSAOOVERMO = nOver;
                    }
                    break;


                case (int)Wooba.Operadoras.Despegar:

                    // Despegar moves the RAV into additional profit, falling back to API.vlRav
                    // when NRAV is not positive. RAV is then zeroed so it is not charged twice.
                    item.NADICLUCRO = item.NRAV > 0 ? item.NRAV : API.vlRav;
                    item.NADICLUCROMO = item.NRAV > 0 ? item.NRAV : API.vlRav;

                    item.NRAV = 0;
                    item.NRAVMO = 0;

                    if (perEmpresa.temregistro)
                    {
                        item.NPEROVER = perEmpresa.PerOver;
                        item.NPEROVER2 = perEmpresa.PerOverAdic;

                        item.NPERTAXACCCF = perEmpresa.TaxaCCCF;

                        item.NDEFLATOR = perEmpresa.IndiceComissao;
                    }

                    break;
            }

            // A deflator divides the fare to give the base; a zero deflator leaves the fare as the
            // base. Example: fare 300 with deflator 1.2 gives a base of 250.
            item.NBASECOMISSAO = item.NDEFLATOR != 0 ? item.NTARIFA / item.NDEFLATOR : item.NTARIFA;
            item.NBASECOMISSAOMO = item.NDEFLATOR != 0 ? item.NTARIFA / item.NDEFLATOR : item.NTARIFA;

            item.NBASEREPASSE = item.NDEFLATORREPASSE != 0 ? item.NTARIFA / item.NDEFLATORREPASSE : item.NTARIFA;
            item.NBASEREPASSEMO = item.NDEFLATORREPASSE != 0 ? item.NTARIFA / item.NDEFLATORREPASSE : item.NTARIFA;

            // With a positive DU fee, the company's normal commission is the fee itself, while
            // over and repasse are percentages of their bases.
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

                if (overRepasse == 0)
                {
                    item.NCOMISSAOOVERREPASSE = item.NBASEREPASSE * item.NPEROVERREPASSE / 100;
                    item.NCOMISSAOOVERREPASSEMO = item.NBASEREPASSE * item.NPEROVERREPASSE / 100;
                }
                else if (overRepasse > 0 && Cliente.Item1 != 10977 && Cliente.Item1 != 871)
                {
                    // A positive overRepasse is a fixed amount, and its percentage is derived back
                    // from the fare. Example: 20 over a fare of 400 gives 5, or 0 when the fare is
                    // not positive. The two listed client ids are excluded from this step.
                    item.NPEROVERREPASSE = item.NTARIFA > 0 ? overRepasse * 100 / item.NTARIFA : 0;

                    item.NCOMISSAOOVERREPASSE = overRepasse;
                    item.NCOMISSAOOVERREPASSEMO = overRepasse;
                }
                // ACERTO DO IGUALA 120 - CODIGO LEGADO
                if (perRepasse.temregistro && item.NTAXADU <= perRepasse.taxaduate)
                {

                    item.NCOMISSAONORMALREPASSE = item.NTAXADU * perRepasse.pertaxadu / 100;
                    item.NCOMISSAONORMALREPASSEMO = item.NTAXADU * perRepasse.pertaxadu / 100;

                }
            }
            else
            {
                // Without a fee, normal commissions start at 0 and are only computed when either
                // TemTaxaDu flag is "N"; otherwise they stay 0.
                item.NPERCOMISSAO = 0;

                item.NCOMISSAONORMAL = 0;
                item.NCOMISSAONORMALMO = 0;

                item.NCOMISSAONORMALREPASSE = 0;
                item.NCOMISSAONORMALREPASSEMO = 0;


                if (perEmpresa.TemTaxaDu == "N" || perRepasse.temtaxadu == "N")
                {
                    item.NPERCOMISSAO = perEmpresa.PerEmpresa;

                    item.NCOMISSAONORMAL = item.NBASECOMISSAO * perEmpresa.PerEmpresa / 100;
                    item.NCOMISSAONORMALMO = item.NBASECOMISSAOMO * perEmpresa.PerEmpresa / 100;

                    item.NCOMISSAONORMALREPASSE = item.NBASEREPASSE * perEmpresa.PerRepasse / 100;
                    item.NCOMISSAONORMALREPASSEMO = item.NBASEREPASSEMO * perEmpresa.PerRepasse / 100;
                }

                if (overRepasse > 0 && Cliente.Item1 != 10977 && Cliente.Item1 != 871)
                {
                    // This over repasse applies NPEROVERREPASSE to the repasse base minus the
                    // normal repasse commission.
                    item.NCOMISSAOOVERREPASSE = (item.NBASEREPASSE - item.NCOMISSAONORMALREPASSE) * item.NPEROVERREPASSE / 100;
                    item.NCOMISSAOOVERREPASSEMO = (item.NBASEREPASSE - item.NCOMISSAONORMALREPASSE) * item.NPEROVERREPASSE / 100;
                }
                else
                {
                    decimal percReal = 0;

                    // The guard avoids dividing by zero or a negative net. When overRepasse is 0
                    // (every non-Travelport sale), percReal and the over repasse amounts both end
                    // up 0.
                    if ((item.NTARIFA - item.NCOMISSAONORMALREPASSE) > 0) { percReal = overRepasse * 100 / (item.NTARIFA - item.NCOMISSAONORMALREPASSE); }

                    item.NPEROVERREPASSE = percReal;

                    item.NCOMISSAOOVERREPASSE = overRepasse;
                    item.NCOMISSAOOVERREPASSEMO = overRepasse;
                }

                item.NCOMISSAOOVER = (item.NBASECOMISSAO - item.NCOMISSAONORMAL) * item.NPEROVER / 100;
                // NPEROVER2 is applied after the first over is taken off. Example: base 1000,
                // normal 100, NPEROVER 10 gives 90; with NPEROVER2 5, (1000−100−90)×5/100 adds
                // 40.5, for 130.5.
                item.NCOMISSAOOVER += ((item.NBASECOMISSAO - item.NCOMISSAONORMAL - item.NCOMISSAOOVER) * item.NPEROVER2 / 100);
            }

            // nPercentual is only used in the Travelport block below.
            nPercentual = API.perRepasse > 0 ? item.NTARIFA * API.perRepasse / 100 : 0;

            if (Operadora == (int)Wooba.Operadoras.Travelport)
            {
                // A positive Comissao, possibly copied from NMARKUP above, replaces the normal
                // commission computed earlier, and the base resets to the raw fare.
                if (Comissao > 0)
                {
                    item.NCOMISSAONORMAL = Comissao;
                    item.NCOMISSAONORMALMO = Comissao;

                    item.NBASECOMISSAO = item.NTARIFA;
                    item.NBASECOMISSAOMO = item.NTARIFA;
                }

                // For Travelport, repasse normal commission becomes the API percentage of the fare
                // plus the fee, on an undeflated base.
                if (item.NTAXADU + nPercentual > 0)
                {
                    item.NCOMISSAONORMALREPASSEMO = nPercentual + item.NTAXADU;
                    item.NCOMISSAONORMALREPASSE = item.NCOMISSAONORMALREPASSEMO;

                    item.NBASEREPASSE = item.NTARIFA;
                    item.NBASEREPASSEMO = item.NTARIFA;
                }
            }

            item.NCOMISSAONORMALCOB = item.NCOMISSAONORMALMO;

            // Percentages are cleared and then re-derived below from the final amounts, so they
            // stay 0 when their base is 0.
            item.NPERCOMISSAOREPASSE = 0;
            item.NPERCOMISSAO = 0;

            // The MO over is overwritten with the local-currency over, discarding the MO value
            // computed earlier.
            item.NCOMISSAOOVERMO = item.NCOMISSAOOVER;
            item.NCOMISSAOOVERCOB = item.NCOMISSAOOVERMO;

            if (item.NCOMISSAOOVERREPASSE.Equals(0m))
            {
                item.NPEROVERREPASSE = 0;
                item.NPEROVERREPASSE2 = 0;
            }

            if (item.NCOMISSAOOVER.Equals(0m))
            {
                item.NPEROVER = 0;
                item.NPEROVER2 = 0;
            }

            if (item.NBASEREPASSE != 0)
            {
                item.NPERCOMISSAOREPASSE = (item.NCOMISSAONORMALREPASSE / item.NBASEREPASSE) * 100;
                item.NPERCOMISSAOREPASSE = item.NPERCOMISSAOREPASSE > 9999 ? 0 : item.NPERCOMISSAOREPASSE;
            }

            if (item.NBASECOMISSAO != 0)
            {
                // Percentages are recomputed from amount over base. Results above 9999 are treated
                // as invalid and stored as 0. The company percentage is rounded to 4 places; the
                // repasse one is not rounded.
                item.NPERCOMISSAO = Math.Round(((item.NCOMISSAONORMAL / item.NBASECOMISSAO) * 100), 4);
                item.NPERCOMISSAO = item.NPERCOMISSAO > 9999 ? 0 : item.NPERCOMISSAO;
            }

            if (CartaoCCCF)
            {
                // The card fee is NPERTAXACCCF percent of the DU fee. That percentage is only
                // loaded in the Despegar branch; otherwise the incoming value is used.
                item.NTAXACCCF = item.NTAXADU * item.NPERTAXACCCF / 100;
                item.NTAXACCCFCOB = item.NTAXACCCF;
                item.NTAXACCCFMO = item.NTAXACCCF;
            }

            item.NCOMISSAOEMPRESA = item.NCOMISSAONORMAL + item.NCOMISSAOOVER - item.NTAXACCCF;
            item.NCOMISSAOEMPRESAMO = item.NCOMISSAOEMPRESA;
            item.NCOMISSAOEMPRESACOB = item.NCOMISSAOEMPRESAMO;

            item.NCOMISSAOREPASSE = item.NCOMISSAONORMALREPASSE + item.NCOMISSAOOVERREPASSE;
            // The card fee is subtracted only from a positive repasse, and RAV is added
            // afterwards, so RAV always reaches the repasse.
            if (item.NCOMISSAOREPASSE > 0) { item.NCOMISSAOREPASSE -= item.NTAXACCCF; }
            item.NCOMISSAOREPASSE += item.NRAV;
            item.NCOMISSAOREPASSEMO = item.NCOMISSAOREPASSE;

            TotalRepasse = TotalRepasse + (item.NCOMISSAOREPASSE * item.NQUANTIDADE);

            item.NTARIFANET = item.NTARIFA - item.NCOMISSAOEMPRESA;
            item.NTARIFANETCOB = item.NTARIFANET;
            // Without a positive exchange rate, the MO net equals the local net.
            if (Cambio > 0) { item.NTARIFANETMO = item.NTARIFANET / Cambio; }
            else { item.NTARIFANETMO = item.NTARIFANET; }

            int bItemIVA = 0;

            // This must follow the repasse (ISS-REPASSE uses NCOMISSAOREPASSEMO) and precede the
            // totals, which add NVALORIRRF. NADICLUCROMO is still per-unit at this point.
            CalculaImposto(item, moedaPadrao.IdMoeda);

            // Not a card sale gives Cash. A corporate card gives Credito. Otherwise the result is
            // CPF when bItemIVA and NRAV are both 0, and Faturado in the remaining cases.
            item.NFORMAPAGAMENTO = CartaoCCCF ? CartaoCorporativo ? (int)Metodo.Credito : (bItemIVA == 0 && item.NRAV == 0) ? (int)Metodo.CPF : (int)Metodo.Faturado : (int)Metodo.Cash;

            item.NCOMISSAOEMISSOR = 0;
            item.NCOMISSAOEMISSORMO = item.NCOMISSAOEMISSOR;

            // nRav is the per-pax RAV times pax, rounded to cents, and is only used in the
            // Travelport payment split.
            decimal nRav = Math.Round((item.NRAV * item.NPAX), 2);
            decimal nVendaFinal = 0;
            nVendaFinal = item.NCOMISSAOREPASSEMO - item.NRAVMO;

            // Profit is company commission plus additional profit, minus the discount and the
            // repasse excluding RAV. It uses the per-unit NADICLUCRO, before it is scaled by pax
            // below.
            item.NLUCROVENDAMO = item.NCOMISSAOEMPRESAMO + item.NADICLUCRO - (item.NVALORDESCONTOMO + nVendaFinal);
            item.NLUCROVENDA = item.NLUCROVENDAMO;

            item.NADICLUCRO = item.NADICLUCRO * item.NPAX;
            item.NADICLUCROMO = item.NADICLUCROMO * item.NPAX;

            item.NTAXAPROVISAOMO = 0;
            item.NTAXAPROVISAO = 0;

            // Provision is only computed for a positive profit; otherwise it stays at the 0 set
            // just above.
            if (item.NLUCROVENDA > 0)
            {
                // The provision base is the MO fare minus the discount, times nights and pax.
                calcularReservaProvisaoEmissivo(item, ((item.NTARIFAMO - item.NVALORDESCONTOMO) * item.NNOITES) * item.NPAX, DadosGerais.dDataEmissao, DadosGerais.idEmpresa);

                //Atualizar lucro de venda em moeda e Real

                item.NLUCROVENDA -= item.NTAXAPROVISAO;
                item.NLUCROVENDAMO -= item.NTAXAPROVISAO;

            }

            // Example: fare 100 plus fee 10, with no other charges, 2 pax and 3 nights gives 660,
            // before IRRF and the already pax-scaled additional profit are added. Zero nights
            // makes this part 0.
            item.NTOTALITEM = (item.NTARIFA + item.NTAXADU + item.NTAXAEMBARQUE + item.NRAV + item.NOUTRASTAXAS - item.NVALORDESCONTO) * item.NPAX * item.NNOITES;
            item.NTOTALITEM += item.NVALORIRRF + item.NADICLUCRO;

            item.NTOTALITEMMO = item.NTOTALITEM;

            if (item.NFORMAPAGAMENTO != (int)Metodo.Cash)
            {
                if (Operadora == (int)Wooba.Operadoras.Travelport)
                {
                    // On non-cash Travelport sales, IRRF, RAV and additional profit are moved out
                    // of the direct payment into other payments.
                    item.NPAGODIRETO = item.NTOTALITEM - (item.NVALORIRRF + nRav + item.NADICLUCRO);
                    item.NPAGODIRETOMO = item.NPAGODIRETO;
                    item.NPAGODIRETOCOB = item.NPAGODIRETO;

                    item.NPAGOOUTROS = item.NVALORIRRF + nRav + item.NADICLUCRO;
                    item.NPAGOOUTROSMO = item.NVALORIRRF + nRav + item.NADICLUCRO;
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
                // A cash sale is paid entirely through other payments.
                item.NPAGODIRETO = 0;
                item.NPAGODIRETOMO = 0;

                item.NPAGOOUTROS = item.NTOTALITEM;
                item.NPAGOOUTROSMO = item.NTOTALITEMMO;
            }

            item.NETCLIENTE = item.NTOTALITEM - (item.NCOMISSAOREPASSE * item.NQUANTIDADE);
            item.NETCLIENTEMO = item.NTOTALITEMMO - (item.NCOMISSAOREPASSEMO * item.NQUANTIDADE);

            item.NTOTALNET = item.NTARIFA + item.NTAXADU + item.NTAXAEMBARQUE + item.NOUTRASTAXAS;
            item.NTOTALNET -= item.NCOMISSAOEMPRESA;
            item.NTOTALNET *= item.NPAX;

            // Unlike NTOTALITEM, nights only multiply here when positive, so zero nights keeps the
            // per-pax net.
            if (item.NNOITES > 0)
            {
                item.NTOTALNET *= item.NNOITES;
            }

            item.NTOTALNET -= item.NPAGODIRETO;
            item.NTOTALNETMO = item.NTOTALNET;
            item.NTOTALNETCOB = item.NTOTALNET;

            // The sale header totals are accumulated, not assigned, so each item must pass through
            // here exactly once.
            DadosGerais.nPagoCartaoCccf += item.NPAGODIRETO;
            DadosGerais.nTotaldaVenda += item.NPAGOOUTROS + item.NPAGODIRETO;
            DadosGerais.nValorRepasse += (item.NCOMISSAOREPASSE * item.NQUANTIDADE);
            DadosGerais.nPagoCreditoLoja += item.NPAGOOUTROS;

        }

        /// <summary>
        /// The provision is applied only when the emission date is on or after the "inicioimposto"
        /// parameter, falling back to a built-in default date string. The rate comes from the
        /// company's nTaxaProvisaoEmiss, or 0 without a record.
        /// </summary>
        public static void calcularReservaProvisaoEmissivo(VendaItensEmissivo item, decimal NVALORBASE, DateTime DtEmissao, int idEmpresa)
        {
            string dataSistema = "2024-01-01";
            using (cParametros Parametros = new cParametros())
            {
                Parametros.AllClean();
                Parametros.addWhere("nmparametro", "inicioimposto");
                Parametros.Carregar();

                if (Parametros.temregistro)
                {
                    dataSistema = Parametros.getValorAsString("vlparametro");
                }
            }

            decimal nTaxaProvisao = 0;
            using (cParametrosContabeis parametrosContabeis = new cParametrosContabeis())
            {
                parametrosContabeis.AllClean();
                parametrosContabeis.addWhere("idempresa", idEmpresa);
                parametrosContabeis.Carregar();
                if (parametrosContabeis.temregistro)
                {
                    if (!parametrosContabeis.getValorAsDecimal("nTaxaProvisaoEmiss").Equals(DBNull.Value))
                    {
                        nTaxaProvisao = parametrosContabeis.getValorAsDecimal("nTaxaProvisaoEmiss");
                    }
                }
            }

            decimal provisao = 0;
            // Convert.ToDateTime throws a FormatException if the stored parameter cannot be
            // parsed.
            if (DtEmissao >= Convert.ToDateTime(dataSistema))
            {
                // Example: a base of 600 at a rate of 2 gives 12.00, rounded to cents.
                provisao += decimal.Round((NVALORBASE * nTaxaProvisao) / 100, 2);
            }

            item.NTAXAPROVISAO = provisao;
            item.NTAXAPROVISAOMO = provisao;
        }

        /// <summary>How an item is paid (NFORMAPAGAMENTO).</summary>
        private enum Metodo
        {
            /// <summary>
            /// Cash is the only value that sends the whole total to NPAGOOUTROS in the payment
            /// split.
            /// </summary>
            Cash = 1,
            CPF = 2,
            Faturado = 3,
            Credito = 4
        }

        /// <summary>
        /// Loads the client by the static Cliente id and picks the tax rule from its tpimposto,
        /// applying its nPerImposto. An unknown type clears the tax fields.
        /// </summary>
        public static void CalculaImposto(VendaItensEmissivo item, decimal idMoeda)
        {
            cPessoas Cliente = new cPessoas();
            using (Cliente)
            {
                // The local Cliente hides the static tuple, so the id is read through the fully
                // qualified name.
                Cliente.addWhere("idpessoa", API.Model.IntegracaoWooba.Cliente.Item1);
                Cliente.CarregarObj();
            }

            decimal nBaseImposto = 0;
            decimal nTarifaPaxSemDesconto = 0;
            decimal nPer = Cliente.nPerImposto;

            switch (Cliente.tpimposto)
            {
                case "ISS-REPASSE":
                    // ISS-REPASSE taxes the repasse times pax, then scales by nights when
                    // positive. Example: repasse 50, 2 pax, 5 percent gives 5.00; with 3 nights,
                    // 15.00.
                    item.NVALORIRRFMO = Math.Round((item.NCOMISSAOREPASSEMO * item.NPAX) * nPer / 100, 2);
                    item.NVALORIRRF = item.NNOITES <= 0 ? item.NVALORIRRFMO : Math.Round(item.NVALORIRRFMO * item.NNOITES, 2);
                    item.NPERIRRF = nPer;
                    break;
                case "IVA":
                    nTarifaPaxSemDesconto = item.NTARIFA - item.NVALORDESCONTOMO;

                    nBaseImposto = nTarifaPaxSemDesconto * item.NPAX;
                    // Zero or negative nights count as one night in the base.
                    nBaseImposto *= (item.NNOITES > 0 ? item.NNOITES : 1);

                    nBaseImposto += item.NADICLUCROMO + item.NADICDESPESAMO + item.NDIFERENCACAMBIOMO + item.NADICBONUSMO + item.NADICBRINDESMO;

                    // Only 25% of the base is taxed. Example: a base of 500 becomes 125.
                    nBaseImposto = Math.Round((nBaseImposto * 25) / 100, 2);

                    // The tax is nPer percent of the base.
                    // A 25% base of 125 with nPer 10 gives 12.50.
                    item.NVALORIRRFMO = Math.Round((nBaseImposto * nPer / 100), 2);
                    item.NVALORIRRF = item.NVALORIRRFMO;
                    item.NPERIRRF = nPer;
                    break;
                case "ISS-RETIDO":
                    // ISS-RETIDO uses the undiscounted fare and none of the additional amounts
                    // that IVA includes.
                    nTarifaPaxSemDesconto = item.NTARIFA;

                    nBaseImposto = (nTarifaPaxSemDesconto * item.NPAX) * (item.NNOITES > 0 ? item.NNOITES : 1);

                    nBaseImposto = Math.Round((nBaseImposto * 25) / 100, 2);

                    item.NVALORIRRFMO = Math.Round((nBaseImposto * nPer / 100), 2);
                    item.NVALORIRRF = Math.Round((nBaseImposto * nPer / 100), 2);
                    item.NPERIRRF = nPer;
                    break;
                default:
                    item.NVALORIRRFMO = 0;
                    item.NVALORIRRF = 0;
                    item.NPERIRRF = 0;
                    break;
            }
        }
        #endregion
    }
}
