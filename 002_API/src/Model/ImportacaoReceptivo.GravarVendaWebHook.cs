/*
 * Writes an affiliate sale received from a webhook into the receptive sales tables, in four
 * stages: the sale header with its passengers, the items, the card payments, and the split of
 * those payments across the items. Every helper object is built on the transaction of the `vendas`
 * instance. The items and payments written in stages two and three are gathered into
 * `itensImportados` and `pagamentosImportados`, which the last stage reads to record allocations
 * and update each item's paid amounts. Each stage has its own catch that calls `cancelaTransacao`
 * and rethrows. `fechaTransacao` runs only after all four stages succeed.
 */
using API.Controller;
using System;
using System.Data;
using RestSharp;
using Newtonsoft.Json;
using Microsoft.CSharp.RuntimeBinder;
using Seguranca;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using static API.Model.ImportacaoReceptivo;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {
        /// <summary>
        /// `isNovaVenda` decides whether the header is inserted with the caller's `idVenda` or
        /// loaded and updated. `reserva` supplies the holder's document, phone and reservation id.
        /// `ItensReserva` tariffs decide how many placeholder passengers are created. `itemPaxs`
        /// holds per-item passengers keyed by item sequence. One `ItensImportados` entry is
        /// appended to the ref list for each item saved.
        /// </summary>
        public static void SalvaVendaAfiliadosWebHook(
    bool isNovaVenda,
    VendasEmissivo Vendas,
    ReservaAF reserva,
    List<ItemAfiliados> ItensReserva,
    List<VendaItensReceptivo> ItensAF,
    List<CartoesDaVenda> Pagamentos,
    Dictionary<int, object> itemPaxs,
    decimal ExtraFaturado,
    ref List<IntegradorController.ItensImportados> ItensImportados
)
        {
            // Must be built first, because every other helper below takes `vendas.trasacao` so
            // that all their writes share one transaction.
            var vendas = new cVendasEmissivo();
            var vendaItem = new cVendaItensReceptivo(vendas.trasacao);
            var vendaCartao = new cCartoesDaVenda(vendas.trasacao);
            var paxs = new cPaxReceptivo(vendas.trasacao);
            var pessoa = new cPessoas(vendas.trasacao);
            var contas = new cContas(vendas.trasacao);
            var tpPaxPrincipal = "";
            // Set once, for a new sale, when the header's passenger counts have been copied from
            // an item with at least one ADT, CHD, COLO, MI or RED.
            bool atualizouFlagPax = false;
            var Importados = new IntegradorController.ItensImportados();
            var nmPaxPrincipal = "";
            // Creates passenger rows. A new sale first gets one principal ADT from the holder's
            // data. After that, each passenger type gets generic "PAX <type> <n>" rows until its
            // count reaches the largest tariff QUANTIDADE for that type.
            void CadastrarPaxREceptivo(System.Data.SqlClient.SqlTransaction transacao)
            {
                // Counts already stored for the sale, keyed by internal type codes. They stay at
                // zero for a new sale, so every tariff quantity counts as missing.
                var quantidadeExistente = new Dictionary<string, int> { { "ADT", 0 }, { "CHD", 0 }, { "COLO", 0 }, { "MI", 0 }, { "RED", 0 }, { "FREE", 0 } };
                List<Dictionary<string, object>> paxsGererals_x_hotel = new List<Dictionary<string, object>>();
                if (isNovaVenda)
                {
                    paxs.idVenda = Vendas.idVenda;
                    paxs.nmPax = Vendas.dsNomePax;
                    paxs.tpPax = "ADT";
                    paxs.flPrincipal = "SIM";
                    paxs.dsDocumento = reserva.titular_doc_numero;
                    paxs.dsTelefone = reserva.titular_telefone;
                    tpPaxPrincipal = paxs.tpPax;
                    nmPaxPrincipal = paxs.nmPax;
                    paxs.InsertObj(1, true);
                }
                else
                {
                    tpPaxPrincipal = "ADT";
                    nmPaxPrincipal = Vendas.dsNomePax;
                    // Only the first returned row is read. Each of the six keys must be present
                    // and convert to int through the dynamic cast, or the stage fails and rolls
                    // back.
                    paxsGererals_x_hotel = paxs.BuscarQuantidadePorTipoPax(Vendas.idVenda, false);
                    if (paxsGererals_x_hotel.Count > 0)
                    {
                        quantidadeExistente["ADT"] = (dynamic)paxsGererals_x_hotel[0]["ADT"];
                        quantidadeExistente["CHD"] = (dynamic)paxsGererals_x_hotel[0]["CHD"];
                        quantidadeExistente["COLO"] = (dynamic)paxsGererals_x_hotel[0]["COLO"];
                        quantidadeExistente["MI"] = (dynamic)paxsGererals_x_hotel[0]["MI"];
                        quantidadeExistente["RED"] = (dynamic)paxsGererals_x_hotel[0]["RED"];
                        quantidadeExistente["FREE"] = (dynamic)paxsGererals_x_hotel[0]["FREE"];
                    }
                }
                // Flattens every tariff of every reserved product into one list, which is used
                // below to take a per-type maximum.
                List<TarifaAF> todasTarifas = ItensReserva
                .SelectMany(produto => produto.TARIFAS, (produto, tarifas) => tarifas)
                .ToList();
                // Private-product tariffs count as ADT whatever their TIPO_PAX. Other tariffs with a
                // null TIPO_PAX are skipped.
                List<string> tiposPax = ItensReserva
            .SelectMany(produto => produto.TARIFAS) 
            .Where(tarifa => tarifa.TIPO_PRODUTO.ToUpper() == "PRIVATIVO" || tarifa.TIPO_PAX != null) 
            .Select(tarifa => tarifa.TIPO_PRODUTO.ToUpper() == "PRIVATIVO" ? "ADT" : tarifa.TIPO_PAX) 
            .Distinct() 
            .ToList();
                // Converts tariff TIPO_PAX codes to the codes stored on passengers. A tariff type
                // missing here, such as an unexpected code, throws KeyNotFoundException at the
                // `tiposPaxMax.Add` below.
                var tipoPaxMapping = new Dictionary<string, string>
    {
        { "ADT", "ADT" }, { "CHD", "CHD" }, { "INF", "COLO" },
        { "SEN", "MI" }, { "RED", "RED" }, {"FREE", "FREE" }
    };
                var tiposPaxMax = new Dictionary<string, int>();
                int tetoMaxPax = 0;
                // Uses the largest quantity, not the sum. Example: tours with ADT quantities 2 and
                // 3 and 1 ADT already stored give a ceiling of 3, so 2 ADT placeholders are added.
                // If the stored count is already 3 or more, 0 are added.
                foreach (string tipoPax in tiposPax)
                {
                    // Filtra todas as tarifas que correspondem ao tipo de pax atual e obtém o valor máximo de QUANTIDADE
                    tetoMaxPax = todasTarifas
                        .Where(_pax => (_pax.TIPO_PRODUTO.ToUpper() == "PRIVATIVO" ? "ADT" : _pax.TIPO_PAX) == tipoPax)
                        .Max(pax => pax.QUANTIDADE);
                    tiposPaxMax.Add(tipoPaxMapping[tipoPax], quantidadeExistente[tipoPaxMapping[tipoPax]] < tetoMaxPax ? tetoMaxPax - quantidadeExistente[tipoPaxMapping[tipoPax]] : 0);
                }
                var Keys = tiposPaxMax.Select(cai => cai.Key).ToList();
                // `paxs.chave` is only set when the principal was inserted above, which happens
                // for a new sale. The principal then takes one ADT slot. Example: ADT ceiling 3 on
                // a new sale gives the principal plus 2 placeholders.
                if (paxs.chave > 0 && tiposPaxMax.ContainsKey("ADT") && tiposPaxMax["ADT"] > 0)
                {
                    tiposPaxMax["ADT"] -= 1; // Subtrai 1 apenas da chave "ADT"
                }
                int cont = 0;
                foreach (KeyValuePair<string, int> kvp in tiposPaxMax)
                {
                    // Numbering continues after the stored count for that type. Example: 2 CHD
                    // stored gives names starting at "PAX CHD 3". With no stored row, numbering
                    // starts at 1.
                    cont = (paxsGererals_x_hotel.Count > 0 ? (dynamic)paxsGererals_x_hotel[0][kvp.Key] : 0) + 1;
                    for (int index = 0; index < kvp.Value; index++)
                    {
                        // Resets the object before each insert so fields and the key from the
                        // previous row do not carry over into the new one.
                        paxs.AllClean();
                        paxs.idVenda = vendas.idVenda;
                        paxs.nmPax = $"PAX {kvp.Key} {cont}";
                        paxs.tpPax = kvp.Key;
                        paxs.flPrincipal = "NAO";
                        paxs.InsertObj(1, true);
                        cont++;
                    }
                }
            }
            // Collected while items and payments are inserted, then read by the distribution stage
            // at the end.
            List<ItemInjetado> itensImportados = new List<ItemInjetado>();
            List<PagamentoInjetado> pagamentosImportados = new List<PagamentoInjetado>();
            try
            {
                // 1. Preenchimento dos dados gerais
                if (!isNovaVenda)
                {
                    // Loading the existing row keeps any column not reassigned below, and lets
                    // TOTALEXTRA accumulate. Example: stored 50 plus an `ExtraFaturado` of 20
                    // saves 70.
                    vendas.addWhere("idVenda", Vendas.idVenda);
                    vendas.CarregarObj();
                }
                vendas.dsNomePax = Vendas.dsNomePax;
                vendas.idCliente = Vendas.idCliente;
                vendas.nSistema = 1;
                vendas.dsObservacoes3 = Vendas.dsObservacoes3;
                vendas.dsObservacoes2 = Vendas.dsObservacoes2;
                vendas.idEmpresa = Vendas.idEmpresa;
                vendas.idHotel = Vendas.idHotel;
                vendas.idEmissor = Vendas.idEmissor;
                vendas.idUsuario = Vendas.idUsuario;
                vendas.dDataEmissao = Vendas.dDataEmissao;
                vendas.dsIncluiu = Vendas.dsIncluiu;
                vendas.dDataContabil = Vendas.dDataContabil;
                vendas.dsemail = Vendas.dsemail;
                vendas.dsAlterou = Vendas.dsAlterou;
                vendas.nSituacao = Vendas.nSituacao;
                vendas.nSituacaoProcessada = Vendas.nSituacaoProcessada;
                vendas.FLRECEPTIVO = 1;
                vendas.flprospectar = 1;
                vendas.idTipoTurismo = Vendas.idTipoTurismo;
                vendas.idIdioma = Vendas.idIdioma;
                vendas.IdPacote = Vendas.IdPacote;
                vendas.TOTALEXTRA = vendas.TOTALEXTRA + ExtraFaturado;
                if (isNovaVenda)
                {
                    // A new sale keeps the id chosen by the caller. Passengers, items and payments
                    // all refer to that id.
                    vendas.idVenda = Vendas.idVenda;
                    vendas.InsertObj(1, true);
                }
                else
                {
                    vendas.UpdateObj(1, true);
                }
                // atualiza qntd pax
                CadastrarPaxREceptivo(vendas.trasacao);
                tpPaxPrincipal = "ADT";
            }
            catch (Exception ex)
            {
                // Only the inner message is kept in the new exception, behind a "#Erro" prefix
                // naming the stage. The original exception is not attached as InnerException.
                vendas.cancelaTransacao();
                throw new Exception($"#Erro ao salvar venda Afiliados: {ex.Message}");
            }
            try
            {
                // Cleared once before the loop. Each iteration then assigns the item's fields
                // before `InsertObj`.
                vendaItem.AllClean();
                foreach (VendaItensReceptivo item in ItensAF)
                {
                    // 2. Preenchimento dos dados de Itens
                    vendaItem.IDVENDA = item.idVenda;
                    vendaItem.IDSEQITENS = item.idSeqItens;
                    vendaItem.DDATARESERVA = item.DDATARESERVA;
                    vendaItem.DDATAEMISSAOITEM = item.DDATAEMISSAOITEM;
                    vendaItem.DDATAIN = item.DDATAIN;
                    // `Convert.ToDateTime` and `Convert.ToInt32` throw on text they cannot parse.
                    // That failure lands in this stage's catch and cancels the transaction.
                    vendaItem.DATAAPRESENTACAO = Convert.ToDateTime(item.dataApresentacao);
                    vendaItem.idEmissorItem = item.idEmissorItem;
                    vendaItem.IDFORNECEDOR = Convert.ToInt32(item.idFornecedor);
                    vendaItem.IDSERVICO = item.IDSERVICO;
                    vendaItem.IDPROMOTORITEM = item.IDPROMOTORITEM;
                    vendaItem.IDTIPOTARIFARIO = item.IDTIPOTARIFARIO;
                    vendaItem.IDUNIDADE = item.IDUNIDADE;
                    vendaItem.DSDESCRICAO1 = item.DSDESCRICAO1;
                    vendaItem.DSDESCRICAO2 = item.DSDESCRICAO2;
                    vendaItem.DSRESERVA = item.DSRESERVA;
                    vendaItem.DSLOCALIZADORHOTEL = item.DSLOCALIZADORHOTEL;
                    vendaItem.IDSTATUSSERVICO = item.IDSTATUSSERVICO;
                    vendaItem.NADT = item.NADT;
                    vendaItem.NCHD = item.NCHD;
                    vendaItem.NMIDADE = item.NMIDADE;
                    vendaItem.NCOLO = item.NCOLO;
                    vendaItem.RED = item.RED;
                    // FREE is always stored as 0 whatever the source item carries, so a new sale's
                    // header also gets FREE 0 below.
                    vendaItem.FREE = 0;
                    vendaItem.NPAX = item.NPAX;
                    // Quantity is always set equal to the item's passenger total.
                    vendaItem.NQUANTIDADE = vendaItem.NPAX;
                    vendaItem.idTipoTransfer = item.idTipoTransfer;
                    vendaItem.IDHOTELITEM = item.IDHOTELITEM;
                    vendaItem.idPacoteItem = item.idPacoteItem;
                    vendaItem.ORIGEM = "ITENS";
                    vendaItem.idReserva = item.idReserva;
                    vendaItem.idReservaAfiliados = item.idReservaAfiliados;
                    vendaItem.IDCATEGORIACOMISSAO = item.IDCATEGORIACOMISSAO;
                    vendaItem.IDLEADSPDV = 1;
                    vendaItem.VLADULTOVENDABASEMO = item.VLADULTOVENDABASEMO;
                    vendaItem.VLCHDVENDABASEMO = item.VLCHDVENDABASEMO;
                    vendaItem.VLINFVENDABASEMO = item.VLINFVENDABASEMO;
                    vendaItem.VLSENIORVENDABASEMO = item.VLSENIORVENDABASEMO;
                    vendaItem.VLREDVENDABASEMO = item.VLREDVENDABASEMO;
                    vendaItem.NTARIFAADT = item.NTARIFAADT;
                    vendaItem.NTARIFACHD = item.NTARIFACHD;
                    vendaItem.NTARIFACOLO = item.NTARIFACOLO;
                    vendaItem.NTARIFAMIDADE = item.NTARIFAMIDADE;
                    vendaItem.NTARIFARED = item.NTARIFARED;
                    vendaItem.NTARIFAADTMO = item.NTARIFAADTMO;
                    vendaItem.NTARIFACHDMO = item.NTARIFACHDMO;
                    vendaItem.NTARIFACOLOMO = item.NTARIFACOLOMO;
                    vendaItem.NTARIFAMIDADEMO = item.NTARIFAMIDADEMO;
                    vendaItem.NTARIFAREDMO = item.NTARIFAREDMO;
                    vendaItem.NTARIFANETADTBASEMO = item.NTARIFANETADTBASEMO;
                    vendaItem.NTARIFANETADTBASE = item.NTARIFANETADTBASE;
                    vendaItem.NTARIFANETCHDBASEMO = item.NTARIFANETCHDBASEMO;
                    vendaItem.NTARIFANETCHDBASE = item.NTARIFANETCHDBASE;
                    vendaItem.NTARIFANETCOLOBASEMO = item.NTARIFANETCOLOBASEMO;
                    vendaItem.NTARIFANETCOLOBASE = item.NTARIFANETCOLOBASE;
                    vendaItem.NTARIFANETMIBASEMO = item.NTARIFANETMIBASEMO;
                    vendaItem.NTARIFANETMIBASE = item.NTARIFANETMIBASE;
                    vendaItem.NTARIFANETREDBASEMO = item.NTARIFANETREDBASEMO;
                    vendaItem.NTARIFANETREDBASE = item.NTARIFANETREDBASE;
                    vendaItem.NTARIFANETFREEMO = item.NTARIFANETFREEMO;
                    vendaItem.NTARIFANETADT = item.NTARIFANETADT;
                    vendaItem.NTARIFANETADTMO = item.NTARIFANETADTMO;
                    vendaItem.NTARIFANETCHD = item.NTARIFANETCHD;
                    vendaItem.NTARIFANETCHDMO = item.NTARIFANETCHDMO;
                    vendaItem.NTARIFANETCOLO = item.NTARIFANETCOLO;
                    vendaItem.NTARIFANETCOLOMO = item.NTARIFANETCOLOMO;
                    vendaItem.NTARIFANETMIDADE = item.NTARIFANETMIDADE;
                    vendaItem.NTARIFANETMIDADEMO = item.NTARIFANETMIDADEMO;
                    vendaItem.NTARIFANETRED = item.NTARIFANETRED;
                    vendaItem.NTARIFANETREDMO = item.NTARIFANETREDMO;
                    vendaItem.IDMOEDA = item.IDMOEDA;
                    vendaItem.IDMOEDANET = item.IDMOEDANET;
                    // Only for new sales. The first item with a nonzero ADT, CHD, COLO, MI or RED
                    // count fixes the header counts. If an item has all of these at zero, the
                    // header is rewritten with zeros and the next item tries again.
                    if (isNovaVenda && !atualizouFlagPax)
                    {
                        // The sale is reloaded before its counts are set, so that `vendas` keeps
                        // the whole sale for the receivables generated below.
                        vendas.AllClean();
                        vendas.addWhere("idVenda", vendaItem.IDVENDA);
                        vendas.CarregarObj();
                        vendas.nAdt = vendaItem.NADT;
                        vendas.nChd = vendaItem.NCHD;
                        vendas.nColo = vendaItem.NCOLO;
                        vendas.nMidade = vendaItem.NMIDADE;
                        vendas.RED = vendaItem.RED;
                        vendas.FREE = vendaItem.FREE;
                        vendas.UpdateObj(1, true);
                        if (vendas.nAdt > 0 || vendas.nChd > 0 || vendas.nColo > 0 || vendas.nMidade > 0 || vendas.RED > 0)
                        {
                            atualizouFlagPax = true;
                        }
                    }
                    // Fixed entry-type labels per passenger type. They do not depend on the
                    // incoming item.
                    vendaItem.tipoEntradaADT = "INTEIRA";
                    vendaItem.tipoEntradaCHD = "MEIA";
                    vendaItem.tipoEntradaINF = "FREE";
                    vendaItem.tipoEntradaRED = "MEIA";
                    vendaItem.tipoEntradaSNR = "MEIA";
                    vendaItem.tipoEntradaFREE = "FREE";
                    vendaItem.NTOTALNET = item.NTOTALNET;
                    vendaItem.NTOTALITEM = item.NTOTALITEM;
                    vendaItem.NTOTALITEMMO = item.NTOTALITEMMO;
                    vendaItem.NTARIFANET = item.NTARIFANET;
                    vendaItem.NTARIFANETMO = item.NTARIFANETMO;
                    var taxaSomar = vendaItem.NTOTALNET;
                    vendaItem.TIPOVENDA = item.TIPOVENDA;
                    vendaItem.NTOTALDESCONTOMO = item.NTOTALDESCONTOMO;
                    vendaItem.NTOTALDESCONTO = item.NTOTALDESCONTO;
                    vendaItem.NPERDESCONTO = item.NPERDESCONTO;
                    vendaItem.NVALORDESCONTO = item.NVALORDESCONTO;
                    vendaItem.NCOMISSAOEMPRESA = item.NCOMISSAOEMPRESA;
                    vendaItem.NCOMISSAOEMPRESAMO = item.NCOMISSAOEMPRESAMO;
                    vendaItem.NCOMISSAONORMAL = item.NCOMISSAONORMAL;
                    vendaItem.NCOMISSAONORMALMO = item.NCOMISSAONORMALMO;
                    vendaItem.NCOMISSAOEMPRESACOB = item.NCOMISSAOEMPRESACOB;
                    vendaItem.NIMPORTADORVENDA = item.nimportadorvenda;
                    vendaItem.idReservaAfiliados = item.idReservaAfiliados;
                    vendaItem.NLUCROVENDA = item.NLUCROVENDA;
                    vendaItem.NLUCROVENDAMO = item.NLUCROVENDAMO;
                    vendaItem.NCAMBIOCLIENTE = item.NCAMBIOCLIENTE;
                    vendaItem.NCAMBIOFORNECEDOR = item.NCAMBIOFORNECEDOR;
                    vendaItem.NPERCOMISSAOREPASSE = item.NPERCOMISSAOREPASSE;
                    vendaItem.NTOTALREPASSE = item.NTOTALREPASSE;
                    vendaItem.NTOTALREPASSEMO = item.NTOTALREPASSEMO;
                    vendaItem.NCOMISSAOREPASSE = item.NCOMISSAOREPASSE;
                    vendaItem.NCOMISSAOREPASSEMO = item.NCOMISSAOREPASSEMO;
                    vendaItem.NCOMISSAONORMALREPASSE = item.NCOMISSAONORMALREPASSE;
                    vendaItem.NCOMISSAONORMALREPASSEMO = item.NCOMISSAONORMALREPASSEMO;
                    vendaItem.NETCLIENTE = item.NETCLIENTE;
                    vendaItem.NETCLIENTEMO = item.NETCLIENTEMO;
                    vendaItem.NLUCROVENDA = item.NLUCROVENDA;
                    vendaItem.NLUCROVENDAMO = item.NLUCROVENDAMO;
                    vendaItem.NPERORIGINAL = item.NPERORIGINAL;
                    vendaItem.NMARKUP = item.NMARKUP;
                    vendaItem.NPEREMISSOR = item.NPEREMISSOR;
                    vendaItem.NCOMISSAOEMISSOR = item.NCOMISSAOEMISSOR;
                    vendaItem.NCOMISSAOEMISSORMO = item.NCOMISSAOEMISSORMO;
                    var IdSequenciaGeradoItens = 0;
                    vendaItem.ondegravou = item.ondegravou;
                    // After the insert, `chave` holds the generated item id. That id serves as the
                    // voucher, links passengers and tickets, and keys the payment allocation.
                    vendaItem.InsertObj(1, true);
                    IdSequenciaGeradoItens = vendaItem.chave;
                    // Verificar se ItensPaxs contém a chave IDSEQITENS
                    if (itemPaxs.ContainsKey(vendaItem.IDSEQITENS))
                    {
                        // Recuperar o valor associado à chave IDSEQITENS
                        var itensRelacionados = itemPaxs[vendaItem.IDSEQITENS] as Dictionary<string, Paxs>;
                        if (itensRelacionados != null)
                        {
                            // Passes the shared transaction, the sale id, the newly generated item
                            // id and the item sequence, so the item's passengers are written
                            // inside the same unit of work.
                            RegistrarPaxII(vendas.trasacao, itensRelacionados, vendaItem.IDVENDA, IdSequenciaGeradoItens, vendaItem.IDSEQITENS, "");
                        }
                    }

                    // Items with a locator stamp the matching affiliate ticket rows with the
                    // generated item id and the current time. This write is committed right away
                    // on `ingressosAfiliadosItem`'s own `trasacao`, not at the final
                    // `fechaTransacao`.
                    if (!string.IsNullOrEmpty(vendaItem.DSRESERVA))
                    {
                        using (var ingressosAfiliadosItem = new cIngressosAfiliados())
                        {
                            ingressosAfiliadosItem.AllClean();
                            ingressosAfiliadosItem.addWhere("Localizador", vendaItem.DSRESERVA);
                            ingressosAfiliadosItem.addCampo("IDITEM", IdSequenciaGeradoItens, true);
                            ingressosAfiliadosItem.addCampo("DataEmissao", DateTime.Now, true);
                            ingressosAfiliadosItem.Update(1);
                            ingressosAfiliadosItem.trasacao.Commit();
                        }
                    }

                    // Generates receivables for this item from the header currently held in
                    // `vendas`. That is why a new sale reloads the full header before the counts
                    // update above.
                    contas.gerarContasVenda(vendas, 1, true, vendaItem.IDSEQITENS, "0");

                    var importados = new IntegradorController.ItensImportados();
                    importados.idVenda = vendaItem.IDVENDA;
                    importados.Voucher = IdSequenciaGeradoItens;
                    importados.idSeqItens = vendaItem.IDSEQITENS;
                    importados.idServico = vendaItem.IDSERVICO;
                    importados.Servico = vendaItem.DSDESCRICAO1;
                    importados.idCombo = vendaItem.idPacoteItem;
                    importados.ReservaAfiliados = vendaItem.idReserva;
                    importados.idItemAfiliados = vendaItem.idReservaAfiliados;
                    // `TotalItem` is in the item's currency. `ValorDistribuido` starts at 0 and
                    // grows only in the distribution stage.
                    itensImportados.Add(new ItemInjetado { IdItem = IdSequenciaGeradoItens, TotalItem = vendaItem.NTOTALITEM, IdMoeda = vendaItem.IDMOEDA, Cambio = vendaItem.NCAMBIOCLIENTE, ValorDistribuido = 0 });
                    ItensImportados.Add(importados);
                }
            }
            catch (Exception ex)
            {
                vendas.cancelaTransacao();
                throw new Exception($"#Erro ao salvar itens Afiliados: {ex.Message}");
            }
            try
            {
                foreach (CartoesDaVenda pagamento in Pagamentos)
                {
                    // 3. Preenchimento dos dados de pagamentos/cartões
                    vendaCartao.idAgrupamentoPagamento = pagamento.idAgrupamentoPagamento;
                    // Every payment is recorded in currency 1 with exchange rate 1, whatever the
                    // incoming payment carries.
                    vendaCartao.idMoeda = 1;
                    vendaCartao.IdOperadora = pagamento.IdOperadora;
                    vendaCartao.IdVenda = Vendas.idVenda;
                    vendaCartao.dDataEmissao = pagamento.dDataEmissao;
                    vendaCartao.dPrimeiroVcto = pagamento.dPrimeiroVcto;
                    vendaCartao.dsAutorizacao = pagamento.dsAutorizacao;
                    vendaCartao.dsnome = pagamento.dsnome;
                    vendaCartao.localizador = pagamento.localizador;
                    vendaCartao.nNumeroCartao = pagamento.nNumeroCartao;
                    vendaCartao.dsTipo = pagamento.dsTipo;
                    vendaCartao.nCambio = 1;
                    vendaCartao.nNumParcelas = pagamento.nNumParcelas;
                    // Amounts are converted through double before becoming decimal, so a value
                    // that cannot be parsed throws here and rolls back the sale.
                    vendaCartao.nTaxaAntecip = (decimal)Convert.ToDouble(pagamento.nTaxaAntecip);
                    vendaCartao.nTaxaCC = (decimal)Convert.ToDouble(pagamento.nTaxaCC);
                    vendaCartao.nValorCartao = (decimal)Convert.ToDouble(pagamento.nValorCartao);
                    vendaCartao.nValorCartaoMO = (decimal)Convert.ToDouble(pagamento.nValorCartaoMO);
                    vendaCartao.nValorLiquido = (decimal)Convert.ToDouble(pagamento.nValorLiquido);
                    vendaCartao.nValorLiquidoMO = (decimal)Convert.ToDouble(pagamento.nValorLiquidoMO);
                    vendaCartao.tpConta = pagamento.tpConta;
                    // Payments are tied to the webhook reservation id, not to each item's own
                    // affiliate reservation.
                    vendaCartao.idReservaAfiliados = reserva.id_reserva;
                    vendaCartao.InsertObj(1, true);

                    var pagamentoAtual = new PagamentoInjetado();
                    // The generated key and amount must be read before `AllClean` below wipes
                    // them. Both the available and the total amount start at the full card value.
                    pagamentoAtual.IdPagamento = vendaCartao.chave;
                    pagamentoAtual.ValorTotal = vendaCartao.nValorCartao;
                    pagamentoAtual.ValorDisponivel = vendaCartao.nValorCartao;
                    pagamentoAtual.Autorizacao = vendaCartao.dsAutorizacao;

                    pagamentosImportados.Add(pagamentoAtual);
                    // Clears the object so the next payment's insert starts without the previous
                    // key or fields.
                    vendaCartao.AllClean();

                }
            }
            catch (Exception ex)
            {
                vendas.cancelaTransacao();
                throw new Exception($"#Erro ao salvar Pagamentos Afiliados: {ex.Message}");
            }
            try
            {
                // Allocates payments greedily, taking items in insertion order and payments in
                // insertion order. Example: items of 100 and 50 with payments of 120 and 40 give
                // item 1 100 from P1, then item 2 20 from P1 and 30 from P2, leaving 10 on P2. An
                // item still not covered when payments run out keeps its remainder unallocated.
                cPagamentosDistribuidos pagamentosDistribuidos = new cPagamentosDistribuidos(vendas.trasacao);
                cVendaItensReceptivo vendaItens = new cVendaItensReceptivo(vendas.trasacao);
                foreach (var item in itensImportados)
                {
                    decimal valorRestanteItem = item.TotalItem;
                    // Buscar todos os pagamentos
                    List<PagamentoInjetado> pagamentosValidos = pagamentosImportados.Where(p => p.ValorDisponivel > 0).ToList();
                    foreach (var pagamento in pagamentosValidos)
                    {
                        // Stops once the item is covered, so later payments keep their balance for
                        // the following items.
                        if (valorRestanteItem <= 0)
                            break;
                        // Determinar quanto desse pagamento pode ser alocado ao item
                        decimal valorAlocado = Math.Min(valorRestanteItem, pagamento.ValorDisponivel);
                        if (valorAlocado > 0)
                        {
                            pagamentosDistribuidos.AllClean();
                            pagamentosDistribuidos.Item = item.IdItem;
                            pagamentosDistribuidos.Pagamento = pagamento.IdPagamento;
                            pagamentosDistribuidos.Venda = Vendas.idVenda;
                            pagamentosDistribuidos.Valor = valorAlocado;
                            pagamentosDistribuidos.InsertObj(1, true);

                            // Atualizar valores restantes
                            pagamento.ValorDisponivel -= valorAlocado;
                            valorRestanteItem -= valorAlocado;
                            item.ValorDistribuido += valorAlocado;
                        }
                    }
                    // Only items that received some allocation are updated. An item with nothing
                    // allocated keeps its paid fields unchanged.
                    if (item.ValorDistribuido > 0)
                    {
                        var valorConversao = item.ValorDistribuido;
                        // Currency 1 is used without conversion. Otherwise the distributed amount
                        // is converted back with the item's client exchange rate `Cambio` through
                        // the loaded currency's `calcularCambioInverso`.
                        if (item.IdMoeda != 1)
                        {
                            var moeda = new cMoeda(vendas.trasacao);
                            moeda.addWhere("idmoeda", item.IdMoeda);
                            moeda.CarregarObj();
                            valorConversao = moeda.calcularCambioInverso(item.ValorDistribuido, item.Cambio);
                        }
                        // Takes the authorization of the first payment whose value is not an empty
                        // string, whether or not that payment funded this item. If none is found,
                        // or the value is null, an empty string is written.
                        var proximoPagamento = (pagamentosImportados.FirstOrDefault(p => p.Autorizacao != "") ?.Autorizacao)??"";
                        vendaItens.AllClean();
                        // NPAGOCCCREDITO gets the raw distributed sum and NPAGOCCCREDITOMO gets
                        // the converted value. Both are equal when the item is in currency 1.
                        vendaItens.addCampo("NPAGOCCCREDITO", item.ValorDistribuido, true);
                        vendaItens.addCampo("NPAGOCCCREDITOMO", valorConversao, true);
                        vendaItens.addCampo("DSAUTORIZACAO", proximoPagamento, true);
                        vendaItens.addWhere("iditem", item.IdItem);
                        vendaItens.Update(1);
                    }
                }
            }
            catch (Exception ex)
            {
                vendas.cancelaTransacao();
                throw new Exception($"#Erro na Distribuição Automática de Pagamentos: {ex.Message}");
            }
            // Reached only if all four stages succeeded. Any earlier failure has already called
            // `cancelaTransacao` and thrown.
            vendas.fechaTransacao();
        }
    }
}
