/*
 * End-to-end tests for the NotaFiscal API. Each test creates units in the database, then either
 * posts a batch through the running program or sends notes straight to the provider service. It
 * then checks the NFSe rows, the mails captured by banco and what the provider service recorded.
 * Because the batch finishes after the HTTP answer, the checks poll through Espera. Order matters:
 * a unit's parameter row must exist before sending, and the provider's outcome (Desfecho) must be
 * set before a callback, since callbacks are checked against it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// P8 (NotaFiscal: send a batch of NFS-e, receive the provider's callbacks). The batch runs in
    /// the background of the ASP.NET host (HostingEnvironment.QueueBackgroundWorkItem), so it goes
    /// through the program as it runs (banco.Programa) against the NFS-e and SMTP stand-ins.
    /// </summary>
    [Collection("banco")]
    public class NotaFiscalApiTests
    {
        /// <summary>
        /// Shared through the "banco" collection, so database rows outlive a test; each test uses
        /// its own lote, login and refs, which keeps lote-wide queries such as the COUNT in the
        /// second test from seeing another test's rows.
        /// </summary>
        private readonly Banco banco;
        public NotaFiscalApiTests(Banco banco) { this.banco = banco; }

        #region Ajudantes

        /// <summary>A unit that issues its notes with this kind of NFS-e (setting NFSe{unit}: NFSe or NFSeN) and provider token; its id.</summary>
        private int Unidade(string nome, string tipo, string token)
        {
            // The new unit's id names its parameter row: id 7 gives the key NFSe7, whose value
            // picks the kind of NFS-e for that unit.
            int unidade = banco.Id($"INSERT INTO unidades (nmunidade, TokenFocus) VALUES ('{nome}', '{token}')");
            banco.Sql($"INSERT INTO parametros (nmparametro, vlparametro) VALUES ('NFSe{unidade}', '{tipo}')");
            return unidade;
        }

        /// <summary>
        /// The documento default has 11 digits and reaches the provider as tomador.cpf; the first
        /// test checks this. A 14-digit documento reaches the national endpoint as cnpj_tomador;
        /// the second test checks this. Money and rates are sent as strings.
        /// </summary>
        private static object Nota(int unidade, string lote, string idVendaPax, string valor, string documento = "12345678909", string aliquota = "5") => new
        {
            idempresanota = unidade, siglaunidadenota = "SP", origem = "VENDAS", idvendapax = idVendaPax, idvenda = "4321", lotenfe = lote,
            data_emissao = DateTime.Today.ToString("yyyy-MM-dd"), valordanota = valor, prestador_cnpj = "11222333000181",
            prestador_inscricao_municipal = "12345", prestador_codigo_municipio = "3550308", tom_cnpj = documento,
            tom_razao_social = "Ana Silva", tomador_email = "ana@cliente.example", tom_logradouro = "Rua A", tom_numero = "1",
            tom_bairro = "Centro", tom_codigo_municipio = "3550308", tom_cep = "01001000", tom_uf = "SP", servico_aliquota = aliquota,
            valor_servicos = valor, discriminacao = "Intermediação de viagem", item_lista_servico = "09.02", codigo_tributario_municipio = "09.02",
            tributos_federais_nfsen = "4.5", tributos_estaduais_nfsen = "0", tributos_municipais_nfsen = "5",
        };

        /// <summary>Signs in at the running program and posts the batch; the answer's status and body.</summary>
        private (HttpStatusCode status, JObject corpo) EnviaLote(string login, string lote, params object[] notas)
        {
            // The user id goes into the batch body as idUsuario, and the same login and password
            // are used for the token request below.
            int usuario = banco.NovoUsuario(login, "segredo");
            // Password grant against the program's Token route; .Result blocks, so the request
            // finishes before the batch is built.
            var token = banco.Programa.PostAsync("Token", new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "password"),
                new System.Collections.Generic.KeyValuePair<string, string>("username", login),
                new System.Collections.Generic.KeyValuePair<string, string>("password", "segredo"),
            })).Result.Content.ReadAsStringAsync().Result;
            var pedido = new HttpRequestMessage(HttpMethod.Post, "NotaFiscal/EnviaNFSeAsync")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { nLote = lote, idUsuario = usuario, notas }), Encoding.UTF8, "application/json")
            };
            pedido.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", (string)JObject.Parse(token)["access_token"]);
            var resposta = banco.Programa.SendAsync(pedido).Result;
            // The answer body must be a JSON object, or JObject.Parse throws.
            return (resposta.StatusCode, JObject.Parse(resposta.Content.ReadAsStringAsync().Result));
        }

        /// <summary>Waits (up to 60 s) for what the background batch leaves: the first non-null answer of busca.</summary>
        private static T Espera<T>(Func<T> busca, string oque) where T : class
        {
            // 600 tries 100 ms apart give the 60 s limit.
            for (int i = 0; i < 600; i++)
            {
                T achado = busca();
                if (achado != null)
                    return achado;
                Thread.Sleep(100);
            }
            // Reached only when every try returned null, so a test fails here rather than on a
            // null.
            throw new TimeoutException("the batch left no " + oque);
        }

        /// <summary>The NFS-e row's reference that the batch wrote for this lote.</summary>
        private string RefDoLote(string lote) => Espera(() => banco.Sql($"SELECT ref FROM NFSe WHERE LoteNFSe = '{lote}'") as string, "NFSe row");

        /// <summary>The mail with this subject whose body has this text.</summary>
        private JToken Relatorio(string assunto, string texto) =>
            Espera(() => banco.Mensagens().FirstOrDefault(m => (string)m["assunto"] == assunto && ((string)m["corpo"]).Contains(texto)), "mail: " + texto);

        /// <summary>
        /// Does not wait; callers call it only after a wait for the finished mail or the NFSe row.
        /// </summary>
        private JToken[] Recebidas(string @ref) => JArray.Parse(banco.GetServicos("nfse/recebidas")).Where(n => (string)n["ref"] == @ref).ToArray();

        /// <summary>The municipality's outcome for a note that the provider received (status, numero, links), as the provider will give it.</summary>
        private void Desfecho(string @ref, object desfecho)
        {
            // EnsureSuccessStatusCode makes a refused outcome fail the test at once.
            using (var http = new HttpClient())
                http.PostAsync(banco.Servicos + "nfse/processa/" + @ref, new StringContent(JsonConvert.SerializeObject(desfecho), Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        /// <summary>A national note sent to the provider with this unit's token, and its NFSe row as the batch writes it.</summary>
        private void NotaEnviada(string @ref, int unidade, string token, int valor)
        {
            // Skips the batch: the note goes straight to the provider's national route under this
            // ref, so a callback test can start from a known provider state.
            var envio = new HttpRequestMessage(HttpMethod.Post, banco.Servicos + "nfse/v2/nfsen?ref=" + @ref)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { cnpj_prestador = "11222333000181", cpf_tomador = "12345678909", valor_servico = valor }), Encoding.UTF8, "application/json")
            };
            // Basic credentials are the token as user name with an empty password, so
            // "token-callback" is encoded as "token-callback:".
            envio.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(token + ":")));
            using (var http = new HttpClient())
                http.SendAsync(envio).Result.EnsureSuccessStatusCode();
            // The row that the batch would write, left in processing so that callbacks can move
            // it.
            banco.Sql($"INSERT INTO NFSe (ref, Status, Valor, Unidade) VALUES ('{@ref}', 'processando_autorizacao', {valor}, {unidade})");
        }

        private (HttpStatusCode, string) Callback(string rota, object json)
        {
            // Goes through banco.Api, not banco.Programa, and returns the body as raw text for the
            // caller to parse.
            var resposta = banco.Api.PostAsync(rota, new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, "application/json")).Result;
            return (resposta.StatusCode, resposta.Content.ReadAsStringAsync().Result);
        }

        #endregion

        [Fact]
        public void P8_lote_enviado_ao_provedor_gravado_e_autorizado_pelo_callback()
        {
            int unidade = Unidade("Filial NFSe", "NFSe", "token-filial");
            // A 150.00 note at rate 2.5 lets the ISS value be checked below.
            var (status, corpo) = EnviaLote("ana.p8", "L-P8", Nota(unidade, "L-P8", "701", "150.00", aliquota: "2.5"));
            Assert.Equal(HttpStatusCode.OK, status);
            // The answer arrives before the background batch has run, so it reports only
            // PROCESSANDO and the lote; the row is awaited next.
            Assert.Equal("PROCESSANDO", (string)corpo["status"]);
            Assert.Equal("L-P8", (string)corpo["lote"]);

            string @ref = RefDoLote("L-P8");
            // The prefix matches the siglaunidadenota "SP" that Nota sends.
            Assert.StartsWith("SP_", @ref);
            // Waiting for the finished mail that names this ref also makes the provider's record
            // safe to read next.
            var relatorio = Relatorio("NFSe Briverix: Processo Finalizado!", @ref);
            Assert.Contains("nfse@agencia.example", relatorio["para"].Select(p => (string)p));

            var recebida = Recebidas(@ref).Single();
            Assert.Equal("token-filial", (string)recebida["token"]);
            Assert.Equal(2.5m, (decimal)recebida["corpo"]["servico"]["aliquota"]);
            // 150.00 × 2.5 % = 3.75.
            Assert.Equal(3.75m, (decimal)recebida["corpo"]["servico"]["valor_iss"]);
            Assert.Equal("12345678909", (string)recebida["corpo"]["tomador"]["cpf"]);
            // The RPS stored on the row is the numero_rps that the provider answered with.
            Assert.Equal((string)recebida["resposta"]["numero_rps"], banco.Sql($"SELECT RPS FROM NFSe WHERE ref = '{@ref}'"));
            Assert.Equal(150m, Convert.ToDecimal(banco.Sql($"SELECT Valor FROM NFSe WHERE ref = '{@ref}'")));
            // Until a callback arrives, the row keeps the provider's processing status.
            Assert.Equal("processando_autorizacao", banco.Sql($"SELECT Status FROM NFSe WHERE ref = '{@ref}'"));

            var autorizada = new { @ref, status = "autorizado", numero = "2024001", url = "https://nfse.example/nota", url_danfse = "https://nfse.example/danfse", caminho_xml_nota_fiscal = "/xml/nota.xml" };
            // The provider is told the outcome first; the callback that follows carries the same
            // data.
            Desfecho(@ref, autorizada);
            var resposta = banco.Programa.PostAsync("NotaFiscal/NotificacaoFocus", new StringContent(JsonConvert.SerializeObject(autorizada), Encoding.UTF8, "application/json")).Result;
            Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
            Assert.Equal("2024001", banco.Sql($"SELECT Numero FROM NFSe WHERE ref = '{@ref}'"));
            Assert.Equal("autorizado", banco.Sql($"SELECT Status FROM NFSe WHERE ref = '{@ref}'"));
        }

        [Fact]
        public void P8_nfse_nacional_vai_ao_endpoint_nacional_e_recusa_do_provedor_avisa_por_email()
        {
            int nacional = Unidade("Filial Nacional", "NFSeN", "token-nacional");
            int municipal = Unidade("Filial Recusada", "NFSe", "token-recusada");
            // The national note carries a 14-digit tomador; the municipal note has value 0, which
            // the provider refuses.
            EnviaLote("bia.p8", "L-P8N", Nota(nacional, "L-P8N", "702", "80.00", "11222333000181"), Nota(municipal, "L-P8N", "703", "0"));

            // The refused note is reported in its own error mail, found by its idvendapax 703 with
            // the PAX_ prefix.
            var erro = Relatorio("Erro NFSe Briverix", "PAX_703");
            Assert.Contains("requisicao_invalida", (string)erro["corpo"]);
            string @ref = RefDoLote("L-P8N");
            // The finished mail is still sent for the accepted note.
            Relatorio("NFSe Briverix: Processo Finalizado!", @ref);
            var recebida = Recebidas(@ref).Single();
            Assert.Equal("nfsen", (string)recebida["tipo"]);
            Assert.Equal("11222333000181", (string)recebida["corpo"]["cnpj_tomador"]);
            Assert.Equal(4.5m, (decimal)recebida["corpo"]["percentual_total_tributos_federais"]);
            // A CNPJ tomador is sent without any CPF field.
            Assert.Null(recebida["corpo"]["cpf_tomador"]);

            // Only the accepted note leaves a row; the refused one leaves none in this lote.
            Assert.Equal(1, Convert.ToInt32(banco.Sql("SELECT COUNT(*) FROM NFSe WHERE LoteNFSe = 'L-P8N'")));
        }

        [Fact]
        public void P8_callbacks_autorizam_ou_apagam_a_nota_e_ficam_no_log()
        {
            int unidade = Unidade("Filial Callback", "NFSeN", "token-callback");
            NotaEnviada("CB_1", unidade, "token-callback", 10);
            NotaEnviada("CB_2", unidade, "token-callback", 20);
            NotaEnviada("CB_3", unidade, "token-callback", 30);
            // CB_3 gets no outcome, so the provider keeps it in processing.
            Desfecho("CB_1", new { status = "autorizado", numero = "77", url = "https://nfse.example/77" });
            Desfecho("CB_2", new { status = "erro_autorizacao" });

            // The national route answers with the note's data and stores the numero, the mensagem
            // "processada" and the portal URL.
            var (status, corpo) = Callback("NotaFiscal/NotificacaoFocusNacional", new { @ref = "CB_1", status = "autorizado", numero = "77", url = "https://nfse.example/77" });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("77", (string)JObject.Parse(corpo)["numero"]);
            Assert.Equal("processada", banco.Sql("SELECT mensagem FROM NFSe WHERE ref = 'CB_1'"));
            Assert.Equal("https://nfse.example/77", banco.Sql("SELECT UrlPortal FROM NFSe WHERE ref = 'CB_1'"));

            // An error callback that the provider confirms deletes the row, as checked below.
            Callback("NotaFiscal/NotificacaoFocus", new { @ref = "CB_2", status = "erro_autorizacao" });
            // A later processing callback does not undo CB_1's authorization.
            Callback("NotaFiscal/NotificacaoFocus", new { @ref = "CB_1", status = "processando_autorizacao" });
            Assert.Null(banco.Sql("SELECT 1 FROM NFSe WHERE ref = 'CB_2'"));
            Assert.Equal("autorizado", banco.Sql("SELECT Status FROM NFSe WHERE ref = 'CB_1'"));

            // callbacks that the provider's state of the note (still in processing) does not bear out
            Callback("NotaFiscal/NotificacaoFocusNacional", new { @ref = "CB_3", status = "autorizado", numero = "99", url = "https://nfse.example/99" });
            // Neither callback changes CB_3, because the provider still holds it in processing.
            Callback("NotaFiscal/NotificacaoFocus", new { @ref = "CB_3", status = "erro_autorizacao" });
            Assert.Equal("processando_autorizacao", banco.Sql("SELECT Status FROM NFSe WHERE ref = 'CB_3'"));
            // Every callback on CB_1 and CB_2 is logged in arrival order, including the one that
            // changed nothing: national for CB_1, then CB_2's error, then CB_1's processing.
            Assert.Equal("WebHookNacional,WebHook,WebHook", string.Join(",", banco.Tabela("SELECT Operacao FROM NotasFiscais_Log WHERE reference IN ('CB_1', 'CB_2') ORDER BY id").Rows.Cast<System.Data.DataRow>().Select(r => r[0])));
        }
    }
}
