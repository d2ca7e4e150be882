/*
 * Tests the Vendas HTTP routes end to end. Each test seeds rows through the shared Banco fixture
 * with raw SQL, gets a bearer token for a fresh user with Token, sends requests through banco.Api
 * with Chama, and checks the JSON answer and, for routes that write, the rows left behind.
 * Cadastro, Itens, ItemJson and VendaReceptiva build the sales, statuses, tariffs and request
 * bodies that the receptive-sale tests share. The tests run in the "banco" collection, so they
 * share one database. Each test uses its own suffix in names and logins, and its lookups filter by
 * those values.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>P2-P5: the Vendas/… routes (VendasController), through the joined API.</summary>
    [Collection("banco")]
    public class VendasApiTests
    {
        /// <summary>
        /// The collection fixture that xUnit injects. It gives the SQL helpers (Id, Sql, Tabela,
        /// NovaVenda), user and token creation, and the HTTP client used by every test here.
        /// </summary>
        private readonly Banco banco;
        public VendasApiTests(Banco banco) { this.banco = banco; }

        /// <summary>A user (whose person is idpessoa, when given) signed in; its token.</summary>
        private string Token(string login, int idpessoa = 0)
        {
            // The password "x" is the one that PedeToken sends below, so the user can sign in
            // right after it is created.
            int id = banco.NovoUsuario(login, "x");
            // With the default 0 the user keeps whatever idpessoa NovoUsuario gave it. The guide
            // routes in P2 need the link so they can find the guide's services.
            if (idpessoa != 0)
                banco.Sql($"UPDATE usuarios SET idpessoa = {idpessoa} WHERE idusuario = {id}");
            // The token comes from the JSON body that PedeToken returns, read from its
            // access_token field.
            return (string)banco.PedeToken(login, "x").corpo["access_token"];
        }

        /// <summary>The answer's status and body of a request with this token and JSON body (none when null).</summary>
        private (HttpStatusCode status, string corpo) Chama(HttpMethod metodo, string url, string token, string json = null)
        {
            // banco.Pedido attaches the token. The tests pass null for it to check that the
            // authorized routes answer 401.
            var pedido = banco.Pedido(metodo, url, token);
            // GET routes and the POSTs that need no input get no content at all, rather than an
            // empty JSON body.
            if (json != null)
                pedido.Content = new StringContent(json, Encoding.UTF8, "application/json");
            // The call blocks on Result. HttpClient.SendAsync does not throw on error statuses, so
            // 401 and 500 answers come back as values the tests can compare.
            var resposta = banco.Api.SendAsync(pedido).Result;
            return (resposta.StatusCode, resposta.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Inserts a vendaitens row for the sale and sequence and returns the key from banco.Id,
        /// which later tests use as IDITEM. colunas and valores must list the same fields in the
        /// same order.
        /// </summary>
        private int Item(int venda, int seq, string colunas, string valores) =>
            banco.Id($"INSERT INTO vendaitens (IDVENDA, IDSEQITENS, {colunas}) VALUES ({venda}, {seq}, {valores})");

        [Fact]
        public void P2_vendas_dados_status_tarifario_e_pax_do_guia()
        {
            // The guide is a person row, and the user is linked to it at the next line, so the
            // routes can find this guide's services from the token alone.
            int guia = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Guia P2')");
            string token = Token("guia.p2", guia);
            int servico = banco.Id("INSERT INTO Servicos (dsNome) VALUES ('City tour P2')");
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Receptivo P2')");
            // The presentation date is tomorrow because the second test shows that an item dated
            // yesterday is left out of these lists.
            string amanha = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            // nSistema 1 marks the sale as receptive. nSituacao 1 keeps it active, unlike the
            // cancelled sale with 3 in the next test.
            int venda = banco.NovaVenda("nSistema, nSituacao, dsNomePax", "1, 1, 'ANA P2'");
            // NPAX 2 matches the two passengers inserted on the next line, and the route returns
            // it as nPax.
            int item = Item(venda, 1, "IDSERVICO, IDGUIA, DATAAPRESENTACAO, HORAAPRESENTACAO, NPAX", $"{servico}, {guia}, '{amanha}', '08:30', 2");
            // Both passengers point at the same item and sequence 1. They are listed in this order
            // and are expected back as ANA then BIA at the BuscaListaPax check.
            banco.Sql($"INSERT INTO vendapax (idVenda, IDITEM, idSeqItens, idSeqPax, dsNome, dsTipoPax) VALUES ({venda}, {item}, 1, 1, 'ANA P2', 'ADT'), ({venda}, {item}, 1, 2, 'BIA P2', 'CHD')");
            // The route must return the internal flag CONFIRMADO next to the status's own key.
            int status = banco.Id("INSERT INTO statusservicos (dsNome, flinterno) VALUES ('Confirmado P2', 'CONFIRMADO')");
            // The adult and child values 120 and 60 come back from GetTarifario as ADTVenda and
            // CHDVenda.
            int tarifa = banco.Id($"INSERT INTO tarifaservicos (idservico, idfornecedor, nValorADT, nValorCHD) VALUES ({servico}, {fornecedor}, 120, 60)");

            var (s1, vendas) = Chama(HttpMethod.Post, "Vendas/BuscaVendasporUsuario", token);
            Assert.Equal(HttpStatusCode.OK, s1);
            // Assert.Single proves that the route lists services by the person behind the token:
            // the new guide has exactly one item.
            var servicoDoGuia = Assert.Single(JArray.Parse(vendas));
            // Ids are compared as strings, so the check holds whether the JSON carries them as
            // numbers or as text.
            Assert.Equal(venda.ToString(), (string)servicoDoGuia["idVenda"]);
            Assert.Equal("City tour P2", (string)servicoDoGuia["servico"]);
            Assert.Equal("2", (string)servicoDoGuia["nPax"]);

            var dados = JArray.Parse(Chama(HttpMethod.Get, "Vendas/DadosDoUsuario", token).corpo);
            Assert.Equal("guia.p2", (string)dados[0]["nmusuario"]);
            Assert.Equal(guia.ToString(), (string)dados[0]["idpessoa"]);

            // StatusServicos is called without a token and still answers. It is the only route
            // here not in the 401 list of the next test. Contains is used because other tests add
            // statuses too.
            var statuses = JArray.Parse(Chama(HttpMethod.Get, "Vendas/StatusServicos", null).corpo);
            Assert.Contains(statuses, st => (string)st["idstatusservico"] == status.ToString() && (string)st["flinterno"] == "CONFIRMADO");

            var tarifario = JArray.Parse(Chama(HttpMethod.Get, "Vendas/GetTarifario", token).corpo);
            // Tariffs from every test are listed, so the one created here is picked out by its key
            // and must appear exactly once.
            var t = Assert.Single(tarifario, x => (string)x["idTarifario"] == tarifa.ToString());
            Assert.Equal("City tour P2", (string)t["servico"]);
            Assert.Equal("Receptivo P2", (string)t["fornecedor"]);
            Assert.Equal(120m, (decimal)t["ADTVenda"]);
            Assert.Equal(60m, (decimal)t["CHDVenda"]);

            // The body is built with doubled braces, which an interpolated string needs for
            // literal { and }, and it carries the date and the guide's id.
            var pax = JArray.Parse(Chama(HttpMethod.Post, "Vendas/BuscaListaPax", token, $"{{\"dataServico\": \"{amanha}\", \"idguia\": {guia}}}").corpo);
            // Names are compared in sequence, so the order of the passengers is part of the
            // expected result.
            Assert.Equal(new[] { "ANA P2", "BIA P2" }, pax.Select(p => (string)p["nmPax"]));
            Assert.All(pax, p => Assert.Equal("City tour P2", (string)p["servico"]));
        }

        [Fact]
        public void P2_rotas_autorizadas_recusam_sem_token_e_so_listam_o_que_e_do_guia()
        {
            // Each of the four authorized routes gets the body "{}" and no token, and each must
            // answer 401.
            foreach (var (metodo, url) in new[] { (HttpMethod.Post, "Vendas/BuscaVendasporUsuario"), (HttpMethod.Get, "Vendas/DadosDoUsuario"),
                                                  (HttpMethod.Get, "Vendas/GetTarifario"), (HttpMethod.Post, "Vendas/BuscaListaPax") })
                Assert.Equal(HttpStatusCode.Unauthorized, Chama(metodo, url, null, "{}").status);

            // Services of another guide, cancelled sales and past dates are left out.
            int guia = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Guia P2b')");
            int outro = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Outro guia P2b')");
            string token = Token("guia.p2b", guia);
            string amanha = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            // This item is tomorrow's and in an active sale, but it belongs to another guide.
            Item(banco.NovaVenda("nSistema, nSituacao", "1, 1"), 1, "IDGUIA, DATAAPRESENTACAO", $"{outro}, '{amanha}'");
            // nSituacao 3 is the cancelled sale. Its item has the right guide and date, and it has
            // a passenger, so only the cancellation keeps it out of both lists.
            int cancelada = banco.NovaVenda("nSistema, nSituacao", "1, 3");
            int item = Item(cancelada, 1, "IDGUIA, DATAAPRESENTACAO", $"{guia}, '{amanha}'");
            banco.Sql($"INSERT INTO vendapax (idVenda, IDITEM, idSeqItens, idSeqPax, dsNome) VALUES ({cancelada}, {item}, 1, 1, 'CANCELADO P2b')");
            // Right guide and active sale, but dated yesterday.
            Item(banco.NovaVenda("nSistema, nSituacao", "1, 1"), 1, "IDGUIA, DATAAPRESENTACAO", $"{guia}, '{DateTime.Today.AddDays(-1):yyyy-MM-dd}'");
            // None of the three items qualifies, so both lists come back as empty arrays rather
            // than errors.
            Assert.Empty(JArray.Parse(Chama(HttpMethod.Post, "Vendas/BuscaVendasporUsuario", token).corpo));
            Assert.Empty(JArray.Parse(Chama(HttpMethod.Post, "Vendas/BuscaListaPax", token, $"{{\"dataServico\": \"{amanha}\", \"idguia\": {guia}}}").corpo));
        }

        /// <summary>A receptive sale, a CONFIRMADO and a REMARCACAO status and a tariff of a service and supplier.</summary>
        private (int venda, int confirmado, int remarcacao, int tarifa, int servico, int fornecedor) Cadastro(string sufixo)
        {
            // The suffix keeps the service, supplier and status names of each test apart in the
            // shared database.
            int servico = banco.Id($"INSERT INTO Servicos (dsNome) VALUES ('Passeio {sufixo}')");
            int fornecedor = banco.Id($"INSERT INTO pessoas (dsRazao) VALUES ('Fornecedor {sufixo}')");
            // An active receptive sale, with its emission date fixed.
            int venda = banco.NovaVenda("nSistema, nSituacao, dDataEmissao", "1, 1, '2024-05-10'");
            // The internal flags CONFIRMADO and REMARCACAO decide how CadastrarVendasReceptivo
            // treats the discount and the item's date.
            int confirmado = banco.Id($"INSERT INTO statusservicos (dsNome, flinterno) VALUES ('Confirmado {sufixo}', 'CONFIRMADO')");
            int remarcacao = banco.Id($"INSERT INTO statusservicos (dsNome, flinterno) VALUES ('Remarcado {sufixo}', 'REMARCACAO')");
            // The 100 and 50 here equal the ADTVenda and CHDVenda values that ItemJson sends.
            int tarifa = banco.Id($"INSERT INTO tarifaservicos (idservico, idfornecedor, nValorADT, nValorCHD) VALUES ({servico}, {fornecedor}, 100, 50)");
            return (venda, confirmado, remarcacao, tarifa, servico, fornecedor);
        }

        /// <summary>
        /// Builds the body {"Venda": id, "Itens": [...]} from the given item objects. With no items
        /// the array is empty.
        /// </summary>
        private static string Itens(int venda, params string[] itens) => $"{{\"Venda\": {venda}, \"Itens\": [{string.Join(",", itens)}]}}";

        /// <summary>
        /// Each item carries 2 adults and 1 child at 100 and 50, with an adult discount of 10. seq
        /// 0 asks for a new item, and a positive seq names an existing item of the sale. The date
        /// and hour fill both the presentation and the service fields.
        /// </summary>
        private static string ItemJson(int status, int tarifa, string dia = "2024-06-01", string hora = "08:00", int seq = 0) =>
            $"{{\"idStatusServico\": {status}, \"idSeqItens\": {seq}, \"idTarifario\": {tarifa}, \"DataReserva\": \"2024-05-10\", \"DataApresentacao\": \"{dia}\", " +
            $"\"HoraApresentacao\": \"{hora}\", \"DataServico\": \"{dia}\", \"HoraServico\": \"{hora}\", \"Adulto\": 2, \"CHD\": 1, " +
            "\"ADTVenda\": 100, \"CHDVenda\": 50, \"ADTDesconto\": 10, \"CHDDesconto\": 0}";

        [Fact]
        public void P3_cadastra_item_da_venda_receptiva_com_tarifa_e_desconto()
        {
            var c = Cadastro("P3");
            string token = Token("guia.p3");

            // The route path ends with a slash, as in every call to this route.
            var (status, corpo) = Chama(HttpMethod.Post, "Vendas/CadastrarVendasReceptivo/", token, Itens(c.venda, ItemJson(c.confirmado, c.tarifa)));
            Assert.Equal(HttpStatusCode.OK, status);
            // codigoretorno "0" is the success answer. The request without items at the end of
            // this file gets "1".
            Assert.Equal("0", (string)JObject.Parse(corpo)["codigoretorno"]);

            // Single checks that the route added exactly one item to a sale that had none.
            var item = banco.Tabela($"SELECT * FROM vendaitens WHERE IDVENDA = {c.venda}").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(c.servico, Convert.ToInt32(item["IDSERVICO"]));
            Assert.Equal(c.fornecedor, Convert.ToInt32(item["IDFORNECEDOR"]));
            Assert.Equal(c.confirmado, Convert.ToInt32(item["IDSTATUSSERVICO"]));
            // TIPOVENDA is set to EXTRA by the route, not taken from the body.
            Assert.Equal("EXTRA", item["TIPOVENDA"]);
            Assert.Equal(new DateTime(2024, 6, 1), Convert.ToDateTime(item["DATAAPRESENTACAO"]));
            Assert.Equal("08:00", item["HORAAPRESENTACAO"]);
            // NPAX 3 is Adulto 2 plus CHD 1.
            Assert.Equal(3, Convert.ToInt32(item["NPAX"]));
            // Confirmed: the adult discount counts. 100 × 2 + 50 − 10 × 2.
            Assert.Equal(20m, Convert.ToDecimal(item["NVALORDESCONTO"]));
            // 230 is the gross 250 (100 × 2 + 50) less the 20 of discount.
            Assert.Equal(230m, Convert.ToDecimal(item["NTOTALITEM"]));
        }

        [Fact]
        public void P3_remarcacao_muda_a_data_do_item_pedido_e_outro_status_ignora_desconto()
        {
            var c = Cadastro("P3b");
            string token = Token("guia.p3b");
            // PENDENTE is neither CONFIRMADO nor REMARCACAO, so it stands for any other status.
            int pendente = banco.Id("INSERT INTO statusservicos (dsNome, flinterno) VALUES ('Pendente P3b', 'PENDENTE')");
            // These are two existing items with sequences 1 and 2. The rescheduling below names
            // sequence 2.
            Item(c.venda, 1, "DATAAPRESENTACAO, HORAAPRESENTACAO", "'2024-06-01', '08:00'");
            Item(c.venda, 2, "DATAAPRESENTACAO, HORAAPRESENTACAO", "'2024-06-01', '08:00'");

            // The first JSON item reschedules sequence 2 to the 3rd at 14:30. The second has seq 0
            // and the pending status, so it becomes a new item.
            var (_, corpo) = Chama(HttpMethod.Post, "Vendas/CadastrarVendasReceptivo/", token,
                Itens(c.venda, ItemJson(c.remarcacao, c.tarifa, "2024-06-03", "14:30", 2), ItemJson(pendente, c.tarifa)));
            Assert.Equal("0", (string)JObject.Parse(corpo)["codigoretorno"]);

            // Ordering by IDITEM puts the two pre-existing items first and the one the route
            // created last.
            var itens = banco.Tabela($"SELECT IDSEQITENS, DATAAPRESENTACAO, HORAAPRESENTACAO, DSHORAIN, NTOTALITEM FROM vendaitens WHERE IDVENDA = {c.venda} ORDER BY IDITEM").Rows;
            // Three rows means the rescheduling changed item 2 in place and added nothing.
            Assert.Equal(3, itens.Count);
            // The item named by idSeqItens is rescheduled; the first stays as it was.
            Assert.Equal(new DateTime(2024, 6, 1), Convert.ToDateTime(itens[0]["DATAAPRESENTACAO"]));
            Assert.Equal(new DateTime(2024, 6, 3), Convert.ToDateTime(itens[1]["DATAAPRESENTACAO"]));
            Assert.Equal("14:30", itens[1]["HORAAPRESENTACAO"]);
            // DSHORAIN takes the new hour as well as HORAAPRESENTACAO.
            Assert.Equal("14:30", itens[1]["DSHORAIN"]);
            // The new item follows the highest sequence; without confirmation no discount: 100 × 2 + 50.
            Assert.Equal(3, Convert.ToInt32(itens[2]["IDSEQITENS"]));
            Assert.Equal(250m, Convert.ToDecimal(itens[2]["NTOTALITEM"]));
        }

        [Fact]
        public void P3_sem_token_recusa_e_pedido_sem_itens_nao_grava()
        {
            var c = Cadastro("P3c");
            // Without a token the request is refused before anything is written. The count at the
            // end of the test covers both requests.
            Assert.Equal(HttpStatusCode.Unauthorized, Chama(HttpMethod.Post, "Vendas/CadastrarVendasReceptivo/", null, Itens(c.venda, ItemJson(c.confirmado, c.tarifa))).status);

            // The body has the sale but no Itens key at all.
            var (status, corpo) = Chama(HttpMethod.Post, "Vendas/CadastrarVendasReceptivo/", Token("guia.p3c"), $"{{\"Venda\": {c.venda}}}");
            // The refusal comes as status 200 with codigoretorno "1", not as an HTTP error.
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("1", (string)JObject.Parse(corpo)["codigoretorno"]);
            // banco.Sql returns the scalar, and the zero proves neither request left an item.
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM vendaitens WHERE IDVENDA = {c.venda}")));
        }

        /// <summary>A receptive sale issued on the day with one item and its registered passenger; its idVenda.</summary>
        private int VendaReceptiva(string sufixo, string emissao)
        {
            // The client's dsRazao is what the import and the voucher return as cliente.
            int cliente = banco.Id($"INSERT INTO pessoas (dsRazao) VALUES ('Cliente {sufixo}')");
            int servico = banco.Id($"INSERT INTO Servicos (dsNome) VALUES ('Transfer {sufixo}')");
            // dsIncluiu starts with a short date and then a time and a name. The import test
            // expects the part before the first space back as dataInclusao.
            int venda = banco.NovaVenda("nSistema, nSituacao, dDataEmissao, idCliente, dsIncluiu, dsObservacoes1",
                $"1, 1, '{emissao}', {cliente}, '10/05/24 09:00:00 ANA', 'Obs {sufixo}'");
            // NADT 2 and NCHD 1 give the Adulto count of the import and of the voucher's PaxItens.
            int item = Item(venda, 1, "IDSERVICO, DATAAPRESENTACAO, HORAAPRESENTACAO, NADT, NCHD", $"{servico}, '2024-06-01', '07:15', 2, 1");
            // The passenger's name and its principal flag SIM live in paxreceptivo, which the
            // import and the voucher both return.
            int pax = banco.Id($"INSERT INTO paxreceptivo (idVenda, nmPax, tpPax, flPrincipal, dsDocumento) VALUES ({venda}, 'ANA {sufixo}', 'ADT', 'SIM', '123')");
            // The vendapax row has no name of its own. It only ties the item to the paxreceptivo
            // row through idPaxReceptivo.
            banco.Sql($"INSERT INTO vendapax (idVenda, IDITEM, idSeqItens, idSeqPax, idPaxReceptivo) VALUES ({venda}, {item}, 1, 1, {pax})");
            return venda;
        }

        [Fact]
        public void P4_importa_vendas_receptivas_e_lista_vendas_do_periodo()
        {
            string token = Token("integrador.p4");
            int venda = VendaReceptiva("P4", "2024-05-10");

            // Asking by idVenda returns just that sale as a one-element array.
            var (status, corpo) = Chama(HttpMethod.Post, "Vendas/ImportarVendas", token, $"{{\"idVenda\": {venda}}}");
            Assert.Equal(HttpStatusCode.OK, status);
            var importada = Assert.Single(JArray.Parse(corpo));
            // idvenda is read as an int here, while the P2 routes were compared as strings.
            Assert.Equal(venda, (int)importada["idvenda"]);
            Assert.Equal("Cliente P4", (string)importada["cliente"]);
            Assert.Equal("10/05/24", (string)importada["dataInclusao"]);
            Assert.Equal("Transfer P4", (string)importada["Servico"]);
            Assert.Equal(new DateTime(2024, 6, 1), (DateTime)importada["DataApresentacao"]);
            Assert.Equal(2, (int)importada["Adulto"]);
            Assert.Equal("ANA P4", (string)importada["pax"][0]["pax"]);
            Assert.Equal("SIM", (string)importada["pax"][0]["principal"]);
            // The import marks the sale with flImportado 1. The sale outside the period in the
            // next test keeps NULL.
            Assert.Equal(1, Convert.ToInt32(banco.Sql($"SELECT flImportado FROM vendames WHERE idVenda = {venda}")));

            // An emissive sale of Onasys: header, item (the discount as the over commission), passenger and payment.
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Cliente FRT P4')");
            // nSistema 0 is an emissive sale, with a total of 300.
            int emissiva = banco.NovaVenda("nSistema, nSituacao, dDataEmissao, idCliente, nTotaldaVenda", $"0, 1, '2024-05-11', {cliente}, 300");
            // NIMPORTADORVENDA holds the locator that VendasFRTporPeriodo searches for. The item
            // has a discount of 15 and a passed-on commission of 40.
            int item = Item(emissiva, 1, "NIMPORTADORVENDA, NTARIFA, NVALORDESCONTO, NCOMISSAOREPASSE, NTOTALITEM", "'ONA-P4', 300, 15, 40, 300");
            banco.Sql($"INSERT INTO vendapax (idVenda, IDITEM, idSeqItens, idSeqPax, dsNome, dsSobrenome) VALUES ({emissiva}, {item}, 1, 1, 'BIA', 'P4')");
            // A card payment of 300 in 3 instalments, with 292.5 net and 12.5 of interest. The
            // answer's Pagamentos must echo these values.
            banco.Sql("INSERT INTO cartoesdavenda (IdVenda, idAgrupamentoPagamento, idMoeda, nCambio, tpConta, dsTipo, nNumParcelas, nTaxaCC, nTaxaAntecip, nValorCartao, nValorLiquido, nDiaVencimentoCC, nNumeroCartao, juros) " +
                      $"VALUES ({emissiva}, 1, 1, 1, 1, 'CREDITO', 3, 2.5, 0, 300, 292.5, 10, '4111', 12.5)");
            // With this integrator the route reports the discount 15 as NCOMISSAOOVER and NPEROVER
            // as 15 / 300 × 100 = 5, and it sends NCOMISSAOREPASSE as 0. The other integrator in
            // the last P4 test keeps the stored values.
            var frt = JArray.Parse(Chama(HttpMethod.Post, "Vendas/VendasFRTporPeriodo/", token, "{\"Localizador\": \"ONA-P4\", \"Integrador\": \"Onasys\"}").corpo);
            var v = Assert.Single(frt);
            Assert.Equal(emissiva, (int)v["idVenda"]);
            Assert.Equal(300m, (decimal)v["nTotaldaVenda"]);
            Assert.Equal("ONA-P4", (string)v["nImportadorVenda"]);
            Assert.Equal(15m, (decimal)v["ItensVenda"][0]["NCOMISSAOOVER"]);
            Assert.Equal(5m, (decimal)v["ItensVenda"][0]["NPEROVER"]);
            Assert.Equal(0m, (decimal)v["ItensVenda"][0]["NCOMISSAOREPASSE"]);
            // DSORDEMCOMPRA is the locator, " / " and the sale's id.
            Assert.Equal("ONA-P4 / " + emissiva, (string)v["ItensVenda"][0]["DSORDEMCOMPRA"]);
            Assert.Equal("BIA", (string)v["Pax"][0]["dsNome"]);
            Assert.Equal(292.5m, (decimal)v["Pagamentos"][0]["nValorLiquido"]);
            Assert.Equal(3, (int)v["Pagamentos"][0]["nNumParcelas"]);
            Assert.Equal(12.5m, (decimal)v["Pagamentos"][0]["juros"]);

            // This route filters by emission date and client key, and the client here is new, so
            // only this sale can match.
            var briverix = JArray.Parse(Chama(HttpMethod.Post, "Vendas/ConsultarVendasBriverix/", token, $"{{\"DataEmissao\": \"2024-05-11\", \"Cliente\": {cliente}}}").corpo);
            var b = Assert.Single(briverix);
            Assert.Equal(emissiva, (int)b["idVenda"]);
            Assert.Equal("Cliente FRT P4", (string)b["cliente"]);
        }

        [Fact]
        public void P4_importador_valida_a_entrada_e_filtra_pelo_periodo()
        {
            string token = Token("integrador.p4b");
            // A negative idVenda is refused with status 500 and a message, not with 400.
            var (s1, c1) = Chama(HttpMethod.Post, "Vendas/ImportarVendas", token, "{\"idVenda\": -1}");
            Assert.Equal(HttpStatusCode.InternalServerError, s1);
            Assert.Contains("Número de venda inválida", c1);
            // idVenda 0 asks for a period, and a start after the end is refused.
            var (s2, c2) = Chama(HttpMethod.Post, "Vendas/ImportarVendas", token, "{\"idVenda\": 0, \"dataInicial\": \"2024-07-02\", \"dataFinal\": \"2024-07-01\"}");
            Assert.Equal(HttpStatusCode.InternalServerError, s2);
            Assert.Contains("Maior que data Final", c2);

            // Two receptive sales, one issued inside the July range queried below and one in
            // August.
            int dentro = VendaReceptiva("P4b dentro", "2024-07-15");
            int fora = VendaReceptiva("P4b fora", "2024-08-15");
            // The period covers only July, so the August sale is neither listed nor marked.
            var lista = JArray.Parse(Chama(HttpMethod.Post, "Vendas/ImportarVendas", token, "{\"idVenda\": 0, \"dataInicial\": \"2024-07-01\", \"dataFinal\": \"2024-07-31\"}").corpo);
            Assert.Equal(new[] { dentro }, lista.Select(v => (int)v["idvenda"]));
            // A NULL column comes back from banco.Sql as DBNull.Value, so this shows the sale was
            // not imported.
            Assert.Equal(DBNull.Value, banco.Sql($"SELECT flImportado FROM vendames WHERE idVenda = {fora}"));
        }

        [Fact]
        public void P4_vendas_por_periodo_sem_token_ou_sem_integrador_falham_e_outro_integrador_mantem_repasse()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, Chama(HttpMethod.Post, "Vendas/VendasFRTporPeriodo/", null, "{}").status);
            Assert.Equal(HttpStatusCode.Unauthorized, Chama(HttpMethod.Post, "Vendas/ConsultarVendasBriverix/", null, "{}").status);
            string token = Token("integrador.p4c");
            // An emissive sale whose item has both an over commission 7 and a passed-on commission
            // 40 stored.
            int venda = banco.NovaVenda("nSistema, nSituacao, dDataEmissao", "0, 1, '2024-05-12'");
            Item(venda, 1, "NIMPORTADORVENDA, NTARIFA, NVALORDESCONTO, NCOMISSAOREPASSE, NCOMISSAOOVER", "'ONA-P4c', 300, 15, 40, 7");

            // Without an Integrador in the body the route fails, with status 500, and its message
            // names the sale.
            var (status, corpo) = Chama(HttpMethod.Post, "Vendas/VendasFRTporPeriodo/", token, "{\"Localizador\": \"ONA-P4c\"}");
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("Erro ao adicionar venda: " + venda, corpo);

            // With an integrator other than the one in the P4 test, NCOMISSAOOVER and
            // NCOMISSAOREPASSE come back as stored, 7 and 40.
            var item = JArray.Parse(Chama(HttpMethod.Post, "Vendas/VendasFRTporPeriodo/", token, "{\"Localizador\": \"ONA-P4c\", \"Integrador\": \"Outro\"}").corpo)[0]["ItensVenda"][0];
            Assert.Equal(7m, (decimal)item["NCOMISSAOOVER"]);
            Assert.Equal(40m, (decimal)item["NCOMISSAOREPASSE"]);

            // A DataEmissao that is not a date makes the query route fail with 500 and its own
            // error text.
            var (s2, c2) = Chama(HttpMethod.Post, "Vendas/ConsultarVendasBriverix/", token, "{\"DataEmissao\": \"nao e data\"}");
            Assert.Equal(HttpStatusCode.InternalServerError, s2);
            Assert.Contains("Erro ao consultar vendas Briverix", c2);
        }

        [Fact]
        public void P5_voucher_da_venda_receptiva_com_servicos_pax_e_ingressos()
        {
            string token = Token("guia.p5");
            // The voucher shows nmfantasia, not dsRazao, as the hotel.
            int hotel = banco.Id("INSERT INTO pessoas (dsRazao, nmfantasia) VALUES ('Hotel P5 Ltda', 'Hotel P5')");
            int idioma = banco.Id("INSERT INTO Idiomas (dsNome) VALUES ('Espanhol P5')");
            int venda = VendaReceptiva("P5", "2024-05-10");
            // The hotel, the language and the pax counts are set on the sale header, and the
            // voucher reads them from there.
            banco.Sql($"UPDATE vendames SET idHotel = {hotel}, idIdioma = {idioma}, nAdt = 2, nChd = 1 WHERE idVenda = {venda}");
            // The sale has one item, so the scalar query gives its IDITEM.
            int item = Convert.ToInt32(banco.Sql($"SELECT IDITEM FROM vendaitens WHERE IDVENDA = {venda}"));
            // DSRESERVA holds two locators separated by ";", but only LOC2 gets a ticket row. Only
            // LOC2 comes back in UrlIngressos.
            banco.Sql($"UPDATE vendaitens SET DSRESERVA = 'LOC1;LOC2' WHERE IDITEM = {item}");
            banco.Sql($"INSERT INTO IngressosAfiliados (idVenda, IDITEM, Localizador, UrlPDF) VALUES ({venda}, {item}, 'LOC2', 'http://ingressos/LOC2.pdf')");

            // The sale's id goes in the path, not in a body.
            var (status, corpo) = Chama(HttpMethod.Get, "Vendas/consultaOS/" + venda, token);
            Assert.Equal(HttpStatusCode.OK, status);
            var os = JObject.Parse(corpo);
            Assert.Equal(venda, (int)os["Venda"]);
            Assert.Equal("Hotel P5", (string)os["Hotel"]);
            Assert.Equal("ANA P5", (string)os["Titular"]);
            Assert.Equal("Cliente P5", (string)os["Cliente"]);
            Assert.Equal("Espanhol P5", (string)os["Idioma"]);
            Assert.Equal(2, (int)os["nADT"]);
            var servico = Assert.Single(os["Servicos"]);
            // The voucher number of a service is its IDITEM as text.
            Assert.Equal(item.ToString(), (string)servico["Voucher"]);
            Assert.Equal("Transfer P5", (string)servico["NomeServico"]);
            // The presentation date comes back formatted day/month/year, not as an ISO value.
            Assert.Equal("01/06/2024", (string)servico["DataApresentacao"]);
            Assert.Equal(2, (int)servico["PaxItens"]["Adulto"]);
            var ingresso = Assert.Single(servico["UrlIngressos"]);
            Assert.Equal("LOC2", (string)ingresso["Localizador"]);
            Assert.Equal("http://ingressos/LOC2.pdf", (string)ingresso["URLIngressos"]);
            Assert.Equal("ANA P5", (string)Assert.Single(servico["PaxDetalhes"])["NomePax"]);
        }

        [Fact]
        public void P5_venda_que_nao_e_receptiva_da_voucher_vazio_e_sem_token_recusa()
        {
            // The 401 comes before any lookup, so the sale id in the path does not matter.
            Assert.Equal(HttpStatusCode.Unauthorized, Chama(HttpMethod.Get, "Vendas/consultaOS/1", null).status);
            // An emissive sale (nSistema 0), so consultaOS finds no receptive sale to show.
            int emissiva = banco.NovaVenda("nSistema, nSituacao", "0, 1");
            var os = JObject.Parse(Chama(HttpMethod.Get, "Vendas/consultaOS/" + emissiva, Token("guia.p5b")).corpo);
            // The answer is still 200 with an empty voucher: Venda 0 and Servicos null.
            Assert.Equal(0, (int)os["Venda"]);
            Assert.Equal(JTokenType.Null, os["Servicos"].Type);
        }
    }
}
