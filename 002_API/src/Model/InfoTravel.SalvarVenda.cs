/*
 * Imports an external booking as a sale, with its items, passengers and payment rows, all on one
 * shared database transaction. SalvarVenda either inserts a new sale header or reloads and updates
 * an existing one, then inserts each item with its passengers through SalvarPaxItem, then inserts
 * the payment rows. GerarPagamentos builds those payment rows from the booking's payments, and its
 * list is meant to be passed to SalvarVenda. Every helper object is built on the sale object's
 * transaction, and that transaction is closed only after the last payment insert; each failure
 * stage cancels it and reports through Utils.OnException.
 */
using API.Controller;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// Runs three stages in order: sale header, items with passengers, then payments. The venda
        /// ref parameter carries the sale id back to the caller, whether it was generated or
        /// reused. The item and payment stages both write under this id.
        /// </summary>
        private static void SalvarVenda(BookingDetail booking, VendasEmissivo Vendas, List<VendaItensEmissivo> Itens, List<Pagamentos> Pagamentos, IntegradorController.Parametros parametros, ref int venda)
        {
            // The item, card and passenger helpers are all built on this object's transaction, so
            // every insert in the method belongs to one unit of work that is cancelled or closed
            // as a whole.
            cVendasEmissivo _vendas = new cVendasEmissivo();
            cVendaItensEmissivo _itens = new cVendaItensEmissivo(_vendas.trasacao);
            cCartoesDaVenda _cartoes = new cCartoesDaVenda(_vendas.trasacao);
            cVendaPax _pax = new cVendaPax(_vendas.trasacao);
            try
            {
                // A positive parametros.Venda reuses that sale id, for example 1234. Zero draws a
                // new id from cSequenciaControle inside the shared transaction, for the sale's
                // user.
                venda = parametros.Venda > 0 ? parametros.Venda : cSequenciaControle.gerarSeqVenda(_vendas.trasacao, Vendas.idUsuario);

                // Zero means a new sale is inserted. Any other value means the existing sale is
                // loaded and partly updated.
                if (parametros.Venda == 0)
                {
                    // Checks the item table for the booking key "IT" plus the booking id. When the
                    // check returns false, the import is rejected as a duplicate before anything
                    // is written.
                    if (!VendasEmissivo.VerificarSeReservaFoiImportada(_itens, $"IT{booking.id}"))
                        throw new Exception($"#Reserva {booking.id} já foi Importada.");

                    _vendas.idVenda = venda;
                    _vendas.nSistema = Vendas.nSistema;
                    _vendas.nSituacao = Vendas.nSituacao;
                    _vendas.NIMPORTADORVENDA = Vendas.NIMPORTADORVENDA;
                    _vendas.dDataEmissao = Vendas.dDataEmissao;
                    _vendas.dDataContabil = Vendas.dDataContabil;
                    _vendas.nPerAntecVenda = Vendas.nPerAntecVenda;
                    _vendas.idUsuario = Vendas.idUsuario;
                    _vendas.idCliente = Vendas.idCliente;
                    _vendas.idPromotor = Vendas.idPromotor;
                    _vendas.idEmissor = Vendas.idEmissor;
                    _vendas.dsSolicitante = Vendas.dsSolicitante;
                    _vendas.dsEmailSolicitante = Vendas.dsEmailSolicitante;
                    _vendas.dsObservacoes1 = Vendas.dsObservacoes1;
                    _vendas.idComercial = Vendas.idComercial;
                    _vendas.idEmpresa = Vendas.idEmpresa;
                    _vendas.dsIncluiu = Vendas.dsIncluiu;
                    _vendas.nPagoCreditoLoja = Vendas.nPagoCreditoLoja;
                    _vendas.dVencimentoUnico = Vendas.dVencimentoUnico;
                    _vendas.dVencimentoRepasse = Vendas.dVencimentoRepasse;
                    _vendas.idAgente = Vendas.idAgente;
                    _vendas.dsObservacoes1 = Vendas.dsSolicitante;
                    _vendas.dsObservacoes2 = Vendas.dsObservacoes2;

                    // Sums the amounts of every payment except COMMISSION. For example, CREDIT
                    // CARD 500, INVOICE 200 and COMMISSION 100 give 700. INVOICE counts here even
                    // though GerarPagamentos drops it.
                    _vendas.TotalPortal = Convert.ToDecimal(booking.payments.Where(x=>x.type != "COMMISSION").Select(x => x.value).Sum(x => x.amount));

                    // After the object insert, the pending field list is cleared so the follow-up
                    // update writes only nsituacaoprocessada = null for this idvenda.
                    _vendas.InsertObj(1);
                    _vendas.camposClean();
                    _vendas.addWhere("idvenda", venda);
                    _vendas.addCampo("nsituacaoprocessada", null, true);
                    _vendas.Update(1);
                }
                else
                {
                    // The row is loaded by idvenda first, so the UpdateObj call below writes back
                    // its stored values. Only the fields set here are changed.
                    _vendas.addWhere("idvenda", venda);
                    _vendas.CarregarObj(); 
                    _vendas.nSituacao = Vendas.nSituacao;
                    _vendas.idEmpresa = Vendas.idEmpresa;
                    _vendas.idEmissor = Vendas.idEmissor;
                    _vendas.nPagoCreditoLoja = Vendas.nPagoCreditoLoja;
                    // The sale is flagged with "S" and its processed status is cleared, as in the
                    // insert path.
                    _vendas.dsliberadaalteracao = "S";
                    _vendas.nSituacaoProcessada = null;
                    _vendas.UpdateObj(1);
                } 
            }
            catch (Exception ex)
            {
                _vendas.cancelaTransacao();
                Utils.OnException(booking, $"#Inserir Venda InfoTravel - {ex.Message}");
            }

            try
            {
                // Every item is written under the same sale id. Its IDSEQITENS is taken from the
                // input and is used afterwards to find the row again.
                foreach (var Item in Itens)
                {
                    _itens.IDVENDA = venda;
                    _itens.IDSEQITENS = Item.IDSEQITENS;
                    _itens.DSLOCALIZADORHOTEL = Item.DSLOCALIZADORHOTEL;
                    _itens.DDATAEMISSAOITEM = Item.DDATAEMISSAOITEM;
                    _itens.DVENCIMENTOFORNECEDOR = Item.DVENCIMENTOFORNECEDOR;
                    _itens.IDSERVICO = Item.IDSERVICO;
                    _itens.IDFORNECEDOR = Item.IDFORNECEDOR;
                    _itens.IDPRESTADOR = Item.IDPRESTADOR;
                    _itens.DSNOMEPRESTADOR = Item.DSNOMEPRESTADOR;
                    _itens.DSOBSINTERNA = Item.DSOBSINTERNA;
                    _itens.DSDESTINOHOTEL = Item.DSDESTINOHOTEL;
                    _itens.DSCIDADEPRESTADOR = Item.DSCIDADEPRESTADOR;
                    _itens.DDATAIN = Item.DDATAIN;
                    _itens.DDATAOUT = Item.DDATAOUT;
                    _itens.DSTIPOAPARTAMENTO = Item.DSTIPOAPARTAMENTO;
                    _itens.DSDESCRICAO1 = Item.DSDESCRICAO1;
                    _itens.DSDESTINOS = Item.DSDESCRICAO1;
                    _itens.DSORIGEM = Item.DSORIGEM;
                    _itens.NNOITES = Item.NNOITES;
                    _itens.DSREGIME = Item.DSREGIME;
                    _itens.NADT = Item.NADT;
                    _itens.NCHD = Item.NCHD;
                    _itens.NPAX = Item.NPAX;
                    _itens.NQUANTIDADE = Item.NQUANTIDADE;
                    _itens.DSTAXABRL = Item.DSTAXABRL;
                    _itens.IDMOEDA = Item.IDMOEDA;
                    _itens.IDMOEDACOB = Item.IDMOEDACOB;
                    _itens.NADICLUCRO = Item.NADICLUCRO;
                    _itens.NADICLUCROMO = Item.NADICLUCROMO;
                    _itens.NCOMISSAOOVER = Item.NCOMISSAOOVER;
                    _itens.NCOMISSAOOVERMO = Item.NCOMISSAOOVERMO;
                    _itens.NCOMISSAONORMAL = Item.NCOMISSAONORMAL;
                    _itens.NCOMISSAONORMALMO = Item.NCOMISSAONORMALMO;
                    _itens.NCOMISSAOEMPRESA = Item.NCOMISSAOEMPRESA;
                    _itens.NCOMISSAOEMPRESAMO = Item.NCOMISSAOEMPRESAMO;
                    _itens.NPERCOMISSAO = Item.NPERCOMISSAO;
                    _itens.NTARIFA = Item.NTARIFA;
                    _itens.NTARIFAMO = Item.NTARIFAMO;
                    _itens.NTARIFANET = Item.NTARIFANET;
                    _itens.NTARIFANETMO = Item.NTARIFANETMO;
                    _itens.NTAXAEMBARQUE = Item.NTAXAEMBARQUE;
                    _itens.NTAXAEMBARQUEMO = Item.NTAXAEMBARQUEMO;
                    _itens.NBASECOMISSAO = Item.NBASECOMISSAO;
                    _itens.NBASECOMISSAOMO = Item.NBASECOMISSAOMO;
                    _itens.NBASEREPASSE = Item.NBASEREPASSE;
                    _itens.NBASEREPASSEMO = Item.NBASEREPASSEMO;
                    _itens.NPERCOMISSAOREPASSE = Item.NPERCOMISSAOREPASSE;
                    _itens.NTOTALNET = Item.NTOTALNET;
                    _itens.NTOTALNETMO = Item.NTOTALNETMO;
                    _itens.NCOMISSAOREPASSE = Item.NCOMISSAOREPASSE;
                    _itens.NCOMISSAOREPASSEMO = Item.NCOMISSAOREPASSEMO;
                    _itens.NCOMISSAONORMALREPASSE = Item.NCOMISSAONORMALREPASSE;
                    _itens.NCOMISSAONORMALREPASSEMO = Item.NCOMISSAONORMALREPASSEMO;
                    _itens.NCOMISSAOREMARCREPASSE = Item.NCOMISSAOREMARCREPASSE;
                    _itens.NCOMISSAOREMARCREPASSEMO = Item.NCOMISSAOREMARCREPASSEMO;
                    _itens.NADICBONUSMO = Item.NADICBONUSMO;
                    _itens.NADICBONUS = Item.NADICBONUS;
                    _itens.NRAV = Item.NRAV;
                    _itens.NRAVMO = Item.NRAVMO;
                    _itens.NTOTALDESCONTO = Item.NTOTALDESCONTO;
                    _itens.NTOTALDESCONTOMO = Item.NTOTALDESCONTOMO;
                    _itens.NVALORDESCONTO = Item.NVALORDESCONTO;
                    _itens.NVALORDESCONTOMO = Item.NVALORDESCONTOMO;
                    _itens.NPERDESCONTO = Item.NPERDESCONTO;
                    _itens.NLUCROVENDA = Item.NLUCROVENDA;
                    _itens.NLUCROVENDAMO = Item.NLUCROVENDAMO;
                    _itens.NFORMAPAGAMENTO = Item.NFORMAPAGAMENTO;
                    _itens.NFORMALANCAMENTO = Item.NFORMALANCAMENTO;
                    _itens.NTOTALITEM = Item.NTOTALITEM;
                    _itens.NTOTALITEMMO = Item.NTOTALITEMMO;
                    _itens.NCAMBIOCLIENTE = Item.NCAMBIOCLIENTE;
                    _itens.NCAMBIOFORNECEDOR = Item.NCAMBIOFORNECEDOR;
                    _itens.NPERIRRF = Item.NPERIRRF;
                    _itens.NPERPROMOTOR = Item.NPERPROMOTOR;
                    _itens.NADICDESPESAMO = Item.NADICDESPESAMO;
                    _itens.NADICDESPESA = Item.NADICDESPESA;
                    _itens.NPEROVER = Item.NPEROVER;
                    _itens.COLCHAOMO = Item.COLCHAOMO;
                    _itens.COLCHAO = Item.COLCHAO;
                    _itens.NPAGODIRETO = Item.NPAGODIRETO;
                    _itens.NPAGODIRETOMO = Item.NPAGODIRETOMO;
                    _itens.NPAGOOUTROSMO = Item.NPAGOOUTROSMO;
                    _itens.NPAGOOUTROS = Item.NPAGOOUTROS;
                    _itens.TAXAMARKUP = Item.TAXAMARKUP;
                    _itens.IDINFOTRAVEL = Item.IDINFOTRAVEL;
                    _itens.NIMPORTADORVENDA = Item.NIMPORTADORVENDA;
                    _itens.NADICEXTRASMO = Item.NADICEXTRASMO;
                    _itens.NADICEXTRAS = Item.NADICEXTRAS;
                    _itens.NADICEXTRASLUCROMO = Item.NADICEXTRASLUCROMO;
                    _itens.NADICEXTRASLUCRO = Item.NADICEXTRASLUCRO;
                    _itens.DVENCIMENTOPROMOTOR = Item.DVENCIMENTOPROMOTOR;
                    _itens.NCOMISSAOPROMOTORMO = Item.NCOMISSAOPROMOTORMO; 
                    _itens.NCOMISSAOPROMOTOR = Item.NCOMISSAOPROMOTOR;
                    _itens.NPERIOF = Item.NPERIOF;                            
                    _itens.NVALORIOF = Item.NVALORIOF;                        
                    _itens.NVALORIOFMO = Item.NVALORIOFMO;

                    // The item must be inserted before SalvarPaxItem runs, because that method
                    // looks up the new row's IDITEM by sale id and IDSEQITENS.
                    _itens.InsertObj(1);
                    SalvarPaxItem(booking, _pax, Item.PAX, venda, Item.IDSEQITENS);
                    _itens.AllClean();
                    // A fresh object is created for each item so no value from the previous item
                    // carries over. It stays bound to the same transaction.
                    _itens = new cVendaItensEmissivo(_vendas.trasacao);
                } 
            }
            catch (Exception ex)
            {
                _vendas.cancelaTransacao();
                Utils.OnException(booking, $"#Inserir Itens InfoTravel - {ex.Message}");
            }

            try
            {
                foreach (var pagamento in Pagamentos)
                {
                    // These two fields are added only when positive. Otherwise the column is left
                    // out of the insert.
                    if (pagamento.idAgrupamentoPagamento > 0) _cartoes.addCampo("idAgrupamentoPagamento", pagamento.idAgrupamentoPagamento, true);
                    if (pagamento.IdOperadora > 0) _cartoes.addCampo("IdOperadora", pagamento.IdOperadora, true);
                    _cartoes.addCampo("pagamentoId", pagamento.pagamentoId, true);
                    _cartoes.addCampo("idContaContabil", pagamento.idContaContabil, true);
                    _cartoes.addCampo("idMoeda", pagamento.idMoeda, true);
                    // The sale id is read from the sale object rather than from venda. On the
                    // new-sale path both hold the same value.
                    _cartoes.addCampo("IdVenda", _vendas.idVenda, true);
                    _cartoes.addCampo("dDataEmissao", pagamento.dDataEmissao, true);
                    _cartoes.addCampo("dPrimeiroVcto", pagamento.dPrimeiroVcto, true);
                    _cartoes.addCampo("dsAutorizacao", pagamento.dsAutorizacao, true);
                    _cartoes.addCampo("dscpfcnpj", pagamento.dscpfcnpj, true);
                    _cartoes.addCampo("dsemail", pagamento.dsemail, true);
                    _cartoes.addCampo("dsnome", pagamento.dsnome, true);
                    _cartoes.addCampo("dstelefone", pagamento.dstelefone, true);
                    _cartoes.addCampo("dsTipo", pagamento.dsTipo, true);
                    _cartoes.addCampo("dtHora", pagamento.dtHora, true);
                    // The exchange rate is sent as text with the decimal point turned into a
                    // comma. For example, 5.25 becomes "5,25". An empty string becomes "0,00".
                    _cartoes.addCampo("nCambio", string.IsNullOrEmpty(pagamento.nCambio.ToString()) ? "0,00" : pagamento.nCambio.ToString().Replace(".",","), true);
                    _cartoes.addCampo("nDiaVencimentoCC", pagamento.nDiaVencimentoCC, true);
                    _cartoes.addCampo("nNumeroCartao", pagamento.nNumeroCartao, true);
                    _cartoes.addCampo("nNumParcelas", pagamento.nNumParcelas, true);
                    _cartoes.addCampo("nragencia", pagamento.nragencia, true);
                    _cartoes.addCampo("nrbanco", pagamento.nrbanco, true);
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

                    // A null address becomes empty. The address is then trimmed and cut to its
                    // first 300 characters, so a 320-character address keeps only characters 0 to
                    // 299.
                    string endereco = pagamento.endereco ?? "";
                    endereco = endereco.Trim();
                    endereco = endereco.Length > 300 ? endereco.Substring(0, 300) : endereco;
                    _cartoes.addCampo("cep", pagamento.cep, true);
                    _cartoes.addCampo("endereco", endereco, true);
                    _cartoes.addCampo("numero", pagamento.numero, true);
                    _cartoes.addCampo("complemento", pagamento.complemento, true);
                    _cartoes.addCampo("bairro", pagamento.bairro, true);
                    _cartoes.addCampo("cidade", pagamento.cidade, true);
                    _cartoes.addCampo("estado", pagamento.estado, true);
                    _cartoes.addCampo("idibge", pagamento.idibge, true);
                    _cartoes.Insert(1);

                    // A new object is created after each insert so the field list built with
                    // addCampo starts empty for the next payment.
                    _cartoes = new cCartoesDaVenda(_vendas.trasacao);
                }

                // The shared transaction is closed here, after all items, passengers and payments,
                // through the last card object. This also happens when Pagamentos is empty.
                _cartoes.fechaTransacao();
            }
            catch (Exception ex)
            {
                _cartoes.cancelaTransacao();
                Utils.OnException(booking, $"#Inserir Pagamentos InfoTravel - {ex.Message}");
            }
        }

        /// <summary>
        /// Inserts one passenger row per entry in PAX, each tied to the sale, the item sequence and
        /// the database id of the item just inserted. The _pax parameter is passed by value, so
        /// replacing it inside the loop does not change the caller's instance. Each call starts
        /// from the object the caller passed in.
        /// </summary>
        private static void SalvarPaxItem(BookingDetail booking, cVendaPax _pax, List<VendaPax> PAX, int idVenda, int IDSEQITENS)
        {
            // Finds the item row by sale id and sequence. A result of 0 means no row was found and
            // is reported with both keys.
            int idItem = VendaItensEmissivo.BuscarIdItem(_pax, idVenda, IDSEQITENS);
            if (idItem == 0)
                Utils.OnException(booking, $"#IdItem não foi localizado, Venda {idVenda} - Sequencia Item: {IDSEQITENS}");

            foreach (var Pax in PAX)
            {
                _pax.idVenda = idVenda;
                _pax.idSeqItens = IDSEQITENS;
                _pax.idSeqPax = Pax.idSeqPax;
                _pax.IDITEM = idItem;
                _pax.dsNome = Pax.dsNome;
                _pax.dsSobrenome = Pax.dsSobrenome;
                _pax.nimportadorvenda = Pax.nimportadorvenda.ToString();
                _pax.dsBilheteLocInicial = Pax.dsBilheteLocInicial;
                _pax.InsertObj(1);
                // A new passenger object is created on the same transaction so the next
                // passenger's insert starts clean.
                _pax = new cVendaPax(_pax.trasacao);  
            }
        }

        /// <summary>
        /// Turns the booking's payments into payment rows, one per payment whose type is not in the
        /// excluded list. A booking with no payments throws. A booking whose payments are all
        /// excluded returns an empty list.
        /// </summary>
        private static List<Pagamentos> GerarPagamentos(BookingDetail bookingDetail)
        {
            var pagamento = new Pagamentos();
            var pagamentos = new List<Pagamentos>();
            var formasCartao = new string[] { "FINANCED", "BANK SLIP" };
            var tipoPgamento = new string[] {"INVOICE", "COMMISSION" , "BANK SLIP", "DEVOLUTION", "LETTER_CREDIT" };
            
            if (!bookingDetail.payments.Any())
                throw new Exception($"#Reserva {bookingDetail.id} sem pagamentos.");
            
            // Payments of types INVOICE, COMMISSION, BANK SLIP, DEVOLUTION and LETTER_CREDIT are
            // skipped. All others become card-style rows.
            foreach (var pg in bookingDetail.payments.Where(x => Array.IndexOf(tipoPgamento, x.type) == -1))
            {
                // Picks the integrator lookup key. CREDIT CARD uses the card flag. Any other type
                // uses the integrator if it is set. Failing that, a type listed in formasCartao
                // uses the bank name, and anything else uses an empty string. For example,
                // FINANCED with no integrator uses bank.name.
                Dictionary<string, dynamic> integracao = Integrador.PegarDadoIntegrador(pg.type == "CREDIT CARD" ? pg.cardFlag : pg.integrator != null ? pg.integrator : Array.IndexOf(formasCartao, pg.type) > -1 ? pg.bank.name : "", ServicosPadroes["Cartao"]);
                // The first tuple value is subtracted from the gross amount to give the net value,
                // so 1000 with 30 gives 970. The second and third values become the card fee and
                // advance fee.
                var juros = Juros.BuscarValorJuros(pg, integracao);
                decimal totalLiquido = Convert.ToDecimal(pg.value.amount) - juros.Item1;

                // When the grouping type is "pessoas", the Onasys id is stored as the operator.
                // Otherwise it is stored as the ledger account. The payment insert adds the
                // operator column only when it is positive.
                if (integracao["TipoAgrupamento"] == "pessoas")
                    pagamento.IdOperadora = (int) integracao["Onasys"];
                else
                    pagamento.idContaContabil = (int)integracao["Onasys"];
                
                pagamento.pagamentoId = pg.id;
                pagamento.idAgrupamentoPagamento = (int)integracao["Agrupamento"];
                
                // Zero installments is stored as a single installment.
                pagamento.nNumParcelas = pg.installments == 0 ? 1 : pg.installments;
                pagamento.nTaxaCC = Convert.ToDouble(juros.Item2);
                pagamento.nTaxaAntecip = Convert.ToDouble(juros.Item3);
                pagamento.nValorCartao = pg.value.amount;
                pagamento.nValorCartaoMO = pagamento.nValorCartao;
                pagamento.nValorLiquido = Convert.ToDouble(totalLiquido);
                pagamento.nValorLiquidoMO = pagamento.nValorLiquido;
                pagamento.dsTipo = "C";
                pagamento.dDataEmissao = pg.include;

                // A default DateTime due date means the booking has none, so the first due date
                // falls back to the payment's include date.
                if (pg.due != Convert.ToDateTime("01-01-0001 00:00:00"))
                    pagamento.dPrimeiroVcto = pg.due;
                else if (pg.due == Convert.ToDateTime("01-01-0001 00:00:00"))
                    pagamento.dPrimeiroVcto = pg.include;

                pagamento.nNumeroCartao = pg.number;
                pagamento.dsAutorizacao = pg.authorizationCode;
                pagamento.idMoeda = 1;
                pagamento.nCambio = 0;
                pagamento.tpConta = 1;
                pagamento.dsnome = pg.client.name;
                // Takes the first document and the first phone when present. An empty list gives
                // an empty string.
                pagamento.dscpfcnpj = pg.client.documents.Any() ? pg.client.documents[0].number : "";
                pagamento.dsemail = pg.client.email;
                pagamento.dstelefone = pg.client.telephones.Any() ? pg.client.telephones[0].number : "";
                // Stores only the day of the month of the first due date. For example, a due date
                // on the 15th stores 15.
                pagamento.nDiaVencimentoCC = pagamento.dPrimeiroVcto.Day;
                pagamento.localizador = $"{bookingDetail.id}";
                // The interest field is stored as zero. The amount from BuscarValorJuros only
                // lowers the net value.
                pagamento.juros = 0;
                pagamento.cep = pg.client.address.zipcode;

                // The zip code lookup supplies only the IBGE code, which becomes 0 when the lookup
                // returns null. The address fields come from the booking itself.
                Seguranca.cCEP.OpenCEP cep = ConsultarOpenCEP(pagamento.cep);
                pagamento.endereco = pg.client.address.address;
                pagamento.numero = pg.client.address.number;
                pagamento.complemento = pg.client.address.complement;
                pagamento.bairro = pg.client.address.neighborhood;
                pagamento.cidade = pg.client.address.city.name;
                pagamento.estado = pg.client.address.city.state;
                pagamento.idibge = cep != null ? Convert.ToInt32(cep.ibge) : 0;

                pagamentos.Add(pagamento);
                // A new instance is started after each add so every list entry is a separate
                // object.
                pagamento = new Pagamentos();
            }

            return pagamentos;
        }
    }
}
