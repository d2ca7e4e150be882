using API.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Net.Mail;
using System.Net.Mime;
using System.Data;
using Seguranca;

namespace API.Controller
{
    [RoutePrefix("FaturaCliente")]
    public class FaturaClienteController : ApiController
    {
        /// <summary>
        /// Sends one e-mail per invoice from ListaFaturasDisponiveis. A sent invoice is recorded
        /// and flagged. A blank address or a failed send is recorded as not sent.
        /// </summary>
        [HttpPost]
        [Route("EnviarConfirmacaoFatura")]
        public void EnviarConfirmacaoFatura()
        {
            try
            {
                funcoes.GravarErro("Enviar confirmação Fatura: Inicio");
                List<Dictionary<string, string>> faturasNaoEnviadas = new List<Dictionary<string, string>>();
                string subject = "";
                string body = "";
                FaturaCliente fatura = new FaturaCliente();
                List<Dictionary<string, string>> listaPlano = fatura.ListaFaturasDisponiveis();
                Email email = new Email();
                List<int> clientes = new List<int>();
                string emailCliente = "";
                string titulo = "";
                string faturasPortugues = "";
                int ident = 0;
                // A failed parameter lookup is only printed. emailCliente then stays "", so the
                // online-invoice link block is skipped for every item.
                try
                {
                    cParametros oPara = new cParametros();
                    oPara.addWhere("nmparametro", "Servidor");
                    oPara.CarregarObj();
                    emailCliente = oPara.vlparametro;
                    oPara.fechaTransacao();
                }
                catch (Exception x)
                {
                    Console.WriteLine(String.Format("erro enviar faturas: {0} - {1}", x.Message, x));
                }


                /*Enviar email*/
                foreach (Dictionary<string, string> item in listaPlano)
                {
                    // Items without an address are recorded as not sent, and no send is attempted.
                    if (!String.IsNullOrWhiteSpace(item["email"]))
                    {
                        faturasPortugues = "";
                        titulo = item["tipotitulo"] == "FATURA" ? "Sua fatura de comissão e/ou de pagamento" : "Os boletos para pagamento";
                        subject = item["subject"];
                        // The subject only gets #VENCIMENTO. The body also gets #TITULO.
                        subject = subject.Replace("#VENCIMENTO", item["vencimento"]);
                        body = item["body"];
                        body = body.Replace("#VENCIMENTO", item["vencimento"]).Replace("#TITULO", titulo);
                        // This is an exact, case-sensitive match on the "Servidor" parameter
                        // value.
                        if (emailCliente == "LANRAVEX")
                        {
                            // Both links carry the same derived value. For example, client 45
                            // gives 45 * 123 = 5535.
                            ident = Convert.ToInt32(item["idcliente"]) * 123;
                            faturasPortugues = String.Format("<table border=\"1\" cellpadding=\"1\" cellspacing=\"1\" style=\"width:500px\">\r\n\t                                    <thead>\r\n\t\t                                    <tr>\r\n\t\t\t                                    <th scope=\"col\">\r\n\t\t\t                                    <h2 style=\"text-align:center\"><strong>FATURA ONLINE</strong></h2>\r\n\t\t\t                                    </th>\r\n\t\t                                    </tr>\r\n\t                                    </thead>\r\n\t                                    <tbody>\r\n\t\t                                    <tr>\r\n\t\t\t                                    <td>\r\n\t\t\t                                    <p style=\"text-align:center\"><a href=\"http://portal.example/impressaofatura.aspx?cliente={0}\">Fatura em Português</a></p>\r\n\t\t\t                                    </td>\r\n\t\t                                    </tr>\r\n\t\t                                    <tr>\r\n\t\t\t                                    <td>\r\n\t\t\t                                    <p style=\"text-align:center\"><a href=\"http://portal.example/impresionfactura.aspx?cliente={1}\">Factura en Español</a></p>\r\n\t\t\t                                    </td>\r\n\t\t                                    </tr>\r\n\t                                    </tbody>\r\n                                    </table>\r\n                                    ", ident, ident);
                            body += faturasPortugues;
                        }
                        // The address is stored as stripped, so the sent record matches what was
                        // actually used.
                        email.to = item["email"].Replace("?", "").Replace("!", "");
                        email.subject = subject;
                        email.message = body;
                        if (email.EnviaEmail(item))
                        {
                            cFaturasEnviadas fat = new cFaturasEnviadas();
                            // fatAux is built on fat's transaction, so the sent record and the
                            // flenviado update commit or roll back together.
                            FaturaCliente fatAux = new FaturaCliente(fat.trasacao);
                            try
                            {
                                fat.idCliente = Convert.ToInt32(item["idcliente"]);
                                fat.fatura = Convert.ToInt32(item["fatura"]);
                                fat.tipoFatura = item["tipotitulo"].ToString();
                                fat.vencimento = Convert.ToDateTime(item["dtvencimento"]);
                                fat.email = email.to;
                                fat.dataEnvio = DateTime.Now;
                                fat.InsertObj(1, true);
                                fatAux.addCampo("flenviado", 1, true);
                                // The flag update is keyed on "idfatura", while the sent record
                                // stores "fatura".
                                fatAux.addWhere("nrfatura", Convert.ToInt32(item["idfatura"]));
                                fatAux.Update(1);
                                fat.fechaTransacao();

                            }
                            catch (Exception)
                            {

                                // By now the e-mail has already gone out. Only the database writes
                                // are undone, and the failure is not logged.
                                fat.cancelaTransacao();
                            }
                            // This runs only after a successful send. On the other paths, the next
                            // item overwrites to, subject and message.
                            LimpaPropriedades(email);
                        }

                        else
                        {
                            faturasNaoEnviadas.Add(item);
                            GravaFaturasNaoEnviadas(item);
                        }

                    }
                    else
                    {
                        faturasNaoEnviadas.Add(item);
                        GravaFaturasNaoEnviadas(item);
                    }

                }
                if (faturasNaoEnviadas.Count > 0)
                {
                    FaturasNaoEnviadas(faturasNaoEnviadas);
                }

                funcoes.GravarErro("Enviar confirmação Fatura: FIM");
            }
            catch (Exception ex)
            {

                funcoes.GravarErro("Enviar confirmação Fatura: Erro: " + ex.Message);
                // The exception is logged and then rethrown, so the caller sees the failure. Items
                // processed before it keep their records.
                throw;
            }

        }

        /// <summary>
        /// Finds overdue invoices and sends one notice per client. The StringBuilder is a fresh
        /// buffer for the table rows.
        /// </summary>
        [HttpPost]
        [Route("AvisoDeFaturaVencidas")]
        public void EnviaAvisoFaturasVencidas()
        {
            funcoes.GravarErro("Aviso Faturas Vencidas INICIO");
            FaturaCliente FaturaCliente = new FaturaCliente();
            StringBuilder body = new StringBuilder();
            List<Dictionary<string, string>> faturasVencidas = new List<Dictionary<string, string>>();
            faturasVencidas = FaturaCliente.BuscarFaturasVencidas();
            funcoes.GravarErro(String.Format("Faturas Vencidas: {0}", faturasVencidas.Count));
            EnviaAvisoFaturasVencidas(faturasVencidas, body);
            funcoes.GravarErro("Aviso Faturas Vencidas termino");
            // A blank line separates runs in the log.
            funcoes.GravarErro(" ");

        }

        [HttpPost]
        [Route("ListaFaturasAPI/")]
        [AuthorizeAttribute]
        public FaturaCliente.RetornoFatura ListaFaturasAPI([FromBody]cFaturaCliente.ParametrosManuaisAPI parametros)
        {
            cFaturaCliente cFatura = new cFaturaCliente();
            FaturaCliente.RetornoFatura retorno = new FaturaCliente.RetornoFatura();
            List<FaturaCliente.FaturaAPI> listaFaturas = new List<FaturaCliente.FaturaAPI>();

            try
            {
                DataTable lista = cFatura.ListaFaturasAPI(parametros);

                if (lista.Rows.Count > 0)
                {
                    for (int i = 0; i < lista.Rows.Count; i++)
                    {

                        // Situacao is 1 when any nonzero amount was paid and saldo is zero. For
                        // example, valorpago 100 with saldo 0 gives 1, and valorpago 0 with saldo
                        // 0 gives 0. A DBNull in any converted column throws, which is logged and
                        // rethrown below.
                        FaturaCliente.FaturaAPI fatura = new FaturaCliente.FaturaAPI
                        {
                            FaturaNumero = Convert.ToInt32(lista.Rows[i]["nrfatura"]),
                            FaturaValor = Convert.ToDecimal(lista.Rows[i]["vlfatura"]),
                            ClienteId = Convert.ToInt32(lista.Rows[i]["idcliente"]),
                            Cliente = lista.Rows[i]["dscliente"].ToString(),
                            Emissor = lista.Rows[i]["dsusuario"].ToString(),
                            DataInicial = Convert.ToDateTime(lista.Rows[i]["dtinicial"]).ToString("dd/MM/yyyy"),
                            DataFinal = Convert.ToDateTime(lista.Rows[i]["dtfinal"]).ToString("dd/MM/yyyy"),
                            DataVencimento = Convert.ToDateTime(lista.Rows[i]["dtvencimento"]).ToString("dd/MM/yyyy"),
                            DataEmissao = Convert.ToDateTime(lista.Rows[i]["dtemissao"]).ToString("dd/MM/yyyy HH:mm:ss"),
                            Situacao = (Convert.ToDecimal(lista.Rows[i]["valorpago"]) < decimal.Zero || Convert.ToDecimal(lista.Rows[i]["valorpago"]) > decimal.Zero) && Convert.ToDecimal(lista.Rows[i]["saldo"]) == decimal.Zero ? 1 : 0,
                            Pago = Convert.ToDecimal(lista.Rows[i]["valorpago"]),
                            Saldo = Convert.ToDecimal(lista.Rows[i]["saldo"]),
                            Tarifas = Convert.ToDecimal(lista.Rows[i]["vltarifas"]),
                            Taxas = Convert.ToDecimal(lista.Rows[i]["vltaxas"]),
                            TaxasDU = Convert.ToDecimal(lista.Rows[i]["vltaxasdu"]),
                            Repassado = Convert.ToDecimal(lista.Rows[i]["vlrepassado"]),
                            CCFinanciado = Convert.ToDecimal(lista.Rows[i]["vlccfinanciado"]),
                            Entrada = Convert.ToDecimal(lista.Rows[i]["vlentrada"]),
                            Impostos = Convert.ToDecimal(lista.Rows[i]["vlimpostos"]),
                            Reembolso = Convert.ToDecimal(lista.Rows[i]["vlreembolsos"])
                        };                       

                        listaFaturas.Add(fatura);
                    }
                }
            }
            catch (Exception ex)
            {
                funcoes.GravarErro("ListaFaturasAPI: Erro: " + ex.Message);
                throw;
            }

            // This is always 200, including when no invoices match.
            retorno.StatusCode = (int)HttpStatusCode.OK;
            retorno.Fatura = listaFaturas;

            return retorno;

        }

        [HttpGet]
        [Route("ListaItensFatura/{Fatura}")]
        [AuthorizeAttribute]
        public FaturaCliente.ItensFaturaAPI ListaItensFaturaAPI(int Fatura)
        {

            cFaturaCliente cFatura = new cFaturaCliente();
            FaturaCliente.ItensFaturaAPI retorno = new FaturaCliente.ItensFaturaAPI();
            List<FaturaCliente.ItensFatura> listaItem = new List<FaturaCliente.ItensFatura>();

            try
            {
                DataTable lista = cFatura.ListaItensFaturasAPI(Fatura);

                if (lista.Rows.Count > 0)
                {
                    for (int i = 0; i < lista.Rows.Count; i++)
                    {

                        // A missing DataIn becomes "0001/01/01", which is year first, unlike the
                        // dd/MM/yyyy used for real dates.
                        FaturaCliente.ItensFatura itens = new FaturaCliente.ItensFatura()
                        {
                            VendaId = Convert.ToInt32(lista.Rows[i]["idvenda"]),
                            Pax = lista.Rows[i]["Pax"].ToString(),
                            Bilhete = lista.Rows[i]["Bilhete"].ToString(),
                            LocalizadorPortal = lista.Rows[i]["LocPortal"].ToString(),
                            Emissor = lista.Rows[i]["NomeEmissor"].ToString(),
                            Descricao = lista.Rows[i]["Descricao"].ToString(),
                            DataIn = lista.Rows[i]["DataIn"] != DBNull.Value ? Convert.ToDateTime(lista.Rows[i]["DataIn"]).ToString("dd/MM/yyyy") : "0001/01/01",                            
                            Taxas = Convert.ToDecimal(lista.Rows[i]["Taxas"]),
                            TaxaDU = Convert.ToDecimal(lista.Rows[i]["TaxasDu"]),
                            Repassado = Convert.ToDecimal(lista.Rows[i]["TotalRepasse"]),
                            CCFinanciado = Convert.ToDecimal(lista.Rows[i]["PagoCartao"]),
                            ValorDevido = Convert.ToDecimal(lista.Rows[i]["TotalDevido"])

                        };

                        // A null DataOut leaves the property unset instead of using a placeholder.
                        if (lista.Rows[i]["DataOut"] != DBNull.Value)
                        {
                            itens.DataOut = Convert.ToDateTime(lista.Rows[i]["DataOut"]).ToString("dd/MM/yyyy");
                        }

                        listaItem.Add(itens);
                    }
                }
            }
            catch (Exception ex)
            {
                funcoes.GravarErro("ListaItensFaturaAPI: Erro: " + ex.Message);
                throw;
            }
            // The requested number is echoed even when the item list is empty.
            retorno.Fatura = Fatura;
            retorno.Itens = listaItem;

            return retorno;
        }


        #region Metodos Privados
        /// <summary>
        /// Expects the rows grouped by client, since a change of "cliente" flushes the group. A
        /// client whose rows are split gets one notice per run. The seeds come from the first row,
        /// so the first group is not sent empty.
        /// </summary>
        private void EnviaAvisoFaturasVencidas(List<Dictionary<string, string>> faturasVencidas, StringBuilder body)
        {
            int idClienteAnterior = faturasVencidas.Count > 0 ? Convert.ToInt32(faturasVencidas[0]["cliente"]) : 0;
            string emailClienteAnterior = faturasVencidas.Count > 0 ? Convert.ToString(faturasVencidas[0]["email"]) : "";
            string assunto = faturasVencidas.Count > 0 ? Convert.ToString(faturasVencidas[0]["assunto"]) : "";
            string corpo = faturasVencidas.Count > 0 ? Convert.ToString(faturasVencidas[0]["corpo"]) : "";
            List<DadosFatura> fats = new List<DadosFatura>();
            List<string> vencimento = new List<string>();
            DadosFatura dados = new DadosFatura();
            try
            {
                foreach (Dictionary<string, string> item in faturasVencidas)
                {
                  try
                  {
                    // The previous group is sent before its buffers are cleared for the new
                    // client.
                    if (Convert.ToInt32(item["cliente"]) != idClienteAnterior)
                    {
                        EnviarAvisoFaturasVencidas(body, emailClienteAnterior, assunto, corpo, fats, idClienteAnterior, vencimento);
                        idClienteAnterior = Convert.ToInt32(item["cliente"]);
                        emailClienteAnterior = Convert.ToString(item["email"]);
                        assunto = Convert.ToString(item["assunto"]);
                        corpo = Convert.ToString(item["corpo"]);
                        body.Clear();
                        fats.Clear();
                        vencimento.Clear();
                        dados = new DadosFatura();
                    }
                    dados = new DadosFatura();
                    dados.Cliente = Convert.ToInt32(item["cliente"]);
                    dados.Fatura = Convert.ToInt32(item["fatura"]);
                    dados.Email = item["email"];
                    dados.Documento = item["documento"];
                    dados.Vencimento = Convert.ToDateTime(item["vencimentoReal"]);
                    fats.Add(dados);
                    // vencimento stays index-aligned with fats and is parsed back when recording.
                    // "yyy" prints four-digit years in full.
                    vencimento.Add(Convert.ToDateTime(item["vencimentoReal"]).ToString("yyy-MM-dd"));
                    body.Append(MontaLinha(item));
                  }
                  catch (Exception ex)
                  {
                    funcoes.GravarErro("Aviso Faturas Vencidas: Erro: " + ex.Message);
                  }
                }
                // The last group has no following client to trigger it, so it is sent here. An
                // empty list sends nothing.
                if (faturasVencidas.Count > 0)
                {
                    EnviarAvisoFaturasVencidas(body, emailClienteAnterior, assunto, corpo, fats, idClienteAnterior, vencimento);
                    fats.Clear();
                    vencimento.Clear();
                }

            }
            catch (Exception e)
            {
                funcoes.GravarErro("Aviso Faturas Vencidas: Erro: " + e.Message);
            }
        }

        /// <summary>
        /// If the send throws, including the "SEM Email" case, every invoice in the group goes to
        /// FaturasNaoEnviadas. Otherwise each goes to FaturaEnviadas with flvencida = 1.
        /// </summary>
        private void EnviarAvisoFaturasVencidas(StringBuilder body, string emailClienteAnterior, string assunto, string corpo, List<DadosFatura> faturas, int idClienteAnterior, List<string> vencimento)
        {
            string b = MontaTabela(body.ToString());
            try
            {
                EnviarEmail(faturas, emailClienteAnterior, assunto, corpo, b);
                for (int i = 0; i < faturas.Count; i++)
                {
                    FaturaEnviadas fat = new FaturaEnviadas();
                    // Each record has its own transaction. A failed insert is rolled back
                    // silently, and the remaining invoices are still recorded.
                    try
                    {
                        fat.AllClean();
                        fat.idCliente = idClienteAnterior;
                        fat.fatura = faturas[i].Fatura;
                        fat.tipoFatura = "FATURA";
                        // This relies on vencimento[i] belonging to faturas[i].
                        fat.vencimento = Convert.ToDateTime(vencimento[i]);
                        fat.dataEnvio = DateTime.Now;
                        fat.flvencida = 1;
                        fat.email = faturas[i].Email;
                        fat.documento = faturas[i].Documento;
                        fat.InsertObj(1, true);
                        fat.fechaTransacao();
                    }
                    catch (Exception)
                    {

                        fat.cancelaTransacao();
                    }
                }
            }
            catch (Exception)
            {
                for (int i = 0; i < faturas.Count; i++)
                {
                    FaturasNaoEnviadas fat = new FaturasNaoEnviadas();
                    try
                    {
                        fat.AllClean();
                        fat.idCliente = faturas[i].Cliente;
                        fat.fatura = faturas[i].Fatura;
                        fat.tipoFatura = "FATURA";
                        fat.vencimento = Convert.ToDateTime(faturas[i].Vencimento);
                        fat.dataEnvio = DateTime.Now;
                        fat.email = faturas[i].Email;
                        fat.documento = faturas[i].Documento;
                        fat.InsertObj(1, true);
                        fat.fechaTransacao();
                    }
                    catch (Exception)
                    {
                        fat.cancelaTransacao();
                    }
                }
            }
        }

        /// <summary>
        /// Addresses may be separated by ";" or ",". Empty pieces, as from a trailing separator,
        /// are skipped.
        /// </summary>
        public void EnviarEmail(List<DadosFatura> listaFaturas, string emailTo, string assunto, string corpo, string faturas)
        {
            var mailMessage = new MailMessage();
            Email email = new Email();
            SmtpClient cliente = email.ConfiguracaoDeEnvio(email);
            // Only an exactly empty string is rejected here. Any exception from this method makes
            // the caller record the group as not sent.
            if (emailTo == "")
            {
                throw new Exception("SEM Email");
            }
            emailTo = emailTo.Replace(";", ",");
            foreach (var emailStr in emailTo.Split(','))
            {
                if (!string.IsNullOrEmpty(emailStr))
                {
                    mailMessage.To.Add(new MailAddress(emailStr));
                }
            }

            mailMessage.From = new MailAddress(email.from, email.from);
            mailMessage.Subject = assunto;
            // The template body comes first, followed by the invoice table.
            mailMessage.Body = corpo + faturas;
            mailMessage.IsBodyHtml = true;
            mailMessage.IsBodyHtml = true;
            cliente.Send(mailMessage);
            mailMessage.Dispose();
            cliente.Dispose();
        }

        /// <summary>
        /// Sends the notice to the configured fromFatura address itself, using SMTP settings from
        /// AppSettings.
        /// </summary>
        private void FaturasNaoEnviadas(string email, string faturas)
        {
            var mailMessage = new MailMessage();
            var cfgs = ConfigurationManager.AppSettings;
            mailMessage.To.Add(new MailAddress(cfgs["fromFatura"]));
            mailMessage.From = new MailAddress(cfgs["fromFatura"], cfgs["fromFatura"]);
            mailMessage.Subject = "FATURAS VENCIDAS - Email não enviado";
            mailMessage.Body = email + " <p> " + faturas;
            mailMessage.IsBodyHtml = true;
            var smtpClient = new SmtpClient
            {
                Credentials = new NetworkCredential(cfgs["fromFatura"], cfgs["passwordFatura"]),
                Host = cfgs["smtpgmail"],
                Port = Convert.ToInt16(cfgs["portagmail"]),
                EnableSsl = cfgs["sslgmail"] == "true"
            };
            smtpClient.Send(mailMessage);
        }

        /// <summary>
        /// Expects the keys idcliente, fatura, email, tipotitulo and dtvencimento. A missing key or
        /// bad value rolls the insert back without logging.
        /// </summary>
        public static void GravaFaturasNaoEnviadas(Dictionary<string, string> fatura)
        {
            FaturasNaoEnviadas fat = new FaturasNaoEnviadas();
            try
            {
                fat.idCliente = Convert.ToInt32(fatura["idcliente"]);
                fat.fatura = Convert.ToInt32(fatura["fatura"]);
                fat.email = fatura["email"].ToString();
                fat.tipoFatura = fatura["tipotitulo"].ToString();
                fat.vencimento = Convert.ToDateTime(fatura["dtvencimento"]);
                fat.dataEnvio = DateTime.Now;
                fat.InsertObj(1, true);
                fat.fechaTransacao();
            }
            catch (Exception)
            {
                fat.cancelaTransacao();
            }
        }

        /// <summary>
        /// body is the concatenated MontaLinha rows. A null body gives an empty tbody.
        /// </summary>
        private string MontaTabela(string body)
        {
            string style = "style='border:1px black solid;width: 40%;text-align: center;'";
            StringBuilder tabela = new StringBuilder();
            tabela.Append("<table class='table table-striped table-bordered' " + style + ">");
            tabela.Append("<thead>");
            tabela.Append("<tr " + style + "></tr>");
            tabela.Append("<th " + style + ">Fatura</th>");
            tabela.Append("<th " + style + ">Vencimento</th>");
            tabela.Append("<th " + style + ">Valor</th>");
            tabela.Append("</tr>");
            tabela.Append("</thead>");
            tabela.Append("<tbody>");
            tabela.Append(body ?? "");
            tabela.Append("</tbody>");
            tabela.Append("</tbody>");
            tabela.Append("</table>");
            return tabela.ToString();
        }

        /// <summary>
        /// Cell order must match MontaTabela's headers: Fatura, Vencimento, Valor. vencimentoReal
        /// is shown as the raw row string.
        /// </summary>
        private string MontaLinha(Dictionary<string, string> fatura)
        {
            string style = "style='border:1px black solid;width: 40%;text-align: center;'";
            StringBuilder linha = new StringBuilder();
            linha.Append("<tr " + style + ">");
            linha.Append("<td " + style + ">" + fatura["fatura"] + "</td>");
            linha.Append("<td " + style + ">" + fatura["vencimentoReal"] + "</td>");
            linha.Append("<td " + style + ">" + fatura["vlfatura"] + "</td>");
            linha.Append("</tr>");
            return linha.ToString();
        }

        /// <summary>
        /// from and logo are reset as well as the message fields, because this Email instance is
        /// reused for every item.
        /// </summary>
        private void LimpaPropriedades(Email email)
        {
            email.to = "";
            email.from = "";
            email.subject = "";
            email.message = "";
            email.logo = "";
        }

        private void FaturasNaoEnviadas(List<Dictionary<string, string>> faturasNaoEnviadas)
        {
        }
        private string MontaFaturasNãoEnviadas(List<Dictionary<string, string>> faturasNaoEnviadas)
        {
            StringBuilder body = new StringBuilder();
            string style = "style='border:1px black solid;width: 40%;text-align: center;'";
            string linha = "";
            StringBuilder linhaInterna;
            foreach (var item in faturasNaoEnviadas)
            {
                linhaInterna = new StringBuilder();
                string vencimento = item.ContainsKey("vencimentoReal") ? item["vencimentoReal"] : item["vencimento"];
                linhaInterna.Append("<tr " + style + ">");
                linhaInterna.Append("<td " + style + ">" + item["fatura"] + "</td>");
                linhaInterna.Append("<td " + style + ">" + item["cliente"] + "</td>");
                linhaInterna.Append("<td " + style + ">" + vencimento + "</td>");
                linhaInterna.Append("<td " + style + ">" + item["email"] + "</td>");
                linhaInterna.Append("</tr>");
                linha += linhaInterna.ToString();
            }

            body.Append("<table class='table table-striped table-bordered' " + style + ">");
            body.Append("<thead>");
            body.Append("<tr " + style + "></tr>");
            body.Append("<th " + style + ">Fatura</th>");
            body.Append("<th " + style + ">Cliente</th>");
            body.Append("<th " + style + ">Vencimento</th>");
            body.Append("<th " + style + ">Valor</th>");
            body.Append("</tr>");
            body.Append("</thead>");
            body.Append("<tbody>");
            body.Append(linha ?? "");
            body.Append("</tbody>");
            body.Append("</tbody>");
            body.Append("</table>");
            return body.ToString();
        }

        #endregion

        /// <summary>
        /// Per-invoice data held for one client group between reading the rows and sending and
        /// recording them.
        /// </summary>
        public class DadosFatura
        {
            public int Cliente { get; set; }
            public int Fatura { get; set; }
            public string Email { get; set; }
            public string Documento { get; set; }
            public DateTime Vencimento { get; set; }
        }
    }
}
