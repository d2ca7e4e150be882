/*
 * Imports one sale from a list of Wooba transactions into the emissive sales tables. IntegrarVenda
 * loads the transaction details and reads the FornecedorCiaAerea parameter. It then splits the
 * payments into invoice and credit-card totals and builds the sale header, air items and hotel
 * items. SalvarVenda then writes the header, items and card payment rows through one database
 * transaction, so they are committed or rolled back together. Several static fields (Operadora,
 * CartaoCorporativo, Comissao, Markup, CartaoCCCF, FornecedorCiaAerea) are set here and read by
 * the later steps, so each import must finish before the next one starts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using API.Model;

namespace API.Model
{
    public static partial class IntegracaoWooba
    {
        /// <summary>
        /// Class-level monetary state held in static fields, so the values are shared by every call
        /// in the process rather than kept per sale.
        /// </summary>
        private static MonetaryInfo Over;
        private static MonetaryInfo OverRepasse;
        private static MonetaryInfo AdditionalOver;
        private static MonetaryInfo Tax;
        private static List<Emd> EMDS;
        /// <summary>
        /// Public static status of the integration; being static, it holds whatever the last writer
        /// left in it.
        /// </summary>
        public static HttpStatusCode StatusCodeWooba { get; set; }
        public static string MenssagemWooba { get; set; }
        public static int VendaWooba { get; set; }
        public static List<string> Localizador { get; set; }
        // Synchronized: the per-sale fields are static, so one import runs at a time.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static string IntegrarVenda(Seguranca.cWS API, List<Transaction> Localizadores, Dictionary<string, Seguranca.cIntegrador.Integrador> ServicosPadroes, int idVenda)
        {
            // This instance is replaced inside SepararVendaPorTipoDePagamento, and the one filled
            // there is what reaches SalvarVenda.
            IntegracaoCartoes IntegracaoCartoes = new IntegracaoCartoes();
            cMoeda moeda;
            List<VendaItensEmissivo> _aereo, _hotel;
            Dictionary<string, object> fornecedorAereo = new Dictionary<string, object>();
            List<VendaItensEmissivo> _itensAereos = new List<VendaItensEmissivo>();
            decimal ValorFaturado = 0.00M;
            decimal ValorCartao = 0.00M;
            // Stays 0.00 here and is passed as is to both the air and hotel loaders.
            decimal ntaxaoperacao = 0.00M;
            string Menssagem = "";
            int id = 0;
            List<Flight> dadosVoos = new List<Flight>();
            List<Pagamentos> Pagamentos = new List<Pagamentos>();
            // Comissao and CartaoCorporativo keep their values from the previous import because
            // they are static, so they are cleared before the payment step can set
            // CartaoCorporativo again.
            Comissao = 0.0M;
            CartaoCorporativo = false;

            // Operadora is read later in SalvarVenda to decide whether the seat fee becomes a
            // separate item (only when it equals 1).
            Operadora = API.floperadora;

            moeda = BuscarMoedaPadrao();

            List<DadosDaVenda> DetalhesDaVenda = BuscarDetalhesDaVenda(API, Localizadores);

            // Must run before the item loaders, since it sets the static FornecedorCiaAerea flag
            // from the parameter table.
            BuscarParametrosDaIntegração();

            // CartaoCCCF becomes true only when the credit-card payments add up to more than zero.
            CartaoCCCF = SepararVendaPorTipoDePagamento(DetalhesDaVenda, ref ValorCartao, ref ValorFaturado, ref Pagamentos, ref IntegracaoCartoes);

            // Indexing the dictionary throws KeyNotFoundException when no "Fornecedor" entry is
            // supplied.
            Markup = ServicosPadroes["Fornecedor"].Markup;

            VendasEmissivo venda;

            // When appending to an existing sale, id receives that sale's current item sequence so
            // the new items continue numbering after it; for a new sale it stays 0.
            if (idVenda > 0)
            { using (var vendaItem = new cVendaItensEmissivo()) { id = vendaItem.BuscarSequenciaDeItens(idVenda); } }
            // The sale header is built from the first transaction only, so an empty detail list
            // fails here with an index error.
            venda = CarregarDadosGerais(DetalhesDaVenda[0], ref fornecedorAereo, ServicosPadroes);
            // Both loaders receive Menssagem by reference; whatever it holds after them is what
            // the method returns.
            _aereo = CarregarDadosAereo(API, DetalhesDaVenda, moeda, venda, ntaxaoperacao, ref dadosVoos, ref Menssagem);
            _hotel = CarregarDadosHotel(API, DetalhesDaVenda, moeda, venda, ntaxaoperacao, ref Menssagem);

            // idVenda is passed as SalvarVenda's id and the item sequence as its sequencia; an
            // idVenda of 0 makes SalvarVenda create a new sale number.
            SalvarVenda(venda, _aereo, dadosVoos, _hotel, idVenda, id, Pagamentos, IntegracaoCartoes);

            return Menssagem;
        }
        /// <summary>
        /// Sets FornecedorCiaAerea from the "FornecedorCiaAerea" parameter, defaulting to false
        /// when the parameter row does not exist.
        /// </summary>
        private static void BuscarParametrosDaIntegração()
        {
            using (cParametros resultadoParametro = new cParametros())
            {
                resultadoParametro.addWhere("nmparametro", "FornecedorCiaAerea");
                resultadoParametro.CarregarObj();
                FornecedorCiaAerea = resultadoParametro.temregistro ? Convert.ToBoolean(resultadoParametro.vlparametro) : false;
            }
        }
        /// <summary>
        /// Sums invoice and credit-card payments across all transactions, registers the card
        /// payment through CadastrarPagamento, and returns whether any card amount exists.
        /// </summary>
        private static bool SepararVendaPorTipoDePagamento(List<DadosDaVenda> DetalhesDaVenda, ref decimal ValorCartao, ref decimal ValorFaturado, ref List<Pagamentos> Pagamentos, ref IntegracaoCartoes IntegracaoCartoes)
        {
            IntegracaoCartoes = new IntegracaoCartoes();

            // One transaction without payments aborts the whole import; the message always carries
            // the first transaction's locator and id, whichever transaction lacked payments.
            if (DetalhesDaVenda.Where(x => x.Transaction.Payments == null).Any())
                throw new Exception("Localizador " + DetalhesDaVenda[0].Transaction.Header.Locator + " - Sem pagamento - Transaction " + DetalhesDaVenda[0].Transaction.Header.UniqueId + ".");

            var pagamentoFaturado = DetalhesDaVenda
            .Where(x => x.Transaction?.Payments != null)
            .SelectMany(y => y.Transaction.Payments)
            .Where(z => !string.IsNullOrEmpty(z.PaymentFormDescription) && z.PaymentFormDescription.Equals("Invoice", StringComparison.OrdinalIgnoreCase));

            // Matching on the form description ignores case; for payments Invoice 100, invoice 50
            // and CreditCard 250, ValorFaturado is 150 and ValorCartao is 250.
            ValorFaturado = pagamentoFaturado.Sum(p => p.Amount);

            // Filtrar pagamentos que são do tipo CREDIT CARD
            var _pagamentosCartao = DetalhesDaVenda
            .Where(x => x.Transaction?.Payments != null) // Certifique-se de que Payments não é nulo
            .SelectMany(y => y.Transaction.Payments)
            .Where(z => !string.IsNullOrEmpty(z.PaymentFormDescription) && z.PaymentFormDescription.Equals("CreditCard", StringComparison.OrdinalIgnoreCase))
            .ToList(); // Converter para uma lista
            ValorCartao = _pagamentosCartao.Sum(p => p.Amount);

            // Builds a quoted list for an SQL IN clause: distinct numbers A, B, A give "'A','B',"
            // and then "'A','B'" once the last comma is cut. Embedded single quotes are doubled,
            // and a null number becomes ''.
            string cartoesNumeros = string.Join(",", _pagamentosCartao
                .Select(p => p.CreditCard.CardNumber) // Seleciona o número do cartão
                .Distinct() // Remove os números duplicados
                .Aggregate<string, string>("", (atual, numero) => atual + "'" + (numero ?? "").Replace("'", "''") + "',")); // Monta a string para o IN

            // Remover a última vírgula da string gerada, como no SQL
            cartoesNumeros = cartoesNumeros.Length > 0 ? funcoes.RemoverUltimosCaracteres(cartoesNumeros, 1) : "";
            // The locator stored with the payment is always the first transaction's.
            string localizador = DetalhesDaVenda[0].Transaction.Header.Locator;
            Pagamentos = CadastrarPagamento(_pagamentosCartao, cartoesNumeros, ValorCartao, localizador, ref IntegracaoCartoes);

            return ValorCartao > 0 ? true : false;

        }
        /// <summary>
        /// Returns at most one Pagamentos row. When a card number matches an integrator record, the
        /// row carries the total of all card payments with the first card's data. Otherwise only
        /// integracaoCartoes is filled and the list comes back empty.
        /// </summary>
        private static List<Pagamentos> CadastrarPagamento(List<Payment> _pagamentosCartao, string cartoesNumeros, decimal valorCartaos, string localizador, ref IntegracaoCartoes integracaoCartoes)
        {
            List<Pagamentos> _pagamentos = new List<Pagamentos>();
            decimal nValorCartao = 0.0M;
            // Only the first card payment supplies the card details; with no card payments it is
            // null and no row or card data is produced.
            Payment pagamentosCartao = _pagamentosCartao.Any() ? _pagamentosCartao[0] : null;
            // An empty number list skips the lookup and yields an empty dictionary, which sends
            // control to the else branch.
            Dictionary<string, dynamic> _integrador = BuscarTipoPagamento(cartoesNumeros);

            cJuros juros = new cJuros();
            // Rates are looked up by the card BIN of the first card payment only (none without one).
            juros.BuscarByParametros(pagamentosCartao?.CreditCard.CardBin);

            // A match here means the card belongs to a registered integrator, so the payment is
            // treated as a corporate card.
            if (_integrador.Any())
            {
                Pagamentos pagamento = new Pagamentos();
                // CartaoCorporativo is static; IntegrarVenda sets it back to false at the start of
                // every import.
                CartaoCorporativo = true;
                // Without a rate record nValorLiquido is left untouched; with one, a card total of
                // 1000 and a rate of 2.5 give 1000 * 2.5 / 100 = 25.
                if (juros.temregistro)
                {
                    nValorCartao = valorCartaos * (juros.ntaxaoperacao / 100);
                    pagamento.nValorLiquido = Convert.ToDouble(nValorCartao);                
                }
                pagamento.pagamentoId = pagamentosCartao.Id;
                // Both keys must be present in the integrator result, otherwise the dictionary
                // indexer throws.
                pagamento.idAgrupamentoPagamento = _integrador["Agrupamento"];
                pagamento.IdOperadora = _integrador["Id"];
                pagamento.nNumParcelas = 1;
                // The rates are copied from juros even when no rate record was found.
                pagamento.nTaxaCC = Convert.ToDouble(juros.ntaxaoperacao);
                pagamento.nTaxaAntecip = Convert.ToDouble(juros.ntaxaantecipacao);
                pagamento.nValorCartao = Convert.ToDouble(valorCartaos);
                pagamento.nValorCartaoMO = pagamento.nValorCartao;
                pagamento.nValorLiquidoMO = pagamento.nValorLiquido;
                pagamento.dsTipo = "C";
                pagamento.dDataEmissao = Convert.ToDateTime(pagamentosCartao.Date);
                pagamento.nNumeroCartao = pagamentosCartao.CreditCard.CardNumber;
                pagamento.dsAutorizacao = pagamentosCartao.CreditCard.AuthorizationCode;
                pagamento.idMoeda = 1;
                pagamento.nCambio = 0;
                pagamento.tpConta = pagamentosCartao != null ? 2 : 1;
                pagamento.dsnome = pagamentosCartao.CreditCard.Holder;
                pagamento.dscpfcnpj = "";
                pagamento.dsemail = "";
                pagamento.dstelefone = "";
                // The card due day is the day of month of the payment date, so a payment dated on
                // the 17th gives 17.
                pagamento.nDiaVencimentoCC = pagamento.dDataEmissao.Day;
                pagamento.localizador = localizador;
                pagamento.juros = 0;
                _pagamentos.Add(pagamento);

                pagamento = new Pagamentos();
            }
            else if (pagamentosCartao != null)
            {
                integracaoCartoes.Titular = pagamentosCartao.CreditCard.Holder;
                integracaoCartoes.Bandeira = pagamentosCartao.CreditCard.BrandDescription;
                integracaoCartoes.NumeroCartao = pagamentosCartao.CreditCard.CardNumber;
                integracaoCartoes.Validade = pagamentosCartao.CreditCard.ExpirationDate;
                integracaoCartoes.Emissao = pagamentosCartao.Date;
                integracaoCartoes.Parcelas = pagamentosCartao.CreditCard.Installments;
                // In this branch the value is the first card payment's own amount, not the summed
                // card total.
                integracaoCartoes.Valor = pagamentosCartao.Amount;
                integracaoCartoes.Autorizacao = pagamentosCartao.CreditCard.AuthorizationCode;
                integracaoCartoes.Moeda = pagamentosCartao.CurrencyCode;
                integracaoCartoes.PagamentoId = pagamentosCartao.Id;
            }
            return _pagamentos;
        }
        /// <summary>
        /// Looks up integrator data for the quoted card-number list built by
        /// SepararVendaPorTipoDePagamento.
        /// </summary>
        private static Dictionary<string, object> BuscarTipoPagamento(string cartoesNumeros)
        {
            cIntegrador integrador;
            Dictionary<string, object> pagamento = new Dictionary<string, object>();

            using (integrador = new cIntegrador())
            { if (cartoesNumeros != "") { pagamento = integrador.BuscarDadosIntegradorIN(cartoesNumeros); } }

            return pagamento;
        }
        /// <summary>
        /// Writes the sale inside the transaction opened by cVendasEmissivo: header (only for a new
        /// sale), then air items, hotel items, card payments and locators, and commits only after
        /// all of them succeed.
        /// </summary>
        private static void SalvarVenda(VendasEmissivo venda, List<VendaItensEmissivo> _itensAereo, List<Flight> _dadosVoo, List<VendaItensEmissivo> _itensHotel, int id, int sequencia, List<Pagamentos> Pagamentos, IntegracaoCartoes IntegracaoCartoes)
        {
            cVendasEmissivo vendaBanco = new cVendasEmissivo();
            // The card writer shares the sale's transaction, so its rows are rolled back together
            // with the header and items.
            cCartoesDaVenda vendaCartoes = new cCartoesDaVenda(vendaBanco.trasacao);
            Seguranca.cVendaItensEmissivo dados;

            // A zero id means a new sale: the number comes from the sequence control inside the
            // same transaction, and the header is inserted before any item refers to it.
            if (id == 0)
            {
                id = cSequenciaControle.gerarSeqVenda(vendaBanco.trasacao, vendaBanco.idUsuario);

                try
                {
                    vendaBanco.idVenda = id;
                    vendaBanco.nSistema = venda.nSistema;
                    vendaBanco.nSituacao = venda.nSituacao;
                    vendaBanco.nSituacaoProcessada = null;
                    vendaBanco.NIMPORTADORVENDA = venda.NIMPORTADORVENDA;
                    vendaBanco.dDataEmissao = venda.dDataEmissao;
                    vendaBanco.dDataContabil = venda.dDataContabil;
                    vendaBanco.nPerAntecVenda = venda.nPerAntecVenda;
                    vendaBanco.idUsuario = venda.idUsuario;
                    vendaBanco.idCliente = venda.idCliente;
                    vendaBanco.idEmissor = venda.idEmissor;
                    vendaBanco.idComercial = venda.idComercial;
                    vendaBanco.dsSolicitante = venda.dsSolicitante;
                    vendaBanco.dsObservacoes1 = venda.dsObservacoes1;
                    vendaBanco.idComercial = venda.idComercial;
                    vendaBanco.idEmpresa = venda.idEmpresa;
                    vendaBanco.dsIncluiu = venda.dsIncluiu;
                    vendaBanco.dsSolicitante = venda.dsSolicitante;
                    vendaBanco.nPagoCreditoLoja = venda.nPagoCreditoLoja;
                    // The single due date is computed first because the transfer due date below is
                    // derived from venda.dVencimentoUnico.
                    vendaBanco.dVencimentoUnico = cVendasEmissivo.calculaDataVencimento(vendaBanco.trasacao, venda.idEmpresa, venda.dDataEmissao, 0, venda.idCliente);
                    vendaBanco.dVencimentoRepasse = vendaBanco.calculaVencimentoRepasse(venda.idEmpresa, venda.dDataEmissao, Convert.ToDateTime(venda.dVencimentoUnico), venda.nPagoCreditoLoja);
                    vendaBanco.dsObservacoes1 = vendaBanco.dsSolicitante;
                    vendaBanco.InsertObj();
                    // Clears the header fields after the insert, so the same object can keep
                    // serving the transaction.
                    vendaBanco.camposClean();
                }
                catch (Exception ex)
                {
                    // Rolls back the sale number and header insert; the error text carries the
                    // first air item's locator field.
                    vendaBanco.cancelaTransacao();
                    Utils.OnException("#Inserir Venda - " + ex.Message + " - Localizador: " + _itensAereo[0].DSLOCALIZADORHOTEL, HttpStatusCode.BadRequest, showDev: false);
                }
            }
            dados = new cVendaItensEmissivo(vendaBanco.trasacao);
            cIntegracaoCartoes cartoes = new cIntegracaoCartoes(vendaBanco.trasacao);
            try
            {
                
                // sequencia is passed by reference so each AdicionarItem call can advance the item
                // numbering shared with the next items.
                foreach (VendaItensEmissivo _aereo in _itensAereo)
                {
                    AdicionarItem(dados, _aereo, id, ref sequencia, false, ref vendaCartoes, ref cartoes, IntegracaoCartoes);
                    // Details are written before any seat-fee split, because the split below
                    // overwrites the same item object.
                    AdicionarItemDetalhes(_aereo, id, sequencia, _dadosVoo, ref vendaCartoes);

                    // FAZ O SEPARADOR DA TAXA DE EMBARQUE PARA A CIA AEREA QUE DEVE COBRAR EM BOLETO OU FATURA 07/11/2024
                    if (_aereo.SEATFEE > 0 && Operadora == 1)
                    {
                        // Reuses and changes the item already added, turning it into a fee-only
                        // copy that is inserted again with the separator flag set to true.
                        IniciarCamposValores(_aereo);
                        AdicionarItem(dados, _aereo, id, ref sequencia, true, ref vendaCartoes, ref cartoes, IntegracaoCartoes);
                    }
                }

                foreach (VendaItensEmissivo _itenHotel in _itensHotel)
                {
                    AdicionarHotel(dados, _itenHotel, id, ref sequencia, ref vendaCartoes, ref cartoes);
                }

                // Each Pagamentos becomes one card row; a fresh cCartoesDaVenda follows every
                // insert so no field carries over to the next row.
                foreach (Pagamentos pagamento in Pagamentos)
                {
                    // The grouping and operator columns are only set when positive, so zero values
                    // are not written to those columns.
                    if (pagamento.idAgrupamentoPagamento > 0) { vendaCartoes.addCampo("idAgrupamentoPagamento", pagamento.idAgrupamentoPagamento, true); }
                    if (pagamento.IdOperadora > 0) { vendaCartoes.addCampo("IdOperadora", pagamento.IdOperadora, true); }
                    vendaCartoes.addCampo("pagamentoId", pagamento.pagamentoId, true);
                    vendaCartoes.addCampo("idContaContabil", pagamento.idContaContabil, true);
                    vendaCartoes.addCampo("idMoeda", pagamento.idMoeda, true);
                    vendaCartoes.addCampo("IdVenda", id, true);
                    vendaCartoes.addCampo("dDataEmissao", pagamento.dDataEmissao, true);
                    vendaCartoes.addCampo("dPrimeiroVcto", pagamento.dPrimeiroVcto, true);
                    vendaCartoes.addCampo("dsAutorizacao", pagamento.dsAutorizacao, true);
                    vendaCartoes.addCampo("dscpfcnpj", pagamento.dscpfcnpj, true);
                    vendaCartoes.addCampo("dsemail", pagamento.dsemail, true);
                    vendaCartoes.addCampo("dsnome", pagamento.dsnome, true);
                    vendaCartoes.addCampo("dstelefone", pagamento.dstelefone, true);
                    vendaCartoes.addCampo("dsTipo", pagamento.dsTipo, true);
                    vendaCartoes.addCampo("dtHora", pagamento.dtHora, true);
                    // The exchange rate is written with a comma as its decimal separator, so 5.25
                    // becomes "5,25".
                    vendaCartoes.addCampo("nCambio", string.IsNullOrEmpty(pagamento.nCambio.ToString()) ? "0,00" : pagamento.nCambio.ToString().Replace(".", ","), true);
                    vendaCartoes.addCampo("nDiaVencimentoCC", pagamento.nDiaVencimentoCC, true);
                    vendaCartoes.addCampo("nNumeroCartao", pagamento.nNumeroCartao, true);
                    vendaCartoes.addCampo("nNumParcelas", pagamento.nNumParcelas, true);
                    vendaCartoes.addCampo("nragencia", pagamento.nragencia, true);
                    vendaCartoes.addCampo("nrbanco", pagamento.nrbanco, true);
                    vendaCartoes.addCampo("nTaxaAntecip", Convert.ToDouble(pagamento.nTaxaAntecip), true);
                    vendaCartoes.addCampo("nTaxaCC", Convert.ToDouble(pagamento.nTaxaCC), true);
                    vendaCartoes.addCampo("nValorCartao", Convert.ToDouble(pagamento.nValorCartao), true);
                    vendaCartoes.addCampo("nValorCartaoMO", Convert.ToDouble(pagamento.nValorCartaoMO), true);
                    vendaCartoes.addCampo("nValorLiquido", Convert.ToDouble(pagamento.nValorLiquido), true);
                    vendaCartoes.addCampo("nValorLiquidoMO", Convert.ToDouble(pagamento.nValorLiquidoMO), true);
                    vendaCartoes.addCampo("juros", Convert.ToDouble(pagamento.juros), true);
                    vendaCartoes.addCampo("valorEntrada", Convert.ToDouble(pagamento.ValorEntrada), true);
                    vendaCartoes.addCampo("Operacao", pagamento.Operacao, true);
                    vendaCartoes.addCampo("tpConta", pagamento.tpConta, true);
                    vendaCartoes.addCampo("localizador", pagamento.localizador, true);
                    vendaCartoes.addCampo("contrato", pagamento.contrato, true);
                    vendaCartoes.addCampo("pagamentoId", pagamento.pagamentoId, true);
                    vendaCartoes.addCampo("statusContrato", pagamento.statusContrato, true);
                    vendaCartoes.Insert();
                    vendaCartoes = new cCartoesDaVenda(vendaBanco.trasacao);
                }

                // Receives the fresh card writer created after the last payment insert, still
                // bound to the same transaction.
                SalvarLocalizador(ref vendaCartoes);
                // Commits only after items, payments and locators have all been written.
                vendaBanco.fechaTransacao();
            }
            catch (Exception ex)
            {
                // Any failure while writing items or payments rolls back everything, including a
                // newly inserted header, then logs and reports the error with the first air item's
                // locator.
                vendaBanco.cancelaTransacao();
                Utils.GravarErro("#Inserir venda - Localizador: " + _itensAereo[0].DSLOCALIZADORHOTEL + " - " + ex.Message);
                Utils.OnException("#Inserir venda - Localizador: " + _itensAereo[0].DSLOCALIZADORHOTEL + " - " + ex.Message, HttpStatusCode.BadRequest, showDev: false);
            }

            // Leaves only the seat fee on the item: NTAXAEMBARQUE, NPAGOOUTROS, NTOTALNETCOB and
            // their currency copies become SEATFEE, and all other values become 0. A SEATFEE of 45
            // gives an item with fare 0, boarding tax 45, paid-by-others 45 and net total 45.
            void IniciarCamposValores(VendaItensEmissivo _aereo)
            {
                _aereo.NADICLUCRO = 0;
                _aereo.NADICLUCROMO = 0;
                _aereo.NPEROVER = 0;
                _aereo.NCOMISSAOOVER = 0;
                _aereo.NCOMISSAOOVERMO = 0;
                _aereo.NCOMISSAONORMAL = 0;
                _aereo.NCOMISSAONORMALMO = 0;
                _aereo.NCOMISSAOEMPRESA = 0;
                _aereo.NCOMISSAOEMPRESAMO = 0;
                _aereo.NPERCOMISSAO = 0;
                _aereo.NTARIFA = 0;
                _aereo.NTARIFAMO = 0;
                _aereo.NTARIFANET = 0;
                _aereo.NTARIFANETMO = 0;
                _aereo.NTAXAEMBARQUE = _aereo.SEATFEE;
                _aereo.NTAXAEMBARQUEMO = _aereo.SEATFEE;
                _aereo.NBASECOMISSAO = 0;
                _aereo.NBASECOMISSAOMO = 0;
                _aereo.NBASEREPASSE = 0;
                _aereo.NBASEREPASSEMO = 0;
                _aereo.NPERCOMISSAOREPASSE = 0;
                _aereo.NTOTALNET = 0;
                _aereo.NTOTALNETMO = 0;
                _aereo.NCOMISSAOREPASSE = 0;
                _aereo.NCOMISSAOREPASSEMO = 0;
                _aereo.NCOMISSAONORMALREPASSE = 0;
                _aereo.NCOMISSAONORMALREPASSEMO = 0;
                _aereo.NCOMISSAOREMARCREPASSE = 0;
                _aereo.NCOMISSAOREMARCREPASSEMO = 0;
                _aereo.NADICBONUS = 0;
                _aereo.NADICBONUSMO = 0;
                _aereo.NRAV = 0;
                _aereo.NRAVMO = 0;
                _aereo.NLUCROVENDA = 0;
                _aereo.NLUCROVENDAMO = 0;
                _aereo.NFORMAPAGAMENTO = 0;
                _aereo.NFORMALANCAMENTO = 0;
                _aereo.NTOTALITEM = 0;
                _aereo.NTOTALITEMMO = 0;
                _aereo.NCAMBIOCLIENTE = 0;
                _aereo.NCAMBIOFORNECEDOR = 0;
                _aereo.NPERIRRF = 0;
                _aereo.NPERPROMOTOR = 0;
                _aereo.NCOMISSAOPROMOTORMO = 0;
                _aereo.NCOMISSAOPROMOTOR = 0;
                _aereo.NVALORIRRF = 0;
                _aereo.NVALORIRRFMO = 0;
                _aereo.NVALORDESCONTOMO = 0;
                _aereo.NVALORDESCONTO = 0;
                _aereo.NPERDESCONTO = 0;
                _aereo.NADICEXTRASMO = 0;
                _aereo.NADICEXTRAS = 0;
                _aereo.NADICEXTRASLUCROMO = 0;
                _aereo.NADICEXTRASLUCRO = 0;
                _aereo.NTOTALITEM = 0;
                _aereo.NPAGODIRETOMO = 0;
                _aereo.NPAGODIRETO = 0;
                _aereo.NTOTALITEMMO = 0;
                _aereo.NPAGOOUTROSMO = _aereo.SEATFEE;
                _aereo.NPAGOOUTROS = _aereo.SEATFEE;
                _aereo.NETCLIENTEMO = 0;
                _aereo.NETCLIENTE = 0;
                _aereo.IDMOEDACOB = 0;
                _aereo.NTARIFACOB = 0;
                _aereo.NTARIFANETCOB = 0;
                _aereo.NTAXADU = 0;
                _aereo.NTAXADUMO = 0;
                _aereo.NTAXADUCOB = 0;
                _aereo.NTAXAEMBARQUECOB = 0;
                _aereo.NSEGUROSCOB = 0;
                _aereo.NTOTALNETCOB = _aereo.SEATFEE;
                _aereo.NOUTRASTAXASCOB = 0;
                _aereo.NCOMISSAOOVERCOB = 0;
                _aereo.NCOMISSAONORMALCOB = 0;
                _aereo.NTAXACCCFCOB = 0;
                _aereo.NCOMISSAOEMPRESA = 0;
            }
        }
    }
}
