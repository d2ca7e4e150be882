/*
 * Turns the reserved houses of a booking into sale items. Each house whose StatusDesc is
 * "RESERVADO" gets one VendaItensEmissivo filled with its dates, supplier, currency, fares, fees,
 * discount, promoter, commission and COB values; the item is added to the returned list and passed
 * to AdicionarPax. The ref counter sequenciaItens numbers items across calls. The ref comissao can
 * be replaced by a suggested rate when the agency commission is zero, and the new rate then
 * applies to later houses too. The operadora flag selects between commission and COB values when
 * it is 1 and a direct-payment split when it is 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Seguranca;
using RestSharp;
using System.Data.Common;
using System.Numerics;
using static API.Model.IntegracaoCompreFacil;
using static System.Net.WebRequestMethods;
using System.Security.Cryptography;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        static List<VendaItensEmissivo> CarregarDadosCasas(ReservaCompreFacil reserva, VendasEmissivo venda, ref int sequenciaItens, ref List<VendaPax> ListaDePaxs, ref decimal comissao, int operadora, Dictionary<string, object> consultor, ref decimal perextralucro, ParametrosManuais param)
        {
            // Holds only reserved houses, so it comes back empty when no house has the "RESERVADO"
            // status.
            List<VendaItensEmissivo> lista = new List<VendaItensEmissivo>();
            // One instance is filled at a time; a fresh one is created only after the current one
            // has been added to the list.
            VendaItensEmissivo itemvenda = new VendaItensEmissivo();
            List<Dictionary<string, string>> moedaREAL = new List<Dictionary<string, string>>();
            // The currency with id 1 is loaded once, before the loop. Later code reads
            // moedaREAL[0]["sigla"], so this lookup must return at least one row.
            using (cMoeda objmoeda = new cMoeda())
            {
                moedaREAL = objmoeda.BuscarMoedaPorId(1);
            }

            // Houses with any other status are skipped and do not advance sequenciaItens.
            foreach (Casa casa in reserva.Casas)
            {
                if (casa.StatusDesc == "RESERVADO")
                {
                    // Post-increment: with a counter of 5, this item gets 5 and the caller's
                    // counter ends at 6.
                    itemvenda.IDSEQITENS = sequenciaItens++;
                    itemvenda.DDATAIN = casa.Checkin;
                    itemvenda.DDATAOUT = casa.Checkout;
                    itemvenda.DSTIPOPAX = "ADT";
                    // The supplier lookup uses the house's Fornecedor and the "Casas" entry of
                    // ServicosPadroes. "Id" and "Nacional" become the supplier and service ids,
                    // and "OperadorCobranca" is used later for the COB columns.
                    Dictionary<string, dynamic> fornecedordados = Integrador.PegarDadoIntegrador(casa.Fornecedor, ServicosPadroes["Casas"]);
                    itemvenda.IDFORNECEDOR = Convert.ToInt32(fornecedordados["Id"]);
                    itemvenda.IDSERVICO = Convert.ToInt32(fornecedordados["Nacional"]);
                    itemvenda.NIMPORTADORVENDA = reserva.Id.ToString();
                    itemvenda.DDATAEMISSAOITEM = Convert.ToDateTime(reserva.DataPagamento);
                    itemvenda.DSDESCRICAO1 = casa.Titulo;

                    decimal valorCambio = 1;
                    decimal tarifa = 0;
                    decimal tarifaNet = 0;
                    decimal tarifaDolar = 0;
                    decimal tarifaNetDolar = 0;
                    decimal valorjuros = 0;
                    decimal tarifajuros = 0;
                    decimal tarifajurosmo = 0;
                    decimal taxaservicos = 0;
                    decimal taxaservicosConvertida = 0;
                    decimal valorjurosConvertido = 0;
                    decimal taxaTurista = 0;
                    decimal taxaTuristaConvertida = 0;
                    decimal tarifaNetMoeda = 0;
                    decimal tarifaNetItem = 0;
                    // Each house counts as one adult, so NPAX is 1 and every division by NPAX
                    // below leaves its value unchanged.
                    int qtdAdulto = 1;
                    int criancas = 0;


                    if (casa.MoedaListagem == null)
                        throw new Exception("#Bloqueio Aereo sem Moeda.");

                    cMoeda objMoeda = new cMoeda();
                    funcoes.RemoveCaracterEspeciais(casa.MoedaNet.Nome, true, true, true, false, false, false);
                    // The currency is matched by the name and Sigla of MoedaNet. The result
                    // supplies the operador, operadorInverso, sigla and id values read below.
                    Dictionary<string, dynamic> moedaCalculo = objMoeda.BuscarMoedaPorTipo(casa.MoedaNet.Nome, casa.MoedaNet.Sigla, false);
                    if (moedaCalculo.Count == 0) Utils.OnException(reserva, $"#Moeda não casdastrada Moeda: {casa.MoedaNet.Nome} - Sigla: {casa.MoedaNet.Sigla}", HttpStatusCode.BadRequest);

                    var moedaOperador = moedaCalculo["operador"];
                    var moedaOperadorinverso = moedaCalculo["operadorInverso"];

                    // The suggestion is queried only when the agency commission is zero, and
                    // comissao is overwritten only when the first row's PerRepasse is non-zero.
                    // Because comissao is passed by ref, the new value also reaches the caller and
                    // later houses.
                    if (reserva.Agencia.Comissao == 0)
                    {
                        DataTable sugestao = new DataTable();
                        cPerRepasse objPerRepasse = new cPerRepasse();
                        sugestao = objPerRepasse.getSugestaoPercentualComissaoRepasse(objPerRepasse.trasacao, itemvenda.IDFORNECEDOR.ToString(), itemvenda.IDSERVICO.ToString(), venda.idEmpresa.ToString(), venda.idCliente.ToString());
                        if (sugestao.Rows.Count > 0 && Convert.ToDecimal(sugestao.Rows[0]["PerRepasse"]) != 0)
                        {
                            comissao = Convert.ToDecimal(sugestao.Rows[0]["PerRepasse"]);
                        }
                    }


                    itemvenda.NFORMAPAGAMENTO = 1;
                    // Set to 0 when the house currency differs from the currency with id 1, and to
                    // 1 when they match. NTOTALNETCOB later uses this value to choose between
                    // NTOTALNETMO and NTOTALNET.
                    itemvenda.NFORMALANCAMENTO = (moedaCalculo["sigla"] != moedaREAL[0]["sigla"]) ? 0 : 1;

                    // Three source values are read: the listing value is the tarifa, the closing
                    // value feeds NTARIFA, and the net value feeds the net fields.
                    tarifa = Convert.ToDecimal(casa.ValorListagem);
                    tarifajuros = Convert.ToDecimal(casa.ValorFechamento);
                    tarifaNet = Convert.ToDecimal(casa.ValorNet);

                    if (tarifa == 0 || tarifaNet == 0)
                    {
                        Utils.OnException(reserva, $"# Casa Sem valor de Tarifas: Tarifa = {tarifaDolar} - Tarifa Net: {tarifaNetMoeda}", HttpStatusCode.BadRequest);
                    }
                    // Conversion needs both a differing sigla and converterMoeda. In that case the
                    // rate comes from casa.Taxa, and the net value and fees go through
                    // calculacambio with the currency's operador, rounded to 2 places. The listing
                    // and closing values do not go through calculacambio.
                    if (moedaCalculo["sigla"] != moedaREAL[0]["sigla"] && converterMoeda)
                    {
                        valorCambio = Convert.ToDecimal(casa.Taxa);
                        tarifaDolar = funcoes.CalcularValorItem("/", tarifa, 1, 0);
                        tarifajurosmo = funcoes.CalcularValorItem("/", tarifajuros, 1, 0);

                        tarifaNetDolar = Convert.ToDecimal(funcoes.calculacambio(moedaCalculo["operador"], tarifaNet, valorCambio));
                        tarifaNetDolar = Math.Round(tarifaNetDolar, 2);
                        tarifaNetMoeda = funcoes.CalcularValorItem("/", tarifaNet, 1, 0);
                        tarifaNetItem = funcoes.CalcularValorItem("/", tarifaNetDolar, 1, 0);
                        valorjuros = Convert.ToDecimal(casa.TaxaTurista);
                        valorjurosConvertido = Math.Round(funcoes.calculacambio(moedaCalculo["operador"], valorjuros, valorCambio), 2);

                        taxaTurista = Convert.ToDecimal(casa.TaxaTurista);
                        taxaTuristaConvertida = Math.Round(funcoes.calculacambio(moedaCalculo["operador"], taxaTurista, valorCambio), 2);
                        taxaservicos = Convert.ToDecimal(casa.TaxaServicos);
                        taxaservicosConvertida = Math.Round(funcoes.calculacambio(moedaCalculo["operador"], taxaservicos, valorCambio), 2);

                    }
                    else
                    {
                        tarifaDolar = funcoes.CalcularValorItem("/", tarifa, 1, 0);
                        tarifajurosmo = funcoes.CalcularValorItem("/", tarifajuros, 1, 0);
                        tarifaNetDolar = tarifaNet;
                        tarifaNetMoeda = funcoes.CalcularValorItem("/", tarifaNet, 1, 0);
                        tarifaNetItem = funcoes.CalcularValorItem("/", tarifaNetDolar, 1, 0);
                        valorjuros = Convert.ToDecimal(casa.TaxaTurista);
                        valorjurosConvertido = valorjuros;
                        taxaTurista = Convert.ToDecimal(casa.TaxaTurista);
                        taxaTuristaConvertida = taxaTurista;
                        taxaservicos = Convert.ToDecimal(casa.TaxaServicos);
                        taxaservicosConvertida = taxaservicos;
                    }

                    // Client and supplier exchange rates always share the same value.
                    itemvenda.NCAMBIOCLIENTE = itemvenda.NCAMBIOFORNECEDOR = valorCambio;
                    itemvenda.IDMOEDA = Convert.ToInt32(Convert.ToInt32(moedaCalculo["id"]));
                    itemvenda.DSTAXABRL = "S";
                    itemvenda.NFORMAPAGAMENTO = 1;
                    itemvenda.NPAX = (int)qtdAdulto;
                    itemvenda.NQUANTIDADE = qtdAdulto;
                    itemvenda.NTARIFAMO = tarifaDolar;
                    itemvenda.NTARIFA = tarifajurosmo;
                    itemvenda.NTARIFANETMO = tarifaNetMoeda;
                    itemvenda.NTARIFANET = tarifaNetItem;
                    itemvenda.NTAXADUMO = 0;
                    itemvenda.NTAXADU = 0;
                    // The MO tax field sums the unconverted fees, while NTAXAEMBARQUE sums the
                    // converted ones.
                    itemvenda.NTAXAEMBARQUEMO = valorjuros + taxaTurista + taxaservicos;
                    itemvenda.NTAXAEMBARQUE = valorjurosConvertido + taxaTuristaConvertida + taxaservicosConvertida;

                    // With operadora 1, commission is fare minus net in each currency (NTARIFA
                    // 1000 and NTARIFANET 850 give 150). With any other operadora value it is 0.
                    decimal comissaoTarifaManual = operadora == 1 ? (itemvenda.NTARIFA - itemvenda.NTARIFANET) : 0;
                    decimal comissaoTarifaMoedaManual = operadora == 1 ? (itemvenda.NTARIFAMO - itemvenda.NTARIFANETMO) : 0;

                    itemvenda.NADICBONUSMO = 0;
                    itemvenda.NADICBONUS = 0;
                    itemvenda.NCOMISSAOOVERMO = 0;
                    itemvenda.NCOMISSAOOVER = 0;

                    itemvenda.NBASECOMISSAO = tarifajurosmo;
                    itemvenda.NBASECOMISSAOMO = tarifaDolar;
                    itemvenda.NCOMISSAONORMALMO = comissaoTarifaMoedaManual;
                    itemvenda.NCOMISSAONORMAL = comissaoTarifaManual;
                    itemvenda.NCOMISSAOEMPRESAMO = comissaoTarifaMoedaManual;
                    itemvenda.NCOMISSAOEMPRESA = comissaoTarifaManual;



                    itemvenda.DSLOCALIZADORHOTEL = "";
                    int conexao = 0;

                    itemvenda.NPERIRRF = 0;
                    itemvenda.NVALORIRRF = 0;
                    itemvenda.NVALORIRRFMO = 0;

                    // Equals round((NTARIFA + NTAXADU + NTAXAEMBARQUE) * NPAX, 2) plus the three
                    // additional fields. For example, NTARIFA 1000 and NTAXAEMBARQUE 25 with NPAX
                    // 1 give 1025 plus those fields.
                    decimal totalManual = (((decimal)Math.Round((itemvenda.NTARIFA + itemvenda.NTAXADU + itemvenda.NTAXAEMBARQUE) * (decimal)itemvenda.NPAX, 2)) + itemvenda.NADICBONUS + itemvenda.NADICDESPESA + itemvenda.NADICLUCRO);

                    decimal pagamentoDireto = 0.00M;
                    decimal pagamentoOutros = 0.00M;
                    decimal totalTaxasServicos = itemvenda.NTAXADUMO + itemvenda.NTAXAEMBARQUEMO + itemvenda.NADICBONUSMO + itemvenda.NADICDESPESA + itemvenda.NADICLUCRO;
                    // The discount is computed on the listing tarifa plus NVALORIRRF, which is 0
                    // at this point, together with the MO fee total.
                    decimal descontoTarifa = CalcularDescontoPorItem((tarifa + itemvenda.NVALORIRRF), totalTaxasServicos, out decimal descontoPromocionalJunto);
                    decimal descontoPromocionalMoedaItem = 0.00M;
           


                    // The direct-payment split applies only when operadora is 0. Both positivity
                    // checks guard the division. With totalManual 1000, descontoPromocional 1,
                    // ValorTotal 2000 and pagamentoDiretoFornecedor 500, the percentage is 50,
                    // pagamentoDireto is 250 and pagamentoOutros is 750.
                    if (operadora == 0)
                    {
                        decimal porcentagemPagamentoDiretoVentaItens = 0.00M;
                        if (reserva.ValorTotal > 0 && pagamentoDiretoFornecedor > 0)
                        {

                            porcentagemPagamentoDiretoVentaItens = Math.Round(((totalManual * descontoPromocional + itemvenda.NPERIRRF) * 100) / Convert.ToDecimal(reserva.ValorTotal), 2);
                            pagamentoDireto = Math.Round(pagamentoDiretoFornecedor * porcentagemPagamentoDiretoVentaItens / 100, 2);
                            pagamentoOutros = Math.Round(totalManual - pagamentoDireto, 2);
                        }
                    }


                    // The payment-based discount is added to the item discount, so every field
                    // below uses the combined amount.
                    decimal descontoPagamento = CalcularDescontoPagamento(reserva, totalManual);
                    descontoTarifa += descontoPagamento;



                    // The discount is converted back with the inverse operator, the same way as
                    // NTOTALITEMMO.
                    descontoPromocionalMoedaItem = Math.Round(funcoes.calculacambio(moedaCalculo["operadorInverso"], descontoTarifa, valorCambio), 2);
                    decimal percentualDesconto = CalcularPercentualDesconto(descontoTarifa, totalManual);
                    // Because NPAX is 1, the per-pax discount equals the total. Both the MO and
                    // non-MO per-pax fields receive this same value.
                    decimal descontoCadaPax = (decimal)Math.Round(descontoTarifa / itemvenda.NPAX, 2);

                    itemvenda.NTOTALDESCONTOMO = descontoPromocionalMoedaItem;
                    itemvenda.NTOTALDESCONTO = descontoTarifa;
                    itemvenda.NVALORDESCONTOMO = descontoCadaPax;
                    itemvenda.NVALORDESCONTO = descontoCadaPax;
                    itemvenda.NPERDESCONTO = percentualDesconto;

                    // NTOTALNETMO keeps the original net value, while NTOTALNET takes the
                    // converted and rounded one.
                    itemvenda.NTOTALNETMO = tarifaNet;
                    itemvenda.NTOTALNET = tarifaNetDolar;
                    itemvenda.NFORMAPAGAMENTO = 1;


                    itemvenda.NPERPROMOTOR = PercentualPromotor;
                    itemvenda.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                    // Promoter commission is a percentage of each fare: NTARIFA 1000 at 2 percent
                    // gives 20.00.
                    itemvenda.NCOMISSAOPROMOTORMO = Math.Round((itemvenda.NTARIFAMO * itemvenda.NPERPROMOTOR) / 100, 2);
                    itemvenda.NCOMISSAOPROMOTOR = Math.Round((itemvenda.NTARIFA * itemvenda.NPERPROMOTOR) / 100, 2);

                    itemvenda.NADICEXTRAS = (operadora == 1) ? CalcularValorTermometro(reserva, totalManual) : 0;

                    itemvenda.NADICEXTRAS = 0;

                    // The extras margin is a fixed 12 percent of the extras, so 100 gives 12.00.
                    itemvenda.NADICEXTRASMO = Math.Round(funcoes.calculacambio(moedaOperadorinverso, itemvenda.NADICEXTRAS, valorCambio), 2);
                    itemvenda.NADICEXTRASLUCROMO = Math.Round((itemvenda.NADICEXTRASMO * 12) / 100, 2);
                    itemvenda.NADICEXTRASLUCRO = Math.Round((itemvenda.NADICEXTRAS * 12) / 100, 2);

                    // RAV is computed only when the MO extras are positive, as extras minus their
                    // margin per pax: 100 - 12 gives 88.00. NRAV copies the MO value unchanged.
                    itemvenda.NRAVMO = Math.Round(itemvenda.NADICEXTRASMO > 0 ? (itemvenda.NADICEXTRAS - itemvenda.NADICEXTRASLUCRO) / (decimal)itemvenda.NPAX : 0, 2);
                    itemvenda.NRAV = itemvenda.NRAVMO;

                    itemvenda.NBASEREPASSEMO = Math.Round(itemvenda.NTARIFAMO, 2);
                    itemvenda.NBASEREPASSE = Math.Round(itemvenda.NTARIFA, 2);
                    // Commission percentage is taken relative to NTARIFA, and a zero fare yields
                    // 0. For example, 150 on 1000 gives 15.
                    itemvenda.NPERCOMISSAO = itemvenda.NTARIFA > 0 ? (itemvenda.NCOMISSAONORMAL * 100) / itemvenda.NTARIFA : 0;
                    itemvenda.NPERCOMISSAOREPASSE = itemvenda.NTARIFA > 0 ? comissao : 0;


                    // conexao is always 0 here, so the total is totalManual minus the combined
                    // discount plus the extras.
                    itemvenda.NTOTALITEM = totalManual - descontoTarifa + conexao + itemvenda.NADICEXTRAS;
                    itemvenda.NTOTALITEMMO = Math.Round(funcoes.calculacambio(moedaCalculo["operadorInverso"], itemvenda.NTOTALITEM, valorCambio), 2);
                    // With operadora 1, both the direct and the other payment fields carry the
                    // full item total. Otherwise they carry the split from the direct-payment
                    // step, which is 0 when that step did not run. NPAGODIRETOMO always takes the
                    // MO total.
                    itemvenda.NPAGODIRETO = (operadora == 1) ? itemvenda.NTOTALITEM : pagamentoDireto;
                    itemvenda.NPAGODIRETOMO = itemvenda.NTOTALITEMMO;
                    itemvenda.NPAGOOUTROS = (operadora == 1) ? itemvenda.NTOTALITEM : pagamentoOutros;
                    itemvenda.NPAGOOUTROSMO = (operadora == 1) ? itemvenda.NTOTALITEMMO : pagamentoOutros;

                    // Repasse commission applies only with operadora 1 and is comissao percent of
                    // the repasse base: 1000 at 10 gives 100.00.
                    decimal valortacomissao = operadora == 1 ? Math.Round((itemvenda.NBASEREPASSE * comissao) / 100, 2) : 0;
                    decimal valortacomissaoMoeda = operadora == 1 ? Math.Round((itemvenda.NBASEREPASSEMO * comissao) / 100, 2) : 0;



                    // Both repasse totals add the RAV to the percentage commission.
                    itemvenda.NCOMISSAOREPASSEMO = valortacomissaoMoeda + itemvenda.NRAVMO;
                    itemvenda.NCOMISSAOREPASSE = valortacomissao + itemvenda.NRAV;
                    itemvenda.NCOMISSAONORMALREPASSEMO = valortacomissaoMoeda;
                    itemvenda.NCOMISSAONORMALREPASSE = valortacomissao;
                    // Profit is the company commission minus the repasse commission plus the
                    // per-pax share of the extras margin.
                    itemvenda.NLUCROVENDAMO = itemvenda.NCOMISSAOEMPRESAMO - valortacomissaoMoeda + (Math.Round(itemvenda.NADICEXTRASLUCROMO / (decimal)itemvenda.NPAX, 2));
                    itemvenda.NLUCROVENDA = itemvenda.NCOMISSAOEMPRESA - valortacomissao + (Math.Round(itemvenda.NADICEXTRASLUCRO / (decimal)itemvenda.NPAX, 2));
                    // Client net value is the amount plus extras minus the repasse multiplied by
                    // NPAX. The MO side starts from the listing tarifa, while the other side
                    // starts from totalManual. For example, 1025 with no extras and a repasse of
                    // 100 gives 925.
                    itemvenda.NETCLIENTEMO = Math.Round((tarifa + itemvenda.NADICEXTRASMO) - (itemvenda.NCOMISSAOREPASSEMO * itemvenda.NPAX), 2);
                    itemvenda.NETCLIENTE = Math.Round((totalManual + itemvenda.NADICEXTRAS) - (itemvenda.NCOMISSAOREPASSE * itemvenda.NPAX), 2);
                    itemvenda.NTOTALREPASSE = itemvenda.NCOMISSAOREPASSE * itemvenda.NPAX;
                    itemvenda.NTOTALREPASSEMO = itemvenda.NCOMISSAOREPASSEMO * itemvenda.NPAX;

                    itemvenda.NPAGODIRETOCOB = (operadora == 1) ? 0 : pagamentoDireto;
                    // COB values are converted with the supplier's OperadorCobranca at the same
                    // rate, and all of them are 0 unless operadora is 1. Both commission COB
                    // fields are derived from NCOMISSAOEMPRESA.
                    itemvenda.NTARIFACOB = (operadora == 1) ? Convert.ToDecimal(funcoes.calculacambio(fornecedordados["OperadorCobranca"], itemvenda.NTARIFA, valorCambio)) : 0;
                    itemvenda.NTARIFANETCOB = (operadora == 1) ? Convert.ToDecimal(funcoes.calculacambio(fornecedordados["OperadorCobranca"], itemvenda.NTARIFANET, valorCambio)) : 0;
                    itemvenda.NTAXAEMBARQUECOB = (operadora == 1) ? Convert.ToDecimal(funcoes.calculacambio(fornecedordados["OperadorCobranca"], itemvenda.NTAXAEMBARQUE, valorCambio)) : 0;
                    itemvenda.NCOMISSAONORMALCOB = (operadora == 1) ? Convert.ToDecimal(funcoes.calculacambio(fornecedordados["OperadorCobranca"], itemvenda.NCOMISSAOEMPRESA, valorCambio)) : 0;
                    itemvenda.NCOMISSAOEMPRESACOB = (operadora == 1) ? Convert.ToDecimal(funcoes.calculacambio(fornecedordados["OperadorCobranca"], itemvenda.NCOMISSAOEMPRESA, valorCambio)) : 0;

                    // Takes the original net value (NTOTALNETMO) when the currency differs from
                    // the id 1 currency, and the converted net value otherwise. It is 0 unless
                    // operadora is 1.
                    itemvenda.NTOTALNETCOB = operadora == 1 ? (itemvenda.NFORMALANCAMENTO == 0 ? itemvenda.NTOTALNETMO : itemvenda.NTOTALNET) : 0;

                    itemvenda.NTAXADUCOB = 0;
                    itemvenda.NSEGUROSCOB = 0;
                    itemvenda.NOUTRASTAXASCOB = 0;
                    itemvenda.NCOMISSAOOVERCOB = 0;
                    itemvenda.NTAXACCCFCOB = 0;

                    lista.Add(itemvenda);
                    // The passenger is registered against the item just added, and criancas is
                    // passed by ref starting at 0.
                    AdicionarPax(reserva, itemvenda, ref ListaDePaxs, 0, ref criancas, false, false, 0, "", null, false, false, false, false, true);

                    // A new instance keeps the next reserved house from overwriting the item
                    // already stored in the list.
                    itemvenda = new VendaItensEmissivo();
                }
            }

            // The list holds one item per reserved house, in the order of reserva.Casas.
            return lista;
        }
    }
}
