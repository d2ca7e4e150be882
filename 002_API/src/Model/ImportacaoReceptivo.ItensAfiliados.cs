/*
 * Turns the items of an affiliate reservation into receptive sale items, each filled with
 * passenger counts, per-type tariffs, totals, commissions, profit and issuance status.
 * GerarItensReceptivoAfiliados walks the items in order, sends combos to MontaItemCombo and builds
 * the rest inline. For the passenger breakdown it uses MontarDadosDosPaxsDoItemAfiliados, and for
 * the tariff table it uses BuscarTarifaPorServico. The caller's passenger map and item sequence
 * counter are passed by reference and advanced as items are built. When an item carries issuance
 * data, its ticket record is replaced and committed before the loop moves on.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;

namespace API.Model
{
    public partial class ImportacaoReceptivo : Seguranca.cSessionControl
    {
        /// <summary>
        /// Returns the non-combo items it built, in input order, while combo items are appended to
        /// the same list by MontaItemCombo. The arrayPaxs parameter receives each item's passenger
        /// breakdown keyed by its sequence number. sequenciaItem is incremented once per item built
        /// here. Any item whose passenger total is zero, or whose emissor is not found, throws and
        /// aborts the whole call.
        /// </summary>
        private static List<VendaItensReceptivo> GerarItensReceptivoAfiliados(VendasEmissivo Vendas,
            ReservaAF reserva,
            List<ItemAfiliados> itens,
            ref Dictionary<int, object> arrayPaxs,
            ref int sequenciaItem,
            ref int idEmissor)
        {
            // A single item instance is filled per loop pass and replaced with a fresh one only
            // after it is added to the list.
            List<VendaItensReceptivo> lista = new List<VendaItensReceptivo>();
            VendaItensReceptivo item = new VendaItensReceptivo();
            Dictionary<string, Paxs> arrayItemsPaxs = new Dictionary<string, Paxs>();
            Seguranca.cTarifarios.TarifaItem tarifa = new Seguranca.cTarifarios.TarifaItem();
            using (Seguranca.cWS ws = new Seguranca.cWS())
            {
                ws.addWhere("dsws", "Afiliados");
                ws.CarregarObj();

                int IdExterna = ws.idCategoriaComissaoExterno;
                int IdEmpresa = ws.idCategoriaComissao;
            }
            int idPorPacote = 0;
            foreach (ItemAfiliados todosItens in itens)
            {
                // A new dictionary is needed on every pass because the previous one is kept in
                // arrayPaxs under the previous item's sequence number.
                arrayItemsPaxs = new Dictionary<string, Paxs>();
                if (todosItens.ITEM_TIPO == "combo")
                {
                    // Combo items are built and appended entirely by MontaItemCombo. The shared
                    // item instance is left untouched on this path, so continuing is safe.
                    MontaItemCombo(lista, reserva, todosItens, Vendas.idVenda, idEmissor, ref arrayPaxs, ref sequenciaItem);
                    continue;
                }

                int qtdPaxs = 0;

                // Fills arrayItemsPaxs with one entry per passenger type code and returns the
                // transfer type used below.
                int idTipoTransfe = MontarDadosDosPaxsDoItemAfiliados(todosItens, ref arrayItemsPaxs);

                item.idTipoTransfer = idTipoTransfe;

                item.NADT = arrayItemsPaxs.ContainsKey("ADT") ? arrayItemsPaxs.FirstOrDefault(x => x.Key == "ADT").Value.quantidade : 0;

                // For transfer type 2 the adult count comes from the first tariff's quantity
                // instead of the passenger breakdown. This throws if TARIFAS is empty.
                item.NADT = idTipoTransfe == 2 ? todosItens.TARIFAS[0].QUANTIDADE : item.NADT;
                item.NCHD = arrayItemsPaxs.ContainsKey("CHD") ? arrayItemsPaxs.FirstOrDefault(x => x.Key == "CHD").Value.quantidade : 0;
                item.NMIDADE = arrayItemsPaxs.ContainsKey("MI") ? arrayItemsPaxs.FirstOrDefault(x => x.Key == "MI").Value.quantidade : 0;
                item.NCOLO = arrayItemsPaxs.ContainsKey("COLO") ? arrayItemsPaxs.FirstOrDefault(x => x.Key == "COLO").Value.quantidade : 0;

                item.RED = arrayItemsPaxs.ContainsKey("RED") ? arrayItemsPaxs.FirstOrDefault(x => x.Key == "RED").Value.quantidade : 0;
                item.FREE = arrayItemsPaxs.ContainsKey("FREE") ? arrayItemsPaxs.FirstOrDefault(x => x.Key == "FREE").Value.quantidade : 0;

                // FREE passengers count toward NPAX and NQUANTIDADE, which are the divisors for
                // every per-unit value below. FREE passengers are not priced in NTOTALITEM.
                qtdPaxs = item.NADT + item.NCHD + item.NMIDADE + item.NCOLO + item.RED + item.FREE;

                item.NPAX = qtdPaxs;
                item.NQUANTIDADE = item.NPAX;
                // A non-numeric service code makes int.Parse throw, while an empty or null code
                // yields service 0.
                item.IDSERVICO = !string.IsNullOrEmpty(todosItens.COD_BRIVERIX_ITEM) ? int.Parse(todosItens.COD_BRIVERIX_ITEM) : 0;
                // Past this check NQUANTIDADE and NPAX are non-zero, so the divisions further down
                // cannot divide by zero unless the counts sum to a negative number.
                if (qtdPaxs == 0)
                {
                    throw new Exception(
                        string.Format("Item sem Pax   Cadastrado Afiliados_idReserva {0} Serviço {1} - {2} ",
                        reserva.id_reserva,
                        item.idServico,
                        todosItens.ITEM_NOME));
                }

                item.idVenda = Vendas.idVenda;
                item.idSeqItens = ++sequenciaItem;

                // Dictionary.Add throws if the caller's map already holds this sequence number.
                arrayPaxs.Add(item.idSeqItens, arrayItemsPaxs);

                item.idTipoTransfer = idTipoTransfe;
                item.idtipovenda = 1;
                item.TIPOVENDA = "EXTRA";

                item.DDATAEMISSAOITEM = todosItens.ITEM_ATUALIZADO_EM;
                item.DDATARESERVA = item.DDATAEMISSAOITEM;
                item.dataApresentacao = todosItens.ITEM_DATA_SERVICO;
                item.DDATAIN = Convert.ToDateTime(item.dataApresentacao);
                string tipot = "";
                // tipot is set through the ref argument. The value "I" marks the item as not
                // issued, a status that the integration block below can later change to issued.
                tarifa = BuscarTarifaPorServico(arrayItemsPaxs, idTipoTransfe, item.IDSERVICO, 1, item.dataApresentacao, ref tipot);
                if (tipot == "I")
                {
                    using (Seguranca.cStatusServicos st = new Seguranca.cStatusServicos())
                    {
                        st.addWhere("dsstatusservico", "NAO EMITIDO");
                        st.Carregar();

                        item.IDSTATUSSERVICO = st.getValorAsInt("idstatusservico");
                    }
                }


                // The import key is "AFW" followed by the reservation id, so every item of one
                // reservation shares it.
                item.nimportadorvenda = string.Format("AFW{0}", reserva.id_reserva);
                item.idReserva = reserva.id_reserva;
                item.idReservaAfiliados = !string.IsNullOrEmpty(todosItens.RESERVA_ITEM_ID) ? int.Parse(todosItens.RESERVA_ITEM_ID) : 0;
                item.IDTIPOTARIFARIO = todosItens.TARIFAS[0].TIPO_TARIFA_BRIVERIX_ID != null ? Convert.ToInt32(todosItens.TARIFAS[0].TIPO_TARIFA_BRIVERIX_ID) : 0;

                using (Seguranca.cPessoas p = new Seguranca.cPessoas())
                {
                    // A non-numeric lodging id becomes 0. IDHOTELITEM falls back to 0 whenever the
                    // lookup finds no record.
                    int idPessoa = int.TryParse(reserva.hospedagem_id, out int idpessoaHospedagem) ? idpessoaHospedagem : 0;
                    p.addWhere("idPessoa", idPessoa);
                    p.CarregarObj();

                    item.IDHOTELITEM = p.temregistro ? p.idPessoa : 0;
                }

                item.DSDESCRICAO2 = reserva.hospedagem_nome;
                // idPorPacote stays 0 throughout this method.
                item.idPacoteItem = idPorPacote;
                item.ORIGEM = "ITENS";
                item.DSDESCRICAO1 = todosItens.ITEM_NOME ?? "";
                item.idEmissorItem = idEmissor;
                item.IDPROMOTORITEM = 71;
                item.IDUNIDADE = 7;
                item.idFornecedor = tarifa.Fornecedor;
                string tipoIntegracao = "";
                using (Seguranca.cPessoas p = new Seguranca.cPessoas())
                {
                    p.addWhere("idpessoa", idEmissor);
                    p.Carregar();
                    if (!p.temregistro)
                        throw new Exception(string.Format("Emissor não encontrado idEmissor: {0} - Reserva Afiliados: AF{1}", idEmissor, reserva.id_reserva));
                    // Categories are stored as a '-'-separated list. The last recognised one wins,
                    // so "FRE-USUVI" ends as USUVI, and FRE alone is treated like USUVE.
                    foreach (string categoria in p.getValorAsString("idCategoria").Split('-'))
                    {
                        switch (categoria)
                        {
                            case "USUVE":
                                tipoIntegracao = "USUVE";
                                break;
                            case "USUVI":
                                tipoIntegracao = "USUVI";
                                break;
                            case "FRE":
                                tipoIntegracao = "USUVE";
                                break;
                        }
                    }
                }
                // An emissor with no recognised category has its item emissor replaced by 71 and
                // gets commission category 6.
                switch (tipoIntegracao)
                {
                    case "USUVE":
                        item.IDCATEGORIACOMISSAO = 2;
                        break;
                    case "USUVI":
                        item.IDCATEGORIACOMISSAO = 1;
                        break;
                    default:
                        item.idEmissorItem = 71;
                        item.IDCATEGORIACOMISSAO = 6;
                        break;
                }


                item.VLADULTOVENDABASEMO = tarifa.ADT.Tarifa;
                item.VLCHDVENDABASEMO = tarifa.CHD.Tarifa;
                item.VLINFVENDABASEMO = tarifa.INF.Tarifa;
                item.VLSENIORVENDABASEMO = tarifa.SNR.Tarifa;
                item.VLREDVENDABASEMO = tarifa.RED.Tarifa;
                // A passenger type's own value takes precedence. The table tariff is used only for
                // types absent from the breakdown.
                item.NTARIFAADT = arrayItemsPaxs.ContainsKey("ADT") ? arrayItemsPaxs["ADT"].valor : item.VLADULTOVENDABASEMO;
                item.NTARIFACHD = arrayItemsPaxs.ContainsKey("CHD") ? arrayItemsPaxs["CHD"].valor : item.VLCHDVENDABASEMO;
                item.NTARIFACOLO = arrayItemsPaxs.ContainsKey("COLO") ? arrayItemsPaxs["COLO"].valor : item.VLINFVENDABASEMO;
                item.NTARIFAMIDADE = arrayItemsPaxs.ContainsKey("MI") ? arrayItemsPaxs["MI"].valor : item.VLSENIORVENDABASEMO;
                item.NTARIFARED = arrayItemsPaxs.ContainsKey("RED") ? arrayItemsPaxs["RED"].valor : item.VLREDVENDABASEMO;
                item.NTARIFAADTMO = item.NTARIFAADT;
                item.NTARIFACHDMO = item.NTARIFACHD;
                item.NTARIFACOLOMO = item.NTARIFACOLO;
                item.NTARIFAMIDADEMO = item.NTARIFAMIDADE;
                item.NTARIFAREDMO = item.NTARIFARED;
                item.NTARIFANETADTBASEMO = tarifa.ADT.NetBase;
                item.NTARIFANETADTBASE = item.NTARIFANETADTBASEMO;
                item.NTARIFANETCHDBASEMO = tarifa.CHD.NetBase;
                item.NTARIFANETCHDBASE = item.NTARIFANETCHDBASEMO;
                item.NTARIFANETCOLOBASEMO = tarifa.INF.NetBase;
                item.NTARIFANETCOLOBASE = item.NTARIFANETCOLOBASEMO;
                item.NTARIFANETMIBASEMO = tarifa.SNR.NetBase;
                item.NTARIFANETMIBASE = item.NTARIFANETMIBASEMO;
                item.NTARIFANETREDBASEMO = tarifa.RED.NetBase;
                item.NTARIFANETREDBASE = item.NTARIFANETREDBASEMO;
                // FREE passengers carry no net cost. Unlike the other types, they get no sale
                // tariff here.
                item.NTARIFANETFREEMO = item.NTARIFANETFREE = 0;

                item.NTARIFANETADT = item.NTARIFANETADTBASEMO;
                item.NTARIFANETADTMO = item.NTARIFANETADT;
                item.NTARIFANETCHD = item.NTARIFANETCHDBASEMO;
                item.NTARIFANETCHDMO = item.NTARIFANETCHD;
                item.NTARIFANETCOLO = item.NTARIFANETCOLOBASEMO;
                item.NTARIFANETCOLOMO = item.NTARIFANETCOLO;
                item.NTARIFANETMIDADE = item.NTARIFANETMIBASEMO;
                item.NTARIFANETMIDADEMO = item.NTARIFANETMIDADE;
                item.NTARIFANETRED = item.NTARIFANETREDBASEMO;
                item.NTARIFANETREDMO = item.NTARIFANETRED;

                item.IDMOEDA = 1;
                item.IDMOEDANET = 1;

                // Example: 2 adults at net 50 and 1 child at net 30 give NTOTALNET 130. With sale
                // tariffs of 80 and 40, NTOTALITEM is 2×80 + 1×40 = 200.
                item.NTOTALNET =
                    (item.NTARIFANETADT * item.NADT) +
                    (item.NTARIFANETCHD * item.NCHD) +
                    (item.NTARIFANETCOLO * item.NCOLO) +
                    (item.NTARIFANETMIDADE * item.NMIDADE) +
                    (item.NTARIFANETRED * item.RED) +
                    (item.NTARIFANETFREE * item.FREE);

                item.NTOTALITEM =
                    (item.NTARIFAADT * item.NADT) +
                    (item.NTARIFACHD * item.NCHD) +
                    (item.NTARIFACOLO * item.NCOLO) +
                    (item.NTARIFAMIDADE * item.NMIDADE) +
                    (item.NTARIFARED * item.RED);

                item.NTOTALITEMMO = item.NTOTALITEM;

                // Continuing the example with 3 units, NTARIFANET is 130/3 ≈ 43.33 and NTARIFA is
                // 200/3 ≈ 66.67.
                item.NTARIFANET = item.NTOTALNET / item.NQUANTIDADE;
                item.NTARIFANETMO = item.NTARIFANET;
                item.NTOTALNETMO = item.NTOTALNET;

                // Kept as a separate value and passed to the emissor commission calculation below
                // as the original net total.
                decimal totalnetoriginal = item.NTOTALNET;

                item.NTARIFA = item.NTOTALITEM / item.NQUANTIDADE;
                item.NTARIFAMO = item.NTARIFA;

                item.TIPOVENDA = "EXTRA";


                item.NTOTALDESCONTOMO = item.NTOTALDESCONTO = 0;
                if (item.NTOTALITEM > 0)
                {
                    // The discount total was just set to 0, so this percentage is always 0 here.
                    item.NPERDESCONTO = (item.NTOTALDESCONTO / item.NTOTALITEM) * 100;
                }

                item.NVALORDESCONTO = item.NVALORDESCONTOMO = item.NTOTALDESCONTO / item.NQUANTIDADE;

                // This is the per-unit margin between sale and net. In the example it is (200 −
                // 130)/3 ≈ 23.33.
                item.NCOMISSAOEMPRESA = (item.NTOTALITEM - item.NTOTALNET) / item.NQUANTIDADE;
                item.NCOMISSAOEMPRESAMO = item.NCOMISSAOEMPRESA;
                item.NCOMISSAONORMAL = item.NCOMISSAOEMPRESA;
                item.NCOMISSAONORMALMO = item.NCOMISSAONORMAL;
                item.NCOMISSAOEMPRESACOB = item.NCOMISSAOEMPRESA;

                item.NLUCROVENDA = item.NLUCROVENDAMO = 0;
                item.NCAMBIOCLIENTE = item.NCAMBIOFORNECEDOR = 1;

                DataTable t = new DataTable();
                using (Seguranca.cPerRepasse v = new Seguranca.cPerRepasse())
                {
                    // Looks up a suggested pass-on percentage for this supplier, service, company
                    // and client. When no row comes back, the pass-on fields keep their initial
                    // values.
                    t = v.getSugestaoPercentualComissaoRepasse(v.trasacao, item.idFornecedor.ToString(), item.IDSERVICO.ToString(), Vendas.idEmpresa.ToString(), Vendas.idCliente.ToString());
                }

                if (t.Rows.Count > 0)
                {
                    item.NPERCOMISSAOREPASSE = Convert.ToDecimal(t.Rows[0]["PerRepasse"]);
                    // Example: a rate of 10 on a 200 total gives NTOTALREPASSE 20. Split over 3
                    // passengers, that is about 6.67 per passenger, and NETCLIENTE is 180.
                    item.NTOTALREPASSE = item.NTOTALITEM * (item.NPERCOMISSAOREPASSE / 100);
                    item.NTOTALREPASSEMO = item.NTOTALREPASSE;
                    item.NCOMISSAOREPASSE = item.NTOTALREPASSE / item.NPAX;
                    item.NCOMISSAOREPASSEMO = item.NCOMISSAOREPASSE;
                    item.NCOMISSAONORMALREPASSE = item.NCOMISSAOREPASSE;
                    item.NCOMISSAONORMALREPASSEMO = item.NCOMISSAOREPASSE;

                    item.NETCLIENTE = item.NTOTALITEM - item.NTOTALREPASSE;
                    item.NETCLIENTEMO = item.NETCLIENTE;

                }

                if (item.NPAX > 0)
                {
                    // Total profit is sale minus net, pass-on, promoter commission, card fees,
                    // guide and parking. Promoter commission, card fees, guide and parking are not
                    // set in this method, so they keep the fresh item's values. In the example
                    // with no other costs this is 200 − 130 − 20 = 50, which becomes about 16.67
                    // per passenger.
                    item.NLUCROVENDA =
                        item.NTOTALITEM -
                        item.NTOTALNET -
                        (item.NCOMISSAOREPASSE * item.NPAX) -
                        (item.NCOMISSAOPROMOTOR * item.NPAX) -
                        (item.NTAXAANTECCCEMPRESA + item.NTAXACCEMPRESA) * item.NPAX -
                        item.VLGUIA -
                        item.VLESTACIONAMENTO;
                    // The client exchange rate was set to 1 above, so the foreign-currency profit
                    // equals the local one before both are divided per passenger.
                    item.NLUCROVENDAMO = item.NLUCROVENDA / item.NCAMBIOCLIENTE;
                    item.NLUCROVENDA = item.NLUCROVENDA / item.NPAX;
                    item.NLUCROVENDAMO = item.NLUCROVENDAMO / item.NPAX;
                }


                // The emissor commission comes back as totals, which are divided by NQUANTIDADE to
                // store per-unit values. IDTARIFASERVICO is not assigned in this method.
                Seguranca.cPerEmissorDife.DadosComissaoEmissor emissorratarif = new Seguranca.cPerEmissorDife.DadosComissaoEmissor();
                using (Seguranca.cPerEmissorDife v = new Seguranca.cPerEmissorDife())
                    emissorratarif = v.Calculacomissaotarifario(
                    item.IDTARIFASERVICO.ToString(),
                    item.IDCATEGORIACOMISSAO.ToString(),
                    item.NTOTALITEM,
                    totalnetoriginal,
                    item.NCAMBIOFORNECEDOR,
                    item.IDSERVICO.ToString(),
                    item.DDATARESERVA.ToString("yyyy-MM-dd"),
                    item.TIPOVENDA,
                    item.idEmissorItem);

                item.NPERORIGINAL = emissorratarif.peroriginal;
                item.NMARKUP = emissorratarif.npermkp;
                item.NPEREMISSOR = emissorratarif.percentual;
                item.NCOMISSAOEMISSOR = emissorratarif.comissao / item.NQUANTIDADE;
                item.NCOMISSAOEMISSORMO = emissorratarif.comissaomo / item.NQUANTIDADE;

                // Present only for items already issued on the affiliate side. It supplies the
                // external locator and ticket URL.
                IntegracaoEmissao teste = todosItens.integracao_emissao;
                if (teste != null)
                {
                    item.DSRESERVA = teste.loc_ext;
                    item.DSLOCALIZADORHOTEL = item.DSRESERVA;
                    using (Seguranca.cStatusServicos st = new Seguranca.cStatusServicos())
                    {
                        st.addWhere("dsstatusservico", "EMITIDO");
                        st.Carregar();

                        item.IDSTATUSSERVICO = st.getValorAsInt("idstatusservico");
                    }

                    using (Seguranca.cIngressosAfiliados st = new Seguranca.cIngressosAfiliados())
                    {
                        st.addWhere("UrlPDF", teste.ingresso_url);
                        st.Carregar();
                        // A ticket URL that is already registered only adds a note to Mensagem. It
                        // does not stop the item from being built.
                        if (st.temregistro)
                        {
                            Mensagem += $"O Ingresso {teste.loc_ext} foi cadastrado para a Venda {st.getValorAsInt("idVenda")} Voucher: {st.getValorAsInt("IDITEM")} |";
                        }

                        // Existing rows matching this locator and URL are deleted before the new
                        // row is inserted, so re-importing leaves a single row per locator and
                        // URL.
                        st.AllClean();
                        st.addWhere("Localizador", teste.loc_ext);
                        st.addWhere("URLPDF", teste.ingresso_url);
                        st.Delete(1);

                        st.AllClean();
                        st.addCampo("IDITEM", null, true);
                        st.addCampo("idVenda", item.idVenda, true);
                        st.addCampo("Localizador", teste.loc_ext, true);
                        st.addCampo("URLPDF", teste.ingresso_url, false);
                        st.Insert(1);
                        // The ticket row is committed here, per item. An exception on a later item
                        // therefore does not undo it.
                        st.trasacao.Commit();
                    }

                }

                // Records where and when the item was written, using the local server time.
                item.ondegravou = string.Format("Integracao Afiliados II - {0}", DateTime.Now);
                lista.Add(item);
                // Replacing the instance keeps the next pass from overwriting the item that was
                // just added to the list.
                item = new VendaItensReceptivo();
            }

            return lista;
        }
    }
}
