/*
 * Checks the tour and hotel integrators' import endpoints end to end. Each test builds the
 * agency's side in the database with Agencia, places a booking on the services host with
 * ReservaInfoTravel or ReservaTravelCompositor, calls the API through Envia, and reads back the
 * sale, items, passengers and cards that the import wrote. Shared values such as the supplier's
 * name, the client's document and the card brand are built from the same suffix, so each test's
 * booking matches its agency rows. Error replies come back as plain text starting with "#", which
 * the tests compare as whole strings.
 */
using System;
using System.Data;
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
    /// P16 (InfoTravel: import by call and by webhook), P17 (Travel Compositor) and P18's InfoTravel
    /// (the booking's JSON): IntegradorController through the joined API, against the integrators'
    /// stand-ins holding the bookings that each test posts.
    /// </summary>
    [Collection("banco")]
    public class ImportacaoInfoTravelTests
    {
        /// <summary>
        /// The database is shared with the other classes of the "banco" collection, so every test
        /// uses its own suffix and booking ids.
        /// </summary>
        private readonly Banco banco;
        private readonly string token;
        public ImportacaoInfoTravelTests(Banco banco)
        {
            this.banco = banco;
            _ = banco.Servicos;
            // Logs in as "importador"; Envia sends this token on every call.
            token = banco.Entra("importador");
            // xUnit builds a new instance for each test, so this call runs before every test of
            // the class.
            banco.SequenciaAposVendas("IT");
        }

        #region Ajudantes

        /// <summary>
        /// The reply body is returned as raw text, because failures are plain strings rather than
        /// JSON.
        /// </summary>
        private (HttpStatusCode status, string texto) Envia(string url, object corpo) =>
            banco.Envia(HttpMethod.Post, url, corpo, token);

        private void Servico(string caminho, object corpo)
        {
            // A booking that is not answered with 201 Created fails the test here, before any
            // import runs.
            using (var http = new HttpClient())
                Assert.Equal(HttpStatusCode.Created, http.PostAsync(banco.Servicos + caminho, new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json")).Result.StatusCode);
        }

        /// <summary>
        /// The agency's side of a booking: a unit with its accounting settings, the attendant (a
        /// user of the unit), the client (by document) with its commercial agent, the supplier
        /// (Integrador row of the provider's name) and the card brand; returns (unit, attendant, client, supplier).
        /// </summary>
        private (int unidade, int emissor, int cliente, int fornecedor) Agencia(string sufixo)
        {
            int unidade = banco.Id($"INSERT INTO unidades (nmunidade) VALUES ('Unidade {sufixo}')");
            // The accounting settings row uses the unit's id both as unit and as company.
            banco.Sql($"INSERT INTO parametroscontabeis (idunidade, idempresa, nAntecVendasFaturadas) VALUES ({unidade}, {unidade}, 2.5)");
            // The attendant's e-mail matches the one in the bookings' attendant or user, and the
            // tests expect this person as the sale's issuer.
            int emissor = banco.Id($"INSERT INTO pessoas (dsRazao, dsEmail, idCategoria, idunidade) VALUES ('Atendente {sufixo}', 'atendente.{sufixo}@agencia.example', 'EMI', {unidade})");
            banco.Sql($"INSERT INTO usuarios (nmusuario, dssenha, idpessoa, idunidade) VALUES ('atendente{sufixo}', 'x', {emissor}, {unidade})");
            int comercial = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Comercial {sufixo}', 'COM')");
            // The document DOC+suffix is the one the bookings send for the client or agency, and
            // the tests expect this person as the sale's client.
            int cliente = banco.Id($"INSERT INTO pessoas (dsRazao, dsCnpjCpf, dsEmail, idCategoria, idComercial) VALUES ('Cliente {sufixo}', 'DOC{sufixo}', 'cliente.{sufixo}@cliente.example', 'CLI', {comercial})");
            int fornecedor = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Passeios {sufixo}', 'FOR')");
            // The key is the supplier's name as the booking gives it. The tour tests expect the
            // item's service to be 31, the value written in the nacional column.
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, flativo, pessoa, nacional, internacional) VALUES ('Passeios {sufixo}', {fornecedor}, 1, {fornecedor}, 31, 32)");
            // onasys is the digit 4 followed by the suffix, so suffix "16" gives 416, the
            // IdOperadora that P16 expects on the card; agrupamento 7 is what P17 finds as the
            // card's payment grouping.
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, agrupamento, flativo, tipoagrupamento) VALUES ('VISA{sufixo}', 4{sufixo}, 7, 1, 'pessoas')");
            return (unidade, emissor, cliente, fornecedor);
        }

        /// <summary>
        /// An InfoTravel booking (id) of a tour for two adults on 2027-03-10 at 1000.00 (net 800.00),
        /// paid by card (brand VISA+sufixo) in 3 instalments, put in the stand-in.
        /// </summary>
        private JObject ReservaInfoTravel(int id, string sufixo, string criada = "2026-11-20T10:15:00")
        {
            // The same client object is used for the booking and for its payment.
            var cliente = new
            {
                name = "Cliente " + sufixo, email = $"cliente.{sufixo}@cliente.example",
                documents = new[] { new { number = "DOC" + sufixo, type = "CPF" } },
                telephones = new[] { new { number = "11 5555-0000", type = "MOBILE" } },
                address = new { zipcode = "01001000", address = "Praça da Sé", number = "100", neighborhood = "Sé", complement = "lado ímpar", city = new { name = "São Paulo", state = "SP" } },
            };
            // The booking's dates stay JSON strings, which lets P18 compare the stored JSON with
            // this object.
            var reserva = JObject.FromObject(new
            {
                bookingDetail = new
                {
                    id, status = "CONFIRMED", createdAt = criada, confirmationDate = "2026-11-20T10:20:00",
                    client = cliente,
                    user = new { id = 1, name = "Solicitante " + sufixo },
                    attendant = new { id = 2, name = "Atendente " + sufixo, email = $"atendente.{sufixo}@agencia.example", documents = new object[0] },
                    payments = new[]
                    {
                        new { id = id * 10, type = "CREDIT CARD", cardFlag = "VISA" + sufixo, installments = 3, number = "4111", authorizationCode = "AUT" + id,
                              value = new { currency = "BRL", amount = 1000.00 }, include = "2026-11-20T10:18:00", due = "2026-12-20T00:00:00", client = cliente },
                    },
                    bookings = new[]
                    {
                        new
                        {
                            // The provider name "Passeios "+suffix matches the Integrador key that
                            // Agencia made. Of the two locators, the SUPPLIER_EXT one (FORN-id) is
                            // expected to end up as the item's hotel locator.
                            status = "CONFIRMED", integrator = "PASSEIOS", nationality = "BR",
                            provider = new { id = 9, name = "Passeios " + sufixo },
                            tour = new { name = "Passeio de escuna", code = "ESC", date = "2027-03-10T09:00:00" },
                            destination = new { code = 1, name = "Paraty", countryCode = "BR" },
                            locators = new[] { new { code = "555" + sufixo, type = "INTERNAL" }, new { code = "FORN-" + id, type = "SUPPLIER_EXT" } },
                            names = new[]
                            {
                                new { isMain = true, firstName = "Ana", lastName = "Souza", type = "ADT" },
                                new { isMain = false, firstName = "Bruno", lastName = "Souza", type = "ADT" },
                            },
                            fares = new[] { new { type = "FARE", priceSale = new { currency = "BRL", amount = 1000.00 }, priceNet = new { currency = "BRL", amount = 800.00 } } },
                        },
                    },
                },
            });
            // The JObject is returned so a test can change it and post it again to the same path
            // before importing.
            Servico("infotravel/reservas", reserva);
            return reserva;
        }

        /// <summary>
        /// A Travel Compositor booking (id) of microsite 42: tickets for two on 2027-04-05 at 600.00
        /// (net 480.00) from the supplier "Passeios "+sufixo, the agency (client) with document
        /// DOC+sufixo, paid by card (VISA+sufixo), put in the stand-in.
        /// </summary>
        private JObject ReservaTravelCompositor(string id, string sufixo)
        {
            // Builds a BRL amount, so the same price shape is repeated for every field that needs
            // it.
            var brl = new Func<double, object>(valor => new { amount = valor, currency = "BRL" });
            // One price breakdown object is used for the whole booking and for its ticket: 600.00
            // sale and 480.00 net.
            var precos = new
            {
                totalPrice = new { microsite = brl(600.00), @operator = brl(600.00) },
                netProvider = new { microsite = brl(480.00), @operator = brl(480.00) },
                netProviderPrice = brl(480.00), providerNetPrice = brl(480.00),
            };
            // The payment's secondPaymentDate is the time P17 expects as the sale's accounting
            // date.
            var reserva = JObject.FromObject(new
            {
                id, bookingReference = "REF-" + id, status = "BOOKED", creationDate = "2026-11-25T09:00:00", startDate = "2027-04-05T00:00:00",
                user = new
                {
                    name = "Agente " + sufixo, email = $"atendente.{sufixo}@agencia.example", country = new { id = "BR", name = "Brasil" },
                    agency = new { name = "Cliente " + sufixo, documentNumber = "DOC" + sufixo, email = $"cliente.{sufixo}@cliente.example" },
                },
                historical = new[] { new { message = "Booking confirmed", dateTime = "2026-11-25T09:05:00" } },
                payment = new { id = 77, orderNumber = "ORD-" + id, paymentSystem = "VISA" + sufixo, amount = 600.00, currency = "BRL", deferredAmount = 600.00, secondPaymentDate = "2026-11-25T09:05:00" },
                distribution = new[]
                {
                    new { id = "1", person = new[]
                    {
                        new { name = "Carla", lastName = "Lima", birthDate = "1985-02-10", email = "carla@cliente.example", phone = "11 4444-0000" },
                        new { name = "Davi", lastName = "Lima", birthDate = "2015-07-01", email = "", phone = "" },
                    } },
                },
                pricebreakdown = precos,
                ticketservice = new[]
                {
                    new
                    {
                        // The provider is named exactly as Agencia's Integrador key, and ticketId
                        // becomes the item's hotel locator.
                        id = "T1", status = "BOOKED", provider = "Passeios " + sufixo, country = "BR", ticketName = "Parque da Serra", ticketId = "TK-" + id,
                        destination = "Gramado", startDate = "2027-04-05T00:00:00", endDate = "2027-04-05T00:00:00",
                        prices = new[] { new { code = "ADT", name = "Adulto", quantity = 2 } }, pricebreakdown = precos,
                    },
                },
                hotelservice = new object[0], transportservice = new object[0], transferservice = new object[0],
            });
            // Travel Compositor bookings are placed under the microsite path 42.
            Servico("travelcompositor/reservas/42", reserva);
            return reserva;
        }

        #endregion

        [Fact]
        public void P16_importacao_manual_da_reserva_infotravel_gera_a_venda()
        {
            var agencia = Agencia("16");
            // The address for the client's zip code carries an ibge code, which is expected to
            // reach the card as idibge.
            Servico("opencep/enderecos", new { cep = "01001-000", logradouro = "Praça da Sé", bairro = "Sé", localidade = "São Paulo", uf = "SP", ibge = "3550308" });
            ReservaInfoTravel(1601, "16");

            // A manual import names the booking by its locator, the booking id.
            var (status, texto) = Envia("Integrador/InfoTravel", new { Integrador = "InfoTravel", Localizador = "1601", TipoImportacao = "IMP.MANUAL" });
            Assert.True(status == HttpStatusCode.OK, texto);
            int venda = (int)JObject.Parse(texto)["Venda"];
            Assert.True(venda > 0, texto);

            DataRow cab = banco.Tabela($"SELECT * FROM vendames WHERE idvenda = {venda}").Rows[0];
            Assert.Equal(agencia.cliente, Convert.ToInt32(cab["idCliente"]));
            Assert.Equal(agencia.emissor, Convert.ToInt32(cab["idEmissor"]));
            Assert.Equal(agencia.unidade, Convert.ToInt32(cab["idEmpresa"]));
            // The accounting date is the confirmation time (10:20), not the creation time (10:15).
            Assert.Equal(new DateTime(2026, 11, 20, 10, 20, 0), cab["dDataContabil"]);

            DataRow item = banco.Tabela($"SELECT * FROM vendaitens WHERE IDVENDA = {venda}").Rows.Cast<DataRow>().Single();
            Assert.Equal(agencia.fornecedor, Convert.ToInt32(item["IDFORNECEDOR"]));
            Assert.Equal(31, Convert.ToInt32(item["IDSERVICO"]));
            // The item's import key is IT plus the booking id.
            Assert.Equal("IT1601", item["NIMPORTADORVENDA"]);
            Assert.Equal(new DateTime(2027, 3, 10, 9, 0, 0), item["DDATAIN"]);
            // 2 passengers from the names, so the per-passenger fare is 1000.00 / 2 = 500.00 and
            // the net is 800.00 / 2 = 400.00.
            Assert.Equal(2, Convert.ToInt32(item["NPAX"]));
            Assert.Equal(500.00m, Convert.ToDecimal(item["NTARIFA"]));
            Assert.Equal(400.00m, Convert.ToDecimal(item["NTARIFANET"]));
            Assert.Equal(1000.00m, Convert.ToDecimal(item["NTOTALITEM"]));
            Assert.Equal(800.00m, Convert.ToDecimal(item["NTOTALNET"]));
            Assert.Equal("FORN-1601", item["DSLOCALIZADORHOTEL"]);

            Assert.Equal(new[] { "Ana Souza", "Bruno Souza" }, banco.Tabela($"SELECT dsNome, dsSobrenome FROM vendapax WHERE idVenda = {venda} ORDER BY idSeqPax")
                .Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));

            DataRow cartao = banco.Tabela($"SELECT * FROM cartoesdavenda WHERE IdVenda = {venda}").Rows.Cast<DataRow>().Single();
            Assert.Equal(1000.00m, Convert.ToDecimal(cartao["nValorCartao"]));
            Assert.Equal(3, Convert.ToInt32(cartao["nNumParcelas"]));
            // 416 is the onasys of Agencia's VISA16 row.
            Assert.Equal(416, Convert.ToInt32(cartao["IdOperadora"]));
            Assert.Equal(3550308, Convert.ToInt32(cartao["idibge"]));
        }

        [Fact]
        public void P16_hotel_com_as_noites_e_o_servico_do_pais_da_unidade()
        {
            var agencia = Agencia("21");
            // The unit is set to country BR, and the hotel's Integrador row below gives 51 as the
            // nacional service and 52 as the international one.
            banco.Sql($"UPDATE unidades SET dssiglapais = 'BR' WHERE idunidade = {agencia.unidade}");
            int hotel = banco.Id("INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Rede Hoteis 21', 'HOT')");
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, flativo, pessoa, nacional, internacional) VALUES ('REDE21', {hotel}, 1, {hotel}, 51, 52)");
            JObject reserva = ReservaInfoTravel(2101, "21");
            // The tour is removed and a hotel booking put in its place, keeping the same names;
            // the changed booking is then placed again before the import.
            var servico = (JObject)reserva["bookingDetail"]["bookings"][0];
            servico.Remove("tour");
            servico["integrator"] = "REDE21";
            servico["bookingHotel"] = JObject.FromObject(new { hotel = new { id = 5, name = "Pousada do Mar" }, rooms = new[] { new
            {
                // Check-in on the 10th and check-out on the 13th make 3 nights, and with 2 guests
                // that is 6 units.
                room = new { code = "STD", name = "Standard", description = "Café da manhã", type = "DBL" }, checkIn = "2027-03-10T14:00:00", checkOut = "2027-03-13T12:00:00",
                names = servico["names"],
                fares = new[] { new { type = "FARE", priceSale = new { currency = "BRL", amount = 1200.00 }, priceNet = new { currency = "BRL", amount = 900.00 } } },
            } } });
            Servico("infotravel/reservas", reserva);

            var (status, texto) = Envia("Integrador/InfoTravel", new { Integrador = "InfoTravel", Localizador = "2101", TipoImportacao = "IMP.MANUAL" });
            Assert.True(status == HttpStatusCode.OK, texto);
            DataRow item = banco.Tabela($"SELECT * FROM vendaitens WHERE IDVENDA = {(int)JObject.Parse(texto)["Venda"]}").Rows.Cast<DataRow>().Single();
            Assert.Equal(hotel, Convert.ToInt32(item["IDFORNECEDOR"]));
            Assert.Equal(51, Convert.ToInt32(item["IDSERVICO"]));
            Assert.Equal("Pousada do Mar", item["DSNOMEPRESTADOR"]);
            Assert.Equal(new DateTime(2027, 3, 13, 12, 0, 0), item["DDATAOUT"]);
            // The prices are per guest and night: 1200.00 / 6 = 200.00 sale and 900.00 / 6 =
            // 150.00 net.
            Assert.Equal(3, Convert.ToInt32(item["NNOITES"]));
            Assert.Equal(6, Convert.ToInt32(item["NQUANTIDADE"]));
            Assert.Equal(200.00m, Convert.ToDecimal(item["NTARIFA"]));
            Assert.Equal(150.00m, Convert.ToDecimal(item["NTARIFANET"]));
            Assert.Equal(1200.00m, Convert.ToDecimal(item["NTOTALITEM"]));
            Assert.Equal(900.00m, Convert.ToDecimal(item["NTOTALNET"]));
            Assert.Equal(50.00m, Convert.ToDecimal(item["NLUCROVENDA"]));   // fare less net, per guest and night

            // OMNIBEES: the supplier is the hotel of the locator's code (put in by the first booking, found
            // by it at the second), on OMNIBEES's services and in the supplier's own billing currency
            banco.Sql("INSERT INTO Integrador (dsChave, onasys, flativo, nacional, internacional) VALUES ('OMNIBEES', 19723, 1, 61, 62)");
            // The second locator code HP-21021 leads to a hotel person whose code is 21021.
            servico["integrator"] = "OMNIBEES";
            servico["provider"]["address"] = JObject.FromObject(new { address = "Rua da Praia, 21" });
            servico["locators"][1]["code"] = "HP-21021";
            // Changes the booking id, places the booking again, imports it and returns its single
            // item; it writes into the test's own status and texto.
            DataRow Importa(int id)
            {
                reserva["bookingDetail"]["id"] = id;
                Servico("infotravel/reservas", reserva);
                (status, texto) = Envia("Integrador/InfoTravel", new { Integrador = "InfoTravel", Localizador = id.ToString(), TipoImportacao = "IMP.MANUAL" });
                Assert.True(status == HttpStatusCode.OK, texto);
                return banco.Tabela($"SELECT * FROM vendaitens WHERE IDVENDA = {(int)JObject.Parse(texto)["Venda"]}").Rows.Cast<DataRow>().Single();
            }
            item = Importa(2102);
            // After the first import exactly one hotel person carries code 21021, and it is the
            // item's supplier.
            int omnibees = Convert.ToInt32(banco.Sql("SELECT idPessoa FROM pessoas WHERE CodigoOmnibees = '21021' AND idCategoria = 'HOT'"));
            Assert.Equal(omnibees, Convert.ToInt32(item["IDFORNECEDOR"]));
            Assert.Equal(61, Convert.ToInt32(item["IDSERVICO"]));
            // Billing currency 1 at first; after the supplier's own currency is set to 2, the next
            // import follows it.
            Assert.Equal(1, Convert.ToInt32(item["IDMOEDACOB"]));
            banco.Sql($"UPDATE pessoas SET idmoedacobranca = 2 WHERE idPessoa = {omnibees}");
            item = Importa(2103);
            Assert.Equal(omnibees, Convert.ToInt32(item["IDFORNECEDOR"]));
            Assert.Equal(2, Convert.ToInt32(item["IDMOEDACOB"]));
            // The second import found the existing hotel rather than creating another one.
            Assert.Equal(1, Convert.ToInt32(banco.Sql("SELECT COUNT(*) FROM pessoas WHERE CodigoOmnibees = '21021'")));
        }

        [Fact]
        public void P16_iof_ja_na_moeda_padrao_fica_como_veio()
        {
            Agencia("24");
            JObject reserva = ReservaInfoTravel(2401, "24");
            // The fare is in USD with an exchange rate of 5.0, while the IOF line is already in
            // BRL.
            reserva["bookingDetail"]["bookings"][0]["fares"] = JArray.FromObject(new object[]
            {
                new { type = "FARE", priceSale = new { currency = "USD", amount = 200.00, exchange = 5.0 }, priceNet = new { currency = "USD", amount = 160.00 } },
                new { type = "IOF", priceSale = new { currency = "BRL", amount = 38.00 } },
            });
            Servico("infotravel/reservas", reserva);

            var (status, texto) = Envia("Integrador/InfoTravel", new { Integrador = "InfoTravel", Localizador = "2401", TipoImportacao = "IMP.MANUAL" });
            Assert.True(status == HttpStatusCode.OK, texto);
            DataRow item = banco.Tabela($"SELECT NVALORIOF FROM vendaitens WHERE IDVENDA = {(int)JObject.Parse(texto)["Venda"]}").Rows.Cast<DataRow>().Single();
            // The IOF stays 38.00; applying the 5.0 rate would have made it 190.00.
            Assert.Equal(38.00m, Convert.ToDecimal(item["NVALORIOF"]));
        }

        [Fact]
        public void P16_webhook_importa_a_reserva_e_nao_a_importa_de_novo()
        {
            var agencia = Agencia("17");
            ReservaInfoTravel(1701, "17");

            // The webhook is a GET with the booking id in the path, and it answers 204 No Content.
            var pedido = new HttpRequestMessage(HttpMethod.Get, "Integrador/WebHookIT/1701");
            Assert.Equal(HttpStatusCode.NoContent, banco.Api.SendAsync(pedido).Result.StatusCode);
            DataTable itens = banco.Tabela("SELECT vi.IDVENDA, vi.IDFORNECEDOR, vi.NTOTALITEM, vm.idCliente FROM vendaitens vi JOIN vendames vm ON vm.idvenda = vi.IDVENDA WHERE vi.NIMPORTADORVENDA = 'IT1701'");
            DataRow item = itens.Rows.Cast<DataRow>().Single();
            Assert.Equal(agencia.fornecedor, Convert.ToInt32(item["IDFORNECEDOR"]));
            Assert.Equal(agencia.cliente, Convert.ToInt32(item["idCliente"]));
            Assert.Equal(1000.00m, Convert.ToDecimal(item["NTOTALITEM"]));

            // imported already: the manual import names the sale that holds it
            var (status, texto) = Envia("Integrador/InfoTravel", new { Integrador = "InfoTravel", Localizador = "1701", TipoImportacao = "IMP.MANUAL" });
            // The manual import of a booking that is already on a sale is refused with 400, and
            // the message names that sale.
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("#Reserva 1701 Importada para venda " + item["IDVENDA"], texto);
        }

        [Fact]
        public void P16_importacao_automatica_do_dia_importa_as_reservas_criadas_nele()
        {
            var agencia = Agencia("18");
            // Two bookings are created on 2026-11-21 (08:00 and 23:30) and one ten minutes after
            // midnight on the next day.
            ReservaInfoTravel(1801, "18", "2026-11-21T08:00:00");
            ReservaInfoTravel(1802, "18", "2026-11-21T23:30:00");
            ReservaInfoTravel(1803, "18", "2026-11-22T00:10:00");

            var (status, texto) = Envia("Integrador/InfoTravel", new { Integrador = "InfoTravel", DataEmissao = "2026-11-21", TipoImportacao = "Importação Automática" });
            Assert.True(status == HttpStatusCode.OK, texto);
            DataTable vendas = banco.Tabela("SELECT vi.NIMPORTADORVENDA, vi.IDVENDA, vm.idCliente FROM vendaitens vi JOIN vendames vm ON vm.idvenda = vi.IDVENDA WHERE vi.NIMPORTADORVENDA IN ('IT1801', 'IT1802', 'IT1803') ORDER BY vi.NIMPORTADORVENDA");
            // Only the two bookings from the requested day are imported.
            Assert.Equal(new[] { "IT1801", "IT1802" }, vendas.Rows.Cast<DataRow>().Select(r => (string)r["NIMPORTADORVENDA"]));
            Assert.All(vendas.Rows.Cast<DataRow>(), r => Assert.Equal(agencia.cliente, Convert.ToInt32(r["idCliente"])));
            // The rows are sorted by import key, so row 0 is IT1801, and the reply's Venda is that
            // first sale.
            Assert.Equal(Convert.ToInt32(vendas.Rows[0]["IDVENDA"]), (int)JObject.Parse(texto)["Venda"]);

            // a day without bookings
            (status, texto) = Envia("Integrador/InfoTravel", new { Integrador = "InfoTravel", DataEmissao = "2026-01-02", TipoImportacao = "Importação Automática" });
            // A date with no bookings answers 400 with a message.
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("#Não foram encontras reservas para essa data.", texto);
        }

        [Fact]
        public void P17_importacao_da_reserva_travel_compositor_gera_a_venda()
        {
            var agencia = Agencia("20");
            ReservaTravelCompositor("TC2001", "20");

            var (status, texto) = Envia("Integrador/TravelCompositor", new { Integrador = "Travel Compositor", Localizador = "TC2001", TipoImportacao = "IMP.MANUAL" });
            Assert.True(status == HttpStatusCode.OK, texto);
            int venda = (int)JObject.Parse(texto)["Venda"];
            Assert.True(venda > 0, texto);

            DataRow cab = banco.Tabela($"SELECT * FROM vendames WHERE idvenda = {venda}").Rows[0];
            Assert.Equal(agencia.cliente, Convert.ToInt32(cab["idCliente"]));
            Assert.Equal(agencia.emissor, Convert.ToInt32(cab["idEmissor"]));
            // The accounting date is the payment's secondPaymentDate, 09:05.
            Assert.Equal(new DateTime(2026, 11, 25, 9, 5, 0), cab["dDataContabil"]);

            DataRow item = banco.Tabela($"SELECT * FROM vendaitens WHERE IDVENDA = {venda}").Rows.Cast<DataRow>().Single();
            Assert.Equal(agencia.fornecedor, Convert.ToInt32(item["IDFORNECEDOR"]));
            Assert.Equal(31, Convert.ToInt32(item["IDSERVICO"]));
            // The item's import key is the booking id as it is, with no prefix added.
            Assert.Equal("TC2001", item["NIMPORTADORVENDA"]);
            Assert.Equal("TK-TC2001", item["DSLOCALIZADORHOTEL"]);
            Assert.Equal(2, Convert.ToInt32(item["NPAX"]));
            // 2 tickets: 600.00 / 2 = 300.00 sale and 480.00 / 2 = 240.00 net per passenger.
            Assert.Equal(300.00m, Convert.ToDecimal(item["NTARIFA"]));
            Assert.Equal(240.00m, Convert.ToDecimal(item["NTARIFANET"]));
            Assert.Equal(600.00m, Convert.ToDecimal(item["NTOTALITEM"]));
            Assert.Equal(480.00m, Convert.ToDecimal(item["NTOTALNET"]));
            // in the house currency the MO commission is the plain one: fare less net (300.00 - 240.00)
            Assert.Equal(new[] { 60.00m, 60.00m, 60.00m }, new[] { "NCOMISSAONORMAL", "NCOMISSAONORMALMO", "NCOMISSAOEMPRESAMO" }.Select(k => Convert.ToDecimal(item[k])));
            // The passengers come from the persons of the single distribution entry.
            Assert.Equal(new[] { "Carla Lima", "Davi Lima" }, banco.Tabela($"SELECT dsNome, dsSobrenome FROM vendapax WHERE idVenda = {venda} ORDER BY idSeqPax")
                .Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));

            DataRow cartao = banco.Tabela($"SELECT * FROM cartoesdavenda WHERE IdVenda = {venda}").Rows.Cast<DataRow>().Single();
            Assert.Equal(600.00m, Convert.ToDecimal(cartao["nValorCartao"]));
            // 7 is the agrupamento of Agencia's VISA20 row, and the card holder name is the first
            // person's name.
            Assert.Equal(7, Convert.ToInt32(cartao["idAgrupamentoPagamento"]));
            Assert.Equal("Carla Lima", cartao["dsnome"]);

            // a transfer instead of the ticket: the two persons of the one distribution entry are its two passengers
            JObject traslado = ReservaTravelCompositor("TC2002", "20");
            // The transfer reuses the ticket's price breakdown, so only the passenger split
            // changes.
            traslado["transferservice"] = JArray.FromObject(new[] { new { id = "X1", status = "BOOKED", provider = "Passeios 20", country = "BR", bookingReference = "TR-TC2002", destinationCode = "Gramado",
                startDate = "2027-04-05T00:00:00", endDate = "2027-04-05T00:00:00", fromPlace = new { type = "Airport", name = "Aeroporto" }, toPlace = new { type = "Hotel", name = "Hotel Serra" },
                pricebreakdown = traslado["ticketservice"][0]["pricebreakdown"] } });
            // The ticket list is emptied so the transfer is the booking's only service.
            traslado["ticketservice"] = new JArray();
            Servico("travelcompositor/reservas/42", traslado);
            (status, texto) = Envia("Integrador/TravelCompositor", new { Integrador = "Travel Compositor", Localizador = "TC2002", TipoImportacao = "IMP.MANUAL" });
            Assert.True(status == HttpStatusCode.OK, texto);
            item = banco.Tabela($"SELECT IDITEM, NPAX FROM vendaitens WHERE IDVENDA = {(int)JObject.Parse(texto)["Venda"]}").Rows.Cast<DataRow>().Single();
            // The transfer item gets 2 passengers, and 2 passenger rows point at it.
            Assert.Equal(2, Convert.ToInt32(item["NPAX"]));
            Assert.Equal(2, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM vendapax WHERE IDITEM = {item["IDITEM"]}")));

            // a hotel of two rooms for two nights, a distribution entry for each: each room has its persons and half the price
            JObject hotel = ReservaTravelCompositor("TC2003", "20");
            ((JArray)hotel["distribution"]).Add(JObject.FromObject(new { id = "2", person = new[] { new { name = "Eva", lastName = "Lima", birthDate = "1960-01-05", email = "", phone = "" } } }));
            // Two rooms, with each room matched to one distribution entry: two persons in the
            // first and the added Eva in the second.
            hotel["hotelservice"] = JArray.FromObject(new[] { new { id = "H1", status = "BOOKED", provider = "Passeios 20", country = "BR", bookingReference = "HT-TC2003", hotelName = "Hotel Serra",
                locationName = "Gramado", destinationCode = "GRA", startDate = "2027-04-05T00:00:00", endDate = "2027-04-07T00:00:00",
                pricebreakdown = hotel["ticketservice"][0]["pricebreakdown"], room = new[] { new { id = "R1", roomTypeDescription = "Duplo" }, new { id = "R2", roomTypeDescription = "Single" } } } });
            // The ticket list is emptied so the hotel is the booking's only service.
            hotel["ticketservice"] = new JArray();
            Servico("travelcompositor/reservas/42", hotel);
            (status, texto) = Envia("Integrador/TravelCompositor", new { Integrador = "Travel Compositor", Localizador = "TC2003", TipoImportacao = "IMP.MANUAL" });
            Assert.True(status == HttpStatusCode.OK, texto);
            // Each room gets half of the 600.00 sale and 480.00 net, 300 and 240, along with the
            // persons of its own distribution entry.
            Assert.Equal(new[] { "2 300 240 Carla Davi", "1 300 240 Eva" }, banco.Tabela($"SELECT IDITEM, NPAX, NTOTALITEM, NTOTALNET FROM vendaitens WHERE IDVENDA = {(int)JObject.Parse(texto)["Venda"]} ORDER BY IDSEQITENS")
                .Rows.Cast<DataRow>().Select(r => $"{r["NPAX"]} {Convert.ToInt32(r["NTOTALITEM"])} {Convert.ToInt32(r["NTOTALNET"])} " + string.Join(" ", banco.Tabela($"SELECT dsNome FROM vendapax WHERE IDITEM = {r["IDITEM"]} ORDER BY idSeqPax").Rows.Cast<DataRow>().Select(p => p[0]))));
        }

        [Fact]
        public void P16_P17_reserva_inexistente_ou_nao_confirmada_nao_vira_venda()
        {
            // Booking 2299 was never placed, so the integrator does not have it.
            var (status, texto) = Envia("Integrador/InfoTravel", new { Integrador = "InfoTravel", Localizador = "2299", TipoImportacao = "IMP.MANUAL" });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("#Reserva 2299 não foi localizada.", texto);

            JObject pendente = ReservaInfoTravel(2201, "22");
            // Only the status changes from CONFIRMED to PENDING before the booking is placed
            // again.
            pendente["bookingDetail"]["status"] = "PENDING";
            Servico("infotravel/reservas", pendente);
            (status, texto) = Envia("Integrador/InfoTravel", new { Integrador = "InfoTravel", Localizador = "2201", TipoImportacao = "IMP.MANUAL" });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("#Verifique o status da reserva 2201 se está confirmada.", texto);

            (status, texto) = Envia("Integrador/TravelCompositor", new { Integrador = "Travel Compositor", Localizador = "TC2299", TipoImportacao = "IMP.MANUAL" });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            // StartsWith is used because only the start of this message is checked.
            Assert.StartsWith("#Reserva TC2299 não foi localizada.", texto);
            // None of the refused bookings left an item behind.
            Assert.Equal(0, Convert.ToInt32(banco.Sql("SELECT COUNT(*) FROM vendaitens WHERE NIMPORTADORVENDA IN ('IT2299', 'IT2201', 'TC2299')")));
        }

        [Fact]
        public void P18_json_da_reserva_infotravel_como_o_integrador_a_tem()
        {
            JObject reserva = ReservaInfoTravel(1901, "19");
            // Asks for the booking as the integrator holds it; the JSON text comes back in the
            // Menssagem field.
            var (status, texto) = Envia("Integrador/IntegradorJson", new { Integrador = "InfoTravel", Localizador = "1901" });
            Assert.Equal(HttpStatusCode.OK, status);
            string json = (string)JObject.Parse(texto)["Menssagem"];
            // DateParseHandling.None keeps the date strings as strings, so DeepEquals compares
            // them with the string values of the posted object.
            Assert.True(JToken.DeepEquals(reserva, JToken.ReadFrom(new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })), json);

            // a booking that the integrator does not have: no JSON
            Assert.Equal("", (string)JObject.Parse(Envia("Integrador/IntegradorJson", new { Integrador = "InfoTravel", Localizador = "1999" }).texto)["Menssagem"]);
        }
    }
}
