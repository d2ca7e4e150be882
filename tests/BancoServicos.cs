using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>
    /// The fixture's outside services and host, each started on free ports the first time a test
    /// asks for it: the services stand-in (stubs/services: HTTP APIs and SMTP) with the ws rows
    /// and the mail settings pointed at it, and the program as it runs (nginx in front of
    /// fastcgi-mono-server4, serving a copy of the API's build whose Web.config points at the
    /// stand-ins), for the jobs that need the ASP.NET host.
    /// </summary>
    public partial class Banco
    {
        /// <summary>The port of the services stand-in that the seed rows (ws) name.</summary>
        private const string PortaPadraoServicos = "127.0.0.1:9100";

        private Process servicos, fastcgi;
        private string urlServicos, certificado, pastaPrograma;
        private int portaSmtp, pidNginx;
        private HttpClient programa;

        /// <summary>The services stand-in's base URL ("http://127.0.0.1:port/"), started on first use.</summary>
        public string Servicos
        {
            get
            {
                lock (this)
                {
                    if (urlServicos == null)
                        IniciaServicos();
                    return urlServicos;
                }
            }
        }

        /// <summary>The mail that the SMTP stand-in kept (de, para, assunto, corpo).</summary>
        public JArray Mensagens() => JArray.Parse(GetServicos("smtp/mensagens"));

        /// <summary>GET on the services stand-in; the body.</summary>
        public string GetServicos(string caminho)
        {
            using (var http = new HttpClient())
                return http.GetStringAsync(Servicos + caminho).Result;
        }

        /// <summary>The program as it runs (nginx + fastcgi-mono-server4) on this fixture's stand-ins, started on first use.</summary>
        public HttpClient Programa
        {
            get
            {
                lock (this)
                {
                    if (programa == null)
                        IniciaPrograma();
                    return programa;
                }
            }
        }

        private void IniciaServicos()
        {
            int porta = PortaLivre();
            portaSmtp = PortaSmtpLivre();
            servicos = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(Raiz, "stubs", "services", "bin", "ServicesStub.dll")}\" {porta} {portaSmtp}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string linha;
            while ((linha = servicos.StandardOutput.ReadLine()) != null && !linha.StartsWith("ready")) { }
            if (linha == null)
                throw new InvalidOperationException("the services stand-in did not start");
            urlServicos = $"http://127.0.0.1:{porta}/";

            Sql($"UPDATE ws SET dsurl = REPLACE(dsurl, '{PortaPadraoServicos}/', '127.0.0.1:{porta}/'), dsurl2 = REPLACE(dsurl2, '{PortaPadraoServicos}/', '127.0.0.1:{porta}/')");

            // Mono hands out a new copy of appSettings on each read: the loaded section's settings are
            // changed (their read-only flag cleared, as for the connection strings) to point the mail at the stand-in.
            object sistema = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var secao = ((Configuration)sistema.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sistema)).AppSettings;
            foreach (string chave in new[] { "portagmail", "portaFRT_AWS" })
            {
                foreach (string campo in new[] { "readOnly", "_bReadOnly" })
                    typeof(ConfigurationElement).GetField(campo, BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(secao.Settings[chave], false);
                secao.Settings[chave].Value = portaSmtp.ToString();
            }
            // and the outside URLs set at the default port (UrlPagSeguro) at this one.
            foreach (KeyValueConfigurationElement ajuste in secao.Settings)
                if (ajuste.Value.Contains(PortaPadraoServicos + "/"))
                {
                    foreach (string campo in new[] { "readOnly", "_bReadOnly" })
                        typeof(ConfigurationElement).GetField(campo, BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(ajuste, false);
                    ajuste.Value = ajuste.Value.Replace(PortaPadraoServicos + "/", $"127.0.0.1:{porta}/");
                }

            // The mail sent over SSL (STARTTLS) reaches the stand-in's own certificate: trusted here as it is.
            certificado = GetServicos("smtp/certificado");
            var confiavel = new X509Certificate2(System.Text.Encoding.ASCII.GetBytes(certificado));
            ServicePointManager.ServerCertificateValidationCallback = (s, cert, cadeia, erros) =>
                erros == System.Net.Security.SslPolicyErrors.None || (cert != null && cert.GetCertHashString() == confiavel.GetCertHashString());
        }

        /// <summary>
        /// Serves a copy of the API's build (this test's bin, less the test assemblies, with
        /// Global.asax and a Web.config pointed at the stand-ins) as start.sh does, with the
        /// stand-in's certificate in the host's own Mono trust store.
        /// </summary>
        private void IniciaPrograma()
        {
            _ = Servicos;
            pastaPrograma = Path.Combine(Path.GetTempPath(), "programa-" + Guid.NewGuid().ToString("N"));
            string run = Path.Combine(pastaPrograma, "run"), app = Path.Combine(run, "app"), bin = Path.Combine(app, "bin");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(Path.Combine(run, "tmp"));
            string[] deTeste = { "Tests.", "xunit", "Microsoft.TestPlatform", "Microsoft.VisualStudio", "testhost", "Microsoft.CodeCoverage", "NuGet." };
            foreach (string arquivo in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                if (!deTeste.Any(p => Path.GetFileName(arquivo).StartsWith(p, StringComparison.OrdinalIgnoreCase)))
                    File.Copy(arquivo, Path.Combine(bin, Path.GetFileName(arquivo)));
            File.Copy(Path.Combine(Raiz, "002_API", "Global.asax"), Path.Combine(app, "Global.asax"));

            XDocument config = XDocument.Load(Path.Combine(Raiz, "002_API", "Web.config"));
            foreach (XElement cs in config.Root.Element("connectionStrings").Elements("add"))
                cs.SetAttributeValue("connectionString", ConfigurationManager.ConnectionStrings["Seguranca"].ConnectionString);
            foreach (XElement ajuste in config.Root.Element("appSettings").Elements("add")
                         .Where(a => (string)a.Attribute("key") == "portagmail" || (string)a.Attribute("key") == "portaFRT_AWS"))
                ajuste.SetAttributeValue("value", portaSmtp);
            foreach (XElement ajuste in config.Root.Element("appSettings").Elements("add")
                         .Where(a => ((string)a.Attribute("value") ?? "").Contains(PortaPadraoServicos + "/")))
                ajuste.SetAttributeValue("value", ((string)ajuste.Attribute("value")).Replace(PortaPadraoServicos + "/", urlServicos.Substring("http://".Length)));
            config.Save(Path.Combine(app, "Web.config"));

            string confianca = Path.Combine(pastaPrograma, "mono", ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(confianca);
            File.WriteAllText(Path.Combine(confianca, "stand-in.pem"), certificado);
            var hash = Process.Start(new ProcessStartInfo("openssl", $"x509 -hash -noout -in \"{Path.Combine(confianca, "stand-in.pem")}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string nome = hash.StandardOutput.ReadToEnd().Trim();
            hash.WaitForExit();
            File.Move(Path.Combine(confianca, "stand-in.pem"), Path.Combine(confianca, nome + ".0"));

            int http = PortaLivre(), fcgi = PortaLivre();
            var inicio = new ProcessStartInfo("fastcgi-mono-server4", $"/applications=/:{app} /socket=tcp:127.0.0.1:{fcgi}") { UseShellExecute = false };
            inicio.EnvironmentVariables["MONO_IOMAP"] = "all";
            inicio.EnvironmentVariables["TMPDIR"] = Path.Combine(run, "tmp");
            inicio.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(pastaPrograma, "mono");
            fastcgi = Process.Start(inicio);

            string nginx = File.ReadAllText(Path.Combine(Raiz, "nginx.conf")).Replace("@ROOT@", pastaPrograma).Replace("@HTTP@", http.ToString()).Replace("@FCGI@", fcgi.ToString());
            File.WriteAllText(Path.Combine(run, "nginx.conf"), nginx);
            Process.Start(new ProcessStartInfo("nginx", $"-c \"{Path.Combine(run, "nginx.conf")}\"") { UseShellExecute = false }).WaitForExit();
            string pid = Path.Combine(run, "nginx.pid");
            for (int i = 0; i < 50 && !(File.Exists(pid) && new FileInfo(pid).Length > 0); i++)
                Thread.Sleep(100);
            pidNginx = int.Parse(File.ReadAllText(pid).Trim());
            programa = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{http}/"), Timeout = TimeSpan.FromMinutes(2) };
            // nginx answers 502 until fastcgi-mono-server4 listens and the application has started
            for (int i = 0; i < 300 && programa.GetAsync("api/Usuarios").Result.StatusCode == HttpStatusCode.BadGateway; i++)
                Thread.Sleep(100);
        }

        /// <summary>A free port below 32768: the code reads the SMTP ports with Convert.ToInt16.</summary>
        private static int PortaSmtpLivre()
        {
            var sorteio = new Random();
            while (true)
            {
                int porta = sorteio.Next(20000, 32000);
                var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, porta);
                try { l.Start(); l.Stop(); return porta; }
                catch (System.Net.Sockets.SocketException) { }
            }
        }

        private void PararServicos()
        {
            programa?.Dispose();
            if (pidNginx != 0)
                Process.Start(new ProcessStartInfo("kill", pidNginx.ToString()) { UseShellExecute = false }).WaitForExit();
            if (fastcgi != null && !fastcgi.HasExited)
                fastcgi.Kill();
            if (servicos != null && !servicos.HasExited)
                servicos.Kill();
            if (pastaPrograma != null)
                try { Directory.Delete(pastaPrograma, true); } catch (IOException) { }
        }
    }
}
