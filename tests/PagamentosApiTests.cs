/*
 * Integration tests that drive the payments API through banco.Envia and check what each gateway
 * flow leaves in the database. Most card tests follow the same order: Operadora sets up the
 * operator account and its fee rows, banco.NovaVenda creates a sale, the order is placed through
 * the API or straight at banco.Servicos, Link records the row tying the sale to the gateway
 * reference, and a notification or lookup route then saves the payment. Pagamento and StatusLink
 * read that result back. Servico plays the gateway's side, reading what the API sent or paying a
 * charge as the payer would. The tests share the Banco fixture and its database through the xUnit
 * collection, so Operadora reuses rows that another test already made, and whole-table counts see
 * every test's rows.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// P9-P14: the payment gateways (PagSeguro, Pagar.me, Mercado Pago, Cielo, Turpag) through the
    /// joined API against the services stand-in, and the MultiPag and financing lookups.
    /// </summary>
    [Collection("banco")]
    public class PagamentosApiTests
    {
        /// <summary>
        /// The shared fixture of the "banco" collection; xUnit gives every class in the collection
        /// the same instance and runs their tests one at a time, so database rows persist from one
        /// test to the next.
        /// </summary>
        private readonly Banco banco;
        public PagamentosApiTests(Banco banco)
        {
            this.banco = banco;
            _ = banco.Servicos;   // the gateways' stand-in, with the ws rows and UrlPagSeguro pointed at it
        }

        #region Ajudantes

        /// <summary>
        /// Logs in through the fixture and returns the bearer token for the API; call sites use
        /// different logins.
        /// </summary>
        private string Token(string login) => banco.Entra(login);

        /// <summary>
        /// Sends to the joined API and returns the status and raw body; calls made with no token
        /// are the ones the Unauthorized assertions below expect to be refused.
        /// </summary>
        private (HttpStatusCode status, string corpo) Envia(HttpMethod metodo, string url, object corpo, string token = null) =>
            banco.Envia(metodo, url, corpo, token);

        /// <summary>Calls the stand-in as the gateway's other side (the payer, or a look at what it holds).</summary>
        private JToken Servico(HttpMethod metodo, string caminho, object corpo = null, string token = "teste")
        {
            // caminho is appended as it stands to banco.Servicos.
            var pedido = new HttpRequestMessage(metodo, banco.Servicos + caminho);
            // Every call carries a bearer token, "teste" unless the caller passes another.
            pedido.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            // A body is sent only when one is given, serialised with Json.NET as UTF-8 JSON.
            if (corpo != null)
                pedido.Content = new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json");
            // Blocks on .Result and parses the reply as JSON whatever its status code, so a
            // non-JSON error body throws here rather than failing an assertion; a new HttpClient
            // is made and disposed per call.
            using (var http = new HttpClient())
                return JToken.Parse(http.SendAsync(pedido).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The operator (a person) that a gateway account books to, with a 2% fee for 1 to 12 instalments; its id.</summary>
        private int Operadora(string conta)
        {
            // Looks the key up first, so a second call for the same account, from this test or
            // another on the shared database, returns the existing operator instead of inserting
            // it again.
            object id = banco.Sql($"SELECT onasys FROM Integrador WHERE dsChave = '{conta}'");
            if (id != null)
                return Convert.ToInt32(id);
            // The operator is a person with category OPE; its id is what payments carry as
            // IdOperadora, or as idContaContabil for the pix accounts.
            int pessoa = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Operadora {conta}', 'OPE')");
            // A payment group with category CC, which the Integrador row points to.
            int agrupamento = banco.Id($"INSERT INTO agrupamentopagamento (dsAgrupamento, tpCategoria) VALUES ('{conta}', 'CC')");
            // Ties the key to the person and the group and marks it active with flativo 1.
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, agrupamento, flativo) VALUES ('{conta}', {pessoa}, {agrupamento}, 1)");
            // One fee row per instalment count from 1 to 12, each with operation fee 2 and
            // anticipation fee 1; the net values asserted below are the gross less 2%, so 800.00
            // in 5 instalments gives 784.00.
            for (int parcela = 1; parcela <= 12; parcela++)
                banco.Sql($"INSERT INTO taxasjurosopercc (idoperadora, idparcela, ntaxaoperacao, ntaxaantecipacao) VALUES ({pessoa}, {parcela}, 2, 1)");
            return pessoa;
        }

        /// <summary>
        /// Records the row that ties a sale to the gateway's reference (order id, payment id or
        /// charge id), with user 7 and value 0, and returns its id; notifications and lookups find
        /// the sale through this row, and without it nothing is saved.
        /// </summary>
        private int Link(int venda, string reference, string tipo, string status = "PENDENTE") =>
            banco.Id($"INSERT INTO pagamentosPixPagSeguro (idVenda, reference, tipoPagamento, status, idUsuario, valorPagamento) VALUES ({venda}, '{reference}', '{tipo}', '{status}', 7, 0)");

        /// <summary>
        /// Reads the sale's saved payment as a JObject keyed by column name, with database nulls as
        /// JSON null; Single fails unless exactly one row exists, so each success test also proves
        /// that no duplicate was saved.
        /// </summary>
        private JObject Pagamento(int venda) => JObject.FromObject(banco.Tabela($"SELECT * FROM cartoesdavenda WHERE IdVenda = {venda}").Rows.Cast<System.Data.DataRow>()
            .Select(r => r.Table.Columns.Cast<System.Data.DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? null : r[c])).Single());

        /// <summary>
        /// The link's status: PENDENTE until a payment is saved, then PAGO in these tests.
        /// </summary>
        private string StatusLink(int link) => (string)banco.Sql($"SELECT status FROM pagamentosPixPagSeguro WHERE id = {link}");

        /// <summary>
        /// A PagSeguro order body for the sale. The card number travels in the encrypted field, and
        /// the security code picks the outcome at the services host: 123 is PAID and 000 is
        /// DECLINED below. valor is parsed with the invariant culture for the item's unit value and
        /// is also sent as text in the charge, so 300.00 arrives as 30000 cents.
        /// </summary>
        private object PedidoPagSeguro(int venda, string codSeguranca, string valor = "300.00", int parcelas = 3) => new
        {
            idVenda = venda,
            cliente = new { nome = "Maria Souza", email = "maria@exemplo.com.br", cpf_cnpj = "39053344705" },
            items = new[] { new { servico = "Passeio de escuna", quantidade = 1, valor_unitario = decimal.Parse(valor, CultureInfo.InvariantCulture) } },
            pagamentos = new[] { new { descricao = "Passeio", valor = new { valor }, metodo_pagamento = new { tipo = "CREDIT_CARD", parcelas, descricao = "AGENCIA SOL", cartao = new { encrypted = "4111111111111111", cod_seguranca = codSeguranca, titular = new { nome = "MARIA SOUZA" } } } } },
            qr_codes = new object[0],
        };

        /// <summary>
        /// Posts the order under a login built from the sale and the code, asserts 200 and returns
        /// the parsed reply; gateway errors also come back with 200, inside the erros field.
        /// </summary>
        private JObject CriaPedidoPagSeguro(int venda, string codSeguranca = "123")
        {
            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/pagamentoPagSeguro", PedidoPagSeguro(venda, codSeguranca), Token("pgs" + venda + codSeguranca));
            Assert.Equal(HttpStatusCode.OK, status);
            return JObject.Parse(corpo);
        }

        #endregion

        #region P9 PagSeguro

        /// <summary>
        /// The full PagSeguro card path: the order, a check of what the gateway received, the
        /// notification, then the saved payment and the link.
        /// </summary>
        [Fact]
        public void P9_pedido_com_cartao_e_notificacao_gravam_o_pagamento_da_venda()
        {
            int operadora = Operadora("PGS_VISA_MASTERCARD");
            int venda = banco.NovaVenda("ididioma", "NULL");

            JObject pedido = CriaPedidoPagSeguro(venda);
            string id = (string)pedido["id"];
            // The gateway's order id starts with ORDE_; the same id later serves as the link's
            // reference and the notification's id.
            Assert.StartsWith("ORDE_", id);
            Assert.Equal("PAID", (string)pedido["charges"][0]["status"]);
            // Even on success the reply carries an erros.error_messages entry, here holding the
            // gateway's status text.
            Assert.Equal("StatusCode: Created, Response: True", (string)pedido["erros"]["error_messages"][0]["description"]);
            // What the gateway was sent: the sale, the item and the charge in cents, the instalments.
            JToken enviado = Servico(HttpMethod.Get, "pagseguro/orders/" + id);
            // The sale id becomes the order's reference_id, and money goes in cents: 300.00 × 100
            // = 30000.
            Assert.Equal(venda.ToString(), (string)enviado["reference_id"]);
            Assert.Equal(30000, (int)enviado["items"][0]["unit_amount"]);
            Assert.Equal(30000, (int)enviado["charges"][0]["amount"]["value"]);
            Assert.Equal(3, (int)enviado["charges"][0]["payment_method"]["installments"]);
            // One log row for the request sent and one for the reply, both keyed by the sale id in
            // idPagSeguro.
            Assert.Equal(2, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM PagSeguroLog WHERE idPagSeguro = '{venda}' AND Operacao IN ('EnvioOrder', 'RetornoOrder')")));

            int link = Link(venda, id, "CARTAO");
            // The body holds only the order id; the card, amount and authorisation saved below are
            // not in it, so they come from the order the gateway holds.
            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacao", new { id });
            Assert.Equal(HttpStatusCode.OK, status);
            // The reply is the JSON string webHook: ok, quotes included.
            Assert.Equal("\"webHook: ok\"", corpo);

            JObject pago = Pagamento(venda);
            Assert.Equal(300m, (decimal)pago["nValorCartao"]);
            Assert.Equal(294m, (decimal)pago["nValorLiquido"]);   // 2% fee for 3 instalments
            Assert.Equal(3, (int)pago["nNumParcelas"]);
            // IdOperadora is the person that Operadora created for PGS_VISA_MASTERCARD, the
            // account this card's brand is booked to.
            Assert.Equal(operadora, (int)pago["IdOperadora"]);
            // The card is kept masked: the first six and last four digits, with six asterisks
            // between.
            Assert.Equal("411111******1111", (string)pago["nNumeroCartao"]);
            Assert.Equal((string)enviado["charges"][0]["payment_response"]["raw_data"]["authorization_code"], (string)pago["dsAutorizacao"]);
            Assert.Equal("PAGO", StatusLink(link));
            // The link is stamped with the payment row's IdLancamento, which ties the two
            // together.
            Assert.Equal((int)pago["IdLancamento"], Convert.ToInt32(banco.Sql($"SELECT idLancamento FROM pagamentosPixPagSeguro WHERE id = {link}")));
            // The payment receipts' mail proxy was asked to mail the receipt.
            Assert.Contains(Servico(HttpMethod.Get, "recibos/envios"), e => (int)e["idVenda"] == venda && (string)e["email"] == "maria@exemplo.com.br");
        }

        /// <summary>
        /// Covers the instalment lookup, the lookup of the authorisation code by order id, and the
        /// batch import of links that the gateway already reported as PAID.
        /// </summary>
        [Fact]
        public void P9_juros_do_cartao_autorizacao_e_busca_de_pedidos_pagos()
        {
            Operadora("PGS_VISA_MASTERCARD");
            // All fields are sent as strings; bin holds the card's first digits and maxParcelasCC
            // caps the plans, so four plans come back.
            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/consultaJurosCartao", new { valor = "1000.00", bin = "411111", maxParcelasCC = "4", maxParcelasSJurosCC = "1" });
            Assert.Equal(HttpStatusCode.OK, status);
            var planos = JObject.Parse(corpo)["payment_methods"]["credit_card"]["visa"]["installment_plans"];
            Assert.Equal(4, planos.Count());
            Assert.Equal(25000, (int)planos[3]["installment_value"]);   // 1000.00 in 4, interest free up to the maximum

            int venda = banco.NovaVenda("ididioma", "NULL");
            JObject pedido = CriaPedidoPagSeguro(venda);
            // With idLancamento 0 the code is found by the order id in reference, and it comes
            // back as a JSON string.
            var autorizacao = Envia(HttpMethod.Post, "Pagamentos/autorizacaoCartao", new { idLancamento = 0, reference = (string)pedido["id"] });
            Assert.Equal("\"" + (string)pedido["charges"][0]["payment_response"]["raw_data"]["authorization_code"] + "\"", autorizacao.corpo);

            // A link the gateway reported PAID but not yet saved is imported from the order.
            int link = Link(venda, (string)pedido["id"], "CARTAO", "PAID");
            // The import takes no body and no token; its first element lists one message per
            // imported order under the key Importação Pagamentos OK.
            var busca = JArray.Parse(Envia(HttpMethod.Get, "Pagamentos/buscaPagamentosPagSeguro", null).corpo);
            // Each message ends with the new payment's id, so only its start is matched.
            Assert.Contains(busca[0]["Importação Pagamentos OK"], m => ((string)m).StartsWith("Pedido " + pedido["id"] + " importado no pagamento "));
            // The import moves the link from PAID to PAGO and saves the 300.00 payment.
            Assert.Equal("PAGO", StatusLink(link));
            Assert.Equal(300m, (decimal)Pagamento(venda)["nValorCartao"]);
        }

        /// <summary>
        /// Every failing notification must leave cartoesdavenda untouched: an order the gateway
        /// doesn't hold, a body with no id, a declined charge, and a paid order that no link points
        /// to.
        /// </summary>
        [Fact]
        public void P9_notificacao_de_pedido_desconhecido_recusado_ou_sem_link_nao_grava()
        {
            Operadora("PGS_VISA_MASTERCARD");
            // An id the gateway doesn't hold ends in 500.
            Assert.Equal(HttpStatusCode.InternalServerError, Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacao", new { id = "ORDE_DESCONHECIDA" }).status);
            // An empty body is refused with a message matched only by its start, ID INV.
            Assert.Contains("ID INV", Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacao", new { }).corpo);

            int venda = banco.NovaVenda("ididioma", "NULL");
            // Security code 000 makes the services host decline the charge.
            JObject recusado = CriaPedidoPagSeguro(venda, "000");
            Assert.Equal("DECLINED", (string)recusado["charges"][0]["status"]);
            int link = Link(venda, (string)recusado["id"], "CARTAO");
            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacao", new { id = (string)recusado["id"] });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            // The 500 body names the charge status, here DECLINED, and the link stays PENDENTE.
            Assert.Contains("Erro Salvar Pagamento DECLINED", corpo);
            Assert.Equal("PENDENTE", StatusLink(link));

            int outra = banco.NovaVenda("ididioma", "NULL");
            JObject semLink = CriaPedidoPagSeguro(outra);
            // This order is paid, but no link carries its id, so the notification has no sale to
            // save against.
            Assert.Equal(HttpStatusCode.InternalServerError, Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacao", new { id = (string)semLink["id"] }).status);
            // One count over both sales proves that neither failure wrote a payment.
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM cartoesdavenda WHERE IdVenda IN ({venda}, {outra})")));
        }

        /// <summary>
        /// Errors on the gateway side: a validation error comes back inside a 200 reply, a missing
        /// token gives 401, and a short card prefix gives 500.
        /// </summary>
        [Fact]
        public void P9_erros_do_gateway_voltam_ao_chamador()
        {
            int venda = banco.NovaVenda("ididioma", "NULL");
            var semItens = JObject.FromObject(PedidoPagSeguro(venda, "123"));
            // Emptying items makes the gateway reject the order.
            semItens["items"] = new JArray();
            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/pagamentoPagSeguro", semItens, Token("pgs.erro"));
            Assert.Equal(HttpStatusCode.OK, status);
            // The gateway error names the rejected field in parameter_name.
            Assert.Equal("items", (string)JObject.Parse(corpo)["erros"]["error_messages"][0]["parameter_name"]);
            // The same body without a token is refused by the API with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Envia(HttpMethod.Post, "Pagamentos/pagamentoPagSeguro", semItens).status);

            // A two-digit bin, shorter than the six used above, makes the instalment lookup fail
            // with 500 and the #Erro buscar juros PagBank text.
            var juros = Envia(HttpMethod.Post, "Pagamentos/consultaJurosCartao", new { valor = "100.00", bin = "41", maxParcelasCC = "2", maxParcelasSJurosCC = "1" });
            Assert.Equal(HttpStatusCode.InternalServerError, juros.status);
            Assert.Contains("#Erro buscar juros PagBank", juros.corpo);
        }

        #endregion

        #region P10 Pagar.me

        /// <summary>
        /// A Pagar.me card order for the sale: 45000 cents (450.00) in 2 instalments, with the sale
        /// id in the item code; the cvv picks the outcome, 321 paid and 000 refused in the tests
        /// below.
        /// </summary>
        private object PedidoPagarMe(int venda, string cvv) => new
        {
            items = new[] { new { code = venda.ToString(), description = "Hotel Praia", amount = 45000, quantity = 1 } },
            customer = new { name = "Joao Lima", email = "joao@exemplo.com.br", document = "39053344705", type = "individual" },
            payments = new[] { new { payment_method = "credit_card", credit_card = new { installments = 2, statement_descriptor = "AGENCIASOL", card = new { number = "5555444433331111", holder_name = "JOAO LIMA", holder_document = "39053344705", exp_month = 12, exp_year = 2030, cvv } } } },
        };

        /// <summary>
        /// A Pagar.me pix order for 12345 cents, which is saved as 123.45.
        /// </summary>
        private object PedidoPixPagarMe(int venda) => new
        {
            items = new[] { new { code = venda.ToString(), description = "Passeio", amount = 12345, quantity = 1 } },
            customer = new { name = "Rita Alves", email = "rita@exemplo.com.br", document = "39053344705", type = "individual" },
            payments = new[] { new { payment_method = "pix", pix = new { expires_in = 3600 } } },
        };

        /// <summary>
        /// The Pagar.me card path: the order, a webhook carrying the charge as data, and the saved
        /// payment; then an Amex card whose operator account is missing.
        /// </summary>
        [Fact]
        public void P10_pedido_pagarme_e_notificacao_gravam_o_pagamento_da_venda()
        {
            int operadora = Operadora("PM_MASTER_VISA");
            int venda = banco.NovaVenda("ididioma", "NULL");
            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/pagamentoPagarMe", PedidoPagarMe(venda, "321"), Token("pm" + venda));
            Assert.Equal(HttpStatusCode.OK, status);
            JObject pedido = JObject.Parse(corpo);
            Assert.Equal("paid", (string)pedido["status"]);
            Assert.Equal(45000, (int)pedido["amount"]);
            Assert.Equal("Hotel Praia", (string)pedido["items"][0]["description"]);
            // The gateway's reply is logged as RetornoOrder under the order id in Reference.
            Assert.Equal("RetornoOrder", (string)banco.Sql($"SELECT Operacao FROM PagarMeLog WHERE Reference = '{pedido["id"]}'"));

            // Pagar.me card links use type CARTAO_PM, with the order id as reference.
            int link = Link(venda, (string)pedido["id"], "CARTAO_PM");
            // The webhook copies the gateway's shape: an event id, type charge.paid, and the
            // charge from the order reply as data.
            var notificacao = Envia(HttpMethod.Post, "Pagamentos/NotificacaoPagarMe", new { id = "hook_" + venda, type = "charge.paid", data = pedido["charges"][0] });
            Assert.Equal("\"webHook: ok\"", notificacao.corpo);

            JObject pago = Pagamento(venda);
            Assert.Equal(450m, (decimal)pago["nValorCartao"]);
            // 450.00 less the 2% fee for 2 instalments is 441.00.
            Assert.Equal(441m, (decimal)pago["nValorLiquido"]);
            Assert.Equal(2, (int)pago["nNumParcelas"]);
            Assert.Equal(operadora, (int)pago["IdOperadora"]);
            // Masked as for PagSeguro: the first six and last four digits.
            Assert.Equal("555544******1111", (string)pago["nNumeroCartao"]);
            Assert.Equal((string)pedido["charges"][0]["last_transaction"]["acquirer_auth_code"], (string)pago["dsAutorizacao"]);
            Assert.Equal("PAGO", StatusLink(link));
            Assert.Equal((int)pago["IdLancamento"], Convert.ToInt32(banco.Sql($"SELECT idLancamento FROM pagamentosPixPagSeguro WHERE id = {link}")));
            // The webhook is logged under its own event id as RetornoOrderWebHook, apart from the
            // order's log row.
            Assert.Equal("RetornoOrderWebHook", (string)banco.Sql($"SELECT Operacao FROM PagarMeLog WHERE Reference = 'hook_{venda}'"));

            // An Amex card, whose operator account (PM_AMEX) is not set up: the payment is not saved and the link stays pending.
            int outra = banco.NovaVenda("ididioma", "NULL");
            // Anonymous objects are read-only, so the body is turned into a JObject before the
            // Amex number is swapped in.
            JObject amex = JObject.FromObject(PedidoPagarMe(outra, "321"));
            amex["payments"][0]["credit_card"]["card"]["number"] = "378282246310005";
            JObject pedidoAmex = JObject.Parse(Envia(HttpMethod.Post, "Pagamentos/pagamentoPagarMe", amex, Token("pm.amex" + outra)).corpo);
            int linkAmex = Link(outra, (string)pedidoAmex["id"], "CARTAO_PM");
            var semConta = Envia(HttpMethod.Post, "Pagamentos/NotificacaoPagarMe", new { id = "hook_" + outra, type = "charge.paid", data = pedidoAmex["charges"][0] });
            // A missing operator account fails the notification with 500 rather than saving a
            // payment with no operator.
            Assert.Equal(HttpStatusCode.InternalServerError, semConta.status);
            Assert.Equal("PENDENTE", StatusLink(linkAmex));
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM cartoesdavenda WHERE IdVenda = {outra}")));
        }

        /// <summary>
        /// Failures on Pagar.me: a refused card, a body without items, a pending pix charge, and a
        /// webhook claiming paid for a charge that is still pending.
        /// </summary>
        [Fact]
        public void P10_cartao_recusado_pedido_invalido_e_cobranca_nao_paga()
        {
            int venda = banco.NovaVenda("ididioma", "NULL");
            string token = Token("pm.recusa");
            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/pagamentoPagarMe", PedidoPagarMe(venda, "000"), token);
            // A refused card returns 400 with the issuer's text, where PagSeguro answers 200 with
            // erros.
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Contains("Transação recusada pelo emissor", corpo);
            // The count spans the whole log table, so it holds only while this is the one refused
            // Pagar.me order in the shared database.
            Assert.Equal(1, Convert.ToInt32(banco.Sql("SELECT COUNT(*) FROM PagarMeLog WHERE Operacao = 'Retorno_failed'")));

            // A body holding only a customer is rejected with 400, and the reply names items.
            var invalido = Envia(HttpMethod.Post, "Pagamentos/pagamentoPagarMe", new { customer = new { name = "X" } }, token);
            Assert.Equal(HttpStatusCode.BadRequest, invalido.status);
            Assert.Contains("items", invalido.corpo);

            // After the refusal, the same sale gets a pix order, which a PIX_PM link then points
            // to.
            JObject pix = JObject.Parse(Envia(HttpMethod.Post, "Pagamentos/pagamentoPagarMe", PedidoPixPagarMe(venda), token).corpo);
            int link = Link(venda, (string)pix["id"], "PIX_PM");
            var pendente = new { id = "hook_p" + venda, type = "charge.pending", data = pix["charges"][0] };
            // charge.pending is acknowledged but changes nothing.
            Assert.Equal("\"webHook: ok\"", Envia(HttpMethod.Post, "Pagamentos/NotificacaoPagarMe", pendente).corpo);
            Assert.Equal("PENDENTE", StatusLink(link));

            // a notification that says paid while Pagar.me has the charge pending
            pix["charges"][0]["status"] = "paid";
            // Payer data makes the edited charge look complete; the assertions after it show that
            // the saved state follows the charge as Pagar.me holds it, not the webhook's data.
            pix["charges"][0]["last_transaction"]["payer"] = JObject.FromObject(new { name = "Rita Alves", document = "39053344705" });
            Envia(HttpMethod.Post, "Pagamentos/NotificacaoPagarMe", new { id = "hook_f" + venda, type = "charge.paid", data = pix["charges"][0] });
            Assert.Equal("PENDENTE", StatusLink(link));
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM cartoesdavenda WHERE IdVenda = {venda}")));
        }

        /// <summary>
        /// A pix charge paid through Pagar.me is booked to the PIX_PM account instead of a card
        /// operator.
        /// </summary>
        [Fact]
        public void P10_pix_pago_vai_para_a_conta_pix()
        {
            int conta = Operadora("PIX_PM");
            int venda = banco.NovaVenda("ididioma", "NULL");
            JObject pedido = JObject.Parse(Envia(HttpMethod.Post, "Pagamentos/pagamentoPagarMe", PedidoPixPagarMe(venda), Token("pm.pix")).corpo);
            int link = Link(venda, (string)pedido["id"], "PIX_PM");
            // Pays the pix charge at the services host as the payer would, with a name padded by
            // spaces; the charge returned becomes the webhook's data.
            JToken cobranca = Servico(HttpMethod.Post, $"pagarme/charges/{pedido["charges"][0]["id"]}/pix", new { name = " Rita Alves ", document = "39053344705" });
            Assert.Equal("\"webHook: ok\"", Envia(HttpMethod.Post, "Pagamentos/NotificacaoPagarMe", new { id = "hook_pix" + venda, type = "charge.paid", data = cobranca }).corpo);
            JObject pago = Pagamento(venda);
            Assert.Equal(123.45m, (decimal)pago["nValorCartao"]);
            // For pix, the account's person id lands in idContaContabil.
            Assert.Equal(conta, (int)pago["idContaContabil"]);
            // The authorisation is PIX followed by the provider's transaction id.
            Assert.Equal("PIX " + cobranca["last_transaction"]["pix_provider_tid"], (string)pago["dsAutorizacao"]);
            // The padded payer name is saved trimmed.
            Assert.Equal("Rita Alves", (string)pago["dsnome"]);
            Assert.Equal("PAGO", StatusLink(link));
        }

        #endregion

        #region P11 Mercado Pago

        /// <summary>
        /// Creates a Mercado Pago payment straight at the services host and returns its numeric id:
        /// 520.50 in 4 instalments, with the sale id as external_reference. In these tests the
        /// holder name APRO gets a saved payment and OTHE a refused one, and metodo pix makes a pix
        /// payment.
        /// </summary>
        private long PagamentoMercadoPago(int venda, string metodo, string titular) => (long)Servico(HttpMethod.Post, "mercadopago/v1/payments", new
        {
            transaction_amount = 520.50m, installments = 4, payment_method_id = metodo, token = "5031433215406351",
            cardholder = new { name = titular }, external_reference = venda.ToString(),
            payer = new { email = "lia@exemplo.com.br", first_name = "Lia", last_name = "Costa", identification = new { type = "CPF", number = "39053344705" } },
        })["id"];

        /// <summary>
        /// Mercado Pago has no order step through the API: the payment already exists at the
        /// gateway, and the notification names it by id.
        /// </summary>
        [Fact]
        public void P11_notificacao_mercadopago_grava_o_pagamento_credenciado()
        {
            int operadora = Operadora("MERCADOPAGO");
            int venda = banco.NovaVenda("ididioma", "NULL");
            long id = PagamentoMercadoPago(venda, "master", "APRO");
            // Mercado Pago links use the payment id as reference and type CREDIT_CARD.
            int link = Link(venda, id.ToString(), "CREDIT_CARD");

            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacaoMercadoPago", new { action = "payment.updated", data = new { id = id.ToString() } });
            Assert.Equal("\"webHook: ok\"", corpo);
            JObject pago = Pagamento(venda);
            Assert.Equal(520.50m, (decimal)pago["nValorCartao"]);
            // 520.50 × 0.98 = 510.09.
            Assert.Equal(510.09m, (decimal)pago["nValorLiquido"]);
            Assert.Equal(4, (int)pago["nNumParcelas"]);
            Assert.Equal(operadora, (int)pago["IdOperadora"]);
            // Masked from the 16-digit token: the first six and last four digits.
            Assert.Equal("503143******6351", (string)pago["nNumeroCartao"]);
            // The payer's CPF is saved in dscpfcnpj.
            Assert.Equal("39053344705", (string)pago["dscpfcnpj"]);
            Assert.Equal("PAGO", StatusLink(link));
        }

        /// <summary>
        /// Unlike PagSeguro, these notifications answer webHook: ok even when nothing is saved.
        /// </summary>
        [Fact]
        public void P11_pagamento_recusado_ou_desconhecido_nao_grava_e_pix_vai_para_a_conta_pix()
        {
            Operadora("MERCADOPAGO");
            int venda = banco.NovaVenda("ididioma", "NULL");
            long recusado = PagamentoMercadoPago(venda, "master", "OTHE");
            int link = Link(venda, recusado.ToString(), "CREDIT_CARD");
            // A body with only data.id is enough; action is left out.
            Assert.Equal("\"webHook: ok\"", Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacaoMercadoPago", new { data = new { id = recusado.ToString() } }).corpo);
            // An id the gateway doesn't hold is acknowledged too.
            Assert.Equal("\"webHook: ok\"", Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacaoMercadoPago", new { data = new { id = "999" } }).corpo);
            Assert.Equal("PENDENTE", StatusLink(link));
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM cartoesdavenda WHERE IdVenda = {venda}")));

            // Pix payments book to the PIXMP account, which is set up only at this point.
            int conta = Operadora("PIXMP");
            int vendaPix = banco.NovaVenda("ididioma", "NULL");
            // A pix payment is created with an empty holder name.
            long pix = PagamentoMercadoPago(vendaPix, "pix", "");
            int linkPix = Link(vendaPix, pix.ToString(), "PIX");
            Assert.Equal("\"webHook: ok\"", Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacaoMercadoPago", new { data = new { id = pix.ToString() } }).corpo);
            JObject pago = Pagamento(vendaPix);
            Assert.Equal(conta, (int)pago["idContaContabil"]);
            Assert.Equal("PIX " + pix, (string)pago["dsAutorizacao"]);
            // The saved name comes from the payer's first and last names.
            Assert.Equal("Lia Costa", (string)pago["dsnome"]);
            Assert.Equal("PAGO", StatusLink(linkPix));
        }

        #endregion

        #region P12 Cielo

        /// <summary>
        /// A Cielo sale body for 25990 cents (259.90) in 2 instalments with capture, and the sale
        /// id as MerchantOrderId; the security code picks the outcome, 123 captured and 000 denied.
        /// </summary>
        private object VendaCielo(int venda, string codigo) => new
        {
            MerchantOrderId = venda.ToString(),
            Customer = new { Name = "Ana Paula", Identity = "39053344705", Email = "ana@exemplo.com.br" },
            Payment = new { Type = "CreditCard", Amount = 25990, Installments = 2, Capture = true, SoftDescriptor = "AGENCIASOL", CreditCard = new { CardNumber = "4024007197692931", Holder = "ANA PAULA", ExpirationDate = "12/2030", SecurityCode = codigo, Brand = "Visa" } },
        };

        [Fact]
        public void P12_venda_cielo_e_notificacao_gravam_o_pagamento_da_venda()
        {
            int operadora = Operadora("CIELO");
            int venda = banco.NovaVenda("ididioma", "NULL");
            // PagamentoCielo is called without a token and still answers 200.
            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/PagamentoCielo", VendaCielo(venda, "123"));
            Assert.Equal(HttpStatusCode.OK, status);
            JObject resposta = JObject.Parse(corpo);
            // Status 2 with the whole amount captured is the success case; the denied test sees 3.
            Assert.Equal(2, (int)resposta["Payment"]["Status"]);
            Assert.Equal(25990, (int)resposta["Payment"]["CapturedAmount"]);
            string pagamento = (string)resposta["Payment"]["PaymentId"];
            // Cielo writes its log to the PagSeguro log table, with a CIELO_ prefix, keyed by the
            // sale id.
            Assert.Equal("CIELO_RetornoOrder", (string)banco.Sql($"SELECT Operacao FROM PagSeguroLog WHERE idPagSeguro = '{venda}'"));

            int link = Link(venda, pagamento, "CARTAO");
            // The notification names the payment and a ChangeType of 1.
            var notificacao = Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacaoCielo", new { PaymentId = pagamento, ChangeType = 1 });
            Assert.Equal(HttpStatusCode.OK, notificacao.status);
            Assert.Contains("OK", notificacao.corpo);
            JObject pago = Pagamento(venda);
            Assert.Equal(259.90m, (decimal)pago["nValorCartao"]);
            // 259.90 × 0.98 = 254.702, saved as 254.70.
            Assert.Equal(254.70m, (decimal)pago["nValorLiquido"]);
            Assert.Equal(operadora, (int)pago["IdOperadora"]);
            Assert.Equal("402400******2931", (string)pago["nNumeroCartao"]);
            // For Cielo, the saved name is the card holder's.
            Assert.Equal("ANA PAULA", (string)pago["dsnome"]);
            Assert.Equal((string)resposta["Payment"]["AuthorizationCode"], (string)pago["dsAutorizacao"]);
            Assert.Equal("PAGO", StatusLink(link));
        }

        [Fact]
        public void P12_venda_negada_desconhecida_ou_invalida()
        {
            Operadora("CIELO");
            int venda = banco.NovaVenda("ididioma", "NULL");
            JObject negada = JObject.Parse(Envia(HttpMethod.Post, "Pagamentos/PagamentoCielo", VendaCielo(venda, "000")).corpo);
            Assert.Equal(3, (int)negada["Payment"]["Status"]);
            int link = Link(venda, (string)negada["Payment"]["PaymentId"], "CARTAO");
            // The notification for the denied payment fails with 500 and Não Autorizada, and the
            // link stays pending.
            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacaoCielo", new { PaymentId = (string)negada["Payment"]["PaymentId"] });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("Não Autorizada", corpo);
            Assert.Equal("PENDENTE", StatusLink(link));

            // A random payment id gets the gateway's Transaction not found text back.
            Assert.Contains("Transaction not found", Envia(HttpMethod.Post, "Pagamentos/ReceberNotificacaoCielo", new { PaymentId = Guid.NewGuid() }).corpo);
            var invalida = JObject.FromObject(VendaCielo(venda, "123"));
            // Without MerchantOrderId the gateway refuses the sale.
            invalida.Remove("MerchantOrderId");
            var erro = Envia(HttpMethod.Post, "Pagamentos/PagamentoCielo", invalida);
            Assert.Equal(HttpStatusCode.BadRequest, erro.status);
            // The 400 body is the gateway's error code and message joined by a colon.
            Assert.Equal("122 : MerchantOrderId is required", erro.corpo);
        }

        #endregion

        #region P13 Links de pagamento

        /// <summary>
        /// Link lookups import the payment on the first call and refuse a second call for a link
        /// that is already paid.
        /// </summary>
        [Fact]
        public void P13_consulta_do_link_importa_o_pagamento_e_recusa_link_pago()
        {
            Operadora("PGS_VISA_MASTERCARD");
            int venda = banco.NovaVenda("ididioma", "NULL");
            JObject pedido = CriaPedidoPagSeguro(venda);
            int link = Link(venda, (string)pedido["id"], "CARTAO");

            // consultaPagamentos takes the link id in the path and no token, and answers an array
            // whose first item holds status.
            JObject consulta = (JObject)JArray.Parse(Envia(HttpMethod.Get, "Pagamentos/consultaPagamentos/" + link, null).corpo)[0];
            Assert.StartsWith($"LINK: {link} importado: Pedido {pedido["id"]} importado no pagamento ", (string)consulta["status"]);
            Assert.Equal("PAGO", StatusLink(link));
            Assert.Equal(300m, (decimal)Pagamento(venda)["nValorCartao"]);
            // The same lookup for the same link is now refused.
            JObject pago = (JObject)JArray.Parse(Envia(HttpMethod.Get, "Pagamentos/consultaPagamentos/" + link, null).corpo)[0];
            // The 412 is reported inside the body under Status Code:, and status names the link as
            // PAGO.
            Assert.Equal(412, (int)pago["Status Code:"]);
            Assert.Equal($"Link {link} está PAGO", (string)pago["status"]);

            // The same lookup for a Mercado Pago link, with a token.
            Operadora("MERCADOPAGO");
            string token = Token("p13.links");
            int vendaMP = banco.NovaVenda("ididioma", "NULL");
            long mp = PagamentoMercadoPago(vendaMP, "visa", "APRO");
            int linkMP = Link(vendaMP, mp.ToString(), "CREDIT_CARD");
            // ConsultarLinkPagamentos needs a token; for Mercado Pago the status text names the
            // payment id rather than an order.
            var (status, corpo) = Envia(HttpMethod.Get, "Pagamentos/ConsultarLinkPagamentos/" + linkMP, null, token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.StartsWith($"LINK: {linkMP} : Pagamento {mp} importado no pagamento ", (string)JArray.Parse(corpo)[0]["status"]);
            Assert.Equal("PAGO", StatusLink(linkMP));
        }

        [Fact]
        public void P13_link_pagseguro_pelo_portal_e_link_inexistente()
        {
            Operadora("PGS_VISA_MASTERCARD");
            string token = Token("p13.portal");
            int venda = banco.NovaVenda("ididioma", "NULL");
            JObject pedido = CriaPedidoPagSeguro(venda);
            int link = Link(venda, (string)pedido["id"], "CARTAO");
            // For a PagSeguro link this route answers only Pagamento Efetuado, and the payment is
            // still saved.
            var resposta = Envia(HttpMethod.Get, "Pagamentos/ConsultarLinkPagamentos/" + link, null, token);
            Assert.Equal($"LINK: {link} Pagamento Efetuado.", (string)JArray.Parse(resposta.corpo)[0]["status"]);
            Assert.Equal(300m, (decimal)Pagamento(venda)["nValorCartao"]);
            Assert.Equal("PAGO", StatusLink(link));

            // 999999 stands for a link id with no row; this answer uses the key Mensagem rather
            // than status.
            Assert.Equal("Sem Pagamentos para importar", (string)JArray.Parse(Envia(HttpMethod.Get, "Pagamentos/consultaPagamentos/999999", null).corpo)[0]["Mensagem"]);
            // The portal route without a token gives 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Envia(HttpMethod.Get, "Pagamentos/ConsultarLinkPagamentos/" + link, null).status);

            // An Elo card, whose operator account (PGS_OUTRAS) is not set up: the save fails and the answer says so.
            int outra = banco.NovaVenda("ididioma", "NULL");
            JObject elo = JObject.FromObject(PedidoPagSeguro(outra, "123"));
            // The swapped card number changes the brand, which sends the payment to the PGS_OUTRAS
            // account.
            elo["pagamentos"][0]["metodo_pagamento"]["cartao"]["encrypted"] = "6062825624254001";
            JObject pedidoElo = JObject.Parse(Envia(HttpMethod.Post, "Pagamentos/pagamentoPagSeguro", elo, Token("p13.elo")).corpo);
            int linkElo = Link(outra, (string)pedidoElo["id"], "CARTAO");
            JObject erro = (JObject)JArray.Parse(Envia(HttpMethod.Get, "Pagamentos/ConsultarLinkPagamentos/" + linkElo, null, token).corpo)[0];
            Assert.DoesNotContain("Pagamento Efetuado", erro.ToString());
            // The failure comes back under Mensagem Erro and names the missing account key.
            Assert.Contains("PGS_OUTRAS", (string)erro["Mensagem Erro"]);
            Assert.Equal("PENDENTE", StatusLink(linkElo));
        }

        #endregion

        #region P14 Turpag, financiamentos e MultiPag

        /// <summary>
        /// Turpag payments are pulled rather than pushed: the import reads them from the gateway,
        /// and the test shows that only the approved one is saved, and only once.
        /// </summary>
        [Fact]
        public void P14_importa_pagamentos_turpag_uma_vez()
        {
            int operadora = Operadora("TURPAG");
            int venda = banco.NovaVenda("ididioma", "NULL");
            // An approved payment of 800.00 in 5 instalments, referenced to the sale.
            JToken turpag = Servico(HttpMethod.Post, "turpag/pagamentos", new { pag_referencia = venda, pag_nome = "Caio Reis", pag_email = "caio@exemplo.com.br", pag_documento = "39053344705", cartao = "4111111111111111", cvv = "123", valor = 800.00m, parcelas = 5 });
            // A second payment for the same sale with cvv 000, which the import leaves out.
            Servico(HttpMethod.Post, "turpag/pagamentos", new { pag_referencia = venda, pag_nome = "Caio Reis", cartao = "4111111111111111", cvv = "000", valor = 10m });
            string autorizacao = (string)turpag["transacoes"][0]["tra_autorizacao_arp"];
            string token = Token("p14.turpag");

            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/ImportaTurpag", null, token);
            Assert.Equal(HttpStatusCode.OK, status);
            // Only the approved payment's authorisation code is listed as imported.
            Assert.Equal(new[] { autorizacao }, JArray.Parse(corpo)[0]["Importadas"].Select(a => (string)a));
            JObject pago = Pagamento(venda);
            Assert.Equal(800m, (decimal)pago["nValorCartao"]);
            // 800.00 less 2% is 784.00.
            Assert.Equal(784m, (decimal)pago["nValorLiquido"]);
            Assert.Equal(5, (int)pago["nNumParcelas"]);
            Assert.Equal(operadora, (int)pago["IdOperadora"]);
            // The transaction's NSU becomes the localizador.
            Assert.Equal((string)turpag["transacoes"][0]["tra_nsu"], (string)pago["localizador"]);

            // A second import finds nothing new, so the payment is not saved twice.
            Assert.Empty(JArray.Parse(Envia(HttpMethod.Post, "Pagamentos/ImportaTurpag", null, token).corpo)[0]["Importadas"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Envia(HttpMethod.Post, "Pagamentos/ImportaTurpag", null).status);
        }

        /// <summary>
        /// Overdue financing for one client: only open accounts due before the cutoff, each with
        /// what is left open after payments.
        /// </summary>
        [Fact]
        public void P14_financiamentos_vencidos_do_cliente()
        {
            // A person in both the CLI and FIN categories.
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Cliente Financiado', 'CLI,FIN')");
            // An open receivable (tpconta 1, naberfech 0) of 500 due before the cutoff, with its
            // sale, title and instalment fields set.
            int vencida = banco.Id($"INSERT INTO contas (idcreddev, tpconta, naberfech, dtvencimento, vltitulo, idvenda, idtitulo, idparcela) VALUES ({cliente}, 1, 0, '2024-03-10', 500, 1, 1, 1)");
            // 120 is paid on it, so the open value is 500 − 120 = 380.
            banco.Sql($"INSERT INTO pagamentos (idconta, nvalor) VALUES ({vencida}, 120)");
            banco.Sql($"INSERT INTO contas (idcreddev, tpconta, naberfech, dtvencimento, vltitulo) VALUES ({cliente}, 1, 0, '2024-05-10', 500)");   // not due yet
            banco.Sql($"INSERT INTO contas (idcreddev, tpconta, naberfech, dtvencimento, vltitulo) VALUES ({cliente}, 1, 1, '2024-02-10', 500)");   // closed

            string token = Token("p14.fin");
            // This GET carries a JSON body, so the request is built with banco.Pedido and its
            // content set here rather than through Envia.
            var pedido = banco.Pedido(HttpMethod.Get, "Pagamentos/apiFinanciamentosVencidos", token);
            // The cutoff falls between the overdue account and the one not yet due; the closed
            // account is older, but naberfech 1 keeps it out.
            pedido.Content = new StringContent($"{{\"idPessoa\": \"{cliente}\", \"dtVencimento\": \"2024-04-01\"}}", Encoding.UTF8, "application/json");
            var lista = JArray.Parse(banco.Api.SendAsync(pedido).Result.Content.ReadAsStringAsync().Result);
            Assert.Single(lista);
            Assert.Equal(vencida, (int)lista[0]["idconta"]);
            Assert.Equal(380m, (decimal)lista[0]["vlaberto"]);

            // The same lookup without a body, from the query string (typed JSON, as the host wants of a GET).
            var semCorpo = banco.Pedido(HttpMethod.Get, $"Pagamentos/apiFinanciamentosVencidos?idPessoa={cliente}&dtVencimento=2024-04-01", token);
            // An empty body with a JSON content type, so the filters come from the query string.
            semCorpo.Content = new StringContent("", Encoding.UTF8, "application/json");
            var resposta = banco.Api.SendAsync(semCorpo).Result;
            Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
            // Both forms must return the same list, compared as serialised JSON.
            Assert.Equal(lista.ToString(), JArray.Parse(resposta.Content.ReadAsStringAsync().Result).ToString());
        }

        /// <summary>
        /// MultiPag lists each account in a lot with what is left to pay, the requested pay date
        /// and the beneficiary's payment details.
        /// </summary>
        [Fact]
        public void P14_multipag_lista_os_pagamentos_do_lote()
        {
            // A supplier with a pix key of type EMAIL and bank deposit details.
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao, dscpfcnpj, ChavePix, dsTipoChavePix, dsBancoDeposito, dsAgenciaDeposito, dsContaDeposito, nContaDepositoDig) VALUES ('Hotel Mar', '11222333000181', 'pix@hotelmar.com', 'EMAIL', '341', '1234', '56789', '0')");
            // A payable account (tpconta 2) of 1500 with no currency.
            int conta = banco.Id($"INSERT INTO contas (idcreddev, tpconta, naberfech, dtvencimento, vltitulo, nrfatura, idmoeda) VALUES ({fornecedor}, 2, 0, '2024-06-15', 1500, 77, NULL)");
            // 500 is already paid, so the amount listed is 1500 − 500 = 1000.
            banco.Sql($"INSERT INTO pagamentos (idconta, nvalor) VALUES ({conta}, 500)");
            // Puts the account in lot 4141, to be paid by PIX from bank 3.
            banco.Sql($"INSERT INTO MultiPagLotes (idLote, idconta, idBancoPagante, dsFormaPagamento) VALUES (4141, {conta}, 3, 'PIX')");
            string token = Token("p14.multipag");

            var (status, corpo) = Envia(HttpMethod.Post, "Pagamentos/MultiPag", new { Lote = 4141, DataPagamento = "2024-06-14" }, token);
            Assert.Equal(HttpStatusCode.OK, status);
            JObject pagamento = (JObject)JArray.Parse(corpo).Single();
            // The account id comes back as text in id_briverix.
            Assert.Equal(conta.ToString(), (string)pagamento["id_briverix"]);
            Assert.Equal(1000m, (decimal)pagamento["amount"]);
            // due_date is the account's due date and payment_date the requested one, both as
            // yyyy-MM-dd.
            Assert.Equal("2024-06-15", (string)pagamento["due_date"]);
            Assert.Equal("2024-06-14", (string)pagamento["payment_date"]);
            Assert.Equal("Hotel Mar", (string)pagamento["beneficiary"]["name"]);
            Assert.Equal("pix@hotelmar.com", (string)pagamento["payment_details"]["pix_key"]);
            // The lot pays by PIX, so there is no barcode.
            Assert.Null((string)pagamento["payment_details"]["barcode"]);

            // An unknown lot gives an empty array, not an error.
            Assert.Empty(JArray.Parse(Envia(HttpMethod.Post, "Pagamentos/MultiPag", new { Lote = 4242, DataPagamento = "2024-06-14" }, token).corpo));
            // Without DataPagamento the answer contains Data inv.
            Assert.Contains("Data inv", Envia(HttpMethod.Post, "Pagamentos/MultiPag", new { Lote = 4141 }, token).corpo);
            // A call with no body gets 400.
            Assert.Equal(HttpStatusCode.BadRequest, Envia(HttpMethod.Post, "Pagamentos/MultiPag", null, token).status);
        }

        #endregion
    }
}
