using System;
using System.Collections.Generic;
using System.Linq;
using Seguranca;
using System.Net;
using RestSharp;
using Newtonsoft.Json;
using System.Net.Mail;
using System.Net.Mime;
using System.Data.SqlTypes;
using System.Web.Http.Results;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        // Salva a venda no Emissivo.
        private static void salvarVenda(ReservaCompreFacil reserva, VendasEmissivo venda, List<Pagamentos> Pagamentos, List<VendaItensEmissivo> listaDeHoteis, List<VendaPax> ListaDePaxsHoteis, List<VendaItensEmissivo> ListaDeAereos, List<VendaPax> ListaDePaxsAereo, List<VendaItensEmissivo> ListaDeServicos, List<VendaPax> ListaDePaxsServicos, ParametrosManuais param, ref string idVendas, int operadora)
        {
            // This writer owns the transaction that every other writer in this method joins;
            // cancelling or closing it ends the whole import of this booking.
            cVendasEmissivo _lVendas = new cVendasEmissivo();
            // The item writer is built on the sale's transaction, so the duplicate check and every
            // item insert run inside the same unit of work as the header.
            cVendaItensEmissivo _litens = new cVendaItensEmissivo(_lVendas.trasacao);
            // Starts as true, so only a lookup that positively finds no active sale lets the
            // booking be written.
            bool reservaJaExiste = true;

            try
            {
                // Checks whether this portal locator is already recorded. Its result decides
                // whether anything is written.
                reservaJaExiste = _litens.ValidarLocalizadorPortal(reserva.Id, false);
                if (reservaJaExiste)
                {
                    _lVendas.cancelaTransacao();
                }
            }
            catch (Exception ex)
            {
                // A failed lookup cancels the transaction and is reported like the other steps,
                // so nothing is written and the caller learns why. Nothing can be saved when the
                // duplicate check itself cannot run.
                reservaJaExiste = true;
                _lVendas.cancelaTransacao();
                Utils.OnException(reserva, "#Validar Localizador - " + ex.Message, System.Net.HttpStatusCode.BadRequest, true);
            }

            if (!reservaJaExiste)
            {

                // Passengers and payments also share the sale's transaction; each new instance
                // created in the loops below is built on it as well.
                cVendaPax _pax = new cVendaPax(_lVendas.trasacao);
                cCartoesDaVenda _cartoes = new cCartoesDaVenda(_lVendas.trasacao);
                int idItem = 0;

                // A positive param.Venda selects an existing sale to update. Otherwise a new sale
                // number is drawn from the sequence on the same transaction, so a cancelled
                // transaction covers the numbering step too.
                int venda_ = param.Venda > 0
                 ? param.Venda
                 : cSequenciaControle.gerarSeqVenda(_lVendas.trasacao, _lVendas.idUsuario);

                try
                {
                    // A booking that produced no hotel, air or service item is rejected before any
                    // header is written. The throw is caught below, the transaction is cancelled,
                    // and the error is reported under "#Inserir Venda".
                    if (!listaDeHoteis.Any() && !ListaDeAereos.Any() && !ListaDeServicos.Any())
                    {
                        throw new Exception($"Localizador: {reserva.Id} Não gerou itens na venda.");
                    }

                    // The caller's idVendas receives the sale number as text as soon as it is
                    // known. On the skip path it keeps whatever value the caller passed in.
                    idVendas = venda_.ToString();

                    // Zero means a new sale: the header is built from the incoming sale and
                    // inserted. Any other value loads and updates the stored header.
                    if (param.Venda == 0)
                    {
                        _lVendas.idVenda = venda_;
                        _lVendas.nSistema = venda.nSistema;
                        _lVendas.nSituacao = venda.nSituacao;
                        _lVendas.NIMPORTADORVENDA = venda.NIMPORTADORVENDA;
                        _lVendas.dDataEmissao = venda.dDataEmissao;
                        _lVendas.dDataContabil = venda.dDataContabil;
                        _lVendas.nPerAntecVenda = venda.nPerAntecVenda;
                        _lVendas.idUsuario = venda.idUsuario;
                        _lVendas.idCliente = venda.idCliente;
                        _lVendas.idPromotor = venda.idPromotor;
                        _lVendas.idEmissor = venda.idEmissor;
                        _lVendas.dsSolicitante = venda.dsSolicitante;
                        _lVendas.dsEmailSolicitante = venda.dsEmailSolicitante;
                        _lVendas.dsObservacoes1 = venda.dsObservacoes1;
                        _lVendas.idComercial = venda.idComercial;
                        _lVendas.idEmpresa = venda.idEmpresa;
                        _lVendas.dsIncluiu = venda.dsIncluiu;
                        _lVendas.nPagoCreditoLoja = venda.nPagoCreditoLoja;
                        _lVendas.dVencimentoUnico = venda.dVencimentoUnico;
                        _lVendas.dVencimentoRepasse = venda.dVencimentoRepasse;
                        _lVendas.idAgente = venda.idAgente;
                        _lVendas.dsObservacoes1 = venda.dsSolicitante;
                        _lVendas.dsObservacoes2 = venda.dsObservacoes2;
                        _lVendas.contrato = contratoVenda;
                        _lVendas.pagamentoId = _pagamentoId;
                        _lVendas.statusContrato = statusContrato;
                        // TotalPortal keeps the booking total as sent by the portal, converted to
                        // decimal, alongside the item values computed for the sale.
                        _lVendas.TotalPortal = Convert.ToDecimal(reserva.ValorTotal);

                        if (!string.IsNullOrEmpty(venda.IdPacote.ToString()))
                        {
                            _lVendas.IdPacote = venda.IdPacote;
                        }
                        else if (reserva.PacoteReservas.Count > 0)
                        {
                            // This replaces the dsObservacoes2 copied from the sale above with the
                            // internal reference of the first package in the booking. It applies
                            // only when this branch is taken and at least one package exists.
                            _lVendas.dsObservacoes2 = reserva.PacoteReservas[0].Pacote.ReferenciaInterna;
                        }

                        // When this check returns false, the booking is reported under "#Reserva
                        // Importada." with status 402, before the header insert.
                        if (!VerificarSeReservaFoiImportada(_lVendas, _litens, reserva.Id))
                        {
                            Utils.OnException(reserva, "#Reserva Importada.", System.Net.HttpStatusCode.PaymentRequired, true);
                        }

                        // The header is inserted from the object's properties. The accumulated
                        // fields are then cleared, and a separate update keyed by the new idvenda
                        // sets nsituacaoprocessada to null.
                        _lVendas.InsertObj();
                        _lVendas.camposClean();
                        _lVendas.addWhere("idvenda", idVendas);
                        _lVendas.addCampo("nsituacaoprocessada", null, true);
                        _lVendas.Update();
                    }
                    else
                    {
                        // For an existing sale, the stored row is loaded first. Only status,
                        // company, issuer and store-credit flag are then overwritten from the
                        // incoming sale, so every other header column keeps its stored value.
                        _lVendas.addWhere("idvenda", venda_);
                        _lVendas.CarregarObj();

                        _lVendas.nSituacao = venda.nSituacao;
                        _lVendas.idEmpresa = venda.idEmpresa;
                        _lVendas.idEmissor = venda.idEmissor;
                        // The sale is marked "S" in dsliberadaalteracao whenever an existing sale
                        // is updated through this path.
                        _lVendas.dsliberadaalteracao = "S";
                        _lVendas.nPagoCreditoLoja = venda.nPagoCreditoLoja;
                        _lVendas.UpdateObj();

                        _lVendas.AllClean();
                        _lVendas.addWhere("idvenda", idVendas);
                        _lVendas.addCampo("nsituacaoprocessada", null, true);
                        // As on the insert path, nsituacaoprocessada is cleared after the header
                        // is written, so both paths leave it null.
                        _lVendas.Update();
                    }
                }
                catch (Exception ex)
                {
                    // Each step has its own catch, which cancels the shared transaction and
                    // reports the step name with the exception message. The prefix, such as
                    // "#Inserir Hoteis" or "#Inserir Pagamentos", identifies where the failure
                    // happened.
                    _lVendas.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Venda - " + ex.Message, System.Net.HttpStatusCode.BadRequest, true);
                }
                try
                {
                    // Hotel items are written field by field through addCampo and Insert. The sale
                    // number comes from venda_, not from the item, so every row belongs to the
                    // sale chosen above.
                    foreach (VendaItensEmissivo item in listaDeHoteis)
                    {
                        // IIFs: Para campos 100% obrigatorios na venda.
                        _litens.addCampo("IDVENDA", venda_, true);
                        _litens.addCampo("IDSEQITENS", item.IDSEQITENS, true);
                        _litens.addCampo("DSLOCALIZADORHOTEL", item.DSLOCALIZADORHOTEL, true);
                        _litens.addCampo("DDATAEMISSAOITEM", item.DDATAEMISSAOITEM, true);
                        _litens.addCampo("DVENCIMENTOFORNECEDOR", item.DVENCIMENTOFORNECEDOR, true);
                        _litens.addCampo("IDSERVICO", item.IDSERVICO, true);
                        _litens.addCampo("IDFORNECEDOR", item.IDFORNECEDOR, true);
                        _litens.addCampo("IDPRESTADOR", item.IDPRESTADOR, true);
                        _litens.addCampo("DSNOMEPRESTADOR", item.DSNOMEPRESTADOR, true);
                        _litens.addCampo("DSDESTINOHOTEL", item.DSDESTINOHOTEL, true);
                        _litens.addCampo("DSCIDADEPRESTADOR", item.DSCIDADEPRESTADOR, true);
                        _litens.addCampo("DDATAIN", item.DDATAIN, true);
                        _litens.addCampo("DDATAOUT", item.DDATAOUT, true);
                        _litens.addCampo("DSTIPOAPARTAMENTO", item.DSTIPOAPARTAMENTO, true);
                        _litens.addCampo("DSORDEMCOMPRA", item.DSORDEMCOMPRA, true);
                        _litens.addCampo("NNOITES", item.NNOITES, true);
                        _litens.addCampo("DSREGIME", item.DSREGIME, true);
                        _litens.addCampo("NADT", item.NADT, true);
                        _litens.addCampo("NCHD", item.NCHD, true);
                        _litens.addCampo("NPAX", item.NPAX, true);
                        _litens.addCampo("NQUANTIDADE", item.NQUANTIDADE, true);
                        _litens.addCampo("DSTAXABRL", item.DSTAXABRL, true);
                        _litens.addCampo("IDMOEDA", item.IDMOEDA, true);
                        // Monetary and percentage values are passed to the writer as double.
                        _litens.addCampo("NADICLUCRO", Convert.ToDouble(item.NADICLUCRO), true);
                        _litens.addCampo("NADICLUCROMO", Convert.ToDouble(item.NADICLUCROMO), true);
                        _litens.addCampo("NCOMISSAOOVER", Convert.ToDouble(item.NCOMISSAOOVER), true);
                        _litens.addCampo("NCOMISSAOOVERMO", Convert.ToDouble(item.NCOMISSAOOVERMO), true);
                        _litens.addCampo("NCOMISSAONORMAL", Convert.ToDouble(item.NCOMISSAONORMAL), true);
                        _litens.addCampo("NCOMISSAONORMALMO", Convert.ToDouble(item.NCOMISSAONORMALMO), true);
                        _litens.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(item.NCOMISSAOEMPRESA), true);
                        _litens.addCampo("NCOMISSAOEMPRESAMO", Convert.ToDouble(item.NCOMISSAOEMPRESAMO), true);
                        _litens.addCampo("NPERCOMISSAO", Convert.ToDouble(item.NPERCOMISSAO), true);
                        _litens.addCampo("NTARIFA", Convert.ToDouble(item.NTARIFA), true);
                        _litens.addCampo("NTARIFAMO", Convert.ToDouble(item.NTARIFAMO), true);
                        _litens.addCampo("NTARIFANET", Convert.ToDouble(item.NTARIFANET), true);
                        _litens.addCampo("NTARIFANETMO", Convert.ToDouble(item.NTARIFANETMO), true);
                        _litens.addCampo("NBASECOMISSAO", Convert.ToDouble(item.NBASECOMISSAO), true);
                        _litens.addCampo("NBASECOMISSAOMO", Convert.ToDouble(item.NBASECOMISSAOMO), true);
                        _litens.addCampo("NBASEREPASSE", Convert.ToDouble(item.NBASEREPASSE), true);
                        _litens.addCampo("NBASEREPASSEMO", Convert.ToDouble(item.NBASEREPASSEMO), true);
                        _litens.addCampo("NPERCOMISSAOREPASSE", Convert.ToDouble(item.NPERCOMISSAOREPASSE), true);
                        _litens.addCampo("NTOTALNET", Convert.ToDouble(item.NTOTALNET), true);
                        _litens.addCampo("NTOTALNETMO", Convert.ToDouble(item.NTOTALNETMO), true);
                        _litens.addCampo("NTAXAEMBARQUE", Convert.ToDouble(item.NTAXAEMBARQUE), true);
                        _litens.addCampo("NTAXAEMBARQUEMO", Convert.ToDouble(item.NTAXAEMBARQUEMO), true);
                        _litens.addCampo("NCOMISSAOREPASSE", Convert.ToDouble(item.NCOMISSAOREPASSE), true);
                        _litens.addCampo("NCOMISSAOREPASSEMO", Convert.ToDouble(item.NCOMISSAOREPASSEMO), true);
                        _litens.addCampo("NCOMISSAONORMALREPASSE", Convert.ToDouble(item.NCOMISSAONORMALREPASSE), true);
                        _litens.addCampo("NCOMISSAONORMALREPASSEMO", Convert.ToDouble(item.NCOMISSAONORMALREPASSEMO), true);
                        _litens.addCampo("NCOMISSAOREMARCREPASSE", Convert.ToDouble(item.NCOMISSAOREMARCREPASSE), true);
                        _litens.addCampo("NCOMISSAOREMARCREPASSEMO", Convert.ToDouble(item.NCOMISSAOREMARCREPASSEMO), true);
                        _litens.addCampo("NRAV", Convert.ToDouble(item.NRAV), true);
                        _litens.addCampo("NRAVMO", Convert.ToDouble(item.NRAVMO), true);
                        _litens.addCampo("NLUCROVENDA", Convert.ToDouble(item.NLUCROVENDA), true);
                        _litens.addCampo("NLUCROVENDAMO", Convert.ToDouble(item.NLUCROVENDAMO), true);
                        _litens.addCampo("NFORMAPAGAMENTO", item.NFORMAPAGAMENTO, true);
                        _litens.addCampo("NFORMALANCAMENTO", item.NFORMALANCAMENTO, true);
                        _litens.addCampo("NTOTALITEM", Convert.ToDouble(item.NTOTALITEM), true);
                        _litens.addCampo("NTOTALITEMMO", Convert.ToDouble(item.NTOTALITEMMO), true);
                        _litens.addCampo("NCAMBIOCLIENTE", Convert.ToDouble(item.NCAMBIOCLIENTE), true);
                        _litens.addCampo("NCAMBIOFORNECEDOR", Convert.ToDouble(item.NCAMBIOFORNECEDOR), true);
                        _litens.addCampo("NPERIRRF", Convert.ToDouble(item.NPERIRRF), true);
                        _litens.addCampo("NVALORIRRF", Convert.ToDouble(item.NVALORIRRF), true);
                        _litens.addCampo("NVALORIRRFMO", Convert.ToDouble(item.NVALORIRRFMO), true);
                        _litens.addCampo("NVALORDESCONTOMO", Convert.ToDouble(item.NVALORDESCONTOMO), true);
                        _litens.addCampo("NVALORDESCONTO", Convert.ToDouble(item.NVALORDESCONTO), true);
                        _litens.addCampo("NPERDESCONTO", Convert.ToDouble(item.NPERDESCONTO), true);
                        _litens.addCampo("NPERPROMOTOR", Convert.ToDouble(item.NPERPROMOTOR), true);

                        // The promoter due date is written only when it differs from the date
                        // parsed from "00001-01-01". An unset date then leaves the column out
                        // instead of storing that placeholder.
                        if (item.DVENCIMENTOPROMOTOR != Convert.ToDateTime("00001-01-01"))
                        {
                            _litens.addCampo("DVENCIMENTOPROMOTOR", Convert.ToDateTime(item.DVENCIMENTOPROMOTOR), true);
                        }

                        _litens.addCampo("NCOMISSAOPROMOTORMO", Convert.ToDouble(item.NCOMISSAOPROMOTORMO), true);
                        _litens.addCampo("NCOMISSAOPROMOTOR", Convert.ToDouble(item.NCOMISSAOPROMOTOR), true);
                        _litens.addCampo("NADICEXTRASMO", Convert.ToDouble(item.NADICEXTRASMO), true);
                        _litens.addCampo("NADICEXTRAS", Convert.ToDouble(item.NADICEXTRAS), true);
                        _litens.addCampo("NADICEXTRASLUCROMO", Convert.ToDouble(item.NADICEXTRASLUCROMO), true);
                        _litens.addCampo("NADICEXTRASLUCRO", Convert.ToDouble(item.NADICEXTRASLUCRO), true);
                        _litens.addCampo("NTOTALITEM", Convert.ToDouble(item.NTOTALITEM), true);
                        _litens.addCampo("NTOTALITEMMO", Convert.ToDouble(item.NTOTALITEMMO), true);
                        _litens.addCampo("NPAGOOUTROSMO", Convert.ToDouble(item.NPAGOOUTROSMO), true);
                        _litens.addCampo("NPAGOOUTROS", Convert.ToDouble(item.NPAGOOUTROS), true);
                        _litens.addCampo("NETCLIENTEMO", Convert.ToDouble(item.NETCLIENTEMO), true);
                        _litens.addCampo("NETCLIENTE", Convert.ToDouble(item.NETCLIENTE), true);
                        _litens.addCampo("IDMOEDACOB", item.IDMOEDACOB, true);
                        _litens.addCampo("NTARIFACOB", Convert.ToDouble(item.NTARIFACOB), true);
                        _litens.addCampo("NTARIFANETCOB", Convert.ToDouble(item.NTARIFANETCOB), true);
                        _litens.addCampo("NTAXADUCOB", Convert.ToDouble(item.NTAXADUCOB), true);
                        _litens.addCampo("NTAXAEMBARQUECOB", Convert.ToDouble(item.NTAXAEMBARQUECOB), true);
                        _litens.addCampo("NSEGUROSCOB", Convert.ToDouble(item.NSEGUROSCOB), true);
                        _litens.addCampo("NOUTRASTAXASCOB", Convert.ToDouble(item.NOUTRASTAXASCOB), true);
                        _litens.addCampo("NCOMISSAOOVERCOB", Convert.ToDouble(item.NCOMISSAOOVERCOB), true);
                        _litens.addCampo("NCOMISSAONORMALCOB", Convert.ToDouble(item.NCOMISSAONORMALCOB), true);
                        _litens.addCampo("NTAXACCCFCOB", Convert.ToDouble(item.NTAXACCCFCOB), true);
                        _litens.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(item.NCOMISSAOEMPRESA), true);
                        _litens.addCampo("NTOTALNETCOB", Convert.ToDouble(item.NTOTALNETCOB), true);
                        _litens.addCampo("NIMPORTADORVENDA", item.NIMPORTADORVENDA, true);
                        _litens.addCampo("ESTADO", item.ESTADO, true);
                        _litens.addCampo("PAIS", item.PAIS, true);
                        _litens.addCampo("NPERIOF", item.NPERIOF, true);
                        _litens.addCampo("NVALORIOF", item.NVALORIOF, true);
                        _litens.addCampo("NVALORIOFMO", item.NVALORIOFMO, true);

                        // Writes one hotel item row with the fields accumulated in this iteration.
                        _litens.Insert(); //salva item da venda

                        // Clears the accumulated fields so the next item does not inherit columns
                        // from this one, for example a promoter due date written only for some
                        // items.
                        _litens.AllClean();
                    }
                }
                catch (Exception ex)
                {
                    _lVendas.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Hoteis - " + ex.Message, System.Net.HttpStatusCode.BadRequest, true);
                }
                try
                {
                    // Each passenger is bound to its item through idSeqItens. The list must
                    // therefore only reference item sequences present in the hotel list above.
                    foreach (VendaPax paxHotel in ListaDePaxsHoteis)
                    {
                        _pax.idVenda = venda_;
                        _pax.idSeqItens = paxHotel.idSeqItens;
                        _pax.idSeqPax = paxHotel.idSeqPax;
                        // The item id is looked up by sale number and item sequence. This only
                        // finds rows already inserted on this transaction, so the hotel items must
                        // be saved before their passengers. A zero result means no item matched
                        // this passenger's idSeqItens, and that is reported.
                        idItem = _litens.BuscarIdItem(_pax.idVenda, _pax.idSeqItens);

                        if (idItem == 0)
                        {
                            Utils.OnException(reserva, $@"#IdItem não foi localizado, Venda {_pax.idVenda} - Sequencia Item: {_pax.idSeqItens}", System.Net.HttpStatusCode.BadRequest, true);
                        }

                        _pax.IDITEM = idItem;
                        _pax.dsNome = paxHotel.dsNome;
                        _pax.dsSobrenome = paxHotel.dsSobrenome;
                        // nimportadorvenda is stored on the passenger as text.
                        _pax.nimportadorvenda = paxHotel.nimportadorvenda.ToString();
                        _pax.dsBilheteLocInicial = paxHotel.dsBilheteLocInicial;
                        _pax.InsertObj();
                        // A new passenger object per iteration keeps values from the previous
                        // passenger from carrying over. It is built on the same transaction.
                        _pax = new cVendaPax(_lVendas.trasacao);
                    }
                }
                catch (Exception ex)
                {
                    _lVendas.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pax Hoteis - " + ex.Message, System.Net.HttpStatusCode.BadRequest, true);
                }
                try
                {
                    // Air items are copied through properties and saved with InsertObj, unlike the
                    // hotel and service loops, which use addCampo and Insert.
                    foreach (VendaItensEmissivo item in ListaDeAereos)
                    {
                        _litens.IDVENDA = venda_;
                        _litens.IDSEQITENS = item.IDSEQITENS;
                        _litens.DSLOCALIZADORHOTEL = item.DSLOCALIZADORHOTEL;
                        _litens.DDATAEMISSAOITEM = item.DDATAEMISSAOITEM;
                        _litens.DVENCIMENTOFORNECEDOR = item.DVENCIMENTOFORNECEDOR;
                        _litens.IDSERVICO = item.IDSERVICO;
                        _litens.IDFORNECEDOR = item.IDFORNECEDOR;
                        _litens.IDPRESTADOR = item.IDPRESTADOR;
                        _litens.DSNOMEPRESTADOR = item.DSNOMEPRESTADOR;
                        _litens.DSDESTINOHOTEL = item.DSDESTINOHOTEL;
                        _litens.DSCIDADEPRESTADOR = item.DSCIDADEPRESTADOR;
                        _litens.DDATAIN = item.DDATAIN;
                        _litens.DDATAOUT = item.DDATAOUT;
                        _litens.DSTIPOAPARTAMENTO = item.DSTIPOAPARTAMENTO;
                        _litens.DSDESCRICAO1 = item.DSDESCRICAO1;
                        _litens.DSDESTINOS = item.DSDESTINOS;
                        _litens.DSORDEMCOMPRA = item.DSORDEMCOMPRA;
                        _litens.DSORIGEM = item.DSORIGEM;
                        _litens.NNOITES = item.NNOITES;
                        _litens.DSREGIME = item.DSREGIME;
                        _litens.NADT = item.NADT;
                        _litens.NCHD = item.NCHD;
                        _litens.NPAX = item.NPAX;
                        _litens.NQUANTIDADE = item.NQUANTIDADE;
                        _litens.DSTAXABRL = item.DSTAXABRL;
                        _litens.IDMOEDA = item.IDMOEDA;
                        _litens.NADICLUCRO = item.NADICLUCRO;
                        _litens.NADICLUCROMO = item.NADICLUCROMO;
                        _litens.NCOMISSAOOVER = item.NCOMISSAOOVER;
                        _litens.NCOMISSAOOVERMO = item.NCOMISSAOOVERMO;
                        _litens.NCOMISSAONORMAL = item.NCOMISSAONORMAL;
                        _litens.NCOMISSAONORMALMO = item.NCOMISSAONORMALMO;
                        _litens.NCOMISSAOEMPRESA = item.NCOMISSAOEMPRESA;
                        _litens.NCOMISSAOEMPRESAMO = item.NCOMISSAOEMPRESAMO;
                        _litens.NPERCOMISSAO = item.NPERCOMISSAO;
                        _litens.NTARIFA = item.NTARIFA;
                        _litens.NTARIFAMO = item.NTARIFAMO;
                        _litens.NTARIFANET = item.NTARIFANET;
                        _litens.NTARIFANETMO = item.NTARIFANETMO;
                        _litens.NTAXAEMBARQUE = item.NTAXAEMBARQUE;
                        _litens.NTAXAEMBARQUEMO = item.NTAXAEMBARQUEMO;
                        _litens.NBASECOMISSAO = item.NBASECOMISSAO;
                        _litens.NBASECOMISSAOMO = item.NBASECOMISSAOMO;
                        _litens.NBASEREPASSE = item.NBASEREPASSE;
                        _litens.NBASEREPASSEMO = item.NBASEREPASSEMO;
                        _litens.NPERCOMISSAOREPASSE = item.NPERCOMISSAOREPASSE;
                        _litens.NTOTALNET = item.NTOTALNET;
                        _litens.NTOTALNETMO = item.NTOTALNETMO;
                        _litens.NCOMISSAOREPASSE = item.NCOMISSAOREPASSE;
                        _litens.NCOMISSAOREPASSEMO = item.NCOMISSAOREPASSEMO;
                        _litens.NCOMISSAONORMALREPASSE = item.NCOMISSAONORMALREPASSE;
                        _litens.NCOMISSAONORMALREPASSEMO = item.NCOMISSAONORMALREPASSEMO;
                        _litens.NCOMISSAOREMARCREPASSE = item.NCOMISSAOREMARCREPASSE;
                        _litens.NCOMISSAOREMARCREPASSEMO = item.NCOMISSAOREMARCREPASSEMO;
                        _litens.NADICBONUSMO = item.NADICBONUSMO;
                        _litens.NADICBONUS = item.NADICBONUS;
                        _litens.NRAV = item.NRAV;
                        _litens.NRAVMO = item.NRAVMO;
                        _litens.NLUCROVENDA = item.NLUCROVENDA;
                        _litens.NLUCROVENDAMO = item.NLUCROVENDAMO;
                        _litens.NFORMAPAGAMENTO = item.NFORMAPAGAMENTO;
                        _litens.NFORMALANCAMENTO = item.NFORMALANCAMENTO;
                        _litens.NTOTALITEM = item.NTOTALITEM;
                        _litens.NTOTALITEMMO = item.NTOTALITEMMO;
                        _litens.NCAMBIOCLIENTE = item.NCAMBIOCLIENTE;
                        _litens.NCAMBIOFORNECEDOR = item.NCAMBIOFORNECEDOR;
                        _litens.NPERIRRF = item.NPERIRRF;
                        _litens.NPERPROMOTOR = item.NPERPROMOTOR;
                        _litens.NADICDESPESAMO = item.NADICDESPESAMO;
                        _litens.NADICDESPESA = item.NADICDESPESA;
                        _litens.NPEROVER = item.NPEROVER;
                        _litens.COLCHAOMO = item.COLCHAOMO;
                        _litens.COLCHAO = item.COLCHAO;



                        //DVENCIMENTOPROMOTOR = 00/00/0000 -> popular a variavel 
                        if (item.DVENCIMENTOPROMOTOR != Convert.ToDateTime("00001-01-01"))
                        {
                            // Only this column goes through addCampo in the air loop; every other
                            // air field is set through properties before InsertObj.
                            _litens.addCampo("DVENCIMENTOPROMOTOR", Convert.ToDateTime(item.DVENCIMENTOPROMOTOR), true);
                        }

                        _litens.NCOMISSAOPROMOTORMO = item.NCOMISSAOPROMOTORMO;
                        _litens.NCOMISSAOPROMOTOR = item.NCOMISSAOPROMOTOR;
                        _litens.NVALORIRRF = item.NVALORIRRF;
                        _litens.NVALORIRRFMO = item.NVALORIRRFMO;
                        _litens.NVALORDESCONTOMO = item.NVALORDESCONTOMO;
                        _litens.NVALORDESCONTO = item.NVALORDESCONTO;
                        _litens.NPERDESCONTO = item.NPERDESCONTO;
                        _litens.NADICEXTRASMO = item.NADICEXTRASMO;
                        _litens.NADICEXTRAS = item.NADICEXTRAS;
                        _litens.NADICEXTRASLUCROMO = item.NADICEXTRASLUCROMO;
                        _litens.NADICEXTRASLUCRO = item.NADICEXTRASLUCRO;
                        _litens.NTOTALITEM = item.NTOTALITEM;
                        _litens.NTOTALITEMMO = item.NTOTALITEMMO;
                        _litens.NPAGOOUTROSMO = item.NPAGOOUTROSMO;
                        _litens.NPAGOOUTROS = item.NPAGOOUTROS;
                        _litens.NETCLIENTEMO = item.NETCLIENTEMO;
                        _litens.NETCLIENTE = item.NETCLIENTE;
                        _litens.IDMOEDACOB = item.IDMOEDACOB;
                        _litens.NTARIFACOB = item.NTARIFACOB;
                        _litens.NTARIFANETCOB = item.NTARIFANETCOB;
                        _litens.NTAXADUCOB = item.NTAXADUCOB;
                        _litens.NTAXAEMBARQUECOB = item.NTAXAEMBARQUECOB;
                        _litens.NSEGUROSCOB = item.NSEGUROSCOB;
                        _litens.NOUTRASTAXASCOB = item.NOUTRASTAXASCOB;
                        _litens.NCOMISSAOOVERCOB = item.NCOMISSAOOVERCOB;
                        _litens.NCOMISSAONORMALCOB = item.NCOMISSAONORMALCOB;
                        _litens.NTAXACCCFCOB = item.NTAXACCCFCOB;
                        _litens.NCOMISSAOEMPRESA = item.NCOMISSAOEMPRESA;
                        _litens.NTOTALNETCOB = item.NTOTALNETCOB;
                        _litens.NIMPORTADORVENDA = item.NIMPORTADORVENDA;
                        _litens.NPERIOF = item.NPERIOF;
                        _litens.NVALORIOF = item.NVALORIOF;
                        _litens.NVALORIOFMO = item.NVALORIOFMO;



                        _litens.InsertObj();
                        // A new item object per air item prevents property values from the
                        // previous row carrying over. This instance is also the one used by the
                        // passenger lookups that follow.
                        _litens = new cVendaItensEmissivo(_lVendas.trasacao);
                    }
                }
                catch (Exception ex)
                {
                    _lVendas.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Aereo - " + ex.Message, System.Net.HttpStatusCode.BadRequest, true);
                }

                try
                {
                    foreach (VendaPax paxHotel in ListaDePaxsAereo)
                    {
                        _pax.idVenda = venda_;
                        _pax.idSeqItens = paxHotel.idSeqItens;
                        _pax.idSeqPax = paxHotel.idSeqPax;
                        // The lookup goes through the fresh cVendaItensEmissivo created at the end
                        // of the air loop. It still shares the sale transaction, so the air items
                        // inserted above are visible here. The air items must stay ahead of this
                        // loop.
                        idItem = _litens.BuscarIdItem(_pax.idVenda, _pax.idSeqItens);

                        if (idItem == 0)
                        {
                            Utils.OnException(reserva, $@"#IdItem não foi localizado, Venda {_pax.idVenda} - Sequencia Item: {_pax.idSeqItens}", System.Net.HttpStatusCode.BadRequest, true);
                        }

                        _pax.IDITEM = idItem;
                        _pax.dsNome = paxHotel.dsNome;
                        _pax.dsSobrenome = paxHotel.dsSobrenome;
                        _pax.nimportadorvenda = paxHotel.nimportadorvenda.ToString();
                        _pax.dsBilheteLocInicial = paxHotel.dsBilheteLocInicial;
                        _pax.InsertObj();

                        _pax = new cVendaPax(_lVendas.trasacao);
                    }
                }
                catch (Exception ex)
                {
                    _lVendas.cancelaTransacao();
                    Utils.OnException(reserva, "#Erro ao salvar Pax Aereo: " + ex.Message, System.Net.HttpStatusCode.BadRequest, true);
                }

                try
                {
                    // Each payment becomes one row linked to this sale through venda_.
                    foreach (Pagamentos pagamento in Pagamentos)
                    {
                        // Zero or negative grouping ids leave the column out of the insert.
                        if (pagamento.idAgrupamentoPagamento > 0)
                        {
                            _cartoes.addCampo("idAgrupamentoPagamento", pagamento.idAgrupamentoPagamento, true);
                        }

                        // Zero or negative carrier ids leave the column out of the insert.
                        if (pagamento.IdOperadora > 0)
                        {
                            _cartoes.addCampo("IdOperadora", pagamento.IdOperadora, true);
                        }

                        _cartoes.addCampo("idContaContabil", pagamento.idContaContabil, true);
                        _cartoes.addCampo("idMoeda", pagamento.idMoeda, true);
                        _cartoes.addCampo("IdVenda", venda_, true);
                        _cartoes.addCampo("dDataEmissao", pagamento.dDataEmissao, true);
                        _cartoes.addCampo("dPrimeiroVcto", pagamento.dPrimeiroVcto, true);
                        _cartoes.addCampo("dsAutorizacao", pagamento.dsAutorizacao, true);
                        _cartoes.addCampo("dscpfcnpj", pagamento.dscpfcnpj, true);
                        _cartoes.addCampo("dsemail", pagamento.dsemail, true);
                        _cartoes.addCampo("dsnome", pagamento.dsnome, true);
                        _cartoes.addCampo("dstelefone", pagamento.dstelefone, true);
                        _cartoes.addCampo("dsTipo", pagamento.dsTipo, true);
                        _cartoes.addCampo("dtHora", pagamento.dtHora, true);
                        // nCambio is stored as text with a comma decimal separator. For example,
                        // 5.25 printed as "5.25" becomes "5,25". A value that prints as an empty
                        // string is stored as "0,00".
                        _cartoes.addCampo("nCambio", string.IsNullOrEmpty(pagamento.nCambio.ToString()) ? "0,00" : pagamento.nCambio.ToString().Replace(".", ","), true);
                        _cartoes.addCampo("nDiaVencimentoCC", pagamento.nDiaVencimentoCC, true);
                        _cartoes.addCampo("nNumeroCartao", pagamento.nNumeroCartao, true);
                        _cartoes.addCampo("nNumParcelas", pagamento.nNumParcelas, true);
                        _cartoes.addCampo("nragencia", pagamento.nragencia, true);
                        _cartoes.addCampo("nrbanco", pagamento.nrbanco, true);
                        // Rates and amounts are passed as double. The exchange rate above is the
                        // only payment value sent as comma-formatted text.
                        _cartoes.addCampo("nTaxaAntecip", Convert.ToDouble(pagamento.nTaxaAntecip), true);
                        _cartoes.addCampo("nTaxaCC", Convert.ToDouble(pagamento.nTaxaCC), true);
                        _cartoes.addCampo("nValorCartao", Convert.ToDouble(pagamento.nValorCartao), true);
                        _cartoes.addCampo("nValorCartaoMO", Convert.ToDouble(pagamento.nValorCartaoMO), true);
                        _cartoes.addCampo("nValorLiquido", Convert.ToDouble(pagamento.nValorLiquido), true);
                        _cartoes.addCampo("nValorLiquidoMO", Convert.ToDouble(pagamento.nValorLiquidoMO), true);
                        _cartoes.addCampo("juros", Convert.ToDouble(pagamento.juros), true);
                        _cartoes.addCampo("valorEntrada", Convert.ToDouble(pagamento.ValorEntrada), true);
                        _cartoes.addCampo("Operacao", pagamento.Operacao, true);
                        _cartoes.addCampo("tpConta", pagamento.tpConta, true);
                        _cartoes.addCampo("localizador", pagamento.localizador, true);
                        _cartoes.addCampo("contrato", pagamento.contrato, true);
                        _cartoes.addCampo("pagamentoId", pagamento.pagamentoId, true);
                        _cartoes.addCampo("statusContrato", pagamento.statusContrato, true);
                        _cartoes.Insert();
                        // A new payment writer per row keeps the optional columns above from
                        // leaking into the next payment when its value is zero.
                        _cartoes = new cCartoesDaVenda(_lVendas.trasacao);
                    }
                }
                catch (Exception ex)
                {
                    _lVendas.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pagamentos - " + ex.Message, System.Net.HttpStatusCode.BadRequest, true);
                }

                // Inserir dados em ITENS.
                try
                {
                    // Service items follow the hotel pattern of addCampo then Insert. The set of
                    // columns differs: ESTADO and DSDESCRICAO1 are included, and PAIS is not.
                    foreach (VendaItensEmissivo item in ListaDeServicos)
                    {
                        // IIFs: Para campos 100% obrigatorios na venda.
                        _litens.addCampo("IDVENDA", venda_, true);
                        _litens.addCampo("IDSEQITENS", item.IDSEQITENS, true);
                        _litens.addCampo("DSLOCALIZADORHOTEL", item.DSLOCALIZADORHOTEL, true);
                        _litens.addCampo("DDATAEMISSAOITEM", item.DDATAEMISSAOITEM, true);
                        _litens.addCampo("DVENCIMENTOFORNECEDOR", item.DVENCIMENTOFORNECEDOR, true);
                        _litens.addCampo("IDSERVICO", item.IDSERVICO, true);
                        _litens.addCampo("IDFORNECEDOR", item.IDFORNECEDOR, true);
                        _litens.addCampo("IDPRESTADOR", item.IDPRESTADOR, true);
                        _litens.addCampo("DSNOMEPRESTADOR", item.DSNOMEPRESTADOR, true);
                        _litens.addCampo("DSDESTINOHOTEL", item.DSDESTINOHOTEL, true);
                        _litens.addCampo("DSCIDADEPRESTADOR", item.DSCIDADEPRESTADOR, true);
                        _litens.addCampo("DDATAIN", item.DDATAIN, true);
                        _litens.addCampo("DDATAOUT", item.DDATAOUT, true);
                        _litens.addCampo("DSTIPOAPARTAMENTO", item.DSTIPOAPARTAMENTO, true);
                        _litens.addCampo("DSORDEMCOMPRA", item.DSORDEMCOMPRA, true);
                        _litens.addCampo("NNOITES", item.NNOITES, true);
                        _litens.addCampo("DSREGIME", item.DSREGIME, true);
                        _litens.addCampo("NADT", item.NADT, true);
                        _litens.addCampo("NCHD", item.NCHD, true);
                        _litens.addCampo("NPAX", item.NPAX, true);
                        _litens.addCampo("NQUANTIDADE", item.NQUANTIDADE, true);
                        _litens.addCampo("DSTAXABRL", item.DSTAXABRL, true);
                        _litens.addCampo("IDMOEDA", item.IDMOEDA, true);
                        _litens.addCampo("NADICLUCRO", Convert.ToDouble(item.NADICLUCRO), true);
                        _litens.addCampo("NADICLUCROMO", Convert.ToDouble(item.NADICLUCROMO), true);
                        _litens.addCampo("NCOMISSAOOVER", Convert.ToDouble(item.NCOMISSAOOVER), true);
                        _litens.addCampo("NCOMISSAOOVERMO", Convert.ToDouble(item.NCOMISSAOOVERMO), true);
                        _litens.addCampo("NCOMISSAONORMAL", Convert.ToDouble(item.NCOMISSAONORMAL), true);
                        _litens.addCampo("NCOMISSAONORMALMO", Convert.ToDouble(item.NCOMISSAONORMALMO), true);
                        _litens.addCampo("NCOMISSAONORMALREPASSE", Convert.ToDouble(item.NCOMISSAONORMALREPASSE), true);
                        _litens.addCampo("NCOMISSAONORMALREPASSEMO", Convert.ToDouble(item.NCOMISSAONORMALREPASSEMO), true);
                        _litens.addCampo("NCOMISSAOOVERREPASSE", Convert.ToDouble(item.NCOMISSAOOVERREPASSE), true);
                        _litens.addCampo("NCOMISSAOOVERREPASSEMO", Convert.ToDouble(item.NCOMISSAOOVERREPASSEMO), true);
                        _litens.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(item.NCOMISSAOEMPRESA), true);
                        _litens.addCampo("NCOMISSAOEMPRESAMO", Convert.ToDouble(item.NCOMISSAOEMPRESAMO), true);
                        _litens.addCampo("NPERCOMISSAO", Convert.ToDouble(item.NPERCOMISSAO), true);
                        _litens.addCampo("NPEROVER", Convert.ToDouble(item.NPEROVER), true);
                        _litens.addCampo("NPEROVERREPASSE", Convert.ToDouble(item.NPEROVERREPASSE), true);
                        _litens.addCampo("NPERPROMOTOR", Convert.ToDouble(item.NPERPROMOTOR), true);
                        _litens.addCampo("NTAXAEMBARQUEMO", Convert.ToDouble(item.NTAXAEMBARQUEMO), true);
                        _litens.addCampo("NTAXAEMBARQUE", Convert.ToDouble(item.NTAXAEMBARQUE), true);

                        // Same placeholder rule as for hotels: the promoter due date is written
                        // only when it differs from the date parsed from "00001-01-01".
                        if (item.DVENCIMENTOPROMOTOR != Convert.ToDateTime("00001-01-01"))
                        {
                            _litens.addCampo("DVENCIMENTOPROMOTOR", Convert.ToDateTime(item.DVENCIMENTOPROMOTOR), true);
                        }

                        _litens.addCampo("NCOMISSAOPROMOTORMO", Convert.ToDouble(item.NCOMISSAOPROMOTORMO), true);
                        _litens.addCampo("NCOMISSAOPROMOTOR", Convert.ToDouble(item.NCOMISSAOPROMOTOR), true);
                        _litens.addCampo("NTARIFA", Convert.ToDouble(item.NTARIFA), true);
                        _litens.addCampo("NTARIFAMO", Convert.ToDouble(item.NTARIFAMO), true);
                        _litens.addCampo("NTARIFANET", Convert.ToDouble(item.NTARIFANET), true);
                        _litens.addCampo("NTARIFANETMO", Convert.ToDouble(item.NTARIFANETMO), true);
                        _litens.addCampo("NBASECOMISSAO", Convert.ToDouble(item.NBASECOMISSAO), true);
                        _litens.addCampo("NBASECOMISSAOMO", Convert.ToDouble(item.NBASECOMISSAOMO), true);
                        _litens.addCampo("NBASEREPASSE", Convert.ToDouble(item.NBASEREPASSE), true);
                        _litens.addCampo("NBASEREPASSEMO", Convert.ToDouble(item.NBASEREPASSEMO), true);
                        _litens.addCampo("NPERCOMISSAOREPASSE", Convert.ToDouble(item.NPERCOMISSAOREPASSE), true);
                        _litens.addCampo("NTOTALNET", Convert.ToDouble(item.NTOTALNET), true);
                        _litens.addCampo("NTOTALNETMO", Convert.ToDouble(item.NTOTALNETMO), true);
                        _litens.addCampo("NCOMISSAOREPASSE", Convert.ToDouble(item.NCOMISSAOREPASSE), true);
                        _litens.addCampo("NCOMISSAOREPASSEMO", Convert.ToDouble(item.NCOMISSAOREPASSEMO), true);
                        _litens.addCampo("NCOMISSAOREMARCREPASSE", Convert.ToDouble(item.NCOMISSAOREMARCREPASSE), true);
                        _litens.addCampo("NCOMISSAOREMARCREPASSEMO", Convert.ToDouble(item.NCOMISSAOREMARCREPASSEMO), true);
                        _litens.addCampo("NRAV", Convert.ToDouble(item.NRAV), true);
                        _litens.addCampo("NRAVMO", Convert.ToDouble(item.NRAVMO), true);
                        _litens.addCampo("NLUCROVENDA", Convert.ToDouble(item.NLUCROVENDA), true);
                        _litens.addCampo("NLUCROVENDAMO", Convert.ToDouble(item.NLUCROVENDAMO), true);
                        _litens.addCampo("NFORMAPAGAMENTO", item.NFORMAPAGAMENTO, true);
                        _litens.addCampo("NFORMALANCAMENTO", item.NFORMALANCAMENTO, true);
                        _litens.addCampo("NTOTALITEM", Convert.ToDouble(item.NTOTALITEM), true);
                        _litens.addCampo("NTOTALITEMMO", Convert.ToDouble(item.NTOTALITEMMO), true);
                        _litens.addCampo("NCAMBIOCLIENTE", Convert.ToDouble(item.NCAMBIOCLIENTE), true);
                        _litens.addCampo("NCAMBIOFORNECEDOR", Convert.ToDouble(item.NCAMBIOFORNECEDOR), true);
                        _litens.addCampo("NPERIRRF", Convert.ToDouble(item.NPERIRRF), true);
                        _litens.addCampo("NVALORIRRF", Convert.ToDouble(item.NVALORIRRF), true);
                        _litens.addCampo("NVALORIRRFMO", Convert.ToDouble(item.NVALORIRRFMO), true);
                        _litens.addCampo("NVALORDESCONTOMO", Convert.ToDouble(item.NVALORDESCONTOMO), true);
                        _litens.addCampo("NVALORDESCONTO", Convert.ToDouble(item.NVALORDESCONTO), true);
                        _litens.addCampo("NPERDESCONTO", Convert.ToDouble(item.NPERDESCONTO), true);
                        _litens.addCampo("NADICEXTRASMO", Convert.ToDouble(item.NADICEXTRASMO), true);
                        _litens.addCampo("NADICEXTRAS", Convert.ToDouble(item.NADICEXTRAS), true);
                        _litens.addCampo("NADICEXTRASLUCROMO", Convert.ToDouble(item.NADICEXTRASLUCROMO), true);
                        _litens.addCampo("NADICEXTRASLUCRO", Convert.ToDouble(item.NADICEXTRASLUCRO), true);
                        _litens.addCampo("NPAGOOUTROSMO", Convert.ToDouble(item.NPAGOOUTROSMO), true);
                        _litens.addCampo("NPAGOOUTROS", Convert.ToDouble(item.NPAGOOUTROS), true);
                        _litens.addCampo("NETCLIENTEMO", Convert.ToDouble(item.NETCLIENTEMO), true);
                        _litens.addCampo("NETCLIENTE", Convert.ToDouble(item.NETCLIENTE), true);
                        _litens.addCampo("IDMOEDACOB", item.IDMOEDACOB, true);
                        _litens.addCampo("NTARIFACOB", Convert.ToDouble(item.NTARIFACOB), true);
                        _litens.addCampo("NTARIFANETCOB", Convert.ToDouble(item.NTARIFANETCOB), true);
                        _litens.addCampo("NTAXAEMBARQUEMO", Convert.ToDouble(item.NTAXAEMBARQUEMO), true);
                        _litens.addCampo("NTAXAEMBARQUE", Convert.ToDouble(item.NTAXAEMBARQUE), true);
                        _litens.addCampo("NTAXADUCOB", Convert.ToDouble(item.NTAXADUCOB), true);
                        _litens.addCampo("NTAXAEMBARQUECOB", Convert.ToDouble(item.NTAXAEMBARQUECOB), true);
                        _litens.addCampo("NSEGUROSCOB", Convert.ToDouble(item.NSEGUROSCOB), true);
                        _litens.addCampo("NOUTRASTAXASCOB", Convert.ToDouble(item.NOUTRASTAXASCOB), true);
                        _litens.addCampo("NCOMISSAOOVERCOB", Convert.ToDouble(item.NCOMISSAOOVERCOB), true);
                        _litens.addCampo("NCOMISSAONORMALCOB", Convert.ToDouble(item.NCOMISSAONORMALCOB), true);
                        _litens.addCampo("NTAXACCCFCOB", Convert.ToDouble(item.NTAXACCCFCOB), true);
                        _litens.addCampo("NCOMISSAOEMPRESA", Convert.ToDouble(item.NCOMISSAOEMPRESA), true);
                        _litens.addCampo("NTOTALNETCOB", Convert.ToDouble(item.NTOTALNETCOB), true);
                        _litens.addCampo("NIMPORTADORVENDA", item.NIMPORTADORVENDA, true);
                        _litens.addCampo("DSDESCRICAO1", item.DSDESCRICAO1, true);
                        _litens.addCampo("ESTADO", item.ESTADO, true);
                        _litens.addCampo("NPERIOF", item.NPERIOF, true);
                        _litens.addCampo("NVALORIOF", item.NVALORIOF, true);
                        _litens.addCampo("NVALORIOFMO", item.NVALORIOFMO, true);


                        _litens.Insert();  //salva item da venda
                        // Clears the accumulated fields before the next service item.
                        _litens.AllClean();
                    }
                }
                catch (Exception ex)
                {
                    _lVendas.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Serviços - " + ex.Message, System.Net.HttpStatusCode.BadRequest, true);
                }
                try
                {
                    //inserir dados no pax.
                    foreach (VendaPax paxHotel in ListaDePaxsServicos)
                    {
                        // Service passengers are inserted last, after all service items exist on
                        // the transaction, so their item ids can be resolved.
                        _pax.idVenda = venda_;
                        _pax.idSeqItens = paxHotel.idSeqItens;
                        _pax.idSeqPax = paxHotel.idSeqPax;
                        // Same rule as for hotels and air: the service items must already be
                        // inserted on this transaction for the item id to be found. Zero means the
                        // passenger's item sequence has no matching item in this sale.
                        idItem = _litens.BuscarIdItem(_pax.idVenda, _pax.idSeqItens);

                        if (idItem == 0)
                        {
                            Utils.OnException(reserva, $@"#IdItem não foi localizado, Venda {_pax.idVenda} - Sequencia Item: {_pax.idSeqItens}", System.Net.HttpStatusCode.BadRequest, true);
                        }

                        _pax.IDITEM = idItem;
                        _pax.dsNome = paxHotel.dsNome;
                        _pax.dsSobrenome = paxHotel.dsSobrenome;
                        _pax.nimportadorvenda = paxHotel.nimportadorvenda.ToString();
                        _pax.dsBilheteLocInicial = paxHotel.dsBilheteLocInicial;
                        _pax.InsertObj();
                        // A fresh passenger object per iteration on the same transaction, as in
                        // the hotel and air loops.
                        _pax = new cVendaPax(_lVendas.trasacao);
                    }
                }
                catch (Exception ex)
                {
                    _lVendas.cancelaTransacao();
                    Utils.OnException(reserva, "#Inserir Pax Serviços - " + ex.Message, System.Net.HttpStatusCode.BadRequest, true);
                }

                // Every step above ran on this one transaction: header, hotel, air and service
                // items, their passengers and the payments. Closing it here is what makes them
                // persist together.
                _lVendas.fechaTransacao();
            }
        }
    }
}
