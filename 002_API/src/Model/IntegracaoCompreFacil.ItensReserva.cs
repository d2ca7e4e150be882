/*
 * Turns the portal's booked products (hotel rooms, flight fare lines, services, offline products,
 * insurance, car rentals, circuits and tickets) into back office sale items and attaches their
 * travellers. Each loader skips products whose status is not importable and maps each product to a
 * DadosItem. It then calls MontarItemVenda, which looks up the supplier and currency and computes
 * every tariff, commission, discount, pass-on and billing value. The item counter sequenciaItens
 * and the commission rate comissao are passed by ref through all loaders, so items are numbered in
 * call order and a commission found for one item carries over to the next. MontarItemVenda also
 * reads static settings of the class, such as converterMoeda, pagamentoDiretoFornecedor,
 * descontoPromocional and the promoter values. The same class records PIX payments and checks
 * whether a booking was already imported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using Seguranca;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        #region [ Códigos do portal ]
        /// <summary>Status of a contract signature (Assinatura.Status) as the portal sends it.</summary>
        public static class ContratoStatus
        {
            public const int Pendente = 0;
            public const int Confirmado = 1;
            public const int Cancelado = 2;
        }

        /// <summary>Who signs a contract (Assinatura.TipoPessoaAssinatrua) as the portal sends it.</summary>
        public static class TipoAssinaturaCompreFacil
        {
            public const int CLIENTE = 0;
            public const int AGENCIA = 1;
        }
        #endregion

        #region [ Itens da reserva ]
        /// <summary>
        /// What one sale item is built from: dates, texts, the supplier key and the kind of default
        /// service it falls back to, the currency and the prices per passenger (listing, closing,
        /// net, taxes, expenses and profit in the item's currency; Cambio the item's exchange rate).
        /// </summary>
        private class DadosItem
        {
            public DateTime Checkin { get; set; }
            public DateTime Checkout { get; set; }
            public string Descricao1 { get; set; }
            public string Descricao2 { get; set; }
            public string Origem { get; set; }
            public string Destino { get; set; }
            public string Localizador { get; set; }
            public string TipoApartamento { get; set; }
            public string Regime { get; set; }
            public string OrdemCompra { get; set; }
            public string ChaveFornecedor { get; set; }
            public string ServicoPadrao { get; set; }
            public bool Internacional { get; set; }
            public string MoedaNome { get; set; }
            public string MoedaSigla { get; set; }
            /// <summary>
            /// Used only for a foreign currency with converterMoeda on; a value of 0 or less is
            /// treated as a rate of 1.
            /// </summary>
            public decimal Cambio { get; set; }
            public decimal TarifaListagem { get; set; }
            public decimal TarifaFechamento { get; set; }
            /// <summary>
            /// When above 0 this is taken as the item's tariff directly, with no conversion;
            /// otherwise the listing tariff is used and converted.
            /// </summary>
            public decimal TarifaNet { get; set; }
            public decimal Taxas { get; set; }
            public decimal Despesa { get; set; }
            public decimal Lucro { get; set; }
            /// <summary>
            /// Both default to 1 and MontarItemVenda also treats 0 or less as 1, so loaders that
            /// set neither (flights, plain services) get one passenger and one night.
            /// </summary>
            public int Pax { get; set; } = 1;
            public int Noites { get; set; } = 1;
            /// <summary>
            /// Also the label in error messages; fare lines of type "INF" are the only ones allowed
            /// to have a zero tariff.
            /// </summary>
            public string Tipo { get; set; }
        }

        /// <summary>Items are imported while the portal has them booked, confirmed or issued.</summary>
        private static bool Importavel(string statusDesc)
        {
            // A null status becomes empty and is rejected; ToUpper makes the check
            // case-insensitive, so "Emitido" passes as well.
            string status = (statusDesc ?? "").ToUpper();
            return status == "RESERVADO" || status == "CONFIRMADO" || status == "EMITIDO";
        }

        /// <summary>Nights between two dates, at least 1.</summary>
        private static int Noites(DateTime checkin, DateTime checkout)
        {
            // Only whole calendar days count, because the time of day is dropped: a check-in on
            // the 10th at 23:00 and a checkout on the 12th at 08:00 give 2. A same-day or reversed
            // pair gives 0 or less and is returned as 1.
            int noites = (checkout.Date - checkin.Date).Days;
            return noites > 0 ? noites : 1;
        }

        /// <summary>A value of a dictionary as int, 0 when the key is missing.</summary>
        private static int ValorInt(Dictionary<string, object> dados, string chave)
        {
            // A missing key or a null value gives 0; a value that is present but not numeric makes
            // Convert.ToInt32 throw.
            return dados != null && dados.ContainsKey(chave) && dados[chave] != null ? Convert.ToInt32(dados[chave]) : 0;
        }

        /// <summary>
        /// Builds one sale item from dados with the rules of CarregarDadosCasas: the supplier from
        /// the integrator table (else the default of its kind), the currency from the back office
        /// (converted with Cambio when it is not the default one and converterMoeda is on), the
        /// agency commission (comissao, replaced by the suggested pass-on when the agency has
        /// none), discounts, promoter, pass-on and billing values. Values are per passenger and
        /// the totals multiply them by dados.Pax.
        /// </summary>
        private static VendaItensEmissivo MontarItemVenda(ReservaCompreFacil reserva, VendasEmissivo venda, DadosItem dados, ref int sequenciaItens, ref decimal comissao, int operadora)
        {
            var item = new VendaItensEmissivo();
            // Every per-passenger value below is multiplied by this count for the totals, so a
            // fare line with 3 travellers yields one item with NPAX 3 rather than three items.
            int qtd = dados.Pax > 0 ? dados.Pax : 1;

            // Post-increment: the item takes the current number and the caller's counter moves on,
            // so items across all loaders are numbered in the order they are built.
            item.IDSEQITENS = sequenciaItens++;
            item.DDATAIN = dados.Checkin;
            item.DDATAOUT = dados.Checkout;
            item.DSTIPOPAX = "ADT";
            item.NIMPORTADORVENDA = reserva.Id.ToString();
            // The booking's payment date is the emission date and also the base of the supplier
            // due date computed below.
            item.DDATAEMISSAOITEM = Convert.ToDateTime(reserva.DataPagamento);
            item.DSDESCRICAO1 = dados.Descricao1 ?? "";
            item.DSDESCRICAO2 = dados.Descricao2 ?? "";
            item.DSORIGEM = dados.Origem ?? "";
            item.DSDESTINOS = dados.Destino ?? "";
            item.DSDESTINOHOTEL = dados.Destino ?? "";
            item.DSTIPOAPARTAMENTO = dados.TipoApartamento ?? "";
            item.DSREGIME = dados.Regime ?? "";
            item.DSORDEMCOMPRA = dados.OrdemCompra ?? "";
            item.DSLOCALIZADORHOTEL = dados.Localizador ?? "";
            // Nights default to 1 so an item is never recorded with zero nights.
            item.NNOITES = dados.Noites > 0 ? dados.Noites : 1;

            #region [ Fornecedor ]
            Dictionary<string, object> fornecedor = new Dictionary<string, object>();
            // Flights leave ChaveFornecedor null and skip this block; PegarFornecedorAereo sets
            // their supplier afterwards, so for them fornecedor stays empty here and the billing
            // currency below defaults to 1.
            if (dados.ChaveFornecedor != null)
            {
                // The default service of the item's kind is passed to the integrator lookup when
                // ServicosPadroes has an entry for it; otherwise null is passed.
                var padrao = ServicosPadroes != null && dados.ServicoPadrao != null && ServicosPadroes.ContainsKey(dados.ServicoPadrao) ? ServicosPadroes[dados.ServicoPadrao] : null;
                fornecedor = Integrador.PegarDadoIntegrador(dados.ChaveFornecedor, padrao, true, item);
                // An empty result means the supplier key matched nothing in the integrator table,
                // and the booking is reported as a bad request.
                if (fornecedor.Count == 0)
                    Utils.OnException(reserva, $"#Fornecedor não cadastrado no integrador: {dados.ChaveFornecedor} ({dados.Tipo})", HttpStatusCode.BadRequest);
                item.IDFORNECEDOR = ValorInt(fornecedor, "Id");
                // The supplier row holds one service id for domestic and one for international
                // sales; the item's Internacional flag selects the key.
                item.IDSERVICO = ValorInt(fornecedor, dados.Internacional ? "InterNacional" : "Nacional");
                // When the integrator row has no name, the raw supplier key from the portal is
                // shown as the provider name.
                item.DSNOMEPRESTADOR = fornecedor.ContainsKey("Nome") ? Convert.ToString(fornecedor["Nome"]) : dados.ChaveFornecedor;
            }
            // The supplier's due date, by the terms of the supplier and the sale's unit, as the
            // other imports date their items.
            item.DVENCIMENTOFORNECEDOR = cVendasEmissivo.calculaDataVencimento(null, venda.idEmpresa, item.DDATAEMISSAOITEM, item.IDFORNECEDOR, 0);
            #endregion

            #region [ Moeda ]
            List<Dictionary<string, string>> moedaREAL;
            Dictionary<string, object> moedaCalculo;
            using (cMoeda objmoeda = new cMoeda())
            {
                // Currency id 1 is the back office default currency; its sigla is compared with
                // the item's currency to decide whether the item is foreign.
                moedaREAL = objmoeda.BuscarMoedaPorId(1);
                // The item currency is found by its name, stripped of special characters, and its
                // sigla.
                moedaCalculo = objmoeda.BuscarMoedaPorTipo(funcoes.RemoveCaracterEspeciais(dados.MoedaNome, true, true, true), dados.MoedaSigla, false);
            }
            if (moedaCalculo == null || moedaCalculo.Count == 0)
                Utils.OnException(reserva, $"#Moeda não casdastrada Moeda: {dados.MoedaNome} - Sigla: {dados.MoedaSigla}", HttpStatusCode.BadRequest);

            // The operator drives conversion into the default currency and the inverse operator
            // drives conversion back into the item currency; both come from the currency record.
            string operador = Convert.ToString(moedaCalculo["operador"]);
            string operadorInverso = Convert.ToString(moedaCalculo["operadorInverso"]);
            // When the default currency is not found, the item is treated as being in the default
            // currency.
            bool estrangeira = moedaREAL.Count > 0 && Convert.ToString(moedaCalculo["sigla"]) != moedaREAL[0]["sigla"];
            #endregion

            // Without an agency commission the suggested pass-on percentage of this supplier and
            // service replaces comissao (by ref, so it stays for the following items).
            if (reserva.Agencia.Comissao == 0)
            {
                // The suggestion is looked up by this item's supplier, service, the sale's unit
                // and client, so it needs IDFORNECEDOR and IDSERVICO set above. A zero or missing
                // suggestion leaves comissao as the previous item left it.
                cPerRepasse objPerRepasse = new cPerRepasse();
                DataTable sugestao = objPerRepasse.getSugestaoPercentualComissaoRepasse(objPerRepasse.trasacao, item.IDFORNECEDOR.ToString(), item.IDSERVICO.ToString(), venda.idEmpresa.ToString(), venda.idCliente.ToString());
                if (sugestao.Rows.Count > 0 && Convert.ToDecimal(sugestao.Rows[0]["PerRepasse"]) != 0)
                    comissao = Convert.ToDecimal(sugestao.Rows[0]["PerRepasse"]);
                objPerRepasse.fechaConexao();
            }

            #region [ Valores ]
            decimal cambio = 1;
            decimal tarifaMO = dados.TarifaListagem;
            decimal tarifaNetMO = dados.TarifaNet;
            decimal taxasMO = dados.Taxas;
            // MO values stay in the item's currency. The non-MO values start equal and are
            // converted below only for a foreign currency.
            decimal tarifa = dados.TarifaFechamento > 0 ? dados.TarifaFechamento : tarifaMO;
            decimal tarifaNet = tarifaNetMO;
            decimal taxas = taxasMO;

            // Zero passes only for "INF"; offline and flight infant lines commonly carry no fare.
            if ((tarifaMO == 0 || tarifaNetMO == 0) && dados.Tipo != "INF")
                Utils.OnException(reserva, $"# {dados.Tipo} Sem valor de Tarifas: Tarifa = {tarifaMO} - Tarifa Net: {tarifaNetMO}", HttpStatusCode.BadRequest);

            if (estrangeira && converterMoeda)
            {
                // The closing fare is not converted when the portal gave one, because it is
                // already the agreed value; only listing-based tariffs, net and taxes go through
                // the rate.
                cambio = dados.Cambio > 0 ? dados.Cambio : 1;
                if (dados.TarifaFechamento <= 0)
                    tarifa = Math.Round(funcoes.calculacambio(operador, tarifaMO, cambio, 3), 2);
                tarifaNet = Math.Round(funcoes.calculacambio(operador, tarifaNetMO, cambio, 3), 2);
                taxas = Math.Round(funcoes.calculacambio(operador, taxasMO, cambio, 3), 2);
            }

            // 0 marks a foreign-currency item and 1 a default-currency one; NTOTALNETCOB and
            // CalculaLucroDaTaxa branch on this flag.
            item.NFORMALANCAMENTO = estrangeira ? 0 : 1;
            item.NCAMBIOCLIENTE = item.NCAMBIOFORNECEDOR = cambio;
            item.IDMOEDA = Convert.ToInt32(moedaCalculo["id"]);
            item.DSTAXABRL = "S";
            item.NFORMAPAGAMENTO = 1;
            item.NPAX = qtd;
            item.NQUANTIDADE = qtd;
            item.NTARIFAMO = tarifaMO;
            item.NTARIFA = tarifa;
            item.NTARIFANETMO = tarifaNetMO;
            item.NTARIFANET = tarifaNet;
            item.NTAXADUMO = 0;
            item.NTAXADU = 0;
            item.NTAXAEMBARQUEMO = taxasMO;
            item.NTAXAEMBARQUE = taxas;
            item.NADICBONUSMO = 0;
            item.NADICBONUS = 0;
            // Expense and profit come per passenger and are stored as item totals. For example
            // Despesa 10 with 2 passengers gives NADICDESPESAMO 20, converted below when the
            // currency is foreign.
            item.NADICDESPESAMO = dados.Despesa * qtd;
            item.NADICDESPESA = estrangeira ? Math.Round(funcoes.calculacambio(operador, item.NADICDESPESAMO, cambio, 3), 2) : item.NADICDESPESAMO;
            item.NADICLUCROMO = dados.Lucro * qtd;
            item.NADICLUCRO = estrangeira ? Math.Round(funcoes.calculacambio(operador, item.NADICLUCROMO, cambio, 3), 2) : item.NADICLUCROMO;
            item.NCOMISSAOOVERMO = 0;
            item.NCOMISSAOOVER = 0;

            // Manual commission (operadora 1): the closing fare minus the net fare.
            decimal comissaoTarifa = operadora == 1 ? item.NTARIFA - item.NTARIFANET : 0;
            // For operadora 1 and a closing fare 500 with a net 400, the normal and company
            // commission is 100. Other operadoras record no commission here.
            decimal comissaoTarifaMO = operadora == 1 ? item.NTARIFAMO - item.NTARIFANETMO : 0;
            // The commission base is the per-passenger tariff, not the item total.
            item.NBASECOMISSAO = tarifa;
            item.NBASECOMISSAOMO = tarifaMO;
            item.NCOMISSAONORMALMO = comissaoTarifaMO;
            item.NCOMISSAONORMAL = comissaoTarifa;
            item.NCOMISSAOEMPRESAMO = comissaoTarifaMO;
            item.NCOMISSAOEMPRESA = comissaoTarifa;
            item.NPERIRRF = 0;
            item.NVALORIRRF = 0;
            item.NVALORIRRFMO = 0;

            // Tariff and taxes are per passenger and multiplied by qtd, while the additionals are
            // already totals. With tariff 500, taxes 50, qtd 2 and expense 20, totalItem is 1120.
            decimal totalItem = Math.Round((item.NTARIFA + item.NTAXADU + item.NTAXAEMBARQUE) * qtd, 2) + item.NADICBONUS + item.NADICDESPESA + item.NADICLUCRO;
            // The MO taxes and additionals are summed in the item's currency and handed to the
            // discount calculation together with the listing total.
            decimal totalTaxas = item.NTAXADUMO + item.NTAXAEMBARQUEMO + item.NADICBONUSMO + item.NADICDESPESAMO + item.NADICLUCROMO;
            // The discount is based on the listing total in the item's currency plus IRRF, which
            // is 0 here.
            decimal desconto = CalcularDescontoPorItem(tarifaMO * qtd + item.NVALORIRRF, totalTaxas, out decimal percentualDescontoItem);

            // Direct payments to the supplier are split by this item's share of the booking total.
            decimal pagamentoDireto = 0, pagamentoOutros = 0;
            if (operadora == 0 && reserva.ValorTotal > 0 && pagamentoDiretoFornecedor > 0)
            {
                // The item's share is a percentage of the booking total rounded to 2 places. With
                // totalItem 1120, descontoPromocional at 1 and ValorTotal 2240 it is 50.00, so a
                // direct payment of 800 gives pagamentoDireto 400 and pagamentoOutros 720. Only
                // payments already added to pagamentoDiretoFornecedor, as Pix does, count at this
                // point.
                decimal percentual = Math.Round(((totalItem * descontoPromocional + item.NPERIRRF) * 100) / Convert.ToDecimal(reserva.ValorTotal), 2);
                pagamentoDireto = Math.Round(pagamentoDiretoFornecedor * percentual / 100, 2);
                pagamentoOutros = Math.Round(totalItem - pagamentoDireto, 2);
            }

            // The payment-method discount is added on top of the per-item discount, so desconto is
            // the item's whole discount in default-currency terms.
            desconto += CalcularDescontoPagamento(reserva, totalItem);
            item.NTOTALDESCONTOMO = Math.Round(funcoes.calculacambio(operadorInverso, desconto, cambio, 3), 2);
            item.NTOTALDESCONTO = desconto;
            // The per-passenger discount is the total divided by qtd and rounded, so 100.01 over 2
            // passengers gives 50.01.
            item.NVALORDESCONTOMO = Math.Round(desconto / qtd, 2);
            item.NVALORDESCONTO = item.NVALORDESCONTOMO;
            item.NPERDESCONTO = CalcularPercentualDesconto(desconto, totalItem);
            item.NTOTALNETMO = tarifaNetMO * qtd;
            item.NTOTALNET = tarifaNet * qtd;

            item.NPERPROMOTOR = PercentualPromotor;
            item.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
            // Promoter commission is a percentage of the per-passenger tariff. For example 5% of
            // 500 gives 25.00.
            item.NCOMISSAOPROMOTORMO = Math.Round(item.NTARIFAMO * item.NPERPROMOTOR / 100, 2);
            item.NCOMISSAOPROMOTOR = Math.Round(item.NTARIFA * item.NPERPROMOTOR / 100, 2);

            // Extras come from the markup setting only for operadora 1 and are computed on the
            // item total.
            item.NADICEXTRAS = operadora == 1 && MarkupTermometro ? CalcularValorTermometro(reserva, totalItem) : 0;
            item.NADICEXTRASMO = Math.Round(funcoes.calculacambio(operadorInverso, item.NADICEXTRAS, cambio, 3), 2);
            // 12% of the extras is profit.
            item.NADICEXTRASLUCROMO = Math.Round(item.NADICEXTRASMO * 12 / 100, 2);
            item.NADICEXTRASLUCRO = Math.Round(item.NADICEXTRAS * 12 / 100, 2);
            // For example extras 200 give a profit of 24. With 2 passengers the RAV is (200 − 24)
            // / 2 = 88. The value is taken from the default-currency extras and is 0 when there
            // are none.
            item.NRAVMO = Math.Round(item.NADICEXTRASMO > 0 ? (item.NADICEXTRAS - item.NADICEXTRASLUCRO) / qtd : 0, 2);
            item.NRAV = item.NRAVMO;

            item.NBASEREPASSEMO = Math.Round(item.NTARIFAMO, 2);
            item.NBASEREPASSE = Math.Round(item.NTARIFA, 2);
            // The commission percentage is the per-passenger commission over the tariff: 100 on
            // 500 gives 20. A zero tariff gives 0 and avoids a division by zero.
            item.NPERCOMISSAO = item.NTARIFA > 0 ? item.NCOMISSAONORMAL * 100 / item.NTARIFA : 0;
            // The pass-on percentage recorded is the current comissao, which may be the suggestion
            // found for this or an earlier item.
            item.NPERCOMISSAOREPASSE = item.NTARIFA > 0 ? comissao : 0;

            // The item total is the gross total minus the discount plus the extras: 1120 − 100 + 0
            // gives 1020.
            item.NTOTALITEM = totalItem - desconto + item.NADICEXTRAS;
            item.NTOTALITEMMO = Math.Round(funcoes.calculacambio(operadorInverso, item.NTOTALITEM, cambio, 3), 2);
            // For operadora 1 the whole total counts as paid both directly and to others.
            // Otherwise the split computed from pagamentoDiretoFornecedor is used, and it stays 0
            // when there were no direct payments.
            item.NPAGODIRETO = operadora == 1 ? item.NTOTALITEM : pagamentoDireto;
            item.NPAGODIRETOMO = item.NTOTALITEMMO;
            item.NPAGOOUTROS = operadora == 1 ? item.NTOTALITEM : pagamentoOutros;
            item.NPAGOOUTROSMO = operadora == 1 ? item.NTOTALITEMMO : pagamentoOutros;

            // Agency pass-on (operadora 1) on the pass-on base, plus the RAV.
            decimal repasse = operadora == 1 ? Math.Round(item.NBASEREPASSE * comissao / 100, 2) : 0;
            // The pass-on is comissao percent of the per-passenger base. With 500 and 10% it is
            // 50, to which the RAV is added for the totals below.
            decimal repasseMO = operadora == 1 ? Math.Round(item.NBASEREPASSEMO * comissao / 100, 2) : 0;
            item.NCOMISSAOREPASSEMO = repasseMO + item.NRAVMO;
            item.NCOMISSAOREPASSE = repasse + item.NRAV;
            item.NCOMISSAONORMALREPASSEMO = repasseMO;
            item.NCOMISSAONORMALREPASSE = repasse;
            // The sale profit per passenger is the company commission minus the pass-on plus the
            // per-passenger share of the extras profit. With 100 − 50 and no extras it is 50.
            item.NLUCROVENDAMO = item.NCOMISSAOEMPRESAMO - repasseMO + Math.Round(item.NADICEXTRASLUCROMO / qtd, 2);
            item.NLUCROVENDA = item.NCOMISSAOEMPRESA - repasse + Math.Round(item.NADICEXTRASLUCRO / qtd, 2);
            item.NETCLIENTEMO = Math.Round(tarifaMO * qtd + item.NADICEXTRASMO - item.NCOMISSAOREPASSEMO * qtd, 2);
            // The client's net is the item total plus extras minus the per-passenger pass-on times
            // qtd. With 1120, no extras and a pass-on of 50 for 2 passengers it is 1020.
            item.NETCLIENTE = Math.Round(totalItem + item.NADICEXTRAS - item.NCOMISSAOREPASSE * qtd, 2);
            item.NTOTALREPASSE = item.NCOMISSAOREPASSE * qtd;
            item.NTOTALREPASSEMO = item.NCOMISSAOREPASSEMO * qtd;

            // Billing values (operadora 1) in the supplier's billing currency: as they are in the
            // default currency, else taken back to the item's currency.
            int moedaCobranca = fornecedor.ContainsKey("MoedaCobranca") ? ValorInt(fornecedor, "MoedaCobranca") : 1;
            // For operadoras other than 1 every billing value is 0. Billing currency 1 or lower
            // keeps the default-currency value; any other takes it back with the inverse operator
            // and the item's rate.
            Func<decimal, decimal> cobranca = valor => operadora != 1 ? 0 : (moedaCobranca <= 1 ? valor : Math.Round(funcoes.calculacambio(operadorInverso, valor, cambio, 3), 2));
            item.IDMOEDACOB = moedaCobranca;
            item.NPAGODIRETOCOB = operadora == 1 ? 0 : pagamentoDireto;
            item.NTARIFACOB = cobranca(item.NTARIFA);
            item.NTARIFANETCOB = cobranca(item.NTARIFANET);
            item.NTAXAEMBARQUECOB = cobranca(item.NTAXAEMBARQUE);
            item.NCOMISSAONORMALCOB = cobranca(item.NCOMISSAOEMPRESA);
            item.NCOMISSAOEMPRESACOB = cobranca(item.NCOMISSAOEMPRESA);
            // The net total is billed in the item's currency when the item is foreign
            // (NFORMALANCAMENTO 0), else in the default one.
            item.NTOTALNETCOB = operadora == 1 ? (item.NFORMALANCAMENTO == 0 ? item.NTOTALNETMO : item.NTOTALNET) : 0;
            item.NTAXADUCOB = 0;
            item.NSEGUROSCOB = 0;
            item.NOUTRASTAXASCOB = 0;
            item.NCOMISSAOOVERCOB = 0;
            item.NTAXACCCFCOB = 0;
            #endregion

            return item;
        }

        /// <summary>
        /// One item per room of each booked hotel, with the travellers of that room (Pessoa.Quarto
        /// is the room's order in the hotel).
        /// </summary>
        private static List<VendaItensEmissivo> CarregarDadosHoteis(ReservaCompreFacil reserva, VendasEmissivo venda, ref int sequenciaItens, ref List<VendaPax> ListaDePaxs, ref decimal comissao, int operadora, Dictionary<string, object> consultor, ref decimal perextralucro)
        {
            var lista = new List<VendaItensEmissivo>();
            // A null product list is read as empty, so a booking without hotels yields an empty
            // list.
            foreach (Hotel hotel in reserva.Hoteis ?? new List<Hotel>())
            {
                if (!Importavel(hotel.StatusDesc))
                    continue;

                // The room order restarts at 1 for each hotel and is passed to AdicionarPax to
                // pick the travellers of that room.
                int quartoSequencia = 0;
                foreach (Quarto quarto in hotel.Quartos ?? new List<Quarto>())
                {
                    quartoSequencia++;
                    // A room without a net currency cannot be priced, since the currency lookup in
                    // MontarItemVenda needs its name and sigla.
                    if (quarto.MoedaNet == null)
                        Utils.OnException(reserva, "#Hotel sem Moeda: " + hotel.Nome, HttpStatusCode.BadRequest);

                    var dados = new DadosItem
                    {
                        Tipo = "HOTEL",
                        Checkin = hotel.Checkin,
                        Checkout = hotel.Checkout,
                        Noites = Noites(hotel.Checkin, hotel.Checkout),
                        Descricao1 = hotel.Nome,
                        Descricao2 = quarto.Descricao,
                        Destino = hotel.Cidade?.Nome,
                        TipoApartamento = quarto.Descricao,
                        Regime = quarto.DescricaoPensao,
                        Localizador = string.IsNullOrEmpty(quarto.Localizador) ? hotel.CodigoFornecedor : quarto.Localizador,
                        OrdemCompra = hotel.ReferenciaInterna,
                        ChaveFornecedor = hotel.Fornecedor ?? "",
                        ServicoPadrao = "Hotel",
                        Internacional = hotel.Internacional,
                        MoedaNome = quarto.MoedaNet.Nome,
                        MoedaSigla = quarto.MoedaNet.Sigla,
                        Cambio = Convert.ToDecimal(quarto.Taxa),
                        TarifaListagem = Convert.ToDecimal(quarto.ValorListagem),
                        TarifaFechamento = Convert.ToDecimal(quarto.ValorFechamento),
                        TarifaNet = Convert.ToDecimal(quarto.ValorNet),
                        Taxas = Convert.ToDecimal(quarto.Taxas?.Sum(t => t.TaxaValorListagem) ?? 0)
                    };

                    // Taxes are the sum of the room's listed tax values, 0 when the room has none;
                    // the room locator falls back to the hotel's supplier code.
                    var item = MontarItemVenda(reserva, venda, dados, ref sequenciaItens, ref comissao, operadora);
                    item.NADT = quarto.Adultos;
                    item.NCHD = quarto.Criancas;
                    lista.Add(item);
                    // The traveller count starts at 0 for each room, so each item counts only its
                    // own travellers.
                    int totalPax = 0;
                    AdicionarPax(reserva, item, ref ListaDePaxs, quartoSequencia, ref totalPax);
                }
            }
            return lista;
        }

        /// <summary>
        /// One item per fare line (passenger type) of each booked flight, with that many
        /// travellers of the type; the tickets go to BilheteAereo.
        /// </summary>
        private static List<VendaItensEmissivo> CarregarDadosAereos(ReservaCompreFacil reserva, VendasEmissivo venda, ref int sequenciaItens, ref List<VendaPax> ListaDePaxsAereo, ref decimal comissao, int operadora, ref decimal perextralucro)
        {
            var lista = new List<VendaItensEmissivo>();
            List<Dictionary<string, string>> moedaPadrao;
            using (cMoeda objMoeda = new cMoeda())
            {
                moedaPadrao = objMoeda.BuscarMoedaPorId(1);
            }

            foreach (Aereo aereo in reserva.Aereos ?? new List<Aereo>())
            {
                if (!Importavel(aereo.StatusDesc))
                    continue;
                if (aereo.MoedaListagem == null)
                    Utils.OnException(reserva, "#Aereo sem Moeda: " + aereo.LocalizadorAereo, HttpStatusCode.BadRequest);

                var seguimentos = aereo.Seguimentos ?? new List<Seguimento>();
                var primeiro = seguimentos.FirstOrDefault();
                var ultimo = seguimentos.LastOrDefault();
                // The ticket list is shared state and restarts for each flight, so the tickets
                // collected belong to that flight's fare lines.
                BilheteAereo = new List<string>();
                int totalPax = 0;

                foreach (PaxesTarifa pax in aereo.PaxesTarifa ?? new List<PaxesTarifa>())
                {
                    // Fare lines with no travellers produce no item.
                    if (pax.QtdPax <= 0)
                        continue;

                    // The fee is taken out of the listing tariff and carried as expense, and a
                    // positive over as profit. The rate is closing over listing: 550 over 100
                    // gives 5.50. With segments GRU–MIA and MIA–JFK the description reads "GRU /
                    // MIA / JFK" and the destination is the first arrival, MIA.
                    var dados = new DadosItem
                    {
                        Tipo = pax.TipoPaxDesc,
                        Checkin = primeiro != null ? primeiro.DataPartida : Convert.ToDateTime(reserva.DataPagamento),
                        Checkout = ultimo != null ? ultimo.DataChegada : Convert.ToDateTime(reserva.DataPagamento),
                        Descricao1 = primeiro != null ? string.Join(" / ", seguimentos.Select(s => s.AeroportoPartida).Concat(new[] { ultimo.AeroportoChegada })) : aereo.CiaValidadora,
                        Descricao2 = aereo.CiaValidadora,
                        Origem = primeiro?.AeroportoPartida,
                        Destino = primeiro?.AeroportoChegada,
                        Localizador = aereo.LocalizadorAereo,
                        OrdemCompra = aereo.ReferenciaInterna,
                        MoedaNome = aereo.MoedaListagem.Nome,
                        MoedaSigla = aereo.MoedaListagem.Sigla,
                        // The rate is the closing fare over the listed fare, as for package flights.
                        Cambio = pax.ValorTarifa > 0 && pax.ValorTarifaFechamento > 0 ? Math.Round(Convert.ToDecimal(pax.ValorTarifaFechamento / pax.ValorTarifa), 2) : 1,
                        TarifaListagem = Convert.ToDecimal(pax.ValorTarifa - pax.ValorFee),
                        TarifaNet = Convert.ToDecimal(pax.ValorTarifaNet),
                        Taxas = Convert.ToDecimal(pax.ValorTaxa + pax.ValorTaxaDU),
                        Despesa = Convert.ToDecimal(pax.ValorFee > 0 ? pax.ValorFee : 0),
                        Lucro = Convert.ToDecimal(pax.ValorOver > 0 ? pax.ValorOver : 0),
                        Pax = pax.QtdPax
                    };

                    // MontarItemVenda builds this item without a supplier; PegarFornecedorAereo
                    // sets it afterwards together with the billing currency.
                    var item = MontarItemVenda(reserva, venda, dados, ref sequenciaItens, ref comissao, operadora);
                    item.DSTIPOPAX = pax.TipoPaxDesc;
                    // The outbound airline is the marketing carrier of the first flight of the
                    // first segment, and the return airline is that of the last flight of the last
                    // segment.
                    item.DSCIAIN = primeiro?.Voos?.FirstOrDefault()?.CiaMarketing;
                    item.DSCIAOUT = ultimo?.Voos?.LastOrDefault()?.CiaMarketing;
                    // An empty dictionary is passed when the default currency is missing, and
                    // PegarFornecedorAereo then takes id 1 as the default.
                    PegarFornecedorAereo(venda, aereo, item, moedaPadrao.Count > 0 ? moedaPadrao[0] : new Dictionary<string, string>());
                    lista.Add(item);
                    // Travellers of this fare type are added up to NPAX, and the count accumulates
                    // across the fare lines of the same flight.
                    AdicionarPax(reserva, item, ref ListaDePaxsAereo, 0, ref totalPax, false, true, item.NPAX, pax.TipoPaxDesc, aereo);
                }
            }
            return lista;
        }

        /// <summary>One item per booked service, with all the booking's travellers.</summary>
        private static List<VendaItensEmissivo> CarregarDadosServicos(ReservaCompreFacil reserva, VendasEmissivo venda, ref int sequenciaItens, ref List<VendaPax> ListaDePaxs, ref decimal comissao, int operadora, Dictionary<string, object> consultor, ref decimal perextralucro, ParametrosManuais param)
        {
            var lista = new List<VendaItensEmissivo>();
            foreach (Servico servico in reserva.Servicos ?? new List<Servico>())
            {
                if (!Importavel(servico.StatusDesc))
                    continue;
                if (servico.MoedaNet == null)
                    Utils.OnException(reserva, "#Serviço sem Moeda: " + servico.Titulo, HttpStatusCode.BadRequest);

                // Services set no nights, so MontarItemVenda records 1.
                var dados = new DadosItem
                {
                    Tipo = "SERVICO",
                    Checkin = servico.De,
                    Checkout = servico.Ate,
                    Descricao1 = servico.Titulo,
                    Descricao2 = servico.Descricao,
                    Destino = servico.Cidade?.Nome,
                    Localizador = servico.Localizador,
                    OrdemCompra = servico.ReferenciaInterna,
                    ChaveFornecedor = servico.Fornecedor ?? "",
                    ServicoPadrao = "Servico",
                    MoedaNome = servico.MoedaNet.Nome,
                    MoedaSigla = servico.MoedaNet.Sigla,
                    Cambio = Convert.ToDecimal(servico.Taxa),
                    TarifaListagem = Convert.ToDecimal(servico.ValorListagem),
                    TarifaFechamento = Convert.ToDecimal(servico.ValorFechamento),
                    TarifaNet = Convert.ToDecimal(servico.ValorNet),
                    Taxas = Convert.ToDecimal(servico.ValorTaxa)
                };

                var item = MontarItemVenda(reserva, venda, dados, ref sequenciaItens, ref comissao, operadora);
                item.NADT = servico.Adt;
                item.NCHD = servico.Chd;
                lista.Add(item);
                int totalPax = 0;
                // Every traveller of the booking is attached to each service item.
                AdicionarPax(reserva, item, ref ListaDePaxs, 0, ref totalPax, true);
            }
            return lista;
        }

        /// <summary>
        /// Offline products: one item per passenger type (ADT, CHD, INF) with travellers, in the
        /// flight, hotel or service list after what its supplier supplies.
        /// </summary>
        private static void CarregarDadosOffline(ReservaCompreFacil reserva, VendasEmissivo venda, ref List<VendaItensEmissivo> ListaDeAereos, ref List<VendaItensEmissivo> ListaDeHoteis, ref List<VendaItensEmissivo> ListaDeServicos, ref int sequenciaItens, int operadora, ref decimal comissao, Dictionary<string, object> consultor, ref List<VendaPax> ListaDePaxsHoteis, ref List<VendaPax> ListaDePaxsServicos, ref List<VendaPax> ListaDePaxsAereo, ref decimal perextralucro)
        {
            foreach (OfflineProduto produto in reserva.OfflineProdutos ?? new List<OfflineProduto>())
            {
                if (produto.Deletado)
                    continue;
                if (produto.Moeda == null)
                    Utils.OnException(reserva, "#Produto offline sem Moeda: " + produto.Titulo, HttpStatusCode.BadRequest);

                // A product flagged both as flight and as hotel goes to flights, because hotel is
                // only checked when aereo is false.
                bool aereo = produto.OfflineProdutoFornecedor != null && produto.OfflineProdutoFornecedor.Aereo;
                bool hotel = !aereo && produto.OfflineProdutoFornecedor != null && produto.OfflineProdutoFornecedor.Hotel;
                // The supplier key is the product's own supplier, else the supplier's trade name,
                // else empty.
                string chave = !string.IsNullOrEmpty(produto.Fornecedor) ? produto.Fornecedor : produto.OfflineProdutoFornecedor?.NomeFantasia ?? "";
                int totalPax = 0;
                // The ticket list restarts only for flight products; hotel and service products
                // leave it as it was.
                if (aereo)
                    BilheteAereo = new List<string>();

                // Each passenger type with a quantity above 0 becomes its own item, so a product
                // with 2 adults and 1 child yields two items.
                var tipos = new[]
                {
                    new { Tipo = "ADT", Qtd = produto.QtdAdt, Venda = produto.ValorVendaAdt, Fechamento = produto.ValorFechamentoAdt, Net = produto.ValorNetAdt, Taxa = produto.ValorTaxaAdt },
                    new { Tipo = "CHD", Qtd = produto.QtdChd, Venda = produto.ValorVendaChd, Fechamento = produto.ValorFechamentoChd, Net = produto.ValorNetChd, Taxa = produto.ValorTaxaChd },
                    new { Tipo = "INF", Qtd = produto.QtdInf, Venda = produto.ValorVendaInf, Fechamento = produto.ValorFechamentoInf, Net = produto.ValorNetInf, Taxa = produto.ValorTaxaInf }
                };

                foreach (var tipo in tipos.Where(t => t.Qtd > 0))
                {
                    // The rate is closing over sale value per type, for example 330 over 60 giving
                    // 5.50, and 1 when either is missing. INF lines may carry no fare without
                    // being rejected.
                    var dados = new DadosItem
                    {
                        Tipo = tipo.Tipo,
                        Checkin = produto.dtIn,
                        Checkout = produto.dtOut,
                        Noites = Noites(produto.dtIn, produto.dtOut),
                        Descricao1 = produto.Titulo,
                        Descricao2 = produto.OfflineProdutoTipo?.Descricao,
                        Localizador = produto.Localizador,
                        OrdemCompra = produto.ReferenciaInterna,
                        ChaveFornecedor = chave,
                        ServicoPadrao = aereo ? "Aereo" : hotel ? "Hotel" : "Servico",
                        MoedaNome = produto.Moeda.Nome,
                        MoedaSigla = produto.Moeda.Sigla,
                        Cambio = tipo.Venda > 0 && tipo.Fechamento > 0 ? Math.Round(Convert.ToDecimal(tipo.Fechamento / tipo.Venda), 2) : 1,
                        TarifaListagem = Convert.ToDecimal(tipo.Venda),
                        TarifaFechamento = Convert.ToDecimal(tipo.Fechamento),
                        TarifaNet = Convert.ToDecimal(tipo.Net),
                        Taxas = Convert.ToDecimal(tipo.Taxa),
                        Pax = tipo.Qtd
                    };

                    var item = MontarItemVenda(reserva, venda, dados, ref sequenciaItens, ref comissao, operadora);
                    item.DSTIPOPAX = tipo.Tipo;
                    // The item goes into the list of the kind its supplier supplies. Hotel
                    // products pass their room number as the room order.
                    if (aereo)
                    {
                        item.DSCIAIN = item.DSCIAOUT = produto.Cia;
                        ListaDeAereos.Add(item);
                        AdicionarPax(reserva, item, ref ListaDePaxsAereo, 0, ref totalPax, false, true, item.NPAX, tipo.Tipo, null, false, true);
                    }
                    else if (hotel)
                    {
                        ListaDeHoteis.Add(item);
                        AdicionarPax(reserva, item, ref ListaDePaxsHoteis, produto.NumQuarto, ref totalPax, false, false, 0, "", null, false, true, false, true);
                    }
                    else
                    {
                        ListaDeServicos.Add(item);
                        AdicionarPax(reserva, item, ref ListaDePaxsServicos, 0, ref totalPax, true, false, 0, "", null, false, true, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// One item per booked insurance; its vouchers (space separated) go one to each traveller.
        /// </summary>
        private static void CarregarDadosSeguros(ReservaCompreFacil reserva, VendasEmissivo venda, ref List<VendaItensEmissivo> ListaDeServicos, ref int sequenciaItens, ref List<VendaPax> ListaDePaxs, int operadora, ref decimal comissao, Dictionary<string, object> consultor, ref decimal perextralucro)
        {
            foreach (Seguro seguro in reserva.Seguros ?? new List<Seguro>())
            {
                if (!Importavel(seguro.StatusDesc))
                    continue;
                if (seguro.MoedaNet == null)
                    Utils.OnException(reserva, "#Seguro sem Moeda: " + seguro.Nome, HttpStatusCode.BadRequest);

                // The vouchers string becomes the locator when present, else the integrator
                // locator. No taxes are set, so insurance taxes are 0.
                var dados = new DadosItem
                {
                    Tipo = "SEGURO",
                    Checkin = seguro.Partida,
                    Checkout = seguro.Retorno,
                    Noites = Noites(seguro.Partida, seguro.Retorno),
                    Descricao1 = seguro.Nome,
                    Descricao2 = seguro.Modalidade,
                    Destino = seguro.DestinoNome,
                    Localizador = string.IsNullOrEmpty(seguro.Vouchers) ? seguro.LocalizadorIntegrador : seguro.Vouchers,
                    OrdemCompra = seguro.ReferenciaInterna,
                    ChaveFornecedor = seguro.Fornecedor ?? "",
                    ServicoPadrao = "Seguro",
                    MoedaNome = seguro.MoedaNet.Nome,
                    MoedaSigla = seguro.MoedaNet.Sigla,
                    Cambio = Convert.ToDecimal(seguro.Taxa),
                    TarifaListagem = Convert.ToDecimal(seguro.ValorListagem),
                    TarifaFechamento = Convert.ToDecimal(seguro.ValorFechamento),
                    TarifaNet = Convert.ToDecimal(seguro.ValorNet)
                };

                var item = MontarItemVenda(reserva, venda, dados, ref sequenciaItens, ref comissao, operadora);
                ListaDeServicos.Add(item);
                int totalPax = 0;
                AdicionarPax(reserva, item, ref ListaDePaxs, 0, ref totalPax, true, false, 0, "", null, false, false, true);
            }
        }

        /// <summary>One item per booked car rental (rental days as nights, the admin fee as tax).</summary>
        private static void CarregarDadosCarros(ReservaCompreFacil reserva, VendasEmissivo venda, ref List<VendaItensEmissivo> ListaDeServicos, ref int sequenciaItens, ref List<VendaPax> ListaDePaxs, int operadora, ref decimal comissao, Dictionary<string, object> consultor, ref decimal perextralucro)
        {
            foreach (Carros carro in reserva.Carros ?? new List<Carros>())
            {
                if (!Importavel(carro.StatusDesc))
                    continue;
                if (carro.MoedaNet == null)
                    Utils.OnException(reserva, "#Carro sem Moeda: " + carro.ModeloNome, HttpStatusCode.BadRequest);

                // The rental days count as nights, from pickup to return date, and the admin fee
                // is carried as tax.
                var dados = new DadosItem
                {
                    Tipo = "CARRO",
                    Checkin = carro.DataHoraOrigem,
                    Checkout = carro.DataHoraDevolucao,
                    Noites = Noites(carro.DataHoraOrigem, carro.DataHoraDevolucao),
                    Descricao1 = carro.ModeloNome,
                    Descricao2 = carro.Categoria,
                    Origem = carro.LocalOrigem,
                    Destino = carro.LocalDevolucao,
                    Localizador = carro.LocalizadorIntegrador,
                    OrdemCompra = carro.ReferenciaInterna,
                    ChaveFornecedor = carro.Fornecedor ?? "",
                    ServicoPadrao = "Carro",
                    MoedaNome = carro.MoedaNet.Nome,
                    MoedaSigla = carro.MoedaNet.Sigla,
                    Cambio = Convert.ToDecimal(carro.Taxa),
                    TarifaListagem = Convert.ToDecimal(carro.ValorListagem),
                    TarifaFechamento = Convert.ToDecimal(carro.ValorFechamento),
                    TarifaNet = Convert.ToDecimal(carro.ValorNet),
                    Taxas = Convert.ToDecimal(carro.TaxaAdm)
                };

                var item = MontarItemVenda(reserva, venda, dados, ref sequenciaItens, ref comissao, operadora);
                ListaDeServicos.Add(item);
                int totalPax = 0;
                AdicionarPax(reserva, item, ref ListaDePaxs, 0, ref totalPax, true);
            }
        }

        /// <summary>One item per booked circuit, with all the booking's travellers.</summary>
        private static void CarregarDadosCircuito(ReservaCompreFacil reserva, VendasEmissivo venda, ref List<VendaItensEmissivo> ListaDeServicos, ref int sequenciaItens, ref List<VendaPax> ListaDePaxs, int operadora, ref decimal comissao, Dictionary<string, object> consultor, ref decimal perextralucro)
        {
            // Circuits have no loader of their own and go through CarregarItensSimples.
            CarregarItensSimples(reserva, venda, reserva.Circuitos, "CIRCUITO", "Circuito", ref ListaDeServicos, ref sequenciaItens, ref ListaDePaxs, operadora, ref comissao);
        }

        /// <summary>One item per Beto Carrero ticket, with all the booking's travellers.</summary>
        private static void CarregarDadosBetoCarrero(ReservaCompreFacil reserva, VendasEmissivo venda, ref List<VendaItensEmissivo> ListaDeServicos, ref int sequenciaItens, ref List<VendaPax> ListaDePaxs, int operadora, ref decimal comissao, Dictionary<string, object> consultor, ref decimal perextralucro)
        {
            // Tickets are typed as Circuitos and go through the same loader with their own type
            // label and default service.
            CarregarItensSimples(reserva, venda, reserva.BetoCarreroIngressos, "INGRESSO", "Ingresso", ref ListaDeServicos, ref sequenciaItens, ref ListaDePaxs, operadora, ref comissao);
        }

        /// <summary>
        /// One item per importable circuit or ticket, priced as one unit in its currency, with all
        /// the booking's travellers.
        /// </summary>
        private static void CarregarItensSimples(ReservaCompreFacil reserva, VendasEmissivo venda, IEnumerable<Circuitos> itens, string tipo, string servicoPadrao, ref List<VendaItensEmissivo> ListaDeServicos, ref int sequenciaItens, ref List<VendaPax> ListaDePaxs, int operadora, ref decimal comissao)
        {
            foreach (Circuitos c in itens ?? new List<Circuitos>())
            {
                if (!Importavel(c.StatusDesc))
                    continue;
                if (c.MoedaNet == null)
                    Utils.OnException(reserva, $"#{tipo} sem Moeda: {c.Titulo}", HttpStatusCode.BadRequest);

                // A return date before the start is replaced by the start date, so the checkout is
                // never earlier than the checkin; nights still follow Noites and are at least 1.
                var dados = new DadosItem
                {
                    Tipo = tipo,
                    Checkin = c.De,
                    Checkout = c.Ate < c.De ? c.De : c.Ate,
                    Noites = Noites(c.De, c.Ate),
                    Descricao1 = c.Titulo,
                    Descricao2 = c.Descricao,
                    Destino = c.Cidade?.Nome,
                    Localizador = c.Localizador,
                    OrdemCompra = c.ReferenciaInterna,
                    ChaveFornecedor = c.Fornecedor ?? "",
                    ServicoPadrao = servicoPadrao,
                    MoedaNome = c.MoedaNet.Nome,
                    MoedaSigla = c.MoedaNet.Sigla,
                    Cambio = Convert.ToDecimal(c.Taxa),
                    TarifaListagem = Convert.ToDecimal(c.ValorListagem),
                    TarifaFechamento = Convert.ToDecimal(c.ValorFechamento),
                    TarifaNet = Convert.ToDecimal(c.ValorNet),
                    Taxas = Convert.ToDecimal(c.ValorTaxa)
                };
                var item = MontarItemVenda(reserva, venda, dados, ref sequenciaItens, ref comissao, operadora);
                ListaDeServicos.Add(item);
                int totalPax = 0;
                AdicionarPax(reserva, item, ref ListaDePaxs, 0, ref totalPax, true);
            }
        }
        #endregion

        #region [ Aereo ]
        /// <summary>
        /// Sets the flight item's supplier (the validating airline when FornecedorAereoCiaValidadora
        /// is on, else the booking's supplier; the consolidator of ConsolidadoraAereo, when set,
        /// is the supplier and the airline the provider), its service (domestic or international)
        /// and returns the exchange operator of the supplier's billing: "*" when it bills in the
        /// default currency, else "/".
        /// </summary>
        private static string PegarFornecedorAereo(VendasEmissivo venda, Aereo aereo, VendaItensEmissivo item, Dictionary<string, string> moedaPadrao)
        {
            // Every flight uses the default service of the flight kind for the integrator lookup.
            var padrao = ServicosPadroes != null && ServicosPadroes.ContainsKey("Aereo") ? ServicosPadroes["Aereo"] : null;
            // With FornecedorAereoCiaValidadora on and a validating airline present, the airline
            // is the lookup key; otherwise the booking's supplier is.
            string chave = FornecedorAereoCiaValidadora && !string.IsNullOrEmpty(aereo.CiaValidadora) ? aereo.CiaValidadora : aereo.Fornecedor;
            Dictionary<string, object> cia = Integrador.PegarDadoIntegrador(chave ?? "", padrao, true, item);
            // Without a consolidator the airline row is also the supplier. With one, the
            // consolidator becomes the supplier and the airline only the provider.
            Dictionary<string, object> fornecedor = string.IsNullOrEmpty(ConsolidadoraAereo) ? cia : Integrador.PegarDadoIntegrador(ConsolidadoraAereo, padrao, true, item);

            item.IDFORNECEDOR = ValorInt(fornecedor, "Id");
            item.IDPRESTADOR = ValorInt(cia, "Id");
            item.DSNOMEPRESTADOR = cia.ContainsKey("Nome") ? Convert.ToString(cia["Nome"]) : chave;
            // The key order is the reverse of MontarItemVenda because here the flag is Nacional: a
            // domestic flight reads "Nacional".
            item.IDSERVICO = ValorInt(fornecedor, aereo.Nacional ? "Nacional" : "InterNacional");

            // A supplier without a billing currency bills in currency 1.
            int moedaCobranca = fornecedor.ContainsKey("MoedaCobranca") ? ValorInt(fornecedor, "MoedaCobranca") : 1;
            int idPadrao = moedaPadrao != null && moedaPadrao.ContainsKey("id") ? Convert.ToInt32(moedaPadrao["id"]) : 1;
            item.IDMOEDACOB = moedaCobranca;
            // Billing currency 0 or the default id gives "*", any other gives "/".
            return moedaCobranca == idPadrao || moedaCobranca == 0 ? "*" : "/";
        }

        /// <summary>
        /// The profit of the markup on the taxes of a booking paid with it (ValorMkpTaxa), once per
        /// booking (TaxaAdicionada), per passenger of the item: Item1 in the default currency,
        /// Item2 in the item's currency. (0, 0) when there is none or it was already counted.
        /// </summary>
        private static (decimal, decimal) CalculaLucroDaTaxa(ReservaCompreFacil reserva, Aereo aereo, VendaItensEmissivo item)
        {
            // TaxaAdicionada is shared state, so only the first call for a booking paid with the
            // tax markup returns a value and later items get (0, 0).
            if (!reserva.PagoComTaxaMkp || TaxaAdicionada || reserva.ValorMkpTaxa <= 0)
                return (0, 0);

            TaxaAdicionada = true;
            // The markup is split over the item's passengers: 90 over 3 gives 30 each.
            int qtd = item.NPAX > 0 ? item.NPAX : 1;
            decimal lucroMO = Math.Round(Convert.ToDecimal(reserva.ValorMkpTaxa) / qtd, 2);
            decimal cambio = item.NCAMBIOCLIENTE > 0 ? item.NCAMBIOCLIENTE : 1;
            // For a foreign item the per-passenger value is multiplied by the client rate, so 30
            // at rate 5 gives 150; a default-currency item keeps 30.
            decimal lucro = item.NFORMALANCAMENTO == 0 ? Math.Round(lucroMO * cambio, 2) : lucroMO;
            return (lucro, lucroMO);
        }
        #endregion

        #region [ Venda ]
        /// <summary>True when no active sale holds the booking yet (its id as NIMPORTADORVENDA).</summary>
        private static bool VerificarSeReservaFoiImportada(cVendasEmissivo venda, cVendaItensEmissivo itens, int reservaId)
        {
            // The booking id, as text, is the key checked; the result is the negation of
            // ValidarLocalizadorPortal for that id.
            return !itens.ValidarLocalizadorPortal(reservaId.ToString());
        }

        /// <summary>
        /// Groups the travellers by type (SEN as MI, INF as COLO, none as ADT): count and tariff
        /// type (INTEIRA for adults, FREE, MEIA for the others).
        /// </summary>
        private static void MontarDadosDosPaxsDoItem(List<VendaPax> paxs, Dictionary<string, ImportacaoReceptivo.Paxs> itemPaxs)
        {
            foreach (VendaPax pax in paxs)
            {
                // Senior maps to "MI", infant to "COLO" and an empty type to "ADT"; any other type
                // is used as given.
                string tipo = pax.dsTipoPax == "SEN" ? "MI" : pax.dsTipoPax == "INF" ? "COLO" : string.IsNullOrEmpty(pax.dsTipoPax) ? "ADT" : pax.dsTipoPax;
                if (!itemPaxs.ContainsKey(tipo))
                {
                    // The entry keeps the original type of the first traveller that created it. An
                    // empty type under "ADT" may therefore be recorded with an empty tpPax.
                    itemPaxs.Add(tipo, new ImportacaoReceptivo.Paxs
                    {
                        tpPax = pax.dsTipoPax,
                        quantidade = 0,
                        justificativa = new List<string>(),
                        tipoTarifa = tipo == "ADT" ? "INTEIRA" : tipo == "FREE" ? "FREE" : "MEIA"
                    });
                }
                // Each traveller adds one to its group and records its original type, so SEN, SEN,
                // ADT give MI with 2 (MEIA) and ADT with 1 (INTEIRA).
                itemPaxs[tipo].quantidade++;
                itemPaxs[tipo].justificativa.Add(pax.dsTipoPax);
            }
        }

        /// <summary>
        /// The payment record of a PIX payment (settings of "PIX" in the integrator table): the
        /// charge's txid as number, its key as authorisation and the payer, dated when the charge
        /// was made (else the booking's payment date). It counts as paid to the supplier.
        /// </summary>
        private static Pagamentos Pix(this Pagamentos pagamentoAtual, Pagamento pagamento, DateTime? dataPagamento, int reservaId)
        {
            // The grouping and operator ids come from the "PIX" settings of the integrator table
            // and are 0 when a key is missing.
            var dadosSettings = BuscarTipoPagamento("PIX");
            var pix = pagamento.PagamentoPixs != null && pagamento.PagamentoPixs.Count > 0 ? pagamento.PagamentoPixs[0] : null;
            // Only the first PIX charge is read. Its creation date is used when set, else the
            // booking's payment date.
            DateTime data = pix != null && pix.Criacao > DateTime.MinValue ? pix.Criacao : Convert.ToDateTime(dataPagamento);
            double valor = pagamento.Valor;

            var p = new Pagamentos();
            // The payment is recorded as a one-instalment charge with no fees, so the card, net
            // and MO values all equal the paid amount.
            p.idAgrupamentoPagamento = dadosSettings.ContainsKey("agrupamento") ? Convert.ToInt32(dadosSettings["agrupamento"]) : 0;
            p.IdOperadora = dadosSettings.ContainsKey("briverix") ? Convert.ToInt32(dadosSettings["briverix"]) : 0;
            p.nNumParcelas = 1;
            p.nTaxaCC = 0;
            p.nTaxaAntecip = 0;
            p.nValorCartao = valor;
            p.nValorCartaoMO = valor;
            p.nValorLiquido = valor;
            p.nValorLiquidoMO = valor;
            // Adding to this shared total is what lets MontarItemVenda split items into direct and
            // other payments, so PIX payments must be recorded before the items are built.
            pagamentoDiretoFornecedor += Convert.ToDecimal(valor);
            p.dsTipo = "C";
            p.dDataEmissao = data;
            p.dPrimeiroVcto = Convert.ToDateTime(dataPagamento);
            p.nDiaVencimentoCC = p.dPrimeiroVcto.Day;
            p.idMoeda = 1;
            p.nCambio = 0;
            p.tpConta = 1;
            // Without a charge the number is "0" and the authorisation empty.
            p.nNumeroCartao = pix?.Txid ?? "0";
            p.dsAutorizacao = pix?.Chave ?? "";
            // The payer name comes from the charge, else the paying traveller's name and surname.
            p.dsnome = !string.IsNullOrEmpty(pix?.DevedorNome) ? pix.DevedorNome : pagamento.PaxPagante?.Nome + " " + pagamento.PaxPagante?.Sobrenome;
            // The document number comes from the charge, else the paying traveller's CPF, and is
            // stripped of special characters.
            p.dscpfcnpj = funcoes.RemoveCaracterEspeciais(!string.IsNullOrEmpty(pix?.DevedorCpf) ? pix.DevedorCpf : pagamento.PaxPagante?.CPF, true, true, true, true);
            p.dsemail = pagamento.PaxPagante?.Email ?? "";
            p.dstelefone = pagamento.PaxPagante?.Celular ?? "";
            p.localizador = reservaId.ToString();
            p.pagamentoId = pagamento.Id;
            p.juros = 0;
            return p;
        }
        #endregion
    }
}
