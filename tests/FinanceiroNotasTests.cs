using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L16: travellers' invoice data (cVendaPaxNota), NF-e batches (cLotesNfes), affiliates' tickets
    /// (cIngressosAfiliados), linked devices (cDispositivoVinculado), reports (cRelatorios) and vehicle costs
    /// (cContasVeiculos).</summary>
    [Collection("banco")]
    public class FinanceiroNotasTests
    {
        private readonly Banco banco;
        public FinanceiroNotasTests(Banco banco) { this.banco = banco; }


        /// <summary>A sale header (vendames) with these columns, numbered after the highest sale; its idVenda (the key, codVenda, is the identity's).</summary>

        [Fact]
        public void L16_dados_de_nota_fiscal_dos_passageiros_da_venda()
        {
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Pousada L16')");
            int servico = banco.Id("INSERT INTO Servicos (dsNome) VALUES ('Hospedagem L16')");
            int venda = banco.NovaVenda("nSituacao", "1");
            banco.Sql($"INSERT INTO VendaItens (IDVENDA, IDSEQITENS, IDFORNECEDOR, IDSERVICO) VALUES ({venda}, 1, {fornecedor}, {servico})");
            string vp = "INSERT INTO VendaPax (idVenda, idSeqItens, dsNome, dsSobrenome) VALUES ";
            int ana = banco.Id(vp + $"({venda}, 1, 'ANA', 'SILVA')");
            int rui = banco.Id(vp + $"({venda}, 1, 'RUI', 'COSTA')");
            banco.Id(vp + $"({venda}, 7, 'SEM', 'ITEM')");   // no sale item: left out by the joins
            // Only ana has invoice data, so rui's joined fields come back as null.
            int nota = banco.Id($"INSERT INTO VendaPax_NotaFiscal (idvendapax, valorpagamento, cep, estado, cidade, bairro, endereco, numero, idibge, complemento) VALUES ({ana}, 850.40, '40000000', 'BA', 'Salvador', 'Barra', 'Av. Oceanica', '100', '2927408', 'ap 1')");

            var paxs = new cVendaPaxNota().getVendaPaxNotaPorIDVenda(venda);
            Assert.Equal(2, paxs.Count);
            var a = paxs.Single(p => Convert.ToInt32(p["idVendaPax"]) == ana);
            // nomepax is surname/name, as in 'SILVA/ANA'.
            Assert.Equal("SILVA/ANA", a["nomepax"]);
            Assert.Equal("Pousada L16", a["Fornecedor"]);
            Assert.Equal("Hospedagem L16", a["Servico"]);
            Assert.Equal(nota, Convert.ToInt32(a["id"]));
            Assert.Equal(850.40m, Convert.ToDecimal(a["valorpagamento"]));
            Assert.Equal("Salvador", a["cidade"]);
            Assert.Equal("2927408", a["idibge"]);
            var r = paxs.Single(p => Convert.ToInt32(p["idVendaPax"]) == rui);
            Assert.Equal("COSTA/RUI", r["nomepax"]);
            // The fields of a missing invoice row are null, not DBNull.
            Assert.Null(r["id"]);
            Assert.Null(r["valorpagamento"]);
            // A sale with no passengers gives an empty list.
            Assert.Empty(new cVendaPaxNota().getVendaPaxNotaPorIDVenda(venda + 100000));
        }

        [Fact]
        public void L16_lotes_de_nfe_so_da_daltelix()
        {
            banco.Sql("INSERT INTO LotesNfes (Empresa, Lote, Status, DataEnvio) VALUES ('DALTELIX', 'L16-1', 'ENVIADO', '2031-09-01')");
            banco.Sql("INSERT INTO LotesNfes (Empresa, Lote, Status, DataEnvio) VALUES ('DALTELIX', 'L16-2', 'PENDENTE', NULL)");
            // This belongs to another company and is never listed.
            banco.Sql("INSERT INTO LotesNfes (Empresa, Lote, Status) VALUES ('OUTRA', 'L16-3', 'ENVIADO')");

            // Other tests share the table, so only batches named L16- are compared.
            var lotes = new cLotesNfes().SelecionaNotasFiscais().Where(l => l["Lote"].StartsWith("L16-")).ToList();
            Assert.Equal(new[] { "L16-1", "L16-2" }, lotes.Select(l => l["Lote"]).OrderBy(s => s));
            Assert.All(lotes, l => Assert.Equal("DALTELIX", l["Empresa"]));
            // A NULL DataEnvio comes back as an empty string.
            Assert.Equal("", lotes.Single(l => l["Lote"] == "L16-2")["DataEnvio"]);
        }

        [Fact]
        public void L16_ingressos_de_afiliados_gravados_achados_e_ligados_ao_item()
        {
            // As ImportacaoReceptivo saves a ticket of an affiliate's sale.
            using (var novo = new cIngressosAfiliados())
            {
                // Clears fields and filters left from earlier calls before searching.
                novo.AllClean();
                novo.addWhere("UrlPDF", "http://127.0.0.1/ingressos/l16.pdf");
                novo.Carregar();
                // Nothing is saved yet under this PDF address, so the insert below does not
                // duplicate it.
                Assert.False(novo.temregistro);
                novo.AllClean();
                // IDITEM stays 0 until the sale's items are created.
                novo.addCampo("IDITEM", 0);
                novo.addCampo("idVenda", 71601);
                novo.addCampo("DataEmissao", new DateTime(2031, 9, 2));
                novo.addCampo("Localizador", "AFL16");
                novo.addCampo("URLPDF", "http://127.0.0.1/ingressos/l16.pdf", false);
                novo.Insert();
                Assert.True(novo.chave > 0);
                // The row is committed before the next instances read it.
                novo.trasacao.Commit();
            }

            // The item is linked when the sale's items are created.
            using (var liga = new cIngressosAfiliados())
            {
                liga.AllClean();
                // The ticket is found by locator alone, then its IDITEM and date are replaced.
                liga.addWhere("Localizador", "AFL16");
                liga.addCampo("IDITEM", 91601, true);
                liga.addCampo("DataEmissao", new DateTime(2031, 9, 3), true);
                liga.Update(1);
                liga.trasacao.Commit();
            }

            // As VendasController finds it for the voucher.
            using (var busca = new cIngressosAfiliados())
            {
                busca.addWhere("Localizador", "AFL16");
                busca.addWhere("IDITEM", 91601);
                busca.Carregar();
                Assert.True(busca.temregistro);
                Assert.Equal("http://127.0.0.1/ingressos/l16.pdf", busca.getValorAsString("UrlPDF"));
                Assert.Equal(71601, busca.getValorAsInt("idVenda"));
                // AllClean drops the previous filters; otherwise the new IDITEM filter would add
                // to the old ones.
                busca.AllClean();
                busca.addWhere("Localizador", "AFL16");
                busca.addWhere("IDITEM", 91602);
                busca.Carregar();
                // Locator and IDITEM are applied together, so the right locator with another item
                // finds nothing.
                Assert.False(busca.temregistro);
            }
        }

        [Fact]
        public void L16_dispositivo_vinculado_a_venda()
        {
            // As IntegradorController.VinculaDispositivo saves it.
            using (var item = new cDispositivoVinculado())
            {
                item.addCampo("IdVenda", 71602, true);
                item.addCampo("DataEmissao", new DateTime(2031, 9, 4, 8, 15, 0), true);
                item.addCampo("Json", "{\"os\":71602,\"plataforma\":\"android\"}", false);
                item.addCampo("plataforma", "android", false);
                item.Insert(1);
                item.trasacao.Commit();
            }
            using (var lido = new cDispositivoVinculado())
            {
                lido.addWhere("IdVenda", 71602);
                // CarregarObj fills the typed properties read below.
                lido.CarregarObj();
                Assert.True(lido.temregistro);
                // Id is generated on insert.
                Assert.True(lido.Id > 0);
                Assert.Equal("android", lido.plataforma);
                Assert.Equal(new DateTime(2031, 9, 4, 8, 15, 0), lido.DataEmissao);
                Assert.Contains("\"os\":71602", lido.Json);
            }
        }

        [Fact]
        public void L16_relatorio_guarda_o_modelo()
        {
            var rel = new cRelatorios { CodModelo = 3, DesModelo = "Faturamento mensal", DatModelo = new DateTime(2031, 9, 5) };
            Assert.Equal(3, rel.CodModelo);
            Assert.Equal("Faturamento mensal", rel.DesModelo);
            Assert.Equal(new DateTime(2031, 9, 5), rel.DatModelo);
        }

        [Fact]
        public void L16_custos_de_veiculo_do_titulo_com_o_pagamento()
        {
            int carro = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Van ABC-1D16')");
            int onibus = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Onibus XYZ-9E16')");
            int paga = banco.Id("INSERT INTO contas (idtitulo, tpconta, vltitulo) VALUES (71603, 2, 260)");
            int aberta = banco.Id("INSERT INTO contas (idtitulo, tpconta, vltitulo) VALUES (71603, 2, 140)");
            int pagamento = banco.Id($"INSERT INTO Pagamentos (idconta, ddata, nvalor, nvalorMo) VALUES ({paga}, '2031-09-06', 260, 260)");
            string cv = "INSERT INTO contasVeiculos (idConta, idtitulo, idVeiculoPessoa, qtdeLitros, quilometragem, valor) VALUES ";
            // paga has a payment and aberta has none.
            banco.Sql(cv + $"({paga}, '71603', {carro}, 40.5, 120500, 260)");
            banco.Sql(cv + $"({aberta}, '71603', {onibus}, 20, 98000, 140)");
            // This row has the same account but another title. It is left out of the title lookup
            // and included in the account lookup.
            banco.Sql(cv + $"({aberta}, '71699', {onibus}, 10, 98100, 70)");

            DataTable dt = new cContasVeiculos().getContasVeiculosByIDTitulo("71603");
            // The row of title 71699 is left out.
            Assert.Equal(2, dt.Rows.Count);
            DataRow van = dt.Rows.Cast<DataRow>().Single(x => (string)x["dsRazao"] == "Van ABC-1D16");
            Assert.Equal(40.5m, Convert.ToDecimal(van["qtdeLitros"]));
            Assert.Equal(pagamento, Convert.ToInt32(van["idpagamento"]));
            DataRow bus = dt.Rows.Cast<DataRow>().Single(x => (string)x["dsRazao"] == "Onibus XYZ-9E16");
            Assert.Equal(140m, Convert.ToDecimal(bus["valor"]));
            // The account has no payment, so idpagamento is DBNull.
            Assert.Equal(DBNull.Value, bus["idpagamento"]);
            // A title holding a quote and an always-true condition matches no row, because the
            // whole text is compared as the title.
            Assert.Empty(new cContasVeiculos().getContasVeiculosByIDTitulo("x' OR '1'='1").Rows);

            // The vehicles of one account, as cFatAgrupadaContas reads them.
            var porConta = new cContasVeiculos();
            porConta.addWhere("idconta", aberta);
            // Both vehicles of the account come back, whatever the title: 140 and 70. They are
            // sorted here because row order is not fixed.
            Assert.Equal(new[] { 140m, 70m }, porConta.getTodosRegistros(true).Rows.Cast<DataRow>().Select(x => Convert.ToDecimal(x["valor"])).OrderByDescending(v => v));
        }
    }
}
