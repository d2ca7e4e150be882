/*
 * Expands one imported combo product into one sale-item row per service the combo contains, all
 * inside the caller's SQL transaction. The routine fetches the combo's services for the activity
 * date, builds the passenger groups once, and loads the sale once. It then prices each service in
 * turn: issuer unit and commission category, supplier, sale and net tariffs with an optional
 * promotional discount, totals, reseller share, profit and issuer commission. It then inserts the
 * item, its passengers and its receivables. A by-ref counter numbers the items across calls, and
 * the sale header's passenger counts are written only until one item carries a non-zero count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Data;
using Seguranca;
using System.Data.SqlClient;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {
        /// <summary>
        /// Writes every service of combo idCombo as its own item of sale idVenda, using IDSEQITENS
        /// values from sequenciaItens onward and leaving the counter one past the last number used.
        /// Any failed lookup throws, which leaves the caller's transaction to deal with rows
        /// already inserted for earlier services.
        /// </summary>
        private static void salvarItemComboII(SqlTransaction trasacao, VendaAfiliados venda, int idCombo, List<Pagamento> Pagamentos, Produtos Produtos,
            List<Dictionary<string, string>> ListaDeCartoes, int idVenda, ref int sequenciaItens)
        {
            // Each data-access object is built on the caller's transaction, so every read and
            // write in the loop shares it; the same instances are reused for every service.
            cVendasEmissivo VENDASEM = new cVendasEmissivo(trasacao);
            cVendaItensReceptivo vendaItensReceptivo = new cVendaItensReceptivo(trasacao);
            cCartoesDaVenda VendaCartoes = new cCartoesDaVenda(trasacao);
            cPaxReceptivo paxReceptivo = new cPaxReceptivo(trasacao);
            cPessoas PESSOAS = new cPessoas(trasacao);
            cUsuario USUARIO = new cUsuario(trasacao);
            cContas CONTAS = new cContas(trasacao);

            int tipoTransfer = 0;
            List<Dictionary<string, dynamic>> ItensCombo = new List<Dictionary<string, dynamic>>();
            Dictionary<string, Paxs> dictPax = new Dictionary<string, Paxs>();
            bool tourLimber = false;
            cTarifarios.TarifaItem tarifaItem = new cTarifarios.TarifaItem();
            using (cTarifariosPacoteServico tarifarioPacote = new cTarifariosPacoteServico())
            {
                // Returns one dictionary per service, with keys such as idServico, dsServico,
                // idTarifario, idTarifarioPacoteServico, dsCateg and idFornecedor, all read in the
                // loop below.
                ItensCombo = tarifarioPacote.buscarItensCombo(idCombo, Produtos.DataAtividade);

                // A combo with no priced services for the activity date is an error, not an empty
                // import, so nothing is written for it.
                if (ItensCombo.Count == 0)
                {
                    throw new Exception(string.Format("Não foi possível encontrar a tarifa do combo {0} - {1}", idCombo, venda.idReserva));
                }
            }

            // Fills dictPax with the quantity per passenger type (keys ADT, CHD, COLO, MI, RED,
            // FREE) and returns the transfer type; both are computed once and used for every
            // service of the combo.
            tipoTransfer = MontarDadosDosPaxsDoItem(Produtos, dictPax);
            // The match is case-sensitive and can be anywhere in the description; when true, every
            // sale tariff below goes through CalcularDescontoItem with descontoPromocional.
            bool definirRegraDesconto = Produtos.Descricao.Contains("DESCONTO") ? true : false;
            // Becomes true after the first service whose passenger counts were written to the sale
            // header, so later services don't write them again.
            bool regraModalidadeCategoriaItens = false;

            // Created once and reused for every service's issuer-commission calculation.
            cPerEmissorDife comissaoEmissorDelficinte = new cPerEmissorDife(VENDASEM.trasacao);

            // The sale is loaded once for every item: the pass-on lookup and the receivables read
            // its company and client, whether or not the sale already had an OS.
            VENDASEM.addWhere("idVenda", idVenda);
            VENDASEM.CarregarObj();


            // Services are handled in the order the tariff lookup returns them, and that order
            // sets their IDSEQITENS values.
            foreach (Dictionary<string, dynamic> item in ItensCombo)
            {
                // Both a null and a zero service id stop the whole import for this reservation.
                if (item["idServico"] == null || item["idServico"] == 0)
                {
                    throw new Exception(string.Format("Serviço <b>{0}</b> do combo  <b>{1}</b>  não foi encontrada, Reserva: {2}", item["dsServico"], idCombo, venda.idReserva));
                }
                // These fields are set again on every pass because AllClean resets the item object
                // at the end of each iteration.
                vendaItensReceptivo.IDVENDA = idVenda;
                vendaItensReceptivo.idProdutoAfiliados = Produtos.idProduto;
                vendaItensReceptivo.ORIGEM = "ITENS";
                vendaItensReceptivo.idEmissorItem = venda.idUsuario;
                vendaItensReceptivo.idPacoteItem = idCombo;
                // AllClean runs before each new filter because the same USUARIO object is reused
                // on every pass.
                USUARIO.AllClean();
                USUARIO.addWhere("idpessoa", vendaItensReceptivo.idEmissorItem);
                USUARIO.CarregarObj();
                // When the issuer has no user record the item falls back to unit 7.
                if (USUARIO.temregistro)
                {
                    vendaItensReceptivo.IDUNIDADE = USUARIO.idunidade;
                }
                else
                    vendaItensReceptivo.IDUNIDADE = 7;
                PESSOAS.AllClean();
                PESSOAS.addWhere("idpessoa", vendaItensReceptivo.idEmissorItem);
                PESSOAS.Carregar();

                // Default only; the checks below either replace it or throw.
                vendaItensReceptivo.IDCATEGORIACOMISSAO = ComissaoCategoriaExterna;
                string idCategPessoa = "";
                // The category field can hold several codes joined by '-'; the last USUVE or USUVI
                // found wins, so "USUVI-USUVE" gives USUVE.
                foreach (string idCateg in PESSOAS.getValorAsString("idCategoria").Split('-'))
                {
                    if (idCateg == "USUVE")
                    {
                        idCategPessoa = "USUVE";
                    }
                    else if (idCateg == "USUVI")
                    {
                        idCategPessoa = "USUVI";
                    }
                }

                // An issuer with neither category can't be given a commission category, so the
                // import stops.
                if (idCategPessoa != "USUVE" && idCategPessoa != "USUVI")
                {
                    throw new Exception(string.Format("Emissor {0} Nao Encontrado Reserva:{1}", vendaItensReceptivo.idEmissorItem, venda.idReserva));
                }

                // USUVE issuers get ComissaoCategoriaExterna and USUVI issuers get
                // ComissaoCategoria.
                if (idCategPessoa == "USUVE")
                {
                    vendaItensReceptivo.IDCATEGORIACOMISSAO = ComissaoCategoriaExterna;
                }
                else if (idCategPessoa == "USUVI")
                {
                    vendaItensReceptivo.IDCATEGORIACOMISSAO = ComissaoCategoria;
                }
                // DDATARESERVA is replaced by the sale's CreatedAt further down, and that later
                // value is the one sent to the commission lookup.
                vendaItensReceptivo.DDATARESERVA = Produtos.CreatedAt;
                vendaItensReceptivo.DDATAEMISSAOITEM = Produtos.CreatedAt;
                vendaItensReceptivo.IDLEADSPDV = 1;
                // Every passenger type counts, FREE included, so with 2 ADT, 1 CHD and 1 FREE,
                // NPAX and NQUANTIDADE are both 4.
                vendaItensReceptivo.NPAX = dictPax.Sum(pax => pax.Value.quantidade);
                vendaItensReceptivo.NQUANTIDADE = vendaItensReceptivo.NPAX;

                vendaItensReceptivo.idTipoTransfer = tipoTransfer;
                vendaItensReceptivo.IDSERVICO = item["idServico"];
                vendaItensReceptivo.DSSERVICO = item["dsServico"];
                vendaItensReceptivo.IDTARIFASERVICO = item["idTarifario"];
                // Only services in category "I" get the NAO EMITIDO status; others keep whatever
                // IDSTATUSSERVICO the object holds.
                if (item["dsCateg"] == "I")
                {
                    using (cStatusServicos statusServico = new cStatusServicos())
                    {
                        statusServico.addWhere("dsstatusservico", "NAO EMITIDO");
                        statusServico.Carregar();
                        vendaItensReceptivo.IDSTATUSSERVICO = statusServico.getValorAsInt("idstatusservico");
                    }
                }
                // A service with no supplier on the combo gets the supplier id stored under the
                // onasys key of the first fornecedornaolocalizado integrator row.
                if (item["idFornecedor"] != 0)
                {
                    vendaItensReceptivo.IDFORNECEDOR = item["idFornecedor"];
                }
                else
                {
                    List<Dictionary<string, string>> emissivoNaoLocalizado = funcoes.BuscarDadosIntegrador("fornecedornaolocalizado", true);
                    vendaItensReceptivo.IDFORNECEDOR = Convert.ToInt32(emissivoNaoLocalizado[0]["onasys"]);
                }

                using (cServicos servico = new cServicos())
                {
                    servico.addWhere("IdServico", vendaItensReceptivo.IDSERVICO);
                    servico.Carregar();
                    // Reassigned on each pass, so the flag always reflects the current service.
                    tourLimber = servico.getValorAsInt("skuLimber") == 1;
                }

                // Only services flagged with skuLimber = 1 carry the product's reservation number
                // as hotel locator; all others get an empty string.
                vendaItensReceptivo.DSLOCALIZADORHOTEL = tourLimber ? Produtos.nReserva : "";

                // Prices the service for the same pax groups and transfer type; the returned
                // TarifaItem holds a Tarifa and a NetBase per type (ADT, CHD, INF, SNR, RED).
                tarifaItem = BuscarTarifaComboPorServico(
                        dictPax,
                        tipoTransfer,
                        Convert.ToInt32(item["idTarifarioPacoteServico"]),
                        1,
                        Produtos.DataAtividade,
                        item["dsCateg"].ToString(), idCombo, vendaItensReceptivo.IDSERVICO);

                // The INF and SNR prices map to the COLO and MIDADE fields of the item, matching
                // the COLO and MI pax keys.
                vendaItensReceptivo.VLADULTOVENDABASEMO = tarifaItem.ADT.Tarifa;
                vendaItensReceptivo.VLCHDVENDABASEMO = tarifaItem.CHD.Tarifa;
                vendaItensReceptivo.VLINFVENDABASEMO = tarifaItem.INF.Tarifa;
                vendaItensReceptivo.VLSENIORVENDABASEMO = tarifaItem.SNR.Tarifa;
                vendaItensReceptivo.VLREDVENDABASEMO = tarifaItem.RED.Tarifa;

                vendaItensReceptivo.NTARIFAADT = vendaItensReceptivo.VLADULTOVENDABASEMO;
                vendaItensReceptivo.NTARIFACHD = vendaItensReceptivo.VLCHDVENDABASEMO;
                vendaItensReceptivo.NTARIFACOLO = vendaItensReceptivo.VLINFVENDABASEMO;
                vendaItensReceptivo.NTARIFAMIDADE = vendaItensReceptivo.VLSENIORVENDABASEMO;
                vendaItensReceptivo.NTARIFARED = vendaItensReceptivo.VLREDVENDABASEMO;

                // Discounted sale tariffs; the same values are computed again from the base prices
                // further down, and those later assignments are the ones the totals use.
                vendaItensReceptivo.NTARIFAADT = (definirRegraDesconto == true) ? Utils.CalcularDescontoItem("*", vendaItensReceptivo.NTARIFAADT, descontoPromocional) : vendaItensReceptivo.NTARIFAADT;
                vendaItensReceptivo.NTARIFAADTMO = vendaItensReceptivo.NTARIFAADT;

                vendaItensReceptivo.NTARIFACHD = (definirRegraDesconto == true) ? Utils.CalcularDescontoItem("*", vendaItensReceptivo.NTARIFACHD, descontoPromocional) : vendaItensReceptivo.NTARIFACHD;
                vendaItensReceptivo.NTARIFACHDMO = vendaItensReceptivo.NTARIFACHD;

                vendaItensReceptivo.NTARIFACOLO = (definirRegraDesconto == true) ? Utils.CalcularDescontoItem("*", vendaItensReceptivo.NTARIFACOLO, descontoPromocional) : vendaItensReceptivo.NTARIFACOLO;
                vendaItensReceptivo.NTARIFACOLOMO = vendaItensReceptivo.NTARIFACOLO;

                vendaItensReceptivo.NTARIFAMIDADE = (definirRegraDesconto == true) ? Utils.CalcularDescontoItem("*", vendaItensReceptivo.NTARIFAMIDADE, descontoPromocional) : vendaItensReceptivo.NTARIFAMIDADE;
                vendaItensReceptivo.NTARIFAMIDADEMO = vendaItensReceptivo.NTARIFAMIDADE;

                vendaItensReceptivo.NTARIFARED = (definirRegraDesconto == true) ? Utils.CalcularDescontoItem("*", vendaItensReceptivo.NTARIFARED, descontoPromocional) : vendaItensReceptivo.NTARIFARED;
                vendaItensReceptivo.NTARIFAREDMO = vendaItensReceptivo.NTARIFARED;

                // Net base values are copied unchanged into both the base and the MO fields; no
                // discount applies to net.
                vendaItensReceptivo.NTARIFANETADTBASEMO = tarifaItem.ADT.NetBase;
                vendaItensReceptivo.NTARIFANETADTBASE = vendaItensReceptivo.NTARIFANETADTBASEMO;
                vendaItensReceptivo.NTARIFANETCHDBASEMO = tarifaItem.CHD.NetBase;
                vendaItensReceptivo.NTARIFANETCHDBASE = vendaItensReceptivo.NTARIFANETCHDBASEMO;
                vendaItensReceptivo.NTARIFANETCOLOBASEMO = tarifaItem.INF.NetBase;
                vendaItensReceptivo.NTARIFANETCOLOBASE = vendaItensReceptivo.NTARIFANETCOLOBASEMO;
                vendaItensReceptivo.NTARIFANETMIBASEMO = tarifaItem.SNR.NetBase;
                vendaItensReceptivo.NTARIFANETMIBASE = vendaItensReceptivo.NTARIFANETMIBASEMO;
                vendaItensReceptivo.NTARIFANETREDBASEMO = tarifaItem.RED.NetBase;
                vendaItensReceptivo.NTARIFANETREDBASE = vendaItensReceptivo.NTARIFANETREDBASEMO;
                // FREE passengers have no net cost, so they add nothing to NTOTALNET.
                vendaItensReceptivo.NTARIFANETFREE = vendaItensReceptivo.NTARIFANETFREEMO = 0;
                // Final sale tariff per type, from the untouched base price, discounted only when
                // the product description asked for it.
                vendaItensReceptivo.NTARIFAADT = (definirRegraDesconto == true) ? Utils.CalcularDescontoItem("*", vendaItensReceptivo.VLADULTOVENDABASEMO, descontoPromocional) : vendaItensReceptivo.VLADULTOVENDABASEMO;
                vendaItensReceptivo.NTARIFAADTMO = vendaItensReceptivo.NTARIFAADT;

                vendaItensReceptivo.NTARIFACHD = (definirRegraDesconto == true) ? Utils.CalcularDescontoItem("*", vendaItensReceptivo.VLCHDVENDABASEMO, descontoPromocional) : vendaItensReceptivo.VLCHDVENDABASEMO;
                vendaItensReceptivo.NTARIFACHDMO = vendaItensReceptivo.NTARIFACHD;

                vendaItensReceptivo.NTARIFACOLO = (definirRegraDesconto == true) ? Utils.CalcularDescontoItem("*", vendaItensReceptivo.VLINFVENDABASEMO, descontoPromocional) : vendaItensReceptivo.VLINFVENDABASEMO;
                vendaItensReceptivo.NTARIFACOLOMO = vendaItensReceptivo.NTARIFACOLO;

                vendaItensReceptivo.NTARIFAMIDADE = (definirRegraDesconto == true) ? Utils.CalcularDescontoItem("*", vendaItensReceptivo.VLSENIORVENDABASEMO, descontoPromocional) : vendaItensReceptivo.VLSENIORVENDABASEMO;
                vendaItensReceptivo.NTARIFAMIDADEMO = vendaItensReceptivo.NTARIFAMIDADE;

                vendaItensReceptivo.NTARIFARED = (definirRegraDesconto == true) ? Utils.CalcularDescontoItem("*", vendaItensReceptivo.VLREDVENDABASEMO, descontoPromocional) : vendaItensReceptivo.VLREDVENDABASEMO;
                vendaItensReceptivo.NTARIFAREDMO = vendaItensReceptivo.NTARIFARED;

                // The net tariff per type equals the net base returned by the tariff lookup.
                vendaItensReceptivo.NTARIFANETADT = vendaItensReceptivo.NTARIFANETADTBASEMO;
                vendaItensReceptivo.NTARIFANETADTMO = vendaItensReceptivo.NTARIFANETADT;

                vendaItensReceptivo.NTARIFANETCHD = vendaItensReceptivo.NTARIFANETCHDBASEMO;
                vendaItensReceptivo.NTARIFANETCHDMO = vendaItensReceptivo.NTARIFANETCHD;
                vendaItensReceptivo.NTARIFANETCOLO = vendaItensReceptivo.NTARIFANETCOLOBASEMO;
                vendaItensReceptivo.NTARIFANETCOLOMO = vendaItensReceptivo.NTARIFANETCOLO;

                vendaItensReceptivo.NTARIFANETMIDADE = vendaItensReceptivo.NTARIFANETMIBASEMO;
                vendaItensReceptivo.NTARIFANETMIDADEMO = vendaItensReceptivo.NTARIFANETMIDADE;
                vendaItensReceptivo.NTARIFANETRED = vendaItensReceptivo.NTARIFANETREDBASEMO;
                vendaItensReceptivo.NTARIFANETREDMO = vendaItensReceptivo.NTARIFANETRED;
                // Sale and net prices are both recorded in currency 1, which fits the exchange
                // rates of 1 set below.
                vendaItensReceptivo.IDMOEDA = 1;
                vendaItensReceptivo.IDMOEDANET = 1;



                //QUANTIDADES DE PAX SEGUIDA PELO TARIFADOR
                vendaItensReceptivo.NADT = dictPax.ContainsKey("ADT") ? dictPax["ADT"].quantidade : 0;
                // A type missing from dictPax counts as zero, so it adds nothing to the totals.
                vendaItensReceptivo.NCHD = dictPax.ContainsKey("CHD") ? dictPax["CHD"].quantidade : 0;
                vendaItensReceptivo.NCOLO = dictPax.ContainsKey("COLO") ? dictPax["COLO"].quantidade : 0;
                vendaItensReceptivo.NMIDADE = dictPax.ContainsKey("MI") ? dictPax["MI"].quantidade : 0;
                vendaItensReceptivo.RED = dictPax.ContainsKey("RED") ? dictPax["RED"].quantidade : 0;
                vendaItensReceptivo.FREE = dictPax.ContainsKey("FREE") ? dictPax["FREE"].quantidade : 0;
                //DEFININDO OS TIPOS DE ENTRADA
                vendaItensReceptivo.tipoEntradaADT = "INTEIRA";
                vendaItensReceptivo.tipoEntradaCHD = "MEIA";
                vendaItensReceptivo.tipoEntradaINF = "MEIA";
                vendaItensReceptivo.tipoEntradaRED = "MEIA";
                vendaItensReceptivo.tipoEntradaSNR = "MEIA";
                vendaItensReceptivo.tipoEntradaFREE = "FREE";

                // Only when the sale has no OS: the sale is reloaded and its ADT, CHD, COLO and MI
                // counts are overwritten from this item; RED and FREE are not written to the
                // header.
                if (Convert.ToInt32(venda.OS) == 0 && !regraModalidadeCategoriaItens)
                {
                    VENDASEM.AllClean();
                    VENDASEM.addWhere("idVenda", idVenda);
                    VENDASEM.CarregarObj();

                    VENDASEM.nAdt = vendaItensReceptivo.NADT;
                    VENDASEM.nChd = vendaItensReceptivo.NCHD;
                    VENDASEM.nColo = vendaItensReceptivo.NCOLO;
                    VENDASEM.nMidade = vendaItensReceptivo.NMIDADE;
                    VENDASEM.UpdateObj(1, true);

                    // Once any of the four counts is positive the header is not touched again; if
                    // all are zero the next service tries again.
                    if (VENDASEM.nAdt > 0 || VENDASEM.nChd > 0 || VENDASEM.nColo > 0 || VENDASEM.nMidade > 0)
                    {
                        regraModalidadeCategoriaItens = true;
                    }
                }

                // Example with 2 ADT net 70, 1 CHD net 35: NTOTALNET = 140 + 35 = 175.
                vendaItensReceptivo.NTOTALNET = ((vendaItensReceptivo.NTARIFANETADT * vendaItensReceptivo.NADT) + (vendaItensReceptivo.NTARIFANETCHD * vendaItensReceptivo.NCHD) + (vendaItensReceptivo.NTARIFANETCOLO * vendaItensReceptivo.NCOLO) + (vendaItensReceptivo.NTARIFANETMIDADE * vendaItensReceptivo.NMIDADE) + (vendaItensReceptivo.NTARIFANETRED * vendaItensReceptivo.RED) + (vendaItensReceptivo.NTARIFANETFREE * vendaItensReceptivo.FREE));
                // FREE is left out of the sale total; with 2 ADT at 100 and 1 CHD at 50,
                // NTOTALITEM = 250.
                vendaItensReceptivo.NTOTALITEM = ((vendaItensReceptivo.NTARIFAADT * vendaItensReceptivo.NADT) + (vendaItensReceptivo.NTARIFACHD * vendaItensReceptivo.NCHD) + (vendaItensReceptivo.NTARIFACOLO * vendaItensReceptivo.NCOLO) + (vendaItensReceptivo.NTARIFAMIDADE * vendaItensReceptivo.NMIDADE) + (vendaItensReceptivo.NTARIFARED * vendaItensReceptivo.RED));
                vendaItensReceptivo.NTOTALITEMMO = vendaItensReceptivo.NTOTALITEM;

                // Per-unit averages across all passengers; this relies on NQUANTIDADE being
                // non-zero, since no guard precedes these divisions. For the example, 175 / 3 =
                // 58.33 net and 250 / 3 = 83.33 sale.
                vendaItensReceptivo.NTARIFANET = vendaItensReceptivo.NTOTALNET / vendaItensReceptivo.NQUANTIDADE;
                vendaItensReceptivo.NTARIFANETMO = vendaItensReceptivo.NTARIFANET;
                vendaItensReceptivo.NTOTALNETMO = vendaItensReceptivo.NTOTALNET;
                decimal total_net = vendaItensReceptivo.NTOTALNET;

                vendaItensReceptivo.NTARIFA = vendaItensReceptivo.NTOTALITEM / vendaItensReceptivo.NQUANTIDADE;
                vendaItensReceptivo.NTARIFAMO = vendaItensReceptivo.NTARIFA;
                // Presentation and check-in dates both come from the product's activity date,
                // converted from its stored form.
                vendaItensReceptivo.DATAAPRESENTACAO = Convert.ToDateTime(Produtos.DataAtividade);
                vendaItensReceptivo.DDATAIN = Convert.ToDateTime(Produtos.DataAtividade);
                vendaItensReceptivo.DDATARESERVA = venda.CreatedAt;
                vendaItensReceptivo.TIPOVENDA = "EXTRA";

                vendaItensReceptivo.NTOTALDESCONTOMO = 0;
                vendaItensReceptivo.NTOTALDESCONTO = 0;
                // Company commission per unit is the sale-minus-net margin averaged over all
                // units: (250 - 175) / 3 = 25.
                vendaItensReceptivo.NCOMISSAOEMPRESA = (vendaItensReceptivo.NTOTALITEM - vendaItensReceptivo.NTOTALNET) / vendaItensReceptivo.NQUANTIDADE;
                vendaItensReceptivo.NCOMISSAOEMPRESAMO = vendaItensReceptivo.NCOMISSAOEMPRESA;
                vendaItensReceptivo.NCOMISSAONORMAL = vendaItensReceptivo.NCOMISSAOEMPRESA;
                vendaItensReceptivo.NCOMISSAONORMALMO = vendaItensReceptivo.NCOMISSAONORMAL;
                vendaItensReceptivo.NCOMISSAOEMPRESACOB = vendaItensReceptivo.NCOMISSAOEMPRESA;
                // The importer reference is AF followed by the reservation id.
                vendaItensReceptivo.NIMPORTADORVENDA = "AF" + venda.idReserva.ToString();

                vendaItensReceptivo.NLUCROVENDA = 0;
                vendaItensReceptivo.NLUCROVENDAMO = 0;


                // Both exchange rates are 1, so the MO and local values computed from them are
                // equal.
                vendaItensReceptivo.NCAMBIOCLIENTE = 1;
                vendaItensReceptivo.NCAMBIOFORNECEDOR = 1;

                DataTable dtRepasse = new DataTable();
                // This lookup runs on the repasse object's own transaction, not the one passed to
                // this method.
                cPerRepasse repasse = new cPerRepasse();
                var transacaoRepasse = repasse.trasacao;
                // The reseller share is looked up by supplier, service, company and client of the
                // sale loaded before the loop.
                dtRepasse = repasse.getSugestaoPercentualComissaoRepasse(transacaoRepasse, vendaItensReceptivo.IDFORNECEDOR.ToString(), vendaItensReceptivo.IDSERVICO.ToString(), VENDASEM.idEmpresa.ToString(), VENDASEM.idCliente.ToString());
                // Only the first row's PerRepasse is used. With no row, the repasse and NETCLIENTE
                // fields are not assigned here.
                if (dtRepasse.Rows.Count > 0)
                {
                    vendaItensReceptivo.NPERCOMISSAOREPASSE = Convert.ToDecimal(dtRepasse.Rows[0]["PerRepasse"]);

                    // Example at 10%: NTOTALREPASSE = 250 × 0.10 = 25, NCOMISSAOREPASSE = 25 / 3 =
                    // 8.33 per pax, NETCLIENTE = 250 - 25 = 225.
                    vendaItensReceptivo.NTOTALREPASSE = vendaItensReceptivo.NTOTALITEM * (vendaItensReceptivo.NPERCOMISSAOREPASSE / 100);
                    vendaItensReceptivo.NTOTALREPASSEMO = vendaItensReceptivo.NTOTALREPASSE;

                    vendaItensReceptivo.NCOMISSAOREPASSE = vendaItensReceptivo.NTOTALREPASSE / vendaItensReceptivo.NPAX;
                    vendaItensReceptivo.NCOMISSAOREPASSEMO = vendaItensReceptivo.NCOMISSAOREPASSE;

                    vendaItensReceptivo.NCOMISSAONORMALREPASSE = vendaItensReceptivo.NCOMISSAOREPASSE;
                    vendaItensReceptivo.NCOMISSAONORMALREPASSEMO = vendaItensReceptivo.NCOMISSAOREPASSE;

                    vendaItensReceptivo.NETCLIENTE = vendaItensReceptivo.NTOTALITEM - vendaItensReceptivo.NTOTALREPASSE;
                    vendaItensReceptivo.NETCLIENTEMO = vendaItensReceptivo.NETCLIENTE;
                }

                // The guard keeps the per-pax divisions from running with no passengers.
                if (vendaItensReceptivo.NPAX > 0)
                {
                    // Profit takes the total margin minus every per-pax cost scaled back to the
                    // whole item and the flat guide and parking values; the promoter, card-fee,
                    // guide and parking fields are not set in this method. For the example: 250 -
                    // 175 - 8.33 × 3 = 50.
                    vendaItensReceptivo.NLUCROVENDA = vendaItensReceptivo.NTOTALITEM - 
                        vendaItensReceptivo.NTOTALNET - (vendaItensReceptivo.NCOMISSAOREPASSE * vendaItensReceptivo.NPAX) - (vendaItensReceptivo.NCOMISSAOPROMOTOR * vendaItensReceptivo.NPAX) -
                        ((vendaItensReceptivo.NTAXAANTECCCEMPRESA + vendaItensReceptivo.NTAXACCEMPRESA) * vendaItensReceptivo.NPAX) - vendaItensReceptivo.VLGUIA - vendaItensReceptivo.VLESTACIONAMENTO;
                    // The MO figure is converted with NCAMBIOCLIENTE before both are divided by
                    // NPAX, so 50 becomes 16.67 per pax in each.
                    vendaItensReceptivo.NLUCROVENDAMO = vendaItensReceptivo.NLUCROVENDA / vendaItensReceptivo.NCAMBIOCLIENTE;
                    vendaItensReceptivo.NLUCROVENDA = vendaItensReceptivo.NLUCROVENDA / vendaItensReceptivo.NPAX;
                    vendaItensReceptivo.NLUCROVENDAMO = vendaItensReceptivo.NLUCROVENDAMO / vendaItensReceptivo.NPAX;
                }

                // The issuer commission is computed on the item totals, not per pax: tariff id,
                // commission category, total sale, total net, supplier rate, service, reservation
                // date and sale type are passed in.
                cPerEmissorDife PerEmissorDIFE = comissaoEmissorDelficinte;
                string tarifa = vendaItensReceptivo.IDTARIFASERVICO.ToString();
                string catcom = vendaItensReceptivo.IDCATEGORIACOMISSAO.ToString();
                decimal valor = vendaItensReceptivo.NTOTALITEM;
                decimal total_net2 = total_net;
                decimal valor_dolar = vendaItensReceptivo.NCAMBIOFORNECEDOR;
                string idservico = vendaItensReceptivo.IDSERVICO.ToString();
                // The reservation date sent here is the sale's CreatedAt assigned above, formatted
                // as yyyy-MM-dd.
                string inicio_validade = vendaItensReceptivo.DDATARESERVA.ToString("yyyy-MM-dd");
                string tipovenda = vendaItensReceptivo.TIPOVENDA;
                int idemissor = vendaItensReceptivo.idEmissorItem;
                var comissao_valor = PerEmissorDIFE.Calculacomissaotarifario(tarifa, catcom, valor, total_net2, valor_dolar, idservico, inicio_validade,
                    tipovenda, idemissor);
                vendaItensReceptivo.NPERORIGINAL = comissao_valor.peroriginal;
                vendaItensReceptivo.NMARKUP = comissao_valor.npermkp;
                vendaItensReceptivo.NPEREMISSOR = comissao_valor.percentual;
                // The returned commission covers the whole item, so it is divided by NQUANTIDADE
                // to store a per-unit value, like the other per-unit fields.
                vendaItensReceptivo.NCOMISSAOEMISSOR = comissao_valor.comissao / vendaItensReceptivo.NQUANTIDADE;
                vendaItensReceptivo.NCOMISSAOEMISSORMO = comissao_valor.comissaomo / vendaItensReceptivo.NQUANTIDADE;
                // Marks the row with the import route and the current server time.
                vendaItensReceptivo.ondegravou = String.Format("Integracao Afiliados II - {0}", DateTime.Now);

                int idItes = 0;

                // The current counter value becomes this item's sequence; the passengers and
                // receivables below are linked to the same number.
                vendaItensReceptivo.IDSEQITENS = sequenciaItens;
                vendaItensReceptivo.InsertObj(1, true);
                // chave holds the key of the row just inserted and is passed on so the passengers
                // attach to it.
                idItes = vendaItensReceptivo.chave;
                RegistrarPaxII(trasacao, dictPax, vendaItensReceptivo.IDVENDA, idItes, vendaItensReceptivo.IDSEQITENS, venda.Telefone);
                // Receivables are generated from the sale loaded before the loop, for this item's
                // sequence only.
                CONTAS.gerarContasVenda(VENDASEM, 1, true, vendaItensReceptivo.IDSEQITENS, "0");
                // Advancing the by-ref counter after each insert keeps sequence numbers unique
                // across services and across calls for the same sale.
                sequenciaItens = sequenciaItens + 1;
                // Resets the shared item object so no value from this service carries into the
                // next insert.
                vendaItensReceptivo.AllClean();
            }

        }
    }
}
