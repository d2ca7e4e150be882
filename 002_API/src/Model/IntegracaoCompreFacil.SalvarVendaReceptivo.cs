/*
 * Turns one imported reservation, and the item, traveller and payment lists already built from it,
 * into the rows of a receptive sale, with every helper bound to the single transaction held by the
 * sale object. The order of steps matters: items are inserted before their travellers, because
 * each traveller link finds its item id by sale number and item sequence, and receptive traveller
 * rows are inserted before the type lookups that read them back. Besides its parameters, the
 * method reads class-level state such as the lead name, the combo flag and id, the item issuer,
 * the airports, the contract fields, the phone and the server name. It hands the sale number back
 * through idVendas. Each section starts from a cleared field list or a new helper object, because
 * addCampo lists build up between inserts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Seguranca;
using System.Net;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using RestSharp;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Policy;
using System.Web.Http;
using System.ComponentModel.Design;
using System.Windows.Markup;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using System.Security.AccessControl;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        /// <summary>
        /// Writes one imported reservation as a receptive sale, in this order: the sale, hotel
        /// items and their travellers, flight items and their travellers, payments, service items
        /// and their travellers, then the lead name and lead traveller. Each step sits in its own
        /// try block. On failure, that block cancels the shared transaction and reports the step
        /// through Utils.OnException, with a message prefix naming the step. A positive param.Venda
        /// updates that sale instead of creating one.
        /// </summary>
        private static void salvarVendaReceptivo(ReservaCompreFacil reserva, VendasEmissivo venda, List<Pagamentos> Pagamentos, List<VendaItensEmissivo> listaDeHoteis, List<VendaPax> ListaDePaxsHoteis, List<VendaItensEmissivo> ListaDeAereos, List<VendaPax> ListaDePaxsAereo, List<VendaItensEmissivo> ListaDeServicos, List<VendaPax> ListaDePaxsServicos, ParametrosManuais param, ref string idVendas,int operadora)
        {
            // Every helper below is built on objVenda.trasacao, so the sale, items, travellers,
            // payments and accounts are all written in one transaction. A helper created with its
            // own connection would fall outside the rollback in the catch blocks.
            cVendasEmissivo objVenda = new cVendasEmissivo();
            // Shared by the hotel, flight and service sections for inserts, and used by every
            // BuscarIdItem lookup. Hotels and services fill it through addCampo and clear it with
            // AllClean. Flights set its properties and swap it for a new instance after each pass,
            // so the later sections hold whichever instance the flight loop created last.
            cVendaItensReceptivo objVendaItens = new cVendaItensReceptivo(objVenda.trasacao);
            // Used only for the already-imported check on the sale.
            cVendaItensEmissivo objVendaItensEmissivo = new cVendaItensEmissivo(objVenda.trasacao);
            // Writes the link rows that tie each traveller to a sale item. The hotel and service
            // sections reuse this one instance and call AllClean after each insert. The flight
            // section replaces it with a new object for each traveller.
            cVendaPax objPax = new cVendaPax(objVenda.trasacao);
            // Writes one payment row per entry of Pagamentos. The payment loop replaces it after
            // each insert, so fields from one payment are never carried into the next.
            cCartoesDaVenda objCartoesDaVenda = new cCartoesDaVenda(objVenda.trasacao);


            // Pesquisar Pessoas
            cPessoas objCliente = new cPessoas(objVenda.trasacao);


            // Holds the item id that BuscarIdItem finds for the traveller links. Every section
            // reassigns it before using it, so a value left over from an earlier section is never
            // written.
            var idItem = 0;

            // A positive param.Venda means items are added to that existing sale. Otherwise a new
            // number is drawn from the sale sequence on the shared transaction, before the try
            // block. A failure in the sale step therefore comes after the number is taken.
            var idVenda = param.Venda > 0 ? param.Venda : cSequenciaControle.gerarSeqVenda(objVenda.trasacao, objVenda.idUsuario);
            // Default unit. Both branches of the sale step replace it with venda.idEmpresa, and
            // every item below is written with that unit.
            var unidade = 7;
            // The tariff of a service as returned by BuscarTarifaPorServico. Its ADT, CHD, INF,
            // SNR and RED parts each carry a NetBase, which fills the net columns of services
            // written outside a combo.
            cTarifarios.TarifaItem tItem;

            // Sale step. When it succeeds, idVenda names a sale row that exists inside the
            // transaction, and every item, payment and traveller written below refers to that row.
            try
            {
                // The number is handed back through idVendas before any write, so the caller has
                // it even when a later step fails.
                idVendas = idVenda.ToString();
                // Clears any field list left on the sale object before either branch fills it.
                objVenda.camposClean();
                // Zero means no existing sale was given. A new row is then built from the imported
                // venda under the number drawn above. Otherwise the existing row is loaded and
                // only partly updated.
                if (param.Venda == 0)
                {
                    objVenda.idVenda = idVenda;
                    objVenda.nSistema = 1;
                    // atributos de Objetos
                    objVenda.nSituacao = venda.nSituacao;
                    // The importer mark copied onto the sale is also written on the hotel, flight
                    // and service items and on the flight traveller links, each time from that
                    // section's own source object.
                    objVenda.NIMPORTADORVENDA = venda.NIMPORTADORVENDA;
                    objVenda.dDataEmissao = venda.dDataEmissao;// data venda
                    objVenda.dDataContabil = venda.dDataContabil;
                    objVenda.nPerAntecVenda = venda.nPerAntecVenda;
                    objVenda.idUsuario = venda.idUsuario;
                    objVenda.idCliente = venda.idCliente;
                    objVenda.idEmissor = venda.idEmissor;
                    objVenda.dsSolicitante = venda.dsSolicitante;
                    objVenda.dsObservacoes1 = venda.dsObservacoes1;
                    objVenda.idComercial = venda.idComercial;
                    objVenda.idEmpresa = unidade = venda.idEmpresa;
                    objVenda.dsIncluiu = venda.dsIncluiu;
                    objVenda.dsSolicitante = venda.dsSolicitante;
                    objVenda.nPagoCreditoLoja = venda.nPagoCreditoLoja;
                    objVenda.dVencimentoUnico = venda.dVencimentoUnico;
                    objVenda.dVencimentoRepasse = venda.dVencimentoRepasse;
                    objVenda.dsObservacoes1 = venda.dsSolicitante;
                    // Contract, payment id and contract status come from class-level fields, not
                    // from venda. They must already hold this reservation's values when the method
                    // runs.
                    objVenda.contrato = contratoVenda;
                    objVenda.pagamentoId = _pagamentoId;
                    objVenda.statusContrato = statusContrato;
                    objVenda.idIdioma = 3;
                    // Only on the WRB and MMC servers does the sale also get the lead name, the
                    // consultant e-mail and tourism type 6.
                    if (Servidor == "WRB" || Servidor == "MMC")
                    {
                        // On these servers the lead name is set when the sale is inserted. On
                        // other servers the sale gets a name only from the flight section and from
                        // the lead-name step near the end.
                        objVenda.dsNomePax = nomePaxPrincipal;
                        objVenda.dsemail = EmailConsultor;
                        objVenda.idTipoTurismo = 6;
                    }
                    // The test is on the text form of IdPacote. Only when that text is empty does
                    // the code fall back to the first package reservation, and only if the
                    // reservation has at least one.
                    var idpacote = venda.IdPacote;
                    if (!string.IsNullOrEmpty(idpacote.ToString()))
                    {
                        objVenda.IdPacote = venda.IdPacote;
                    }
                    else if (reserva.PacoteReservas.Count > 0)
                    {
                        // The count check guards this line, so an empty PacoteReservas list never
                        // reaches the index. If the first entry has a null Pacote, the exception
                        // lands in the catch below.
                        objVenda.dsObservacoes2 = reserva.PacoteReservas[0].Pacote.ReferenciaInterna;
                    }
                    // NomeHotelTransfer comes from class-level state. It is stored in observations
                    // 3 whether or not a package id or reference was found.
                    objVenda.dsObservacoes3 = NomeHotelTransfer;

                    // When the check returns false, the reservation is reported with status
                    // PaymentRequired and the reservation id, using the "#Reserva Importada."
                    // message.
                    if (!VerificarSeReservaFoiImportada(objVenda, objVendaItensEmissivo, reserva.Id))
                    {
                        Utils.OnException(reserva, "#Reserva Importada.", System.Net.HttpStatusCode.PaymentRequired, true);
                    }
                    // The new sale is inserted first. The field list is then cleared and a
                    // separate update, keyed by the sale number, sets nsituacaoprocessada to null.
                    // The update branch ends the same way.
                    objVenda.InsertObj(1, true);
                    objVenda.camposClean();
                    // The key is the string copy in idVendas, which holds the same number as
                    // idVenda, because it was assigned from it at the start of the step.
                    objVenda.addWhere("idvenda", idVendas);
                    objVenda.addCampo("nsituacaoprocessada", null, true);
                    objVenda.Update(1);
                }
                else
                {
                    // The existing sale is read by the number in param.Venda. The status test and
                    // the partial update below both work on the values loaded here.
                    objVenda.addWhere("idvenda", idVenda);
                    objVenda.CarregarObj();
                    // A sale with status 3 is refused, with its number in the message. The throw
                    // lands in the catch below, which cancels the transaction before anything is
                    // changed.
                    if (objVenda.nSituacao == 3)
                    {
                        throw new Exception(string.Format("Venda cancelada! OS:{0}", objVenda.idVenda));
                    }
                    // When an existing sale is reused, only the status, company, issuer and
                    // store-credit flag come from the import. All other stored fields keep their
                    // current values.
                    objVenda.nSituacao = venda.nSituacao;
                    objVenda.idEmpresa = unidade = venda.idEmpresa;
                    objVenda.idEmissor = venda.idEmissor;
                    objVenda.nPagoCreditoLoja = venda.nPagoCreditoLoja;
                    // Writes the loaded row back with only the four imported values replaced. It
                    // runs only after the cancelled-status check has passed.
                    objVenda.UpdateObj(1, true);
                    objVenda.AllClean();
                    // As on the insert path, the keyed update uses the string idVendas, which here
                    // equals param.Venda.
                    objVenda.addWhere("idvenda", idVendas);
                    objVenda.addCampo("nsituacaoprocessada", null, true);
                    objVenda.Update(1);
                }

            }
            catch (Exception x)
            {
                // Cancels the shared transaction, so nothing written in this call stays. The
                // message prefix tells which step failed.
                objVenda.cancelaTransacao();
                // Every catch in this method reports BadRequest, unlike the PaymentRequired report
                // from the already-imported check. The exception text follows the step prefix: for
                // cancelled sale 123 the message is "#Inserir Venda - Venda cancelada! OS:123".
                Utils.OnException(reserva, "#Inserir Venda - " + x.Message, System.Net.HttpStatusCode.BadRequest, true);
            }

            // Hotel step. Each pass writes one item, updates the sale and generates that item's
            // accounts. An error in any hotel therefore cancels every hotel written so far,
            // together with the sale.
            try
            {
                // Each hotel is one item. After its insert, the sale is reloaded and given this
                // hotel's adults, children, hotel and arrival date, so with several hotels the
                // last one's values remain on the sale.
                foreach (var hoteis in listaDeHoteis)
                {
                    // Fields build up in the item helper's list until Insert. IDVENDA ties the row
                    // to the sale from the previous step, and idEmissorItem comes from class-level
                    // state.
                    objVendaItens.addCampo("IDVENDA", idVenda, true);
                    objVendaItens.addCampo("idEmissorItem", idEmissorItem, true);
                    objVendaItens.addCampo("idUnidade", unidade, true);
                    // The traveller links later find this item through BuscarIdItem by this
                    // sequence, so each item needs its own sequence within the sale for that
                    // lookup to be exact.
                    objVendaItens.addCampo("IDSEQITENS", hoteis.IDSEQITENS, true);
                    objVendaItens.addCampo("DSLOCALIZADORHOTEL", hoteis.DSLOCALIZADORHOTEL, true);
                    objVendaItens.addCampo("DDATAEMISSAOITEM", hoteis.DDATAEMISSAOITEM, true);
                    // The reservation date is taken from the item's emission date.
                    objVendaItens.addCampo("DDATARESERVA", hoteis.DDATAEMISSAOITEM, true);
                    objVendaItens.addCampo("DVENCIMENTOFORNECEDOR", hoteis.DVENCIMENTOFORNECEDOR, true);
                    objVendaItens.addCampo("IDSERVICO", hoteis.IDSERVICO, true);
                    objVendaItens.addCampo("IDFORNECEDOR", hoteis.IDFORNECEDOR, true);
                    objVendaItens.addCampo("IDPRESTADOR", hoteis.IDPRESTADOR, true);
                    objVendaItens.addCampo("DSNOMEPRESTADOR", hoteis.DSNOMEPRESTADOR, true);
                    objVendaItens.addCampo("DSDESTINOHOTEL", hoteis.DSDESTINOHOTEL, true);
                    objVendaItens.addCampo("DSCIDADEPRESTADOR", hoteis.DSCIDADEPRESTADOR, true);
                    objVendaItens.addCampo("DDATAIN", hoteis.DDATAIN, true);
                    objVendaItens.addCampo("DDATAOUT", hoteis.DDATAOUT, true);
                    // The presentation date is taken from the check-in date.
                    objVendaItens.addCampo("DATAAPRESENTACAO", hoteis.DDATAIN, true);
                    objVendaItens.addCampo("DSTIPOAPARTAMENTO", hoteis.DSTIPOAPARTAMENTO, true);
                    objVendaItens.addCampo("NNOITES", 1, true);
                    objVendaItens.addCampo("NNOITES", hoteis.NNOITES, true);
                    objVendaItens.addCampo("DSREGIME", hoteis.DSREGIME, true);
                    objVendaItens.addCampo("NADT", hoteis.NADT, true);
                    objVendaItens.addCampo("NCHD", hoteis.NCHD, true);
                    objVendaItens.addCampo("NPAX", hoteis.NPAX, true);
                    objVendaItens.addCampo("NQUANTIDADE", hoteis.NQUANTIDADE, true);
                    objVendaItens.addCampo("DSTAXABRL", hoteis.DSTAXABRL, true);
                    objVendaItens.addCampo("IDMOEDA", hoteis.IDMOEDA, true);
                    // The net currency is stored as the same currency as the sale price.
                    objVendaItens.addCampo("IDMOEDANET", hoteis.IDMOEDA, true);
                    // Money values are converted to double before they are added. A value that
                    // cannot be converted throws, and the hotel catch then cancels the
                    // transaction.
                    objVendaItens.addCampo("NADICLUCRO", System.Convert.ToDouble(hoteis.NADICLUCRO), true);
                    objVendaItens.addCampo("NADICLUCROMO", System.Convert.ToDouble(hoteis.NADICLUCROMO), true);
                    objVendaItens.addCampo("NCOMISSAOOVER", System.Convert.ToDouble(hoteis.NCOMISSAOOVER), true);
                    objVendaItens.addCampo("NCOMISSAOOVERMO", System.Convert.ToDouble(hoteis.NCOMISSAOOVERMO), true);
                    objVendaItens.addCampo("NCOMISSAONORMAL", System.Convert.ToDouble(hoteis.NCOMISSAONORMAL), true);
                    objVendaItens.addCampo("NCOMISSAONORMALMO", System.Convert.ToDouble(hoteis.NCOMISSAONORMALMO), true);
                    objVendaItens.addCampo("NCOMISSAOEMPRESA", System.Convert.ToDouble(hoteis.NCOMISSAOEMPRESA), true);
                    objVendaItens.addCampo("NCOMISSAOEMPRESAMO", System.Convert.ToDouble(hoteis.NCOMISSAOEMPRESAMO), true);
                    objVendaItens.addCampo("NPERCOMISSAO", System.Convert.ToDouble(hoteis.NPERCOMISSAO), true);
                    // Every imported item, whether hotel, flight or service, is written as
                    // "FATURADO".
                    objVendaItens.addCampo("TIPOVENDA", "FATURADO", true);
                    objVendaItens.addCampo("NTARIFA", System.Convert.ToDouble(hoteis.NTARIFA), true);
                    objVendaItens.addCampo("NTARIFAMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    // Every per-type sale tariff and every base sale value takes NTARIFAMO, in
                    // both the plain and the MO columns. Example: NTARIFAMO 150 puts 150 in the
                    // adult, child, COLO, MIDADE, RED and base columns alike, whatever NTARIFA
                    // holds.
                    objVendaItens.addCampo("NTARIFAADT", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFAADTMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFACHD", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFACHDMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFACOLO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFACOLOMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFAMIDADE", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFAMIDADEMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFARED", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFAREDMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("VLADULTOVENDABASEMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("VLCHDVENDABASEMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("VLINFVENDABASEMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("VLSENIORVENDABASEMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    objVendaItens.addCampo("VLREDVENDABASEMO", System.Convert.ToDouble(hoteis.NTARIFAMO), true);
                    // Each per-type net column, plain or MO, is filled from NTARIFANET, so all
                    // passenger types carry the same net tariff on a hotel item.
                    objVendaItens.addCampo("NTARIFANET", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETMO", System.Convert.ToDouble(hoteis.NTARIFANETMO), true);
                    objVendaItens.addCampo("NTARIFANETADT", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETADTMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETCHD", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETCHDMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETCOLO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETCOLOMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETMIDADE", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETMIDADEMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETRED", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETREDMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETADTBASEMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    // Of all the hotel net columns, only the non-MO adult base takes NTARIFANETMO.
                    // With NTARIFANET 100 and NTARIFANETMO 20, that column gets 20 and the others
                    // get 100.
                    objVendaItens.addCampo("NTARIFANETADTBASE", System.Convert.ToDouble(hoteis.NTARIFANETMO), true);
                    objVendaItens.addCampo("NTARIFANETCHDBASEMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETCHDBASE", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETCHD", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETCOLOBASEMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETCOLOBASE", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETCOLOMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETMIBASEMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETMIBASE", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETREDBASEMO", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NTARIFANETREDBASE", System.Convert.ToDouble(hoteis.NTARIFANET), true);
                    objVendaItens.addCampo("NPERPROMOTOR", System.Convert.ToDouble(hoteis.NPERPROMOTOR), true);
                    objVendaItens.addCampo("NCOMISSAOPROMOTORMO", System.Convert.ToDouble(hoteis.NCOMISSAOPROMOTORMO), true);
                    objVendaItens.addCampo("NCOMISSAOPROMOTOR", System.Convert.ToDouble(hoteis.NCOMISSAOPROMOTOR), true);
                    objVendaItens.addCampo("NBASECOMISSAO", System.Convert.ToDouble(hoteis.NBASECOMISSAO), true);
                    objVendaItens.addCampo("NBASECOMISSAOMO", System.Convert.ToDouble(hoteis.NBASECOMISSAOMO), true);
                    objVendaItens.addCampo("NBASEREPASSE", System.Convert.ToDouble(hoteis.NBASEREPASSE), true);
                    objVendaItens.addCampo("NBASEREPASSEMO", System.Convert.ToDouble(hoteis.NBASEREPASSEMO), true);
                    objVendaItens.addCampo("NPERCOMISSAOREPASSE", System.Convert.ToDouble(hoteis.NPERCOMISSAOREPASSE), true);
                    objVendaItens.addCampo("NTOTALNET", System.Convert.ToDouble(hoteis.NTOTALNET), true);
                    objVendaItens.addCampo("NTOTALNETMO", System.Convert.ToDouble(hoteis.NTOTALNETMO), true);
                    objVendaItens.addCampo("NCOMISSAOREPASSE", System.Convert.ToDouble(hoteis.NCOMISSAOREPASSE), true);
                    objVendaItens.addCampo("NCOMISSAOREPASSEMO", System.Convert.ToDouble(hoteis.NCOMISSAOREPASSEMO), true);
                    objVendaItens.addCampo("NCOMISSAONORMALREPASSE", System.Convert.ToDouble(hoteis.NCOMISSAONORMALREPASSE), true);
                    objVendaItens.addCampo("NCOMISSAONORMALREPASSEMO", System.Convert.ToDouble(hoteis.NCOMISSAONORMALREPASSEMO), true);
                    objVendaItens.addCampo("NCOMISSAOREMARCREPASSE", System.Convert.ToDouble(hoteis.NCOMISSAOREMARCREPASSE), true);
                    objVendaItens.addCampo("NCOMISSAOREMARCREPASSEMO", System.Convert.ToDouble(hoteis.NCOMISSAOREMARCREPASSEMO), true);
                    objVendaItens.addCampo("NRAV", System.Convert.ToDouble(hoteis.NRAV), true);
                    objVendaItens.addCampo("NRAVMO", System.Convert.ToDouble(hoteis.NRAVMO), true);
                    objVendaItens.addCampo("NLUCROVENDA", System.Convert.ToDouble(hoteis.NLUCROVENDA), true);
                    objVendaItens.addCampo("NLUCROVENDAMO", System.Convert.ToDouble(hoteis.NLUCROVENDAMO), true);
                    objVendaItens.addCampo("NFORMAPAGAMENTO", hoteis.NFORMAPAGAMENTO, true);
                    objVendaItens.addCampo("NFORMALANCAMENTO", hoteis.NFORMALANCAMENTO, true);
                    objVendaItens.addCampo("NTOTALITEM", System.Convert.ToDouble(hoteis.NTOTALITEM), true);
                    objVendaItens.addCampo("NTOTALITEMMO", System.Convert.ToDouble(hoteis.NTOTALITEMMO), true);
                    objVendaItens.addCampo("NCAMBIOCLIENTE", System.Convert.ToDouble(hoteis.NCAMBIOCLIENTE), true);
                    objVendaItens.addCampo("NCAMBIOFORNECEDOR", System.Convert.ToDouble(hoteis.NCAMBIOFORNECEDOR), true);
                    objVendaItens.addCampo("NPERIRRF", System.Convert.ToDouble(hoteis.NPERIRRF), true);
                    objVendaItens.addCampo("NVALORIRRF", System.Convert.ToDouble(hoteis.NVALORIRRF), true);
                    objVendaItens.addCampo("NVALORIRRFMO", System.Convert.ToDouble(hoteis.NVALORIRRFMO), true);
                    objVendaItens.addCampo("NVALORDESCONTOMO", System.Convert.ToDouble(hoteis.NVALORDESCONTOMO), true);
                    objVendaItens.addCampo("NVALORDESCONTO", System.Convert.ToDouble(hoteis.NVALORDESCONTO), true);
                    objVendaItens.addCampo("NPERDESCONTO", System.Convert.ToDouble(hoteis.NPERDESCONTO), true);
                    objVendaItens.addCampo("NADICEXTRASMO", System.Convert.ToDouble(hoteis.NADICEXTRASMO), true);
                    objVendaItens.addCampo("NADICEXTRAS", System.Convert.ToDouble(hoteis.NADICEXTRAS), true);
                    objVendaItens.addCampo("NADICEXTRASLUCROMO", System.Convert.ToDouble(hoteis.NADICEXTRASLUCROMO), true);
                    objVendaItens.addCampo("NADICEXTRASLUCRO", System.Convert.ToDouble(hoteis.NADICEXTRASLUCRO), true);
                    objVendaItens.addCampo("NTOTALITEM", System.Convert.ToDouble(hoteis.NTOTALITEM), true);
                    objVendaItens.addCampo("NTOTALITEMMO", System.Convert.ToDouble(hoteis.NTOTALITEMMO), true);
                    objVendaItens.addCampo("NPAGOOUTROSMO", System.Convert.ToDouble(hoteis.NPAGOOUTROSMO), true);
                    objVendaItens.addCampo("NPAGOOUTROS", System.Convert.ToDouble(hoteis.NPAGOOUTROS), true);
                    objVendaItens.addCampo("NETCLIENTEMO", System.Convert.ToDouble(hoteis.NETCLIENTEMO), true);
                    objVendaItens.addCampo("NETCLIENTE", System.Convert.ToDouble(hoteis.NETCLIENTE), true);
                    // The COB columns and their currency are copied one to one from the hotel
                    // item, with no conversion here.
                    objVendaItens.addCampo("IDMOEDACOB", hoteis.IDMOEDACOB, true);
                    objVendaItens.addCampo("NTARIFACOB", System.Convert.ToDouble(hoteis.NTARIFACOB), true);
                    objVendaItens.addCampo("NTARIFANETCOB", System.Convert.ToDouble(hoteis.NTARIFANETCOB), true);
                    objVendaItens.addCampo("NTAXADUCOB", System.Convert.ToDouble(hoteis.NTAXADUCOB), true);
                    objVendaItens.addCampo("NTAXAEMBARQUECOB", System.Convert.ToDouble(hoteis.NTAXAEMBARQUECOB), true);
                    objVendaItens.addCampo("NSEGUROSCOB", System.Convert.ToDouble(hoteis.NSEGUROSCOB), true);
                    objVendaItens.addCampo("NOUTRASTAXASCOB", System.Convert.ToDouble(hoteis.NOUTRASTAXASCOB), true);
                    objVendaItens.addCampo("NCOMISSAOOVERCOB", System.Convert.ToDouble(hoteis.NCOMISSAOOVERCOB), true);
                    objVendaItens.addCampo("NCOMISSAONORMALCOB", System.Convert.ToDouble(hoteis.NCOMISSAONORMALCOB), true);
                    objVendaItens.addCampo("NTAXACCCFCOB", System.Convert.ToDouble(hoteis.NTAXACCCFCOB), true);
                    objVendaItens.addCampo("NCOMISSAOEMPRESA", System.Convert.ToDouble(hoteis.NCOMISSAOEMPRESA), true);
                    objVendaItens.addCampo("NTOTALNETCOB", System.Convert.ToDouble(hoteis.NTOTALNETCOB), true);
                    objVendaItens.addCampo("nimportadorvenda", hoteis.NIMPORTADORVENDA, true);
                    // The fixed lead, origin and commission category values are the same for
                    // hotel, flight and service items. They need to be changed together.
                    objVendaItens.addCampo("IDLEADSPDV", 1, true);
                    objVendaItens.addCampo("ORIGEM", "ITENS", true);
                    objVendaItens.addCampo("IDCATEGORIACOMISSAO", 3, true);
                    // Writes the accumulated field list as a new item row on the shared
                    // transaction. Only after this can BuscarIdItem find the item for its
                    // travellers.
                    objVendaItens.Insert(1);
                    // Clears the field list so the next hotel's insert starts empty. addCampo
                    // accumulates fields until this call.
                    objVendaItens.AllClean();
                    // Clears the sale's field list, which may still hold entries from the sale
                    // step or from the previous hotel, before the reload.
                    objVenda.camposClean();
                    // The sale is reloaded inside the transaction before the update, so the update
                    // starts from the row as it stands after the previous item.
                    objVenda.addWhere("idvenda", idVenda);
                    objVenda.CarregarObj();
                    // These sale fields are overwritten on every pass. The flight and service
                    // sections overwrite nAdt and nChd again, so the counts that remain come from
                    // the last item written in the whole call.
                    objVenda.nAdt = hoteis.NADT;
                    objVenda.nChd = hoteis.NCHD;
                    objVenda.idHotel = hoteis.IDFORNECEDOR;
                    objVenda.dDataChegada = hoteis.DDATAIN;
                    objVenda.FLRECEPTIVO = 1;
                    objVenda.UpdateObj(1, true);
                    // Accounts are generated per item, from the reloaded and updated sale with
                    // FLRECEPTIVO set to 1, for this hotel's item sequence only.
                    new cContas(objVenda.trasacao).gerarContasVenda(objVenda, 1, true, hoteis.IDSEQITENS, "0");
                }
            }
            catch (Exception x)
            {
                objVenda.cancelaTransacao();
                Utils.OnException(reserva, "#Inserir Hoteis - " + x.Message, System.Net.HttpStatusCode.BadRequest, true);
            }


            #region//Insert Pax do hotel                            
            // Hotel traveller step. The receptive rows are inserted first and the type lookup then
            // reads them back from the sale, so both halves must stay in this order.
            try
            {
                var paxReceptivo = new cPaxReceptivo(objVenda.trasacao);
                // Each entry is a dictionary read below through the keys nmPax, tpPax and
                // idPaxReceptivo.
                List<Dictionary<string, dynamic>> retornoBusca = new List<Dictionary<string, dynamic>>();
                var idSeqItens = 0;
                var contadorDeIdTipoPax = 0;
                // Each traveller first gets a receptive row marked as not the lead. A fresh object
                // per traveller makes each InsertObj create a new row instead of reusing the
                // previous one.
                foreach (var pax in ListaDePaxsHoteis)
                {
                    // After the loop this holds the item sequence of the last traveller in the
                    // list. Every hotel traveller linked below is attached to that single item.
                    idSeqItens = pax.idSeqItens;
                    paxReceptivo.idVenda = idVenda;
                    // The full name is the first name, one space and the surname. Adding a char to
                    // a string concatenates it, so "Maria" and "Lima" give "Maria Lima".
                    paxReceptivo.nmPax = pax.dsNome + ' ' + pax.dsSobrenome;
                    // tpPax is the type text that the type lookups below match against the
                    // grouping keys.
                    paxReceptivo.tpPax = pax.dsTipoPax;
                    paxReceptivo.flPrincipal = "NAO";
                    paxReceptivo.InsertObj(1, true);
                    paxReceptivo = new cPaxReceptivo(objVenda.trasacao);
                }

                // Filled by MontarDadosDosPaxsDoItem. Each key is a passenger type, and each value
                // carries that type's quantidade and tipoTarifa.
                var paxsPorTipo = new Dictionary<string, ImportacaoReceptivo.Paxs>();

                // Groups the hotel travellers by passenger type. The quantity and tariff type of
                // each group drive the links below.
                MontarDadosDosPaxsDoItem(ListaDePaxsHoteis, paxsPorTipo);

                foreach (var key in paxsPorTipo.Keys)
                {
                    var paxs = paxsPorTipo[key];
                    // A type whose group has a quantity of 0 gets no links at all, even if
                    // receptive rows of that type exist.
                    if (paxs.quantidade > 0)
                    {
                        // The search is capped by the total number of hotel travellers, not by the
                        // count of this type. The per-type counter restarts for each type.
                        // Example: two ADT and one CHD give ADT rows with idSeqPax 1 and 2, and a
                        // CHD row with idSeqPax 1.
                        retornoBusca = paxReceptivo.BuscarPaxReceptivoPorQuantidadeETipo(idVenda, key, ListaDePaxsHoteis.Count, false);
                        contadorDeIdTipoPax = 0;
                        // The item id is looked up by sale and item sequence. This only works
                        // because the hotel items were inserted earlier in the same transaction.
                        idItem = objVendaItens.BuscarIdItem(idVenda, idSeqItens);

                        // The number of links written equals the number of rows the lookup
                        // returned, not the group's quantity.
                        for (int i = 0; i < retornoBusca.Count; i++)
                        {
                            // Every field is assigned in each pass before InsertObj, so nothing
                            // depends on what AllClean leaves behind.
                            objPax.idVenda = idVenda;
                            objPax.IDITEM = idItem;
                            objPax.idSeqItens = idSeqItens;
                            objPax.idSeqPax = ++contadorDeIdTipoPax;
                            objPax.dsNome = retornoBusca[i]["nmPax"];
                            objPax.dsTipoPax = retornoBusca[i]["tpPax"];
                            // idPaxReceptivo ties this item link back to a receptive row inserted
                            // above. Name and type are copied from that row, not from
                            // ListaDePaxsHoteis.
                            objPax.idPaxReceptivo = retornoBusca[i]["idPaxReceptivo"];
                            // Entry and previous passenger type both take the tariff type of this
                            // passenger type's group.
                            objPax.EntradaEvento = paxsPorTipo[key].tipoTarifa;
                            objPax.tipoPaxAnterior = paxsPorTipo[key].tipoTarifa;
                            objPax.InsertObj(1, true);
                            objPax.AllClean();
                        }

                    }
                }

            }

            catch (Exception x)
            {
                // Same rollback as the earlier steps. The hotel items and their accounts are
                // undone together with the traveller rows.
                objVenda.cancelaTransacao();

                Utils.OnException(reserva, "#Inserir Pax Hoteis Receptivo - " + x.Message, System.Net.HttpStatusCode.BadRequest, true);

            }
            #endregion

            #region //Insert Aereo
            // Flight step, built on properties and InsertObj instead of addCampo and Insert. The
            // item insert, sale update and account generation follow the same order as for hotels.
            try
            {
                // Flight items are filled through properties, not addCampo. A fresh object is
                // created at the end of each pass, so no value from one flight leaks into the
                // next.
                foreach (var aereo in ListaDeAereos)
                {
                    objVendaItens.IDVENDA = idVenda;
                    objVendaItens.IDUNIDADE = unidade;
                    objVendaItens.IDSEQITENS = aereo.IDSEQITENS;
                    objVendaItens.DSLOCALIZADORHOTEL = aereo.DSLOCALIZADORHOTEL;
                    objVendaItens.DDATAEMISSAOITEM = aereo.DDATAEMISSAOITEM;
                    objVendaItens.DVENCIMENTOFORNECEDOR = aereo.DVENCIMENTOFORNECEDOR;
                    objVendaItens.idEmissorItem = idEmissorItem;
                    objVendaItens.IDSERVICO = aereo.IDSERVICO;
                    objVendaItens.IDFORNECEDOR = aereo.IDFORNECEDOR;
                    objVendaItens.IDPRESTADOR = aereo.IDPRESTADOR;
                    objVendaItens.DSNOMEPRESTADOR = aereo.DSNOMEPRESTADOR;
                    objVendaItens.DSDESTINOHOTEL = aereo.DSDESTINOHOTEL;
                    objVendaItens.DSCIDADEPRESTADOR = aereo.DSCIDADEPRESTADOR;
                    objVendaItens.DDATAIN = aereo.DDATAIN;
                    objVendaItens.DDATAOUT = aereo.DDATAOUT;
                    objVendaItens.DSTIPOAPARTAMENTO = aereo.DSTIPOAPARTAMENTO;
                    // Description, destinations and origin are copied only for flights. The hotel
                    // and service items do not set them here.
                    objVendaItens.DSDESCRICAO1 = aereo.DSDESCRICAO1;
                    objVendaItens.DSDESTINOS = aereo.DSDESTINOS;
                    objVendaItens.DSORIGEM = aereo.DSORIGEM;
                    objVendaItens.NNOITES = aereo.NNOITES;
                    objVendaItens.DSREGIME = aereo.DSREGIME;
                    objVendaItens.NADT = aereo.NADT;
                    objVendaItens.NCHD = aereo.NCHD;
                    objVendaItens.NPAX = aereo.NPAX;
                    objVendaItens.NQUANTIDADE = aereo.NQUANTIDADE;
                    objVendaItens.DSTAXABRL = aereo.DSTAXABRL;
                    objVendaItens.IDMOEDA = aereo.IDMOEDA;
                    objVendaItens.IDMOEDANET = aereo.IDMOEDA;
                    objVendaItens.TIPOVENDA = "FATURADO";
                    objVendaItens.NTARIFA = aereo.NTARIFA;
                    objVendaItens.NTARIFAMO = aereo.NTARIFAMO;
                    // As for hotels, every per-type sale tariff and base value takes NTARIFAMO.
                    objVendaItens.NTARIFAADT = aereo.NTARIFAMO;
                    objVendaItens.NTARIFAADTMO = aereo.NTARIFAMO;
                    objVendaItens.NTARIFACHD = aereo.NTARIFAMO;
                    objVendaItens.NTARIFACHDMO = aereo.NTARIFAMO;
                    objVendaItens.NTARIFACOLO = aereo.NTARIFAMO;
                    objVendaItens.NTARIFACOLOMO = aereo.NTARIFAMO;
                    objVendaItens.NTARIFAMIDADE = aereo.NTARIFAMO;
                    objVendaItens.NTARIFAMIDADEMO = aereo.NTARIFAMO;
                    objVendaItens.NTARIFARED = aereo.NTARIFAMO;
                    objVendaItens.NTARIFAREDMO = aereo.NTARIFAMO;
                    objVendaItens.VLADULTOVENDABASEMO = aereo.NTARIFAMO;
                    objVendaItens.VLCHDVENDABASEMO = aereo.NTARIFAMO;
                    objVendaItens.VLINFVENDABASEMO = aereo.NTARIFAMO;
                    objVendaItens.VLSENIORVENDABASEMO = aereo.NTARIFAMO;
                    objVendaItens.VLREDVENDABASEMO = aereo.NTARIFAMO;
                    objVendaItens.NTARIFANET = aereo.NTARIFANET;
                    objVendaItens.NTARIFANETMO = aereo.NTARIFANETMO;
                    objVendaItens.NTARIFANETADTMO = aereo.NTARIFANETMO;
                    // Each non-MO net column is copied from its MO twin assigned just before, so
                    // both carry NTARIFANETMO. With NTARIFANET 100 and NTARIFANETMO 20, every
                    // per-type flight net is 20, while on a hotel item the same values give 100.
                    objVendaItens.NTARIFANETADT = objVendaItens.NTARIFANETADTMO;
                    objVendaItens.NTARIFANETCHDMO = aereo.NTARIFANETMO;
                    objVendaItens.NTARIFANETCHD = objVendaItens.NTARIFANETCHDMO;
                    objVendaItens.NTARIFANETCOLOMO = aereo.NTARIFANETMO;
                    objVendaItens.NTARIFANETCOLO = objVendaItens.NTARIFANETCOLOMO;
                    objVendaItens.NTARIFANETMIDADEMO = aereo.NTARIFANETMO;
                    objVendaItens.NTARIFANETMIDADE = objVendaItens.NTARIFANETMIDADEMO;
                    objVendaItens.NTARIFANETREDMO = aereo.NTARIFANETMO;
                    objVendaItens.NTARIFANETRED = objVendaItens.NTARIFANETREDMO;
                    objVendaItens.NTARIFANETADTBASEMO = aereo.NTARIFANETMO;
                    objVendaItens.NTARIFANETADTBASE = objVendaItens.NTARIFANETADTBASEMO;
                    objVendaItens.NTARIFANETCHDBASEMO = aereo.NTARIFANETMO;
                    objVendaItens.NTARIFANETCHDBASE = objVendaItens.NTARIFANETCHDBASEMO;
                    objVendaItens.NTARIFANETCOLOBASEMO = aereo.NTARIFANETMO;
                    objVendaItens.NTARIFANETCOLOBASE = objVendaItens.NTARIFANETCOLOBASEMO;
                    objVendaItens.NTARIFANETMIBASEMO = aereo.NTARIFANETMO;
                    objVendaItens.NTARIFANETMIBASE = objVendaItens.NTARIFANETMIBASEMO;
                    objVendaItens.NTARIFANETREDBASEMO = aereo.NTARIFANETMO;
                    objVendaItens.NTARIFANETREDBASE = objVendaItens.NTARIFANETREDBASEMO;
                    objVendaItens.NADICLUCRO = aereo.NADICLUCRO;
                    objVendaItens.NADICLUCROMO = aereo.NADICLUCROMO;
                    objVendaItens.NCOMISSAOOVER = aereo.NCOMISSAOOVER;
                    objVendaItens.NCOMISSAOOVERMO = aereo.NCOMISSAOOVERMO;
                    objVendaItens.NCOMISSAONORMAL = aereo.NCOMISSAONORMAL;
                    objVendaItens.NCOMISSAONORMALMO = aereo.NCOMISSAONORMALMO;
                    objVendaItens.NCOMISSAOEMPRESA = aereo.NCOMISSAOEMPRESA;
                    objVendaItens.NCOMISSAOEMPRESAMO = aereo.NCOMISSAOEMPRESAMO;
                    objVendaItens.NPERCOMISSAO = aereo.NPERCOMISSAO;

                    objVendaItens.NTARIFA = aereo.NTARIFA;
                    objVendaItens.NTARIFAMO = aereo.NTARIFAMO;
                    objVendaItens.NTARIFANET = aereo.NTARIFANET;
                    objVendaItens.NTARIFANETMO = aereo.NTARIFANETMO;
                    // Boarding tax columns are filled only for flights.
                    objVendaItens.NTAXAEMBARQUE = aereo.NTAXAEMBARQUE;
                    objVendaItens.NTAXAEMBARQUEMO = aereo.NTAXAEMBARQUEMO;
                    objVendaItens.NBASECOMISSAO = aereo.NBASECOMISSAO;
                    objVendaItens.NBASECOMISSAOMO = aereo.NBASECOMISSAOMO;
                    objVendaItens.NBASEREPASSE = aereo.NBASEREPASSE;
                    objVendaItens.NBASEREPASSEMO = aereo.NBASEREPASSEMO;
                    objVendaItens.NPERCOMISSAOREPASSE = aereo.NPERCOMISSAOREPASSE;
                    objVendaItens.NTOTALNET = aereo.NTOTALNET;
                    objVendaItens.NTOTALNETMO = aereo.NTOTALNETMO;
                    objVendaItens.NCOMISSAOREPASSE = aereo.NCOMISSAOREPASSE;
                    objVendaItens.NCOMISSAOREPASSEMO = aereo.NCOMISSAOREPASSEMO;
                    objVendaItens.NCOMISSAONORMALREPASSE = aereo.NCOMISSAONORMALREPASSE;
                    objVendaItens.NCOMISSAONORMALREPASSEMO = aereo.NCOMISSAONORMALREPASSEMO;
                    objVendaItens.NCOMISSAOREMARCREPASSE = aereo.NCOMISSAOREMARCREPASSE;
                    objVendaItens.NCOMISSAOREMARCREPASSEMO = aereo.NCOMISSAOREMARCREPASSEMO;
                    // The bonus columns are set only on flight items.
                    objVendaItens.NADICBONUSMO = aereo.NADICBONUSMO;
                    objVendaItens.NADICBONUS = aereo.NADICBONUS;
                    objVendaItens.NRAV = aereo.NRAV;
                    objVendaItens.NRAVMO = aereo.NRAVMO;
                    objVendaItens.NLUCROVENDA = aereo.NLUCROVENDA;
                    objVendaItens.NLUCROVENDAMO = aereo.NLUCROVENDAMO;
                    objVendaItens.NFORMAPAGAMENTO = aereo.NFORMAPAGAMENTO;
                    objVendaItens.NFORMALANCAMENTO = aereo.NFORMALANCAMENTO;
                    objVendaItens.NTOTALITEM = aereo.NTOTALITEM;
                    objVendaItens.NTOTALITEMMO = aereo.NTOTALITEMMO;
                    objVendaItens.NCAMBIOCLIENTE = aereo.NCAMBIOCLIENTE;
                    objVendaItens.NCAMBIOFORNECEDOR = aereo.NCAMBIOFORNECEDOR;
                    objVendaItens.NPERIRRF = aereo.NPERIRRF;
                    objVendaItens.NVALORIRRF = aereo.NVALORIRRF;
                    objVendaItens.NVALORIRRFMO = aereo.NVALORIRRFMO;
                    objVendaItens.NVALORDESCONTOMO = aereo.NVALORDESCONTOMO;
                    objVendaItens.NVALORDESCONTO = aereo.NVALORDESCONTO;
                    objVendaItens.NPERDESCONTO = aereo.NPERDESCONTO;
                    objVendaItens.NADICEXTRASMO = aereo.NADICEXTRASMO;
                    objVendaItens.NADICEXTRAS = aereo.NADICEXTRAS;
                    objVendaItens.NADICEXTRASLUCROMO = aereo.NADICEXTRASLUCROMO;
                    objVendaItens.NADICEXTRASLUCRO = aereo.NADICEXTRASLUCRO;
                    objVendaItens.NTOTALITEM = aereo.NTOTALITEM;
                    objVendaItens.NTOTALITEMMO = aereo.NTOTALITEMMO;
                    objVendaItens.NPAGOOUTROSMO = aereo.NPAGOOUTROSMO;
                    objVendaItens.NPAGOOUTROS = aereo.NPAGOOUTROS;
                    objVendaItens.NETCLIENTEMO = aereo.NETCLIENTEMO;
                    objVendaItens.NETCLIENTE = aereo.NETCLIENTE;
                    objVendaItens.IDMOEDACOB = aereo.IDMOEDACOB;
                    objVendaItens.NTARIFACOB = aereo.NTARIFACOB;
                    objVendaItens.NTARIFANETCOB = aereo.NTARIFANETCOB;
                    objVendaItens.NTAXADUCOB = aereo.NTAXADUCOB;
                    objVendaItens.NTAXAEMBARQUECOB = aereo.NTAXAEMBARQUECOB;
                    objVendaItens.NSEGUROSCOB = aereo.NSEGUROSCOB;
                    objVendaItens.NOUTRASTAXASCOB = aereo.NOUTRASTAXASCOB;
                    objVendaItens.NCOMISSAOOVERCOB = aereo.NCOMISSAOOVERCOB;
                    objVendaItens.NCOMISSAONORMALCOB = aereo.NCOMISSAONORMALCOB;
                    objVendaItens.NTAXACCCFCOB = aereo.NTAXACCCFCOB;
                    objVendaItens.NCOMISSAOEMPRESA = aereo.NCOMISSAOEMPRESA;
                    objVendaItens.NTOTALNETCOB = aereo.NTOTALNETCOB;
                    objVendaItens.NIMPORTADORVENDA = aereo.NIMPORTADORVENDA;
                    objVendaItens.IDLEADSPDV = 1;
                    objVendaItens.ORIGEM = "ITENS";
                    objVendaItens.IDCATEGORIACOMISSAO = 3;

                    // After the insert, the sale is reloaded and given this flight's adult and
                    // child counts. With several flights, the last one's counts remain.
                    objVendaItens.InsertObj(1, true);
                    objVenda.camposClean();
                    objVenda.addWhere("idvenda", idVenda);
                    objVenda.CarregarObj();
                    objVenda.nAdt = aereo.NADT;
                    objVenda.nChd = aereo.NCHD;
                    objVenda.FLRECEPTIVO = 1;
                    objVenda.UpdateObj(1, true);
                    // IDSEQITENS is read from the object that was just inserted, before the object
                    // is replaced below.
                    new cContas(objVenda.trasacao).gerarContasVenda(objVenda, 1, true, objVendaItens.IDSEQITENS, "0");
                    // After the loop, objVendaItens is the instance created in the last pass, or
                    // the original one if there were no flights. The sections below use it for
                    // BuscarIdItem and for their own addCampo inserts.
                    objVendaItens = new cVendaItensReceptivo(objVenda.trasacao);
                }
            }
            catch (Exception x)
            {
                objVenda.cancelaTransacao();

                Utils.OnException(reserva, "#Inserir Aereo - " + x.Message, System.Net.HttpStatusCode.BadRequest, true);

            }

            #endregion

            #region //Insert Pax do aereo

            // Flight traveller step. Unlike the hotel travellers, each traveller keeps its own
            // item and traveller sequence from the list, so flight travellers can be spread over
            // several flight items.
            try
            {
                var paxReceptivo = new cPaxReceptivo(objVenda.trasacao);
                List<Dictionary<string, dynamic>> retornoBusca = new List<Dictionary<string, dynamic>>();
                // Recomputed for each traveller as the count of that type's receptive rows in the
                // sale. It caps the lookup on the line that follows its use.
                var quantidadePax = 0;
                // Counts the flight travellers already handled, in list order and regardless of
                // type. It drives the lookup index below.
                var contadorDeIdTipoPax = 0;

                // Flight travellers get receptive rows without a lead flag. The lead is decided in
                // the last block.
                foreach (var pax in ListaDePaxsAereo)
                {
                    paxReceptivo.idVenda = idVenda;
                    paxReceptivo.nmPax = pax.dsNome + ' ' + pax.dsSobrenome;
                    paxReceptivo.tpPax = pax.dsTipoPax;
                    paxReceptivo.InsertObj(1, true);
                    paxReceptivo = new cPaxReceptivo(objVenda.trasacao);
                }

                // Runs only after every flight traveller has a receptive row, so each lookup sees
                // all of them.
                foreach (var pax in ListaDePaxsAereo)
                {
                    // Quantity and list are read per traveller, from every receptive row of this
                    // type already in the sale. That includes rows inserted by the hotel section
                    // in this same call.
                    quantidadePax = paxReceptivo.BuscarQuantidadePax(idVenda, pax.dsTipoPax, false);
                    retornoBusca = paxReceptivo.BuscarPaxReceptivoPorQuantidadeETipo(idVenda, pax.dsTipoPax, quantidadePax, false);
                    objPax.idVenda = idVenda;
                    // Item and traveller sequences come straight from the imported traveller, not
                    // from a counter as in the hotel section.
                    objPax.idSeqItens = pax.idSeqItens;
                    objPax.idSeqPax = pax.idSeqPax;
                    idItem = objVendaItens.BuscarIdItem(objPax.idVenda, objPax.idSeqItens);
                    // An id of 0 means no item with this sequence exists in the sale. The import
                    // is reported as a bad request naming the sale and the sequence.
                    if (idItem == 0)
                    {
                        Utils.OnException(reserva, $"#IdItem não foi localizado, Venda {objPax.idVenda} - Sequencia Item: {objPax.idSeqItens}", System.Net.HttpStatusCode.BadRequest, true);
                    }
                    objPax.IDITEM = idItem;
                    objPax.dsNome = pax.dsNome;
                    objPax.dsSobrenome = pax.dsSobrenome;
                    // The importer mark is stored as text on the link.
                    objPax.nimportadorvenda = pax.nimportadorvenda.ToString();
                    objPax.dsBilheteLocInicial = pax.dsBilheteLocInicial;
                    // The index counts the earlier flight travellers of the same type in list
                    // order, so it points into this type's lookup result.
                    var indiceTipoPax = ListaDePaxsAereo.Take(contadorDeIdTipoPax).Count(p => p.dsTipoPax == pax.dsTipoPax);
                    // Example: for the list ADT, CHD, ADT the third traveller has
                    // contadorDeIdTipoPax 2. Take(2) yields ADT and CHD, one of which is ADT, so
                    // it reads row 1 of the ADT lookup. An index past the end of the lookup throws
                    // into the catch.
                    objPax.dsTipoPax = retornoBusca[indiceTipoPax]["tpPax"];
                    objPax.idPaxReceptivo = retornoBusca[indiceTipoPax]["idPaxReceptivo"];
                    // Flight travellers are always linked with the entry type "INTEIRA".
                    objPax.EntradaEvento = "INTEIRA";
                    objPax.tipoPaxAnterior = "INTEIRA";
                    objPax.InsertObj(1, true);

                    // Only the traveller with sequence 1 names the sale. The "Atualizar Nome Pax
                    // principal" block further down overwrites this again with nomePaxPrincipal.
                    if (pax.idSeqPax == 1)
                    {
                        objVenda.camposClean();
                        objVenda.addWhere("idvenda", objPax.idVenda);
                        objVenda.CarregarObj();
                        objVenda.dsNomePax = pax.dsNome + " " + pax.dsSobrenome;
                        objVenda.UpdateObj(1, true);
                    }
                    contadorDeIdTipoPax++;
                    // A fresh traveller object for each flight traveller, so no field from the
                    // previous one is inserted again.
                    objPax = new cVendaPax(objVenda.trasacao);
                }
            }
            catch (Exception x)
            {
                objVenda.cancelaTransacao();
                Utils.OnException(reserva, "#Erro ao salvar Pax Aereo: " + x.Message, System.Net.HttpStatusCode.BadRequest, true);
            }
            #endregion

            #region //Insert Pagamentos

            // Payment step. An empty Pagamentos list writes nothing. Each entry becomes one row
            // tied to the sale by IdVenda.
            try
            {
                foreach (var pagamento in Pagamentos)
                {
                    // The grouping and operator columns go into the insert only when the value is
                    // positive. Otherwise they are left out of the insert altogether.
                    if (pagamento.idAgrupamentoPagamento > 0)
                    {
                        objCartoesDaVenda.addCampo("idAgrupamentoPagamento", pagamento.idAgrupamentoPagamento, true);
                    }
                    if (pagamento.IdOperadora > 0)
                    {
                        objCartoesDaVenda.addCampo("IdOperadora", pagamento.IdOperadora, true);
                    }
                    objCartoesDaVenda.addCampo("idContaContabil", pagamento.idContaContabil, true);
                    objCartoesDaVenda.addCampo("idMoeda", pagamento.idMoeda, true);
                    // The sale number comes from this call, not from the payment object, so every
                    // payment attaches to the sale written above.
                    objCartoesDaVenda.addCampo("IdVenda", idVenda, true);
                    objCartoesDaVenda.addCampo("dDataEmissao", pagamento.dDataEmissao, true);
                    objCartoesDaVenda.addCampo("dPrimeiroVcto", pagamento.dPrimeiroVcto, true);
                    objCartoesDaVenda.addCampo("dsAutorizacao", pagamento.dsAutorizacao, true);
                    objCartoesDaVenda.addCampo("dscpfcnpj", pagamento.dscpfcnpj, true);
                    objCartoesDaVenda.addCampo("dsemail", pagamento.dsemail, true);
                    objCartoesDaVenda.addCampo("dsnome", pagamento.dsnome, true);
                    objCartoesDaVenda.addCampo("dstelefone", pagamento.dstelefone, true);
                    objCartoesDaVenda.addCampo("dsTipo", pagamento.dsTipo, true);
                    objCartoesDaVenda.addCampo("dtHora", pagamento.dtHora, true);
                    // The exchange rate is stored as text with a comma as the decimal separator. A
                    // rate printed as 5.25 becomes "5,25". A rate whose text is empty becomes
                    // "0,00".
                    objCartoesDaVenda.addCampo("nCambio", string.IsNullOrEmpty(pagamento.nCambio.ToString()) ? "0,00" : pagamento.nCambio.ToString().Replace(".", ","), true);
                    objCartoesDaVenda.addCampo("nDiaVencimentoCC", pagamento.nDiaVencimentoCC, true);
                    objCartoesDaVenda.addCampo("nNumeroCartao", pagamento.nNumeroCartao, true);
                    objCartoesDaVenda.addCampo("nNumParcelas", pagamento.nNumParcelas, true);
                    objCartoesDaVenda.addCampo("nragencia", pagamento.nragencia, true);
                    objCartoesDaVenda.addCampo("nrbanco", pagamento.nrbanco, true);
                    // Taxes, values, interest and down payment are converted to double. Any value
                    // that cannot be converted throws and cancels the whole import through the
                    // catch below.
                    objCartoesDaVenda.addCampo("nTaxaAntecip", System.Convert.ToDouble(pagamento.nTaxaAntecip), true);
                    objCartoesDaVenda.addCampo("nTaxaCC", System.Convert.ToDouble(pagamento.nTaxaCC), true);
                    objCartoesDaVenda.addCampo("nValorCartao", System.Convert.ToDouble(pagamento.nValorCartao), true);
                    objCartoesDaVenda.addCampo("nValorCartaoMO", System.Convert.ToDouble(pagamento.nValorCartaoMO), true);
                    objCartoesDaVenda.addCampo("nValorLiquido", System.Convert.ToDouble(pagamento.nValorLiquido), true);
                    objCartoesDaVenda.addCampo("nValorLiquidoMO", System.Convert.ToDouble(pagamento.nValorLiquidoMO), true);
                    objCartoesDaVenda.addCampo("juros", System.Convert.ToDouble(pagamento.juros), true);
                    objCartoesDaVenda.addCampo("valorEntrada", System.Convert.ToDouble(pagamento.ValorEntrada), true);
                    objCartoesDaVenda.addCampo("Operacao", pagamento.Operacao, true);
                    objCartoesDaVenda.addCampo("tpConta", pagamento.tpConta, true);
                    objCartoesDaVenda.addCampo("localizador", pagamento.localizador, true);
                    // Contract, payment id and contract status come from each payment here, while
                    // the sale took them from class-level fields.
                    objCartoesDaVenda.addCampo("contrato", pagamento.contrato, true);
                    objCartoesDaVenda.addCampo("pagamentoId", pagamento.pagamentoId, true);
                    objCartoesDaVenda.addCampo("statusContrato", pagamento.statusContrato, true);
                    // Writes the accumulated fields as one payment row. An exception from any
                    // payment also cancels the payments written before it.
                    objCartoesDaVenda.Insert(1);
                    // A new object for each payment, so fields from the previous payment are not
                    // sent again.
                    objCartoesDaVenda = new cCartoesDaVenda(objVenda.trasacao);
                }
            }
            catch (Exception x)
            {
                objVenda.cancelaTransacao();

                Utils.OnException(reserva, "#Inserir Pagamentos - " + x.Message, System.Net.HttpStatusCode.BadRequest, true);

            }

            #endregion

            #region //Insert Servicos
            // Starts empty, so the combo path, which never looks up a tariff, still has a value.
            tItem = new cTarifarios.TarifaItem();
            // Service step. It mirrors the hotel step, adds transport, times and airports, and
            // fixes the entry types. Outside a combo it takes the net values from the tariff table
            // instead of from the imported service.
            try
            {
                foreach (var servico in ListaDeServicos)
                {
                    objVendaItens.addCampo("IDVENDA", idVenda, true);
                    objVendaItens.addCampo("idEmissorItem", idEmissorItem, true);
                    objVendaItens.addCampo("idUnidade", unidade, true);
                    objVendaItens.addCampo("IDSEQITENS", servico.IDSEQITENS, true);
                    objVendaItens.addCampo("DSLOCALIZADORHOTEL", servico.DSLOCALIZADORHOTEL, true);
                    objVendaItens.addCampo("DDATAEMISSAOITEM", servico.DDATAEMISSAOITEM, true);
                    objVendaItens.addCampo("DDATARESERVA", servico.DDATAEMISSAOITEM, true);
                    objVendaItens.addCampo("DVENCIMENTOFORNECEDOR", servico.DVENCIMENTOFORNECEDOR, true);
                    objVendaItens.addCampo("IDSERVICO", servico.IDSERVICO, true);
                    objVendaItens.addCampo("DDATAIN", servico.DDATAIN, true);
                    objVendaItens.addCampo("DDATAOUT", servico.DDATAOUT, true);
                    // The service's arrival and departure carriers go into the transport columns,
                    // and the times follow.
                    objVendaItens.addCampo("dsTransporteChegada", servico.DSCIAIN, true);
                    objVendaItens.addCampo("dsTransporteSaida", servico.DSCIAOUT, true);
                    objVendaItens.addCampo("DSHORAIN", servico.DSHORAIN, true);
                    // The presentation time repeats the arrival time, just as the presentation
                    // date repeats the check-in date further down.
                    objVendaItens.addCampo("HORAAPRESENTACAO", servico.DSHORAIN, true);
                    objVendaItens.addCampo("DSHORAOUT", servico.DSHORAOUT, true);
                    // The airports come from class-level state, so every service in this
                    // reservation gets the same pair.
                    objVendaItens.addCampo("AEROPORTOCHEGADA", AeroportoChegadaReceptivo, true);
                    objVendaItens.addCampo("AEROPORTOSAIDA", AeroportoSaidaReceptivo, true);
                    objVendaItens.addCampo("TIPOVENDA", "FATURADO", true);
                    // An idComboReceptivo of 0 stores a null package item instead of 0.
                    if (idComboReceptivo == 0)
                    {
                        objVendaItens.addCampo("idPacoteItem", null, true);
                    }
                    else
                    {
                        objVendaItens.addCampo("idPacoteItem", idComboReceptivo, true);
                    }
                    objVendaItens.addCampo("IDFORNECEDOR", servico.IDFORNECEDOR, true);
                    objVendaItens.addCampo("IDPRESTADOR", servico.IDPRESTADOR, true);
                    objVendaItens.addCampo("DSNOMEPRESTADOR", servico.DSNOMEPRESTADOR, true);
                    objVendaItens.addCampo("DSDESTINOHOTEL", servico.DSDESTINOHOTEL, true);
                    objVendaItens.addCampo("DSCIDADEPRESTADOR", servico.DSCIDADEPRESTADOR, true);
                    objVendaItens.addCampo("DATAAPRESENTACAO", servico.DDATAIN, true);
                    objVendaItens.addCampo("DSTIPOAPARTAMENTO", servico.DSTIPOAPARTAMENTO, true);
                    objVendaItens.addCampo("NNOITES", servico.NNOITES, true);
                    objVendaItens.addCampo("DSREGIME", servico.DSREGIME, true);
                    objVendaItens.addCampo("NADT", servico.NADT, true);
                    objVendaItens.addCampo("NCHD", servico.NCHD, true);
                    // Only the adult and child counts come from the service. These three counts
                    // are always written as 0, while NPAX and NQUANTIDADE are copied.
                    objVendaItens.addCampo("NMIDADE", 0, true);
                    objVendaItens.addCampo("NCOLO", 0, true);
                    objVendaItens.addCampo("FREE", 0, true);
                    objVendaItens.addCampo("NPAX", servico.NPAX, true);
                    objVendaItens.addCampo("NQUANTIDADE", servico.NQUANTIDADE, true);
                    objVendaItens.addCampo("DSTAXABRL", servico.DSTAXABRL, true);
                    objVendaItens.addCampo("IDMOEDA", servico.IDMOEDA, true);
                    objVendaItens.addCampo("IDMOEDANET", servico.IDMOEDA, true);
                    objVendaItens.addCampo("NADICLUCRO", System.Convert.ToDouble(servico.NADICLUCRO), true);
                    objVendaItens.addCampo("NADICLUCROMO", System.Convert.ToDouble(servico.NADICLUCROMO), true);
                    objVendaItens.addCampo("NCOMISSAOOVER", System.Convert.ToDouble(servico.NCOMISSAOOVER), true);
                    objVendaItens.addCampo("NCOMISSAOOVERMO", System.Convert.ToDouble(servico.NCOMISSAOOVERMO), true);
                    objVendaItens.addCampo("NCOMISSAONORMAL", System.Convert.ToDouble(servico.NCOMISSAONORMAL), true);
                    objVendaItens.addCampo("NCOMISSAONORMALMO", System.Convert.ToDouble(servico.NCOMISSAONORMALMO), true);
                    objVendaItens.addCampo("NCOMISSAOEMPRESA", System.Convert.ToDouble(servico.NCOMISSAOEMPRESA), true);
                    objVendaItens.addCampo("NCOMISSAOEMPRESAMO", System.Convert.ToDouble(servico.NCOMISSAOEMPRESAMO), true);
                    objVendaItens.addCampo("NPERCOMISSAO", System.Convert.ToDouble(servico.NPERCOMISSAO), true);
                    // The second description is set only on service items.
                    objVendaItens.addCampo("DSDESCRICAO2", servico.DSDESCRICAO2, true);
                    objVendaItens.addCampo("NTARIFA", System.Convert.ToDouble(servico.NTARIFA), true);
                    objVendaItens.addCampo("NTARIFAMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    // Sale tariffs follow the hotel rule: each per-type and base column takes
                    // NTARIFAMO.
                    objVendaItens.addCampo("NTARIFAADT", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFAADTMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFACHD", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFACHDMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFACOLO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFACOLOMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFAMIDADE", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFAMIDADEMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFARED", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("NTARIFAREDMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("VLADULTOVENDABASEMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("VLCHDVENDABASEMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("VLINFVENDABASEMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("VLSENIORVENDABASEMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    objVendaItens.addCampo("VLREDVENDABASEMO", System.Convert.ToDouble(servico.NTARIFAMO), true);
                    // Entry types per passenger type: adults pay "INTEIRA", children, infants,
                    // reduced and seniors pay "MEIA", and free passengers get "FREE".
                    objVendaItens.addCampo("tipoEntradaADT", "INTEIRA", true);
                    objVendaItens.addCampo("tipoEntradaCHD", "MEIA", true);
                    objVendaItens.addCampo("tipoEntradaINF", "MEIA", true);
                    objVendaItens.addCampo("tipoEntradaRED", "MEIA", true);
                    objVendaItens.addCampo("tipoEntradaSNR", "MEIA", true);
                    objVendaItens.addCampo("tipoEntradaFREE", "FREE", true);


                    // isComboReceptivo is class-level state. Either every service of this
                    // reservation takes its net values from the tariff table, or none does.
                    if (!isComboReceptivo)
                    {
                        // Filled through ref by the tariff lookup. Any value other than "I" leaves
                        // the status column out of the insert.
                        var tipocalculo = "";
                        // The tariff is looked up from the tariff table by adults, children,
                        // service and the check-in date formatted as yyyy-MM-dd. The value
                        // returned in tipocalculo decides the item status below.
                        tItem = BuscarTarifaPorServico(servico.NADT, servico.NCHD, 1, servico.IDSERVICO, 1, servico.DDATAIN.ToString("yyyy-MM-dd"), ref tipocalculo);
                        // For calculation type "I", the item starts with the id of the status
                        // whose description is "NAO EMITIDO". That id is read from the status
                        // table, so that description must exist there.
                        if (tipocalculo == "I")
                        {
                            // The status helper is created without the shared transaction and is
                            // disposed by the using block as soon as the id is read. It is used
                            // here only to read that one value.
                            using (cStatusServicos statusServ = new cStatusServicos())
                            {                                
                                statusServ.addWhere("dsstatusservico", "NAO EMITIDO");
                                statusServ.Carregar();
                                // The id read by getValorAsInt goes straight into the item's field
                                // list.
                                objVendaItens.addCampo("IDSTATUSSERVICO", statusServ.getValorAsInt("idstatusservico"), true);
                            }
                        }
                        // Without a combo, the total net is each passenger type's net base times
                        // its count. Example: adult NetBase 80 for 2 adults and child NetBase 40
                        // for 1 child give 200, in both local and foreign currency.
                        objVendaItens.addCampo("NTOTALNET", tItem.ADT.NetBase * servico.NADT + tItem.CHD.NetBase * servico.NCHD, true);
                        objVendaItens.addCampo("NTOTALNETMO", tItem.ADT.NetBase * servico.NADT + tItem.CHD.NetBase * servico.NCHD, true);
                        // The general net and the adult net both take the adult NetBase. An adult
                        // NetBase of 80 puts 80 in NTARIFANET, NTARIFANETMO and both adult net
                        // columns.
                        objVendaItens.addCampo("NTARIFANET", tItem.ADT.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETMO", tItem.ADT.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETADT", tItem.ADT.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETADTMO", tItem.ADT.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETCHD", tItem.CHD.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETCHDMO", tItem.CHD.NetBase, true);
                        // The infant net base is stored in the COLO columns and the senior net
                        // base in the MIDADE columns. The same mapping is used for the BASE
                        // columns below.
                        objVendaItens.addCampo("NTARIFANETCOLO", tItem.INF.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETCOLOMO", tItem.INF.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETMIDADE", tItem.SNR.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETMIDADEMO", tItem.SNR.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETRED", tItem.RED.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETREDMO", tItem.RED.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETADTBASEMO", tItem.ADT.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETADTBASE", tItem.ADT.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETCHDBASEMO", tItem.CHD.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETCHDBASE", tItem.CHD.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETCOLOBASEMO", tItem.INF.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETCOLOBASE", tItem.INF.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETMIBASEMO", tItem.SNR.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETMIBASE", tItem.SNR.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETREDBASEMO", tItem.RED.NetBase, true);
                        objVendaItens.addCampo("NTARIFANETREDBASE", tItem.RED.NetBase, true);
                    }
                    else
                    {
                        // Combo path. There is no tariff lookup, so tItem stays empty and the net
                        // values come from the service itself. Every net column takes NTARIFANET
                        // except the non-MO adult base, which takes NTARIFANETMO, as for hotels.
                        objVendaItens.addCampo("NTARIFANET", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETMO", System.Convert.ToDouble(servico.NTARIFANETMO), true);
                        objVendaItens.addCampo("NTARIFANETADT", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETADTMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETCHD", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETCHDMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETCOLO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETCOLOMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETMIDADE", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETMIDADEMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETRED", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETREDMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETADTBASEMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETADTBASE", System.Convert.ToDouble(servico.NTARIFANETMO), true);
                        objVendaItens.addCampo("NTARIFANETCHDBASEMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETCHDBASE", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETCHD", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETCOLOBASEMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETCOLOBASE", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETCOLOMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETMIBASEMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETMIBASE", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETREDBASEMO", System.Convert.ToDouble(servico.NTARIFANET), true);
                        objVendaItens.addCampo("NTARIFANETREDBASE", System.Convert.ToDouble(servico.NTARIFANET), true);


                        // Totals are copied from the service, not computed from passenger counts
                        // as in the tariff-table path.
                        objVendaItens.addCampo("NTOTALNET", System.Convert.ToDouble(servico.NTOTALNET), true);
                        objVendaItens.addCampo("NTOTALNETMO", System.Convert.ToDouble(servico.NTOTALNETMO), true);
                    }

                    // Card-credit payments are always written as 0 on service items.
                    objVendaItens.addCampo("NPAGOCCCREDITOMO", 0, true);
                    objVendaItens.addCampo("NPAGOCCCREDITO", 0, true);
                    objVendaItens.addCampo("NBASECOMISSAO", System.Convert.ToDouble(servico.NBASECOMISSAO), true);
                    objVendaItens.addCampo("NBASECOMISSAOMO", System.Convert.ToDouble(servico.NBASECOMISSAOMO), true);
                    objVendaItens.addCampo("NBASEREPASSE", System.Convert.ToDouble(servico.NBASEREPASSE), true);
                    objVendaItens.addCampo("NBASEREPASSEMO", System.Convert.ToDouble(servico.NBASEREPASSEMO), true);
                    objVendaItens.addCampo("NPERCOMISSAOREPASSE", System.Convert.ToDouble(servico.NPERCOMISSAOREPASSE), true);
                    objVendaItens.addCampo("NCOMISSAOREPASSE", System.Convert.ToDouble(servico.NCOMISSAOREPASSE), true);
                    objVendaItens.addCampo("NCOMISSAOREPASSEMO", System.Convert.ToDouble(servico.NCOMISSAOREPASSEMO), true);
                    objVendaItens.addCampo("NCOMISSAONORMALREPASSE", System.Convert.ToDouble(servico.NCOMISSAONORMALREPASSE), true);
                    objVendaItens.addCampo("NCOMISSAONORMALREPASSEMO", System.Convert.ToDouble(servico.NCOMISSAONORMALREPASSEMO), true);
                    objVendaItens.addCampo("NCOMISSAOREMARCREPASSE", System.Convert.ToDouble(servico.NCOMISSAOREMARCREPASSE), true);
                    objVendaItens.addCampo("NCOMISSAOREMARCREPASSEMO", System.Convert.ToDouble(servico.NCOMISSAOREMARCREPASSEMO), true);
                    objVendaItens.addCampo("NRAV", System.Convert.ToDouble(servico.NRAV), true);
                    objVendaItens.addCampo("NRAVMO", System.Convert.ToDouble(servico.NRAVMO), true);
                    objVendaItens.addCampo("NLUCROVENDA", System.Convert.ToDouble(servico.NLUCROVENDA), true);
                    objVendaItens.addCampo("NLUCROVENDAMO", System.Convert.ToDouble(servico.NLUCROVENDAMO), true);
                    objVendaItens.addCampo("NFORMAPAGAMENTO", servico.NFORMAPAGAMENTO, true);
                    objVendaItens.addCampo("NFORMALANCAMENTO", servico.NFORMALANCAMENTO, true);
                    objVendaItens.addCampo("NTOTALITEM", System.Convert.ToDouble(servico.NTOTALITEM), true);
                    objVendaItens.addCampo("NTOTALITEMMO", System.Convert.ToDouble(servico.NTOTALITEMMO), true);
                    objVendaItens.addCampo("NCAMBIOCLIENTE", System.Convert.ToDouble(servico.NCAMBIOCLIENTE), true);
                    objVendaItens.addCampo("NCAMBIOFORNECEDOR", System.Convert.ToDouble(servico.NCAMBIOFORNECEDOR), true);
                    objVendaItens.addCampo("NPERIRRF", System.Convert.ToDouble(servico.NPERIRRF), true);
                    objVendaItens.addCampo("NVALORIRRF", System.Convert.ToDouble(servico.NVALORIRRF), true);
                    objVendaItens.addCampo("NVALORIRRFMO", System.Convert.ToDouble(servico.NVALORIRRFMO), true);
                    objVendaItens.addCampo("NVALORDESCONTOMO", System.Convert.ToDouble(servico.NVALORDESCONTOMO), true);
                    objVendaItens.addCampo("NVALORDESCONTO", System.Convert.ToDouble(servico.NVALORDESCONTO), true);
                    objVendaItens.addCampo("NPERDESCONTO", System.Convert.ToDouble(servico.NPERDESCONTO), true);
                    objVendaItens.addCampo("NADICEXTRASMO", System.Convert.ToDouble(servico.NADICEXTRASMO), true);
                    objVendaItens.addCampo("NADICEXTRAS", System.Convert.ToDouble(servico.NADICEXTRAS), true);
                    objVendaItens.addCampo("NADICEXTRASLUCROMO", System.Convert.ToDouble(servico.NADICEXTRASLUCROMO), true);
                    objVendaItens.addCampo("NADICEXTRASLUCRO", System.Convert.ToDouble(servico.NADICEXTRASLUCRO), true);
                    objVendaItens.addCampo("NTOTALITEM", System.Convert.ToDouble(servico.NTOTALITEM), true);
                    objVendaItens.addCampo("NTOTALITEMMO", System.Convert.ToDouble(servico.NTOTALITEMMO), true);
                    objVendaItens.addCampo("NPAGOOUTROSMO", System.Convert.ToDouble(servico.NPAGOOUTROSMO), true);
                    objVendaItens.addCampo("NPAGOOUTROS", System.Convert.ToDouble(servico.NPAGOOUTROS), true);
                    objVendaItens.addCampo("NETCLIENTEMO", System.Convert.ToDouble(servico.NETCLIENTEMO), true);
                    objVendaItens.addCampo("NETCLIENTE", System.Convert.ToDouble(servico.NETCLIENTE), true);
                    objVendaItens.addCampo("IDMOEDACOB", servico.IDMOEDACOB, true);
                    objVendaItens.addCampo("NTARIFACOB", System.Convert.ToDouble(servico.NTARIFACOB), true);
                    objVendaItens.addCampo("NTARIFANETCOB", System.Convert.ToDouble(servico.NTARIFANETCOB), true);
                    objVendaItens.addCampo("NTAXADUCOB", System.Convert.ToDouble(servico.NTAXADUCOB), true);
                    objVendaItens.addCampo("NTAXAEMBARQUECOB", System.Convert.ToDouble(servico.NTAXAEMBARQUECOB), true);
                    objVendaItens.addCampo("NSEGUROSCOB", System.Convert.ToDouble(servico.NSEGUROSCOB), true);
                    objVendaItens.addCampo("NOUTRASTAXASCOB", System.Convert.ToDouble(servico.NOUTRASTAXASCOB), true);
                    objVendaItens.addCampo("NCOMISSAOOVERCOB", System.Convert.ToDouble(servico.NCOMISSAOOVERCOB), true);
                    objVendaItens.addCampo("NCOMISSAONORMALCOB", System.Convert.ToDouble(servico.NCOMISSAONORMALCOB), true);
                    objVendaItens.addCampo("NTAXACCCFCOB", System.Convert.ToDouble(servico.NTAXACCCFCOB), true);
                    objVendaItens.addCampo("NCOMISSAOEMPRESA", System.Convert.ToDouble(servico.NCOMISSAOEMPRESA), true);
                    objVendaItens.addCampo("NTOTALNETCOB", System.Convert.ToDouble(servico.NTOTALNETCOB), true);
                    objVendaItens.addCampo("nimportadorvenda", servico.NIMPORTADORVENDA, true);
                    // idTipoTransfer is fixed at 1 for every service item.
                    objVendaItens.addCampo("idTipoTransfer", 1, true);
                    objVendaItens.addCampo("IDLEADSPDV", 1, true);
                    objVendaItens.addCampo("ORIGEM", "ITENS", true);
                    // The client file reference is carried only on service items.
                    objVendaItens.addCampo("DSFILECLIENTE", servico.DSFILECLIENTE, true);
                    objVendaItens.addCampo("IDCATEGORIACOMISSAO", 3, true);

                    // Same sequence as for hotels: insert the item, reload the sale, set this
                    // service's counts and the receptive flag, then generate accounts for this
                    // item's sequence.
                    objVendaItens.Insert(1);
                    objVendaItens.AllClean();
                    objVenda.camposClean();
                    objVenda.addWhere("idvenda", idVenda);
                    objVenda.CarregarObj();
                    objVenda.nAdt = servico.NADT;
                    objVenda.nChd = servico.NCHD;
                    objVenda.FLRECEPTIVO = 1;
                    objVenda.UpdateObj(1, true);
                    // Accounts for this service are generated after the sale update, with the same
                    // arguments as for hotels.
                    new cContas(objVenda.trasacao).gerarContasVenda(objVenda, 1, true, servico.IDSEQITENS, "0");
                    // The field list is cleared again after account generation, so the next
                    // service starts from an empty insert.
                    objVendaItens.AllClean();
                }
            }
            catch (Exception x)
            {
                objVenda.cancelaTransacao();

                Utils.OnException(reserva, "#Inserir Serviços - " + x.Message, System.Net.HttpStatusCode.BadRequest, true);

            }

            #endregion

            #region//Inserir Pax do serviço
            // Without a combo, service travellers are linked like hotel travellers, all to the
            // item of the last traveller in the list. With a combo, they are linked to every
            // service item.
            if (!isComboReceptivo)
            {

                // Same two-phase pattern as the hotel travellers: insert the receptive rows, then
                // link them to the item by type.
                try
                {
                    var paxReceptivo = new cPaxReceptivo(objVenda.trasacao);
                    List<Dictionary<string, dynamic>> retornoBusca = new List<Dictionary<string, dynamic>>();
                    var idSeqItens = 0;
                    var contadorDeIdTipoPax = 0;

                    foreach (var pax in ListaDePaxsServicos)
                    {
                        idSeqItens = pax.idSeqItens;
                        paxReceptivo.idVenda = idVenda;
                        paxReceptivo.nmPax = pax.dsNome + ' ' + pax.dsSobrenome;
                        paxReceptivo.tpPax = pax.dsTipoPax;
                        paxReceptivo.flPrincipal = "NAO";
                        paxReceptivo.InsertObj(1, true);
                        paxReceptivo = new cPaxReceptivo(objVenda.trasacao);
                    }

                    var paxsPorTipo = new Dictionary<string, ImportacaoReceptivo.Paxs>();

                    // Groups the service travellers by passenger type, as for the hotels.
                    MontarDadosDosPaxsDoItem(ListaDePaxsServicos, paxsPorTipo);

                    foreach (var key in paxsPorTipo.Keys)
                    {
                        var paxs = paxsPorTipo[key];
                        if (paxs.quantidade > 0)
                        {
                            // The search is capped by this type's count of service travellers, as
                            // the sale may already hold the hotel section's rows of the same type;
                            // the per-type counter restarts at 1 for each type.
                            retornoBusca = paxReceptivo.BuscarPaxReceptivoPorQuantidadeETipo(idVenda, key, paxs.quantidade, false);
                            contadorDeIdTipoPax = 0;
                            // The item is found by sale number and the last traveller's sequence.
                            // This works only because the service items were inserted earlier in
                            // this transaction.
                            idItem = objVendaItens.BuscarIdItem(idVenda, idSeqItens);
                            for (int i = 0; i < retornoBusca.Count; i++)
                            {
                                objPax.idVenda = idVenda;
                                objPax.IDITEM = idItem;
                                objPax.idSeqItens = idSeqItens;
                                // Numbering restarts for each type. Two ADT and one CHD give ADT
                                // links 1 and 2 and a CHD link 1.
                                objPax.idSeqPax = ++contadorDeIdTipoPax;
                                objPax.dsNome = retornoBusca[i]["nmPax"];
                                objPax.dsTipoPax = retornoBusca[i]["tpPax"];
                                objPax.idPaxReceptivo = retornoBusca[i]["idPaxReceptivo"];
                                objPax.EntradaEvento = paxsPorTipo[key].tipoTarifa;
                                objPax.tipoPaxAnterior = paxsPorTipo[key].tipoTarifa;
                                objPax.InsertObj(1, true);
                                objPax.AllClean();
                            }

                        }
                    }

                }

                catch (Exception x)
                {
                    // Rolls back the whole import, including the services and everything written
                    // before them.
                    objVenda.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pax Serviços - " + x.Message, System.Net.HttpStatusCode.BadRequest, true);

                }
            }
            else
            {
                // Combo path. The receptive rows are written once, exactly as in the non-combo
                // path. Only the linking differs.
                try
                {
                    var paxReceptivo = new cPaxReceptivo(objVenda.trasacao);
                    List<Dictionary<string, dynamic>> retornoBusca = new List<Dictionary<string, dynamic>>();
                    var idSeqItens = 0;
                    var contadorDeIdTipoPax = 0;

                    foreach (var pax in ListaDePaxsServicos)
                    {
                        idSeqItens = pax.idSeqItens;
                        paxReceptivo.idVenda = idVenda;
                        paxReceptivo.nmPax = pax.dsNome + ' ' + pax.dsSobrenome;
                        paxReceptivo.tpPax = pax.dsTipoPax;
                        paxReceptivo.flPrincipal = "NAO";
                        paxReceptivo.InsertObj(1, true);
                        paxReceptivo = new cPaxReceptivo(objVenda.trasacao);
                    }

                    var paxsPorTipo = new Dictionary<string, ImportacaoReceptivo.Paxs>();

                    MontarDadosDosPaxsDoItem(ListaDePaxsServicos, paxsPorTipo);

                    // In a combo, every service item gets the same travellers. For each service
                    // and each passenger type, up to servico.NPAX receptive rows are fetched and
                    // attached to that service's item. Example: two services with NPAX 3 each
                    // produce two sets of three traveller links, while the receptive rows
                    // themselves are inserted only once.
                    foreach (var servico in ListaDeServicos)
                    {
                        foreach (var key in paxsPorTipo.Keys)
                        {
                            var paxs = paxsPorTipo[key];
                            if (paxs.quantidade > 0)
                            {
                                retornoBusca = paxReceptivo.BuscarPaxReceptivoPorQuantidadeETipo(idVenda, key, servico.NPAX, false);
                                contadorDeIdTipoPax = 0;
                                // Unlike the non-combo path, each service's own sequence is used,
                                // so every service item in the combo gets its links.
                                idItem = objVendaItens.BuscarIdItem(idVenda, servico.IDSEQITENS);
                                for (int i = 0; i < retornoBusca.Count; i++)
                                {
                                    objPax.idVenda = idVenda;
                                    objPax.IDITEM = idItem;
                                    objPax.idSeqItens = servico.IDSEQITENS;
                                    // The per-type counter restarts for every service and type, so
                                    // each item numbers its travellers from 1.
                                    objPax.idSeqPax = ++contadorDeIdTipoPax;
                                    objPax.dsNome = retornoBusca[i]["nmPax"];
                                    objPax.dsTipoPax = retornoBusca[i]["tpPax"];
                                    objPax.idPaxReceptivo = retornoBusca[i]["idPaxReceptivo"];
                                    objPax.EntradaEvento = paxsPorTipo[key].tipoTarifa;
                                    objPax.tipoPaxAnterior = paxsPorTipo[key].tipoTarifa;
                                    objPax.InsertObj(1, true);
                                    objPax.AllClean();
                                }

                            }
                        }

                    }

                }

                catch (Exception x)
                {
                    objVenda.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pax Serviços - " + x.Message, System.Net.HttpStatusCode.BadRequest, true);

                }
            }

            #endregion

            #region //Atualizar Nome Pax principal VendaMES
            // This runs after every traveller section, so nomePaxPrincipal overwrites the name set
            // by the flight section for the traveller with idSeqPax 1. Move this block earlier and
            // the flight traveller's name wins instead.
            try
            {
                // Clears the field list left over from the service and traveller steps before the
                // sale is reloaded.
                objVenda.camposClean();
                objVenda.addWhere("idvenda", idVenda);
                objVenda.CarregarObj();
                // Only dsNomePax changes here. The other columns keep the values loaded just
                // above.
                objVenda.dsNomePax = nomePaxPrincipal;
                objVenda.UpdateObj(1, true);
            }
            catch (Exception x)
            {
                // A failure here also undoes every item, traveller and payment written earlier.
                objVenda.cancelaTransacao();
                Utils.OnException(reserva, "#Inserir Nome Pax VendaMes - " + x.Message, System.Net.HttpStatusCode.BadRequest, true);
            }
            #endregion

            #region // Atualizar PaxPrincipal VendasPaxReceptivo

            // The lead traveller is marked only when none has been marked yet. The lookup matches
            // receptive travellers of this sale by nomePaxPrincipal, so a lead name that matches
            // no inserted traveller leaves every row at "NAO".
            if (!temPaxPrincipal)
            {
                // The receptive helper for the lead update is bound to the same transaction, so
                // the flag change commits or rolls back with the rest of the import.
                cPaxReceptivo paxReceptivo = new cPaxReceptivo(objVenda.trasacao);
                // Matches the sale's receptive rows against nomePaxPrincipal. The result may be
                // empty.
                List<Dictionary<string, dynamic>> retornoBusca = paxReceptivo.buscaIdPaxReceptivoPaxPrincipalPortal(idVenda, nomePaxPrincipal);

                // Atualiza o paxPrincipal com campo telefone
                try
                {
                    // Pessoas is scanned in order. A phone that is an empty string is not null, so
                    // it would be picked.
                    var telefone = reserva.Pessoas.Where(x => x.Telefone != null).Select(x => x.Telefone).FirstOrDefault();
                    // A phone number that is already set is kept. Otherwise the first person in
                    // the reservation with a non-null phone supplies it. If no person has one, the
                    // value stays null.
                    telefonePax = telefonePax != "" ? telefonePax : telefone;

                    // With an empty result the body never runs, so neither the flag nor the phone
                    // is written.
                    for (int i = 0; i < retornoBusca.Count(); i++)
                    {
                        // Only the first match is changed, and the loop breaks right after it.
                        // With two travellers of the same name, only the one listed first becomes
                        // "SIM".
                        if (i == 0)
                        {
                            // The id comes back as dynamic and is converted to int for the key. A
                            // value that cannot be converted throws into the catch below.
                            paxReceptivo.addWhere("idPaxReceptivo", Convert.ToInt32(retornoBusca[0]["idPaxReceptivo"]));
                            paxReceptivo.CarregarObj();
                            // The lead flag and the phone are written together in this single
                            // update.
                            paxReceptivo.flPrincipal = "SIM";
                            paxReceptivo.dsTelefone = telefonePax;
                            paxReceptivo.UpdateObj(1, true);
                            break;
                        }
                    }
                }
                catch (Exception x)
                {
                    // A failure here rolls back the whole import, even though every earlier step
                    // succeeded.
                    objVenda.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pax Principal Serviços - " + x.Message, System.Net.HttpStatusCode.BadRequest, true);
                }
            }
            #endregion

            // Closes the transaction shared by every helper above. Only reaching this point
            // finishes the writes of all sections together.
            objVenda.fechaTransacao();

        }
    }
}
