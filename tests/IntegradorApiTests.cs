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
    /// P19 (the partner's ticket API), P24 (integration token, device link) and P14's FunPay:
    /// IntegradorController through the joined API against the services stand-in.
    /// </summary>
    [Collection("banco")]
    public class IntegradorApiTests
    {
        private readonly Banco banco;
        private readonly string token;
        public IntegradorApiTests(Banco banco)
        {
            this.banco = banco;
            _ = banco.Servicos;   // the stand-ins, with the ws rows and UrlFunPay pointed at them
            // xUnit builds a new instance for every test, so each test logs in as "integrador"
            // again and sends that token with every call.
            token = banco.Entra("integrador");
        }

        #region Ajudantes

        private (HttpStatusCode status, JToken corpo) Envia(string url, object corpo = null, HttpMethod metodo = null)
        {
            var (status, texto) = banco.Envia(metodo ?? HttpMethod.Post, url, corpo, token);
            // An empty body maps to null rather than going to JToken.Parse, which throws on empty
            // text.
            return (status, texto == "" ? null : JToken.Parse(texto));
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

        /// <summary>Puts a SKU of the partner (idParceiroLimber 10) in the stand-in: adults (capacity 5, 100.00) and children (capacity 3, 50.00).</summary>
        private int Sku(int sku)
        {
            Servico("limber/skus", new
            {
                idSku = sku, nome = "Parque " + sku, idParceiro = 10,
                categorias = new[]
                {
                    new { idCategoria = 1, nome = "Adulto", capacidade = 5, receitas = new[] { new { idReceita = 71, valor = 100.00m } } },
                    new { idCategoria = 2, nome = "Criança", capacidade = 3, receitas = new[] { new { idReceita = 72, valor = 50.00m } } },
                },
            });
            return sku;
        }

        /// <summary>
        /// Available stock of one category on one date. Single throws if the category is missing or
        /// repeated.
        /// </summary>
        private int Livres(int sku, string data, int categoria) =>
            (int)((JArray)Envia("Integrador/ConsultaEstoque", new { sku = sku.ToString(), idParceiro = "10", dataVisita = data }).corpo)
                .Single(e => (int)e["idCategoria"] == categoria)["disponivel"];

        /// <summary>
        /// Books adults only (category 1) and returns the locator body.
        /// </summary>
        private JToken Reserva(int sku, string data, int adultos) =>
            Envia("Integrador/geraLocalizador", new { idParceiro = 10, sku, dataVisita = data, dataHoraUso = data + " 09:00", nome = "Ana", email = "ana@cliente.example",
                itens = new[] { new { idCategoria = 1, quantidade = adultos } } }).corpo;

        #endregion

        [Fact]
        public void P19_reserva_de_ingressos_do_sku_ao_cancelamento()
        {
            int sku = Sku(501);
            Assert.Contains(501, Envia("Integrador/listaSKUs").corpo.Select(s => (int)s["idSku"]));
            Assert.Equal(new[] { 71, 72 }, Envia("Integrador/consultaSKU", new { idParceiro = "10", SKU = "501" }).corpo["categorias"].Select(c => (int)c["receitas"][0]["idReceita"]));
            Assert.Equal(5, Livres(sku, "2027-01-10", 1));

            JToken localizador = Reserva(sku, "2027-01-10", 2);
            // The locator is "LB" followed by the booking code.
            Assert.Equal("LB" + localizador["codigo"], (string)localizador["localizador"]);
            // 2 adults × 100.00 = 200.00.
            Assert.Equal(200.00m, (decimal)localizador["valorTotal"]);
            // 5 − 2 = 3 on the booked date, while the next day keeps its 5.
            Assert.Equal(3, Livres(sku, "2027-01-10", 1));
            Assert.Equal(5, Livres(sku, "2027-01-11", 1));

            var consulta = new { localizador = (string)localizador["localizador"], idParceiro = "10", dataVisita = "2027-01-10", dataHoraUso = "" };
            JToken reserva = Envia("Integrador/consultaReserva", consulta).corpo;
            Assert.Equal((int)localizador["codigo"], (int)reserva["codigo"]);
            Assert.Equal("pendente", (string)reserva["status"]);

            // rescheduled: one adult and one child instead of two adults
            string remarcada = (string)Envia("Integrador/remarcaReserva", new { localizador = (string)localizador["localizador"], idParceiro = 10,
                ingressos = new[] { new { sku, idcategoria = 1, seq = 1 }, new { sku, idcategoria = 2, seq = 2 } } }).corpo;
            // This body is a JSON string, so it is parsed a second time. 1 adult + 1 child =
            // 100.00 + 50.00 = 150.00.
            Assert.Equal(150.00m, (decimal)JObject.Parse(remarcada)["valorTotal"]);
            // Adults go from 3 back up to 5 − 1 = 4, and children go from 3 down to 2.
            Assert.Equal(4, Livres(sku, "2027-01-10", 1));
            Assert.Equal(2, Livres(sku, "2027-01-10", 2));

            string confirmada = (string)Envia("Integrador/confirmaReserva", new { localizador = (string)localizador["localizador"], idParceiro = 10, formaPag = 1, parcelas = "1" }).corpo;
            Assert.Equal("confirmada", (string)JObject.Parse(confirmada)["status"]);

            // A voucher row must exist so the cancellation has something to mark 'C'.
            banco.Sql($"INSERT INTO voucherEmitidoLimber (localizador, STATUS) VALUES ('{localizador["localizador"]}', 'E')");
            var cancelada = Envia("Integrador/CancelarReserva", new { idParceiro = 10, idReserva = (int)localizador["codigo"] });
            Assert.Equal(HttpStatusCode.OK, cancelada.status);
            Assert.Equal("C", banco.Sql($"SELECT STATUS FROM voucherEmitidoLimber WHERE localizador = '{localizador["localizador"]}'"));
            // Cancelling returns the adult held by the rescheduled booking, bringing stock back to
            // 5.
            Assert.Equal(5, Livres(sku, "2027-01-10", 1));
        }

        [Fact]
        public void P19_sku_ou_localizador_errado_e_cancelamento_de_reserva_pendente()
        {
            int sku = Sku(502);
            Assert.Equal(0, (int)Envia("Integrador/consultaSKU", new { idParceiro = "10", SKU = "999" }).corpo["idSku"]);
            // 6 adults exceeds the category's capacity of 5.
            Assert.Null((string)Reserva(sku, "2027-02-01", 6)["localizador"]);   // more than the stock: no locator
            Assert.Equal(0, (int)Envia("Integrador/consultaReserva", new { localizador = "LB999999", idParceiro = "10", dataVisita = "2027-02-01", dataHoraUso = "" }).corpo["codigo"]);

            JToken pendente = Reserva(sku, "2027-02-01", 4);
            // an unconfirmed booking is cancelled by its locator, not as an approved booking
            Assert.Equal(HttpStatusCode.InternalServerError, Envia("Integrador/CancelarReserva", new { idParceiro = 10, idReserva = (int)pendente["codigo"] }).status);
            // The failed cancellation leaves the 4 adults held: 5 − 4 = 1.
            Assert.Equal(1, Livres(sku, "2027-02-01", 1));
            var cancelada = Envia("Integrador/CancelarLocalizador", new { idParceiro = 10, localizador = (string)pendente["localizador"] });
            Assert.Equal((string)pendente["localizador"], (string)cancelada.corpo["localizador"]);
            Assert.Equal(5, Livres(sku, "2027-02-01", 1));
            // The same locator cannot be cancelled twice.
            Assert.Equal(HttpStatusCode.InternalServerError, Envia("Integrador/CancelarLocalizador", new { idParceiro = 10, localizador = (string)pendente["localizador"] }).status);
        }

        [Fact]
        public void P19_lista_de_paises_substitui_a_tabela()
        {
            banco.Sql("INSERT INTO paisesLimber (idPais, nomePais) VALUES ('99', 'Antigo')");
            Servico("limber/paises", new[] { new { idPais = 1, nomePais = "Brasil" }, new { idPais = 2, nomePais = "Côte d'Ivoire" } });
            Assert.Equal(2, Envia("Integrador/listaPaises").corpo.Count());
            Assert.Equal(new[] { "Brasil", "Côte d'Ivoire" }, banco.Tabela("SELECT nomePais FROM paisesLimber ORDER BY idPais").Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]));
        }

        [Fact]
        public void P24_token_de_integracao_guardado_e_reaproveitado()
        {
            var primeiro = Envia("Integrador/PegarTokenIntegracao", new { Integrador = "InfoTravel" });
            Assert.Equal(HttpStatusCode.OK, primeiro.status);
            var emitidos = Servico("tokens").Where(t => (string)t["integrador"] == "InfoTravel").ToList();
            Assert.Equal((string)primeiro.corpo, (string)emitidos.Last()["token"]);
            Assert.Equal((string)primeiro.corpo, banco.Sql("SELECT token FROM Token WHERE integrador = 'InfoTravel'"));

            Assert.Equal((string)primeiro.corpo, (string)Envia("Integrador/PegarTokenIntegracao", new { Integrador = "InfoTravel" }).corpo);
            Assert.Equal(emitidos.Count, Servico("tokens").Count(t => (string)t["integrador"] == "InfoTravel"));

            // expired: a new one replaces it
            banco.Sql("UPDATE Token SET validade = DATEADD(hour, -1, GETDATE()) WHERE integrador = 'InfoTravel'");
            string novo = (string)Envia("Integrador/PegarTokenIntegracao", new { Integrador = "InfoTravel" }).corpo;
            Assert.NotEqual((string)primeiro.corpo, novo);
            // The new token replaces the stored row instead of adding another.
            Assert.Equal(1, Convert.ToInt32(banco.Sql("SELECT COUNT(*) FROM Token WHERE integrador = 'InfoTravel'")));

            Assert.Equal(HttpStatusCode.InternalServerError, Envia("Integrador/PegarTokenIntegracao", new { Integrador = "Desconhecido" }).status);
        }

        [Fact]
        public void P24_vincula_dispositivo_a_venda()
        {
            var resposta = Envia("Integrador/VinculaDispositivo", new { os = 4321, nome = "Ana", sobrenome = "Silva", plataforma = "android" });
            Assert.Equal(HttpStatusCode.OK, resposta.status);
            Assert.Equal("OK", (string)resposta.corpo["Vinculado"]);
            Assert.Equal(4321, (int)resposta.corpo["OS"]);
            Assert.Equal("android", banco.Sql("SELECT plataforma FROM DispositivoVinculado WHERE IdVenda = 4321"));
        }

        [Fact]
        public void P14_funpay_pede_o_token_e_a_lista_de_aprovados()
        {
            Servico("funpay/api/Financiamentos", new { Referencia = "V-77", Valor = 1500.00m, Status = "Aprovado", DataProcessamento = "2022-03-23" });
            // A GET that answers 204 with no body.
            var resposta = banco.Api.SendAsync(banco.Pedido(HttpMethod.Get, "api/Integrador/FunPay", null)).Result;
            Assert.Equal(HttpStatusCode.NoContent, resposta.StatusCode);
            var pedidos = Servico("funpay/pedidos").ToList();
            Assert.True((bool)pedidos.Last(p => (string)p["caminho"] == "/funpay/api/Token")["aceito"]);
            // the list asked for with the token that the first request got
            var lista = pedidos.Last(p => ((string)p["caminho"]).EndsWith("ListaAprovadosPorReferencia"));
            Assert.True((bool)lista["aceito"]);
            Assert.Equal("?DataProcessamento=2022-03-23", (string)lista["consulta"]);
        }
    }
}
