/*
 * Drives the affiliates' import endpoints end to end. Each test seeds rows through banco.Sql and
 * banco.Id, may place bookings or read results on the services host with Servico, then calls the
 * API through Envia or banco.Api and checks the reply and the rows left behind. Catalogo creates
 * the people, service tariff, tourism type and card operator that Reserva's payload names, and
 * Reserva's prices (100.00 per adult, 50.00 per child) match that tariff, so the expected totals
 * can be traced. The database is shared with the rest of the xUnit collection, so tests count rows
 * before and after and never assume empty tables.
 */
using System;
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
    /// P20 (receptive bookings from the affiliates' system), P22 (CRM cards) and P23 (the
    /// affiliates' webhooks): IntegradorController through the joined API against the services stand-in.
    /// </summary>
    [Collection("banco")]
    public class ImportacaoAfiliadosTests
    {
        /// <summary>
        /// One Banco is shared by every class in the "banco" xUnit collection, so these tests run
        /// one at a time and see each other's rows.
        /// </summary>
        private readonly Banco banco;
        /// <summary>
        /// Session token from Entra("afiliados"); Envia sends it on every call, while the calls
        /// made directly on banco.Api go without it.
        /// </summary>
        private readonly string token;
        public ImportacaoAfiliadosTests(Banco banco)
        {
            this.banco = banco;
            // The value is discarded, so only the act of reading Servicos matters, and it happens
            // before the login below.
            _ = banco.Servicos;
            token = banco.Entra("afiliados");
        }

        #region Ajudantes

        /// <summary>
        /// Posts to the API with this class's token and returns the status with the body parsed as
        /// JSON.
        /// </summary>
        private (HttpStatusCode status, JToken corpo) Envia(string url, object corpo = null)
        {
            var (status, texto) = banco.Envia(HttpMethod.Post, url, corpo, token);
            // An empty reply becomes null instead of being handed to JToken.Parse, so tests that
            // only check the status still work.
            return (status, texto == "" ? null : JToken.Parse(texto));
        }

        /// <summary>
        /// Talks to the services host outside the API. With no body it is a GET (used to list the
        /// CRM cards); with a body it POSTs it as UTF-8 JSON (used to queue bookings). The reply is
        /// parsed whatever its status, and the call blocks on .Result.
        /// </summary>
        private JToken Servico(string caminho, object corpo = null)
        {
            using (var http = new HttpClient())
            {
                var resposta = corpo == null ? http.GetAsync(banco.Servicos + caminho).Result
                    : http.PostAsync(banco.Servicos + caminho, new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json")).Result;
                return JToken.Parse(resposta.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Counts the log rows of one operation. The tests take this count before acting and
        /// compare it after, because other tests in the collection also write to AfiliadosLog.
        /// </summary>
        private int Logs(string operacao) => Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM AfiliadosLog WHERE Operacao = '{operacao}'"));

        /// <summary>The card operator (a person) of a payment method or card brand, as the Integrador table maps it (made once for the fixture).</summary>
        private int Operadora(string chave)
        {
            // TOP 1 with ORDER BY idIntegrador reuses the oldest mapping when several rows share
            // the key, so repeated calls in the shared database keep returning the same person.
            object id = banco.Sql($"SELECT TOP 1 onasys FROM Integrador WHERE dsChave = '{chave}' ORDER BY idIntegrador");
            if (id != null)
                return Convert.ToInt32(id);
            // No mapping yet: a person of category OPE is created as the operator, and the next
            // line maps the key to it with agrupamento 2.
            int operadora = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Operadora {chave}', 'OPE')");
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, agrupamento) VALUES ('{chave}', {operadora}, 2)");
            return operadora;
        }

        /// <summary>The catalogue an affiliates' booking names: client, issuer (an internal seller), supplier, a service with its tariff, a tourism type and the card operator.</summary>
        private (int cliente, int emissor, int fornecedor, int servico, int turismo, int operadora) Catalogo()
        {
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao, nmfantasia, idCategoria) VALUES ('Hotel Parceiro', 'Parceiro', 'CLI')");
            int emissor = banco.Id("INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Vendedora Afiliados', 'USUVI')");
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Parque Nacional', 'FOR')");
            int servico = banco.Id("INSERT INTO Servicos (dsNome) VALUES ('Cataratas lado brasileiro')");
            // The tariff that imports read: sale 100.00 adult and 50.00 child, net 70.00 and
            // 35.00. For 2 adults and 1 child this gives a total of 250 and a net of 2 × 70 + 35 =
            // 175, the figures the tests expect.
            banco.Sql($"INSERT INTO tarifaservicos (idservico, idfornecedor, nValorADT, nValorCHD, nNetADT, nNetCHD) VALUES ({servico}, {fornecedor}, 100.00, 50.00, 70.00, 35.00)");
            int turismo = banco.Id("INSERT INTO TipoTurismo (dsNome) VALUES ('Lazer')");
            // The key is "cielo", the same text Reserva writes in vc_metodo, so imported cards are
            // expected to carry this operator.
            int operadora = Operadora("cielo");
            return (cliente, emissor, fornecedor, servico, turismo, operadora);
        }

        /// <summary>A booking of the affiliates' system: adults and children (a line only when there are any) on the service, paid by card (unless not pago).</summary>
        private object Reserva(int id, (int cliente, int emissor, int fornecedor, int servico, int turismo, int operadora) c, string titular, int adultos, int criancas, bool pago = true)
        {
            // Same arithmetic as the tariff: 2 adults and 1 child give 2 × 100 + 50 = 250.00,
            // which is used as the booking total, the amount paid and the payment value.
            decimal total = adultos * 100.00m + criancas * 50.00m;
            return new
            {
                sr_id = id, dt_reserva = "2027-04-01", it_afiliado = 5, vc_nome_titular = titular, vc_documento_titular = "12345678900",
                vc_telefone_titular = "4599990000", vc_email_titular = "titular@cliente.example", vc_local_da_hospedagem = "Hotel Parceiro",
                tx_consideracoes = "chegada às 9h", vc_os = "0", de_total_reserva = total, de_total_pago = total, it_status = 1,
                tipo_de_turismo = $"Lazer - {c.turismo}", idioma = "Português", created_at = "2027-04-01 10:00:00", updated_at = "2027-04-01 10:00:00",
                usuario = new { vc_nome = "vendedora", vc_codigo_backoffice = c.emissor },
                afiliado = new { vc_cod_back_office = c.cliente },
                produtos = new[]
                {
                    new
                    {
                        // Product ids are derived from the booking id: id × 10 for the product and
                        // id × 10 + 1 for the payment. For booking 8101 the payment is 81011,
                        // which the import later stores in idPagamentoAfiliados.
                        sr_id = id * 10, it_reserva = id, it_produto = 1, dt_atividade = "2027-04-10", it_status = 1, vc_codigo_voucher = "V" + id,
                        created_at = "2027-04-01 10:00:00", updated_at = "2027-04-01 10:00:00", tx_observacoes = "", it_id_hotel = 0,
                        itens = new[]
                        {
                            new { vc_tarifario = "Adulto", vc_descritivo = "Adulto", it_quantidade = adultos, it_quantidade_pax = adultos, vc_valor = 100.00m, vc_tipo = "ADT" },
                            new { vc_tarifario = "Criança", vc_descritivo = "Criança", it_quantidade = criancas, it_quantidade_pax = criancas, vc_valor = 50.00m, vc_tipo = "CHD" },
                        }.Where(i => i.it_quantidade > 0).ToArray(),
                        produto = new { vc_codigo_back_office = c.servico.ToString(), vc_codigo_back_office_combo = "", it_fornecedor = c.fornecedor, vc_nome = "Cataratas", fornecedor = new { vc_codigo_backoffice = c.fornecedor.ToString() } },
                        reserva_integracoes = new object[0],
                    },
                },
                pagamentos_aprovados = new[]
                {
                    new { sr_id = id * 10 + 1, it_reserva = id, vc_metodo = "cielo", vc_bandeira = "visa", vc_identificador = "Cielo", vc_autorizacao = "A" + id,
                          vc_nsu = "N" + id, de_valor = total, it_parcelas = 1, it_status = 1, created_at = "2027-04-01 10:00:00", updated_at = "2027-04-01 10:00:00" },
                }.Where(p => pago).ToArray(),
            };
        }

        #endregion

        /// <summary>
        /// Counts are read before the calls, so the test only checks the change they cause.
        /// </summary>
        [Fact]
        public void P23_sandbox_so_valida_e_importacao_automatica_so_grava_o_log()
        {
            int cron = Logs("teste cron marcos");
            int logs = Convert.ToInt32(banco.Sql("SELECT COUNT(*) FROM AfiliadosLog"));
            // the sandbox checks the booking and imports nothing; the code leaves it out of the log
            var resposta = Envia("Integrador/ImportarAfiliados/sandbox", new { RESERVA = new { id_reserva = 9901 }, ITENS = new[] { new { ITEM_ID = "1" } }, PAGAMENTOS = new[] { new { ID = "1" } } }).corpo;
            // The sandbox still answers 200 and, by the next two asserts, leaves the log count
            // unchanged and creates no item with the AFW prefix.
            Assert.Equal(200, (int)resposta["StatusCode"]);
            Assert.Equal(logs, Convert.ToInt32(banco.Sql("SELECT COUNT(*) FROM AfiliadosLog")));
            Assert.Equal(0, Convert.ToInt32(banco.Sql("SELECT COUNT(*) FROM VendaItens WHERE NIMPORTADORVENDA = 'AFW9901'")));
            // The same sandbox route answers 400 for a booking with an empty ITENS list, so it
            // does validate the payload.
            Assert.Equal(400, (int)Envia("Integrador/ImportarAfiliados/sandbox", new { RESERVA = new { id_reserva = 9902 }, ITENS = new object[0], PAGAMENTOS = new[] { new { ID = "1" } } }).corpo["StatusCode"]);

            // Only the reply status and one new log row under the automatic import's operation
            // name are checked; no sale is asserted here.
            var automatica = Envia("Integrador/AfiliadosImportacaoAutomatica", new { origem = "cron" });
            Assert.Equal(HttpStatusCode.OK, automatica.status);
            Assert.Equal(cron + 1, Logs("teste cron marcos"));
        }

        /// <summary>
        /// With no items the webhook refuses the booking but still logs the received JSON, as the
        /// last assert shows by finding id_reserva 77 in the newest row of that operation.
        /// </summary>
        [Fact]
        public void P23_reserva_sem_itens_responde_400_e_fica_no_log()
        {
            int antes = Logs("Importação Automática WebHook");
            var resposta = Envia("Integrador/ImportarAfiliados", new { RESERVA = new { id_reserva = 77 }, ITENS = new object[0], PAGAMENTOS = new[] { new { ID = "1", VALOR = 10.0 } } });
            Assert.Equal((int)HttpStatusCode.BadRequest, (int)resposta.corpo["StatusCode"]);
            Assert.Equal("Não foi possível importar, não há itens ou pagamentos válidos na reserva.", (string)resposta.corpo["Mensagem"]);
            Assert.Equal(antes + 1, Logs("Importação Automática WebHook"));
            Assert.Contains("\"id_reserva\":77", (string)banco.Sql("SELECT TOP 1 Json FROM AfiliadosLog WHERE Operacao = 'Importação Automática WebHook' ORDER BY id DESC"));
        }

        [Fact]
        public void P23_leitura_do_voucher_valida_o_item()
        {
            // The sale and the item are seeded directly; the item starts with service status 1.
            int venda = banco.NovaVenda("idCliente, nSituacao", "1, 1");
            int item = banco.Id($"INSERT INTO VendaItens (idvenda, IDSTATUSSERVICO) VALUES ({venda}, 1)");
            // The voucher sent is the item id as text, and the reply echoes it back as a number.
            var lido = Envia("Integrador/NotificacaoAfiliados", new { id = "n1", os_id = venda.ToString(), voucher = item.ToString(), confirmacao = "ok", lido_em = "2027-01-10T09:00:00" });
            Assert.Equal(HttpStatusCode.OK, lido.status);
            Assert.Equal(item, (int)lido.corpo["voucher"]);
            // Reading the voucher moves the item's service status from 1 to 2.
            Assert.Equal(2, Convert.ToInt32(banco.Sql($"SELECT IDSTATUSSERVICO FROM VendaItens WHERE iditem = {item}")));

            // An id 1000 above the real item is taken to name no item, so the reply is 400.
            var desconhecido = Envia("Integrador/NotificacaoAfiliados", new { id = "n2", os_id = venda.ToString(), voucher = (item + 1000).ToString(), confirmacao = "ok" });
            Assert.Equal(HttpStatusCode.BadRequest, desconhecido.status);
            Assert.Contains("Voucher não encontrado", (string)desconhecido.corpo["Content"]);
        }

        [Fact]
        public void P23_ingressos_dos_itens_da_venda()
        {
            // The EMITIDO status is looked up first and created only when the query returns null,
            // so repeated runs reuse one row.
            int emitido = Convert.ToInt32(banco.Sql("SELECT idstatusservico FROM statusservicos WHERE dsstatusservico = 'EMITIDO'") ?? banco.Id("INSERT INTO statusservicos (dsstatusservico) VALUES ('EMITIDO')"));
            int venda = banco.NovaVenda("idCliente, nSituacao", "1, 1");
            // The item already holds reservation text LB10, so the later assert can show that the
            // new locator is appended to it.
            int item = banco.Id($"INSERT INTO VendaItens (idvenda, IDSTATUSSERVICO, DSRESERVA) VALUES ({venda}, 1, 'LB10')");
            var ingressos = new { uuid = "u1", osBriverix = venda, titular = new { nome = "Ana", email = "ana@cliente.example" },
                ingressos = new[] { new { idItem = 1, osBriverixVoucher = item, localizador = "LB11", ingressoUrl = $"http://ingressos.example/{venda}.pdf" } } };
            // The ticket is matched to the item through osBriverixVoucher, which carries the item
            // id.
            var resposta = Envia("Integrador/ImportaIngressosAfiliados", ingressos);
            Assert.Equal(200, (int)resposta.corpo["Status"]);
            Assert.Equal($"http://ingressos.example/{venda}.pdf", banco.Sql($"SELECT UrlPDF FROM IngressosAfiliados WHERE idVenda = {venda} AND IDITEM = {item} AND Localizador = 'LB11'"));
            var linha = banco.Tabela($"SELECT IDSTATUSSERVICO, DSRESERVA, DSLOCALIZADORHOTEL FROM VendaItens WHERE iditem = {item}").Rows[0];
            Assert.Equal(emitido, Convert.ToInt32(linha[0]));
            // The ticket's locator is appended after a semicolon, LB10 + LB11 giving "LB10;LB11",
            // and it also becomes the hotel locator in the next assert.
            Assert.Equal("LB10;LB11", linha[1]);
            Assert.Equal("LB11", linha[2]);

            // the same ticket again is not saved twice
            Assert.StartsWith("O Ingresso LB11 foi cadastrado", (string)Envia("Integrador/ImportaIngressosAfiliados", ingressos).corpo["Mensagem"]);
            // Posting the same payload twice leaves one ticket row for the sale.
            Assert.Equal(1, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM IngressosAfiliados WHERE idVenda = {venda}")));
        }

        /// <summary>
        /// Two sales are seeded: one with a phone and an e-mail and one without either, so a single
        /// run of the card creation covers both the accepted and the refused case.
        /// </summary>
        [Fact]
        public void P22_card_no_crm_para_cada_venda_sem_card()
        {
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao, nmfantasia, idCategoria) VALUES ('Agência Sol', 'Sol Turismo', 'CLI')");
            int unidade = banco.Id("INSERT INTO unidades (nmunidade, idUnidadeOperacional) VALUES ('Loja Centro', 1)");
            int idioma = banco.Id("INSERT INTO Idiomas (dsNome) VALUES ('Espanhol')");
            // Each seeded sale starts with idDealBitrix and idContatoBitrix at 0, meaning no card
            // yet. It gets two items, on 2027-03-02 and 2027-03-05, and a main adult passenger
            // carrying the given phone and e-mail.
            Func<string, string, string, int> venda = (nome, telefone, email) =>
            {
                int v = banco.NovaVenda("idCliente, idEmpresa, ididioma, dsNomePax, dDataEmissao, nSituacao, idDealBitrix, idContatoBitrix, dsemail",
                    $"{cliente}, {unidade}, {idioma}, '{nome}', GETDATE(), 1, 0, 0, '{email}'");
                banco.Sql($"INSERT INTO VendaItens (idvenda, DATAAPRESENTACAO) VALUES ({v}, '2027-03-02'); INSERT INTO VendaItens (idvenda, DATAAPRESENTACAO) VALUES ({v}, '2027-03-05')");
                banco.Sql($"INSERT INTO paxreceptivo (idVenda, nmPax, tpPax, flPrincipal, dsTelefone, email) VALUES ({v}, '{nome}', 'ADT', 'SIM', '{telefone}', '{email}')");
                return v;
            };
            int aceita = venda("Lia Souza", "+55 (45) 9999-0000", "lia@cliente.example"), recusada = venda("Rui Lima", "", "");

            // This call goes through banco.Api without the class token, and the body is read as a
            // plain JSON string.
            Assert.Equal("ok", (string)banco.Api.PostAsync("Integrador/CriaCardBitrix", null).Result.Content.ReadAsAsync<string>().Result);

            // The created cards are read back from the services host and matched to the accepted
            // sale by idVenda.
            var card = Servico("bitrix/cards").Single(c => (int)c["OrdemServico"]["idVenda"] == aceita);
            // The card's client is the trade name (nmfantasia), not the company name.
            Assert.Equal("Sol Turismo", (string)card["OrdemServico"]["Cliente"]);
            Assert.Equal("Loja Centro", (string)card["OrdemServico"]["Filial"]);
            Assert.Equal("Espanhol", (string)card["OrdemServico"]["Idioma"]);
            // DataOUT is the latest item date, 2027-03-05 of the two seeded.
            Assert.Equal(new DateTime(2027, 3, 5), (DateTime)card["OrdemServico"]["DataOUT"]);
            // The phone keeps only its digits: "+55 (45) 9999-0000" becomes "554599990000".
            Assert.Equal("554599990000", (string)card["OrdemServico"]["Contato"]["Telefone"]);
            var salva = banco.Tabela($"SELECT idDealBitrix, idContatoBitrix, dsemail FROM vendames WHERE idvenda = {aceita}").Rows[0];
            // The deal and contact ids returned by the CRM are written back on the sale, together
            // with its e-mail.
            Assert.Equal((int)card["deal_id"], Convert.ToInt32(salva[0]));
            Assert.Equal((int)card["contact_id"], Convert.ToInt32(salva[1]));
            Assert.Equal("lia@cliente.example", salva[2]);

            // refused by the CRM: the sale stays without a card and the reply is logged
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT idDealBitrix FROM vendames WHERE idvenda = {recusada}")));
            // The CRM's refusal is kept in BitrixLog under ResponseCard for that sale.
            Assert.Contains("sem e-mail", (string)banco.Sql($"SELECT Json FROM BitrixLog WHERE idVenda = {recusada} AND Operacao = 'ResponseCard'"));
        }

        [Fact]
        public void P20_reservas_dos_afiliados_em_duas_paginas_viram_vendas()
        {
            // The catalogue is new for each test, so the ids below point to fresh rows.
            var c = Catalogo();
            int[] ids = { 8101, 8102, 8103 };
            Servico("afiliados/reservas", Reserva(ids[0], c, "Ana Lima", 2, 1));
            Servico("afiliados/reservas", Reserva(ids[1], c, "Bia Reis", 1, 0));
            Servico("afiliados/reservas", Reserva(ids[2], c, "Caio Dias", 3, 2));
            // Booking 8104 is built with pago: false, so its payment list is empty.
            Servico("afiliados/reservas", Reserva(8104, c, "Duda Sem Pagamento", 1, 0, pago: false));   // refused, the others go on
            banco.SequenciaAposVendas("AF");

            // The import pulls the queued bookings from the services host, and nVendasImportadas
            // lists the ids of the sales it touched.
            var resposta = banco.Api.PostAsync("Integrador/ImportarReceptivo", null).Result;
            var corpo = JObject.Parse(resposta.Content.ReadAsStringAsync().Result);
            var vendas = corpo["nVendasImportadas"].Select(v => (int)v).ToList();
            // Three of the four bookings become sales; the next loop finds each one's item by the
            // AF prefix plus the booking id.
            Assert.Equal(3, vendas.Count);
            foreach (int id in ids)
                Assert.Contains(Convert.ToInt32(banco.Sql($"SELECT idvenda FROM VendaItens WHERE NIMPORTADORVENDA = 'AF{id}'")), vendas);
            Assert.Equal(0, Convert.ToInt32(banco.Sql("SELECT COUNT(*) FROM vendames WHERE dsNomePax = 'Duda Sem Pagamento'")));

            int venda = Convert.ToInt32(banco.Sql($"SELECT idvenda FROM VendaItens WHERE NIMPORTADORVENDA = 'AF{ids[0]}'"));
            var capa = banco.Tabela($"SELECT idCliente, dsNomePax, nAdt, nChd, FLRECEPTIVO, idTipoTurismo FROM vendames WHERE idvenda = {venda}").Rows[0];
            // Strings are kept and every other column goes through Convert.ToInt32, so the row
            // compares to client, holder name, 2 adults, 1 child, receptive flag 1 and the tourism
            // id carried in tipo_de_turismo.
            Assert.Equal(new object[] { c.cliente, "Ana Lima", 2, 1, 1, c.turismo }, capa.ItemArray.Select(v => (object)(v is string ? v : Convert.ToInt32(v))).ToArray());
            var item = banco.Tabela($"SELECT IDSERVICO, IDFORNECEDOR, NADT, NCHD, NTOTALITEM, NTOTALNET, IDSEQITENS FROM VendaItens WHERE idvenda = {venda}").Rows[0];
            // The item totals come from the tariff: 2 × 100 + 50 = 250 sale and 2 × 70 + 35 = 175
            // net, as the sale's first item.
            Assert.Equal(new[] { c.servico, c.fornecedor, 2, 1, 250, 175, 1 }, item.ItemArray.Select(Convert.ToInt32).ToArray());
            // a booking without children keeps the tariff's child price
            Assert.Equal(50.00m, Convert.ToDecimal(banco.Sql($"SELECT NTARIFACHD FROM VendaItens WHERE NIMPORTADORVENDA = 'AF{ids[1]}'")));
            // Sorting by pax type puts ADT before CHD. The holder is the first adult, and the
            // other passengers are placeholders named by type and running number.
            Assert.Equal(new[] { "Ana Lima", "PAX ADT 1", "PAX CHD 1" }, banco.Tabela($"SELECT dsNome FROM vendapax WHERE idVenda = {venda} ORDER BY dsTipoPax, idSeqPax").Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
            // Single() requires exactly one card row for the sale.
            var cartao = banco.Tabela($"SELECT IdOperadora, nValorCartao, dsAutorizacao, idPagamentoAfiliados FROM cartoesdavenda WHERE IdVenda = {venda}").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(c.operadora, Convert.ToInt32(cartao[0]));
            Assert.Equal(250.00m, Convert.ToDecimal(cartao[1]));
            Assert.Equal($"A{ids[0]}", cartao[2]);
            // The card keeps the booking's payment id, 8101 × 10 + 1.
            Assert.Equal(ids[0] * 10 + 1, Convert.ToInt32(cartao[3]));

            // already imported: not imported again
            var denovo = JObject.Parse(banco.Api.PostAsync("Integrador/ImportarReceptivo", null).Result.Content.ReadAsStringAsync().Result);
            // Bookings already on a sale are skipped, and the item count stays at one.
            Assert.Empty(denovo["nVendasImportadas"]);
            Assert.Equal(1, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM VendaItens WHERE NIMPORTADORVENDA = 'AF{ids[0]}'")));

            // a combo booked onto that sale (its OS): the combo's item takes the sale's client for the pass-on, and its payables are generated
            int pacote = banco.Id($"INSERT INTO TarifariosPacoteServico (idPacote, idServico, idFornecedor) VALUES (8105, {c.servico}, {c.fornecedor})");
            // The combo rate is 80.00 sale and 60.00 net per adult, and PerRepasse gives 10 % for
            // this client, supplier and service.
            banco.Sql($"INSERT INTO TarifariosItensCombo (idTarifarioPacoteServico, nValorADT, nNetADT) VALUES ({pacote}, 80.00, 60.00)");
            banco.Sql($"INSERT INTO PerRepasse (idcliente, idfornecedor, idservico, perrepasse) VALUES ({c.cliente}, {c.fornecedor}, {c.servico}, 10)");
            // The combo copy keeps 2 adults and no child, and vc_os points at the sale imported
            // above.
            var combo = JObject.FromObject(Reserva(8105, c, "Ana Lima", 2, 0));
            combo["vc_os"] = venda.ToString();
            // The product is named only by its combo code 8105, which matches the idPacote seeded
            // above.
            combo["produtos"][0]["produto"]["vc_codigo_back_office"] = "";
            combo["produtos"][0]["produto"]["vc_codigo_back_office_combo"] = "8105";
            Servico("afiliados/reservas", combo);
            // The combo is added to the existing sale, so that sale's id comes back in
            // nVendasImportadas.
            Assert.Contains(venda, JObject.Parse(banco.Api.PostAsync("Integrador/ImportarReceptivo", null).Result.Content.ReadAsStringAsync().Result)["nVendasImportadas"].Select(v => (int)v));
            var itemCombo = banco.Tabela($"SELECT IDSEQITENS, NTOTALITEM, NPERCOMISSAOREPASSE FROM VendaItens WHERE NIMPORTADORVENDA = 'AF8105' AND IDVENDA = {venda}").Rows[0];
            // The combo item is the sale's second item: 2 × 80 = 160 total, with the 10 % pass-on.
            Assert.Equal(new[] { 2, 160, 10 }, itemCombo.ItemArray.Select(Convert.ToInt32).ToArray());
            // The payable for that second item is the combo net, 2 × 60 = 120.00.
            Assert.Equal(120.00m, Convert.ToDecimal(banco.Sql($"SELECT vltitulo FROM contas WHERE idvenda = {venda} AND idseqitens = 2 AND dsoperacao = 'FATPAGARITEM'")));
        }

        [Fact]
        public void P23_reserva_do_webhook_vira_venda_com_seus_itens()
        {
            // The card brand is mapped to its own operator, so the card below must be found under
            // the visa operator and not the catalogue's one.
            var c = Catalogo();
            int visa = Operadora("visa");
            banco.SequenciaAposVendas("AF");
            // 10 % pass-on for this client, supplier and service; on a 250 sale it gives the 25
            // asserted below.
            banco.Sql($"INSERT INTO PerRepasse (idcliente, idfornecedor, idservico, perrepasse) VALUES ({c.cliente}, {c.fornecedor}, {c.servico}, 10)");
            var reserva = new
            {
                RESERVA = new { id_reserva = 9301, titular_nome = "Davi", titular_sobrenome = "Melo", titular_doc_numero = "98765432100", titular_telefone = "4598887777",
                    titular_email = "davi@cliente.example", usuario_cod_briverix = c.emissor, cliente_cod_briverix = c.cliente.ToString(), hospedagem_nome = "Hotel Parceiro",
                    idioma_id = "1", tipo_turismo_id = c.turismo.ToString(), criado_em = "2027-05-01 08:00:00", atualizado_em = "2027-05-01T08:00:00" },
                ITENS = new[]
                {
                    new { RESERVA_ITEM_ID = "930101", ITEM_ID = "77", ITEM_NOME = "Cataratas", ITEM_TIPO = "servico", COD_BRIVERIX_ITEM = c.servico.ToString(), ITEM_DATA_SERVICO = "2027-05-10",
                          ITEM_CRIADO_EM = "2027-05-01T08:00:00", ITEM_ATUALIZADO_EM = "2027-05-01T08:00:00",
                          TARIFAS = new[]
                          {
                              new { NOME = "Adulto", QUANTIDADE = 2, PRECO_UNITARIO = 100.00m, PRECO_TOTAL = 200.0, TIPO_PRODUTO = "REGULAR", TIPO_PAX = "ADT" },
                              new { NOME = "Criança", QUANTIDADE = 1, PRECO_UNITARIO = 50.00m, PRECO_TOTAL = 50.0, TIPO_PRODUTO = "REGULAR", TIPO_PAX = "CHD" },
                          } },
                },
                PAGAMENTOS = new[]
                {
                    new { ID = "4401", ID_RESERVAS = "9301", TIPO = "credit_card", VALOR = 250.0, STATUS = "pago", CRIADO_EM = "2027-05-01T08:05:00", ATUALIZADO_EM = "2027-05-01T08:05:00",
                          CARTAO_CREDITO = new { CARTAO_NUMERO = "411111******1111", CARTAO_BANDEIRA = "visa", CARTAO_NOME = "DAVI MELO", CARTAO_VALOR = 250.0, CARTAO_PARCELAS = 1, AUTH = "778899" } },
                },
            };

            // Unlike the pull import, the webhook answers with the new sale and its items in the
            // body.
            var resposta = Envia("Integrador/ImportarAfiliados", reserva).corpo;
            Assert.Equal(200, (int)resposta["StatusCode"]);
            int venda = (int)resposta["idVenda"];
            var item = resposta["Itens"].Single();
            // The reply item carries the booking id and the booking item id as numbers, and the
            // item is the sale's first.
            Assert.Equal(new[] { venda, 1, c.servico, 9301, 930101 }, new[] { (int)item["idVenda"], (int)item["idSeqItens"], (int)item["idServico"], (int)item["ReservaAfiliados"], (int)item["idItemAfiliados"] });
            var linha = banco.Tabela($"SELECT NIMPORTADORVENDA, NADT, NCHD, NTOTALITEM, NTOTALNET, IDFORNECEDOR, NPAGOCCCREDITO, NPERCOMISSAOREPASSE, NTOTALREPASSE FROM VendaItens WHERE iditem = {(int)item["Voucher"]}").Rows[0];
            // Webhook imports are marked with the AFW prefix, where the pull import uses AF.
            Assert.Equal("AFW9301", linha[0]);
            // the pass-on of the client, supplier and service: 10 % of 250
            Assert.Equal(new[] { 2, 1, 250, 175, c.fornecedor, 250, 10, 25 }, linha.ItemArray.Skip(1).Select(Convert.ToInt32).ToArray());
            // The sale's passenger name joins the holder's first name and surname from the
            // booking.
            Assert.Equal("Davi Melo", banco.Sql($"SELECT dsNomePax FROM vendames WHERE idvenda = {venda}"));
            // 3 passengers: the 2 adults and 1 child of the tariffs.
            Assert.Equal(3, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM vendapax WHERE idVenda = {venda}")));
            // The card takes the authorization and card holder name from the payment, and the
            // booking id as its locator.
            Assert.Equal(new object[] { "778899", "DAVI MELO", "9301" }, banco.Tabela($"SELECT dsAutorizacao, dsnome, localizador FROM cartoesdavenda WHERE IdVenda = {venda} AND IdOperadora = {visa}").Rows[0].ItemArray);
            // the seller has no user of his own: the sale's user is the seller; the placeholder passengers have no document and no phone
            Assert.Equal(c.emissor, Convert.ToInt32(banco.Sql($"SELECT idUsuario FROM vendames WHERE idvenda = {venda}")));
            Assert.Equal("1 1", banco.Sql($"SELECT CONVERT(VARCHAR(5), COUNT(dsDocumento)) + ' ' + CONVERT(VARCHAR(5), COUNT(dsTelefone)) FROM paxreceptivo WHERE idVenda = {venda}"));
            // the new sale's payables are generated from the sale itself: the supplier's net and the pass-on
            Assert.Equal(new[] { "FATPAGARITEM 175", "FATPAGARREPASSE 25" }, banco.Tabela($"SELECT dsoperacao, vltitulo FROM contas WHERE idvenda = {venda} AND dsoperacao LIKE 'FATPAGAR%' ORDER BY dsoperacao")
                .Rows.Cast<System.Data.DataRow>().Select(r => r[0] + " " + Convert.ToInt32(r[1])));

            // a second booking, paid by Pix, is a sale of its own
            int pix = Operadora("PIX");
            // JObject.FromObject makes a JSON copy, so the changes below do not touch the original
            // booking, which is posted again at the end.
            var segunda = JObject.FromObject(reserva);
            segunda["RESERVA"]["id_reserva"] = 9302;
            segunda["ITENS"][0]["RESERVA_ITEM_ID"] = "930201";
            // The child tariff is replaced by a senior at 40.00, so the total is 2 × 100 + 40 =
            // 240.
            segunda["ITENS"][0]["TARIFAS"][1].Replace(JObject.FromObject(new { NOME = "Sênior", QUANTIDADE = 1, PRECO_UNITARIO = 40.00m, PRECO_TOTAL = 40.0, TIPO_PRODUTO = "REGULAR", TIPO_PAX = "SEN" }));
            segunda["PAGAMENTOS"] = JArray.FromObject(new[] { new { ID = "4402", ID_RESERVAS = "9302", TIPO = "pix", VALOR = 240.0, STATUS = "pago", CRIADO_EM = "2027-05-01T09:00:00", ATUALIZADO_EM = "2027-05-01T09:00:00" } });
            var outra = Envia("Integrador/ImportarAfiliados", segunda).corpo;
            int venda2 = (int)outra["idVenda"];
            Assert.NotEqual(venda, venda2);
            Assert.Equal(1, (int)outra["Itens"].Single()["idSeqItens"]);
            // The sale counts 2 adults, 0 children and 1 senior, and its card rows under the PIX
            // operator add up to 240.
            Assert.Equal("2 0 1 240", string.Join(" ", banco.Tabela($"SELECT nAdt, nChd, nMidade, (SELECT SUM(nValorCartao) FROM cartoesdavenda WHERE IdVenda = {venda2} AND IdOperadora = {pix}) FROM vendames WHERE idvenda = {venda2}").Rows[0].ItemArray.Select(Convert.ToInt32)));
            // The first sale still has one item, so the second booking was not merged into it.
            Assert.Equal(1, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM VendaItens WHERE IDVENDA = {venda}")));

            // a private tariff that names CHD, with no ADT tariff: its quantity counts as adults
            var privativa = JObject.FromObject(reserva);
            // The only tariff is of type PRIVATIVO and names CHD, with a quantity of 3.
            privativa["RESERVA"]["id_reserva"] = 9303;
            privativa["ITENS"][0]["RESERVA_ITEM_ID"] = "930301";
            privativa["ITENS"][0]["TARIFAS"] = JArray.FromObject(new[] { new { NOME = "Privativo", QUANTIDADE = 3, PRECO_UNITARIO = 100.00m, PRECO_TOTAL = 300.0, TIPO_PRODUTO = "PRIVATIVO", TIPO_PAX = "CHD" } });
            privativa["PAGAMENTOS"] = JArray.FromObject(new[] { new { ID = "4403", ID_RESERVAS = "9303", TIPO = "pix", VALOR = 300.0, STATUS = "pago", CRIADO_EM = "2027-05-01T10:00:00", ATUALIZADO_EM = "2027-05-01T10:00:00" } });
            int venda3 = (int)Envia("Integrador/ImportarAfiliados", privativa).corpo["idVenda"];
            Assert.Equal(3, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM paxreceptivo WHERE idVenda = {venda3} AND tpPax = 'ADT'")));

            // the same booking again: not imported twice
            var denovo = Envia("Integrador/ImportarAfiliados", reserva).corpo;
            // The repeated booking is refused with 500, and the message names the sale that
            // already holds it.
            Assert.Equal(500, (int)denovo["StatusCode"]);
            Assert.Contains($"Reserva já importada Venda {venda}", (string)denovo["Mensagem"]);
        }
    }
}
