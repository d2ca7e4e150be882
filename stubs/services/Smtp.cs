// Stand-in for the SMTP servers that the API sends mail through (invoices, notices, NFS-e
// reports): plain SMTP with STARTTLS (self-signed certificate) for clients that force SSL; no
// authentication asked. Keeps each message; GET /smtp/mensagens lists them (decoded).
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace ServicesStub;

public record Mensagem(string de, List<string> para, string assunto, string corpo, DateTime recebida);

public class Smtp(int porta)
{
    private readonly List<Mensagem> mensagens = new();
    private readonly X509Certificate2 certificado = Certificado();

    public void Map(WebApplication app)
    {
        app.MapGet("/smtp/mensagens", () => { lock (mensagens) return mensagens.ToList(); });
        app.MapGet("/smtp/certificado", () => Results.Text(certificado.ExportCertificatePem()));
    }

    /// <summary>
    /// Mono's SmtpClient speaks TLS 1.0 only, which OpenSSL 3 refuses at its default security
    /// level: lets this process's OpenSSL take it. Must run before the first use of crypto.
    /// </summary>
    public static void AceitaTls10()
    {
        string conf = Path.Combine(Path.GetTempPath(), "servicesstub-openssl.cnf");
        File.WriteAllText(conf, "openssl_conf = conf\n[conf]\nssl_conf = ssl\n[ssl]\nsystem_default = tls\n[tls]\nMinProtocol = TLSv1\nCipherString = DEFAULT:@SECLEVEL=0\n");
        setenv("OPENSSL_CONF", conf, 1);
    }

    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern int setenv(string nome, string valor, int substitui);

    public void Start()
    {
        var listener = new TcpListener(IPAddress.Loopback, porta);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var cliente = listener.AcceptTcpClient();
                new Thread(() => { using (cliente) try { Atende(cliente.GetStream()); } catch (Exception e) { Console.Error.WriteLine("smtp: " + e.Message + " " + e.InnerException?.Message); } }) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    private void Atende(Stream stream)
    {
        var leitor = new StreamReader(stream, Encoding.Latin1);
        var escritor = new StreamWriter(stream, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true };
        escritor.WriteLine("220 127.0.0.1 ESMTP stand-in");
        string de = "";
        var para = new List<string>();
        bool tls = false;
        string linha;
        while ((linha = leitor.ReadLine()) != null)
        {
            string comando = linha.Split(' ')[0].ToUpperInvariant();
            switch (comando)
            {
                case "EHLO":
                    escritor.WriteLine("250-127.0.0.1");
                    if (!tls) escritor.WriteLine("250-STARTTLS");
                    escritor.WriteLine("250 8BITMIME");
                    break;
                case "HELO": escritor.WriteLine("250 127.0.0.1"); break;
                case "STARTTLS":
                    escritor.WriteLine("220 ready to start TLS");
                    var ssl = new SslStream(stream);
                    ssl.AuthenticateAsServer(new SslServerAuthenticationOptions { ServerCertificate = certificado, EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12 });
                    // The sender and recipients given before STARTTLS are kept, while RFC 3207 has
                    // the server forget what the client said before the handshake.
                    stream = ssl; tls = true;
                    leitor = new StreamReader(stream, Encoding.Latin1);
                    escritor = new StreamWriter(stream, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true };
                    break;
                case "MAIL": de = Endereco(linha); para.Clear(); escritor.WriteLine("250 OK"); break;
                // RCPT is taken with no MAIL before it, and DATA with no recipient, which an SMTP
                // server refuses with 503.
                case "RCPT": para.Add(Endereco(linha)); escritor.WriteLine("250 OK"); break;
                case "DATA":
                    escritor.WriteLine("354 end with <CRLF>.<CRLF>");
                    var dados = new StringBuilder();
                    while ((linha = leitor.ReadLine()) != null && linha != ".")
                        dados.Append(linha.StartsWith("..") ? linha.Substring(1) : linha).Append("\r\n");
                    var (assunto, corpo) = Decodifica(dados.ToString());
                    lock (mensagens) mensagens.Add(new Mensagem(de, para.ToList(), assunto, corpo, DateTime.Now));
                    escritor.WriteLine("250 OK: kept");
                    break;
                case "RSET": de = ""; para.Clear(); escritor.WriteLine("250 OK"); break;
                case "NOOP": escritor.WriteLine("250 OK"); break;
                case "QUIT": escritor.WriteLine("221 bye"); return;
                default: escritor.WriteLine("502 not implemented"); break;
            }
        }
    }

    private static string Endereco(string linha)
    {
        var m = Regex.Match(linha, "<([^>]*)>");
        return m.Success ? m.Groups[1].Value : linha.Substring(linha.IndexOf(':') + 1).Trim();
    }

    /// <summary>The subject and the body of a single-part message, decoded (RFC 2047 words; base64 or quoted-printable body).</summary>
    private static (string, string) Decodifica(string mensagem)
    {
        int fim = mensagem.IndexOf("\r\n\r\n");
        string cabecalho = Regex.Replace(fim < 0 ? mensagem : mensagem.Substring(0, fim), "\r\n[ \t]+", " ");
        string corpo = fim < 0 ? "" : mensagem.Substring(fim + 4);
        string Campo(string nome) => Regex.Match(cabecalho, $"^{nome}:[ \t]*(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value.TrimEnd('\r');
        var charset = Regex.Match(Campo("Content-Type"), "charset=\"?([^\";]+)", RegexOptions.IgnoreCase);
        var codificacao = charset.Success ? Encoding.GetEncoding(charset.Groups[1].Value) : Encoding.UTF8;
        string transferencia = Campo("Content-Transfer-Encoding").ToLowerInvariant();
        byte[] bytes = transferencia == "base64" ? Convert.FromBase64String(Regex.Replace(corpo, "\\s", ""))
            : transferencia == "quoted-printable" ? QuotedPrintable(corpo.Replace("=\r\n", ""))
            : Encoding.Latin1.GetBytes(corpo);
        string assunto = Regex.Replace(Campo("Subject"), @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=\s*", m =>
        {
            var enc = Encoding.GetEncoding(m.Groups[1].Value);
            return m.Groups[2].Value.ToUpperInvariant() == "B" ? enc.GetString(Convert.FromBase64String(m.Groups[3].Value))
                : enc.GetString(QuotedPrintable(m.Groups[3].Value.Replace('_', ' ')));
        });
        return (assunto, codificacao.GetString(bytes).TrimEnd('\r', '\n'));
    }

    private static byte[] QuotedPrintable(string texto)
    {
        var saida = new List<byte>();
        for (int i = 0; i < texto.Length; i++)
        {
            if (texto[i] == '=' && i + 2 < texto.Length && Uri.IsHexDigit(texto[i + 1]) && Uri.IsHexDigit(texto[i + 2]))
            {
                saida.Add(Convert.ToByte(texto.Substring(i + 1, 2), 16));
                i += 2;
            }
            else
                saida.Add((byte)texto[i]);
        }
        return saida.ToArray();
    }

    private static X509Certificate2 Certificado()
    {
        using var rsa = RSA.Create(2048);
        var pedido = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        san.AddDnsName("127.0.0.1");
        pedido.CertificateExtensions.Add(san.Build());
        using var cert = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }
}
