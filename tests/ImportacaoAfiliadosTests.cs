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
    /// P20 (receptive bookings from the affiliates' system), P22 (CRM cards) and P23 (the
    /// affiliates' webhooks): IntegradorController through the joined API against the services stand-in.
    /// </summary>
    [Collection("banco")]
    public class ImportacaoAfiliadosTests
    {
        private readonly Banco banco;
        private readonly string token;
        public ImportacaoAfiliadosTests(Banco banco)
        {
            this.banco = banco;
            _ = banco.Servicos;
            banco.NovoUsuario("afiliados", "segredo");
            token = (string)banco.PedeToken("afiliados", "segredo").corpo["access_token"];
        }

        #region Ajudantes

        private (HttpStatusCode status, JToken corpo) Envia(string url, object corpo = null)
        {
            var pedido = banco.Pedido(HttpMethod.Post, url, token);
            pedido.Content = new StringContent(corpo == null ? "" : JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json");
            var resposta = banco.Api.SendAsync(pedido).Result;
            string texto = resposta.Content.ReadAsStringAsync().Result;
            return (resposta.StatusCode, texto == "" ? null : JToken.Parse(texto));
        }

        private JToken Servico(string caminho, object corpo = null)
        {
            using (var http = new HttpClient())
            {
                var resposta = corpo == null ? http.GetAsync(banco.Servicos + caminho).Result
                    : http.PostAsync(banco.Servicos + caminho, new StringContent(JsonConvert.SerializeObject(corpo), Encoding.UTF8, "application/json")).Result;
                return JToken.Parse(resposta.Content.ReadAsStringAsync().Result);
            }
        }

        private int Logs(string operacao) => Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM AfiliadosLog WHERE Operacao = '{operacao}'"));

        #endregion

        [Fact]
        public void P23_sandbox_e_importacao_automatica_so_gravam_o_log()
        {
            int sandbox = Logs("Importação Sandbox"), cron = Logs("teste cron marcos");
            var resposta = Envia("Integrador/ImportarAfiliados/sandbox", new { RESERVA = new { id_reserva = 1 }, ITENS = new[] { new { ITEM_ID = "1" } }, PAGAMENTOS = new[] { new { ID = "1" } } });
            Assert.Equal((int)HttpStatusCode.OK, (int)resposta.corpo["StatusCode"]);
            Assert.Equal(sandbox, Logs("Importação Sandbox"));
            var automatica = Envia("Integrador/AfiliadosImportacaoAutomatica", new { origem = "cron" });
            Assert.Equal(HttpStatusCode.OK, automatica.status);
            Assert.Equal(cron + 1, Logs("teste cron marcos"));
        }

        [Fact]
        public void P23_reserva_sem_itens_responde_400_e_fica_no_log()
        {
            int antes = Logs("Importação Automática WebHook");
            var resposta = Envia("Integrador/ImportarAfiliados", new { RESERVA = new { id_reserva = 77 }, ITENS = new object[0], PAGAMENTOS = new[] { new { ID = "1", VALOR = 10.0 } } });
            Assert.Equal((int)HttpStatusCode.BadRequest, (int)resposta.corpo["StatusCode"]);
            Assert.Equal("Não foi possível importar, não há itens ou pagamentos válidos na reserva.", (string)resposta.corpo["Mensagem"]);
            Assert.Equal(antes + 1, Logs("Importação Automática WebHook"));
            Assert.Contains("\"id_reserva\":77", (string)banco.Sql("SELECT TOP 1 Json FROM AfiliadosLog WHERE Operacao = 'Importação Automática WebHook' ORDER BY id DESC"));
        }

        [Fact]
        public void P23_leitura_do_voucher_valida_o_item()
        {
            int venda = banco.NovaVenda("idCliente, nSituacao", "1, 1");
            int item = banco.Id($"INSERT INTO VendaItens (idvenda, IDSTATUSSERVICO) VALUES ({venda}, 1)");
            var lido = Envia("Integrador/NotificacaoAfiliados", new { id = "n1", os_id = venda.ToString(), voucher = item.ToString(), confirmacao = "ok", lido_em = "2027-01-10T09:00:00" });
            Assert.Equal(HttpStatusCode.OK, lido.status);
            Assert.Equal(item, (int)lido.corpo["voucher"]);
            Assert.Equal(2, Convert.ToInt32(banco.Sql($"SELECT IDSTATUSSERVICO FROM VendaItens WHERE iditem = {item}")));

            var desconhecido = Envia("Integrador/NotificacaoAfiliados", new { id = "n2", os_id = venda.ToString(), voucher = (item + 1000).ToString(), confirmacao = "ok" });
            Assert.Equal(HttpStatusCode.BadRequest, desconhecido.status);
            Assert.Contains("Voucher não encontrado", (string)desconhecido.corpo["Content"]);
        }

        [Fact]
        public void P23_ingressos_dos_itens_da_venda()
        {
            int emitido = Convert.ToInt32(banco.Sql("SELECT idstatusservico FROM statusservicos WHERE dsstatusservico = 'EMITIDO'") ?? banco.Id("INSERT INTO statusservicos (dsstatusservico) VALUES ('EMITIDO')"));
            int venda = banco.NovaVenda("idCliente, nSituacao", "1, 1");
            int item = banco.Id($"INSERT INTO VendaItens (idvenda, IDSTATUSSERVICO, DSRESERVA) VALUES ({venda}, 1, 'LB10')");
            var ingressos = new { uuid = "u1", osBriverix = venda, titular = new { nome = "Ana", email = "ana@cliente.example" },
                ingressos = new[] { new { idItem = 1, osBriverixVoucher = item, localizador = "LB11", ingressoUrl = $"http://ingressos.example/{venda}.pdf" } } };
            var resposta = Envia("Integrador/ImportaIngressosAfiliados", ingressos);
            Assert.Equal(200, (int)resposta.corpo["Status"]);
            Assert.Equal($"http://ingressos.example/{venda}.pdf", banco.Sql($"SELECT UrlPDF FROM IngressosAfiliados WHERE idVenda = {venda} AND IDITEM = {item} AND Localizador = 'LB11'"));
            var linha = banco.Tabela($"SELECT IDSTATUSSERVICO, DSRESERVA, DSLOCALIZADORHOTEL FROM VendaItens WHERE iditem = {item}").Rows[0];
            Assert.Equal(emitido, Convert.ToInt32(linha[0]));
            Assert.Equal("LB10;LB11", linha[1]);
            Assert.Equal("LB11", linha[2]);

            // the same ticket again is not saved twice
            Assert.StartsWith("O Ingresso LB11 foi cadastrado", (string)Envia("Integrador/ImportaIngressosAfiliados", ingressos).corpo["Mensagem"]);
            Assert.Equal(1, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM IngressosAfiliados WHERE idVenda = {venda}")));
        }

        [Fact]
        public void P22_card_no_crm_para_cada_venda_sem_card()
        {
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao, nmfantasia, idCategoria) VALUES ('Agência Sol', 'Sol Turismo', 'CLI')");
            int unidade = banco.Id("INSERT INTO unidades (nmunidade, idUnidadeOperacional) VALUES ('Loja Centro', 1)");
            int idioma = banco.Id("INSERT INTO Idiomas (dsNome) VALUES ('Espanhol')");
            Func<string, string, string, int> venda = (nome, telefone, email) =>
            {
                int v = banco.NovaVenda("idCliente, idEmpresa, ididioma, dsNomePax, dDataEmissao, nSituacao, idDealBitrix, idContatoBitrix, dsemail",
                    $"{cliente}, {unidade}, {idioma}, '{nome}', GETDATE(), 1, 0, 0, '{email}'");
                banco.Sql($"INSERT INTO VendaItens (idvenda, DATAAPRESENTACAO) VALUES ({v}, '2027-03-02'); INSERT INTO VendaItens (idvenda, DATAAPRESENTACAO) VALUES ({v}, '2027-03-05')");
                banco.Sql($"INSERT INTO paxreceptivo (idVenda, nmPax, tpPax, flPrincipal, dsTelefone, email) VALUES ({v}, '{nome}', 'ADT', 'SIM', '{telefone}', '{email}')");
                return v;
            };
            int aceita = venda("Lia Souza", "+55 (45) 9999-0000", "lia@cliente.example"), recusada = venda("Rui Lima", "", "");

            Assert.Equal("ok", (string)banco.Api.PostAsync("Integrador/CriaCardBitrix", null).Result.Content.ReadAsAsync<string>().Result);

            var card = Servico("bitrix/cards").Single(c => (int)c["OrdemServico"]["idVenda"] == aceita);
            Assert.Equal("Sol Turismo", (string)card["OrdemServico"]["Cliente"]);
            Assert.Equal("Loja Centro", (string)card["OrdemServico"]["Filial"]);
            Assert.Equal("Espanhol", (string)card["OrdemServico"]["Idioma"]);
            Assert.Equal(new DateTime(2027, 3, 5), (DateTime)card["OrdemServico"]["DataOUT"]);
            Assert.Equal("554599990000", (string)card["OrdemServico"]["Contato"]["Telefone"]);
            var salva = banco.Tabela($"SELECT idDealBitrix, idContatoBitrix, dsemail FROM vendames WHERE idvenda = {aceita}").Rows[0];
            Assert.Equal((int)card["deal_id"], Convert.ToInt32(salva[0]));
            Assert.Equal((int)card["contact_id"], Convert.ToInt32(salva[1]));
            Assert.Equal("lia@cliente.example", salva[2]);

            // refused by the CRM: the sale stays without a card and the reply is logged
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT idDealBitrix FROM vendames WHERE idvenda = {recusada}")));
            Assert.Contains("sem e-mail", (string)banco.Sql($"SELECT Json FROM BitrixLog WHERE idVenda = {recusada} AND Operacao = 'ResponseCard'"));
        }
    }
}
