/*
 * Integration tests that drive the invoice and financing HTTP endpoints through the Banco fixture.
 * Each test seeds clients, invoices, sales, accounts and payments with raw SQL, then calls an
 * endpoint with or without a login token. It checks the JSON reply, the mail the fixture captures,
 * and the rows written to faturasenviadas and faturasnaoenviadas. Fatura builds a standard client
 * invoice owing 890, optionally partly paid, and Financiamento builds a financed sale with open
 * instalments. Dates are offsets from today, so the overdue and upcoming cases hold on any run.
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
    /// P6 (FaturaCliente: invoice list and items, confirmation mail, overdue notice) and P7
    /// (Fatura: invoice lookup and detail, legal documents, financing collection mail), through
    /// the joined API, with the mail going to the services stand-in's SMTP.
    /// </summary>
    [Collection("banco")]
    public class FaturaApiTests
    {
        private readonly Banco banco;
        public FaturaApiTests(Banco banco)
        {
            this.banco = banco;
            // The property is read only for its effect on the fixture; the value is discarded.
            _ = banco.Servicos;
        }

        #region Ajudantes

        /// <summary>
        /// Today shifted by the given number of days, as yyyy-MM-dd for SQL literals. For example,
        /// Dia(-5) is five days ago and Dia(10) is ten days ahead.
        /// </summary>
        private static string Dia(int dias) => DateTime.Today.AddDays(dias).ToString("yyyy-MM-dd");

        private string Token(string login) => banco.Entra(login);

        private (HttpStatusCode status, string corpo) Envia(HttpMethod metodo, string url, object corpo = null, string token = null) =>
            banco.Envia(metodo, url, corpo, token);

        /// <summary>
        /// Captured messages whose "para" list contains the address. Tests count them to check that
        /// a mail went out exactly once, or not at all.
        /// </summary>
        private JToken[] MensagensPara(string email) => banco.Mensagens().Where(m => m["para"].Any(p => (string)p == email)).ToArray();

        /// <summary>
        /// A client invoice due in vencimento days: one sale, one item (fare 800, taxes 100, DU 50,
        /// commission passed on 60: the client owes 890) with one passenger, and its receivable
        /// title of 890 of which pago was paid. Its client, invoice number and sale.
        /// </summary>
        private (int cliente, int fatura, int venda) Fatura(string nome, string email, int vencimento, decimal pago = 0, int unidade = 0, int tipoTitulo = 0)
        {
            // A null email becomes SQL NULL, which drives the unsent path. The document number
            // inserted here is what the overdue and unsent logs are expected to record as
            // documento.
            int cliente = banco.Id($"INSERT INTO pessoas (dsRazao, dsEmail, dsCnpjCpf, dsEndereco, dsNumero, dsBairro, nrcep, dstelefones) VALUES ('{nome}', {(email == null ? "NULL" : $"'{email}'")}, '11222333000181', 'Rua das Flores', '10', 'Centro', '01001000', '11 5555-0000')");
            int emissor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Emissor Leal')");
            // Unit and title type are written as NULL when they are 0. Only the tests that need a
            // company header or a boleto set them. The billing period ended ten days ago, emission
            // was nine days ago, and the due date is the given offset.
            int fatura = banco.Id($"INSERT INTO faturacliente (idcliente, idunidade, dtinicial, dtfinal, dtvencimento, dtemissao, vlfatura, idtptitulo) VALUES ({cliente}, {(unidade == 0 ? "NULL" : unidade.ToString())}, '{Dia(-40)}', '{Dia(-10)}', '{Dia(vencimento)}', '{Dia(-9)}', 890, {(tipoTitulo == 0 ? "NULL" : tipoTitulo.ToString())})");
            int venda = banco.NovaVenda("idCliente, idEmissor, nrfatura, nSituacao, nTotaldaVenda", $"{cliente}, {emissor}, {fatura}, 1, 950");
            // Tarifa 800, taxa 100 and DU 50 make the 950 total. Taking off the 60 commission
            // passed on leaves the 890 the invoice and the title carry. 5 is the client exchange
            // rate that the legal document reports as Cambio.
            int item = banco.Id($"INSERT INTO VendaItens (idvenda, IDSEQITENS, DSDESCRICAO1, NIMPORTADORVENDA, DDATAIN, DDATAOUT, NTARIFA, NTARIFAMO, NTAXAEMBARQUE, NSEGUROS, NOUTRASTAXAS, NTAXADU, NCOMISSAOREPASSE, NPAGODIRETO, NTOTALITEM, NPAX, NQUANTIDADE, NCAMBIOCLIENTE) " +
                                $"VALUES ({venda}, 1, 'Aereo GRU-LIS', 'LOC{venda}', '{Dia(20)}', '{Dia(30)}', 800, 160, 100, 0, 0, 50, 60, 0, 950, 1, 1, 5)");
            banco.Sql($"INSERT INTO vendapax (idVenda, IDITEM, idSeqPax, dsNome, dsSobrenome, dsBilheteLocInicial) VALUES ({venda}, {item}, 1, 'Ana', 'SILVA', 'TKT{venda}')");
            // One open receivable of 890, linked to the invoice through idtitulo and nrfatura and
            // to the sale. Payments are attached to this account, so Pago and Saldo come from it.
            int conta = banco.Id($"INSERT INTO contas (idtitulo, idparcela, idvenda, tpconta, idcreddev, dtemissao, dtvencimento, vltitulo, naberfech, nrfatura) VALUES ({fatura}, 1, {venda}, 1, {cliente}, '{Dia(-9)}', '{Dia(vencimento)}', 890, 0, {fatura})");
            if (pago > 0)
                banco.Sql($"INSERT INTO pagamentos (idconta, nvalor, ddata) VALUES ({conta}, {pago.ToString(System.Globalization.CultureInfo.InvariantCulture)}, '{Dia(-1)}')");
            return (cliente, fatura, venda);
        }

        /// <summary>A sale financed by the operator (payment FINANCIAMENTO of the financed person) with open instalments due in the given days; the sale.</summary>
        private int Financiamento(string nome, string cpf, string email, params int[] vencimentos)
        {
            int agencia = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Agencia Horizonte')");
            int devedor = banco.Id($"INSERT INTO pessoas (dsRazao) VALUES ('{nome}')");
            // The sale's client is the agency, whose name the collection mail is expected to
            // contain.
            int venda = banco.NovaVenda("idCliente, nSituacao", $"{agencia}, 1");
            // The FINANCIAMENTO payment row holds the name, CPF and email that the collection mail
            // uses for its subject and recipient.
            int pagamento = banco.Id($"INSERT INTO cartoesdavenda (IdVenda, dsTipo, dsnome, dscpfcnpj, dsemail, nValorCartao) VALUES ({venda}, 'FINANCIAMENTO', '{nome}', '{cpf}', '{email}', 1000)");
            // Each due-day offset becomes one open receivable of 250, numbered from 1 and owed by
            // the debtor person.
            for (int i = 0; i < vencimentos.Length; i++)
                banco.Sql($"INSERT INTO contas (idparcela, idvenda, idcartoesdavenda, tpconta, idcreddev, dtvencimento, vltitulo, naberfech) VALUES ({i + 1}, {venda}, {pagamento}, 1, {devedor}, '{Dia(vencimentos[i])}', 250, 0)");
            return venda;
        }

        #endregion

        [Fact]
        public void P6_lista_itens_confirmacao_e_aviso_de_vencidas()
        {
            string token = Token("ana.p6");
            // Overdue by five days with 300 paid.
            var (cliente, fatura, venda) = Fatura("Viagens Alfa", "alfa@cliente.example", -5, pago: 300);

            var (status, corpo) = Envia(HttpMethod.Post, "FaturaCliente/ListaFaturasAPI/", new { Cliente = cliente }, token);
            Assert.Equal(HttpStatusCode.OK, status);
            var f = JObject.Parse(corpo)["Fatura"].Single();
            Assert.Equal(fatura, (int)f["FaturaNumero"]);
            Assert.Equal("Viagens Alfa", (string)f["Cliente"]);
            // Saldo is 890 − 300 = 590. The breakdown repeats the item's tarifa 800, taxas 100, DU
            // 50 and 60 passed on.
            Assert.Equal(new[] { 890m, 300m, 590m, 800m, 100m, 50m, 60m }, new[] { "FaturaValor", "Pago", "Saldo", "Tarifas", "Taxas", "TaxasDU", "Repassado" }.Select(c => (decimal)f[c]));
            // Situacao is 0 while a balance remains. The quitadas test shows it becomes 1 once the
            // saldo reaches 0.
            Assert.Equal(0, (int)f["Situacao"]);

            // Sent through banco.Api directly to issue a GET carrying the token.
            var itens = JObject.Parse(banco.Api.SendAsync(banco.Pedido(HttpMethod.Get, $"FaturaCliente/ListaItensFatura/{fatura}", token)).Result.Content.ReadAsStringAsync().Result);
            var item = itens["Itens"].Single();
            Assert.Equal(venda, (int)item["VendaId"]);
            Assert.Equal("SILVA/Ana", (string)item["Pax"]);
            Assert.Equal(890m, (decimal)item["ValorDevido"]);

            // The confirmation endpoint takes neither a token nor a body. The subject carries the
            // due date as dd/MM/yyyy.
            Assert.Equal(HttpStatusCode.NoContent, Envia(HttpMethod.Post, "FaturaCliente/EnviarConfirmacaoFatura").status);
            var confirmacao = MensagensPara("alfa@cliente.example").Single();
            Assert.Equal("Fatura com vencimento em " + DateTime.Today.AddDays(-5).ToString("dd/MM/yyyy"), (string)confirmacao["assunto"]);
            Assert.Contains("Sua fatura de comissão e/ou de pagamento", (string)confirmacao["corpo"]);
            Assert.Equal("faturas@agencia.example", (string)confirmacao["de"]);
            // Sending sets flenviado to 1 and logs the invoice as FATURA with flvencida NULL. The
            // overdue notice below logs it again, with flvencida 1 and the client's document.
            Assert.Equal(1, Convert.ToInt32(banco.Sql($"SELECT flenviado FROM faturacliente WHERE nrfatura = {fatura}")));
            Assert.Equal("FATURA", banco.Sql($"SELECT tipoFatura FROM faturasenviadas WHERE tipoFatura <> 'Financiamento' AND fatura = {fatura} AND flvencida IS NULL"));

            Assert.Equal(HttpStatusCode.NoContent, Envia(HttpMethod.Post, "FaturaCliente/AvisoDeFaturaVencidas").status);
            var aviso = MensagensPara("alfa@cliente.example").Single(m => (string)m["assunto"] == "Faturas vencidas");
            // The notice body lists each overdue invoice number in its own table cell.
            Assert.Contains($">{fatura}</td>", (string)aviso["corpo"]);
            Assert.Equal("11222333000181", banco.Sql($"SELECT documento FROM faturasenviadas WHERE tipoFatura = 'FATURA' AND fatura = {fatura} AND flvencida = 1"));
        }

        [Fact]
        public void P6_sem_email_a_fatura_fica_registrada_como_nao_enviada()
        {
            // Client without an email, invoice three days overdue.
            var (_, fatura, _) = Fatura("Cliente Sem Email", null, -3);

            Envia(HttpMethod.Post, "FaturaCliente/EnviarConfirmacaoFatura");
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT flenviado FROM faturacliente WHERE nrfatura = {fatura}")));
            Envia(HttpMethod.Post, "FaturaCliente/AvisoDeFaturaVencidas");

            // Both attempts, the confirmation and the overdue notice, are recorded as unsent, at
            // least one of them with the client's document. No FATURA row is logged as sent.
            Assert.Equal(2, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM faturasnaoenviadas WHERE fatura = {fatura}")));
            Assert.Equal("11222333000181", banco.Sql($"SELECT documento FROM faturasnaoenviadas WHERE fatura = {fatura} AND documento IS NOT NULL"));
            Assert.Null(banco.Sql($"SELECT 1 FROM faturasenviadas WHERE tipoFatura = 'FATURA' AND fatura = {fatura}"));
        }

        [Fact]
        public void P6_aviso_junta_as_vencidas_do_cliente_uma_vez_e_deixa_as_pagas_e_a_vencer()
        {
            var (cliente, vencida1, _) = Fatura("Viagens Beta", "beta@cliente.example", -10);
            // A second overdue invoice for the same client, with no sale or title of its own.
            int vencida2 = banco.Id($"INSERT INTO faturacliente (idcliente, dtvencimento, vlfatura) VALUES ({cliente}, '{Dia(-2)}', 120)");
            var (_, paga, _) = Fatura("Viagens Gama", "gama@cliente.example", -10, pago: 890);
            var (_, aVencer, _) = Fatura("Viagens Delta", "delta@cliente.example", 10);

            // Called twice. The second run must not resend, so the client gets one notice that
            // lists both overdue invoices.
            Envia(HttpMethod.Post, "FaturaCliente/AvisoDeFaturaVencidas");
            Envia(HttpMethod.Post, "FaturaCliente/AvisoDeFaturaVencidas");

            var aviso = MensagensPara("beta@cliente.example").Single();
            Assert.Contains($">{vencida1}</td>", (string)aviso["corpo"]);
            Assert.Contains($">{vencida2}</td>", (string)aviso["corpo"]);
            // The fully paid and not-yet-due invoices get no mail and no flvencida log.
            Assert.Empty(MensagensPara("gama@cliente.example"));
            Assert.Empty(MensagensPara("delta@cliente.example"));
            Assert.Null(banco.Sql($"SELECT 1 FROM faturasenviadas WHERE flvencida = 1 AND tipoFatura = 'FATURA' AND fatura IN ({paga}, {aVencer})"));
        }

        [Fact]
        public void P6_lista_filtra_por_fatura_e_periodo_marca_as_quitadas_e_exige_token()
        {
            string token = Token("bia.p6");
            // Due in five days and fully paid.
            var (cliente, fatura, _) = Fatura("Viagens Epsilon", "epsilon@cliente.example", 5, pago: 890);
            int tipo = banco.Id("INSERT INTO tipotitulo (dstipotitulo) VALUES ('Boleto')");
            var (_, boleto, _) = Fatura("Viagens Zeta", "zeta@cliente.example", 5, tipoTitulo: tipo);

            var lista = JObject.Parse(Envia(HttpMethod.Post, "FaturaCliente/ListaFaturasAPI/", new { Fatura = fatura }, token).corpo)["Fatura"];
            // Filtering by invoice number alone returns it as settled: Situacao 1 and Saldo 0.
            Assert.Equal(1, (int)lista.Single()["Situacao"]);
            Assert.Equal(0m, (decimal)lista.Single()["Saldo"]);
            // The due date (five days ahead) lies inside this window, yet nothing comes back, so
            // the period is not matched against the due date.
            Assert.Empty(JObject.Parse(Envia(HttpMethod.Post, "FaturaCliente/ListaFaturasAPI/", new { Cliente = cliente, DataInicial = Dia(1), DataFinal = Dia(9) }, token).corpo)["Fatura"]);
            // Without a token, both listing endpoints answer 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Envia(HttpMethod.Post, "FaturaCliente/ListaFaturasAPI/", new { Fatura = fatura }).status);
            Assert.Equal(HttpStatusCode.Unauthorized, Envia(HttpMethod.Get, $"FaturaCliente/ListaItensFatura/{fatura}").status);

            Envia(HttpMethod.Post, "FaturaCliente/EnviarConfirmacaoFatura");
            // An invoice with a title type gets the boleto wording and is logged as BOLETO instead
            // of FATURA.
            Assert.Contains("Os boletos para pagamento", (string)MensagensPara("zeta@cliente.example").Single()["corpo"]);
            Assert.Equal("BOLETO", banco.Sql($"SELECT tipoFatura FROM faturasenviadas WHERE tipoFatura <> 'Financiamento' AND fatura = {boleto}"));
        }

        [Fact]
        public void P7_busca_detalha_documento_legal_e_cobranca_de_financiamento()
        {
            string token = Token("ana.p7");
            // The unit supplies the company name and the relative logo path shown in the invoice
            // detail.
            int unidade = banco.Id("INSERT INTO unidades (nmunidade, dsrazao, dscnpj, dsendereco, dsnumero, dsbairro, dscidade, dsuf, dstelefone, dsemail, dslogo, dsdadosbancarios) " +
                                   "VALUES ('Filial Sul', 'Operadora Sul Ltda', '11444777000161', 'Av. Brasil', '500', 'Jardins', 'Curitiba', 'PR', '41 3333-0000', 'sul@agencia.example', 'logos/sul.png', 'Banco 001 Ag 1 CC 2')");
            var (_, fatura, venda) = Fatura("Viagens Omega", "omega@cliente.example", 5, pago: 300, unidade: unidade);

            // buscaFatura reports a StatusCode field of its own inside the body.
            var busca = JObject.Parse(banco.Api.SendAsync(banco.Pedido(HttpMethod.Get, $"Fatura/buscaFatura/{fatura}", token)).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal(200, (int)busca["StatusCode"]);
            var fechamento = busca["Venda"].Single();
            Assert.Equal(venda, (int)fechamento["idVenda"]);
            Assert.Equal("Emissor Leal", (string)fechamento["Emissor"]);
            Assert.Equal(800m, (decimal)fechamento["Tarifa"]);
            Assert.Equal(890m, (decimal)fechamento["ValorDevido"]);

            var (status, corpo) = Envia(HttpMethod.Get, $"Fatura/FaturasDetalhadas/{fatura}", token: token);
            Assert.Equal(HttpStatusCode.OK, status);
            var detalhe = JObject.Parse(corpo);
            Assert.Equal("Viagens Omega", (string)detalhe["Cliente"]);
            Assert.Equal("Operadora Sul Ltda", (string)detalhe["Empresa"]);
            // The stored relative logo path comes back prefixed with the API host.
            Assert.Equal("http://127.0.0.1/logos/sul.png", (string)detalhe["LogoEmpresa"]);
            Assert.Equal(new[] { 300m, 590m }, new[] { (decimal)detalhe["Pago"], (decimal)detalhe["Saldo"] });
            Assert.Equal(0, (int)detalhe["Situacao"]);
            Assert.Equal("Emissor Leal", (string)detalhe["ListaVendasFatura"].Single()["Emissor"]);
            Assert.Equal($"LOC{venda}", (string)detalhe["ListaVendasFatura"].Single()["Localizador"]);
            var titulo = detalhe["ListaVencimentosFatura"].Single();
            // The single title shows 890 owed, 300 paid and 590 left.
            Assert.Equal(new[] { 890m, 300m, 590m }, new[] { (decimal)titulo["ValorTitulo"], (decimal)titulo["Pago"], (decimal)titulo["Saldo"] });

            var documento = JObject.Parse(Envia(HttpMethod.Get, $"Fatura/ImportarDocumentosLegales/{venda}", token: token).corpo);
            Assert.Equal("11222333000181", (string)documento["RUC"]);
            Assert.Equal(950m, (decimal)documento["TotalVenda"]);
            var linha = documento["Itens"].Single();
            // The item's 950 is expected to split into 900 exempt and 50 at iva10. 4.55 equals 50
            // / 11 rounded to two places, and Cambio is the item's client rate of 5.
            Assert.Equal(new[] { 900m, 50m, 4.55m, 5m }, new[] { (decimal)linha["isentas"], (decimal)linha["iva10"], (decimal)linha["per10"], (decimal)linha["Cambio"] });

            // Instalments due three days ago and in 27 days. With PrimeiroVencimento false, only
            // the overdue one is collected, and its due date is what gets logged.
            int financiada = Financiamento("Bruno Costa", "12345678909", "bruno@cliente.example", -3, 27);
            Assert.Equal(HttpStatusCode.NoContent, Envia(HttpMethod.Post, "Fatura/EnviarCobrancaFianciamento", new { PrimeiroVencimento = false }, token).status);
            var cobranca = MensagensPara("bruno@cliente.example").Single();
            // The subject holds the debtor's name, the CPF masked except for its middle digits,
            // and NR with the sale id.
            Assert.Equal($"Bruno Costa – ***.456.789-** – NR {financiada}", (string)cobranca["assunto"]);
            Assert.Contains("Agencia Horizonte", (string)cobranca["corpo"]);
            // Collection mail comes from a different sender than invoice mail.
            Assert.Equal("operacoes@agencia.example", (string)cobranca["de"]);
            Assert.Equal(DateTime.Today.AddDays(-3), Convert.ToDateTime(banco.Sql($"SELECT vencimento FROM faturasenviadas WHERE tipoFatura = 'Financiamento' AND fatura = {financiada}")));
        }

        [Fact]
        public void P7_documento_legal_de_venda_inexistente_falha_e_fatura_quitada_fica_em_dia()
        {
            string token = Token("bia.p7");
            var (status, corpo) = Envia(HttpMethod.Get, "Fatura/ImportarDocumentosLegales/987654", token: token);
            // An unknown sale makes the legal-document endpoint answer 500 with the not-found
            // message in the body.
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("Venda não encontrada ou não processada", corpo);

            var (_, fatura, venda) = Fatura("Viagens Quitadas", "quitadas@cliente.example", -5, pago: 890);
            // Overdue but fully paid, so the detail shows Situacao 1.
            Assert.Equal(1, (int)JObject.Parse(Envia(HttpMethod.Get, $"Fatura/FaturasDetalhadas/{fatura}", token: token).corpo)["Situacao"]);
            banco.Sql($"UPDATE vendames SET idEmissor = NULL WHERE idVenda = {venda}");
            // With the emitter cleared, buscaFatura reports idEmissor as 0.
            Assert.Equal(0, (int)JObject.Parse(Envia(HttpMethod.Get, $"Fatura/buscaFatura/{fatura}", token: token).corpo)["Venda"].Single()["idEmissor"]);
            // An unknown invoice gives an empty Venda list, not an error.
            Assert.Empty(JObject.Parse(Envia(HttpMethod.Get, "Fatura/buscaFatura/987654", token: token).corpo)["Venda"]);
            Assert.Equal(HttpStatusCode.Unauthorized, Envia(HttpMethod.Get, $"Fatura/FaturasDetalhadas/{fatura}").status);
        }

        [Fact]
        public void P7_cobranca_de_financiamento_uma_vez_por_vencimento_e_primeira_parcela()
        {
            string token = Token("caio.p7");
            int primeira = Financiamento("Carla Dias", "98765432100", "carla@cliente.example", -4, 26);
            int segunda = Financiamento("Davi Lima", "11144477735", "davi@cliente.example", 26);
            // The second sale's only instalment becomes number 2, overdue by two days.
            banco.Sql($"UPDATE contas SET idparcela = 2, dtvencimento = '{Dia(-2)}' WHERE idvenda = {segunda}");

            // With PrimeiroVencimento and PrimeiraParcela both true, only the overdue first
            // instalment is collected, so only the first debtor gets mail.
            Envia(HttpMethod.Post, "Fatura/EnviarCobrancaFianciamento", new { PrimeiroVencimento = true, PrimeiraParcela = true }, token);
            Assert.Single(MensagensPara("carla@cliente.example"));
            Assert.Empty(MensagensPara("davi@cliente.example"));

            // Two general runs. The first mails the second debtor. The first debtor, already
            // notified for the same due date, and the repeat run are not sent again.
            Envia(HttpMethod.Post, "Fatura/EnviarCobrancaFianciamento", new { PrimeiroVencimento = false }, token);
            Envia(HttpMethod.Post, "Fatura/EnviarCobrancaFianciamento", new { PrimeiroVencimento = false }, token);
            Assert.Single(MensagensPara("carla@cliente.example"));
            Assert.Single(MensagensPara("davi@cliente.example"));
            Assert.Equal(DateTime.Today.AddDays(-2), Convert.ToDateTime(banco.Sql($"SELECT vencimento FROM faturasenviadas WHERE tipoFatura = 'Financiamento' AND fatura = {segunda}")));

            // A malformed address is not recorded as notified, the next debtor still gets his notice, and the call fails.
            int malformado = Financiamento("Eva Rocha", "22233344405", "eva.cliente.example", -6);
            Financiamento("Gil Souza", "55566677788", "gil@cliente.example", -6);
            // The run fails with 500 because of the malformed address, but only after still
            // mailing the following debtor.
            Assert.Equal(HttpStatusCode.InternalServerError, Envia(HttpMethod.Post, "Fatura/EnviarCobrancaFianciamento", new { PrimeiroVencimento = false }, token).status);
            Assert.Null(banco.Sql($"SELECT 1 FROM faturasenviadas WHERE tipoFatura = 'Financiamento' AND fatura = {malformado}"));
            Assert.Single(MensagensPara("gil@cliente.example"));
            // Closes the malformed debt's instalment so it is no longer open for later collection
            // runs on the shared database.
            banco.Sql($"UPDATE contas SET naberfech = 1 WHERE idvenda = {malformado}");
        }
    }
}
