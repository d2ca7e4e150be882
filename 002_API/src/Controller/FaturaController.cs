/*
 * Exposes authorized Web API endpoints under the Fatura prefix for reading invoice data and for
 * sending financing collection e-mails. The read endpoints call data-access objects that return
 * either a DataTable or lists of column-name dictionaries, and copy each row into response models.
 * The financing flow picks the records to charge, builds one HTML message per record, sends it
 * over a shared SmtpClient, and then logs each send inside a transaction. Per-record failures are
 * collected so one bad record does not stop the others, and the batch reports them together at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Net.Mail;
using System.Text;
using System.Web.Http;
using System.Web.Http.Results;
using API.Model;
using Seguranca;
using static API.Model.Utils;

namespace API.Controller
{
    /// <summary>
    /// Each action's Route is appended to this prefix, so the first endpoint answers at
    /// Fatura/buscaFatura/{fatura}.
    /// </summary>
    [RoutePrefix("Fatura")]
    public class FaturaController : ApiController
    {


        #region Faturas API

        /// <summary>
        /// Returns one Fechamento per row that BuscaFatura gives for the invoice number and a fixed
        /// system name. An invoice with no rows still gets StatusCode 200 and an empty list.
        /// </summary>
        [HttpGet, Authorize, Route("buscaFatura/{fatura}")]
        public Fatura.Retorno ImportarFatura(int fatura)
        {
            Token token = new Token();
            Fatura.Retorno retorno = new Fatura.Retorno();
            cFaturaCliente fatura_cliente = new cFaturaCliente();
            DataTable dtVenda;
            List<int> idvendas = new List<int>();
            Fatura vendas = new Fatura();

            List<Fatura.Fechamento> listaFaituras = new List<Fatura.Fechamento>();
            string sistema = "SELLENO";
            try
            {
                // The DataTable is read by column name, so every column named below must be
                // present or the indexer throws and the catch block runs.
                dtVenda = fatura_cliente.BuscaFatura(fatura, sistema);
                if (dtVenda.Rows.Count > 0)
                {
                    for (var x = 0; x < dtVenda.Rows.Count; x++)
                    {
                        Fatura.Fechamento listaFechamento = new Fatura.Fechamento()
                        {
                            idVenda = Convert.ToInt32(dtVenda.Rows[x]["idvenda"]),

                            Pax = dtVenda.Rows[x]["Pax"].ToString(),
                            Bilhete = dtVenda.Rows[x]["Bilhete"].ToString(),
                            LocalizadorPortal = dtVenda.Rows[x]["LocPortal"].ToString(),
                            idEmissor = dtVenda.Rows[x]["idemissor"] != DBNull.Value ? Convert.ToInt32(dtVenda.Rows[x]["idemissor"]) : 0,
                            Emissor = dtVenda.Rows[x]["NomeEmissor"].ToString(),
                            Descricao = dtVenda.Rows[x]["Descricao"].ToString(),
                            DataIn = dtVenda.Rows[x]["DataIn"] != DBNull.Value ? Convert.ToDateTime(dtVenda.Rows[x]["DataIn"]).ToString("dd/MM/yyyy") : "0001/01/01",
                            Tarifa = Convert.ToDecimal(dtVenda.Rows[x]["Tarifa"]),
                            Taxas = Convert.ToDecimal(dtVenda.Rows[x]["Taxas"]),
                            TaxaDU = Convert.ToDecimal(dtVenda.Rows[x]["TaxasDu"]),
                            Repassado = Convert.ToDecimal(dtVenda.Rows[x]["TotalRepasse"]),
                            PagoCartao = Convert.ToDecimal(dtVenda.Rows[x]["PagoCartao"]),
                            ValorDevido = Convert.ToDecimal(dtVenda.Rows[x]["TotalDevido"]),
                            
                        };
                        // DataOut is set only when the column has a value, so a null check-out
                        // leaves the property at its default instead of a placeholder.
                        if (dtVenda.Rows[x]["DataOut"] != DBNull.Value)
                        {
                            listaFechamento.DataOut = Convert.ToDateTime(dtVenda.Rows[x]["DataOut"]).ToString("dd/MM/yyyy");
                        }
                        listaFaituras.Add(listaFechamento);
                    }
                }
                

            }
            catch (Exception ex)
            {
                // Before rethrowing, the connection is closed and an error notice with the
                // exception message and inner exception is e-mailed. The bare throw keeps the
                // original stack trace.
                fatura_cliente.fechaConexao();
                Email mensagemDeErro = new Email();
                mensagemDeErro.EnviarAvisoDeErro("", $"Reserva: - {ex.Message} - {ex.InnerException}");
                throw;
            }
            

            retorno.StatusCode = 200;
            retorno.Venda = listaFaituras;


            return retorno;
        }

        /// <summary>
        /// Builds the full invoice view: the header from CabecaFatura, the sales lines from
        /// listaVendasFatura, and the due items from listaVencimentoFatura. The lists are attached
        /// to the header object.
        /// </summary>
        [HttpGet, Authorize, Route("FaturasDetalhadas/{fatura}")]
        public FaturaCliente.Clientes FaturasDetalhadas(int fatura)
        {
            cFaturaCliente FaturaCliente = new cFaturaCliente();
            FaturaCliente.Clientes fClienteFatura = new FaturaCliente.Clientes();
            FaturaCliente.VencimentoFatura VencimentosFatura = new FaturaCliente.VencimentoFatura();
            FaturaCliente.VendasFatura vendasFatura = new FaturaCliente.VendasFatura();


            List<FaturaCliente.VencimentoFatura> listVencimento = new List<FaturaCliente.VencimentoFatura>();
            List<FaturaCliente.VendasFatura> listvendasFatura = new List<FaturaCliente.VendasFatura>();
            try
            {
                List<Dictionary<string, dynamic>> cliente = FaturaCliente.CabecaFatura(fatura,false);
                List<Dictionary<string, dynamic>> vencimentos = FaturaCliente.listaVencimentoFatura(fatura, false);
                // The third argument is true for the sales list and false for the other two
                // queries. Values come as dynamic, so each property takes whatever runtime type
                // the row holds.
                foreach (Dictionary<string, dynamic> venda in FaturaCliente.listaVendasFatura(fatura, true)) {
                    vendasFatura.Venda = venda["idvenda"];
                    vendasFatura.Pax = venda["Pax"];
                    vendasFatura.Bilhete = venda["Bilhete"];
                    vendasFatura.Localizador = venda["LocPortal"];
                    vendasFatura.Emissor = venda["NomeEmissor"];
                    vendasFatura.Descricao = venda["Descricao"];
                    vendasFatura.In = venda["DataIn"];
                    vendasFatura.Out = venda["DataOut"];
                    vendasFatura.Tarifa = venda["Tarifa"];
                    vendasFatura.TaxasDu = venda["TaxasDu"];
                    vendasFatura.Taxas = venda["Taxas"];
                    vendasFatura.CCFinanciado = venda["PagoCartao"];
                    // Repassado is filled from the Comissao column, not from a column named like
                    // the property.
                    vendasFatura.Repassado = venda["Comissao"];
                    vendasFatura.TotalDevido = venda["TotalDevido"];

                    listvendasFatura.Add(vendasFatura);
                    // A fresh instance is created after each Add. Otherwise every list entry would
                    // point to the same object and show the last row's values.
                    vendasFatura = new FaturaCliente.VendasFatura();
                }

                foreach (Dictionary<string, dynamic> vencimento in vencimentos)
                {
                    VencimentosFatura.Venda = vencimento["idvenda"];
                    VencimentosFatura.Localizador = vencimento["LocalizadorPortal"];
                    VencimentosFatura.Emissao = vencimento["dtemissao"];
                    VencimentosFatura.Pax = vencimento["PaxPrincipal"];
                    VencimentosFatura.Titulo = vencimento["idtitulo"];
                    VencimentosFatura.TipoTitulo = vencimento["TipoTitulo"];
                    VencimentosFatura.Parcela = vencimento["idparcela"];
                    VencimentosFatura.Vencimento = vencimento["dtvencimento"];
                    // Rows whose TC is "P" have their amount, paid value and balance negated. For
                    // example, vltitulo 150 becomes -150, so those items show with the opposite
                    // sign from the others.
                    VencimentosFatura.ValorTitulo = vencimento["TC"] == "P" ? vencimento["vltitulo"] * -1 : vencimento["vltitulo"];
                    VencimentosFatura.Pago = vencimento["TC"] == "P" ? vencimento["VlPago"] * -1 : vencimento["VlPago"];
                    VencimentosFatura.Saldo = vencimento["TC"] == "P" ? vencimento["Saldo"] * -1 : vencimento["Saldo"];
                    VencimentosFatura.Conta = vencimento["TC"];

                    listVencimento.Add(VencimentosFatura);

                    VencimentosFatura = new FaturaCliente.VencimentoFatura();

                }


                // Each header row overwrites the same object, so with several rows the last one
                // wins. If CabecaFatura returns no rows, the method returns an empty Clientes with
                // no sales or due lists attached, even when those queries found data.
                foreach (Dictionary<string, dynamic> item in cliente)
                {
                    fClienteFatura.Cliente = item["dsCliente"];
                    fClienteFatura.Endereco = item["EnderecoCliente"];
                    fClienteFatura.Numero = item["NrCliente"];
                    fClienteFatura.Bairro = item["BairroCliente"];
                    fClienteFatura.Cidade = item["CidadeCliente"];
                    fClienteFatura.CEP = item["CepCliente"];
                    fClienteFatura.UF = item["UFCliente"];
                    fClienteFatura.Telefones = item["dsTelefones"];
                    fClienteFatura.Email = item["dsEmail"];
                    fClienteFatura.CNPJ = item["CnpjCliente"];

                    fClienteFatura.Empresa = item["empresa"];
                    fClienteFatura.Unidade = item["unidade"];
                    fClienteFatura.EnderecoEmpresa = item["enderecounidade"];
                    fClienteFatura.NumeroEmpresa = item["numpredialunidade"];
                    fClienteFatura.BairroEmpresa = item["bairrounidade"]; ;
                    fClienteFatura.CNPJEmpresa = item["cnpjunidade"];
                    fClienteFatura.EmailEmpresa = item["emailunidade"];
                    fClienteFatura.TelefoneEmpresa = item["telefoneunidade"];
                    fClienteFatura.CidadeEmpresa = item["cidadeUnidade"];
                    fClienteFatura.UFEmpresa = item["UFunidade"];

                    fClienteFatura.DadosBancarios = item["dsdadosbancarios"];

                    fClienteFatura.Situacao = VerificarSituacaoDaFatura(item);

                    fClienteFatura.Pago = item["valorpago"];
                    fClienteFatura.Saldo = item["saldo"];
                    fClienteFatura.Tarifas = item["vltarifas"];
                    fClienteFatura.Taxas = item["vltaxas"];
                    fClienteFatura.TaxasDU = item["vltaxasdu"];
                    fClienteFatura.Repassado = item["vlrepassado"];
                    fClienteFatura.CCFinanciado = item["vlccfinanciado"];
                    fClienteFatura.Entrada = item["vlentrada"];
                    fClienteFatura.Impostos = item["vlimpostos"];
                    fClienteFatura.Reembolso = item["vlreembolsos"];
                    // The logo address is the urlPortal app setting with the unit's logo path
                    // appended, with no separator added between them.
                    fClienteFatura.LogoEmpresa = $"{ConfigurationManager.AppSettings["urlPortal"]}{item["logounidade"]}";
                    fClienteFatura.ListaVendasFatura = listvendasFatura;
                    fClienteFatura.ListaVencimentosFatura = listVencimento;
                }

                return fClienteFatura;
            }
            catch (Exception ex)
            {
                // The connection is closed and the exception is rewrapped with only its message,
                // so the original stack trace is not kept.
                FaturaCliente.fechaConexao();
                throw new Exception("Errao ao buscar fatura Detalhada. " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 1 or 0 from the header's total due, amount paid and balance. With a positive
        /// total due, the result is 1 only when something was paid (in either sign) and the balance
        /// is below 1. For example, due 500, paid 499.50 and balance 0.50 gives 1.
        /// </summary>
        public int VerificarSituacaoDaFatura(Dictionary<string, dynamic> fatura)
        {
            int SituacaFatura = 0;
            if (fatura["vltotaldevido"] > 0)
            {
                var valor = fatura["valorpago"] < 0 || fatura["valorpago"] > 0;
                SituacaFatura = (valor && fatura["saldo"] < 1) ? 1 : 0;
            }
            else
            {
                // For a total due of zero or less, the paid amount is taken as an absolute value.
                // With due -300 and paid -300, -300 + 300 = 0 is at least -1, so a balance of -0.5
                // (above -1) gives 1.
                var pago = fatura["valorpago"] < 0 ? -1 * fatura["valorpago"] : fatura["valorpago"];
                var saldo = fatura["vltotaldevido"] + pago >= -1;
                SituacaFatura = (saldo && fatura["saldo"] > -1) ? 1 : 0;
            }

            return SituacaFatura;
        }

        /// <summary>
        /// Returns the sale header plus its item lines for the given sale id, read through the
        /// FaturaCliente model rather than cFaturaCliente.
        /// </summary>
        [HttpGet, Authorize, Route("ImportarDocumentosLegales/{Venda}")]
        public FaturaCliente.DadosDaVenda BuscaDocumentosLegales(int Venda)
        {
            FaturaCliente fclientes = new FaturaCliente();

            List<FaturaCliente.ListaItens> ListaGeral = new List<FaturaCliente.ListaItens>();
            FaturaCliente.DadosDaVenda dadosDaVenda = new FaturaCliente.DadosDaVenda();
            List<Dictionary<string, dynamic>> dtDocumento = new List<Dictionary<string, dynamic>>();
            try
            {
                dtDocumento = fclientes.BuscaDocumentosLegales(Venda);
                if (dtDocumento.Count == 0)
                {
                    // The "#"-prefixed message is caught by this method's own catch and rethrown
                    // behind the generic prefix, so callers see both texts.
                    throw new Exception("#Venda não encontrada ou não processada.");
                }

                // The first pass turns each row into an item line, so every row is treated as one
                // item.
                foreach (Dictionary<string, dynamic> item in dtDocumento)
                {
                    FaturaCliente.ListaItens listaItem = new FaturaCliente.ListaItens();
                    listaItem.Servico = item["Servico"];
                    listaItem.unitario = item["unitario"];
                    listaItem.unitarioMO = item["unitarioMO"];
                    listaItem.taxa = item["taxa"];
                    listaItem.taxaMO = item["taxaMO"];
                    listaItem.isentas = item["isentas"];
                    listaItem.isentasMO = item["isentasMO"];
                    listaItem.iva10 = item["iva10"];
                    listaItem.iva10MO = item["iva10MO"];
                    listaItem.per10 = item["per10"];
                    listaItem.per10MO = item["per10MO"];
                    listaItem.Cambio = item["Cambio"];
                    listaItem.nPax = item["nPax"];
                    ListaGeral.Add(listaItem);
                }

                // Header fields repeat on every row. Each pass builds a new header and the last
                // row's values are returned, always with the complete item list from the first
                // pass.
                foreach (Dictionary<string, dynamic> item in dtDocumento)
                {
                    FaturaCliente.DadosDaVenda dadosVenda = new FaturaCliente.DadosDaVenda();

                    dadosVenda.Nome = item["Nome"];
                    dadosVenda.RUC = item["RUC"];
                    dadosVenda.Endereco = item["Endereco"];
                    dadosVenda.Telefone = item["Telefone"];
                    dadosVenda.TotalVenda = item["totalVenda"];
                    dadosVenda.Itens = ListaGeral;
                    dadosDaVenda = dadosVenda;
                }

                return dadosDaVenda;
            }
            catch (Exception ex)
            {
                fclientes.fechaConexao();
                throw new Exception("Errao ao buscar fatura Detalhada. " + ex.Message);
            }
        }
        #endregion

        #region Financiamentos API
        //Metodo API para parametrizar o envio dos E-Mails de cobrança de Financiamento/
        [HttpPost, Authorize, Route("EnviarCobrancaFianciamento")]
        public void EnviarCobrancaFianciamento([FromBody] ParametrosFinancimento parametros)
        {
            funcoes.GravarErro($"Inicio API Enviar Cobrança Financiamento. PrimeiraVencimento: {parametros.PrimeiraParcela}");
            cFaturasEnviadas controleEnviados = new cFaturasEnviadas();
            StringBuilder body = new StringBuilder();
            Email email = new Email();

            try
            {
                funcoes.GravarErro(parametros.PrimeiroVencimento ? "Envia FINANCIAMENTO Primeiro Vencimento INICIO" : "Envia FINANCIAMENTO VENCIDOS INICIO");

                funcoes.GravarErro("Envia FINANCIAMENTO VENCIDOS INICIO");
                // A single SmtpClient is configured here and reused for every message in the run.
                SmtpClient smtpClient = email.ConfiguracaoEnvioFinanciamento(email);

                List<Dictionary<string, dynamic>> vencidos = parametros.PrimeiroVencimento ? controleEnviados.BuscarPrimeiroVencimento(parametros.PrimeiraParcela) : controleEnviados.BuscarVencidos();

                EnviaCobrancaFinanciamento(vencidos, body, smtpClient, email, parametros.PrimeiroVencimento);


                funcoes.GravarErro(parametros.PrimeiroVencimento ? "Envia FINANCIAMENTO Primeiro Vencimento FINAL" : "Envia FINANCIAMENTO VENCIDOS FINAL");
            }
            catch (Exception ex)
            {
                funcoes.GravarErro($"Erroa ao enviar financiamento - PRIMEIRO VENCIMENTO: {parametros.PrimeiroVencimento} - {ex.Message}");
                // Any failure, including the aggregated one from EnviaCobrancaFinanciamento,
                // cancels the transaction held by controleEnviados and is rethrown behind a
                // generic prefix.
                controleEnviados.cancelaTransacao();
                throw new Exception("Erro ao enviar email: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds and sends one message per record in its own try block. A failed record is logged
        /// and its Venda is collected, and the loop carries on. After the loop, one exception lists
        /// every failed sale, for example "Cobrança não enviada das vendas: 101, 205".
        /// </summary>
        private void EnviaCobrancaFinanciamento(List<Dictionary<string, dynamic>> fianciamentoVencido, StringBuilder body, SmtpClient smtpClient, Email email, bool _primeiroVencimento)
        {
            string email_title = "";
            string email_body = "";
            List<String> controle = new List<string>();
            foreach (Dictionary<string, dynamic> financiamento in fianciamentoVencido)
            {
                try
                {
                    // The subject joins the client name, the CPF after funcoes.MascararDocumento,
                    // and the sale number. The body fills {0} with the client and {1} with the
                    // agency.
                    email_title = string.Format("{0} – {1} – NR {2}", financiamento["Cliente"], funcoes.MascararDocumento(financiamento["CPF"]), financiamento["Venda"]);
                    email_body = string.Format(@"
                        Prezado(a) Sr(a), {0}<br /> <br />
                        <strong>Estamos entrando em contato referente ao seu pacote de viagens, adquirido com a agência, {1} </strong>, por meio de um financiamento realizado com a SELLENO Operadora de Turismo, pelo qual identificamos <strong>pendência de pagamento</strong>.<br /><br />
                        Aguardamos seu retorno por esse canal de comunicação e ou pelo whats (000) 0000-0000, para apresentarmos o saldo atualizado para liquidação da pendência.<br /><br />
                        <strong>Lembramos que a presente negociação, até que seja concluída, não impede a inclusão do CPF no cadastro dos respectivos órgãos de proteção ao crédito, bem como o protesto em cartório</strong>.
                        <br /><br /><br /><br />
                        <a  href='https://pagamentos.example/' style='width: 90px; height: 15px; text-align: left; background: url('http://portal.example/assets/imagens/logo.jpeg') no-repeat scroll center center'>
                            <img src='http://portal.example/assets/imagens/logo.jpeg'>
                        </a>                         
                        ", financiamento["Cliente"], financiamento["Agencia"]);
                    EnviarAvisoCobranca(smtpClient, email, email_title, email_body, financiamento, _primeiroVencimento);
                }
                catch (Exception ex)
                {
                    funcoes.GravarErro($"Erroa ao enviar financiamento Monta Email - PRIMEIRO VENCIMENTO: {_primeiroVencimento} - {ex.Message}");
                    controle.Add(Convert.ToString(financiamento["Venda"]));
                }
            }
            if (controle.Count > 0)
                throw new Exception("Cobrança não enviada das vendas: " + string.Join(", ", controle));
        }

        /// <summary>
        /// Sends the message first and then records the send. If sending throws, nothing is
        /// recorded. If recording throws after a successful send, the message is already out while
        /// the record is rolled back.
        /// </summary>
        private void EnviarAvisoCobranca(SmtpClient smtpClient, Email email, string assunto, string corpo, Dictionary<string, dynamic> financiamento, bool _primeiroVencimento)
        {
            EnviarEmail(smtpClient, email, financiamento["Email"], assunto, corpo);
            FaturaEnviadas enviados = new FaturaEnviadas();
            // cContas is built on the same transaction as the send record, so looking up the due
            // date runs inside the transaction that the insert commits.
            cContas BuscarVencimentoReal = new cContas(enviados.trasacao);
            try
            {
                // AllClean resets the record's fields before they are filled in.
                enviados.AllClean();
                enviados.idCliente = Convert.ToInt32(financiamento["Pagamento"]);
                enviados.fatura = financiamento["Venda"];
                enviados.tipoFatura = "Financiamento";
                // On a first-due run, the due date comes straight from the record's
                // VencimentoReal. Otherwise it is looked up through BuscarVencimentoReal.
                enviados.vencimento = _primeiroVencimento ? financiamento["VencimentoReal"] : BuscarVencimentoReal.BuscarVencimentoReal(financiamento, false);
                enviados.dataEnvio = DateTime.Now;
                enviados.email = financiamento["Email"];
                enviados.documento = financiamento["CPF"];
                enviados.flvencida = 1;
                enviados.InsertObj(1, true);

                // The transaction is closed only after the insert succeeds. On failure, the catch
                // cancels it and rethrows so the caller adds this sale to its failure list.
                enviados.fechaTransacao();

            }
            catch (Exception ex)
            {
                funcoes.GravarErro($"Erroa ao enviar financiamento Envia Email - PRIMEIRO VENCIMENTO: {_primeiroVencimento} - {ex.Message}");
                enviados.cancelaTransacao();
                throw;
            }
        }

        public void EnviarEmail(SmtpClient smtp, Email email, string emailTo, string assunto, string corpo)
        {
            MailMessage mensagemParaAgencia = new MailMessage();
            try
            {
                emailTo = emailTo.Replace(";", ",");
                foreach (var to in emailTo.Split(','))
                {
                    if (!String.IsNullOrEmpty(to))
                    {
                        // MailAddress throws on a malformed address, which aborts the send for the
                        // whole message. That failure is logged and rethrown.
                        mensagemParaAgencia.To.Add(new MailAddress(to));
                    }
                }

                // The sender's address is also used as its display name.
                mensagemParaAgencia.From = new MailAddress(email.from, email.from);
                mensagemParaAgencia.Subject = assunto;
                mensagemParaAgencia.Body = corpo;
                // The body is sent as HTML, matching the markup built in
                // EnviaCobrancaFinanciamento.
                mensagemParaAgencia.IsBodyHtml = true;
                mensagemParaAgencia.IsBodyHtml = true;
                smtp.Send(mensagemParaAgencia);
            }
            catch (Exception ex)
            {
                GravarErro($"Erro Ao enviar Cobrança Financiamento: {ex.Message} - {ex.StackTrace} - {ex.InnerException}");
                throw;
            }
        }


        /// <summary>
        /// Response shape with an HTTP status code, a message and a sale number.
        /// </summary>
        public class Retorno
        {
            public System.Net.HttpStatusCode StatusCode { get; set; }
            public string Menssagem { get; set; }
            public int Venda { get; set; }
        }

        /// <summary>
        /// Request body for EnviarCobrancaFianciamento. PrimeiraParcela only matters when
        /// PrimeiroVencimento is true, because it is passed only to BuscarPrimeiroVencimento.
        /// </summary>
        public class ParametrosFinancimento
        {
            public bool PrimeiroVencimento { get; set; }
            public bool PrimeiraParcela { get; set; }
        }

        #endregion 
    }
}
