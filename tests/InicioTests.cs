/*
 * Runs sign-in and the company directory end to end over HTTP through banco.Api. Rows are seeded
 * with banco.Sql or banco.NovoUsuario, and a token is asked for with banco.PedeToken. Requests
 * built by banco.Pedido carry that token as the bearer value. The tests share the database of the
 * banco collection, so each one seeds rows with its own names and looks for those rows in the
 * answers.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>P0 (sign in, [Authorize]) and P1 (company directory), through the joined API.</summary>
    [Collection("banco")]
    public class InicioTests
    {
        /// <summary>
        /// Shared fixture of the banco collection; xUnit hands the same instance to every test
        /// class in that collection, so rows written by one test stay visible to the others.
        /// </summary>
        private readonly Banco banco;
        public InicioTests(Banco banco) { this.banco = banco; }

        [Fact]
        public void P0_token_da_acesso_aos_dados_do_usuario()
        {
            // SCOPE_IDENTITY comes back as a numeric value, hence Convert.ToInt32. The new user is
            // tied to this unit so that the joined answer can carry the unit's name.
            int unidade = System.Convert.ToInt32(banco.Sql("INSERT INTO unidades (nmunidade) VALUES ('Matriz P0'); SELECT SCOPE_IDENTITY()"));
            int id = banco.NovoUsuario("ana.p0", "segredo", unidade);

            // The token endpoint answers with a bearer token for the right password; its
            // access_token is what the request below sends.
            var (status, corpo) = banco.PedeToken("ana.p0", "segredo");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("bearer", (string)corpo["token_type"]);

            // With the token, the test expects exactly one row: the signed-in user's own, joined
            // to the name of the unit created above.
            var resposta = banco.Api.SendAsync(banco.Pedido(HttpMethod.Get, "api/Usuarios", (string)corpo["access_token"])).Result;
            Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
            var dados = JArray.Parse(resposta.Content.ReadAsStringAsync().Result);
            Assert.Single(dados);
            Assert.Equal(id.ToString(), (string)dados[0]["idusuario"]);
            Assert.Equal("ana.p0", (string)dados[0]["nmusuario"]);
            Assert.Equal("Matriz P0", (string)dados[0]["nmunidade"]);
        }

        [Fact]
        public void P0_sem_token_ou_com_senha_errada_nao_entra()
        {
            banco.NovoUsuario("bruno.p0", "certa");
            // Two rejections, both 401: a request with no token at all (null), and one whose
            // bearer value is not a token.
            Assert.Equal(HttpStatusCode.Unauthorized, banco.Api.SendAsync(banco.Pedido(HttpMethod.Get, "api/Usuarios", null)).Result.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, banco.Api.SendAsync(banco.Pedido(HttpMethod.Get, "api/Usuarios", "nao.e.um.token")).Result.StatusCode);

            // A wrong password is refused at the token endpoint itself with 400 and the OAuth
            // error invalid_grant, and no access_token is issued.
            var (status, corpo) = banco.PedeToken("bruno.p0", "errada");
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("invalid_grant", (string)corpo["error"]);
            Assert.Null(corpo["access_token"]);
        }

        [Fact]
        public void P1_diretorio_de_empresas()
        {
            // One active company and one inactive (ativo 0). The unit created next carries the
            // active company's cnpj in dscnpj.
            banco.Sql("INSERT INTO EmpresaAPI (Nome, cnpj, IpExterno, IpInterno, ativo) VALUES ('Agencia Sol', '11222333000181', '200.1.1.1', '10.0.0.1', 1)");
            banco.Sql("INSERT INTO EmpresaAPI (Nome, cnpj, ativo) VALUES ('Agencia Inativa', '11444777000161', 0)");
            int unidade = System.Convert.ToInt32(banco.Sql("INSERT INTO unidades (nmunidade, dscnpj) VALUES ('Filial P1', '11222333000181'); SELECT SCOPE_IDENTITY()"));

            // A GET that carries a JSON body: the cnpj is read from the body here, and the
            // query-string call further down shows the same lookup by parameter.
            var pedido = new HttpRequestMessage(HttpMethod.Get, "Empresa/ObterInformacoesDaEmpresa/")
            {
                Content = new StringContent("{\"cnpj\": \"11222333000181\"}", Encoding.UTF8, "application/json")
            };
            var info = JObject.Parse(banco.Api.SendAsync(pedido).Result.Content.ReadAsStringAsync().Result);
            // codigoretorno "0" is the found case; the inactive company in the next test gets "1".
            Assert.Equal("0", (string)info["codigoretorno"]);
            Assert.Equal("Agencia Sol", (string)info["Empresa"]);
            Assert.Equal("200.1.1.1", (string)info["IpExterno"]);
            Assert.Equal("Agencia Sol", (string)JObject.Parse(banco.Api.GetStringAsync("Empresa/ObterInformacoesDaEmpresa/?cnpj=11222333000181").Result)["Empresa"]);

            // Only active companies are listed: the one inserted with ativo 0 must be absent.
            var lista = JArray.Parse(banco.Api.GetStringAsync("Empresa/BuscarListaEmpresa").Result);
            Assert.Contains(lista, e => (string)e["Nome"] == "Agencia Sol");
            Assert.DoesNotContain(lista, e => (string)e["Nome"] == "Agencia Inativa");

            // The unit is fetched by its id in the path, and the answer is an array of unit rows.
            var unid = JArray.Parse(banco.Api.GetStringAsync("Empresa/ListaDadosEmpresa/" + unidade).Result);
            Assert.Equal("Filial P1", (string)unid[0]["nmunidade"]);
        }

        [Fact]
        public void P1_empresa_inativa_nao_e_encontrada_e_cnpj_invalido_falha()
        {
            banco.Sql("INSERT INTO EmpresaAPI (Nome, cnpj, ativo) VALUES ('Agencia Fechada', '11444777000161', 0)");
            var pedido = new HttpRequestMessage(HttpMethod.Get, "Empresa/ObterInformacoesDaEmpresa/")
            {
                Content = new StringContent("{\"cnpj\": \"11444777000161\"}", Encoding.UTF8, "application/json")
            };
            var info = JObject.Parse(banco.Api.SendAsync(pedido).Result.Content.ReadAsStringAsync().Result);
            // An inactive company is answered normally with codigoretorno "1", not with an HTTP
            // error.
            Assert.Equal("1", (string)info["codigoretorno"]);

            var invalido = new HttpRequestMessage(HttpMethod.Get, "Empresa/ObterInformacoesDaEmpresa/")
            {
                Content = new StringContent("{\"cnpj\": \"11222333000100\"}", Encoding.UTF8, "application/json")
            };
            // For this cnpj the test expects the lookup to fail with a 500, unlike the inactive
            // case, which is answered with a code.
            Assert.Equal(HttpStatusCode.InternalServerError, banco.Api.SendAsync(invalido).Result.StatusCode);
        }
    }
}
