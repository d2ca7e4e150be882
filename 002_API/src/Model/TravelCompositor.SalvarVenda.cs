/*
 * Saves a TravelCompositor booking that has already been mapped into a sale header, items,
 * passengers and payments. All writes share one database transaction, created by `_venda` and
 * handed to every helper object. `SalvarVenda` first inserts a new sale header or reloads and
 * updates an existing one. It then inserts each item followed by that item's passengers through
 * `SalvarPaxItem`, then inserts each payment row, and commits. An exception anywhere in that
 * sequence rolls the transaction back and is reported through `Utils.OnException` with the booking
 * and a BadRequest status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net.Http;
using RestSharp;
using Newtonsoft.Json;
using System.Net;
using Newtonsoft.Json.Linq;
using Seguranca;
using API.Controller;
using System.Reflection.Emit;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        /// <summary>
        /// `IdVenda` is passed by ref, so the caller sees the sale number as soon as it is
        /// assigned, before any row is written.
        /// </summary>
        private static void SalvarVenda(TravelCompositorBooking booking, VendasEmissivo Vendas, List<VendaItensEmissivo> Itens, List<Pagamentos> Pagamentos, IntegradorController.Parametros parametros, ref int IdVenda)
        {
            // The item, card and passenger helpers are built on `_venda.trasacao`. This lets the
            // single commit or rollback at the end cover the header, items, passengers and
            // payments together.
            var _venda = new cVendasEmissivo();
            var _item = new cVendaItensEmissivo(_venda.trasacao);
            var _cartao = new cCartoesDaVenda(_venda.trasacao);
            var _pax = new cVendaPax(_venda.trasacao);

            try
            {
                // A positive `parametros.Venda` reuses that existing sale number. Otherwise a new
                // number is drawn from the sequence inside the same transaction. For example,
                // `Venda=0` gives a fresh sequence value, while `Venda=1234` gives `IdVenda=1234`.
                IdVenda = parametros.Venda > 0 ? parametros.Venda : cSequenciaControle.gerarSeqVenda(_venda.trasacao, Vendas.idUsuario);

                if (parametros.Venda == 0)
                {
                    // When the check returns false, the booking id is rejected with an "already
                    // imported" message. The exception goes to the catch below, so nothing from
                    // this call is committed.
                    if (!VendasEmissivo.VerificarSeReservaFoiImportada(_item, booking.id))
                    {
                        throw new Exception(String.Concat("#Reserva ", booking.id, " já foi Importada."));
                    }

                    _venda.idVenda = IdVenda;
                    _venda.nSistema = Vendas.nSistema;
                    _venda.nSituacao = Vendas.nSituacao;
                    _venda.NIMPORTADORVENDA = Vendas.NIMPORTADORVENDA;
                    _venda.dDataEmissao = Vendas.dDataEmissao;
                    _venda.dDataContabil = Vendas.dDataContabil;
                    _venda.nPerAntecVenda = Vendas.nPerAntecVenda;
                    _venda.idUsuario = Vendas.idUsuario;
                    _venda.idCliente = Vendas.idCliente;
                    _venda.idPromotor = Vendas.idPromotor;
                    _venda.idEmissor = Vendas.idEmissor;
                    _venda.dsSolicitante = Vendas.dsSolicitante;
                    _venda.dsEmailSolicitante = Vendas.dsEmailSolicitante;
                    _venda.idComercial = Vendas.idComercial;
                    _venda.idEmpresa = Vendas.idEmpresa;
                    _venda.dsIncluiu = Vendas.dsIncluiu;
                    _venda.nPagoCreditoLoja = Vendas.nPagoCreditoLoja;
                    _venda.dVencimentoUnico = Vendas.dVencimentoUnico;
                    _venda.dVencimentoRepasse = Vendas.dVencimentoRepasse;
                    _venda.idAgente = Vendas.idAgente;
                    _venda.dsObservacoes1 = Vendas.dsSolicitante;
                    _venda.dsObservacoes2 = Vendas.dsObservacoes2;
                    // The portal total comes from the booking's microsite total price. A missing
                    // link in the `pricebreakdown` chain throws here, which lands in the catch and
                    // rolls back.
                    _venda.TotalPortal = Convert.ToDecimal(booking.pricebreakdown.totalPrice.microsite.amount);
                    // The header is inserted under user id 1, the same user id passed to every
                    // write in this file.
                    _venda.InsertObj(idUsuario: 1, true);

                    // After the insert, the field list is cleared and a separate update keyed by
                    // `idvenda` sets `nsituacaoprocessada` to null. Clearing first keeps the
                    // inserted header fields out of this update.
                    _venda.camposClean();
                    _venda.addWhere("idvenda", IdVenda);
                    _venda.addCampo("nsituacaoprocessada", null, true);
                    _venda.Update(idUsuario: 1);
                }
                else
                {
                    // For an existing sale, the row is loaded by `idvenda` and only a few fields
                    // are overwritten. These are situation, company, issuer and store-credit flag.
                    // The row is also flagged "S" for `dsliberadaalteracao`, and
                    // `nSituacaoProcessada` is cleared to null, mirroring the null written on the
                    // insert path.
                    _venda.addWhere("idvenda", IdVenda);
                    _venda.CarregarObj();

                    _venda.nSituacao = Vendas.nSituacao;
                    _venda.idEmpresa = Vendas.idEmpresa;
                    _venda.idEmissor = Vendas.idEmissor;
                    _venda.nPagoCreditoLoja = Vendas.nPagoCreditoLoja;
                    _venda.dsliberadaalteracao = "S";
                    _venda.nSituacaoProcessada = new int?();
                    _venda.UpdateObj(idUsuario: 1, true);
                }

                // Each mapped item is copied field by field into the current
                // `cVendaItensEmissivo`. `IDVENDA` comes from `IdVenda` rather than from the item,
                // so every item lands on this sale whichever path was taken above.
                foreach (VendaItensEmissivo Item in Itens)
                {
                    _item.IDVENDA = IdVenda;
                    _item.IDSEQITENS = Item.IDSEQITENS;
                    _item.DSLOCALIZADORHOTEL = Item.DSLOCALIZADORHOTEL;
                    _item.DDATAEMISSAOITEM = Item.DDATAEMISSAOITEM;
                    _item.DVENCIMENTOFORNECEDOR = Item.DVENCIMENTOFORNECEDOR;
                    _item.IDSERVICO = Item.IDSERVICO;
                    _item.IDFORNECEDOR = Item.IDFORNECEDOR;
                    _item.IDPRESTADOR = Item.IDPRESTADOR;
                    _item.DSNOMEPRESTADOR = Item.DSNOMEPRESTADOR;
                    _item.DSOBSINTERNA = Item.DSOBSINTERNA;
                    _item.DSDESTINOHOTEL = Item.DSDESTINOHOTEL;
                    _item.DSCIDADEPRESTADOR = Item.DSCIDADEPRESTADOR;
                    _item.DDATAIN = Item.DDATAIN;
                    _item.DDATAOUT = Item.DDATAOUT;
                    _item.DSTIPOAPARTAMENTO = Item.DSTIPOAPARTAMENTO;
                    _item.DSDESCRICAO1 = Item.DSDESCRICAO1;
                    _item.DSDESTINOS = Item.DSDESCRICAO1;
                    _item.DSORIGEM = Item.DSORIGEM;
                    _item.NNOITES = Item.NNOITES;
                    _item.DSREGIME = Item.DSREGIME;
                    _item.NADT = Item.NADT;
                    _item.NCHD = Item.NCHD;
                    _item.NPAX = Item.NPAX;
                    _item.NQUANTIDADE = Item.NQUANTIDADE;
                    _item.DSTAXABRL = Item.DSTAXABRL;
                    _item.IDMOEDA = Item.IDMOEDA;
                    _item.NADICLUCRO = Item.NADICLUCRO;
                    _item.NADICLUCROMO = Item.NADICLUCROMO;
                    _item.NCOMISSAOOVER = Item.NCOMISSAOOVER;
                    _item.NCOMISSAOOVERMO = Item.NCOMISSAOOVERMO;
                    _item.NCOMISSAONORMAL = Item.NCOMISSAONORMAL;
                    _item.NCOMISSAONORMALMO = Item.NCOMISSAONORMALMO;
                    _item.NCOMISSAOEMPRESA = Item.NCOMISSAOEMPRESA;
                    _item.NCOMISSAOEMPRESAMO = Item.NCOMISSAOEMPRESAMO;
                    _item.NPERCOMISSAO = Item.NPERCOMISSAO;
                    _item.NTARIFA = Item.NTARIFA;
                    _item.NTARIFAMO = Item.NTARIFAMO;
                    _item.NTARIFANET = Item.NTARIFANET;
                    _item.NTARIFANETMO = Item.NTARIFANETMO;
                    _item.NTAXAEMBARQUE = Item.NTAXAEMBARQUE;
                    _item.NTAXAEMBARQUEMO = Item.NTAXAEMBARQUEMO;
                    _item.NBASECOMISSAO = Item.NBASECOMISSAO;
                    _item.NBASECOMISSAOMO = Item.NBASECOMISSAOMO;
                    _item.NBASEREPASSE = Item.NBASEREPASSE;
                    _item.NBASEREPASSEMO = Item.NBASEREPASSEMO;
                    _item.NPERCOMISSAOREPASSE = Item.NPERCOMISSAOREPASSE;
                    _item.NTOTALNET = Item.NTOTALNET;
                    _item.NTOTALNETMO = Item.NTOTALNETMO;
                    _item.NCOMISSAOREPASSE = Item.NCOMISSAOREPASSE;
                    _item.NCOMISSAOREPASSEMO = Item.NCOMISSAOREPASSEMO;
                    _item.NCOMISSAONORMALREPASSE = Item.NCOMISSAONORMALREPASSE;
                    _item.NCOMISSAONORMALREPASSEMO = Item.NCOMISSAONORMALREPASSEMO;
                    _item.NCOMISSAOREMARCREPASSE = Item.NCOMISSAOREMARCREPASSE;
                    _item.NCOMISSAOREMARCREPASSEMO = Item.NCOMISSAOREMARCREPASSEMO;
                    _item.NADICBONUSMO = Item.NADICBONUSMO;
                    _item.NADICBONUS = Item.NADICBONUS;
                    _item.NRAV = Item.NRAV;
                    _item.NRAVMO = Item.NRAVMO;
                    _item.NTOTALDESCONTO = Item.NTOTALDESCONTO;
                    _item.NTOTALDESCONTOMO = Item.NTOTALDESCONTOMO;
                    _item.NVALORDESCONTO = Item.NVALORDESCONTO;
                    _item.NVALORDESCONTOMO = Item.NVALORDESCONTOMO;
                    _item.NPERDESCONTO = Item.NPERDESCONTO;
                    _item.NLUCROVENDA = Item.NLUCROVENDA;
                    _item.NLUCROVENDAMO = Item.NLUCROVENDAMO;
                    _item.NFORMAPAGAMENTO = Item.NFORMAPAGAMENTO;
                    _item.NFORMALANCAMENTO = Item.NFORMALANCAMENTO;
                    _item.NTOTALITEM = Item.NTOTALITEM;
                    _item.NTOTALITEMMO = Item.NTOTALITEMMO;
                    _item.NCAMBIOCLIENTE = Item.NCAMBIOCLIENTE;
                    _item.NCAMBIOFORNECEDOR = Item.NCAMBIOFORNECEDOR;
                    _item.NPERIRRF = Item.NPERIRRF;
                    _item.NPERPROMOTOR = Item.NPERPROMOTOR;
                    _item.NADICDESPESAMO = Item.NADICDESPESAMO;
                    _item.NADICDESPESA = Item.NADICDESPESA;
                    _item.NPEROVER = Item.NPEROVER;
                    _item.COLCHAOMO = Item.COLCHAOMO;
                    _item.COLCHAO = Item.COLCHAO;
                    _item.NPAGODIRETO = Item.NPAGODIRETO;
                    _item.NPAGODIRETOMO = Item.NPAGODIRETOMO;
                    _item.NPAGOOUTROSMO = Item.NPAGOOUTROSMO;
                    _item.NPAGOOUTROS = Item.NPAGOOUTROS;
                    _item.TAXAMARKUP = Item.TAXAMARKUP;
                    _item.IDINFOTRAVEL = Item.IDINFOTRAVEL;
                    _item.NIMPORTADORVENDA = Item.NIMPORTADORVENDA;
                    _item.NADICEXTRASMO = Item.NADICEXTRASMO;
                    _item.NADICEXTRAS = Item.NADICEXTRAS;
                    _item.NADICEXTRASLUCROMO = Item.NADICEXTRASLUCROMO;
                    _item.NADICEXTRASLUCRO = Item.NADICEXTRASLUCRO;
                    _item.DVENCIMENTOPROMOTOR = Item.DVENCIMENTOPROMOTOR;
                    _item.NCOMISSAOPROMOTORMO = Item.NCOMISSAOPROMOTORMO;
                    _item.NCOMISSAOPROMOTOR = Item.NCOMISSAOPROMOTOR;
                    _item.NPERIOF = Item.NPERIOF;
                    _item.NVALORIOF = Item.NVALORIOF;
                    _item.NVALORIOFMO = Item.NVALORIOFMO;
                    // The second argument is the `returnId` flag, as the named call in
                    // `SalvarPaxItem` shows. With it set, the insert fills `_item.chave`, which
                    // `SalvarPaxItem` uses as the passengers' `IDITEM`. For that reason passengers
                    // are saved only after their item is inserted.
                    _item.InsertObj(idUsuario: 1, true);
                    SalvarPaxItem(booking, _pax, Item.PAX, IdVenda, _item);
                    // The used helper is cleared and replaced with a new one on the same
                    // transaction. This stops the next item from carrying over values or the key
                    // of this one.
                    _item.AllClean();
                    _item = new cVendaItensEmissivo(_venda.trasacao);

                }
                // Each payment is built column by column with `addCampo`. `idAgrupamentoPagamento`
                // and `IdOperadora` are added only when positive, so a zero leaves those columns
                // out of the insert.
                foreach (var Pagamento in Pagamentos)
                {
                    if (Pagamento.idAgrupamentoPagamento > 0) _cartao.addCampo("idAgrupamentoPagamento", Pagamento.idAgrupamentoPagamento);
                    if (Pagamento.IdOperadora > 0) _cartao.addCampo("IdOperadora", Pagamento.IdOperadora);
                    _cartao.addCampo("pagamentoId", Pagamento.pagamentoId);
                    _cartao.addCampo("idContaContabil", Pagamento.idContaContabil);
                    _cartao.addCampo("idMoeda", Pagamento.idMoeda);
                    // On the insert path, `_venda.idVenda` was set to `IdVenda` above, so each
                    // payment row points at the header written in this transaction.
                    _cartao.addCampo("IdVenda", _venda.idVenda);
                    _cartao.addCampo("dDataEmissao", Pagamento.dDataEmissao);
                    _cartao.addCampo("dPrimeiroVcto", Pagamento.dPrimeiroVcto);
                    _cartao.addCampo("dsAutorizacao", Pagamento.dsAutorizacao);
                    _cartao.addCampo("dscpfcnpj", Pagamento.dscpfcnpj);
                    _cartao.addCampo("dsemail", Pagamento.dsemail);
                    _cartao.addCampo("dsnome", Pagamento.dsnome);
                    _cartao.addCampo("dstelefone", Pagamento.dstelefone);
                    _cartao.addCampo("dsTipo", Pagamento.dsTipo);
                    _cartao.addCampo("dtHora", Pagamento.dtHora);
                    // The exchange rate is written as text in decimal-comma form. An empty string
                    // form becomes "0,00", and otherwise every dot is replaced by a comma, so
                    // "5.25" becomes "5,25".
                    _cartao.addCampo("nCambio", String.IsNullOrEmpty(Pagamento.nCambio.ToString()) ? "0,00" : Pagamento.nCambio.ToString().Replace(".", ","));
                    _cartao.addCampo("nDiaVencimentoCC", Pagamento.nDiaVencimentoCC);
                    _cartao.addCampo("nNumeroCartao", Pagamento.nNumeroCartao);
                    _cartao.addCampo("nNumParcelas", Pagamento.nNumParcelas);
                    _cartao.addCampo("nragencia", Pagamento.nragencia);
                    _cartao.addCampo("nrbanco", Pagamento.nrbanco);
                    // The rate and amount fields are converted to double before being handed to
                    // `addCampo`.
                    _cartao.addCampo("nTaxaAntecip", Convert.ToDouble(Pagamento.nTaxaAntecip));
                    _cartao.addCampo("nTaxaCC", Convert.ToDouble(Pagamento.nTaxaCC));
                    _cartao.addCampo("nValorCartao", Convert.ToDouble(Pagamento.nValorCartao));
                    _cartao.addCampo("nValorCartaoMO", Convert.ToDouble(Pagamento.nValorCartaoMO));
                    _cartao.addCampo("nValorLiquido", Convert.ToDouble(Pagamento.nValorLiquido));
                    _cartao.addCampo("nValorLiquidoMO", Convert.ToDouble(Pagamento.nValorLiquidoMO));
                    _cartao.addCampo("juros", Convert.ToDouble(Pagamento.juros));
                    _cartao.addCampo("valorEntrada", Convert.ToDouble(Pagamento.ValorEntrada));
                    _cartao.addCampo("Operacao", Pagamento.Operacao);
                    _cartao.addCampo("tpConta", Pagamento.tpConta);
                    _cartao.addCampo("localizador", Pagamento.localizador);
                    _cartao.addCampo("contrato", Pagamento.contrato);
                    _cartao.addCampo("pagamentoId", Pagamento.pagamentoId);
                    _cartao.addCampo("statusContrato", Pagamento.statusContrato);
                    // After each insert, a new `cCartoesDaVenda` on the same transaction starts
                    // the next payment with an empty field list.
                    _cartao.Insert(1);
                    _cartao = new cCartoesDaVenda(_venda.trasacao);
                }

                // The commit is reached only after every header, item, passenger and payment write
                // has succeeded.
                _venda.fechaTransacao();
            }
            catch (Exception m)
            {
                // The rollback undoes everything this call wrote before the failure. The message
                // is then prefixed and passed to `Utils.OnException` with the booking.
                _venda.cancelaTransacao();
                Utils.OnException(booking, "#Inserir Venda TravelCompositor - " + m.Message, HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Inserts the passengers of one already-inserted item. Each passenger is linked to the
        /// sale through `idVenda`, to the item's sequence through `IDSEQITENS`, and to the item row
        /// through `Item.chave`. The writes use the transaction carried by `_pax`.
        /// </summary>
        private static void SalvarPaxItem(TravelCompositorBooking booking, cVendaPax _pax, List<VendaPax> PAX, int idVenda, cVendaItensEmissivo Item)
        {
            // A `chave` of 0 means the item insert produced no id. That case is reported through
            // `Utils.OnException` with the sale and item sequence in the message.
            if (Item.chave == 0)
            {
                Utils.OnException(booking, String.Format("#IdItem não foi localizado, Venda {0} - Sequencia Item: {1}", idVenda, Item.IDSEQITENS), HttpStatusCode.BadRequest);
            }

            foreach (VendaPax p in PAX)
            {
                _pax.idVenda = idVenda;
                _pax.idSeqItens = Item.IDSEQITENS;
                _pax.idSeqPax = p.idSeqPax;
                _pax.IDITEM = Item.chave;
                _pax.dsNome = p.dsNome;
                _pax.dsSobrenome = p.dsSobrenome;
                // The importer number is stored on the passenger row as its string form.
                _pax.nimportadorvenda = p.nimportadorvenda.ToString();
                _pax.dsBilheteLocInicial = p.dsBilheteLocInicial;
                _pax.InsertObj(idUsuario: 1, returnId: true);
                // Every passenger after the first is written through a fresh `cVendaPax` on the
                // same transaction, so no field values are carried over between passengers.
                _pax = new cVendaPax(_pax.trasacao);
            }
        }
    }
}
