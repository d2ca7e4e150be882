/*
 * Flattens the packaged part of a CompreFacil booking into the item lists used to build an ERP
 * sale. Hotels and services from each package are copied onto the booking itself. Hotel cities get
 * state and country names read from ERP tables, and each item gets its package's markup, internal
 * reference and, for the first item only, the package fee. Each flight's fare group becomes a
 * VendaItensEmissivo line, priced in the listing currency (MO fields) and in the converted
 * currency, with discounts, pass-on commission and supplier-billing (COB) amounts. The line and
 * its passengers are appended to the caller's ref lists. Class-level state is read throughout, and
 * TaxaAdicionada is also set; it decides which single item receives the package fee.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using static System.Net.Mime.MediaTypeNames;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using RestSharp;
using RestSharp.Serialization;
using Seguranca;
using static System.Net.WebRequestMethods;
using System.Net.Http;

#pragma warning disable CA1707
#pragma warning disable CA1305

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        
        #region Pacote

        /// <summary>
        /// Moves every package's hotels and services into reserva.Hoteis and reserva.Servicos so
        /// later steps treat them as standalone items. Within a package, hotels are processed
        /// before services, so the package fee goes to the first hotel if there is one, otherwise
        /// to the first service. After TaxaAdicionada is set, no further item gets a fee until the
        /// flag is cleared.
        /// </summary>
        private static void CarregarDadosPacoteReservaHotelSevicos(ReservaCompreFacil reserva)
        {
            var cidades = new List<Cidade>();
            var estados = new List<Estado>();
            var paises = new List<Pais>();

            var markup = 0.00;

            foreach (var pacote in reserva.PacoteReservas)
            {
                // Overwritten per package, so each package's hotels and services carry that
                // package's own markup.
                markup = Convert.ToDouble(pacote.Pacote.Markup);

                foreach (var hotel in pacote.Hoteis)
                {

                    // Only hotels with a city are enriched; hotels without one skip the lookup but
                    // still get markup and reference below.
                    if (hotel.Cidade != null)
                    {
                        // The state and country readers are built on the city reader's
                        // transaction, so all three loads share it until fechaConexao below.
                        var objCEP = new cCepCidades();
                        cEstado estado = new cEstado(objCEP.trasacao);
                        cPais pais = new cPais(objCEP.trasacao);

                        // Order matters: the city row must be loaded first, because the country
                        // and state filters take idPais and IdEstado from it.
                        objCEP.addWhere("idcepcidade", hotel.Cidade.IdErp);

                        objCEP.CarregarObj();

                        pais.addWhere("IdPais", objCEP.idPais);

                        pais.CarregarObj();

                        estado.addWhere("IdEstado", objCEP.IdEstado);

                        estado.CarregarObj();

                        // A fresh Cidade replaces the hotel's. It keeps the incoming name and ERP
                        // id and nests the ERP state and country names; the country also keeps its
                        // id.
                        var pais_ = new Pais();
                        pais_.Nome = pais.dspais;
                        pais_.Id = objCEP.idPais;

                        var estado_ = new Estado();
                        estado_.Nome = estado.dsestado;
                        estado_.Pais = pais_;

                        var cidade = new Cidade();
                        cidade.Nome = hotel.Cidade.Nome;
                        cidade.IdErp = hotel.Cidade.IdErp;
                        cidade.Estado = estado_;

                        hotel.Cidade = cidade;

                        objCEP.fechaConexao();

                    }

                    if (!TaxaAdicionada) { hotel.ValorTaxa = pacote.ValorTaxa; TaxaAdicionada = true; }
                    hotel.Markup = new Markup();
                    // Zero or negative package markup becomes 0; the international markup always
                    // mirrors the direct one.
                    hotel.Markup.MarkupDireto = markup > 0 ? markup : 0;
                    hotel.Markup.MarkupInternacional = hotel.Markup.MarkupDireto;
                    // ReferenciaInterna ties the flattened item back to the package it came from.
                    hotel.ReferenciaInterna = pacote.ReferenciaInterna;
                    reserva.Hoteis.Add(hotel);
                }

                foreach (var servico in pacote.Servicos)
                {
                    servico.Markup = new Markup();
                    servico.Markup.MarkupDireto = markup > 0 ? markup : 0;
                    servico.Markup.MarkupInternacional = servico.Markup.MarkupDireto;
                    servico.ReferenciaInterna = pacote.ReferenciaInterna;
                    if (!TaxaAdicionada) { servico.ValorTaxa = pacote.ValorTaxa; TaxaAdicionada = true; }
                    reserva.Servicos.Add(servico);
                }

            }

        }

        /// <summary>
        /// Builds one sale line per fare group of every packaged flight. Each line is added to
        /// ListaDeAereos, and its passengers go into ListaDePaxsAereo through AdicionarPax.
        /// sequenciaItens continues the caller's item numbering. comissao may be replaced by a
        /// suggested pass-on percentage, and that value carries over to later lines and back to the
        /// caller. operadora 1 fills commission, direct-payment and COB fields. Other values split
        /// the payment using pagamentoDiretoFornecedor and leave those fields at 0.
        /// </summary>
        private static void CarregarDadosPacotesRervaAereo(ReservaCompreFacil reserva, VendasEmissivo venda, ref List<VendaItensEmissivo> ListaDeAereos, ref List<VendaPax> ListaDePaxsAereo, ref int sequenciaItens, int operadora, ref decimal comissao)
        {
            var dados = new List<Dictionary<string, object>>();
            var dadosMoedaFormulario = new List<Dictionary<string, string>>();
            var ObjVenda = new VendaItensEmissivo();
            var objsVend = new List<VendaItensEmissivo>();
            var objVendaAereo = new VendaItensEmissivo();
            cMoeda collcMoeda = new cMoeda();
            var contador = 0;
            try
            {
                // The currency with id 1 is the form currency; its "sigla" is compared with each
                // listing currency to decide whether values are converted. If this lookup throws,
                // the list stays empty and the later dadosMoedaFormulario[0] reads throw
                // ArgumentOutOfRangeException.
                dadosMoedaFormulario = collcMoeda.BuscarMoedaPorId(1);
            }
            catch (Exception err)
            {
                collcMoeda.fechaConexao();
            }

            // All packages' flights are flattened into one list; the owning package is found again
            // below by Contains, so the first package holding that flight object supplies
            // DSORDEMCOMPRA.
            foreach (var aereo in reserva.PacoteReservas.SelectMany(pacote => pacote.Aereos, (pacote, _aereo) => _aereo).ToList())
            {
                BilheteAereo = new List<string>();
                // One sale line per PaxesTarifa entry; the group's QtdPax becomes NPAX and
                // NQUANTIDADE rather than one line per person.
                foreach (var pax in aereo.PaxesTarifa)
                {
                    // Restarts at 0 for every line and is passed by ref to AdicionarPax, so
                    // passenger numbering is per line.
                    var seqpax = 0;
                    objVendaAereo = new VendaItensEmissivo();
                    // Post-increment: the line takes the current value and the caller's counter
                    // moves on by one.
                    objVendaAereo.IDSEQITENS = sequenciaItens++;
                    objVendaAereo.DDATAIN = aereo.BloqueioAereo.DataIn;
                    objVendaAereo.DDATAOUT = aereo.BloqueioAereo.DataOut;
                    // Fixed as ADT here; the real passenger type, pax.TipoPaxDesc, is given to
                    // AdicionarPax instead.
                    objVendaAereo.DSTIPOPAX = "ADT";
                    objVendaAereo.DSORDEMCOMPRA = reserva.PacoteReservas.First(p => p.Aereos.Contains(aereo)).ReferenciaInterna;
                    // The returned value is later used as the conversion operator for the COB
                    // fields.
                    var fornecedorComMoeda = PegarFornecedorAereo(venda, aereo, objVendaAereo, dadosMoedaFormulario[0]);
                    objVendaAereo.NIMPORTADORVENDA = reserva.Id.ToString();
                    objVendaAereo.DDATAEMISSAOITEM = Convert.ToDateTime(reserva.DataPagamento);
                    objVendaAereo.DSDESCRICAO1 = aereo.BloqueioAereo.AeroportoPartida + " / " + aereo.BloqueioAereo.AeroportoChegada;
                    objVendaAereo.DSDESTINOS = aereo.BloqueioAereo.AeroportoChegada;
                    objVendaAereo.DSORIGEM = aereo.BloqueioAereo.AeroportoPartida;
                    objVendaAereo.DSDESCRICAO2 = aereo.BloqueioAereo.Descricao;
                    decimal cambio = 1;
                    var precoTaxa = 0m;
                    decimal valorTaxaTotal = 0;
                    var tarifaConvertida = 0m;
                    var valorConvertido = 0m;
                    var valorTotalTaxaConvertida = 0m;
                    int qtdpax = pax.QtdPax;
                    var dados1 = new List<Dictionary<string, string>>();
                    collcMoeda = new cMoeda();
                    var objMoedaListagem = new Moeda();
                    // A flight without a listing currency aborts with an exception, even if its
                    // block has its own currency.
                    if (aereo.MoedaListagem == null)
                    {
                        throw new Exception("#Bloqueio Aereo sem Moeda.");
                    }
                    else
                    {
                        objMoedaListagem = new Moeda();
                        // The block's own currency takes precedence over the flight's listing
                        // currency when both exist.
                        if (aereo.BloqueioAereo.Moeda != null)
                        {
                            objMoedaListagem.Id = aereo.BloqueioAereo.Moeda.Id;
                            objMoedaListagem.Simbolo = aereo.BloqueioAereo.Moeda.Simbolo;
                            objMoedaListagem.Nome = aereo.BloqueioAereo.Moeda.Nome;
                            objMoedaListagem.Sigla = aereo.BloqueioAereo.Moeda.Sigla;
                            objMoedaListagem.Erros = aereo.BloqueioAereo.Moeda.Erros;
                        }
                        else
                        {
                            objMoedaListagem.Id = Convert.ToInt32(aereo.MoedaListagem.Id);
                            objMoedaListagem.Simbolo = aereo.MoedaListagem.Simbolo;
                            objMoedaListagem.Nome = aereo.MoedaListagem.Nome;
                            objMoedaListagem.Sigla = aereo.MoedaListagem.Sigla;
                            objMoedaListagem.Erros = aereo.MoedaListagem.Erros;
                        }

                        var nomeMoeda = funcoes.RemoveCaracterEspeciais(objMoedaListagem.Nome, true, true, true);

                        // The ERP currency is matched by cleaned name and symbol; its row supplies
                        // the id plus operador and operadorInverso, used to convert into and back
                        // out of the listing currency.
                        dados1 = collcMoeda.BuscarMoeda(nomeMoeda, objMoedaListagem.Sigla);
                        if (dados1.Count == 0)
                        {
                            Utils.OnException(reserva, "#Moeda não casdastrada Moeda: " + objMoedaListagem.Nome + " - Sigla: " + objMoedaListagem.Sigla, HttpStatusCode.BadRequest);
                        }
                        var operador = dados1[0]["operador"];
                        var operadorInverso = dados1[0]["operadorInverso"];


                        // Only when the agency has no commission of its own. The suggestion is
                        // keyed by the supplier and service ids already on objVendaAereo, plus
                        // company and client. A zero or missing suggestion keeps the current
                        // comissao.
                        if (reserva.Agencia.Comissao == 0)
                        {
                            DataTable dadosPergerarRepasse = new DataTable();
                            var objSugere = new cPerRepasse();
                            dadosPergerarRepasse = objSugere.getSugestaoPercentualComissaoRepasse(objSugere.trasacao, objVendaAereo.IDFORNECEDOR.ToString(), objVendaAereo.IDSERVICO.ToString(), venda.idEmpresa.ToString(), venda.idCliente.ToString());

                            if (dadosPergerarRepasse.Rows.Count > 0)
                            {
                                if (Convert.ToDecimal(dadosPergerarRepasse.Rows[0]["PerRepasse"]) != 0)
                                    comissao = Convert.ToDecimal(dadosPergerarRepasse.Rows[0]["PerRepasse"]);
                            }
                        }


                        objVendaAereo.NFORMAPAGAMENTO = 1;

                        // 1 means the listing currency equals the form currency. 0 means it
                        // differs, and then boarding tax, added profit and added expense are
                        // converted below.
                        objVendaAereo.NFORMALANCAMENTO = ((objMoedaListagem.Sigla == dadosMoedaFormulario[0]["sigla"]) ? 1 : 0);


                        // Fare in the listing currency without the fee, and on the RENTABEX server
                        // also without the over. For example, fare 1000, fee 50 and over 30 give
                        // 920 on RENTABEX and 950 elsewhere.
                        var valorTarifa = Convert.ToDecimal(pax.ValorTarifa - pax.ValorFee - (Servidor == "RENTABEX" ? pax.ValorOver : 0));
                        // When the block has its own currency, the net fare is the block's Tarifa;
                        // otherwise it is the passenger's net fare.
                        var valorTarifaNet = (aereo.BloqueioAereo.Moeda != null) ? Convert.ToDecimal(aereo.BloqueioAereo.Tarifa) : Convert.ToDecimal(pax.ValorTarifaNet);

                        // A non-infant fails if either fare is zero; an infant fails only if both
                        // are. For example, an INF with fare 0 and net 50 passes.
                        if ((valorTarifa == 0 || valorTarifaNet == 0) && pax.TipoPaxDesc != "INF"
                            || valorTarifa == 0 && valorTarifaNet == 0 && pax.TipoPaxDesc == "INF")
                        {
                            Utils.OnException(reserva, $"# AEREO Sem valor de Tarifas: Tarifa = {valorTarifa} - Tarifa Net: {valorTarifaNet}", HttpStatusCode.BadRequest);
                        }

                        // Converts only when the currencies differ and converterMoeda is on. The
                        // rate is closing fare divided by fare, rounded to 2. For example, 5000
                        // over 1000 gives 5.00, and fare, net, net total with taxes and over are
                        // then converted with the currency's operador.
                        if ((objMoedaListagem.Sigla != dadosMoedaFormulario[0]["sigla"]) && converterMoeda)
                        {
                            cambio = Math.Round(funcoes.calculacambio("/", Convert.ToDecimal(pax.ValorTarifaFechamento), Convert.ToDecimal(pax.ValorTarifa), 3), 2);
                            tarifaConvertida = Math.Round(funcoes.calculacambio(dados1[0]["operador"], valorTarifa, cambio, 3), 2);
                            valorTotalTaxaConvertida = Math.Round(funcoes.calculacambio(dados1[0]["operador"], valorTarifaNet, cambio, 3), 2);
                            precoTaxa = funcoes.CalcularValorItem("*", valorTarifa, qtdpax, 0, 3);
                            valorTaxaTotal = funcoes.CalcularValorItem("*", (valorTarifaNet + Convert.ToDecimal(pax.ValorTaxa + pax.ValorTaxaDU)), qtdpax, 0, 3);
                            valorConvertido = Math.Round(funcoes.calculacambio(dados1[0]["operador"], valorTaxaTotal, cambio, 3), 2);

                            objVendaAereo.COLCHAOMO = Convert.ToDecimal(pax.ValorOver);
                            objVendaAereo.COLCHAO = Math.Round(funcoes.calculacambio(dados1[0]["operador"], objVendaAereo.COLCHAOMO, cambio, 3), 2);

                        }
                        else
                        {
                            // Without conversion cambio stays 1 and totals are plain products. For
                            // example, net 800, tax 60, DU 10 and 2 passengers give valorTaxaTotal
                            // 1740.
                            precoTaxa = valorTarifa * qtdpax;
                            valorTaxaTotal = (valorTarifaNet + Convert.ToDecimal(pax.ValorTaxa + pax.ValorTaxaDU)) * qtdpax;
                            valorConvertido = valorTaxaTotal;
                            tarifaConvertida = valorTarifa;
                            valorTotalTaxaConvertida = valorTarifaNet;
                            objVendaAereo.COLCHAOMO = Convert.ToDecimal(pax.ValorOver);
                            objVendaAereo.COLCHAO = objVendaAereo.COLCHAOMO;
                        }



                        // A zero or negative fee counts as 0; its converted value feeds
                        // NBASEREPASSE.
                        var valorFee = pax.ValorFee > 0 ? Convert.ToDecimal(pax.ValorFee) : 0;
                        var valorTfeccoversão = funcoes.calculacambio(operador, valorFee, cambio, 3);



                        objVendaAereo.NCAMBIOCLIENTE = cambio;
                        objVendaAereo.NCAMBIOFORNECEDOR = cambio;
                        objVendaAereo.IDMOEDA = Convert.ToInt32(dados1[0]["id"]);

                        objVendaAereo.DSTAXABRL = "S";
                        objVendaAereo.NFORMAPAGAMENTO = 1;
                        objVendaAereo.NPAX = qtdpax;
                        objVendaAereo.NNOITES = 1;
                        objVendaAereo.NQUANTIDADE = qtdpax;
                        objVendaAereo.NTARIFAMO = valorTarifa;
                        objVendaAereo.NTARIFA = tarifaConvertida;
                        objVendaAereo.NTARIFANETMO = valorTarifaNet;
                        objVendaAereo.NTARIFANET = valorTotalTaxaConvertida;
                        objVendaAereo.NTAXADUMO = 0;
                        objVendaAereo.NTAXADU = 0;
                        // With MarkupTaxaEmbarque the cushion part of the boarding tax is left out
                        // here and appears in NADICEXTRASMO instead.
                        objVendaAereo.NTAXAEMBARQUEMO = MarkupTaxaEmbarque ? Convert.ToDecimal(pax.ValorTaxa - pax.ColchaoTaxa) : Convert.ToDecimal(pax.ValorTaxa);
                        // When converting (NFORMALANCAMENTO 0), the converted boarding tax is
                        // computed from the full ValorTaxa.
                        objVendaAereo.NTAXAEMBARQUE = objVendaAereo.NFORMALANCAMENTO == 0 ? Math.Round(funcoes.calculacambio(dados1[0]["operador"], Convert.ToDecimal(pax.ValorTaxa), cambio, 3), 2) : objVendaAereo.NTAXAEMBARQUEMO;
                        // For operadora 1 the gap between sale and net fare counts as both normal
                        // and company commission; for example, 1000 minus 850 gives 150. Other
                        // operators get 0.
                        var markupIntTarifa = operadora == 1 ? (objVendaAereo.NTARIFA - objVendaAereo.NTARIFANET) : 0;
                        var markupIntTarifaMO = operadora == 1 ? objVendaAereo.NTARIFAMO - objVendaAereo.NTARIFANETMO : 0;
                        objVendaAereo.NCOMISSAONORMALMO = operadora == 1 ? markupIntTarifaMO : 0;
                        objVendaAereo.NCOMISSAONORMAL = operadora == 1 ? markupIntTarifa : 0;
                        objVendaAereo.NCOMISSAOEMPRESAMO = operadora == 1 ? markupIntTarifaMO : 0;
                        objVendaAereo.NCOMISSAOEMPRESA = operadora == 1 ? markupIntTarifa : 0;
                        objVendaAereo.NADICBONUSMO = 0;
                        objVendaAereo.NADICBONUS = 0;
                        objVendaAereo.NCOMISSAOOVERMO = 0;
                        objVendaAereo.NCOMISSAOOVER = 0;
                        objVendaAereo.NBASECOMISSAO = tarifaConvertida;
                        objVendaAereo.NBASECOMISSAOMO = valorTarifa;
                        objVendaAereo.DSLOCALIZADORHOTEL = aereo.LocalizadorAereo;
                        // Item1 and Item2 are per-passenger profit amounts; below, Item1 pairs
                        // with converted values and Item2 with listing-currency values.
                        var objlucroEmissivo = CalculaLucroDaTaxa(reserva, aereo, objVendaAereo);
                        var adicionalLucro = 0;

                        // On SELLENO the added profit is the computed tax profit per passenger;
                        // elsewhere it is the over. For example, over 30 with 2 passengers gives
                        // 60.
                        objVendaAereo.NADICLUCROMO = Servidor == "SELLENO" ? objlucroEmissivo.Item1 * objVendaAereo.NPAX : (pax.ValorOver > 0 ? Convert.ToDecimal(pax.ValorOver) * objVendaAereo.NPAX : 0);
                        objVendaAereo.NADICLUCRO = objVendaAereo.NFORMALANCAMENTO == 0 ? Math.Round(funcoes.calculacambio(dados1[0]["operador"], objVendaAereo.NADICLUCROMO, cambio, 3), 2) : objVendaAereo.NADICLUCROMO;
                        // The fee is charged per passenger; for example, fee 50 and 2 passengers
                        // give 100.
                        objVendaAereo.NADICDESPESAMO = pax.ValorFee > 0 ? Convert.ToDecimal(pax.ValorFee) * qtdpax : 0;
                        objVendaAereo.NADICDESPESA = objVendaAereo.NFORMALANCAMENTO == 0 ? Math.Round(funcoes.calculacambio(dados1[0]["operador"], objVendaAereo.NADICDESPESAMO, cambio, 3), 2) : objVendaAereo.NADICDESPESAMO;

                        // With no tax profit and no markup-fee payment, any added profit or fee is
                        // turned into a per-passenger profit instead, unless
                        // flDesconsiderarRepasseAdicionais is set. For example, 60 plus 100 over 2
                        // passengers gives 80.
                        if (objlucroEmissivo.Item1 == 0 && reserva.PagoComTaxaMkp == false)
                        {
                            if ((objVendaAereo.NADICLUCROMO > 0 || pax.ValorFee > 0))
                            {
                                if (!flDesconsiderarRepasseAdicionais)
                                {
                                    objlucroEmissivo.Item1 = Math.Round((objVendaAereo.NADICLUCRO + objVendaAereo.NADICDESPESA) / qtdpax, 2);
                                    objlucroEmissivo.Item2 = Math.Round((objVendaAereo.NADICLUCROMO + objVendaAereo.NADICDESPESAMO) / qtdpax, 2);
                                }
                            }
                        }
                        
                        objVendaAereo.NPERIRRF = 0;
                        objVendaAereo.NVALORIRRF = 0;
                        objVendaAereo.NVALORIRRFMO = 0;
                        // Per-passenger fare, DU and boarding tax are multiplied by qtdpax, then
                        // total bonus, expense and profit are added. For example, (950 + 0 + 60) ×
                        // 2 + 0 + 100 + 60 = 2180.
                        var totalItem = Math.Round((objVendaAereo.NTARIFA + objVendaAereo.NTAXADU + objVendaAereo.NTAXAEMBARQUE) * qtdpax, 2) + objVendaAereo.NADICBONUS + objVendaAereo.NADICDESPESA + objVendaAereo.NADICLUCRO;
                        var totalItemMO = Math.Round((objVendaAereo.NTARIFAMO + objVendaAereo.NTAXADUMO + objVendaAereo.NTAXAEMBARQUEMO) * qtdpax, 2) + objVendaAereo.NADICBONUSMO + objVendaAereo.NADICDESPESAMO + objVendaAereo.NADICLUCROMO;
                        decimal PagoFornecedoraux = new decimal(0.00);
                        decimal pagoOutrosaux = new decimal(0.00);
                        decimal valorAdicionais = objVendaAereo.NTAXADUMO + objVendaAereo.NTAXAEMBARQUEMO + objVendaAereo.NADICBONUSMO + objVendaAereo.NADICDESPESA + objVendaAereo.NADICLUCRO;
                        var descontoItem = CalcularDescontoPorItem(precoTaxa + objVendaAereo.NVALORIRRF, valorAdicionais, out decimal valorAdicionalRet);
                        // Only when operadora is 0 and both the booking total and direct supplier
                        // payment are positive. The item's share of the booking total is applied
                        // to the direct payment. For example, 2180 of 4360 at factor 1 is 50.00%,
                        // so 1000 direct gives 500, leaving 1680 for others.
                        if (operadora == 0)
                        {
                            if (reserva.ValorTotal > 0)
                            {
                                if (pagamentoDiretoFornecedor > 0)
                                {
                                    var percentualAux = Math.Round(((totalItem * descontoPromocional + objVendaAereo.NPERIRRF) * 100) / Convert.ToDecimal(reserva.ValorTotal), 2);
                                    PagoFornecedoraux = Math.Round(pagamentoDiretoFornecedor * percentualAux / 100, 2);
                                    pagoOutrosaux = Math.Round(totalItem - PagoFornecedoraux, 2);
                                }
                            }
                        }

                        // The payment discount adds to the item discount. The sum goes back to
                        // listing currency with operadorInverso, and the per-passenger value is
                        // stored unchanged in both currency fields.
                        var descontoDoPagamento = CalcularDescontoPagamento(reserva, totalItem);
                        descontoItem = descontoItem + descontoDoPagamento;
                        var valorDescontoMO = Math.Round(funcoes.calculacambio(dados1[0]["operadorInverso"], descontoItem, cambio, 3), 2);
                        var PercentualDesconto = CalcularPercentualDesconto(descontoItem, totalItem);
                        var valorItemDesconto = Convert.ToDecimal(Math.Round(descontoItem / qtdpax, 2));
                        objVendaAereo.NTOTALDESCONTOMO = valorDescontoMO;
                        objVendaAereo.NTOTALDESCONTO = descontoItem;
                        objVendaAereo.NVALORDESCONTOMO = valorItemDesconto;
                        objVendaAereo.NVALORDESCONTO = valorItemDesconto;
                        objVendaAereo.NPERDESCONTO = PercentualDesconto;
                        objVendaAereo.NTOTALNETMO = valorTaxaTotal;
                        objVendaAereo.NTOTALNET = valorConvertido;
                        objVendaAereo.NFORMAPAGAMENTO = 1;
                        objVendaAereo.NPERPROMOTOR = PercentualPromotor;
                        objVendaAereo.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                        // The promoter gets a percentage of the fare in each currency; for
                        // example, 2% of 1000 gives 20.
                        objVendaAereo.NCOMISSAOPROMOTORMO = Math.Round(objVendaAereo.NTARIFAMO * objVendaAereo.NPERPROMOTOR / 100, 2);
                        objVendaAereo.NCOMISSAOPROMOTOR = Math.Round(objVendaAereo.NTARIFA * objVendaAereo.NPERPROMOTOR / 100, 2);
                        objVendaAereo.NADICEXTRAS = operadora == 1 ? CalcularValorTermometro(reserva, totalItem) : 0;

                        // NNOITES is 1 for flights, so this is the boarding-tax cushion per
                        // passenger times qtdpax.
                        var taxaembarqueTotalMO = Convert.ToDecimal(pax.ColchaoTaxa) * qtdpax * objVendaAereo.NNOITES;
                        // Final value of NADICEXTRAS. For operadora 1 it is the thermometer value
                        // when MarkupTermometro is on, else the converted cushion when
                        // MarkupTaxaEmbarque is on, else 0; other operators get 0.
                        objVendaAereo.NADICEXTRAS = operadora == 1 ? (MarkupTermometro ? CalcularValorTermometro(reserva, totalItem) : (MarkupTaxaEmbarque ? Math.Round(funcoes.calculacambio(operadorInverso, taxaembarqueTotalMO, cambio, 3), 2) : 0)) : 0;
                        objVendaAereo.NADICEXTRASMO = MarkupTaxaEmbarque ? taxaembarqueTotalMO : Math.Round(funcoes.calculacambio(operadorInverso, objVendaAereo.NADICEXTRAS, cambio, 3), 2);
                        // 12% of the extras is counted as profit; for example, 100 gives 12.
                        objVendaAereo.NADICEXTRASLUCROMO = Math.Round(objVendaAereo.NADICEXTRASMO * Convert.ToDecimal(12) / 100, 2);
                        objVendaAereo.NADICEXTRASLUCRO = Math.Round(objVendaAereo.NADICEXTRAS * Convert.ToDecimal(12) / 100, 2);
                        // The per-passenger RAV is extras less their profit, over qtdpax. For
                        // example, (100 − 12) / 2 = 44; the same value fills both currencies.
                        objVendaAereo.NRAVMO = Math.Round(objVendaAereo.NADICEXTRASMO > 0 ? (objVendaAereo.NADICEXTRAS - objVendaAereo.NADICEXTRASLUCRO) / qtdpax : 0, 2);
                        objVendaAereo.NRAV = objVendaAereo.NRAVMO;
                        // The pass-on base is fare plus fee plus the per-passenger share of tax
                        // profit, in each currency.
                        objVendaAereo.NBASEREPASSEMO = Math.Round(objVendaAereo.NTARIFAMO + valorFee + (objlucroEmissivo.Item2 / qtdpax), 2);
                        objVendaAereo.NBASEREPASSE = Math.Round(objVendaAereo.NTARIFA + valorTfeccoversão + (objlucroEmissivo.Item1 / qtdpax), 2);
                        // The commission percentage is normal commission over fare; the fare > 0
                        // guard avoids dividing by zero.
                        objVendaAereo.NPERCOMISSAO = objVendaAereo.NTARIFA > 0 ? ((objVendaAereo.NCOMISSAONORMAL * 100) / objVendaAereo.NTARIFA) : 0;
                        objVendaAereo.NPERCOMISSAOREPASSE = objVendaAereo.NTARIFA > 0 ? comissao : 0;
                        // Item total after discount, plus extras; adicionalLucro is 0 here.
                        objVendaAereo.NTOTALITEM = totalItem - descontoItem + adicionalLucro + objVendaAereo.NADICEXTRAS;
                        objVendaAereo.NTOTALITEMMO = Math.Round(funcoes.calculacambio(dados1[0]["operadorInverso"], objVendaAereo.NTOTALITEM, cambio, 3), 2);
                        // operadora 1 puts the whole total in both direct and other payments;
                        // others use the proportional split computed above, which stays 0 when its
                        // conditions fail.
                        objVendaAereo.NPAGODIRETO = operadora == 1 ? objVendaAereo.NTOTALITEM : PagoFornecedoraux;
                        objVendaAereo.NPAGODIRETOMO = objVendaAereo.NTOTALITEMMO;
                        objVendaAereo.NPAGOOUTROS = operadora == 1 ? objVendaAereo.NTOTALITEM : pagoOutrosaux;
                        objVendaAereo.NPAGOOUTROSMO = operadora == 1 ? objVendaAereo.NTOTALITEMMO : pagoOutrosaux;
                        // Pass-on commission is comissao percent of the base, and the
                        // per-passenger RAV is added on top.
                        var comissaoRepasseTarifa = operadora == 1 ? Convert.ToDecimal(Math.Round((objVendaAereo.NBASEREPASSE * comissao) / 100, 2)) : 0;
                        var comissaoRepasseTarifaMO = operadora == 1 ? Convert.ToDecimal(Math.Round((objVendaAereo.NBASEREPASSEMO * comissao) / 100, 2)) : 0;
                        objVendaAereo.NCOMISSAOREPASSEMO = comissaoRepasseTarifaMO + objVendaAereo.NRAVMO;
                        objVendaAereo.NCOMISSAOREPASSE = comissaoRepasseTarifa + objVendaAereo.NRAV;
                        objVendaAereo.NCOMISSAONORMALREPASSEMO = comissaoRepasseTarifaMO;
                        objVendaAereo.NCOMISSAONORMALREPASSE = comissaoRepasseTarifa;
                        // The sale profit is company commission minus pass-on commission, plus the
                        // per-passenger share of the extras' profit.
                        objVendaAereo.NLUCROVENDAMO = (objVendaAereo.NCOMISSAOEMPRESAMO - comissaoRepasseTarifaMO) + Math.Round((objVendaAereo.NADICEXTRASLUCROMO / qtdpax), 2);
                        objVendaAereo.NLUCROVENDA = (objVendaAereo.NCOMISSAOEMPRESA - comissaoRepasseTarifa) + Math.Round((objVendaAereo.NADICEXTRASLUCRO / qtdpax), 2);
                        // The client net is the item total plus extras, minus total pass-on for
                        // all passengers.
                        objVendaAereo.NETCLIENTEMO = Math.Round(precoTaxa + objVendaAereo.NADICEXTRASMO - (objVendaAereo.NCOMISSAOREPASSEMO * qtdpax), 2);
                        objVendaAereo.NETCLIENTE = Math.Round(totalItem + objVendaAereo.NADICEXTRAS - (objVendaAereo.NCOMISSAOREPASSE * qtdpax), 2);
                        objVendaAereo.NTOTALREPASSE = objVendaAereo.NCOMISSAOREPASSE * qtdpax;
                        objVendaAereo.NTOTALREPASSEMO = objVendaAereo.NCOMISSAOREPASSEMO * qtdpax;
                        // COB amounts are filled only for operadora 1, converted with the
                        // supplier-currency operator returned earlier.
                        objVendaAereo.NPAGODIRETOCOB = operadora == 1 ? 0 : PagoFornecedoraux;
                        objVendaAereo.NTARIFACOB = operadora == 1 ? funcoes.calculacambio(fornecedorComMoeda, objVendaAereo.NTARIFA, cambio, 3) : 0;
                        objVendaAereo.NTARIFANETCOB = operadora == 1 ? funcoes.calculacambio(fornecedorComMoeda, objVendaAereo.NTARIFANET, cambio, 3) : 0;
                        objVendaAereo.NTAXAEMBARQUECOB = operadora == 1 ? funcoes.calculacambio(fornecedorComMoeda, objVendaAereo.NTAXAEMBARQUE, cambio, 3) : 0;
                        objVendaAereo.NCOMISSAONORMALCOB = operadora == 1 ? funcoes.calculacambio(fornecedorComMoeda, objVendaAereo.NCOMISSAOEMPRESA, cambio, 3) : 0;
                        objVendaAereo.NCOMISSAOEMPRESACOB = operadora == 1 ? funcoes.calculacambio(fornecedorComMoeda, objVendaAereo.NCOMISSAOEMPRESA, cambio, 3) : 0;
                        // The net COB uses the listing-currency net when converting and the
                        // converted net otherwise.
                        objVendaAereo.NTOTALNETCOB = operadora == 1 ? (objVendaAereo.NFORMALANCAMENTO == 0 ? objVendaAereo.NTOTALNETMO : objVendaAereo.NTOTALNET) : 0;
                        objVendaAereo.NTAXADUCOB = 0;
                        objVendaAereo.NSEGUROSCOB = 0;
                        objVendaAereo.NOUTRASTAXASCOB = 0;
                        objVendaAereo.NCOMISSAOOVERCOB = 0;
                        objVendaAereo.NTAXACCCFCOB = 0;

                        ListaDeAereos.Add(objVendaAereo);
                        // Passengers are registered against the line just added, with the group
                        // size and the real passenger type.
                        AdicionarPax(reserva, objVendaAereo, ref ListaDePaxsAereo, 0, ref seqpax, false, true, objVendaAereo.NPAX, pax.TipoPaxDesc, aereo, true);
                        objVendaAereo = new VendaItensEmissivo();
                    }
                }
            }
        }

        private static List<VendaItensEmissivo> PacoteAereo(ReservaCompreFacil reserva, PacoteReserva pacote, VendasEmissivo venda, ref int sequenciaItens)
        {
            var ListaDeAereos = new List<VendaItensEmissivo>();
            var objsVend = new VendaItensEmissivo();
            return ListaDeAereos;
        }

        #endregion
        
    }
}
