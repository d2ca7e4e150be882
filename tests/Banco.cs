using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web.Http;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/sqlserver, built by the README's test command) on a
    /// free port with 001_Seguranca/sql loaded, points the configuration's connection strings at
    /// it, and joins the API in memory as the program does (WebApiConfig.Register).
    /// </summary>
    public partial class Banco : IDisposable
    {
        public static readonly string Raiz = RaizDoRepositorio();
        private readonly Process servidor;
        public readonly HttpClient Api;

        public Banco()
        {
            int porta = PortaLivre();
            servidor = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(Raiz, "stubs", "sqlserver", "bin", "SqlServerStub.dll")}\" {porta} \"{Path.Combine(Raiz, "001_Seguranca", "sql")}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string linha;
            while ((linha = servidor.StandardOutput.ReadLine()) != null && !linha.StartsWith("ready")) { }
            if (linha == null)
                throw new InvalidOperationException("the SQL Server stand-in did not start");

            // The configuration is read-only once loaded (and Mono does not reload a refreshed
            // section): its flag is cleared to point the connection strings at this port.
            foreach (ConnectionStringSettings cs in ConfigurationManager.ConnectionStrings)
            {
                foreach (string campo in new[] { "readOnly", "_bReadOnly" })
                    typeof(ConfigurationElement).GetField(campo, BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(cs, false);
                cs.ConnectionString = $"Data Source=127.0.0.1,{porta};Initial Catalog=seguranca;User ID=sa;Password=standin;Pooling=true";
            }

            var config = new HttpConfiguration();
            API.WebApiConfig.Register(config);
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            config.EnsureInitialized();
            Api = new HttpClient(new PrincipalDoChamador(new HttpServer(config))) { BaseAddress = new Uri("http://localhost/") };
        }

        /// <summary>
        /// Gives the caller's thread its principal back once the request is sent: the token handler
        /// signs that thread in, and when an action awaits, HttpServer puts the principal back on the
        /// thread that ends the request, not on the caller's, whose next request would go on signed in.
        /// </summary>
        private class PrincipalDoChamador : DelegatingHandler
        {
            public PrincipalDoChamador(HttpMessageHandler interno) : base(interno) { }

            protected override System.Threading.Tasks.Task<HttpResponseMessage> SendAsync(HttpRequestMessage pedido, System.Threading.CancellationToken cancelamento)
            {
                var principal = System.Threading.Thread.CurrentPrincipal;
                try { return base.SendAsync(pedido, cancelamento); }
                finally { System.Threading.Thread.CurrentPrincipal = principal; }
            }
        }

        /// <summary>Runs SQL on a connection of its own; the first column of the first row, if any.</summary>
        public object Sql(string sql)
        {
            using (var cn = new SqlConnection(ConfigurationManager.ConnectionStrings["Seguranca"].ConnectionString))
            {
                cn.Open();
                return new SqlCommand(sql, cn).ExecuteScalar();
            }
        }

        /// <summary>Runs an INSERT; the new row's identity.</summary>
        public int Id(string insert) => Convert.ToInt32(Sql(insert + "; SELECT SCOPE_IDENTITY()"));

        /// <summary>A sale (vendames) with the next sale number and these columns; its idVenda.</summary>
        public int NovaVenda(string colunas, string valores) =>
            Convert.ToInt32(Sql("DECLARE @venda INT = (SELECT ISNULL(MAX(idVenda), 0) + 1 FROM vendames); " +
                                $"INSERT INTO vendames (idVenda, {colunas}) VALUES (@venda, {valores}); SELECT @venda"));

        /// <summary>
        /// Moves the control sequence (sequenciacontrole) that the program numbers its sales from
        /// past the sale numbers that the tests gave their sales by hand (NovaVenda).
        /// </summary>
        public void SequenciaAposVendas(string marca) =>
            Sql("SET IDENTITY_INSERT sequenciacontrole ON; INSERT INTO sequenciacontrole (idsequencia, dsprocedimento) " +
                "SELECT (SELECT ISNULL(MAX(idvenda), 0) FROM vendames) + (SELECT ISNULL(MAX(idsequencia), 0) FROM sequenciacontrole) + 1, 'TESTE " + marca + "'; " +
                "SET IDENTITY_INSERT sequenciacontrole OFF");

        public DataTable Tabela(string sql)
        {
            var dt = new DataTable();
            using (var cn = new SqlConnection(ConfigurationManager.ConnectionStrings["Seguranca"].ConnectionString))
                new SqlDataAdapter(sql, cn).Fill(dt);
            return dt;
        }

        /// <summary>A user with this login and password; its id.</summary>
        public int NovoUsuario(string login, string senha, int idunidade = 0)
        {
            return Convert.ToInt32(Sql($"INSERT INTO usuarios (nmusuario, dssenha, idunidade, flativo) VALUES ('{login}', '{Seguranca.cUsuario.HashSenha(senha)}', {(idunidade == 0 ? "NULL" : idunidade.ToString())}, 1); SELECT SCOPE_IDENTITY()"));
        }

        /// <summary>POST /Token as a client does; the answer's status and body.</summary>
        public (HttpStatusCode status, JObject corpo) PedeToken(string login, string senha)
        {
            var resposta = Api.PostAsync("Token", new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "password"),
                new System.Collections.Generic.KeyValuePair<string, string>("username", login),
                new System.Collections.Generic.KeyValuePair<string, string>("password", senha),
            })).Result;
            return (resposta.StatusCode, JObject.Parse(resposta.Content.ReadAsStringAsync().Result));
        }

        /// <summary>A new user with this login, signed in; its bearer token.</summary>
        public string Entra(string login, string senha = "segredo")
        {
            NovoUsuario(login, senha);
            return (string)PedeToken(login, senha).corpo["access_token"];
        }

        /// <summary>Sends the body as JSON (none when null) with the user's bearer token; the answer's status and body.</summary>
        public (HttpStatusCode status, string corpo) Envia(HttpMethod metodo, string url, object corpo, string token)
        {
            var pedido = Pedido(metodo, url, token);
            if (corpo != null)
                pedido.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(corpo), System.Text.Encoding.UTF8, "application/json");
            var resposta = Api.SendAsync(pedido).Result;
            return (resposta.StatusCode, resposta.Content?.ReadAsStringAsync().Result ?? "");
        }

        /// <summary>A request carrying the user's bearer token.</summary>
        public HttpRequestMessage Pedido(HttpMethod metodo, string url, string token)
        {
            var pedido = new HttpRequestMessage(metodo, url);
            if (token != null)
                pedido.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            return pedido;
        }

        public void Dispose()
        {
            PararServicos();
            Api.Dispose();
            if (!servidor.HasExited)
                servidor.Kill();
        }

        private static int PortaLivre()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        private static string RaizDoRepositorio([System.Runtime.CompilerServices.CallerFilePath] string arquivo = "")
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(arquivo));
        }
    }

    [CollectionDefinition("banco")]
    public class ColecaoBanco : ICollectionFixture<Banco> { }
}
