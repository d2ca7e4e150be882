/*
 * Turns one combo item from an affiliate reservation into sale item records, and turns the
 * reservation's payments into card entries for the sale. MontaItemCombo first calls
 * MontarDadosDosPaxsDoItemAfiliados to group passengers by type. It then builds one
 * VendaItensReceptivo per combo component returned for the service date, pricing each through
 * BuscarTarifaComboPorServico and the commission and pass-through tables. Sequence numbers and
 * per-item passenger data are shared with the caller through ref parameters, so successive calls
 * keep numbering the same sale. GerarPagamentoAfiliados keeps only paid payments: cash is added to
 * a ref running total, and every other type becomes a card entry net of the operator fee.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Seguranca;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Dynamic;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl

    {
        private static List<VendaItensReceptivo> MontaItemCombo(List<VendaItensReceptivo> itens, ReservaAF reserva, ItemAfiliados itemAf, int idVenda, int idEmissor, ref Dictionary<int, Object> arrayPaxs, ref int sequenciaItem)
        {
            List<Dictionary<string, object>> itensPacote = new List<Dictionary<string, object>>();
            cTarifarios.TarifaItem _tarifaItem = new cTarifarios.TarifaItem();
            VendaItensReceptivo _item = new VendaItensReceptivo();
            Dictionary<string, Paxs> paxs = new Dictionary<string, Paxs>();

            int npaxs = 0;
            // Fills paxs as a side effect and returns 2 for a private product or 1 otherwise; the
            // counts read in the loop below all come from this dictionary.
            int idTipoPacote = MontarDadosDosPaxsDoItemAfiliados(itemAf, ref paxs);
            // An empty product code becomes 0; a non-numeric code makes Convert.ToInt32 throw and
            // aborts the whole item.
            int itemOnasys = !(string.IsNullOrEmpty(itemAf.COD_BRIVERIX_ITEM)) ? Convert.ToInt32(itemAf.COD_BRIVERIX_ITEM) : 0;
            string itemDtServico = itemAf.ITEM_DATA_SERVICO;
            int idCliente = !string.IsNullOrEmpty(reserva.cliente_cod_briverix) ? Convert.ToInt32(reserva.cliente_cod_briverix) : 0;
            int idUnidade = 7;

            // With no issuer passed in, the defaults come from the active "AfiliadosWebHook"
            // record; its default client is used only when the reservation carries no client code.
            if (idEmissor == 0)
            {
                using (cWS ws = new cWS())
                {
                    ws.addWhere("dsws", "AfiliadosWebHook");
                    ws.addWhere("flativo", "1");
                    ws.Carregar();
                    idEmissor = ws.getValorAsInt("idEmissorPadrao");
                    idCliente = idCliente == 0 ? ws.getValorAsInt("idClientePadrao") : idCliente;
                }
            }
            using (cUsuario emissor = new cUsuario())
            {
                emissor.addWhere("idpessoa", idEmissor);
                emissor.CarregarObj();

                // When the user exists, the id becomes that user's idpessoa; otherwise it stays as
                // passed, and the person lookup further down throws if no such person exists
                // either.
                idEmissor = emissor.temregistro ? emissor.idpessoa : idEmissor;
            }
            using (cTarifariosPacoteServico tb = new cTarifariosPacoteServico())
            {
                // Returns the combo's component services valid on the service date, each with
                // idTarifarioPacoteServico, idServico, idFornecedor and dsCateg; every component
                // yields its own sale item.
                itensPacote = tb.buscarItensCombo(itemOnasys, itemDtServico);

                if (itensPacote.Count == 0)
                {
                    throw new Exception(string.Format("Não foi possível encontrar a tarifa do combo {0} - {1}", itemOnasys, itemAf.ITEM_NOME));
                }
            }

            foreach (var itemPacote in itensPacote)
            {
                _item.idTipoTransfer = idTipoPacote;
                // Each count is 0 when its passenger type is absent. FREE passengers are stored
                // but left out of npaxs, so a combo with only FREE passengers is rejected below.
                _item.NADT = paxs.ContainsKey("ADT") ? paxs.FirstOrDefault(x => x.Key == "ADT").Value.quantidade : 0;
                _item.NCHD = paxs.ContainsKey("CHD") ? paxs.FirstOrDefault(x => x.Key == "CHD").Value.quantidade : 0;
                _item.NMIDADE = paxs.ContainsKey("MI") ? paxs.FirstOrDefault(x => x.Key == "MI").Value.quantidade : 0;
                _item.NCOLO = paxs.ContainsKey("COLO") ? paxs.FirstOrDefault(x => x.Key == "COLO").Value.quantidade : 0;
                _item.RED = paxs.ContainsKey("RED") ? paxs.FirstOrDefault(x => x.Key == "RED").Value.quantidade : 0;
                _item.FREE = paxs.ContainsKey("FREE") ? paxs.FirstOrDefault(x => x.Key == "FREE").Value.quantidade : 0;
                npaxs = _item.NADT + _item.NCHD + _item.NMIDADE + _item.NCOLO + _item.RED;

                if (npaxs == 0)
                {
                    throw new Exception(string.Format("Item sem Pax   Cadastrado Afiliados_idReserva {0} Serviço {1} - {2} ", reserva.id_reserva, _item.idServico, itemAf.ITEM_NOME));
                }

                // NQUANTIDADE equals NPAX and is at least 1 here, which keeps the per-unit
                // divisions further down from dividing by zero.
                _item.NPAX = npaxs;
                _item.NQUANTIDADE = _item.NPAX;
                _item.DDATARESERVA = itemAf.ITEM_ATUALIZADO_EM;
                _item.DDATAEMISSAOITEM = itemAf.ITEM_ATUALIZADO_EM;
                _item.dataApresentacao = itemAf.ITEM_DATA_SERVICO;
                _item.DDATAIN = Convert.ToDateTime(_item.dataApresentacao);
                _item.idVenda = idVenda;
                // sequenciaItem is incremented before use and passed by ref, so numbering
                // continues across combos of the same sale; each new sequence is the key in
                // arrayPaxs, and a repeated key would make Add throw.
                _item.idSeqItens = ++sequenciaItem;
                // All components of this combo store the same paxs dictionary instance under their
                // own sequence numbers.
                arrayPaxs.Add(_item.idSeqItens, paxs);
                // Replaces the value set from the passenger tariffs: a first tariff whose product
                // type is "REGULAR", in any case, gives 1, anything else gives 2.
                _item.idTipoTransfer = itemAf.TARIFAS[0].TIPO_PRODUTO.ToUpper() == "REGULAR" ? 1 : 2;
                _item.idtipovenda = 1;
                _item.TIPOVENDA = "EXTRA";
                // The component's tariff is looked up by its package-service id, category, product
                // code and service id, using the grouped passenger data and the presentation date.
                _tarifaItem = BuscarTarifaComboPorServico(paxs, idTipoPacote, Convert.ToInt32(itemPacote["idTarifarioPacoteServico"]), 1, _item.dataApresentacao, itemPacote["dsCateg"].ToString(), itemOnasys, Convert.ToInt32(itemPacote["idServico"]));

                _item.nimportadorvenda = string.Format("AFW{0}", reserva.id_reserva);
                _item.idReserva = reserva.id_reserva;
                _item.idReservaAfiliados = !string.IsNullOrEmpty(itemAf.RESERVA_ITEM_ID) ? Convert.ToInt32(itemAf.RESERVA_ITEM_ID) : 0;
                _item.DSRESERVA = "";
                _item.IDTIPOTARIFARIO = itemAf.TARIFAS[0].TIPO_TARIFA_BRIVERIX_ID != null ? Convert.ToInt32(itemAf.TARIFAS[0].TIPO_TARIFA_BRIVERIX_ID) : 0;

                using (cPessoas u = new cPessoas())
                {
                    // Buscar o hotel no AF
                    int x = int.TryParse(reserva.hospedagem_id, out x) ? x : 0;
                    u.addWhere("idPessoa", x);
                    u.CarregarObj();
                    _item.IDHOTELITEM = u.temregistro ? u.idPessoa : 71;
                }
                _item.DSDESCRICAO2 = reserva.hospedagem_nome;
                _item.idPacoteItem = itemOnasys;
                _item.ORIGEM = "ITENS";
                var idEmissorParceiro = !string.IsNullOrEmpty(itemAf.COD_ID_PARCEIRO_BRIVERIX) ? Convert.ToInt32(itemAf.COD_ID_PARCEIRO_BRIVERIX) : 0;
                _item.idEmissorItem = idEmissor;
                _item.IDUNIDADE = idUnidade;
                _item.IDSERVICO = Convert.ToInt32(itemPacote["idServico"]);
                _item.idFornecedor = Convert.ToInt32(itemPacote["idFornecedor"]);
                _item.IDTIPOTARIFARIO = itemAf.TARIFAS[0].TIPO_TARIFA_BRIVERIX_ID != null ? Convert.ToInt32(itemAf.TARIFAS[0].TIPO_TARIFA_BRIVERIX_ID) : 0;
                // Only components of category "I" get a service status, the id of the "NAO
                // EMITIDO" status; other categories leave it unset.
                if (itemPacote["dsCateg"].ToString() == "I")
                {
                    //ingressos status default 
                    using (cStatusServicos st = new cStatusServicos())
                    {
                        st.addWhere("dsstatusservico", "NAO EMITIDO");
                        st.Carregar();
                        _item.IDSTATUSSERVICO = st.getValorAsInt("idstatusservico");
                    }
                }
                //BUSCAR A CATEGORIA DO EMISSOR
                string usuario_emissor = "";
                using (cPessoas e = new cPessoas())
                {
                    e.addWhere("idpessoa", idEmissor);
                    e.Carregar();
                    if (!e.temregistro) throw new Exception(string.Format("Emissor não encontrado idEmissor: {0} - Reserva Afiliados: AF{1}", idEmissor, reserva.id_reserva));

                    // idCategoria is a dash-separated list, and the last recognised code wins,
                    // with FRE treated as USUVE. Example: "USUVI-FRE" ends as USUVE, while
                    // "FRE-USUVI" ends as USUVI.
                    string[] cat = e.getValorAsString("idCategoria").Split('-');
                    for (int a = 0; a < cat.Length; a++)
                    {
                        switch (cat[a])
                        {
                            case "USUVE":
                                usuario_emissor = "USUVE";
                                break;

                            case "USUVI":
                                usuario_emissor = "USUVI";
                                break;
                            case "FRE":
                                usuario_emissor = "USUVE";
                                break;
                        }
                    }
                }
                // USUVE maps to commission category 2 and USUVI to 1; an issuer with neither code
                // is replaced on the item by person 71 with category 6.
                switch (usuario_emissor)
                {
                    case "USUVE":
                        _item.IDCATEGORIACOMISSAO = 2;
                        break;
                    case "USUVI":
                        _item.IDCATEGORIACOMISSAO = 1;
                        break;
                    default:
                        _item.idEmissorItem = 71;
                        _item.IDCATEGORIACOMISSAO = 6;
                        break;
                }
                // Sale tariffs from the lookup are copied into the base, regular and MO fields
                // alike, with currency 1 and exchange 1, so all three sets hold the same values.
                _item.VLADULTOVENDABASEMO = _tarifaItem.ADT.Tarifa;
                _item.VLCHDVENDABASEMO = _tarifaItem.CHD.Tarifa;
                _item.VLINFVENDABASEMO = _tarifaItem.INF.Tarifa;
                _item.VLSENIORVENDABASEMO = _tarifaItem.SNR.Tarifa;
                _item.VLREDVENDABASEMO = _tarifaItem.RED.Tarifa;
                _item.NTARIFAADT = _item.VLADULTOVENDABASEMO;
                _item.NTARIFACHD = _item.VLCHDVENDABASEMO;
                _item.NTARIFACOLO = _item.VLINFVENDABASEMO;
                _item.NTARIFAMIDADE = _item.VLSENIORVENDABASEMO;

                _item.NTARIFARED = _item.VLREDVENDABASEMO;
                _item.NTARIFAADTMO = _item.NTARIFAADT;
                _item.NTARIFACHDMO = _item.NTARIFACHD;
                _item.NTARIFACOLOMO = _item.NTARIFACOLO;
                _item.NTARIFAMIDADEMO = _item.NTARIFAMIDADE;

                _item.NTARIFAREDMO = _item.NTARIFARED;
                _item.NTARIFANETADTBASEMO = _tarifaItem.ADT.NetBase;
                _item.NTARIFANETADTBASE = _item.NTARIFANETADTBASEMO;
                _item.NTARIFANETCHDBASEMO = _tarifaItem.CHD.NetBase;
                _item.NTARIFANETCHDBASE = _item.NTARIFANETCHDBASEMO;
                _item.NTARIFANETCOLOBASEMO = _tarifaItem.INF.NetBase;
                _item.NTARIFANETCOLOBASE = _item.NTARIFANETCOLOBASEMO;
                _item.NTARIFANETMIBASEMO = _tarifaItem.SNR.NetBase;
                _item.NTARIFANETMIBASE = _item.NTARIFANETMIBASEMO;
                _item.NTARIFANETREDBASEMO = _tarifaItem.RED.NetBase;
                _item.NTARIFANETREDBASE = _item.NTARIFANETREDBASEMO;

                // FREE passengers carry a zero net tariff, so they add nothing to the net total
                // even though FREE is multiplied in.
                _item.NTARIFANETFREEMO = _item.NTARIFANETFREE = 0;

                _item.NTARIFANETADT = _item.NTARIFANETADTBASEMO;
                _item.NTARIFANETADTMO = _item.NTARIFANETADT;
                _item.NTARIFANETCHD = _item.NTARIFANETCHDBASEMO;
                _item.NTARIFANETCHDMO = _item.NTARIFANETCHD;
                _item.NTARIFANETCOLO = _item.NTARIFANETCOLOBASEMO;
                _item.NTARIFANETCOLOMO = _item.NTARIFANETCOLO;
                _item.NTARIFANETMIDADE = _item.NTARIFANETMIBASEMO;
                _item.NTARIFANETMIDADEMO = _item.NTARIFANETMIDADE;
                _item.NTARIFANETRED = _item.NTARIFANETREDBASEMO;
                _item.NTARIFANETREDMO = _item.NTARIFANETRED;

                _item.IDMOEDA = 1;
                _item.IDMOEDANET = 1;

                // Example: 2 ADT sold at 100 with net 80 and 1 CHD sold at 50 with net 40 give
                // NTOTALITEM 250 and NTOTALNET 200.
                _item.NTOTALNET = _item.NTARIFANETADT * _item.NADT + _item.NTARIFANETCHD * _item.NCHD + _item.NTARIFANETCOLO * _item.NCOLO + _item.NTARIFANETMIDADE * _item.NMIDADE + _item.NTARIFANETRED * _item.RED + _item.NTARIFANETFREE * _item.FREE;
                _item.NTOTALITEM = _item.NTARIFAADT * _item.NADT + _item.NTARIFACHD * _item.NCHD + _item.NTARIFACOLO * _item.NCOLO + _item.NTARIFAMIDADE * _item.NMIDADE + _item.NTARIFARED * _item.RED;
                _item.NTOTALITEMMO = _item.NTOTALITEM;

                // Per-unit values divide the totals by the passenger count: in the example, 200/3
                // ≈ 66.67 net and 250/3 ≈ 83.33 sale.
                _item.NTARIFANET = _item.NTOTALNET / Convert.ToDecimal(_item.NQUANTIDADE);
                _item.NTARIFANETMO = _item.NTARIFANET;
                _item.NTOTALNETMO = _item.NTOTALNET;
                // The net total is kept in a local because the issuer commission call below needs
                // it as a separate argument.
                decimal npototalnet = _item.NTOTALNET; //para o calculo abaixo
                _item.NTARIFA = _item.NTOTALITEM / Convert.ToDecimal(_item.NQUANTIDADE);
                _item.NTARIFAMO = _item.NTARIFA;
                _item.TIPOVENDA = "EXTRA";

                _item.NTOTALDESCONTOMO = _item.NTOTALDESCONTO = 0;
                if (_item.NTOTALITEM > 0)
                {
                    // The discount total is zeroed just above, so the percentage is always 0 when
                    // computed and is left unset when the item total is 0.
                    _item.NPERDESCONTO = (_item.NTOTALDESCONTO / _item.NTOTALITEM) * 100;
                }
                _item.NVALORDESCONTOMO = _item.NVALORDESCONTO = _item.NTOTALDESCONTO / Convert.ToDecimal(_item.NQUANTIDADE);

                // Company commission per unit is sale minus net over quantity: (250 − 200) / 3 ≈
                // 16.67 in the example.
                _item.NCOMISSAOEMPRESA = (_item.NTOTALITEM - _item.NTOTALNET) / Convert.ToDecimal(_item.NQUANTIDADE);
                _item.NCOMISSAOEMPRESAMO = _item.NCOMISSAOEMPRESA;
                _item.NCOMISSAONORMAL = _item.NCOMISSAOEMPRESA;
                _item.NCOMISSAONORMALMO = _item.NCOMISSAONORMAL;
                _item.NCOMISSAOEMPRESACOB = _item.NCOMISSAOEMPRESA;

                _item.NLUCROVENDA = _item.NLUCROVENDAMO = 0;
                _item.NCAMBIOCLIENTE = _item.NCAMBIOFORNECEDOR = 1;
                DataTable _tb = new DataTable();
                using (cPerRepasse p = new cPerRepasse())
                {
                    // Looks up a suggested pass-through percentage for this supplier, service,
                    // unit and client; with no row, all pass-through fields keep their defaults.
                    _tb = p.getSugestaoPercentualComissaoRepasse(p.trasacao, _item.idFornecedor.ToString(), _item.IDSERVICO.ToString(), idUnidade.ToString(), idCliente.ToString());
                }
                if (_tb.Rows.Count > 0)
                {
                    _item.NPERCOMISSAOREPASSE = Convert.ToDecimal(_tb.Rows[0]["PerRepasse"]);
                    // Example: a 10% pass-through on 250 gives 25 in total, 25/3 ≈ 8.33 per
                    // passenger, and a client net of 225.
                    _item.NTOTALREPASSE = _item.NTOTALITEM * (_item.NPERCOMISSAOREPASSE / 100);
                    _item.NTOTALREPASSEMO = _item.NTOTALREPASSE;
                    _item.NCOMISSAOREPASSE = _item.NTOTALREPASSE / _item.NPAX;
                    _item.NCOMISSAOREPASSEMO = _item.NCOMISSAOREPASSE;
                    _item.NCOMISSAONORMALREPASSE = _item.NCOMISSAOREPASSE;
                    _item.NCOMISSAONORMALREPASSEMO = _item.NCOMISSAOREPASSE;
                    _item.NETCLIENTE = _item.NTOTALITEM - _item.NTOTALREPASSE;
                    _item.NETCLIENTEMO = _item.NETCLIENTE;
                }

                if (_item.NPAX > 0)
                {
                    // Profit is the item total minus net, pass-through, promoter commission and
                    // card fees, each of those three taken per passenger, then minus guide and
                    // parking. The total is divided by the exchange rate of 1 and then by NPAX to
                    // give per-passenger figures.
                    _item.NLUCROVENDA = _item.NTOTALITEM - _item.NTOTALNET - (_item.NCOMISSAOREPASSE * _item.NPAX) - (_item.NCOMISSAOPROMOTOR * _item.NPAX) - ((_item.NTAXAANTECCCEMPRESA + _item.NTAXACCEMPRESA) * _item.NPAX) - _item.VLGUIA - _item.VLESTACIONAMENTO;
                    _item.NLUCROVENDAMO = _item.NLUCROVENDA / _item.NCAMBIOCLIENTE;
                    _item.NLUCROVENDA = _item.NLUCROVENDA / _item.NPAX;
                    _item.NLUCROVENDAMO = _item.NLUCROVENDAMO / _item.NPAX;
                }

                cPerEmissorDife.DadosComissaoEmissor _cCommissao = new cPerEmissorDife.DadosComissaoEmissor();
                using (cPerEmissorDife z = new cPerEmissorDife())
                {
                    // The issuer commission depends on the commission category chosen above, the
                    // sale and net totals, and the reservation date formatted as yyyy-MM-dd. The
                    // returned totals are split per unit just after.
                    _cCommissao = z.Calculacomissaotarifario(_item.IDTARIFASERVICO.ToString(), _item.IDCATEGORIACOMISSAO.ToString(), _item.NTOTALITEM, npototalnet, _item.NCAMBIOFORNECEDOR, _item.IDSERVICO.ToString(), _item.DDATARESERVA.ToString("yyyy-MM-dd"), _item.TIPOVENDA, _item.idEmissorItem);
                }

                _item.NPERORIGINAL = _cCommissao.peroriginal;
                _item.NMARKUP = _cCommissao.npermkp;
                _item.NPEREMISSOR = _cCommissao.percentual;
                _item.NCOMISSAOEMISSOR = _cCommissao.comissao / _item.NQUANTIDADE;
                _item.NCOMISSAOEMISSORMO = _cCommissao.comissaomo / _item.NQUANTIDADE;

              
                _item.ondegravou = string.Format("Integracao Afiliados II - {0}", DateTime.Now);
                itens.Add(_item);

                // A fresh instance for the next component, so each added item is a distinct object
                // rather than one reused reference.
                _item = new VendaItensReceptivo();
            }
            return itens;
        }
        private static List<CartoesDaVenda> GerarPagamentoAfiliados(VendasEmissivo Vendas, List<PagamentoAfiliadosWB> Pagamentos, ref decimal ExtraFaturado)
        {
            CartoesDaVenda _pagamentos = new CartoesDaVenda();
            List<CartoesDaVenda> pagaCartoes = new List<CartoesDaVenda>();
            Dictionary<string, string> dadosPag = new Dictionary<string, string>();

            foreach (PagamentoAfiliadosWB pg in Pagamentos)
            {
                // Payments whose status is not exactly "pago" are skipped entirely.
                if (pg.STATUS != "pago") continue;

                string formaPagto = pg.TIPO.ToUpper();

                switch (formaPagto)
                {
                    // Cash creates no card entry; its value goes into the caller's ref total, and
                    // continue moves to the next payment.
                    case "CASH":
                        ExtraFaturado += Convert.ToDecimal(pg.VALOR);
                        continue;
                    default:
                        // Credit cards are looked up by their brand and other forms by the form
                        // name itself; the result must contain the "onasys" and "agrupamento" keys
                        // used below.
                        dadosPag = funcoes.BuscarTipoPagamento(formaPagto == "CREDIT_CARD" ? pg.CARTAO_CREDITO.CARTAO_BANDEIRA : formaPagto);

                        if (dadosPag.Count == 0)
                        {
                            throw new Exception("Dados Pagamentos Nao encontrado: " + formaPagto + ", idPagamento: " + pg.ID_RESERVAS);
                        }
                        decimal tJuro = 0;
                        // For credit cards, the card's own value and installment count are used
                        // instead of the payment value.
                        decimal vlPgto = formaPagto == "CREDIT_CARD" ? Convert.ToDecimal(pg.CARTAO_CREDITO.CARTAO_VALOR) : Convert.ToDecimal(pg.VALOR);
                        decimal txCartao = 0.00M;
                        decimal txAntec = 0.00M;
                        int parcelas = 1;
                        using (cTaxasJurosOperCC tx = new cTaxasJurosOperCC())
                        {
                            parcelas = formaPagto == "CREDIT_CARD" ? Convert.ToInt32(pg.CARTAO_CREDITO.CARTAO_PARCELAS) : 1;
                            tx.addWhere("idparcela", parcelas);
                            tx.addWhere("idoperadora", dadosPag["onasys"]);
                            tx.CarregarObj();
                            if (tx.temregistro)
                            {
                                // The operator fee is keyed by installment count and operator.
                                // Example: 500 with a 3% fee gives interest 15 and a net of 485;
                                // with no matching row, both rates and the interest stay 0.
                                tJuro = vlPgto * (tx.ntaxaoperacao / 100);
                                txCartao = tx.ntaxaoperacao;
                                txAntec = tx.ntaxaantecipacao;
                            }
                        }
                        decimal liq = vlPgto - tJuro;

                        // An empty grouping value is stored as 0.
                        _pagamentos.idAgrupamentoPagamento = dadosPag["agrupamento"].Equals("") ? 0 : Convert.ToInt32(dadosPag["agrupamento"]);
                        _pagamentos.IdOperadora = Convert.ToInt32(dadosPag["onasys"]);
                        _pagamentos.nNumParcelas = parcelas;
                        _pagamentos.dsnome = formaPagto == "CREDIT_CARD" ? pg.CARTAO_CREDITO.CARTAO_NOME.Trim() : "";
                        _pagamentos.nNumeroCartao = formaPagto == "CREDIT_CARD" ? pg.CARTAO_CREDITO.CARTAO_NUMERO.Trim() : "";
                        _pagamentos.nTaxaCC = txCartao;
                        _pagamentos.nTaxaAntecip = txAntec;
                        _pagamentos.nValorCartao = vlPgto;
                        _pagamentos.nValorCartaoMO = _pagamentos.nValorCartao;
                        _pagamentos.nValorLiquido = liq;
                        _pagamentos.nValorLiquidoMO = _pagamentos.nValorLiquido;
                        _pagamentos.dsTipo = "C";
                        // A payment whose creation value equals the all-zero timestamp string gets
                        // the current time, and the first due date follows the issue date.
                        _pagamentos.dDataEmissao = (pg.CRIADO_EM.Equals("0000-00-00 00:00:00") ? DateTime.Now : pg.CRIADO_EM);
                        _pagamentos.dPrimeiroVcto = _pagamentos.dDataEmissao;
                        _pagamentos.idMoeda = 1;
                        _pagamentos.nCambio = 0;
                        _pagamentos.tpConta = 1;
                        _pagamentos.localizador = pg.ID_RESERVAS.ToString();
                        _pagamentos.dsAutorizacao = formaPagto == "CREDIT_CARD" ? pg.CARTAO_CREDITO.AUTH : "";
                        pagaCartoes.Add(_pagamentos);
                        // A new instance for the next payment, so the entries already added are
                        // not overwritten.
                        _pagamentos = new CartoesDaVenda();
                        break;
                }
            }
            return pagaCartoes;
        }
        /// <summary>
        /// Groups the product's tariffs into passenger types keyed by the codes the sale item
        /// reads. SEN becomes MI, PRV becomes ADT, INF becomes COLO, and any other code is kept as
        /// is.
        /// </summary>
        private static int MontarDadosDosPaxsDoItemAfiliados(ItemAfiliados _produto, ref Dictionary<string, Paxs> itemPaxs)
        {
            int idTipoTransfer = 0;
            string tpPax = "";
            foreach (TarifaAF t in _produto.TARIFAS)
            {
                Paxs _paxs = new Paxs();
                switch (t.TIPO_PAX)
                {
                    case "SEN":
                        tpPax = "MI";
                        break;
                    case "PRV":
                        tpPax = "ADT";
                        break;
                    case "INF":
                        tpPax = "COLO";
                        break;
                    default:
                        tpPax = t.TIPO_PAX;
                        break;
                }
                // A null TIPO_PAX falls to the switch default and would become a null key, so it
                // is forced to ADT before the dictionary is used.
                if (t.TIPO_PAX == null)
                {
                    tpPax = "ADT";
                }

                // Tariffs that map to the same key are merged. Example: ADT ×2 and PRV ×1 give ADT
                // quantity 3 with three justification entries; the price and fare type stay those
                // of the first tariff seen.
                if (itemPaxs.ContainsKey(tpPax))
                {
                    itemPaxs[tpPax].quantidade += t.QUANTIDADE;
                    for (int i = 0; i < t.QUANTIDADE; i++)
                    {
                        itemPaxs[tpPax].justificativa.Add(t.NOME);
                    }
                }
                else
                {
                    _paxs.tpPax = t.TIPO_PAX;
                    _paxs.quantidade = t.QUANTIDADE;
                    _paxs.valor = t.PRECO_UNITARIO;
                    // A zero unit price always means FREE; otherwise ADT is INTEIRA, FREE is FREE,
                    // and every other type is MEIA. The raw TIPO_PAX is stored, not the mapped
                    // key.
                    _paxs.tipoTarifa = t.PRECO_UNITARIO == 0 ? "FREE" : t.TIPO_PAX == "ADT" ? "INTEIRA" : t.TIPO_PAX == "FREE" ? "FREE" : "MEIA";
                    _paxs.justificativa = new List<string>();
                    // The tariff name is added once per passenger, so the justification list
                    // length matches the quantity.
                    for (int i = 0; i < t.QUANTIDADE; i++)
                    {
                        _paxs.justificativa.Add(t.NOME);
                    }
                    itemPaxs.Add(tpPax, _paxs);
                }

                // Reassigned on each tariff, so the returned type reflects the last tariff: 2 when
                // its product type contains PRIVATIVO or PRIVATIVA, otherwise 1; with no tariffs
                // it stays 0.
                idTipoTransfer = t.TIPO_PRODUTO.ToUpper().Contains("PRIVATIVO") || t.TIPO_PRODUTO.ToUpper().Contains("PRIVATIVA") ? 2 : 1;
            }
            return idTipoTransfer;
        }
    }
}
