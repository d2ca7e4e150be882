using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Mail;

namespace API.Model
{
    /// <summary>
    /// A mail (to: addresses separated by "," or ";", subject, message in HTML, optional logo
    /// image URL) and the SMTP clients of the two accounts the API sends from, as Web.config
    /// sets them: the invoices' (smtpgmail, portagmail, sslgmail, fromFatura, passwordFatura)
    /// and the operator's (smtpFRT_AWS, portaFRT_AWS, userFRT_AWS, passwordFRT_AWS, emailFRT;
    /// over SSL).
    /// </summary>
    public class Email
    {
        public string to { get; set; }
        public string from { get; set; }
        public string subject { get; set; }
        public string message { get; set; }
        public string logo { get; set; }

        /// <summary>The invoices' account: sets email.from and returns its client.</summary>
        public SmtpClient ConfiguracaoDeEnvio(Email email)
        {
            var cfg = ConfigurationManager.AppSettings;
            email.from = cfg["fromFatura"];
            return new SmtpClient
            {
                Credentials = new NetworkCredential(cfg["fromFatura"], cfg["passwordFatura"]),
                Host = cfg["smtpgmail"],
                Port = Convert.ToInt32(cfg["portagmail"]),
                EnableSsl = cfg["sslgmail"] == "true"
            };
        }

        /// <summary>The operator's account, which the financing collections go out from: sets email.from and returns its client.</summary>
        public SmtpClient ConfiguracaoEnvioFinanciamento(Email email)
        {
            var cfg = ConfigurationManager.AppSettings;
            email.from = cfg["emailFRT"];
            return new SmtpClient
            {
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(cfg["userFRT_AWS"], cfg["passwordFRT_AWS"]),
                Host = cfg["smtpFRT_AWS"],
                Port = Convert.ToInt32(cfg["portaFRT_AWS"]),
                EnableSsl = true
            };
        }

        /// <summary>
        /// Sends this mail through the invoices' account; false (and the error logged) when it
        /// could not be sent. dados: the invoice the mail is about, named in the log.
        /// </summary>
        public bool EnviaEmail(Dictionary<string, string> dados)
        {
            try
            {
                using (SmtpClient cliente = ConfiguracaoDeEnvio(this))
                using (MailMessage mensagem = new MailMessage())
                {
                    foreach (string para in (to ?? "").Replace(";", ",").Split(','))
                    {
                        if (!string.IsNullOrWhiteSpace(para))
                            mensagem.To.Add(new MailAddress(para.Trim()));
                    }
                    mensagem.From = new MailAddress(from, from);
                    mensagem.Subject = subject;
                    mensagem.Body = (string.IsNullOrEmpty(logo) ? "" : $"<img src='{logo}'><br />") + message;
                    mensagem.IsBodyHtml = true;
                    cliente.Send(mensagem);
                }
                return true;
            }
            catch (Exception ex)
            {
                string fatura = "";
                dados?.TryGetValue("fatura", out fatura);
                Utils.GravarErro($"Email da fatura {fatura} para {to} não enviado: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Mails an error notice through the invoices' account to para, or to the operator's
        /// address (emailFRT) when para is empty; a failure to send is only logged.
        /// </summary>
        public void EnviarAvisoDeErro(string para, string mensagem)
        {
            try
            {
                using (SmtpClient cliente = ConfiguracaoDeEnvio(this))
                using (MailMessage aviso = new MailMessage())
                {
                    aviso.To.Add(new MailAddress(string.IsNullOrEmpty(para) ? ConfigurationManager.AppSettings["emailFRT"] : para));
                    aviso.From = new MailAddress(from, from);
                    aviso.Subject = "Aviso de erro da API";
                    aviso.Body = mensagem;
                    aviso.IsBodyHtml = true;
                    cliente.Send(aviso);
                }
            }
            catch (Exception ex)
            {
                Utils.GravarErro($"Aviso de erro não enviado: {ex.Message} - {mensagem}");
            }
        }
    }
}
