/*
 * Tests the import of Wooba sales into the back office's sales tables, end to end. Each test seeds
 * its own unit, people, services and Integrador rows through NovoCenario and posts one or more
 * transactions to the /wooba service under banco.Servicos. It then calls the joined API's
 * Integrador endpoints with the token got at construction and reads vendames, vendaitens, vendapax
 * and the card tables back through SQL. The shared Banco keeps its rows between tests, so each
 * test uses its own suffix, locator and issue day to keep its rows apart. The last test replaces
 * the Wooba ws row's public key with one it generates and writes the old key back in a finally
 * block.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// P21 (Wooba): the sales of a day imported as sales of the back office, the imported sales
    /// by locator and by date, and the access code, through the joined API against the services
    /// stand-in (/wooba).
    /// </summary>
    [Collection("banco")]
    public class IntegracaoWoobaTests
    {
        /// <summary>
        /// Shared fixture of the "banco" collection: xUnit gives every test class in that
        /// collection the same instance and does not run those tests in parallel with each other.
        /// </summary>
        private readonly Banco banco;
        private readonly string token;
        public IntegracaoWoobaTests(Banco banco)
        {
            this.banco = banco;
            _ = banco.Servicos;   // the stand-ins, with the ws rows pointed at them
            // Logs in as wooba once per test instance; Envia sends this token with every API call.
            token = banco.Entra("wooba");
        }

        #region Ajudantes

        /// <summary>
        /// Posts corpo to the joined API with the test's token and returns the status and raw body,
        /// which callers parse themselves.
        /// </summary>
        private (HttpStatusCode status, string corpo) Envia(string url, object corpo) =>
            banco.Envia(HttpMethod.Post, url, corpo, token);

        /// <summary>
        /// The back office's side of a sale: a unit with its accounting parameters, the agency (a
        /// client of the unit, and a supplier as it is paid its pass-on), the consolidator that
        /// issues (a supplier, by its CNPJ), the airline (the integrator's key for its code, with
        /// its national and international services) and the issuing user.
        /// </summary>
        private class Cenario
        {
            /// <summary>
            /// Ids of the rows NovoCenario inserts; Nacional and Internacional are the Servicos
            /// rows that the airline's Integrador row maps to.
            /// </summary>
            public int Unidade, Agencia, Consolidadora, Cia, Emissor, Usuario, Nacional, Internacional;
            public string CiaCodigo, Cnpj;
        }

        /// <summary>
        /// Seeds one scenario. sufixo must have at least one character and differs per test, since
        /// it names the rows and builds both codes. For "2101", CiaCodigo is "Q1" (only the last
        /// character is used) and Cnpj is "55" + "002101" + "000199" = "55002101000199".
        /// </summary>
        private Cenario NovoCenario(string sufixo)
        {
            var c = new Cenario { CiaCodigo = "Q" + sufixo.Substring(sufixo.Length - 1), Cnpj = "55" + sufixo.PadLeft(6, '0') + "000199" };
            c.Unidade = banco.Id($"INSERT INTO unidades (nmunidade) VALUES ('Filial {sufixo}')");
            banco.Sql($"INSERT INTO parametroscontabeis (idunidade, idempresa, nAntecVendasFaturadas) VALUES ({c.Unidade}, {c.Unidade}, 1.5)");
            // The agency is both client and supplier ('CLI,FOR') and belongs to the unit. Its CNPJ
            // here is not what the sale sends: NovaVenda names it by id in CostumerCode.
            c.Agencia = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria, dsCnpjCpf, idunidade) VALUES ('Agência {sufixo}', 'CLI,FOR', '66{sufixo.PadLeft(6, '0')}000188', {c.Unidade})");
            // The consolidator has no unit and is matched by CNPJ, which NovaVenda sends
            // punctuated and the hotel test sends bare.
            c.Consolidadora = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria, dsCnpjCpf) VALUES ('Consolidadora {sufixo}', 'FOR', '{c.Cnpj}')");
            c.Cia = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Aérea {sufixo}', 'FOR')");
            c.Nacional = banco.Id($"INSERT INTO Servicos (dsNome, nNacInt) VALUES ('Aéreo nacional {sufixo}', 1)");
            c.Internacional = banco.Id($"INSERT INTO Servicos (dsNome, nNacInt) VALUES ('Aéreo internacional {sufixo}', 2)");
            // Integrador row keyed by the airline code: onasys points at the airline supplier, and
            // nacional/internacional at the services an item can get. For a Domestic route the
            // import test expects the national one.
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, flativo, emissor, nacional, internacional) VALUES ('{c.CiaCodigo}', {c.Cia}, 1, 'Aérea {sufixo}', {c.Nacional}, {c.Internacional})");
            // The issuer ('EMI') and its user share the unit. The sale sends the issuer's id as
            // BackofficeCode along with a different e-mail, so the expected idEmissor and
            // idUsuario come through the id.
            c.Emissor = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria, dsEmail, idunidade) VALUES ('Emissor {sufixo}', 'EMI', 'emissor{sufixo}@agencia.example', {c.Unidade})");
            c.Usuario = banco.Id($"INSERT INTO usuarios (nmusuario, dssenha, idpessoa, idunidade, flativo) VALUES ('emissor{sufixo}', 'x', {c.Emissor}, {c.Unidade}, 1)");
            banco.SequenciaAposVendas("P21");
            return c;
        }

        /// <summary>
        /// Builds one passenger's MonetaryDetail: a single "Sale" entry with seat fee, fare, tax
        /// and fee in BRL. seat stays 0 unless given.
        /// </summary>
        private static object Valores(decimal tarifa, decimal taxa, decimal fee, decimal seat = 0) => new[]
        {
            new { MonetaryDetailTypeDescription = "Sale", MonetaryInfo = new[]
            {
                new { CurrencyCode = "BRL", Amount = seat, MonetaryInfoTypeDescription = "SeatFee" },
                new { CurrencyCode = "BRL", Amount = tarifa, MonetaryInfoTypeDescription = "FarePrice" },
                new { CurrencyCode = "BRL", Amount = taxa, MonetaryInfoTypeDescription = "Tax" },
                new { CurrencyCode = "BRL", Amount = fee, MonetaryInfoTypeDescription = "Fee" },
            } },
        };

        /// <summary>
        /// Puts in the stand-in a domestic air sale of this locator issued on this day: two adults
        /// (fare 500.00, boarding tax 60.00 and fee 20.00 each) on two flights, paid by card
        /// (1160.00) unless pagamentos says otherwise; seat: a seat fee of 35.00 each, with its EMD
        /// tickets.
        /// </summary>
        private JObject NovaVenda(Cenario c, string localizador, DateTime dia, object pagamentos = null, bool seat = false)
        {
            // Serialized as the service's transaction. Each call gets a new UniqueId, so two calls
            // with one locator give two transactions. The consolidator's CNPJ is punctuated by
            // inserting right to left, so each index still counts on the bare digits:
            // "55002101000199" → "550021010001-99" → "55002101/0001-99" → "55002.101/0001-99" →
            // "55.002.101/0001-99". Agency and issuer go by pessoas id, with a zero document and
            // another e-mail. Issue is at 9h, flights 10 and 17 days later, and Emds is null
            // unless seat.
            var venda = new
            {
                Header = new { TransactionType = 1, UniqueId = Guid.NewGuid().ToString(), Locator = localizador, LastUpdate = dia.AddHours(10), TransactionState = 4 },
                Context = new
                {
                    Organization = new { Name = "Consolidadora", Document = new { Number = c.Cnpj.Insert(12, "-").Insert(8, "/").Insert(5, ".").Insert(2, ".") } },
                    Agency = new { Name = "Agência", Document = new { Number = "00000000000000" }, BackofficeDetail = new { CostumerCode = c.Agencia.ToString() } },
                },
                User = new { Name = "Emissor", Email = "outro@agencia.example", BackofficeCode = c.Emissor.ToString() },
                Payments = pagamentos ?? new[]
                {
                    new { PaymentFormDescription = "CreditCard", CurrencyCode = "BRL", Amount = 1160.00m, Date = dia.AddHours(9),
                          CreditCard = new { BrandDescription = "Visa", CardNumber = "411111******1111", CardBin = "411111", Holder = "ANA SILVA", ExpirationDate = "12/2030",
                                             Installments = 3, AuthorizationCode = "A1B2C3" } },
                },
                CommercialDetail = new { MonetaryDetail = new object[0] },
                ProductDetail = new
                {
                    InsertDate = dia.AddHours(9),
                    AirTicketDetail = new
                    {
                        IssueDate = dia.AddHours(9),
                        RouteDescription = "Domestic",
                        Airline = new { Code = c.CiaCodigo },
                        Flights = new[]
                        {
                            new { DepartureAirportCode = "GRU", DepartureDate = dia.AddDays(10), DepartureTime = "08:00", ArrivalAirportCode = "SSA", ArrivalDate = dia.AddDays(10), ArrivalTime = "10:30",
                                  MarketingAirline = new { Code = c.CiaCodigo }, FlightNumber = "1010" },
                            new { DepartureAirportCode = "SSA", DepartureDate = dia.AddDays(17), DepartureTime = "18:00", ArrivalAirportCode = "GRU", ArrivalDate = dia.AddDays(17), ArrivalTime = "20:30",
                                  MarketingAirline = new { Code = c.CiaCodigo }, FlightNumber = "1011" },
                        },
                        Passengers = new[]
                        {
                            new { Person = new { FirstName = "ANA", Surname = "SILVA" }, TypeCode = "ADT", Ticket = "9570000000001", MonetaryDetail = Valores(500.00m, 60.00m, 20.00m, seat ? 35.00m : 0) },
                            new { Person = new { FirstName = "RUI", Surname = "SILVA" }, TypeCode = "ADT", Ticket = "9570000000002", MonetaryDetail = Valores(500.00m, 60.00m, 20.00m, seat ? 35.00m : 0) },
                        },
                        Emds = seat ? new[] { new { Ticket = "9579000000001", Amount = 35.00m, Passenger = new { Person = new { FirstName = "ANA", Surname = "SILVA" } } },
                                              new { Ticket = "9579000000002", Amount = 35.00m, Passenger = new { Person = new { FirstName = "RUI", Surname = "SILVA" } } } } : null,
                    },
                },
            };
            using (var http = new HttpClient())
            {
                // Blocks on .Result. The service must answer 201 Created, and its body is returned
                // so tests can read the UniqueId it stored.
                var resposta = http.PostAsync(banco.Servicos + "wooba/vendas", new StringContent(JsonConvert.SerializeObject(venda), Encoding.UTF8, "application/json")).Result;
                Assert.Equal(HttpStatusCode.Created, resposta.StatusCode);
                return JObject.Parse(resposta.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Single() throws unless the query returns exactly one row, so each call also asserts
        /// there is one.
        /// </summary>
        private DataRow Linha(string sql) => banco.Tabela(sql).Rows.Cast<DataRow>().Single();

        #endregion

        [Fact]
        public void P21_vendas_do_dia_viram_vendas_do_back_office()
        {
            var c = NovoCenario("2101");
            var dia = new DateTime(2026, 11, 3);
            JObject transacao = NovaVenda(c, "WBA001", dia);

            // Imports every sale the service holds for that issue day; DataEmissao goes as a
            // yyyy-MM-dd string.
            var importacao = Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", DataEmissao = "2026-11-03" });
            Assert.Equal(HttpStatusCode.OK, importacao.status);
            var retorno = JObject.Parse(importacao.corpo);
            // Imported items carry "WB-" plus the locator in NIMPORTADORVENDA; that marker finds
            // the new sale's id.
            int venda = Convert.ToInt32(banco.Sql("SELECT IDVENDA FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-WBA001'"));
            // Tabela holds a JSON array encoded as a string, hence the second parse; a single
            // entry is expected, for this sale.
            var tabela = JArray.Parse((string)retorno["Tabela"]);
            Assert.Equal(venda, (int)tabela.Single()["venda"]);

            DataRow cabecalho = Linha($"SELECT idCliente, idEmissor, idUsuario, idEmpresa, dDataEmissao, nSituacao, nPagoCreditoLoja FROM vendames WHERE idVenda = {venda}");
            Assert.Equal(c.Agencia, Convert.ToInt32(cabecalho["idCliente"]));
            Assert.Equal(c.Emissor, Convert.ToInt32(cabecalho["idEmissor"]));
            Assert.Equal(c.Usuario, Convert.ToInt32(cabecalho["idUsuario"]));
            Assert.Equal(c.Unidade, Convert.ToInt32(cabecalho["idEmpresa"]));
            Assert.Equal(dia.AddHours(9), Convert.ToDateTime(cabecalho["dDataEmissao"]));
            // 40.00 is the two passengers' fees of 20.00 each, which the header records as paid by
            // store credit.
            Assert.Equal(40.00m, Convert.ToDecimal(cabecalho["nPagoCreditoLoja"]));

            DataRow item = Linha($"SELECT * FROM vendaitens WHERE IDVENDA = {venda}");
            Assert.Equal(c.Nacional, Convert.ToInt32(item["IDSERVICO"]));
            Assert.Equal(c.Consolidadora, Convert.ToInt32(item["IDFORNECEDOR"]));
            Assert.Equal(c.Cia, Convert.ToInt32(item["IDPRESTADOR"]));
            // One item for both passengers, with fare and boarding tax per passenger.
            Assert.Equal(2, Convert.ToInt32(item["NPAX"]));
            Assert.Equal(500.00m, Convert.ToDecimal(item["NTARIFA"]));
            Assert.Equal(60.00m, Convert.ToDecimal(item["NTAXAEMBARQUE"]));
            // NADICLUCRO gathers the fees: 2 × 20.00 = 40.00.
            Assert.Equal(40.00m, Convert.ToDecimal(item["NADICLUCRO"]));
            // 2 × (500.00 + 60.00 + 20.00) = 1160.00, equal to the card payment. NPAGODIRETO
            // 1120.00 is that total minus the 40.00 of fees.
            Assert.Equal(1160.00m, Convert.ToDecimal(item["NTOTALITEM"]));
            Assert.Equal(1120.00m, Convert.ToDecimal(item["NPAGODIRETO"]));
            Assert.Equal("GRU", (string)item["DSORIGEM"]);
            // DDATAIN is the first flight's departure, 10 days after the issue day.
            Assert.Equal(dia.AddDays(10), Convert.ToDateTime(item["DDATAIN"]));
            Assert.Equal(dia.AddHours(9), Convert.ToDateTime(item["DDATAEMISSAOITEM"]));
            // The item keeps the UniqueId of the transaction it came from.
            Assert.Equal(((string)transacao["UniqueId"]).Trim(), ((string)item["WOOBAID"]).Trim());

            // Passengers in idSeqPax order, each stored by first name with its air ticket as the
            // initial ticket.
            var paxs = banco.Tabela($"SELECT dsNome, dsBilheteLocInicial, dsLocalizador FROM vendapax WHERE idVenda = {venda} ORDER BY idSeqPax").Rows.Cast<DataRow>().ToList();
            Assert.Equal(new[] { "ANA", "RUI" }, paxs.Select(p => (string)p["dsNome"]));
            Assert.Equal(new[] { "9570000000001", "9570000000002" }, paxs.Select(p => (string)p["dsBilheteLocInicial"]));
            // Flights stored as airline code, a space and the number (e.g. "Q1 1010"), outbound
            // first by date.
            Assert.Equal(new[] { c.CiaCodigo + " 1010", c.CiaCodigo + " 1011" },
                banco.Tabela($"SELECT dsVoo FROM dadosvoo WHERE idVenda = {venda} ORDER BY dData").Rows.Cast<DataRow>().Select(r => (string)r[0]));
            // The card payment lands in integracaocartoes with holder, full amount and
            // instalments.
            DataRow cartao = Linha($"SELECT Titular, Valor, Parcelas FROM integracaocartoes WHERE Venda = {venda}");
            Assert.Equal("ANA SILVA", (string)cartao["Titular"]);
            Assert.Equal(1160.00m, Convert.ToDecimal(cartao["Valor"]));
            // integracao_trechos keeps the bare locator, without the "WB-" prefix.
            Assert.Equal("WBA001", banco.Sql($"SELECT t.loc FROM integracao i JOIN integracao_trechos t ON t.idintegracao = i.idintegracao WHERE i.idVenda = {venda}"));

            // the day again: nothing left to import
            Assert.Equal(HttpStatusCode.BadRequest, Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", DataEmissao = "2026-11-03" }).status);
            // The rejected second run leaves the single item in place.
            Assert.Equal(1, Convert.ToInt32(banco.Sql("SELECT COUNT(*) FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-WBA001'")));
        }

        [Fact]
        public void P21_importacao_por_localizador_nao_repete_a_venda()
        {
            var c = NovoCenario("2103");
            NovaVenda(c, "WBC001", new DateTime(2026, 11, 5));
            // By locator, the response lists the locators it imported, with the "WB-" prefix.
            var primeira = JObject.Parse(Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", Localizador = "WBC001" }).corpo);
            Assert.Equal("WB-WBC001", (string)primeira["Localizador"].Single());
            var segunda = JObject.Parse(Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", Localizador = "WBC001" }).corpo);
            // The second call imports nothing: Localizador is an empty array, and only one sale id
            // carries the marker.
            Assert.Empty(segunda["Localizador"]);
            Assert.Equal(1, Convert.ToInt32(banco.Sql("SELECT COUNT(DISTINCT IDVENDA) FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-WBC001'")));
        }

        [Fact]
        public void P21_transacoes_do_mesmo_localizador_fazem_uma_venda()
        {
            var c = NovoCenario("2108");
            var dia = new DateTime(2026, 11, 10);
            // Two transactions under WBM001 on the same day, each with its own UniqueId.
            string primeira = (string)NovaVenda(c, "WBM001", dia)["UniqueId"], segunda = (string)NovaVenda(c, "WBM001", dia)["UniqueId"];
            Assert.Equal(HttpStatusCode.OK, Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", DataEmissao = "2026-11-10" }).status);

            DataRow item = Linha("SELECT NPAX, NTOTALITEM, WOOBAID FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-WBM001'");
            // Merged into one item: 2 + 2 passengers and 1160.00 + 1160.00 = 2320.00.
            Assert.Equal(4, Convert.ToInt32(item["NPAX"]));
            Assert.Equal(2320.00m, Convert.ToDecimal(item["NTOTALITEM"]));
            // WOOBAID lists both UniqueIds separated by spaces. Both sides are sorted because
            // their order is not asserted.
            Assert.Equal(new[] { primeira, segunda }.OrderBy(x => x), ((string)item["WOOBAID"]).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(x => x));
        }

        [Fact]
        public void P21_venda_faturada_sem_cartao_fica_toda_em_pago_outros()
        {
            var c = NovoCenario("2104");
            var dia = new DateTime(2026, 11, 6);
            // Paid only by invoice, with no card.
            NovaVenda(c, "WBD001", dia, new[] { new { PaymentFormDescription = "Invoice", CurrencyCode = "BRL", Amount = 1160.00m, Date = dia.AddHours(9) } });
            Assert.Equal(HttpStatusCode.OK, Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", DataEmissao = "2026-11-06" }).status);

            DataRow item = Linha("SELECT IDVENDA, NFORMAPAGAMENTO, NTOTALITEM, NPAGODIRETO, NPAGOOUTROS FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-WBD001'");
            // Form 1, with nothing paid directly. The whole 1160.00 goes to NPAGOOUTROS and to the
            // header's nPagoCreditoLoja, and no integracaocartoes row is written.
            Assert.Equal(1, Convert.ToInt32(item["NFORMAPAGAMENTO"]));
            Assert.Equal(0.00m, Convert.ToDecimal(item["NPAGODIRETO"]));
            Assert.Equal(1160.00m, Convert.ToDecimal(item["NPAGOOUTROS"]));
            Assert.Equal(1160.00m, Convert.ToDecimal(banco.Sql($"SELECT nPagoCreditoLoja FROM vendames WHERE idVenda = {item["IDVENDA"]}")));
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM integracaocartoes WHERE Venda = {item["IDVENDA"]}")));
        }

        [Fact]
        public void P21_vendas_integradas_por_localizador_e_por_data()
        {
            var c = NovoCenario("2102");
            NovaVenda(c, "WBB001", new DateTime(2026, 11, 4));
            Assert.Equal(HttpStatusCode.OK, Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", DataEmissao = "2026-11-04" }).status);
            int venda = Convert.ToInt32(banco.Sql("SELECT IDVENDA FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-WBB001'"));
            // Posted after the import, so the service holds it but the back office does not.
            NovaVenda(c, "WBB002", new DateTime(2026, 11, 4));   // not imported

            // The query endpoint answers with a JSON string whose text is an array, hence
            // JToken.Parse, the cast to string, then JArray.Parse. By date it lists only the
            // imported sale, not WBB002.
            var porData = JArray.Parse((string)JToken.Parse(Envia("Integrador/ConsultarVendasIntegradasWooba", new { Integrador = "Wooba", DataEmissao = "2026-11-04" }).corpo));
            Assert.Equal("WB-WBB001", (string)porData.Single()["localizador"]);
            Assert.Equal(venda, (int)porData.Single()["venda"]);

            // By locator the bare code is sent; a locator never imported gives an empty array.
            var porLocalizador = JArray.Parse((string)JToken.Parse(Envia("Integrador/ConsultarVendasIntegradasWooba", new { Integrador = "Wooba", Localizador = "WBB001" }).corpo));
            Assert.Equal(venda, (int)porLocalizador.Single()["venda"]);
            Assert.Empty(JArray.Parse((string)JToken.Parse(Envia("Integrador/ConsultarVendasIntegradasWooba", new { Integrador = "Wooba", Localizador = "WBB002" }).corpo)));
        }

        [Fact]
        public void P21_hospedagem_rateada_por_hospede_e_noite()
        {
            var c = NovoCenario("2105");
            var dia = new DateTime(2026, 11, 7);
            // A hotel chain ('HOT') whose dsRazao equals the sale's Provider name, and a lodging
            // service mapped by an Integrador row keyed 'HTL' with no international service.
            int hotel = banco.Id("INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Rede Hoteleira 2105', 'HOT')");
            int hospedagem = banco.Id("INSERT INTO Servicos (dsNome, nNacInt) VALUES ('Hospedagem 2105', 1)");
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, flativo, emissor, nacional, internacional) VALUES ('HTL', {hotel}, 1, 'Hotel', {hospedagem}, 0)");
            // Builds an adult guest with the given first name and the surname SILVA.
            var hospede = new Func<string, object>(nome => new { Person = new { FirstName = nome, Surname = "SILVA" }, TypeCode = "ADT" });
            // A hotel transaction with no UniqueId or airline: paid by a 990.00 invoice, 3 nights
            // in one double room with two guests, fare 900.00 and tax 90.00 for the whole stay,
            // and the consolidator's CNPJ sent bare.
            var venda = new
            {
                Header = new { TransactionType = 1, Locator = "WBH001", LastUpdate = dia.AddHours(10), TransactionState = 4 },
                Context = new { Organization = new { Document = new { Number = c.Cnpj } }, Agency = new { Name = "Agência", Document = new { Number = "" }, BackofficeDetail = new { CostumerCode = c.Agencia.ToString() } } },
                User = new { BackofficeCode = c.Emissor.ToString() },
                Payments = new[] { new { PaymentFormDescription = "Invoice", CurrencyCode = "BRL", Amount = 990.00m, Date = dia.AddHours(9) } },
                CommercialDetail = new { MonetaryDetail = new object[0] },
                ProductDetail = new
                {
                    InsertDate = dia.AddHours(9),
                    Provider = new { Name = "Rede Hoteleira 2105" },
                    HotelReservationDetail = new
                    {
                        HotelDetail = new { Name = "Hotel Praia", Address = new { CityName = "Salvador", RegionName = "Bahia", CountryName = "Brasil", CountryCode = "BR" } },
                        Checkin = dia.AddDays(10), Checkout = dia.AddDays(13), Nights = 3,
                        MonetaryDetail = new[] { new { MonetaryDetailTypeDescription = "Sale", MonetaryInfo = new[] {
                            new { CurrencyCode = "BRL", Amount = 900.00m, MonetaryInfoTypeDescription = "FarePrice" },
                            new { CurrencyCode = "BRL", Amount = 90.00m, MonetaryInfoTypeDescription = "Tax" } } } },
                        Rooms = new[] { new { RoomName = "Duplo", Board = new { Name = "Cafe da manha" }, Guests = new[] { hospede("ANA"), hospede("RUI") } } },
                    },
                },
            };
            using (var http = new HttpClient())
                Assert.Equal(HttpStatusCode.Created, http.PostAsync(banco.Servicos + "wooba/vendas", new StringContent(JsonConvert.SerializeObject(venda), Encoding.UTF8, "application/json")).Result.StatusCode);
            Assert.Equal(HttpStatusCode.OK, Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", DataEmissao = "2026-11-07" }).status);

            DataRow item = Linha("SELECT * FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-WBH001'");
            // The item gets the lodging service and the hotel supplier, with the hotel's name as
            // provider name.
            Assert.Equal(hospedagem, Convert.ToInt32(item["IDSERVICO"]));
            Assert.Equal(hotel, Convert.ToInt32(item["IDFORNECEDOR"]));
            Assert.Equal("Hotel Praia", (string)item["DSNOMEPRESTADOR"]);
            Assert.Equal(3, Convert.ToInt32(item["NNOITES"]));
            // NQUANTIDADE is 2 guests × 3 nights = 6. The tax is split the same way (90.00 / 6 =
            // 15.00), while the total stays 990.00.
            Assert.Equal(6, Convert.ToInt32(item["NQUANTIDADE"]));
            Assert.Equal(150.00m, Convert.ToDecimal(item["NTARIFA"]));          // 900 / 2 guests / 3 nights
            Assert.Equal(15.00m, Convert.ToDecimal(item["NTAXAEMBARQUE"]));
            Assert.Equal(990.00m, Convert.ToDecimal(item["NTOTALITEM"]));
            // the room's guests numbered from 1, whatever the imports before it left
            Assert.Equal(new[] { "1 ANA", "2 RUI" }, banco.Tabela($"SELECT idSeqPax, dsNome FROM vendapax WHERE idVenda = {item["IDVENDA"]} ORDER BY idSeqPax").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));

            // the same stay again, under another locator, for the agency under this tax: its item
            var comImposto = new Func<string, int, string, DataRow>((imposto, percentual, localizador) =>
            {
                // Sets the agency's tax type and rate before each import. The change stays on the
                // agency, so the second call replaces the first call's tax.
                banco.Sql($"UPDATE pessoas SET tpimposto = '{imposto}', nPerImposto = {percentual} WHERE idPessoa = {c.Agencia}");
                // Reposts the same stay with every "WBH001" in its JSON replaced by the new
                // locator. It then imports by that locator and returns the single item.
                using (var http = new HttpClient())
                    Assert.Equal(HttpStatusCode.Created, http.PostAsync(banco.Servicos + "wooba/vendas", new StringContent(JsonConvert.SerializeObject(venda).Replace("WBH001", localizador), Encoding.UTF8, "application/json")).Result.StatusCode);
                Assert.Equal(HttpStatusCode.OK, Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", Localizador = localizador }).status);
                return Linha($"SELECT * FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-{localizador}'");
            });
            // 5% ISS withheld: 5% of 25% of (150 * 2 guests * 3 nights), once
            Assert.Equal(11.25m, Convert.ToDecimal(comImposto("ISS-RETIDO", 5, "WBH002")["NVALORIRRF"]));
            // 10% IVA: 10% of 25% of (150 * 2 guests * 3 nights)
            Assert.Equal(22.50m, Convert.ToDecimal(comImposto("IVA", 10, "WBH003")["NVALORIRRFMO"]));
        }

        [Fact]
        public void P21_taxa_de_assento_vira_item_a_parte_com_os_bilhetes_emd()
        {
            var c = NovoCenario("2106");
            NovaVenda(c, "WBS001", new DateTime(2026, 11, 8), seat: true);
            Assert.Equal(HttpStatusCode.OK, Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", DataEmissao = "2026-11-08" }).status);

            // The seat fee becomes a second item of the sale; ordering by IDSEQITENS puts the
            // ticket item first.
            var itens = banco.Tabela("SELECT IDITEM, IDSEQITENS, NTARIFA, NTAXAEMBARQUE, NPAGOOUTROS FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-WBS001' ORDER BY IDSEQITENS").Rows.Cast<DataRow>().ToList();
            Assert.Equal(2, itens.Count);
            Assert.Equal(500.00m, Convert.ToDecimal(itens[0]["NTARIFA"]));
            // The seat item has no fare. Each passenger's 35.00 sits in the boarding tax and is
            // paid as other.
            Assert.Equal(0.00m, Convert.ToDecimal(itens[1]["NTARIFA"]));
            Assert.Equal(35.00m, Convert.ToDecimal(itens[1]["NTAXAEMBARQUE"]));   // the seat fee of each passenger
            Assert.Equal(35.00m, Convert.ToDecimal(itens[1]["NPAGOOUTROS"]));
            // The seat item's passengers carry the EMD numbers instead of the air tickets.
            Assert.Equal(new[] { "9579000000001", "9579000000002" },
                banco.Tabela($"SELECT dsBilheteLocInicial FROM vendapax WHERE IDITEM = {itens[1]["IDITEM"]} ORDER BY idSeqPax").Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }

        [Fact]
        public void P21_cartao_corporativo_vira_cartao_da_venda()
        {
            var c = NovoCenario("2107");
            var dia = new DateTime(2026, 11, 9);
            // the card and its BIN are the integrator's keys of the card's operator, which takes 2.5% for one instalment
            int operadora = banco.Id("INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Cartão Corporativo 2107', 'FOR')");
            // Payment grouping that the card gets together with the operator.
            int agrupamento = banco.Id("INSERT INTO agrupamentopagamento (dsAgrupamento) VALUES ('Corporativo 2107')");
            // Two Integrador keys, the masked card number and the BIN, both lead to the same
            // operator and grouping.
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, agrupamento, flativo) VALUES ('5500******2107', {operadora}, {agrupamento}, 1), ('550021', {operadora}, {agrupamento}, 1)");
            // Rates for one instalment: 2.5 for the operation and 1.2 for anticipation. The sale
            // below pays in 1 instalment.
            banco.Sql($"INSERT INTO taxasjurosopercc (idoperadora, idparcela, ntaxaoperacao, ntaxaantecipacao) VALUES ({operadora}, 1, 2.5, 1.2)");
            NovaVenda(c, "WBK001", dia, new[] { new { PaymentFormDescription = "CreditCard", CurrencyCode = "BRL", Amount = 1160.00m, Date = dia.AddHours(9),
                CreditCard = new { CardNumber = "5500******2107", CardBin = "550021", Holder = "EMPRESA", Installments = 1, AuthorizationCode = "K9" } } });
            Assert.Equal(HttpStatusCode.OK, Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", DataEmissao = "2026-11-09" }).status);

            DataRow item = Linha("SELECT IDVENDA, NFORMAPAGAMENTO FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-WBK001'");
            // Form 4 marks the corporate card. Its card goes to cartoesdavenda, and nothing goes
            // to integracaocartoes.
            Assert.Equal(4, Convert.ToInt32(item["NFORMAPAGAMENTO"]));
            DataRow cartao = Linha($"SELECT * FROM cartoesdavenda WHERE IdVenda = {item["IDVENDA"]}");
            Assert.Equal(operadora, Convert.ToInt32(cartao["IdOperadora"]));
            Assert.Equal(agrupamento, Convert.ToInt32(cartao["idAgrupamentoPagamento"]));
            Assert.Equal(1160.00m, Convert.ToDecimal(cartao["nValorCartao"]));
            // 2.5% of 1160.00 = 29.00.
            Assert.Equal(29.00m, Convert.ToDecimal(cartao["nValorLiquido"]));
            Assert.Equal(2.5m, Convert.ToDecimal(cartao["nTaxaCC"]));          // the operation rate, not the anticipation one
            Assert.Equal("WBK001", (string)cartao["localizador"]);
            // No first due date is set for the card.
            Assert.Equal(DBNull.Value, cartao["dPrimeiroVcto"]);
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM integracaocartoes WHERE Venda = {item["IDVENDA"]}")));

            // a later sale paid by a plain card is not taken for a corporate one
            NovaVenda(c, "WBK002", dia);
            // WBK002 uses NovaVenda's default card, whose number and BIN match none of the keys
            // above.
            Assert.Equal(HttpStatusCode.OK, Envia("Integrador/IntegrarWooba", new { Integrador = "Wooba", Localizador = "WBK002" }).status);
            Assert.NotEqual(4, Convert.ToInt32(banco.Sql("SELECT NFORMAPAGAMENTO FROM vendaitens WHERE NIMPORTADORVENDA = 'WB-WBK002'")));
        }

        [Fact]
        public void P21_codigo_de_acesso_cifrado_com_a_chave_publica_do_integrador()
        {
            // A fresh 1024-bit key pair. Only its public half goes to the ws row; the private half
            // decrypts the answer.
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                // Keeps the current public key so the finally block can write it back.
                string chave = banco.Sql("SELECT ChavePublica FROM ws WHERE dsws = 'Wooba'") as string;
                // ToXmlString(false) exports the public key only, as RSA key XML.
                banco.Sql($"UPDATE ws SET ChavePublica = '{rsa.ToXmlString(false)}', CodigoAcesso = 'acesso-P21' WHERE dsws = 'Wooba'");
                try
                {
                    // A POST with no body; the integrator is named in the query string.
                    var resposta = Envia("Integrador/WoobaAccessCode?Integrador=Wooba", null);
                    Assert.Equal(HttpStatusCode.OK, resposta.status);
                    var codigo = JObject.Parse(resposta.corpo);
                    Assert.Equal("agencia", (string)codigo["userWooba"]);
                    Assert.EndsWith("/wooba", (string)codigo["url"]);
                    // The cipher arrives base64 encoded; Decrypt with false uses PKCS#1 v1.5
                    // padding.
                    string texto = Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String((string)codigo["encryptBase64"]), false));
                    // The plain text is the access code, a pipe, and today's date as dd/MM/yyyy.
                    Assert.Equal("acesso-P21|" + DateTime.Now.ToString("dd/MM/yyyy"), texto);
                }
                finally
                {
                    // Writes back the saved key and resets the access code even when an assertion
                    // fails, since other tests share this row.
                    banco.Sql($"UPDATE ws SET ChavePublica = '{chave}', CodigoAcesso = 'standin' WHERE dsws = 'Wooba'");
                }
            }
        }
    }
}
