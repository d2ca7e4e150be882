/*
 * Builds the debit and credit ledger rows for one sale, with cLancamentos mapping the row's
 * columns and incluiLancamentosVendaMes calling incluilancamento once per posting. It first reads
 * switches from cParametros and the unit's account map from cParametrosContabeis, then, only on a
 * full run (iditemalterado 0), posts entries for each payment row of cartoesdavenda plus the
 * sale's anticipation. Next it walks the sale's items, or a single item after deleting that item's
 * earlier entries, and posts supplier, commission, fee, tax and provision entries, with nsistema
 * choosing between two posting schemes. For nsistema 0 it ends with sale-level entries built from
 * totals gathered in the item loop. Every helper shares the caller's SqlTransaction, and scratch
 * values such as nconta, nvalido, soriginal and cancelado are reassigned step by step, so a value
 * not set before a call carries over from the previous posting.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public partial class cLancamentos : cGeradorSql
    {
        /// <summary>
        /// Passes the table name lancamentos to cGeradorSql and attaches no transaction, unlike the
        /// overload below.
        /// </summary>
        public cLancamentos() : base("lancamentos") { }

        /// <summary>
        /// Stores the given transaction and its connection in the inherited trasacao and conexao
        /// fields, so this instance is tied to the caller's transaction. A null transaction is
        /// ignored and the instance keeps whatever the base constructor set up. Every helper
        /// created inside incluiLancamentosVendaMes uses this overload with the same transaction.
        /// </summary>
        public cLancamentos(SqlTransaction ttransacao) : base("lancamentos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// idlancamento is flagged as the primary key through Atributo; the remaining properties
        /// are plain column values of a ledger row, and idescala is the only nullable one, so a row
        /// may carry no scale id.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idlancamento { get; set; }
        public int idvenda { get; set; }
        public int idItem { get; set; }
        public int idunidade { get; set; }
        public int idempresa { get; set; }
        public DateTime dtmovimento { get; set; }
        public DateTime dtCompetencia { get; set; }
        public string dscomplemento { get; set; }
        public decimal vlvalor { get; set; }
        public decimal vlvalormo { get; set; }
        public string dsoperacao { get; set; }
        public string idcontacontabil { get; set; }
        public int idreduzido { get; set; }
        public int idexterno { get; set; }
        public int idmoeda { get; set; }
        public string dssistemagerou { get; set; }
        public string dsoperacaocontas { get; set; }
        public int idusuario { get; set; }
        public int idlancamentodavenda { get; set; }
        public int? idescala { get; set; }

        /// <summary>
        /// idvenda stays text for loader filters and history strings and is parsed into nidvenda
        /// for the hand-built SQL. With iditemalterado 0 the whole sale is posted, payment section
        /// included; a positive id skips the payment section and reposts only that item. idusuario
        /// goes through Convert.ToInt16 at every posting, so it must be numeric and fit the Int16
        /// range or the conversion throws.
        /// </summary>
        public bool incluiLancamentosVendaMes(string idvenda, SqlTransaction transacao, string idusuario, int iditemalterado = 0)
        {
            // Every loader here is bound to the caller's transaction. Most are reused many times
            // in the pattern AllClean, addWhere, Carregar, and the AllClean step matters: without
            // it the previous filter would still apply and the lookup would return the wrong row
            // or none.
            cVendasMes venda = new cVendasMes(transacao);
            cVendaItensEmissivo itensdavenda = new cVendaItensEmissivo(transacao);
            cPessoas pessoas = new cPessoas(transacao);
            cParametrosContabeis pc = new cParametrosContabeis(transacao);
            cLancamentos gv = new cLancamentos(transacao);
            cContaContabeis cc = new cContaContabeis(transacao);
            cUsuario ut = new cUsuario(transacao);
            cAgrupamentoPagamento ap = new cAgrupamentoPagamento(transacao);
            cServicos s = new cServicos(transacao);
            cTipoCategoria tc = new cTipoCategoria(transacao);
            cLancamentos lancamento = new cLancamentos(transacao);
            cParametros param = new cParametros(transacao);
            // par and param are two instances of the same loader: par serves only
            // faturadotabelacv, while param is cleared with AllClean before each later parameter
            // lookup and is also used to run the anticipation query.
            cParametros par = new cParametros(transacao);
            // pcs is a second accounting-parameter loader so that per-item lookups by IDUNIDADE do
            // not disturb pc, which keeps the sale unit's account map for the whole method.
            cParametrosContabeis pcs = new cParametrosContabeis(transacao);
            cAgrupamentoPagamento agrupamento = new cAgrupamentoPagamento(transacao);
            cReembolsoReceptivo rrecep = new cReembolsoReceptivo(transacao);

            long nidvenda;
            // TryParse leaves nidvenda at 0 when idvenda is not a whole number. The concatenated
            // SQL texts below use nidvenda, while the loader filters use the raw string.
            long.TryParse(idvenda, out nidvenda);

            // Each switch below starts from a default that is kept when its parameter row is
            // missing. faturadotabelacv lands in debitoseparadopagoloja: "1" sends the
            // anticipation through the per-query branch and posts the bonus per item instead of
            // once per sale.
            string debitoseparadopagoloja = "0";
            par.addWhere("nmparametro", "faturadotabelacv");
            par.Carregar();
            if (par.temregistro)
            {
                debitoseparadopagoloja = (par.getValor("vlparametro").ToString());
            }

            // solicitarcambio lands in flmoedavenda. "0" makes payments and items post in their
            // own idMoeda and groups the anticipation query by currency; any other value keeps
            // currency "1".
            string flmoedavenda = "1";
            param.addWhere("nmparametro", "solicitarcambio");
            param.Carregar();
            if (param.temregistro)
            {
                flmoedavenda = (param.getValor("vlparametro").ToString());
            }

            // provisionarcontasdespesasdavenda is passed as the last argument of several payable
            // entries. The item loop and the sale-level section replace it with "0" in the cases
            // traced there.
            string provisionarcontasdespesasdavenda = "0";
            param.AllClean();
            param.addWhere("nmparametro", "provisionarcontasdespesasdavenda");
            param.Carregar();
            if (param.temregistro)
            {
                provisionarcontasdespesasdavenda = (param.getValorAsString("vlparametro"));
            }

            // flcontabilibarpessoas defaults to 1. With any other value the entries on supplier,
            // client, guide, driver, emitter category, commercial and bonus-supplier accounts are
            // skipped, while several of their offsetting entries are still posted.
            int flcontabilibarpessoas = 1;
            param.AllClean();
            param.addWhere("nmparametro", "flcontabilibarpessoas");
            param.Carregar();
            if (param.temregistro)
            {
                flcontabilibarpessoas = (param.getValorAsInt("vlparametro"));
            }

            // Two receptive provision rates. Each applies only when above zero and only to items
            // whose reservation date reaches that rate's fixed cutoff; the II rate is checked
            // first and wins when both apply.
            decimal taxarecepprovisionartodas = 0;
            param.AllClean();
            param.addWhere("nmparametro", "nTaxaProvisaoRecepTodas");
            param.Carregar();
            if (param.temregistro)
            {
                taxarecepprovisionartodas = (param.getValorAsDecimal("vlparametro"));
            }

            decimal taxarecepprovisionartodasII = 0;
            param.AllClean();
            param.addWhere("nmparametro", "nTaxaProvisaoRecepTodasII");
            param.Carregar();
            if (param.temregistro)
            {
                taxarecepprovisionartodasII = (param.getValorAsDecimal("vlparametro"));
            }

            // The sale row drives the rest: idCliente selects the client loaded into pessoas,
            // idEmissor the user, idEmpresa the accounting unit. hist is reassigned before each
            // posting group, so this first value is replaced before any entry uses it.
            venda.addWhere("idVenda", idvenda);
            venda.Carregar();
            pessoas.addWhere("idPessoa", venda.getValor("idCliente"));
            pessoas.Carregar();

            ut.addWhere("idusuario", venda.getValor("idEmissor"));
            ut.Carregar();
            string hist = "VENDA Nº " + idvenda + " " + pessoas.getValor("dsRazao");

            string evidencia = "";
            // dsagrupamento keeps the client's name for item histories; the item loop truncates it
            // to 20 characters.
            string dsagrupamento = pessoas.getValor("dsRazao").ToString();
            // Accounting parameters are looked up for the sale's idEmpresa, then for unit "1" as a
            // fallback; if neither exists the method throws, and the message starts with "#".
            pc.AllClean();
            pc.addWhere("IdUnidade", venda.getValor("idEmpresa"));
            pc.Carregar();
            if (!pc.temregistro)
            {
                pc.AllClean();
                pc.addWhere("IdUnidade", "1");
                pc.Carregar();
                if (!pc.temregistro)
                {
                    pc.AllClean();
                    pc.addWhere("IdUnidade", "1");
                    pc.Carregar();
                    throw new Exception(string.Format("#Parâmetros contábeis ausentes para a unidade [{0}]", venda.getValor("idEmpresa")));
                }
            }

            // nsistema selects the posting scheme throughout: 1 runs the branches marked
            // seguridade, 0 enables the sale-level anticipation, difference and totals sections,
            // and several blocks test only nsistema != 1.
            int nsistema = venda.getValorAsInt("nSistema");
            int nCtContaCreditoProvisao = pc.getValorAsInt("nContaCreditoProvisao");
            int nCtContaDebitoProvisao = pc.getValorAsInt("nContaDebitoProvisao");
            // The unit's account ids. These reads go through Convert.ToInt32 or getValorAsInt with
            // no guard, while the optional accounts further down check the column text first and
            // stay 0 when it is empty.
            int ncontadescontovenda = (Convert.ToInt32(pc.getValor("nDescConceVendas")));
            int nCtContaJurosProvisao = (Convert.ToInt32(pc.getValor("nContaJurosProvisao")));
            int nCtContaCreditoProvisaoJuros = (Convert.ToInt32(pc.getValor("ncontaJurosProvisaoCredito")));
            int ncaixa = (Convert.ToInt32(pc.getValor("nCaixa")));
            int ncheques = (Convert.ToInt32(pc.getValor("nCheques")));
            int ncliente = (Convert.ToInt32(pc.getValor("nCliente")));
            int nimpostos = (Convert.ToInt32(pc.getValor("nImpostos")));
            int ncartaocc = (Convert.ToInt32(pc.getValor("nCartaoCC")));
            int ntaxascc = (Convert.ToInt32(pc.getValor("nTaxasCC")));
            int nfornecedor = nfornecedor = (Convert.ToInt32(pc.getValor("nFornece")));
            // For nsistema 1 the supplier account comes from the category row with idtpcategoria 8
            // when that row exists, replacing nFornece; otherwise nFornece stays.
            if (nsistema == 1)
            {//seguridade
                tc.AllClean();
                tc.addWhere("idtpcategoria", 8);
                tc.Carregar();
                if (tc.temregistro)
                {
                    nfornecedor = tc.getValorAsInt("idcontacontabil");
                }
            }

            // The promoter and commercial variables pair with columns as read: conComercial holds
            // nPromotor, conPromotor holds nComPromotor and conComPromotor holds nComComercial.
            // The promoter and commercial postings use these variables, so changing a column here
            // moves entries between accounts.
            int conTaxaServicoEmpresa = (Convert.ToInt32(pc.getValor("nBrindes")));
            int conComercial = (Convert.ToInt32(pc.getValor("nPromotor")));
            int conPromotor = (Convert.ToInt32(pc.getValor("nComPromotor")));
            int conComPromotor = (Convert.ToInt32(pc.getValor("nComComercial")));
            int conEmissor = pc.getValorAsInt("nEmissor");
            int conComEmissor = pc.getValorAsInt("nComEmissor");
            int conEmissorExterno = pc.getValorAsInt("nEmissorExterno");
            int conComEmissorExterno = pc.getValorAsInt("nComEmissorExterno");
            int conBonus = (Convert.ToInt32(pc.getValor("nBonus")));
            int conFornecedorBonus = (Convert.ToInt32(pc.getValor("nForBonus")));
            int conComissaoBonus = (Convert.ToInt32(pc.getValor("nComissaoBonus")));
            int nComRepasse = (Convert.ToInt32(pc.getValor("nComRepasse")));
            int nFornecedorCartao = (Convert.ToInt32(pc.getValor("nCartaoTerc")));
            int nVendasVista = (Convert.ToInt32(pc.getValor("nVendaVista")));
            int nVendasPrazo = (Convert.ToInt32(pc.getValor("nVendaPrazo")));
            int nVendasCC = (Convert.ToInt32(pc.getValor("nVendaCC")));
            int nVendasTax = (Convert.ToInt32(pc.getValor("nVendaTax")));
            int nVendasTar = (Convert.ToInt32(pc.getValor("nVendaTar")));
            int conAdicDespesasEmissor = (Convert.ToInt32(pc.getValor("nAdicDespesaEmissor")));
            // fgerarcontasreceberdinheiro chooses the direct-account payment branch: 0 posts on
            // the payment's own account, any other value posts a client receivable instead.
            // nfornecedorirrf stays text because the IRRF section compares it with empty and "0".
            int fgerarcontasreceberdinheiro = (Convert.ToInt16(pc.getValor("dsGerarContasPagoDinheiro")));
            string nfornecedorirrf = pc.getValor("nForIRRF").ToString();
            int difcambio = 0;
            int ncontaoutrosadicionais = 0;
            int conAdicDespesasGeral = 0;
            // Optional accounts: each stays 0 when its column text is empty, so entries that use
            // difcambio, ncontaoutrosadicionais, conAdicDespesasGeral, nContaIVA or nContaIss then
            // go to account 0.
            if (!string.IsNullOrEmpty(pc.getValor("nDifCambiodaVenda").ToString()))
            {
                difcambio = (Convert.ToInt32(pc.getValor("nDifCambiodaVenda")));
            }
            if (!string.IsNullOrEmpty(pc.getValor("nContaOutrosAdic").ToString()))
            {
                ncontaoutrosadicionais = (Convert.ToInt32(pc.getValor("nContaOutrosAdic")));
            }

            if (!string.IsNullOrEmpty(pc.getValor("nAdicDespesaGeral").ToString()))
            {
                conAdicDespesasGeral = (Convert.ToInt32(pc.getValor("nAdicDespesaGeral")));
            }
            int nContaIVA = 0;
            int nContaIss = 0;
            if (!string.IsNullOrEmpty(pc.getValor("nContaIva").ToString()))
            {
                nContaIVA = (Convert.ToInt32(pc.getValor("nContaIva")));
            }
            if (!string.IsNullOrEmpty(pc.getValor("nContaIss").ToString()))
            {
                nContaIss = (Convert.ToInt32(pc.getValor("nContaIss")));
            }


            if (!string.IsNullOrEmpty(pc.getValor("nDespesaEstac").ToString()))
            {
                int ncontaestacionamento = (Convert.ToInt32(pc.getValor("nDespesaEstac")));
            }
            if (!string.IsNullOrEmpty(pc.getValor("nDespesaGuia").ToString()))
            {
                int ncontaguia = (Convert.ToInt32(pc.getValor("nDespesaGuia")));
            }
            // nreceptivo is the person id used for EXTRA reimbursement payments posted on accounts
            // whose flexterno is "1".
            int nreceptivo = pc.getValorAsInt("nreembolsoRecep");

            // Scratch state for each incluilancamento call: nconta is the account id and
            // dscodcontabil its code, nvalido the amount, nvalidomoeda the foreign amount,
            // soriginal the side "D" or "C", and cancelado receives "0" or a person id such as
            // idCliente or IDFORNECEDOR. They are shared by every section.
            int nconta = 0;
            decimal nvalido = 0;
            string dscodcontabil = "";
            decimal nvalidomoeda = 0;
            string scambio = "";
            decimal nvalidooriginal = 0;
            string soriginal = "";

            string cancelado = "";
            string flexterno = "";

            // dscodcontabilcliente caches the client account's code once; the RECEBERFATURADO item
            // entries use it without another lookup.
            cc.AllClean();
            cc.WhereClean();
            cc.addWhere("idcontacontabil", ncliente);
            cc.Carregar();
            string dscodcontabilcliente = Convert.ToString(cc.getValor("dscodcontabil"));

            // flexterno takes the client's tpimposto here, before pessoas is reloaded with each
            // item's supplier; the IRRF section checks it for "IVA".
            flexterno = pessoas.getValor("tpimposto").ToString();

            string idPacote = venda.getValor("IdPacote").ToString();

            string smoeda = "1";
            // ntotalrecebido gathers what the client has paid: payment rows in the first section
            // and NPAGODIRETO per item. The nsistema 0 receivable is item totals minus this
            // amount, so a single-item run, which skips the payment section, counts only that
            // item's direct payment.
            decimal ntotalrecebido = 0;

            string ddataemissao = "";
            string ddatacont = "";
            // Dates are kept as text and passed on as text; payment rows and items overwrite them
            // before their own postings.
            ddataemissao = venda.getValor("dDataEmissao").ToString();
            ddatacont = venda.getValor("dDataContabil").ToString();
            decimal nvalordiferenca = 0;

            // Payment section, run only when the whole sale is posted.
            if (iditemalterado == 0)
            {
                hist = "VENDA Nº " + idvenda + " " + venda.getValor("nNotaFiscal");

                decimal nValorAntecipacao = 0;

                // Example: nPagoCreditoLoja 1000 minus nValorRepasse 200, times nPerAntecVenda 2
                // over 100, gives 16. nValorAntecipacao and nvalordiferenca are set only here, so
                // they stay 0 for nsistema 1 and for single-item runs.
                if (nsistema == 0)
                {
                    nValorAntecipacao = (Convert.ToDecimal(venda.getValor("nPagoCreditoLoja")) - Convert.ToDecimal(venda.getValor("nValorRepasse"))) * (Convert.ToDecimal(venda.getValor("nPerAntecVenda"))) / 100;
                    nvalordiferenca = venda.getValorAsDecimal("DiferencaVenda");
                }

                string dsrazaoresumida = "";
                string siglacategoria = "";

                cCartoesDaVenda c = new cCartoesDaVenda(transacao);

                cTipoCategoria tipoCategoria = new cTipoCategoria(transacao);

                // Payment rows with their grouping name; the left join keeps payments without a
                // grouping, whose dsAgrupamento is then empty.
                string query = "select c.*, ap.dsAgrupamento from cartoesdavenda c left outer join agrupamentopagamento ap on ap.idagrupamentopagamento = c.idagrupamentopagamento where c.idvenda = " + nidvenda + " ";
                DataTable dt = c.executaQuerySql(query, false);
                smoeda = "1";

                // For each payment row the code updates received and dates, posts one of three
                // patterns chosen by which of idcontareembolsos, IdOperadora and idContaContabil
                // are filled, then adds anticipation, card-fee and interest entries. Rows that
                // match none of the three keep siglacategoria and dsrazaoresumida from the
                // previous row.
                foreach (DataRow cartaoDaVenda in dt.Rows)
                {
                    ddataemissao = cartaoDaVenda["dDataEmissao"].ToString();
                    if (nsistema == 1)
                    {//seguridade
                        ddatacont = cartaoDaVenda["dDataEmissao"].ToString();
                    }

                    // tpConta 1 adds the card value to received, 2 and 3 subtract it, and other
                    // values leave it. Interest above 1 is subtracted as well; example: tpConta 1
                    // for 500 with juros 20 adds 480.
                    if (cartaoDaVenda["tpConta"].ToString() == "3")
                    {
                        ntotalrecebido = ntotalrecebido - Convert.ToDecimal(cartaoDaVenda["nValorCartao"]);
                    }
                    else if (cartaoDaVenda["tpConta"].ToString() == "1")
                    {
                        ntotalrecebido = ntotalrecebido + Convert.ToDecimal(cartaoDaVenda["nValorCartao"]);
                    }
                    else if (cartaoDaVenda["tpConta"].ToString() == "2")
                    {
                        ntotalrecebido = ntotalrecebido - Convert.ToDecimal(cartaoDaVenda["nValorCartao"]);
                    }
                    if (Convert.ToDecimal(cartaoDaVenda["juros"]) > 1)
                    {
                        ntotalrecebido = ntotalrecebido - Convert.ToDecimal(cartaoDaVenda["juros"]);
                    }

                    // Only when currency tracking is on does the payment's idMoeda replace "1";
                    // the last row's currency then stays in smoeda for the following postings.
                    if (flmoedavenda == "0")
                    {
                        smoeda = cartaoDaVenda["idMoeda"].ToString();
                    }
                    decimal nvalocarantecipado = 0;

                    // Default side for this row: C for tpConta 2 or 3, D otherwise. Later steps
                    // overwrite soriginal, so each posting sets its own side.
                    if (cartaoDaVenda["tpConta"].ToString() == "2" || cartaoDaVenda["tpConta"].ToString() == "3")
                    {//cartao a debito
                        soriginal = "C";
                    }
                    else
                    {
                        soriginal = "D";
                    }
                    // The foreign amount is reset per row so branches that don't set it post 0
                    // instead of the previous row's value.
                    nvalidomoeda = 0;
                    // Reimbursement branch: a reimbursement account other than "0", no operator
                    // and a direct account. It posts a debit and a credit on the payment's
                    // account, then a debit on the client account.
                    if (!string.IsNullOrEmpty(cartaoDaVenda["idcontareembolsos"].ToString()) && string.IsNullOrEmpty(cartaoDaVenda["IdOperadora"].ToString()) && !string.IsNullOrEmpty(cartaoDaVenda["idContaContabil"].ToString()) && cartaoDaVenda["idcontareembolsos"].ToString() != "0")
                    {
                        cancelado = "0";
                        dsrazaoresumida = "";
                        siglacategoria = "";
                        evidencia = cartaoDaVenda["dsnome"].ToString() + " AUT: " + cartaoDaVenda["dsautorizacao"].ToString();
                        string dsagrupamentoreceptivo = cartaoDaVenda["dsAgrupamento"].ToString();

                        cancelado = "0";
                        ncartaocc = Convert.ToInt32(cartaoDaVenda["idContaContabil"].ToString());
                        nconta = ncartaocc;

                        string tipoReembolso = "";
                        // Only nsistema 1 looks up the reimbursement's tipovenda; for nsistema 0
                        // tipoReembolso stays empty and the client form of history and
                        // counterparty is used.
                        if (nsistema == 1)
                        {
                            //Encontrar o codigo do reembolso nos parametros contabeis financeiros
                            rrecep.AllClean();
                            rrecep.addWhere("idconta", cartaoDaVenda["idcontareembolsos"].ToString());
                            rrecep.Carregar();
                            tipoReembolso = rrecep.getValorAsString("tipovenda").ToString();
                        }
                        // EXTRA reimbursements carry the payer's dsnome in the history; all others
                        // carry the client's name, both followed by the grouping name.
                        if (tipoReembolso == "EXTRA")
                        {
                            hist = "VENDA Nº " + idvenda + " " + cartaoDaVenda["dsnome"] + "," + dsagrupamentoreceptivo;
                        }
                        else
                        {
                            hist = "VENDA Nº " + idvenda + " " + pessoas.getValorAsString("dsRazao") + "," + dsagrupamentoreceptivo;
                        }
                        //Parte1

                        cc.AllClean();
                        cc.addWhere("idcontacontabil", ncartaocc);
                        cc.Carregar();
                        dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                        // On accounts whose flexterno is "1" the person id is attached: nreceptivo
                        // for EXTRA, otherwise the sale's client; other accounts get "0".
                        if (cc.getValorAsString("flexterno") == "1")
                        {
                            if (tipoReembolso == "EXTRA")
                            {
                                cancelado = nreceptivo.ToString();
                            }
                            else
                            {
                                cancelado = venda.getValor("idCliente").ToString();
                            }
                        }
                        string dsconta = "";
                        dsconta = cc.getValor("nmcontacontabil").ToString();
                        if (dsconta.Length > 30)
                        {
                            dsconta = dsconta.Substring(0, 20);
                        }

                        // The card value, its foreign amount and nCambio are passed as they are
                        // stored on the payment row, with no conversion.
                        nvalido = Convert.ToDecimal(cartaoDaVenda["nValorCartao"]);
                        nvalidomoeda = Convert.ToDecimal(cartaoDaVenda["nValorCartaoMO"]);
                        nvalidooriginal = Convert.ToDecimal(cartaoDaVenda["nCambio"]);

                        ddataemissao = cartaoDaVenda["dDataEmissao"].ToString();
                        if (nsistema == 1)
                        {//seguridade
                            ddatacont = cartaoDaVenda["dDataEmissao"].ToString();
                        }

                        // Debit and credit use the same account, amount and person, so they offset
                        // on that account; the client account receives the remaining debit in
                        // Parte 2 below.
                        incluilancamento(venda, smoeda, "D", hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), nvalidooriginal.ToString(), Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, dsagrupamentoreceptivo, "", @ncliente.ToString(), cartaoDaVenda["idLancamento"].ToString(), "0");
                        incluilancamento(venda, smoeda, "C", hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), nvalidooriginal.ToString(), Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, dsagrupamentoreceptivo, "", @ncliente.ToString(), cartaoDaVenda["idLancamento"].ToString(), "0");

                        //Parte 2
                        cancelado = "0";
                        // Parte 2 repeats the person rule on the client account and posts only a
                        // debit, with the same amounts as Parte 1.
                        nconta = ncliente;
                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nconta);
                        cc.Carregar();
                        dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                        if (cc.getValorAsString("flexterno") == "1")
                        {
                            if (tipoReembolso == "EXTRA")
                            {
                                cancelado = nreceptivo.ToString();
                            }
                            else
                            {
                                cancelado = venda.getValor("idCliente").ToString();
                            }
                        }

                        dsconta = "";
                        dsconta = cc.getValor("nmcontacontabil").ToString();
                        if (dsconta.Length > 30)
                        {
                            dsconta = dsconta.Substring(0, 20);
                        }
                        incluilancamento(venda, smoeda, "D", hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), nvalidooriginal.ToString(), Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, dsagrupamentoreceptivo, "", @ncliente.ToString(), cartaoDaVenda["idLancamento"].ToString(), "0");
                    }
                    else if (string.IsNullOrEmpty(cartaoDaVenda["IdOperadora"].ToString()) && !string.IsNullOrEmpty(cartaoDaVenda["idContaContabil"].ToString()))
                    {
                        cancelado = "0";
                        dsrazaoresumida = "";
                        siglacategoria = "";

                        ncartaocc = Convert.ToInt32(cartaoDaVenda["idContaContabil"].ToString());
                        nconta = ncartaocc;
                        hist = "VENDA Nº " + idvenda + " " + cartaoDaVenda["dsnome"] + ", ENTRADA";
                        // tpConta 3 switches the code lookup to the client account and changes
                        // history and person to the overpayment form.
                        if (cartaoDaVenda["tpConta"].ToString() == "3")
                        {//recebimento a maior
                            ncartaocc = ncliente;
                            hist = "VENDA Nº " + idvenda + " " + cartaoDaVenda["dsnome"] + ", PAGTO MAIOR";
                            cancelado = venda.getValor("idCliente").ToString();
                        }

                        cc.AllClean();
                        cc.addWhere("idcontacontabil", ncartaocc);
                        cc.Carregar();
                        dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                        if (cc.getValorAsString("flexterno") == "1")
                        {
                            cancelado = venda.getValor("idCliente").ToString();
                        }
                        string dsconta = "";
                        dsconta = cc.getValor("nmcontacontabil").ToString();
                        if (dsconta.Length > 30)
                        {
                            dsconta = dsconta.Substring(0, 20);
                        }
                        // This branch posts the net value, unlike the reimbursement branch, which
                        // posts the gross card value.
                        nvalido = Convert.ToDecimal(cartaoDaVenda["nValorLiquido"]);
                        nvalidomoeda = Convert.ToDecimal(cartaoDaVenda["nValorLiquidoMO"]);
                        nvalidooriginal = Convert.ToDecimal(cartaoDaVenda["nCambio"]);

                        ddataemissao = cartaoDaVenda["dDataEmissao"].ToString();
                        if (nsistema == 1)
                        {//seguridade
                            ddatacont = cartaoDaVenda["dDataEmissao"].ToString();
                        }

                        // With fgerarcontasreceberdinheiro 0 the entry uses the row's default side
                        // and its account.
                        if (fgerarcontasreceberdinheiro == 0)
                        {
                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), nvalidooriginal.ToString(), Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATENTRADAS", "", ncliente.ToString(), cartaoDaVenda["idLancamento"].ToString(), "0");
                        }
                        else if (flcontabilibarpessoas == 1)
                        {
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", ncliente);
                            cc.Carregar();
                            cancelado = venda.getValor("idCliente").ToString();
                            incluilancamento(venda, smoeda, "D", hist, evidencia, nvalido.ToString(), cc.getValor("dscodcontabil").ToString(), ncliente.ToString(), cancelado, "0", "0", Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATENTRADAS", "", nfornecedor.ToString(), cartaoDaVenda["idLancamento"].ToString(), "0");
                        }
                    }
                    else if (!string.IsNullOrEmpty(cartaoDaVenda["IdOperadora"].ToString()) && string.IsNullOrEmpty(cartaoDaVenda["idContaContabil"].ToString()) && flcontabilibarpessoas == 1)
                    {//paga no contas a pagar
                        ap.camposClean();
                        ap.WhereClean();
                        ap.AllClean();
                        ap.addWhere("idAgrupamentoPagamento", cartaoDaVenda["idAgrupamentoPagamento"]);
                        ap.Carregar();

                        siglacategoria = ap.getValor("tpCategoria").ToString();
                        if (siglacategoria == "") { siglacategoria = "CLI"; }
                        tipoCategoria.AllClean();
                        tipoCategoria.addWhere("siglatpcategoria", siglacategoria);
                        tipoCategoria.Carregar();

                        // Convert.ToInt32 on the category's account text means a category with no
                        // row or an empty account throws here.
                        ncartaocc = Convert.ToInt32(tipoCategoria.getValor("idcontacontabil").ToString());

                        cc.AllClean();
                        cc.addWhere("idcontacontabil", ncartaocc);
                        cc.Carregar();
                        nconta = ncartaocc;
                        dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                        // The operator's id is the person on this entry, so the payable or
                        // receivable is tied to the card operator.
                        cancelado = cartaoDaVenda["IdOperadora"].ToString();

                        // pessoas still holds the client at this point; the name is cut to 30
                        // characters and later goes into the anticipation and fee history.
                        dsrazaoresumida = Convert.ToString(pessoas.getValor("dsRazao"));
                        if (dsrazaoresumida.Length > 30)
                        {
                            dsrazaoresumida = dsrazaoresumida.Substring(0, 30);
                        }
                        hist = "VENDA Nº " + idvenda + " " + cartaoDaVenda["dsAutorizacao"] + " " + cartaoDaVenda["dscpfcnpj"];
                        nvalido = Convert.ToDecimal(cartaoDaVenda["nValorLiquido"]);

                        // tpConta 1 is tagged as a card receivable, every other tpConta as a card
                        // payable.
                        string tpcatencia = "";
                        if (cartaoDaVenda["tpConta"].ToString() == "1")
                        {
                            tpcatencia = "FATCARTAO";
                        }
                        else
                        {
                            tpcatencia = "FATCARTAOPAGAR";
                        }

                        incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, tpcatencia, "", nfornecedor.ToString(), cartaoDaVenda["idLancamento"].ToString(), "0");
                    }

                    // Interest counts here only when above 1 and the sale was emitted on or after
                    // a fixed cutoff date; otherwise nvaloremissao stays 0 and the full net value
                    // enters the anticipation.
                    DateTime dpracacc = Convert.ToDateTime("2023-03-21");
                    //se tiver juros > 0 vão para juros
                    decimal nvaloremissao = 0;
                    if (!string.IsNullOrEmpty(cartaoDaVenda["juros"].ToString()) && Convert.ToDecimal(cartaoDaVenda["juros"]) > 1 && Convert.ToDateTime(venda.getValor("dDataEmissao")) >= dpracacc)
                    {
                        nvaloremissao = Convert.ToDecimal(cartaoDaVenda["juros"]);
                    }

                    //Calcular a Antecipacao pois no sistema está ao contrário
                    nvalocarantecipado = (Convert.ToDecimal(cartaoDaVenda["nValorLiquido"]) - nvaloremissao) * Convert.ToDecimal(cartaoDaVenda["nTaxaAntecip"]) / 100;

                    hist = "VENDA Nº " + idvenda + " " + dsrazaoresumida + " " + cartaoDaVenda["dsAutorizacao"];
                    //Antecipacãopara Fornecedor
                    cParametrosContabeisFinanceiro pcf;
                    // Financial accounting parameters are looked up by the sale's company and the
                    // row's operator. The using block disposes pcf, and the reads below rely on
                    // the values it already loaded.
                    using (pcf = new cParametrosContabeisFinanceiro())
                    {
                        pcf.addWhere("idempresa", venda.getValor("idEmpresa"));
                        pcf.addWhere("idpessoa", cartaoDaVenda["IdOperadora"]);
                        pcf.Carregar();
                    }
                    // Category "CLI" and operator-less rows need no financial parameters; any
                    // other operator row without them throws with the operator's name, ending the
                    // whole posting.
                    if (siglacategoria == "") { siglacategoria = "CLI"; }
                    if (!pcf.temregistro && cartaoDaVenda["IdOperadora"].ToString() != "" && siglacategoria != "CLI")
                    {//financeiro
                        cPessoas pessoasfor;
                        using (pessoasfor = new cPessoas())
                        {
                            pessoasfor.addWhere("idpessoa", cartaoDaVenda["IdOperadora"]);
                            pessoasfor.Carregar();
                        }
                        throw new Exception("#Não tem cadastros contabeis financeiros para o pagamento " + pessoasfor.getValorAsString("dsrazao") + ".");
                    }
                    // Anticipation pair, skipped for nsistema 1: debit on the operator's
                    // nContaDebitoProvisao, or on the unit's interest-provision account when that
                    // is blank, then credit on the operator's nContaCreditoProvisao, or the unit's
                    // credit interest account.
                    if (nvalocarantecipado != 0 && nsistema != 1)
                    {
                        string contavalcant = pcf.getValor("nContaDebitoProvisao").ToString();
                        if (string.IsNullOrEmpty(pcf.getValor("nContaDebitoProvisao").ToString()))
                        {
                            nconta = nCtContaJurosProvisao;
                        }
                        else
                        {
                            nconta = Convert.ToInt32(contavalcant);
                        }

                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nconta);
                        cc.Carregar();

                        nvalido = nvalocarantecipado;
                        soriginal = "D";
                        dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                        nvalidomoeda = 0;
                        cancelado = "0";

                        incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATANTECCC", "", null, "", "0");

                        contavalcant = pcf.getValor("nContaCreditoProvisao").ToString();
                        if (string.IsNullOrEmpty(pcf.getValor("nContaCreditoProvisao").ToString()))
                        {
                            nconta = nCtContaCreditoProvisaoJuros;
                        }
                        else
                        {
                            nconta = Convert.ToInt32(contavalcant);
                        }


                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nconta);
                        cc.Carregar();

                        nvalido = nvalocarantecipado;
                        soriginal = "C";
                        dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                        nvalidomoeda = 0;

                        incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATANTECCC", "", null, "", "0");
                    }

                    // Example: card value 1000 with nTaxaCC 2.5 gives a fee of 25.
                    decimal ntaxacc = Convert.ToDecimal(cartaoDaVenda["nValorCartao"]) * (Convert.ToDecimal(cartaoDaVenda["nTaxaCC"]) / 100);
                    if (ntaxacc != 0)
                    {
                        // The fee's first side is posted only outside nsistema 1 and for non-CLI
                        // categories: the operator's nContaDebitoJuros when above 0, otherwise the
                        // unit's nTaxasCC. tpConta 2 flips it to credit.
                        if (nsistema != 1 && siglacategoria != "CLI")
                        {
                            nconta = Convert.ToInt32(pcf.getValor("nContaDebitoJuros"));
                            if (nconta > 0)
                            {
                                //Para Valor
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();

                                nvalido = ntaxacc;
                                if (cartaoDaVenda["tpConta"].ToString() == "2")
                                {
                                    soriginal = "C";
                                }
                                else
                                {
                                    soriginal = "D";
                                }

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                cancelado = "0";

                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATTAXACC", "", null, "", "0");
                            }
                            else
                            {
                                //Para Valor
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", ntaxascc);
                                cc.Carregar();

                                nvalido = ntaxacc;
                                if (cartaoDaVenda["tpConta"].ToString() == "2")
                                {
                                    soriginal = "C";
                                }
                                else
                                {
                                    soriginal = "D";
                                }

                                nconta = ntaxascc;
                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                scambio = "";
                                cancelado = "0";

                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATTAXACC", "", null, "", "0");
                            }
                        }
                        // Opposite side of the fee on the operator's nContaCreditoJuros; when that
                        // account is 0 or less, no counter entry is posted.
                        if (siglacategoria != "CLI")
                        {//distribuidor
                            nconta = Convert.ToInt32(pcf.getValor("nContaCreditoJuros"));
                            if (nconta > 0)
                            {
                                //Para Valor
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();

                                nvalido = ntaxacc;
                                if (cartaoDaVenda["tpConta"].ToString() == "2")
                                {
                                    soriginal = "D";
                                }
                                else
                                {
                                    soriginal = "C";
                                }
                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATTAXACC", "", null, "", "0");
                            }
                        }
                    }

                    // Any nonzero interest is credited to the operator's nContaCreditoProvisao
                    // with tag JUROSFINANCIMANENTO.
                    if (!string.IsNullOrEmpty(cartaoDaVenda["juros"].ToString()) && Convert.ToDecimal(cartaoDaVenda["juros"]) != 0)
                    {
                        nconta = Convert.ToInt32(pcf.getValorAsInt("nContaCreditoProvisao"));

                        //Para Valor
                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nconta);
                        cc.Carregar();

                        nvalido = Convert.ToDecimal(cartaoDaVenda["juros"]);

                        dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                        nvalidomoeda = 0;
                        scambio = "";
                        cancelado = "0";
                        soriginal = "C";

                        incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "JUROSFINANCIMANENTO", null, null, "", "0");
                        // Interest at or below 1 also gets a debit on the same account and amount,
                        // so the two entries offset.
                        if (Convert.ToDecimal(cartaoDaVenda["juros"]) <= 1)
                        {
                            soriginal = "D";
                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "JUROSFINANCIMANENTO", null, null, "", "0");
                        }
                    }
                }

                // Sale-level anticipation from a query: used when currency tracking is on or
                // faturadotabelacv is "1".
                if (Convert.ToDecimal(venda.getValor("nPerAntecVenda")) > 0)
                {
                    if (flmoedavenda == "0" || debitoseparadopagoloja == "1")
                    {
                        //Calcular Antecipado Faturado
                        string querymoedaantecipcao = "";
                        // Per-currency form: billed net per idMoeda minus that currency's repass,
                        // from groupings with no tpCategoria.
                        if (flmoedavenda == "0")
                        {
                            querymoedaantecipcao = @"select idmoeda,sum(nvalorliquido) as ValorFaturado,
                    (select sum(ncomissaorepassemo * nquantidade) from vendaitens i
                    where i.idvenda = " + nidvenda + @" and i.idmoeda = c.idmoeda) as ValorRepasse
                    from cartoesdavenda c
                    join agrupamentopagamento ap on ap.idAgrupamentoPagamento = c.idAgrupamentoPagamento
                    and ap.tpCategoria is null 
                    where idvenda = " + nidvenda + " group by idmoeda";
                        }
                        else
                        {
                            // Single-currency form, always currency 1; having count(*) > 0 makes
                            // the aggregate return no row when no payment matches, so nothing is
                            // posted.
                            querymoedaantecipcao = @"select 1 idmoeda,sum(nvalorliquido) as ValorFaturado,
                    (select sum(ncomissaorepassemo * nquantidade) from vendaitens i
                    where i.idvenda = " + nidvenda + @") as ValorRepasse
                    from cartoesdavenda c
                    join agrupamentopagamento ap on ap.idAgrupamentoPagamento = c.idAgrupamentoPagamento
                    and ap.tpCategoria is null 
                    where idvenda = " + nidvenda + " having count(*) > 0";
                        }

                        DataTable dtmoedasantecip = new DataTable();
                        dtmoedasantecip = param.executaQuerySql(querymoedaantecipcao, false);

                        hist = "VENDA Nº " + idvenda + pessoas.getValor("dsRazao") + " " + venda.getValor("nNotaFiscal");
                        foreach (DataRow moedaAntecipada in dtmoedasantecip.Rows)
                        {
                            ddataemissao = venda.getValor("dDataEmissao").ToString();
                            ddatacont = venda.getValor("dDataContabil").ToString();

                            // Example: billed 2000 minus repass 300, times nPerAntecVenda 1.5 over
                            // 100, gives 25.50, posted as a debit on the interest-provision
                            // account and a credit on the credit interest account.
                            nvalido = (Convert.ToDecimal(moedaAntecipada["ValorFaturado"]) - Convert.ToDecimal(moedaAntecipada["ValorRepasse"])) * (Convert.ToDecimal(venda.getValor("nPerAntecVenda"))) / 100;

                            cc.AllClean();
                            cc.WhereClean();
                            cc.addWhere("idcontacontabil", nCtContaJurosProvisao);
                            cc.Carregar();
                            soriginal = "D";

                            nconta = nCtContaJurosProvisao;
                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;
                            cancelado = "0";

                            incluilancamento(venda, moedaAntecipada["idmoeda"].ToString(), soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATANTECFATURADO", "", null, "", "0");

                            cc.AllClean();
                            cc.WhereClean();
                            cc.addWhere("idcontacontabil", nCtContaCreditoProvisaoJuros);
                            cc.Carregar();
                            soriginal = "C";

                            nconta = nCtContaCreditoProvisaoJuros;
                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;
                            incluilancamento(venda, moedaAntecipada["idmoeda"].ToString(), soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATANTECFATURADO", "", null, "", "0");
                        }
                    }
                }
                //Calcular ValorRepasse
                if (nValorAntecipacao > 0 && flmoedavenda != "0" && debitoseparadopagoloja != "1")
                {
                    // Runs only when neither query form above applied, so the two anticipation
                    // blocks never both post. It uses the nValorAntecipacao computed from sale
                    // totals and posts in currency "1".
                    hist = "VENDA Nº " + idvenda + pessoas.getValor("dsRazao") + " " + venda.getValor("nNotaFiscal");

                    ddataemissao = venda.getValor("dDataEmissao").ToString();
                    ddatacont = venda.getValor("dDataContabil").ToString();

                    cc.AllClean();
                    cc.WhereClean();
                    cc.addWhere("idcontacontabil", nCtContaJurosProvisao);
                    cc.Carregar();
                    nvalido = nValorAntecipacao;
                    soriginal = "D";

                    nconta = nCtContaJurosProvisao;
                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                    nvalidomoeda = 0;
                    cancelado = "0";

                    incluilancamento(venda, "1", soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATANTECFATURADO", "", null, "", "0");

                    cc.AllClean();
                    cc.WhereClean();
                    cc.addWhere("idcontacontabil", nCtContaCreditoProvisaoJuros);
                    cc.Carregar();
                    nvalido = nValorAntecipacao;
                    soriginal = "C";
                    nconta = nCtContaCreditoProvisaoJuros;
                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                    nvalidomoeda = 0;
                    incluilancamento(venda, "1", soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, 0, 0, "FATANTECFATURADO", "", null, "", "0");
                }
            }
            // Sale-level totals gathered over the items and used after the loop by the nsistema 0
            // section.
            decimal ntotaldesconto = 0;
            decimal totalcomissaorepasse = 0;
            decimal ntotalnetsumsum = 0;
            decimal totalcomissaorepassereceptivo = 0;

            DataTable itensDaVenda = new DataTable();

            // A single-item run first deletes that item's existing entries through
            // deletaLancamento, so reposting does not duplicate them.
            if (iditemalterado > 0)
            {
                lancamento.deletaLancamento(idvenda, false, iditemalterado);
            }

            smoeda = "1";

            // Per-item values; each is reassigned from the current item before use.
            decimal ntaxaembarque = 0;
            decimal nseguros = 0;
            decimal noutrastaxas = 0;
            decimal nvalordesconto = 0;
            decimal npagodireto = 0;
            decimal ncomissao = 0;
            decimal ncomissaorepasse = 0;
            decimal diferenca = 0;
            decimal adicionallucro = 0;
            decimal adicionaldespesa = 0;
            decimal adicionalbrindes = 0;
            decimal ncomissaopromotor = 0;
            decimal ncomissaocomercial = 0;
            decimal adicionalbonus = 0;
            decimal ntaxadu = 0;
            decimal nvalorirrf = 0;
            decimal nvalIof = 0;
            decimal nvalorrav = 0;
            decimal ncomissaoemissor = 0;
            decimal nvalordescontado = 0;
            decimal ntotalnetitem = 0;
            decimal nvalorauxextrasdoitens = 0;
            decimal nvalorfaturado = 0;
            decimal nvappagarguia = 0;
            decimal nvalorauxestacr = 0;
            decimal nvappagarestacionamento = 0;
            decimal totalsobreescritaprincipal = 0;
            decimal adicionalextraslucro = 0;

            #region Emissivos
            decimal vlResgate = 0;
            decimal vlTaxaParada = 0;
            #endregion

            cUsuario usuario = new cUsuario();

            cUsuarioPermissoes usuperm = new cUsuarioPermissoes();

            // Starts as the sale's company; each item then replaces it with its own IDUNIDADE, or
            // 0 when that is empty.
            int nEmpresaVenda = 0;

            if (!string.IsNullOrEmpty(venda.getValor("idEmpresa").ToString()))
            {
                nEmpresaVenda = Convert.ToInt32(venda.getValor("idEmpresa").ToString());
            }

            //Pagamento do fornecedor
            int nseqitem = 0;
            // Items of the sale, narrowed to one IDITEM for single-item runs.
            itensdavenda.AllClean();
            itensdavenda.addWhere("idvenda", idvenda);
            if (iditemalterado != 0)
            {
                itensdavenda.addWhere("IDITEM", iditemalterado);
            }
            itensdavenda.Carregar();
            itensDaVenda = itensdavenda.getTodosRegistros(false);
            // totaladicionalbonus collects item bonuses for the sale-level bonus entries;
            // tdiferenca lets the integration difference post only once per run.
            decimal totaladicionalbonus = 0;
            int tdiferenca = 1;

            // For each item: skip reimbursements, read amounts, then post provision, commission,
            // supplier, client, fee, tax and bonus entries according to nsistema and the switches.
            foreach (DataRow itemDaVenda in itensDaVenda.Rows)
            {
                //Reembolso de Receptivo descartar
                if (nsistema == 1)
                {//seguridade
                    // For nsistema 1, items with status 4 are skipped; an empty status counts as 0
                    // and is processed.
                    if (( !string.IsNullOrEmpty(itemDaVenda["IDSTATUSSERVICO"].ToString()) ? Convert.ToInt32(itemDaVenda["IDSTATUSSERVICO"]) : 0) == 4)
                    {
                        continue;
                    }
                }

                if (itemDaVenda["TIPOVENDA"].ToString() != "REEMBOLSO")
                {
                    // This compares against the loader's current row, not against itemDaVenda. The check
                    // holds for a full post (id 0) and for a single loaded item.
                    if (iditemalterado <= 0 || iditemalterado == itensdavenda.getValorAsInt("IDITEM"))
                    {
                        // pessoas now holds the item's supplier; the client's name and tpimposto
                        // were captured earlier for that reason.
                        pessoas.AllClean();
                        pessoas.addWhere("idPessoa", itemDaVenda["idFornecedor"]);
                        pessoas.Carregar();

                        // Each item starts from currency "1" and takes its own IDMOEDA only when
                        // tracking is on.
                        smoeda = "1";
                        if (flmoedavenda == "0")
                        {
                            smoeda = itemDaVenda["IDMOEDA"].ToString();
                        }

                        decimal ntaxa = Convert.ToDecimal(itemDaVenda["NTARIFA"].ToString());
                        ntaxadu = Convert.ToDecimal(itemDaVenda["NTAXADU"]);

                        // An empty IDUNIDADE posts this item with company 0, not the sale's
                        // company.
                        nEmpresaVenda = 0;
                        if (!string.IsNullOrEmpty(itemDaVenda["IDUNIDADE"].ToString()))
                        {
                            nEmpresaVenda = Convert.ToInt32(itemDaVenda["IDUNIDADE"]);
                        }

                        nseqitem = Convert.ToInt32(itemDaVenda["IDITEM"]);

                        decimal ntaxadu1 = Convert.ToDecimal(itemDaVenda["NTAXADU"].ToString());

                        ntaxaembarque = Convert.ToDecimal(itemDaVenda["NTAXAEMBARQUE"].ToString());
                        nseguros = Convert.ToDecimal(itemDaVenda["NSEGUROS"].ToString());
                        noutrastaxas = Convert.ToDecimal(itemDaVenda["NOUTRASTAXAS"].ToString());
                        nvalordesconto = Convert.ToDecimal(itemDaVenda["NVALORDESCONTO"].ToString());
                        npagodireto = Convert.ToDecimal(itemDaVenda["NPAGODIRETO"].ToString());

                        ncomissao = Convert.ToDecimal(itemDaVenda["NCOMISSAOEMPRESA"].ToString());
                        // Example: repass 50 and RAV 10 per unit with quantity 2 give
                        // ncomissaorepasse (50 − 10) × 2 = 80 and nvalorrav 20. Convert.ToInt16 on
                        // NQUANTIDADE throws beyond the Int16 range.
                        ncomissaorepasse = (Convert.ToDecimal(itemDaVenda["NCOMISSAOREPASSE"]) * Convert.ToInt16(itemDaVenda["NQUANTIDADE"].ToString()));

                        ncomissaorepasse = ncomissaorepasse - (Convert.ToDecimal(itemDaVenda["NRAV"]) * Convert.ToInt16(itemDaVenda["NQUANTIDADE"].ToString()));

                        nvalorrav = (Convert.ToDecimal(itemDaVenda["NRAV"]) * Convert.ToInt16(itemDaVenda["NQUANTIDADE"].ToString()));

                        totalcomissaorepasse += ncomissaorepasse;
                        totalcomissaorepassereceptivo += nvalorrav;

                        diferenca = Convert.ToDecimal(itemDaVenda["NDIFERENCACAMBIO"].ToString());

                        // Additional values are taken as item totals, not multiplied by quantity,
                        // unlike the commissions.
                        adicionallucro = Convert.ToDecimal(itemDaVenda["NADICLUCRO"].ToString());
                        adicionaldespesa = Convert.ToDecimal(itemDaVenda["NADICDESPESA"].ToString());
                        adicionalbrindes = Convert.ToDecimal(itemDaVenda["NADICBRINDES"].ToString());
                        ncomissaopromotor = (Convert.ToDecimal(itemDaVenda["NCOMISSAOPROMOTOR"]) * Convert.ToInt16(itemDaVenda["NQUANTIDADE"].ToString()));
                        ncomissaocomercial = (Convert.ToDecimal(itemDaVenda["NCOMISSAOCOMERCIAL"]) * Convert.ToInt16(itemDaVenda["NQUANTIDADE"].ToString()));
                        adicionalbonus = Convert.ToDecimal(itemDaVenda["NADICBONUS"].ToString());
                        totaladicionalbonus += adicionalbonus;

                        ncomissaoemissor = Convert.ToDecimal(itemDaVenda["NCOMISSAOEMISSOR"].ToString()) * Convert.ToInt16(itemDaVenda["NQUANTIDADE"].ToString());
                        nvalorirrf = Convert.ToDecimal(itemDaVenda["NVALORIRRF"].ToString());

                        // An empty IOF column counts as 0, so the IOF entry is skipped.
                        nvalIof = !string.IsNullOrEmpty(itemDaVenda["NVALORIOF"].ToString()) ? Convert.ToDecimal(itemDaVenda["NVALORIOF"].ToString()) : 0M;

                        #region EMISSIVOS
                        // Per-item accumulators are reset here.
                        nvalordescontado = 0;
                        // These are reset for every item so an empty column posts 0 instead of the
                        // previous item's value.
                        nvalorauxestacr = 0;
                        vlTaxaParada = 0;
                        vlResgate = 0;
                        nvappagarguia = 0;
                        nvappagarestacionamento = 0;
                        nvalorauxextrasdoitens = 0;
                        adicionalextraslucro = Convert.ToDecimal(itemDaVenda["NADICEXTRASLUCRO"].ToString());

                        // NPAGOCCCREDITO is subtracted from the item total to get the billed and
                        // extra amounts.
                        if (!string.IsNullOrEmpty(itemDaVenda["NPAGOCCCREDITO"].ToString()))
                        {
                            nvalordescontado = Convert.ToDecimal(itemDaVenda["NPAGOCCCREDITO"].ToString());
                        }

                        // Direct payment to the supplier counts as received, lowering the client
                        // receivable.
                        ntotalrecebido += npagodireto;

                        // NTOTALITEM is both this item's gross and a term of ntotalnetsumsum;
                        // discounts are summed as per-unit discount times quantity.
                        totalsobreescritaprincipal = Convert.ToDecimal(itemDaVenda["NTOTALITEM"].ToString());
                        ntotalnetsumsum += totalsobreescritaprincipal;
                        ntotaldesconto += nvalordesconto * Convert.ToInt16(itemDaVenda["NQUANTIDADE"].ToString());
                        ntotalnetitem = Convert.ToDecimal(itemDaVenda["NTOTALNET"].ToString());
                        nvalorauxextrasdoitens = 0;

                        soriginal = "";
                        nvalido = 0;
                        if (!string.IsNullOrEmpty(itemDaVenda["VLGUIA"].ToString()))
                        {
                            nvappagarguia = Convert.ToDecimal(itemDaVenda["VLGUIA"].ToString());
                        }
                        if (!string.IsNullOrEmpty(itemDaVenda["VLESTACIONAMENTO"].ToString()))
                        {
                            nvappagarestacionamento = Convert.ToDecimal(itemDaVenda["VLESTACIONAMENTO"].ToString());
                        }
                        if (!string.IsNullOrEmpty(itemDaVenda["NTAXAPROVISAO"].ToString()))
                        {
                            nvalorauxestacr = Convert.ToDecimal(itemDaVenda["NTAXAPROVISAO"].ToString());
                        }
                        if (!string.IsNullOrEmpty(itemDaVenda["VLPARADA"].ToString()))
                        {
                            vlTaxaParada = Convert.ToDecimal(itemDaVenda["VLPARADA"].ToString());
                        }

                        if (!string.IsNullOrEmpty(itemDaVenda["VLRESGATE"].ToString()))
                        {
                            vlResgate = Convert.ToDecimal(itemDaVenda["VLRESGATE"].ToString());
                        }

                        // Truncation is permanent: after the first long name, every later item and
                        // the sale-level discount history use the 20-character form.
                        if (dsagrupamento.Length > 20)
                        {
                            dsagrupamento = dsagrupamento.Substring(0, 20);
                        }
                        nvalidomoeda = 0;
                        scambio = "0";
                        // Per-item history: sale id, item sequence and client name; evidencia is
                        // cleared so payment-row text doesn't leak into item entries.
                        hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ", " + dsagrupamento;
                        evidencia = "";
                        #endregion

                        // nsistema 1 posts on the item's reservation and presentation dates; other
                        // schemes use the sale's emission and accounting dates.
                        if (nsistema == 1)
                        {//seguridade
                            ddataemissao = itemDaVenda["ddatareserva"].ToString();
                            ddatacont = itemDaVenda["DATAAPRESENTACAO"].ToString();
                        }
                        else
                        {
                            ddataemissao = venda.getValor("dDataEmissao").ToString();
                            ddatacont = venda.getValor("dDataContabil").ToString();
                        }

                        if (nsistema == 1)
                        {//seguridade
                            #region CC Empresa
                            // Company anticipation fee times quantity, as a debit on the
                            // interest-provision account and a credit on the credit interest
                            // account.
                            nvalido = (Convert.ToDecimal(itemDaVenda["NTAXAANTECCCEMPRESA"].ToString()) * Convert.ToInt32(itemDaVenda["NQUANTIDADE"].ToString()));
                            if (nvalido != 0)
                            {
                                nconta = nCtContaJurosProvisao;
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();

                                soriginal = "D";

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                cancelado = "0";

                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATANTECCC", null, null, "", "0");

                                nconta = nCtContaCreditoProvisaoJuros;
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();

                                soriginal = "C";

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                cancelado = "0";
                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATANTECCC", null, null, "", "0");
                            }
                            #endregion
                            #region CC EM| CC Antecipação
                            // Company card fee times quantity, debited to the unit's nTaxasCC with
                            // no counter entry in this block.
                            nvalido = (Convert.ToDecimal(itemDaVenda["NTAXACCEMPRESA"].ToString()) * Convert.ToInt32(itemDaVenda["NQUANTIDADE"].ToString()));
                            if (nvalido != 0)
                            {
                                nconta = ntaxascc;
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();

                                soriginal = "D";

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                scambio = "";
                                cancelado = "0";

                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATTAXACC", null, null, "", "0");
                            }
                            #endregion
                            #region Calcular Taxa Receptivo
                            // nvalido starts as the item's provision; when a rate applies it is
                            // replaced by a rounded share of NTOTALITEM.
                            nvalido = nvalorauxestacr;
                            if (nvalorauxestacr != 0)
                            {
                                decimal ntaxaprovisaotodas = 0;
                                pcs.AllClean();
                                pcs.addWhere("IdUnidade", itemDaVenda["IDUNIDADE"].ToString());
                                pcs.Carregar();
                                // Example: NTOTALITEM 1234.56 at rate 3 gives 37.0368, rounded to
                                // 37.04. The II rate is checked first against its later cutoff.
                                if (taxarecepprovisionartodasII > 0 && Convert.ToDateTime(itemDaVenda["ddatareserva"].ToString()) >= Convert.ToDateTime("2026-04-01"))
                                {
                                    nvalido = decimal.Round(Convert.ToDecimal(itemDaVenda["NTOTALITEM"]) * taxarecepprovisionartodasII / 100, 2);
                                    ntaxaprovisaotodas = nvalido;
                                }
                                else if (taxarecepprovisionartodas > 0 && Convert.ToDateTime(itemDaVenda["ddatareserva"].ToString()) >= Convert.ToDateTime("2025-03-01"))
                                {
                                    nvalido = decimal.Round(Convert.ToDecimal(itemDaVenda["NTOTALITEM"]) * taxarecepprovisionartodas / 100, 2);
                                    ntaxaprovisaotodas = nvalido;
                                }

                                // The rate-based part is posted as a debit and a credit on the
                                // unit's "all" provision accounts read through pcs for the item's
                                // unit.
                                if (ntaxaprovisaotodas != 0)
                                {
                                    // If the "all" debit or credit account is blank, nconta falls
                                    // back to 0.
                                    nconta = 0;
                                    if (!string.IsNullOrEmpty(pcs.getValor("nContaProvisaoDebitoRecepTodas").ToString()))
                                    {
                                        nconta = Convert.ToInt32(pcs.getValor("nContaProvisaoDebitoRecepTodas"));
                                    }
                                    cc.AllClean();
                                    cc.addWhere("idcontacontabil", nconta);
                                    cc.Carregar();

                                    soriginal = "D";
                                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                    nvalidomoeda = 0;
                                    scambio = "";
                                    cancelado = "0";

                                    incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "TAXAPROVISAOTODAS", null, null, "", "0");

                                    nconta = 0;
                                    if (!string.IsNullOrEmpty(pcs.getValor("nContaProvisaoCreditoRecepTodas").ToString()))
                                    {
                                        nconta = Convert.ToInt32(pcs.getValor("nContaProvisaoCreditoRecepTodas"));
                                    }
                                    cc.AllClean();
                                    cc.addWhere("idcontacontabil", nconta);
                                    cc.Carregar();

                                    soriginal = "C";
                                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                    nvalidomoeda = 0;
                                    scambio = "";
                                    cancelado = "0";

                                    incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "TAXAPROVISAOTODAS", null, null, "", "0");
                                }

                                // The remainder goes to the regular provision pair. Example:
                                // provision 50 with a rate share of 37.04 posts 12.96; with no
                                // rate share the full 50 is posted.
                                nvalido = nvalorauxestacr - ntaxaprovisaotodas;
                                if (nvalido != 0)
                                {
                                    if (!string.IsNullOrEmpty(pcs.getValor("nContaProvisaoDebitoRecep").ToString()))
                                    {
                                        nconta = Convert.ToInt32(pcs.getValor("nContaProvisaoDebitoRecep"));
                                    }
                                    cc.AllClean();
                                    cc.addWhere("idcontacontabil", nconta);
                                    cc.Carregar();

                                    soriginal = "D";
                                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                    nvalidomoeda = 0;
                                    scambio = "";
                                    cancelado = "0";

                                    incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "TAXAPROVISAO", null, null, "", "0");

                                    nconta = 0;
                                    if (!string.IsNullOrEmpty(pcs.getValor("nContaProvisaoCreditoRecep").ToString()))
                                    {
                                        nconta = Convert.ToInt32(pcs.getValor("nContaProvisaoCreditoRecep"));
                                    }
                                    cc.AllClean();
                                    cc.addWhere("idcontacontabil", nconta);
                                    cc.Carregar();

                                    soriginal = "C";
                                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                    nvalidomoeda = 0;
                                    scambio = "";
                                    cancelado = "0";

                                    incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "TAXAPROVISAO", null, null, "", "0");
                                }
                            }
                            #endregion
                        }

                        if (nsistema == 1)
                        {//seguridade
                            #region lancamentos entarada CC
                            // The service's nContaCon is the commission account; when that
                            // account's flexterno is "1" the supplier is attached as the person.
                            int idservicoaux = Convert.ToInt32(itemDaVenda["IdServico"]);
                            s.AllClean();
                            s.addWhere("idservico", idservicoaux);
                            s.Carregar();
                            nconta = (Convert.ToInt32(s.getValor("nContaCon")));
                            cancelado = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();

                            if (cc.getValor("flexterno").ToString() == "1")
                            {//externo
                                cancelado = itemDaVenda["IDFORNECEDOR"].ToString();
                            }
                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                            // Categories A and H post commission times quantity. Others post total
                            // minus net, guide, parking, stop and rescue; example: 1000 − 800 − 50
                            // − 20 − 0 − 0 = 130, credited.
                            if (s.getValorAsString("dsCateg") == "A" || s.getValorAsString("dsCateg") == "H")
                            {
                                nvalido = Math.Round(ncomissao * Convert.ToInt16(itemDaVenda["NQUANTIDADE"].ToString()), 2);
                            }
                            else
                            {
                                nvalido = Math.Round(totalsobreescritaprincipal - ntotalnetitem - nvappagarguia - nvappagarestacionamento - vlTaxaParada - vlResgate, 2);
                            }

                            // A negative result is posted as a debit of its absolute value, and
                            // zero posts nothing.
                            soriginal = "C";
                            if (nvalido < 0)
                            {
                                nvalido = nvalido * -1;
                                soriginal = "D";
                            }
                            if (nvalido != 0)
                            {
                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATCOMISSAOITEM", itemDaVenda["IDESCALA"].ToString(), null, "", "0");
                            }

                            //Agora cria a conta do fornecedor líquido e deixa não repassado para baixar depois com IR
                            if (flcontabilibarpessoas == 1)
                            {
                                // Supplier net payable on nfornecedor, credit when positive and
                                // debit of the absolute value when negative, with the supplier as
                                // person and the item's IDESCALA passed along.
                                nvalido = ntotalnetitem;
                                soriginal = "C";
                                if (ntotalnetitem < 0)
                                {
                                    soriginal = "D";
                                    nvalido = nvalido * -1;
                                }

                                // Example: total 1000 with 200 paid by card credit leaves 800,
                                // used for the FATURADO or EXTRA receivable below. These two
                                // values are set only on this path.
                                nvalorauxextrasdoitens = totalsobreescritaprincipal - nvalordescontado;
                                nvalorfaturado = totalsobreescritaprincipal - nvalordescontado;

                                cancelado = itemDaVenda["IDFORNECEDOR"].ToString();

                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nfornecedor);
                                cc.Carregar();

                                nconta = nfornecedor;
                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARITEM", itemDaVenda["IDESCALA"].ToString(), null, "", "0");
                            }
                            #endregion
                        }

                        #region lançamentos entrada cliente
                        // Billed receivable: debit the client account with the cached code and the
                        // sale's client as person, only for FATURADO items with a positive billed
                        // amount.
                        if (nsistema == 1 && nvalorfaturado > 0 && itemDaVenda["TIPOVENDA"].ToString() == "FATURADO" && flcontabilibarpessoas == 1)
                        {
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ", " + dsagrupamento + ",FATURADO";

                            nconta = ncliente;
                            dscodcontabil = dscodcontabilcliente;
                            soriginal = "D";
                            nvalido = nvalorfaturado;
                            cancelado = venda.getValor("idCliente").ToString();
                            scambio = "0";

                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "RECEBERFATURADO", null, null, "", "0");
                        }
                        #endregion

                        #region lançamentos entrada cliente EXTRA
                        // EXTRA receivable: debit on the client account, but the person is the
                        // item's emitter, not the client.
                        if (nsistema == 1 && nvalorauxextrasdoitens > 0 && itemDaVenda["TIPOVENDA"].ToString() == "EXTRA" && flcontabilibarpessoas == 1)
                        {
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ", " + dsagrupamento + ",EXTRA";
                            nvalido = nvalorauxextrasdoitens;
                            soriginal = "D";
                            cancelado = itemDaVenda["idEmissorItem"].ToString();

                            cc.AllClean();
                            cc.addWhere("idcontacontabil", ncliente);
                            cc.Carregar();
                            nconta = ncliente;
                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "RECEBEREXTRA", null, null, "", "0");
                        }
                        #endregion

                        //Lançar Repasse Emissivo
                        #region  Valor Comissao repasse para conta do fornecedor
                        if (nsistema == 1 && ncomissaorepasse != 0)
                        {
                            // Repass for nsistema 1: a payment-side account is credited and
                            // nComRepasse debited, with sides swapped for a negative repass.
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"].ToString() + ", COMISSAO REPASSE";
                            // Cash account when paid in cash with no store credit and
                            // dsGerarContasPagoDinheiro 0; cheque account when paid by post-dated
                            // cheques with no store credit; client account otherwise.
                            if (Convert.ToDecimal(venda.getValor("nPagoDinheiro")) > 0 && Convert.ToDecimal(venda.getValor("nPagoCreditoLoja")) == 0 && Convert.ToInt32(pc.getValor("dsGerarContasPagoDinheiro")) == 0)
                            {
                                nconta = ncaixa;
                            }
                            else if (Convert.ToDecimal(venda.getValor("nPagoChequesPre")) > 0 && Convert.ToDecimal(venda.getValor("nPagoCreditoLoja")) == 0)
                            {
                                nconta = ncheques;
                            }
                            else
                            {
                                nconta = ncliente;
                            }
                            cancelado = "0";

                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            if (cc.getValor("flexterno").ToString() == "1")
                            {
                                cancelado = venda.getValor("idCliente").ToString();
                            }

                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;

                            nvalido = ncomissaorepasse;

                            soriginal = "C";
                            if (ncomissaorepasse < 0)
                            {
                                nvalido = ncomissaorepasse * -1;
                                soriginal = "D";
                            }

                            // The payment-side entry depends on flcontabilibarpessoas, while the
                            // nComRepasse side below is always posted.
                            if (flcontabilibarpessoas == 1)
                            {
                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARREPASSE", null, null, "", "0");
                            }

                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"];
                            cancelado = "0";
                            nconta = nComRepasse;
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            cancelado = "0";

                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;

                            nvalido = ncomissaorepasse;

                            soriginal = "D";
                            if (ncomissaorepasse < 0)
                            {
                                nvalido = ncomissaorepasse * -1;
                                soriginal = "C";
                            }

                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARREPASSE", null, null, "", "0");
                        }
                        #endregion

                        #region GUIA
                        // Guide and parking payables are credited to the supplier account with the
                        // guide or driver as person; only positive values post.
                        if (nvappagarguia > 0 && flcontabilibarpessoas == 1)
                        {
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ",GUIA";
                            nvalido = nvappagarguia;
                            soriginal = "C";
                            cancelado = itemDaVenda["IDGUIA"].ToString();

                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nfornecedor);
                            cc.Carregar();
                            nconta = nfornecedor;
                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARGUIA", null, null, "", "0");
                        }
                        #endregion

                        #region estacionamento
                        if (nvappagarestacionamento > 0 && flcontabilibarpessoas == 1)
                        {
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ",ESTACIONAMENTO";
                            nvalido = nvappagarestacionamento;
                            soriginal = "C";
                            cancelado = itemDaVenda["IDMOTORISTA"].ToString();

                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nfornecedor);
                            cc.Carregar();
                            nconta = nfornecedor;
                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARESTACIONAMENTO", null, null, "", "0");
                        }
                        #endregion

                        // Posting scheme for nsistema other than 1: supplier payable, emitter
                        // additions, gifts, supplier commission, integration difference, extras,
                        // exchange difference and additional profit.
                        if (nsistema != 1)
                        {
                            #region calcular Lançamentos a pagar FATURADO
                            // flprovisionar starts from the switch and becomes "0" for a positive
                            // net payable when the switch is "1", so the payable is posted
                            // unprovisioned.
                            string flprovisionar = provisionarcontasdespesasdavenda;
                            if (flcontabilibarpessoas == 1)
                            {
                                soriginal = "C";
                                nvalido = ntotalnetitem;
                                if (ntotalnetitem < 0)
                                {
                                    soriginal = "D";
                                    nvalido = nvalido * -1;
                                }
                                // When provisioning is on, a positive net payable is posted
                                // unprovisioned ("0"). For a negative net, the side flips and the
                                // value is negated.
                                if (ntotalnetitem > 0 && provisionarcontasdespesasdavenda == "1")
                                {
                                    flprovisionar = "0";
                                }

                                cancelado = itemDaVenda["IDFORNECEDOR"].ToString();

                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nfornecedor);
                                cc.Carregar();

                                nconta = nfornecedor;
                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARITEM", null, null, null, flprovisionar);
                            }
                            #endregion

                            #region  Comissao tirar do valor apagar
                            // Commission in the item's currency, per unit times quantity.
                            decimal nvalorcomissaoMO = ncomissao * Convert.ToInt16(itemDaVenda["NQUANTIDADE"].ToString());

                            // The emitter's user and permissions supply an optional per-user
                            // account for additional expenses.
                            usuario.AllClean();
                            usuario.addWhere("idpessoa", venda.getValor("idEmissor"));
                            usuario.Carregar();

                            usuperm.AllClean();
                            usuperm.addWhere("idusuario", usuario.getValor("idusuario"));
                            usuperm.Carregar();


                            // Account order: the user's ncontaadicionais, then the unit's emitter
                            // additional account, then the general one when both are 0. Credit
                            // when positive, debit of the absolute value when negative.
                            if (adicionaldespesa != 0)
                            {
                                hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ", " + dsagrupamento;
                                nconta = usuperm.getValorAsInt("ncontaadicionais");
                                if (nconta == 0)
                                {
                                    nconta = conAdicDespesasEmissor;
                                }
                                if (conAdicDespesasEmissor == 0 && nconta == 0)
                                {
                                    nconta = conAdicDespesasGeral;
                                }

                                cancelado = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    cancelado = venda.getValor("idEmissor").ToString();
                                }

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                nvalido = adicionaldespesa;

                                soriginal = "C";
                                if (nvalido < 0)
                                {
                                    nvalido = adicionaldespesa * -1;
                                    soriginal = "D";
                                }

                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "ADICDESPESA", null, null, "", "0");
                            }

                            // Gifts go to the nBrindes account, with the sale's emitter as person
                            // when that account is external.
                            if (adicionalbrindes != 0)
                            {
                                hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ", " + dsagrupamento;
                                nconta = conTaxaServicoEmpresa;

                                cancelado = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", conTaxaServicoEmpresa);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    cancelado = venda.getValor("idEmissor").ToString();
                                }

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                                nvalidomoeda = 0;
                                nvalido = adicionalbrindes;

                                soriginal = "C";
                                if (adicionalbrindes < 0)
                                {
                                    nvalido = adicionalbrindes * -1;
                                    soriginal = "D";
                                }

                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "ADICBRINDES", null, null, "", "0");
                            }

                            int idservicoaux = Convert.ToInt32(itemDaVenda["IdServico"]);
                            s.AllClean();
                            s.addWhere("idservico", idservicoaux);
                            s.Carregar();

                            // Runs when any of commission, extras profit or the sale's integration
                            // difference is nonzero; all three post on the service's nContaCon.
                            if (nvalorcomissaoMO != 0 || adicionalextraslucro != 0 || nvalordiferenca != 0)
                            {
                                hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ", " + dsagrupamento;
                                nconta = (s.getValorAsInt("nContaCon"));
                                cancelado = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    cancelado = itemDaVenda["IDFORNECEDOR"].ToString();
                                }

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                nvalido = nvalorcomissaoMO;

                                soriginal = "C";
                                if (nvalorcomissaoMO < 0)
                                {
                                    nvalido = nvalorcomissaoMO * -1;
                                    soriginal = "D";
                                }

                                // The supplier's name is loaded for the history; this separate
                                // loader leaves pessoas untouched.
                                cPessoas pess = new cPessoas();
                                pess.addWhere("idPessoa", itemDaVenda["IDFORNECEDOR"].ToString());
                                pess.Carregar();

                                hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + " " + pess.getValorAsString("dsRazao");

                                if (ntotalnetitem > 0 && provisionarcontasdespesasdavenda == "1")
                                {
                                    flprovisionar = "0";
                                }
                                // A zero commission still reaches this call when only extras or
                                // the difference are nonzero, so an entry with amount 0 is posted.
                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "COMISSAOFORNECEDOR", null, null, null, flprovisionar);

                                // The integration difference is sale-level: posted once per run in
                                // currency "1" with item sequence 0, debit when positive.
                                if (nvalordiferenca != 0 && tdiferenca == 1)
                                {
                                    hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ", " + "DIFERENCA INTEGRACAO";
                                    nvalidomoeda = 0;
                                    nvalido = nvalordiferenca;
                                    soriginal = "D";
                                    if (nvalordiferenca < 0)
                                    {
                                        nvalido = nvalordiferenca * -1;
                                        soriginal = "C";
                                    }

                                    incluilancamento(venda, "1", soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, 0, "DIFERENCAVENDA", null, null, "", "0");
                                    tdiferenca = 2;
                                }

                                if (adicionalextraslucro != 0)
                                {
                                    hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ", EXTRAS";
                                    nvalido = adicionalextraslucro;
                                    nvalidomoeda = 0;
                                    soriginal = "C";
                                    if (adicionalextraslucro < 0)
                                    {
                                        nvalido = adicionalextraslucro * -1;
                                        soriginal = "D";
                                    }

                                    incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "ADICEXTRALUCRO", null, null, "", "0");
                                }
                            }

                            // Exchange difference goes to the unit's nDifCambiodaVenda account,
                            // credit when positive.
                            if (diferenca != 0)
                            {
                                nconta = difcambio;
                                cancelado = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    cancelado = itemDaVenda["IDFORNECEDOR"].ToString();
                                }

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                nvalido = diferenca;
                                soriginal = "C";
                                if (diferenca < 0)
                                {
                                    nvalido = diferenca * -1;
                                    soriginal = "D";
                                }

                                hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + ", DIFERENCA CAMBIO DA VENDA";
                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "DIFERENCIACAMBIO", null, null, "", "0");
                            }

                            // Additional profit goes to nContaOutrosAdic, credit when positive.
                            if (adicionallucro != 0)
                            {
                                nconta = ncontaoutrosadicionais;
                                cancelado = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    cancelado = itemDaVenda["IDFORNECEDOR"].ToString();
                                }

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                nvalido = adicionallucro;
                                soriginal = "C";
                                if (adicionallucro < 0)
                                {
                                    nvalido = adicionallucro * -1;
                                    soriginal = "D";
                                }

                                hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"].ToString() + ", ADICIONAL ";
                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "ADICLUCRO", null, null, "", "0");
                            }
                            #endregion
                        }

                        //Emissivos
                        if (nsistema == 1 && ncomissaoemissor > 0)
                        {//seguridade
                            // Emitter commission for nsistema 1: debit on the emitter commission
                            // account, then credit on the emitter category's account.
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"].ToString();

                            cPessoas pessoaemissor = new cPessoas();
                            pessoaemissor.addWhere("idpessoa", itemDaVenda["idEmissorItem"]);
                            pessoaemissor.Carregar();

                            // idCategoria is split on '-'; any token equal to USUVE selects USUVE,
                            // otherwise USUVI. Example: "CLI-USUVE" gives USUVE.
                            string siglacategoriaemissor = "USUVI";
                            foreach (string categoria in pessoaemissor.getValorAsString("idCategoria").Split(new char[] { '-' }))
                            {
                                if (categoria == "USUVE")
                                {
                                    siglacategoriaemissor = "USUVE";
                                }
                            }

                            cTipoCategoria tipocategoriaemissor = new cTipoCategoria();
                            tipocategoriaemissor.AllClean();
                            // The category is matched with like; no match throws and aborts the
                            // posting.
                            tipocategoriaemissor.addWhere("siglatpcategoria", siglacategoriaemissor, "like", "AND", "", "");
                            tipocategoriaemissor.Carregar();
                            if (!tipocategoriaemissor.temregistro)
                            {
                                throw new Exception("Não foi possível encontrar a conta contabil para a categoria " + siglacategoriaemissor);
                            }

                            // The external commission account is the default; a category text
                            // containing USUVI anywhere switches to nEmissor's commission account.
                            nconta = conComEmissorExterno;
                            if (pessoaemissor.getValorAsString("idCategoria").ToString().Contains("USUVI"))
                            {
                                nconta = conComEmissor;
                            }

                            cancelado = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            if (cc.getValor("flexterno").ToString() == "1")
                            {
                                cancelado = itemDaVenda["idEmissorItem"].ToString();
                            }
                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                            nvalidomoeda = 0;
                            nvalido = ncomissaoemissor;

                            soriginal = "D";

                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGAREMISSOR", null, null, "", "0");

                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"];

                            if (flcontabilibarpessoas == 1)
                            {
                                cancelado = "0";
                                nconta = tipocategoriaemissor.getValorAsInt("idcontacontabil");
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", nconta);
                                cc.Carregar();
                                cancelado = "0";
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    cancelado = itemDaVenda["idEmissorItem"].ToString();
                                }

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                nvalido = ncomissaoemissor;
                                soriginal = "C";

                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGAREMISSOR", null, null, "", "0");
                            }
                        }

                        // Promoter commission: debit conPromotor, then credit conComercial with
                        // the item's or the sale's promoter as person when external. Both pass the
                        // provisioning switch unchanged.
                        if (ncomissaopromotor != 0)
                        {
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"];
                            nconta = conPromotor;
                            cancelado = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", conPromotor);
                            cc.Carregar();

                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;
                            nvalido = ncomissaopromotor;
                            soriginal = "D";

                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARPROMOTOR", null, null, null, provisionarcontasdespesasdavenda);

                            if (flcontabilibarpessoas == 1)
                            {
                                nconta = conComercial;
                                cancelado = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", conComercial);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    if (nsistema == 1)
                                    {
                                        cancelado = itemDaVenda["IDPROMOTORITEM"].ToString();
                                    }
                                    else
                                    {
                                        cancelado = venda.getValor("idPromotor").ToString();
                                    }
                                }

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                nvalido = ncomissaopromotor;
                                soriginal = "C";

                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARPROMOTOR", null, null, null, provisionarcontasdespesasdavenda);
                            }
                        }

                        // Commercial commission: debit conComPromotor, then credit conComercial
                        // with the item's or the sale's commercial id as person when external.
                        if (ncomissaocomercial != 0)
                        {
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"];
                            nconta = conComPromotor;
                            cancelado = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", conComPromotor);
                            cc.Carregar();

                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;
                            nvalido = ncomissaocomercial;
                            soriginal = "D";

                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARCOMERCIAL", null, null, "", "0");

                            if (flcontabilibarpessoas == 1)
                            {
                                nconta = conComercial;
                                cancelado = "0";
                                cc.AllClean();
                                cc.addWhere("idcontacontabil", conComercial);
                                cc.Carregar();
                                if (cc.getValor("flexterno").ToString() == "1")
                                {
                                    if (nsistema == 1)
                                    {
                                        cancelado = itemDaVenda["IDCOMERCIALITEM"].ToString();
                                    }
                                    else
                                    {
                                        cancelado = venda.getValor("idcomercial").ToString();
                                    }
                                }

                                dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                                nvalidomoeda = 0;
                                nvalido = ncomissaocomercial;
                                soriginal = "C";

                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARCOMERCIAL", null, null, "", "0");
                            }
                        }

                        // Per-item bonus entries are posted only when faturadotabelacv is "1". The
                        // sale-level totaladicionalbonus below posts only otherwise.
                        if (adicionalbonus != 0 && debitoseparadopagoloja == "1")
                        {
                            // Three entries per bonus: credit the supplier account with
                            // conFornecedorBonus as person, debit conBonus and credit
                            // conComissaoBonus.
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"];
                            nconta = nfornecedor;
                            cancelado = conFornecedorBonus.ToString();

                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nfornecedor);
                            cc.Carregar();

                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;
                            nvalido = adicionalbonus;
                            soriginal = "C";

                            if (flcontabilibarpessoas == 1)
                            {
                                incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARBONUS", null, null, "", "0");
                            }

                            nconta = conBonus;
                            cancelado = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", conBonus);
                            cc.Carregar();

                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;
                            soriginal = "D";
                            nvalido = adicionalbonus;
                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARBONUS", null, null, "", "0");

                            // The commission-bonus credit is posted with an empty tag, unlike the
                            // sale-level version, which uses FATPAGARBONUS.
                            nconta = conComissaoBonus;
                            cancelado = "0";
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", conComissaoBonus);
                            cc.Carregar();

                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;
                            nvalido = adicionalbonus;
                            soriginal = "C";
                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "", null, null, "", "0");
                        }

                        #region calcular IRRF fornecedor
                        // IRRF account order: supplier account with nForIRRF as person when that
                        // is set and not "0"; else the IVA account when the client's tpimposto
                        // contains IVA; else the ISS account.
                        if (nvalorirrf != 0)
                        {
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + " - SERVICO: " + itemDaVenda["Idservico"].ToString();

                            nconta = nContaIss;
                            if (!string.IsNullOrEmpty(nfornecedorirrf) && nfornecedorirrf != "0")
                            {
                                nconta = nfornecedor;
                                cancelado = nfornecedorirrf;
                            }
                            else if (flexterno.Contains("IVA"))
                            {
                                nconta = nContaIVA;
                                cancelado = "0";
                            }
                            else
                            {
                                nconta = nContaIss;
                                cancelado = "0";
                            }
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();

                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;
                            nvalido = nvalorirrf;
                            soriginal = "C";

                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARIRRF", null, null, "", "0");
                        }
                        #endregion

                        #region calcular IOF
                        // IOF is credited to the supplier account with nForIRRF as person, even
                        // when that text is empty.
                        if (nvalIof != 0)
                        {
                            hist = "VENDA Nº " + idvenda + "-" + itemDaVenda["Idseqitens"] + " - SERVICO: " + itemDaVenda["Idservico"].ToString();

                            nconta = nfornecedor;
                            cancelado = nfornecedorirrf;

                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();

                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                            nvalidomoeda = 0;
                            nvalido = nvalIof;

                            soriginal = "C";

                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "FATPAGARIOF", null, null, "", "0");
                        }
                        #endregion

                        // Outside nsistema 1, the item's provision posts on the unit's provision
                        // debit and credit accounts.
                        if (nvalorauxestacr != 0 && nsistema != 1)
                        {
                            nvalido = nvalorauxestacr;
                            nconta = nCtContaDebitoProvisao;

                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();
                            soriginal = "D";
                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                            nvalidomoeda = 0;
                            scambio = "";
                            cancelado = "0";
                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "TAXAPROVISAOEMISSIVO", null, null, "", "0");

                            nconta = nCtContaCreditoProvisao;
                            cc.AllClean();
                            cc.addWhere("idcontacontabil", nconta);
                            cc.Carregar();

                            soriginal = "C";
                            dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));

                            nvalidomoeda = 0;
                            scambio = "";
                            cancelado = "0";
                            incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado, nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, nEmpresaVenda, nseqitem, "TAXAPROVISAOEMISSIVO", null, null, "", "0");
                        }
                    }
                }
            }

            // Sale-level entries, only for nsistema 0, on the sale's own dates and company with
            // item sequence 0.
            if (nsistema == 0)
            {
                ddataemissao = venda.getValor("dDataEmissao").ToString();
                ddatacont = venda.getValor("dDataContabil").ToString();
                //somando descontos
                if (ntotaldesconto != 0)
                {
                    // Summed discounts are debited to nDescConceVendas, or credited when negative.
                    hist = "VENDA Nº " + idvenda + " " + dsagrupamento + " " + venda.getValor("nNotaFiscal");
                    nconta = ncontadescontovenda;
                    cancelado = "0";
                    cc.AllClean();
                    cc.addWhere("idcontacontabil", ncontadescontovenda);
                    cc.Carregar();

                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                    nvalidomoeda = 0;
                    nvalido = ntotaldesconto;

                    soriginal = "D";
                    scambio = "0";
                    if (ntotaldesconto < 0)
                    {
                        nvalido = ntotaldesconto * -1;
                        soriginal = "C";
                    }

                    incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, venda.getValorAsInt("idEmpresa"), 0, "DESCONTOS", null, null, "", "0");
                }

                // When store credit covers the total repass, the remaining sale-level entries are
                // posted unprovisioned.
                if (venda.getValorAsDecimal("nPagoCreditoLoja") >= totalcomissaorepasse)
                {
                    provisionarcontasdespesasdavenda = "0";
                }

                // Worked example of the client receivable: item totals 1500 minus received 1200
                // gives a debit of 300. A negative result is posted as a credit of its absolute
                // value.
                decimal ntotalparafaturar = ntotalnetsumsum - ntotalrecebido;
                // Zero posts nothing; the history uses the sale id and invoice number and always
                // posts in currency "1".
                if (ntotalparafaturar != 0)
                {
                    if (ntotalparafaturar > 0)
                    {
                        soriginal = "D";
                    }
                    else
                    {
                        soriginal = "C";
                    }

                    hist = "VENDA Nº " + venda.getValorAsString("idVenda") + " " + venda.getValor("nNotaFiscal");
                    nconta = ncliente;
                    cancelado = cancelado = venda.getValor("idCliente").ToString();

                    cc.AllClean();
                    cc.addWhere("idcontacontabil", nconta);
                    cc.Carregar();

                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                    nvalidomoeda = 0;

                    nvalido = Math.Abs(ntotalparafaturar);
                    scambio = "0";

                    incluilancamento(venda, "1", soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, venda.getValorAsInt("idEmpresa"), 0, "RECEBERFATURADO", null, null, null, provisionarcontasdespesasdavenda);
                }
                // Repass totals: the client account is credited and nComRepasse debited for a
                // positive total, with sides swapped for a negative one.
                if (totalcomissaorepasse + totalcomissaorepassereceptivo != 0)
                {//fornecedor
                    if (totalcomissaorepasse != 0)
                    {
                        if (totalcomissaorepasse < 0)
                        {
                            nvalido = totalcomissaorepasse * -1;
                        }
                        else
                        {
                            nvalido = totalcomissaorepasse;
                        }
                        hist = "VENDA Nº " + venda.getValorAsString("idVenda") + " " + venda.getValor("nNotaFiscal") + ", COMISSAO REPASSE";
                        nconta = ncliente;
                        cancelado = cancelado = venda.getValor("idCliente").ToString();

                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nconta);
                        cc.Carregar();

                        dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                        nvalidomoeda = 0;
                        scambio = "0";

                        if (totalcomissaorepasse > 0)
                            soriginal = "C";
                        else
                            soriginal = "D";

                        incluilancamento(venda, "1", soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, venda.getValorAsInt("idEmpresa"), 0, "FATPAGARREPASSE", null, null, null, provisionarcontasdespesasdavenda);

                        nconta = nComRepasse;
                        cancelado = "0";
                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nconta);
                        cc.Carregar();

                        dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                        nvalidomoeda = 0;
                        scambio = "0";

                        if (totalcomissaorepasse > 0)
                            soriginal = "D";
                        else
                            soriginal = "C";

                        incluilancamento(venda, "1", soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, venda.getValorAsInt("idEmpresa"), 0, "FATPAGARREPASSE", null, null, null, provisionarcontasdespesasdavenda);
                    }
                    // The RAV total posts only on the client account, credit when positive, with
                    // no counter entry in this block.
                    if (totalcomissaorepassereceptivo != 0)
                    {
                        if (totalcomissaorepassereceptivo < 0)
                        {
                            nvalido = totalcomissaorepassereceptivo * -1;
                        }
                        else
                        {
                            nvalido = totalcomissaorepassereceptivo;
                        }

                        hist = "VENDA Nº " + venda.getValorAsString("idVenda") + " " + venda.getValor("nNotaFiscal") + ",RAV";
                        nconta = ncliente;
                        cancelado = cancelado = venda.getValor("idCliente").ToString();

                        cc.AllClean();
                        cc.addWhere("idcontacontabil", nconta);
                        cc.Carregar();

                        dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                        nvalidomoeda = 0;
                        scambio = "0";

                        if (totalcomissaorepassereceptivo > 0)
                            soriginal = "C";
                        else
                            soriginal = "D";

                        incluilancamento(venda, "1", soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, venda.getValorAsInt("idEmpresa"), 0, "FATPAGARREPASSE", null, null, null, provisionarcontasdespesasdavenda);
                    }
                }
                // Sale-level bonus, posted only when faturadotabelacv is not "1", because
                // otherwise each item already posted its own bonus.
                if (totaladicionalbonus != 0 && debitoseparadopagoloja != "1")
                {
                    hist = "VENDA Nº " + idvenda + " " + venda.getValorAsString("dsSolicitante");
                    nconta = nfornecedor;
                    cancelado = conFornecedorBonus.ToString();

                    cc.AllClean();
                    cc.addWhere("idcontacontabil", nfornecedor);
                    cc.Carregar();

                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                    nvalidomoeda = 0;

                    nvalido = totaladicionalbonus;
                    soriginal = "C";

                    if (flcontabilibarpessoas == 1)
                    {
                        incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, venda.getValorAsInt("idEmpresa"), 0, "FATPAGARBONUS", null, null, "", "0");
                    }

                    nconta = conBonus;
                    cancelado = "0";
                    cc.AllClean();
                    cc.addWhere("idcontacontabil", conBonus);
                    cc.Carregar();

                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                    nvalidomoeda = 0;

                    soriginal = "D";
                    nvalido = totaladicionalbonus;
                    incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, venda.getValorAsInt("idEmpresa"), 0, "FATPAGARBONUS", null, null, "", "0");

                    nconta = conComissaoBonus;
                    cancelado = "0";
                    cc.AllClean();
                    cc.addWhere("idcontacontabil", conComissaoBonus);
                    cc.Carregar();

                    dscodcontabil = Convert.ToString(cc.getValor("dscodcontabil"));
                    nvalidomoeda = 0;

                    nvalido = totaladicionalbonus;
                    soriginal = "C";
                    incluilancamento(venda, smoeda, soriginal, hist, evidencia, nvalido.ToString(), dscodcontabil, nconta.ToString(), cancelado.ToString(), nvalidomoeda.ToString(), scambio, Convert.ToInt16(idusuario), idPacote, transacao, ddataemissao, ddatacont, venda.getValorAsInt("idEmpresa"), 0, "FATPAGARBONUS", null, null, "", "0");
                }
            }

            return false;
        }

    }
}
