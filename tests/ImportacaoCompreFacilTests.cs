/*
 * Checks, end to end, that bookings held by the portal service become back-office sales when
 * posted to Integrador/ImportarReservasCompreFacil, and that Integrador/IntegradorJson hands a
 * booking's JSON back. Each test first registers its own unit, people, services and Integrador
 * code rows under a distinct suffix with Cadastra. It builds a booking with Reserva, sends it to
 * the portal with Publica, and calls the endpoint through Envia with the token taken in the
 * constructor. It then reads the vendames, vendaitens, vendapax and cartoesdavenda rows back by
 * SQL. All tests share the Banco fixture of the "banco" collection, so suffixes and booking ids
 * are what keep their rows apart.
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
    /// P15 (Integrador/ImportarReservasCompreFacil) and P18's Portal Genius (Integrador/IntegradorJson):
    /// bookings put into the Portal Genius stand-in (stubs/services/PortalGenius.cs) and imported
    /// as sales of the back office through IntegracaoCompreFacil.
    /// </summary>
    [Collection("banco")]
    public class ImportacaoCompreFacilTests
    {
        /// <summary>
        /// Shared database fixture: SQL helpers, the authenticated HTTP call and the base address
        /// of the portal service all go through it.
        /// </summary>
        private readonly Banco banco;
        /// <summary>
        /// Session token from Entra, sent with every Envia so each import runs as the importing
        /// user.
        /// </summary>
        private readonly string token;

        public ImportacaoCompreFacilTests(Banco banco)
        {
            this.banco = banco;
            // Reading the property in the constructor makes sure the services and their ws rows
            // are in place before any test calls Publica or an import.
            _ = banco.Servicos;   // the stand-ins, with the ws rows pointed at them
            // The login runs once per test instance, and the token is reused for all of that
            // test's calls.
            token = banco.Entra("importador.cf");
        }

        #region Ajudantes

        /// <summary>
        /// Always a POST carrying the token. The body comes back as text, so the tests can pass it
        /// as the assertion message and a failure shows the server's reply.
        /// </summary>
        private (HttpStatusCode status, string corpo) Envia(string url, object corpo) =>
            banco.Envia(HttpMethod.Post, url, corpo, token);

        /// <summary>Puts the booking into the Portal Genius stand-in, as the portal would hold it.</summary>
        private void Publica(JObject reserva)
        {
            // One client per publication, disposed when the block ends.
            using (var http = new HttpClient())
            {
                // Blocks on .Result because the tests are synchronous. The body is the booking's
                // full JSON text, which P18 later expects to get back unchanged.
                var resposta = http.PostAsync(banco.Servicos + "portalgenius/api/Reserva", new StringContent(reserva.ToString(), Encoding.UTF8, "application/json")).Result;
                // The portal must answer Created; anything else stops the test before an import
                // can run on a booking that was never stored.
                Assert.Equal(HttpStatusCode.Created, resposta.StatusCode);
            }
        }

        /// <summary>
        /// Single throws on zero rows or on more than one, so each use also checks that exactly one
        /// row matched.
        /// </summary>
        private DataRow Linha(string sql) => banco.Tabela(sql).Rows.Cast<DataRow>().Single();

        /// <summary>The test's own records that a booking is imported with (Cadastra).</summary>
        private class Cadastro
        {
            /// <summary>
            /// Row ids returned by banco.Id for what Cadastra inserts; the asserts compare the
            /// sale's columns against them.
            /// </summary>
            public int Unidade, Consultor, Usuario, Agencia, Hotel, ServicoHotelNac, ServicoHotelInt, Receptivo, ServicoPasseio, Operadora;
            /// <summary>
            /// Key strings written both into Integrador.dsChave and into the booking's Fornecedor
            /// and Bandeira fields; that shared text is what links a booking item or card to its
            /// supplier, service or operator.
            /// </summary>
            public string Sufixo, EmailConsultor, ChaveHotel, ChavePasseio, Bandeira;
        }

        /// <summary>
        /// What a booking is imported with, as the test's own data: a unit with its accounting
        /// parameters, the consultant (a user of the unit, by e-mail), the agency (client), the
        /// suppliers that the integrator's codes stand for with their services, and the card brand's
        /// operator with its fee (2.5%) for 3 instalments.
        /// </summary>
        private Cadastro Cadastra(string sufixo)
        {
            // Lower-cased here and reused verbatim in the booking's Consultor.Email, since the
            // import finds the issuer through this e-mail.
            var c = new Cadastro { Sufixo = sufixo, EmailConsultor = $"consultora.{sufixo}@agencia.example".ToLower() };
            // Each suffix gets its own unit, so the accounting parameters and sequence of one test
            // cannot affect another.
            c.Unidade = banco.Id($"INSERT INTO unidades (nmunidade) VALUES ('Unidade {sufixo}')");
            // clients due on the 20th of the month for what is issued up to the 10th, suppliers on the 25th; pass-on 7 days after the issue
            banco.Sql("INSERT INTO parametroscontabeis (idunidade, idempresa, nAntecVendasFaturadas, nDiasRepasse, nVcto1Cliente, nVcto2Cliente, nVcto3Cliente, nVcto1Fornec, nVcto2Fornec, nVcto3Fornec) " +
                      $"VALUES ({c.Unidade}, {c.Unidade}, 1.5, 7, 20, 5, 15, 25, 10, 20)");
            // The consultant is a person of category EMI in the unit, and the asserts expect her
            // as the sale's idEmissor.
            c.Consultor = banco.Id($"INSERT INTO pessoas (dsRazao, dsEmail, idunidade, idCategoria) VALUES ('Carla Consultora {sufixo}', '{c.EmailConsultor}', {c.Unidade}, 'EMI')");
            c.Usuario = banco.NovoUsuario("carla." + sufixo.ToLower(), "x", c.Unidade);
            // Tying the user to the consultant's person lets the sale record this user in
            // idUsuario and the unit in idEmpresa.
            banco.Sql($"UPDATE usuarios SET idpessoa = {c.Consultor} WHERE idusuario = {c.Usuario}");
            // The agency is a CLI person. Reserva passes its id as CodigoERP and its CNPJ digits
            // in formatted form, and the sale is expected to use it as both client and promoter.
            c.Agencia = banco.Id($"INSERT INTO pessoas (dsRazao, nmfantasia, dsCnpjCpf, idCategoria) VALUES ('Agência Sol {sufixo} Ltda', 'Agência Sol {sufixo}', '11222333000181', 'CLI')");

            c.ChaveHotel = "HOTELBEDS-" + sufixo;
            c.Hotel = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Hotelbeds {sufixo}', 'FOR')");
            c.ServicoHotelNac = banco.Id($"INSERT INTO Servicos (dsNome) VALUES ('Hotel nacional {sufixo}')");
            c.ServicoHotelInt = banco.Id($"INSERT INTO Servicos (dsNome) VALUES ('Hotel internacional {sufixo}')");
            // Maps the hotel key to its supplier (onasys) and to a domestic and an international
            // service. The booked hotel has Internacional false, so the item must get
            // ServicoHotelNac.
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, nacional, internacional) VALUES ('{c.ChaveHotel}', {c.Hotel}, {c.ServicoHotelNac}, {c.ServicoHotelInt})");

            c.ChavePasseio = "LUCK-" + sufixo;
            c.Receptivo = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Luck Receptivo {sufixo}', 'FOR')");
            c.ServicoPasseio = banco.Id($"INSERT INTO Servicos (dsNome) VALUES ('Passeio {sufixo}')");
            // The ride key points both columns at the same service, so the ride's service does not
            // depend on the domestic or international choice.
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, nacional, internacional) VALUES ('{c.ChavePasseio}', {c.Receptivo}, {c.ServicoPasseio}, {c.ServicoPasseio})");

            c.Bandeira = "VISA " + sufixo;
            c.Operadora = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Cielo {sufixo}', 'OPE')");
            // The card brand maps to the operator, and agrupamento 2 reappears as the card
            // record's idAgrupamentoPagamento.
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, agrupamento) VALUES ('{c.Bandeira}', {c.Operadora}, 2)");
            // Fee row for 3 instalments, matching the booking's Parcelas = 3: 2.5% of 2 300.00 is
            // 57.50, which leaves the 2 242.50 net asserted on the card.
            banco.Sql($"INSERT INTO taxasjurosopercc (idoperadora, idparcela, ntaxaoperacao, ntaxaantecipacao) VALUES ({c.Operadora}, 3, 2.5, 1.2)");

            banco.SequenciaAposVendas(sufixo);
            return c;
        }

        /// <summary>
        /// A booking of the portal (the JSON that IntegracaoCompreFacil.ReservaCompreFacil reads):
        /// two adults in one room of a hotel in Natal (2 000.00 BRL, net 1 700.00) and a buggy ride
        /// in dollars (60.00 USD listed, 300.00 BRL at the closing rate 5, net 50.00 USD), paid by
        /// card in 3 instalments.
        /// </summary>
        private static JObject Reserva(int id, Cadastro c, string pago)
        {
            // Currency objects nested into the items. The hotel item is expected with IDMOEDA 1,
            // while the ride's currency is checked through its USD code.
            var real = new { Nome = "Real", Sigla = "BRL", Simbolo = "R$", Id = 1 };
            var dolar = new { Nome = "Dólar", Sigla = "USD", Simbolo = "US$", Id = 2 };
            // Traveller ids derive from the booking id (id × 10 + 1, + 2), so the people of
            // different bookings never share an id.
            var pessoas = new[]
            {
                new { Id = id * 10 + 1, ReservaId = id, Nome = "Ana", Sobrenome = "Souza", Quarto = 1, Tipo = 0, TipoDesc = "ADT", Idade = 34, Nascimento = "1991-05-02T00:00:00", CPF = "123.456.789-09", Email = "ana@cliente.example" },
                new { Id = id * 10 + 2, ReservaId = id, Nome = "Bruno", Sobrenome = "Souza", Quarto = 1, Tipo = 0, TipoDesc = "ADT", Idade = 36, Nascimento = "1989-11-20T00:00:00", CPF = "987.654.321-00", Email = "bruno@cliente.example" },
            };
            var pagante = new { Nome = "Ana", Sobrenome = "Souza", CPF = "123.456.789-09", Email = "ana@cliente.example", Celular = "84999990000", Nascimento = "1991-05-02T00:00:00" };
            // Property names become the JSON keys through JObject.FromObject, so they must match
            // what the import reads. ValorTotal 2 300.00 is the hotel's 2 000.00 plus the ride's
            // 300.00 BRL.
            var reserva = new
            {
                Id = id,
                Status = 2,
                StatusDesc = "CONFIRMADO",
                DataPagamento = pago,
                ValorTotal = 2300.00,
                ValorTotalComJuros = 2300.00,
                ValorTotalPago = 2300.00,
                ValorOver = 0.0,
                ValorDesconto = 0.0,
                AgenciaId = 501,
                Agencia = new { Id = 501, CodigoERP = c.Agencia, NomeFantasia = $"Agência Sol {c.Sufixo}", RazaoSocial = $"Agência Sol {c.Sufixo} Ltda", CNPJ = "11.222.333/0001-81", Comissao = 10.0, Promotor = 0.0 },
                ConsultorId = 502,
                Consultor = new { Id = 502, Nome = "Carla", Sobrenome = "Consultora", Email = c.EmailConsultor },
                AgenteId = 503,
                Agente = new { Id = 503, Nome = "Paula", Sobrenome = "Agente", Email = "paula@agenciasol.example", Cpf = "111.444.777-35" },
                Pessoas = pessoas,
                Hoteis = new[]
                {
                    new
                    {
                        // Fornecedor carries the Integrador key. Internacional false selects the
                        // domestic service, and the four nights between check-in and check-out
                        // give NNOITES 4.
                        Id = 7001, ReservaId = id, Nome = "Hotel Praia Azul", Fornecedor = c.ChaveHotel, CodigoFornecedor = "HB-" + id,
                        Checkin = "2026-04-01T00:00:00", Checkout = "2026-04-05T00:00:00", Internacional = false, Status = 2, StatusDesc = "CONFIRMADO",
                        ReferenciaInterna = "REF-H-" + id, Cidade = new { Nome = "Natal" },
                        Quartos = new[]
                        {
                            new
                            {
                                // Listed 2 000.00 and net 1 700.00 give the item its 300.00
                                // company commission; Localizador becomes the hotel passengers'
                                // locator.
                                Descricao = "Duplo Standard", DescricaoPensao = "Café da manhã", Localizador = "HB-" + id + "-1", Adultos = 2, Criancas = 0,
                                MoedaNet = real, Taxa = 1.0, ValorNet = 1700.00, ValorListagem = 2000.00, ValorFechamento = 2000.00, ValorVenda = 2000.00,
                                StatusDesc = "CONFIRMADO", Taxas = new object[0],
                            },
                        },
                    },
                },
                Servicos = new[]
                {
                    new
                    {
                        // Taxa 5 converts the dollar amounts: 60.00 listed × 5 = 300.00 closed,
                        // and 50.00 net × 5 = 250.00 in reais.
                        Id = 7002, ReservaId = id, Titulo = "Passeio de buggy", Descricao = "Dunas de Genipabu", Fornecedor = c.ChavePasseio,
                        De = "2026-04-02T08:00:00", Ate = "2026-04-02T17:00:00", Adt = 2, Chd = 0, Status = 2, StatusDesc = "CONFIRMADO",
                        Localizador = "LK-" + id, ReferenciaInterna = "REF-S-" + id, Cidade = new { Nome = "Natal" },
                        MoedaNet = dolar, Taxa = 5.0, ValorNet = 50.00, ValorListagem = 60.00, ValorFechamento = 300.00, ValorVenda = 300.00, ValorTaxa = 0.0,
                    },
                },
                Aereos = new object[0],
                Carros = new object[0],
                Seguros = new object[0],
                Casas = new object[0],
                Circuitos = new object[0],
                BetoCarreroIngressos = new object[0],
                Descontos = new object[0],
                OfflineProdutos = new object[0],
                Contratos = new object[0],
                Transfers = new object[0],
                PacoteReservas = new object[0],
                Pagamentos = new[]
                {
                    new
                    {
                        // A single approved card payment covering the whole 2 300.00 in 3
                        // instalments. The card's ExtrasIntegrador holds the authorisation before
                        // the "/", and that part is all the import keeps.
                        Id = id * 10 + 5, ReservaId = id, Valor = 2300.00, Juros = 0.0, Taxas = 0.0, ValorComJuros = 2300.00, SaldoPendente = 0.0,
                        TipoDesc = "Cartão de Crédito", StatusDesc = "APROVADO", Status = 1, CondicaoPagamentoId = 31,
                        CondicaoPagamento = new { Id = 31, Descricao = "Cartão 3x sem juros", Parcelas = 3, FormaPagamento = new { Id = 3, Descricao = "Cartão de Crédito" } },
                        PaxPagante = pagante,
                        Cartoes = new[]
                        {
                            new { Id = id * 10 + 6, Nome = "ANA SOUZA", Numero = "411111******1111", Bandeira = c.Bandeira, WebServiceDesc = "Cielo", ExtrasIntegrador = "AUT" + id + "/NSU99", DateTransacao = pago },
                        },
                        Financiamentos = new object[0],
                        Boletos = new object[0],
                        PagamentoPixs = new object[0],
                    },
                },
            };
            // Returned as a JObject so the tests can edit payments, agencies or items in place
            // before publishing.
            return JObject.FromObject(reserva);
        }

        /// <summary>The sale that holds the booking (its items' NIMPORTADORVENDA), 0 when none; fails when several do.</summary>
        private int VendaDaReserva(int reserva)
        {
            // NIMPORTADORVENDA is compared as quoted text; DISTINCT collapses the items of one
            // sale into one id.
            var vendas = banco.Tabela($"SELECT DISTINCT IDVENDA FROM vendaitens WHERE NIMPORTADORVENDA = '{reserva}'").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToList();
            // An import that spread one booking over two sales fails here, before any comparison
            // with a sale id.
            Assert.True(vendas.Count <= 1, $"reserva {reserva} em {vendas.Count} vendas");
            // SingleOrDefault on an empty list gives 0, which is how the tests show a booking was
            // never imported.
            return vendas.SingleOrDefault();
        }

        #endregion

        /// <summary>
        /// Imports four bookings one after another. It checks the first in detail (header, items,
        /// passengers, card) and then slips, a house with a suggested pass-on, and a receptive unit
        /// with a child.
        /// </summary>
        [Fact]
        public void P15_importacao_manual_grava_a_venda_da_reserva()
        {
            var c = Cadastra("P15M");
            Publica(Reserva(880101, c, "2026-03-10T14:30:00"));

            // TipoImportacao keeps its trailing space, and dsIncluiu is expected to start with
            // exactly this text.
            var (status, corpo) = Envia("Integrador/ImportarReservasCompreFacil", new { Reserva = 880101, TipoImportacao = "IMP.MANUAL ", Integrador = "Portal Genius" });
            Assert.True(status == HttpStatusCode.OK, corpo);
            // The reply's Venda must be the same sale that the items point to through
            // NIMPORTADORVENDA.
            int venda = (int)JObject.Parse(corpo)["Venda"];
            Assert.Equal(VendaDaReserva(880101), venda);

            // the header: the agency as client, the consultant (by e-mail) as issuer with her user and unit, paid on the booking's date
            var cab = Linha($"SELECT * FROM vendames WHERE idVenda = {venda}");
            Assert.Equal(c.Agencia, Convert.ToInt32(cab["idCliente"]));
            // With no promoter of its own, the agency fills both client and promoter.
            Assert.Equal(c.Agencia, Convert.ToInt32(cab["idPromotor"]));
            Assert.Equal(c.Consultor, Convert.ToInt32(cab["idEmissor"]));
            Assert.Equal(c.Usuario, Convert.ToInt32(cab["idUsuario"]));
            Assert.Equal(c.Unidade, Convert.ToInt32(cab["idEmpresa"]));
            Assert.Equal(1, Convert.ToInt32(cab["nSituacao"]));   // a draft
            // Emission takes the booking's payment date and time. Due dates keep that time of day
            // and change only the day.
            Assert.Equal(new DateTime(2026, 3, 10, 14, 30, 0), Convert.ToDateTime(cab["dDataEmissao"]));
            // Issued on the 10th, the client's single due date falls on the 20th, following
            // nVcto1Cliente = 20 in the unit's parameters.
            Assert.Equal(new DateTime(2026, 3, 20, 14, 30, 0), Convert.ToDateTime(cab["dVencimentoUnico"]));
            // Pass-on falls 7 days after the issue (nDiasRepasse): the 10th plus 7 is the 17th.
            Assert.Equal(new DateTime(2026, 3, 17, 14, 30, 0), Convert.ToDateTime(cab["dVencimentoRepasse"]));
            // Taken from the unit's nAntecVendasFaturadas.
            Assert.Equal(1.5m, Convert.ToDecimal(cab["nPerAntecVenda"]));
            Assert.Equal(880101, Convert.ToInt32(cab["NIMPORTADORVENDA"]));
            // TotalPortal keeps the booking's ValorTotal.
            Assert.Equal(2300.00m, Convert.ToDecimal(cab["TotalPortal"]));
            // The requester's name joins the booking Agente's first name and surname.
            Assert.Equal("Paula Agente", (string)cab["dsSolicitante"]);
            Assert.Equal("paula@agenciasol.example", (string)cab["dsEmailSolicitante"]);
            Assert.StartsWith("IMP.MANUAL ", (string)cab["dsIncluiu"]);

            var itens = banco.Tabela($"SELECT * FROM vendaitens WHERE IDVENDA = {venda} ORDER BY IDSEQITENS").Rows.Cast<DataRow>().ToList();
            // Hotels are numbered before services, so the room is item 1 and the ride item 2.
            Assert.Equal(new[] { 1, 2 }, itens.Select(i => Convert.ToInt32(i["IDSEQITENS"])));
            Assert.All(itens, i => Assert.Equal("880101", (string)i["NIMPORTADORVENDA"]));
            Assert.All(itens, i => Assert.Equal(new DateTime(2026, 3, 10, 14, 30, 0), Convert.ToDateTime(i["DDATAEMISSAOITEM"])));
            // The supplier's due day is the 25th, from nVcto1Fornec = 25.
            Assert.All(itens, i => Assert.Equal(new DateTime(2026, 3, 25, 14, 30, 0), Convert.ToDateTime(i["DVENCIMENTOFORNECEDOR"])));

            // the hotel room: its supplier and domestic service from the integrator's code, in reais
            var hotel = itens[0];
            Assert.Equal(c.Hotel, Convert.ToInt32(hotel["IDFORNECEDOR"]));
            Assert.Equal(c.ServicoHotelNac, Convert.ToInt32(hotel["IDSERVICO"]));
            Assert.Equal("Hotelbeds P15M", (string)hotel["DSNOMEPRESTADOR"]);
            Assert.Equal(1, Convert.ToInt32(hotel["IDMOEDA"]));
            Assert.Equal(new DateTime(2026, 4, 1), Convert.ToDateTime(hotel["DDATAIN"]));
            Assert.Equal(new DateTime(2026, 4, 5), Convert.ToDateTime(hotel["DDATAOUT"]));
            Assert.Equal(4, Convert.ToInt32(hotel["NNOITES"]));
            Assert.Equal("Duplo Standard", (string)hotel["DSTIPOAPARTAMENTO"]);
            Assert.Equal("Café da manhã", (string)hotel["DSREGIME"]);
            Assert.Equal("Natal", (string)hotel["DSDESTINOHOTEL"]);
            Assert.Equal("HB-880101-1", (string)hotel["DSLOCALIZADORHOTEL"]);
            Assert.Equal(2000.00m, Convert.ToDecimal(hotel["NTARIFA"]));
            Assert.Equal(1700.00m, Convert.ToDecimal(hotel["NTARIFANET"]));
            Assert.Equal(2000.00m, Convert.ToDecimal(hotel["NTOTALITEM"]));
            // Worked: fare 2 000.00 less net 1 700.00 gives 300.00 for the company.
            Assert.Equal(300.00m, Convert.ToDecimal(hotel["NCOMISSAOEMPRESA"]));       // fare less net
            Assert.Equal(10m, Convert.ToDecimal(hotel["NPERCOMISSAOREPASSE"]));       // the agency's commission
            // Pass-on is 10% of 2 000.00 = 200.00, so the client's net is 2 000.00 − 200.00 = 1
            // 800.00.
            Assert.Equal(200.00m, Convert.ToDecimal(hotel["NCOMISSAOREPASSE"]));      // 10% of the fare
            Assert.Equal(1800.00m, Convert.ToDecimal(hotel["NETCLIENTE"]));
            Assert.Equal(2, Convert.ToInt32(hotel["NADT"]));                          // the room's adults

            // the ride in dollars: listed 60.00 USD, closed at 300.00 BRL, net 50.00 USD at the rate 5
            var passeio = itens[1];
            Assert.Equal(c.Receptivo, Convert.ToInt32(passeio["IDFORNECEDOR"]));
            Assert.Equal(c.ServicoPasseio, Convert.ToInt32(passeio["IDSERVICO"]));
            Assert.Equal("USD", banco.Sql($"SELECT dssigla FROM Moedas WHERE IdMoeda = {passeio["IDMOEDA"]}"));
            Assert.Equal("Passeio de buggy", (string)passeio["DSDESCRICAO1"]);
            Assert.Equal(new DateTime(2026, 4, 2, 8, 0, 0), Convert.ToDateTime(passeio["DDATAIN"]));
            // The booking's Taxa becomes the client exchange rate.
            Assert.Equal(5m, Convert.ToDecimal(passeio["NCAMBIOCLIENTE"]));
            Assert.Equal(0, Convert.ToInt32(passeio["NFORMALANCAMENTO"]));
            Assert.Equal(60.00m, Convert.ToDecimal(passeio["NTARIFAMO"]));
            // The fare in reais is 60.00 USD × 5 = 300.00; ValorFechamento gives the same amount.
            Assert.Equal(300.00m, Convert.ToDecimal(passeio["NTARIFA"]));
            Assert.Equal(50.00m, Convert.ToDecimal(passeio["NTARIFANETMO"]));
            // Net in reais is 50.00 × 5 = 250.00. The 10% agency commission on the 300.00 fare
            // gives the 30.00 below.
            Assert.Equal(250.00m, Convert.ToDecimal(passeio["NTARIFANET"]));
            Assert.Equal(30.00m, Convert.ToDecimal(passeio["NCOMISSAOREPASSE"]));
            Assert.Equal(2, Convert.ToInt32(passeio["NADT"]));                        // the ride's adults

            // both travellers on each item, with the item's locator
            var pax = banco.Tabela($"SELECT * FROM vendapax WHERE idVenda = {venda} ORDER BY idSeqItens, idSeqPax").Rows.Cast<DataRow>().ToList();
            // Two items with two travellers each give four rows. Each row carries its own item's
            // locator: the room's for the hotel and the service's for the ride.
            Assert.Equal(new[] { "1 Ana Souza HB-880101-1", "1 Bruno Souza HB-880101-1", "2 Ana Souza LK-880101", "2 Bruno Souza LK-880101" },
                pax.Select(p => $"{p["idSeqItens"]} {p["dsNome"]} {p["dsSobrenome"]} {p["dsBilheteLocInicial"]}"));
            // idSeqItens starts at 1, so subtracting 1 indexes the ordered item list and checks
            // that every passenger's IDITEM points at its own item.
            Assert.All(pax, p => Assert.Equal(Convert.ToInt32(itens[Convert.ToInt32(p["idSeqItens"]) - 1]["iditem"]), Convert.ToInt32(p["IDITEM"])));

            // the card: the brand's operator and fee for 3 instalments, the authorisation before the "/"
            var cartao = Linha($"SELECT * FROM cartoesdavenda WHERE IdVenda = {venda}");
            Assert.Equal(c.Operadora, Convert.ToInt32(cartao["IdOperadora"]));
            // Comes from the brand's Integrador row (agrupamento 2).
            Assert.Equal(2, Convert.ToInt32(cartao["idAgrupamentoPagamento"]));
            Assert.Equal(3, Convert.ToInt32(cartao["nNumParcelas"]));
            Assert.Equal(2300.00m, Convert.ToDecimal(cartao["nValorCartao"]));
            Assert.Equal(2.5m, Convert.ToDecimal(cartao["nTaxaCC"]));
            // 2 300.00 less the 2.5% fee of 57.50.
            Assert.Equal(2242.50m, Convert.ToDecimal(cartao["nValorLiquido"]));
            Assert.Equal("C", (string)cartao["dsTipo"]);
            // Only the part of ExtrasIntegrador before the "/" is kept.
            Assert.Equal("AUT880101", (string)cartao["dsAutorizacao"]);
            Assert.Equal("411111******1111", (string)cartao["nNumeroCartao"]);
            Assert.Equal("ANA SOUZA", (string)cartao["dsnome"]);
            Assert.Equal(new DateTime(2026, 3, 10, 14, 30, 0), Convert.ToDateTime(cartao["dDataEmissao"]));
            // The card record's locator is the booking id as text.
            Assert.Equal("880101", (string)cartao["localizador"]);

            // a second booking paid by two bank slips: one record per slip, with its own amount, line and due day
            banco.Sql("INSERT INTO Integrador (dsChave, onasys, agrupamento) VALUES ('Boletos', 136, 3)");
            JObject comBoletos = Reserva(880102, c, "2026-03-12T10:00:00");
            var pagamento = comBoletos["Pagamentos"][0];
            pagamento["TipoDesc"] = "Boleto Bancário";
            // Emptying Cartoes leaves the slips as the only means of payment.
            pagamento["Cartoes"] = new JArray();
            string linha1 = "23790.00001 00000.000001 00000.000001 1 10000000100000", linha2 = "23790.00002 00000.000002 00000.000002 2 10000000130000";
            pagamento["Boletos"] = JArray.FromObject(new[]
            {
                new { Parcela = 1, LinhaDigitavel = linha1, Vencimento = "2026-04-10T00:00:00", Valor = 1000.00 },
                new { Parcela = 2, LinhaDigitavel = linha2, Vencimento = "2026-05-15T00:00:00", Valor = 1300.00 },
            });
            // The edited JSON goes to the portal just as the card booking did.
            Publica(comBoletos);
            var (status2, corpo2) = Envia("Integrador/ImportarReservasCompreFacil", new { Reserva = 880102, TipoImportacao = "IMP.MANUAL ", Integrador = "Portal Genius" });
            Assert.True(status2 == HttpStatusCode.OK, corpo2);
            var boletos = banco.Tabela($"SELECT * FROM cartoesdavenda WHERE IdVenda = {VendaDaReserva(880102)} ORDER BY IdLancamento").Rows.Cast<DataRow>().ToList();
            // One cartoesdavenda row per slip, in order of IdLancamento.
            Assert.Equal(new[] { 1000.00m, 1300.00m }, boletos.Select(b => Convert.ToDecimal(b["nValorCartao"])));   // together the 2 300.00 paid
            // Each slip's digitable line is stored in nNumeroCartao, in place of a card number.
            Assert.Equal(new[] { linha1, linha2 }, boletos.Select(b => (string)b["nNumeroCartao"]));
            // The due day is the day of each slip's Vencimento: the 10th and the 15th.
            Assert.Equal(new[] { 10, 15 }, boletos.Select(b => Convert.ToInt32(b["nDiaVencimentoCC"])));

            // a third booking, with a house, by an agency without commission: the house's supplier and service from
            // the integrator's code, and the pass-on suggested for them (12%)
            banco.Sql("INSERT INTO Integrador (dsChave, onasys, flativo, servicopadrao) VALUES ('fornecedornaolocalizadoCasa', 19723, 1, 'Casas')");
            int dono = banco.Id("INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Casas de Praia P15M', 'FOR')");
            int servicoCasa = banco.Id("INSERT INTO Servicos (dsNome) VALUES ('Casa P15M')");
            banco.Sql($"INSERT INTO Integrador (dsChave, onasys, nacional, internacional) VALUES ('CASAS-P15M', {dono}, {servicoCasa}, {servicoCasa})");
            // The PerRepasse row ties the agency, the house supplier, its service and the unit to
            // 12%. With the agency's Comissao at 0, the item's 12 can only come from here.
            banco.Sql($"INSERT INTO PerRepasse (idcliente, idfornecedor, idservico, idempresa, perrepasse) VALUES ({c.Agencia}, {dono}, {servicoCasa}, {c.Unidade}, 12)");
            JObject comCasa = Reserva(880103, c, "2026-03-13T10:00:00");
            comCasa["Agencia"]["Comissao"] = 0.0;
            // Reuses the room's BRL currency token so the house is priced in reais.
            var real = comCasa["Hoteis"][0]["Quartos"][0]["MoedaNet"];
            comCasa["Casas"] = JArray.FromObject(new[] { new { Titulo = "Casa na praia", Fornecedor = "CASAS-P15M", Checkin = "2026-04-01T00:00:00", Checkout = "2026-04-05T00:00:00",
                StatusDesc = "RESERVADO", MoedaListagem = real, MoedaNet = real, Taxa = 1.0, ValorListagem = 1000.00, ValorFechamento = 1000.00, ValorNet = 850.00 } });
            Publica(comCasa);
            var (status3, corpo3) = Envia("Integrador/ImportarReservasCompreFacil", new { Reserva = 880103, TipoImportacao = "IMP.MANUAL ", Integrador = "Portal Genius" });
            Assert.True(status3 == HttpStatusCode.OK, corpo3);
            // The house comes after the hotel (1) and the ride (2), so it is item 3.
            var casa = Linha($"SELECT * FROM vendaitens WHERE IDVENDA = {VendaDaReserva(880103)} AND IDSEQITENS = 3");
            Assert.Equal(dono, Convert.ToInt32(casa["IDFORNECEDOR"]));
            Assert.Equal(servicoCasa, Convert.ToInt32(casa["IDSERVICO"]));
            Assert.Equal(12m, Convert.ToDecimal(casa["NPERCOMISSAOREPASSE"]));

            // a fourth booking, once the unit is receptive, with a child on the ride: the ride's total net
            // from the service's tariff, each adult and child at its own net (2 × 50.00 + 1 × 20.00)
            banco.Sql($"UPDATE unidades SET flreceptivo = 1 WHERE idunidade = {c.Unidade}");
            // Tariff of the ride's service: net 50 per adult and 20 per child, giving 2 × 50 + 1 ×
            // 20 = 120.
            banco.Sql($"INSERT INTO tarifaservicos (idservico, nValorADT, nValorCHD, nNetADT, nNetCHD) VALUES ({c.ServicoPasseio}, 60, 30, 50, 20)");
            JObject receptiva = Reserva(880104, c, "2026-03-14T10:00:00");
            ((JArray)receptiva["Pessoas"]).Add(JObject.FromObject(new { Id = 8801043, ReservaId = 880104, Nome = "Caio", Sobrenome = "Souza", Quarto = 1, Tipo = 1, TipoDesc = "CHD", Idade = 8, Nascimento = "2017-08-01T00:00:00" }));
            receptiva["Servicos"][0]["Chd"] = 1;
            Publica(receptiva);
            var (status4, corpo4) = Envia("Integrador/ImportarReservasCompreFacil", new { Reserva = 880104, TipoImportacao = "IMP.MANUAL ", Integrador = "Portal Genius" });
            Assert.True(status4 == HttpStatusCode.OK, corpo4);
            var passeioReceptivo = Linha($"SELECT * FROM vendaitens WHERE IDVENDA = {VendaDaReserva(880104)} AND IDSEQITENS = 2");
            // Both the reais and the foreign-currency totals are asserted as 120.00; the rate of 5
            // on the ride does not multiply the tariff's net.
            Assert.Equal(120.00m, Convert.ToDecimal(passeioReceptivo["NTOTALNET"]));
            Assert.Equal(120.00m, Convert.ToDecimal(passeioReceptivo["NTOTALNETMO"]));
            // the ride's travellers: its two adults and the child, each once
            Assert.Equal(new[] { "ADT Ana Souza", "ADT Bruno Souza", "CHD Caio Souza" }, banco.Tabela($"SELECT dsTipoPax, dsNome FROM vendapax WHERE IDITEM = {passeioReceptivo["iditem"]} ORDER BY dsTipoPax, dsNome")
                .Rows.Cast<DataRow>().Select(p => $"{p["dsTipoPax"]} {p["dsNome"]}"));
        }

        [Fact]
        public void P15_a_mesma_reserva_outra_vez_e_recusada()
        {
            // A second request for an already imported booking must fail, whether the sale is
            // still a draft or in another state, and must add nothing.
            var c = Cadastra("P15R");
            Publica(Reserva(880111, c, "2026-03-11T09:00:00"));
            var pedido = new { Reserva = 880111, TipoImportacao = "IMP.MANUAL ", Integrador = "Portal Genius" };
            var (status, corpo) = Envia("Integrador/ImportarReservasCompreFacil", pedido);
            Assert.True(status == HttpStatusCode.OK, corpo);
            int venda = (int)JObject.Parse(corpo)["Venda"];

            // while the sale is a draft, the search for the booking already names it
            var (status2, corpo2) = Envia("Integrador/ImportarReservasCompreFacil", pedido);
            // The reply names the existing sale while it is still a draft (nSituacao 1).
            Assert.Equal(HttpStatusCode.BadRequest, status2);
            Assert.Contains($"Reserva Importada para venda {venda}", corpo2);

            // awaiting approval (or in any other active state), ValidarLocalizador refuses it
            banco.Sql($"UPDATE vendames SET nSituacao = 2 WHERE idVenda = {venda}");
            // After the state becomes 2, the refusal comes with ValidarLocalizador's message
            // instead.
            var (status3, corpo3) = Envia("Integrador/ImportarReservasCompreFacil", pedido);
            Assert.Equal(HttpStatusCode.BadRequest, status3);
            Assert.Contains($"O localizador foi importado na venda <b>{venda}</b>", corpo3);
            // After both refusals there is still one sale with its 2 items and 1 card record.
            Assert.Equal(venda, VendaDaReserva(880111));
            Assert.Equal(2, banco.Tabela($"SELECT iditem FROM vendaitens WHERE IDVENDA = {venda}").Rows.Count);
            Assert.Equal(1, banco.Tabela($"SELECT IdLancamento FROM cartoesdavenda WHERE IdVenda = {venda}").Rows.Count);
        }

        [Fact]
        public void P15_importacao_automatica_por_periodo_importa_cada_reserva_uma_vez()
        {
            // An automatic import takes every booking whose payment date falls in the period, each
            // only once, and leaves later ones alone.
            var c = Cadastra("P15A");
            Publica(Reserva(880201, c, "2026-05-20T10:00:00"));
            Publica(Reserva(880202, c, "2026-05-21T18:45:00"));
            // Paid after the period's last day, so neither run may import it.
            Publica(Reserva(880203, c, "2026-05-25T08:00:00"));   // paid after the period
            // The period has no booking id, and the import selects bookings by payment date
            // between DataInicial and DataFinal.
            var periodo = new { TipoImportacao = "Importação Automática", DataInicial = "2026-05-20", DataFinal = "2026-05-21", Integrador = "Portal Genius" };

            var (status, corpo) = Envia("Integrador/ImportarReservasCompreFacil", periodo);
            Assert.True(status == HttpStatusCode.OK, corpo);
            int primeira = VendaDaReserva(880201), segunda = VendaDaReserva(880202);
            Assert.True(primeira > 0 && segunda > 0 && primeira != segunda, corpo);
            // One call creates both sales, and the reply's Venda is the first one.
            Assert.Equal(primeira, (int)JObject.Parse(corpo)["Venda"]);
            Assert.Equal(0, VendaDaReserva(880203));
            // The second sale keeps its own payment time as its emission time.
            Assert.Equal(new DateTime(2026, 5, 21, 18, 45, 0), Convert.ToDateTime(banco.Sql($"SELECT dDataEmissao FROM vendames WHERE idVenda = {segunda}")));
            Assert.StartsWith("Importação Automática", (string)banco.Sql($"SELECT dsIncluiu FROM vendames WHERE idVenda = {segunda}"));
            foreach (int venda in new[] { primeira, segunda })
            {
                Assert.Equal(2, banco.Tabela($"SELECT iditem FROM vendaitens WHERE IDVENDA = {venda}").Rows.Count);
                Assert.Equal(4, banco.Tabela($"SELECT idVendaPax FROM vendapax WHERE idVenda = {venda}").Rows.Count);
                // Each sale gets the same shape as a manual import: 2 items, 4 passenger rows and
                // the full 2 300.00 on its card.
                Assert.Equal(2300.00m, Convert.ToDecimal(banco.Sql($"SELECT SUM(nValorCartao) FROM cartoesdavenda WHERE IdVenda = {venda}")));
            }

            // the same period again: nothing left to import
            var (status2, corpo2) = Envia("Integrador/ImportarReservasCompreFacil", periodo);
            // With all bookings of the period already imported, the run fails with a message
            // rather than creating duplicates.
            Assert.Equal(HttpStatusCode.BadRequest, status2);
            Assert.Contains("Não tem reservas para importar", corpo2);

            // a booking paid later in the period: only it is imported
            Publica(Reserva(880204, c, "2026-05-21T23:10:00"));
            var (status3, corpo3) = Envia("Integrador/ImportarReservasCompreFacil", periodo);
            Assert.True(status3 == HttpStatusCode.OK, corpo3);
            int terceira = VendaDaReserva(880204);
            // Only the new booking becomes a sale, and the reply reports it.
            Assert.Equal(terceira, (int)JObject.Parse(corpo3)["Venda"]);
            Assert.Equal(primeira, VendaDaReserva(880201));
            Assert.Equal(segunda, VendaDaReserva(880202));
            // The earlier imports are not touched, and the booking outside the period is still not
            // imported.
            Assert.Equal(0, VendaDaReserva(880203));
        }

        [Fact]
        public void P18_integrador_json_devolve_a_reserva_do_portal_genius()
        {
            // The JSON returned for a booking must equal, value for value, the JSON the portal was
            // given.
            var c = Cadastra("P18");
            JObject reserva = Reserva(880301, c, "2026-06-02T11:00:00");
            Publica(reserva);

            // The locator is the booking id passed as text.
            var (status, corpo) = Envia("Integrador/IntegradorJson", new { Integrador = "Portal Genius", Localizador = "880301" });
            Assert.Equal(HttpStatusCode.OK, status);
            // The JSON comes back as a string inside Menssagem, a key name used as it stands.
            string json = (string)JObject.Parse(corpo)["Menssagem"];
            // DateParseHandling.None keeps date strings as strings, so DeepEquals compares them
            // with the strings in the published JObject.
            Assert.True(JToken.DeepEquals(reserva, JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })), json);

            // a booking that the portal does not have: no JSON
            var (status2, corpo2) = Envia("Integrador/IntegradorJson", new { Integrador = "Portal Genius", Localizador = "880399" });
            Assert.Equal(HttpStatusCode.OK, status2);
            // An unknown booking still answers OK, but with an empty Menssagem.
            Assert.True(string.IsNullOrEmpty((string)JObject.Parse(corpo2)["Menssagem"]), corpo2);
        }
    }
}
