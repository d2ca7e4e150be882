using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L4: cash-flow reconciliation (cFluxoCaixaConciliacao and its detail, allocation and view classes).</summary>
    [Collection("banco")]
    public class FinanceiroConciliacaoTests
    {
        private readonly Banco banco;
        public FinanceiroConciliacaoTests(Banco banco) { this.banco = banco; }


        /// <summary>A sale header (vendames) with these columns, numbered after the highest sale; its idVenda (the key, codVenda, is the identity's).</summary>

        private static DataRow Linha(DataTable dt, string coluna, object valor) =>
            dt.Rows.Cast<DataRow>().Single(r => Convert.ToString(r[coluna]) == Convert.ToString(valor));

        [Fact]
        public void L4_importa_extrato_lista_concilia_e_exclui()
        {
            // The import and its lines are saved through the classes, as the reconciliation screen does.
            int importacao;
            using (var fcc = new cFluxoCaixaConciliacao())
            {
                // Fields are gathered with addCampo and written by Insert. chave then holds the
                // new key, read before fechaTransacao.
                fcc.addCampo("banco", "Banco L4");
                fcc.addCampo("saldoInicial", 1000m);
                fcc.addCampo("creditoTotal", 500m);
                fcc.addCampo("debitoTotal", 200m);
                // saldoTotal 1300 = 1000 + credits 500 - debits 200.
                fcc.addCampo("saldoTotal", 1300m);
                fcc.addCampo("dtInicial", new DateTime(2031, 3, 1));
                fcc.addCampo("dtFinal", new DateTime(2031, 3, 31));
                fcc.addCampo("arquivo", "extrato-l4.ofx");
                fcc.Insert();
                importacao = fcc.chave;
                fcc.fechaTransacao();
            }
            Assert.True(importacao > 0);

            int credito, debito;
            using (var det = new cFluxoCaixaConciliacaoDetalhes())
            {
                det.addCampo("idFluxoCaixaConciliacao", importacao);
                det.addCampo("data", new DateTime(2031, 3, 5));
                det.addCampo("descricao", "TED RECEBIDA CLIENTE");
                det.addCampo("documento", "D-1");
                det.addCampo("creditodebito", 500m);
                // saldoParcial 1500 = opening 1000 + 500.
                det.addCampo("saldoParcial", 1500m);
                det.Insert();
                credito = det.chave;
                // Fields are cleared so the second line carries nothing over. That is why the
                // parent key is added again just below.
                det.camposClean();
                det.addCampo("idFluxoCaixaConciliacao", importacao);
                det.addCampo("data", new DateTime(2031, 3, 10));
                det.addCampo("descricao", "PAGTO FORNECEDOR");
                det.addCampo("documento", "D-2");
                // Debits are stored negative in creditodebito.
                det.addCampo("creditodebito", -200m);
                // 1300 = 1500 - 200, matching saldoTotal.
                det.addCampo("saldoParcial", 1300m);
                det.Insert();
                debito = det.chave;
                det.fechaTransacao();
            }

            // The credit line is split over two units.
            using (var rateio = new cFluxoCaixaConciliacaoRateios())
            {
                // 60% and 40% of the 500 credit are 300 and 200, adding up to the whole line.
                foreach (var (unidade, perc, valor) in new[] { (1, 60m, 300m), (2, 40m, 200m) })
                {
                    rateio.camposClean();
                    rateio.addCampo("idFluxoCaixaConciliacaoDetalhes", credito);
                    rateio.addCampo("data", new DateTime(2031, 3, 5));
                    rateio.addCampo("idunidade", unidade);
                    rateio.addCampo("valorPercentual", perc);
                    rateio.addCampo("valor", valor);
                    rateio.Insert();
                }
                rateio.fechaTransacao();
            }

            // Ledger entries of account 7401: the credit is linked to the statement line, the
            // debit is not; one falls outside the period and one belongs to another account.
            int lCredito = banco.Id($"INSERT INTO lancamentos (idreduzido, dtmovimento, dsoperacao, vlvalor, dscomplemento, idFluxoCaixaConciliacaoDetalhes) VALUES (7401, '2031-03-05', 'C', 500, 'RECEBIMENTO CLIENTE', {credito})");
            int lDebito = banco.Id("INSERT INTO lancamentos (idreduzido, dtmovimento, dsoperacao, vlvalor, dscomplemento) VALUES (7401, '2031-03-10', 'D', 200, 'PAGAMENTO FORNECEDOR')");
            // Dated after the import's period, so it must be left out.
            banco.Sql("INSERT INTO lancamentos (idreduzido, dtmovimento, dsoperacao, vlvalor, dscomplemento) VALUES (7401, '2031-04-02', 'C', 90, 'FORA DO PERIODO')");
            // Another account (7402), so it must be left out.
            banco.Sql("INSERT INTO lancamentos (idreduzido, dtmovimento, dsoperacao, vlvalor, dscomplemento) VALUES (7402, '2031-03-06', 'C', 70, 'OUTRA CONTA')");

            var conciliacao = new cFluxoCaixaConciliacao();
            DataRow imp = Linha(conciliacao.getFluxoCaixaConciliacao(), "idFluxoCaixaConciliacao", importacao);
            Assert.Equal("Banco L4", imp["banco"]);
            Assert.Equal(1000m, Convert.ToDecimal(imp["saldoInicial"]));
            Assert.Equal(500m, Convert.ToDecimal(imp["creditoTotal"]));
            Assert.Equal(200m, Convert.ToDecimal(imp["debitoTotal"]));
            Assert.Equal(1300m, Convert.ToDecimal(imp["saldoTotal"]));
            Assert.Equal(new DateTime(2031, 3, 31), Convert.ToDateTime(imp["dtFinal"]));
            Assert.Equal("extrato-l4.ofx", imp["arquivo"]);

            DataTable linhas = new cFluxoCaixaConciliacaoDetalhes().getFluxoCaixaConciliacaoDetalhes(importacao, "2031-03-01", "2031-03-31", 1);
            Assert.Equal(2, linhas.Rows.Count);
            Assert.Equal(500m, Convert.ToDecimal(Linha(linhas, "idFluxoCaixaConciliacaoDetalhes", credito)["creditodebito"]));
            Assert.Equal(-200m, Convert.ToDecimal(Linha(linhas, "idFluxoCaixaConciliacaoDetalhes", debito)["creditodebito"]));
            Assert.Equal("PAGTO FORNECEDOR", Linha(linhas, "idFluxoCaixaConciliacaoDetalhes", debito)["descricao"]);

            // Every entry of the period, reconciled first, debits negative, read into the view rows.
            var todos = conciliacao.getLancamentos(7401, "2031-03-01", "2031-03-31", -1).Rows.Cast<DataRow>()
                .Select(r => new cFluxoCaixaConciliacaoLancamentoView
                {
                    idlancamento = Convert.ToString(r["idlancamento"]),
                    dscomplemento = Convert.ToString(r["dscomplemento"]),
                    dsoperacao = Convert.ToString(r["dsoperacao"]),
                    dtmovimento = Convert.ToString(r["dtmovimento"]),
                    vlvalorCreditoDebito = Convert.ToDecimal(r["vlvalorCreditoDebito"]).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                    conciliado = Convert.ToInt32(r["conciliado"]),
                }).ToList();
            Assert.Equal(2, todos.Count);
            Assert.Equal(lCredito.ToString(), todos[0].idlancamento);
            Assert.Equal(1, todos[0].conciliado);
            // "0.00" with the invariant culture gives a dot separator, for instance "500.00".
            Assert.Equal("500.00", todos[0].vlvalorCreditoDebito);
            Assert.Equal(lDebito.ToString(), todos[1].idlancamento);
            Assert.Equal(0, todos[1].conciliado);
            Assert.Equal("-200.00", todos[1].vlvalorCreditoDebito);

            // 1 keeps only reconciled entries and 0 only pending ones; -1 above returns both.
            DataTable conciliados = conciliacao.getLancamentos(7401, "2031-03-01", "2031-03-31", 1);
            Assert.Equal(lCredito, Convert.ToInt32(conciliados.Rows.Cast<DataRow>().Single()["idlancamento"]));
            DataTable pendentes = conciliacao.getLancamentos(7401, "2031-03-01", "2031-03-31", 0);
            Assert.Equal(lDebito, Convert.ToInt32(pendentes.Rows.Cast<DataRow>().Single()["idlancamento"]));

            // The allocation rows as the screen reads them.
            var rateios = new cFluxoCaixaConciliacaoRateios();
            // The filter must be added before getTodosRegistros to limit the rows to the credit
            // line.
            rateios.addWhere("idFluxoCaixaConciliacaoDetalhes", credito);
            var views = rateios.getTodosRegistros(true).Rows.Cast<DataRow>()
                .Select(r => new cFluxoCaixaConciliacaoRateioView
                {
                    IdFluxoCaixaConciliacaoDetalhes = Convert.ToString(r["idFluxoCaixaConciliacaoDetalhes"]),
                    IdUnidade = Convert.ToString(r["idunidade"]),
                    ValorPercentual = Convert.ToDecimal(r["valorPercentual"]).ToString("0", System.Globalization.CultureInfo.InvariantCulture),
                    Valor = Convert.ToDecimal(r["valor"]).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
                }).OrderBy(v => v.IdUnidade).ToList();
            // Ordered by unit id as text, which sorts right for the one-digit ids here, so 60
            // comes before 40.
            Assert.Equal(new[] { "60", "40" }, views.Select(v => v.ValorPercentual));
            Assert.Equal(new[] { "300.00", "200.00" }, views.Select(v => v.Valor));
            Assert.All(views, v => Assert.Equal(credito.ToString(), v.IdFluxoCaixaConciliacaoDetalhes));

            // Deleting the import only flags it: the list skips it, the row stays.
            conciliacao.limparImportacoes(importacao.ToString());
            Assert.DoesNotContain(conciliacao.getFluxoCaixaConciliacao().Rows.Cast<DataRow>(), r => Convert.ToInt32(r["idFluxoCaixaConciliacao"]) == importacao);
            // The row is still present with excluido set.
            Assert.True(Convert.ToBoolean(banco.Sql($"SELECT excluido FROM FluxoCaixaConciliacao WHERE idFluxoCaixaConciliacao = {importacao}")));
        }

        /// <summary>Titles and payments that the reconciliation matches the statement against.</summary>
        [Fact]
        public void L4_titulos_pagamentos_e_contas_em_aberto_do_periodo()
        {
            int pessoa = banco.Id("INSERT INTO pessoas (dsRazao, ChavePix, dsBancoDeposito) VALUES ('Cliente L4', 'cliente@l4', '341')");
            int moeda = banco.Id("INSERT INTO Moedas (dsNome, dssigla) VALUES ('Real', 'BRL')");
            int tipo = banco.Id("INSERT INTO tipotitulo (dstipotitulo) VALUES ('BOLETO L4')");
            int pacote = banco.Id("INSERT INTO Pacotes (DsNome) VALUES ('Pacote Serra L4')");
            int venda = banco.NovaVenda("IdPacote, nSituacao", $"{pacote}, 1");
            string conta = "INSERT INTO contas (idtitulo, idparcela, tpconta, dsoperacao, idcreddev, idtptitulo, idmoeda, idvenda, nrfatura, dtemissao, dtvencimento, vltitulo, vltitulomo, naberfech) VALUES ";
            // Two receivable titles on invoice 94101, 300 + 200 = 500 in all.
            int c1 = banco.Id(conta + $"(84101, 1, 1, 'RECEBERFATURADO', {pessoa}, {tipo}, {moeda}, {venda}, 94101, '2031-05-02', '2031-05-20', 300, 300, 0)");
            int c2 = banco.Id(conta + $"(84102, 1, 1, 'RECEBERFATURADO', {pessoa}, {tipo}, {moeda}, {venda}, 94101, '2031-05-02', '2031-05-20', 200, 200, 0)");
            // A payable (tpconta 2) with no sale or invoice.
            int c3 = banco.Id(conta + $"(84103, 1, 2, 'PAGAR', {pessoa}, {tipo}, {moeda}, NULL, NULL, '2031-05-03', '2031-05-25', 150, 150, 0)");
            // Titles 84101 and 84102 are settled in grouped settlement 7741: 'P' partial 100 on
            // the first, 'T' total 200 on the second.
            banco.Sql($"INSERT INTO Pagamentos (idconta, ddata, nvalor, nvalorMo, ntaxacambio, Idfatagrupada, dsbaixapartot, dsobs) VALUES ({c1}, '2031-05-10', 100, 100, 1, 7741, 'P', 'parcial')");
            banco.Sql($"INSERT INTO Pagamentos (idconta, ddata, nvalor, nvalorMo, ntaxacambio, Idfatagrupada, dsbaixapartot) VALUES ({c2}, '2031-05-10', 200, 200, 1, 7741, 'T')");
            // Paid outside any grouped settlement, with njurosdesc 2.
            banco.Sql($"INSERT INTO Pagamentos (idconta, ddata, nvalor, nvalorMo, ntaxacambio, njurosdesc) VALUES ({c3}, '2031-05-12', 50, 50, 1, 2)");

            var fcc = new cFluxoCaixaConciliacao();

            DataTable titulos = fcc.getTitulosPorFatura("94101");
            Assert.Equal(new[] { 84101, 84102 }, titulos.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idtitulo"])).OrderBy(i => i));

            DataRow situacao = fcc.getSituacaoVendaPorTituloENrFatura(84102, 94101).Rows.Cast<DataRow>().Single();
            Assert.Equal(venda, Convert.ToInt32(situacao["idVenda"]));
            // A title with no invoice, asked with invoice 0, gives no row.
            Assert.Empty(fcc.getSituacaoVendaPorTituloENrFatura(84103, 0).Rows);

            // The grouped settlement 7741, one row per title, amounts received positive.
            DataTable fat = fcc.getFatAgrupada("2031-05-01", "2031-05-31", pessoa.ToString(), "7741");
            // Only the titles settled in 7741; the payable's payment has no grouped settlement.
            Assert.Equal(2, fat.Rows.Count);
            DataRow t1 = Linha(fat, "idtitulo", 84101);
            Assert.Equal(100m, Convert.ToDecimal(t1["valorPago"]));
            Assert.Equal(300m, Convert.ToDecimal(t1["vltitulo"]));
            Assert.Equal("RECEBIDO", t1["status"]);
            Assert.Equal("PARCIAL", t1["statusTipoBaixa"]);
            Assert.Equal("Pacote Serra L4", t1["Pacote"]);
            Assert.Equal("TOTAL", Linha(fat, "idtitulo", 84102)["statusTipoBaixa"]);

            // Title 0 returns every payment of the settlement; a title id narrows it to one.
            Assert.Equal(2, fcc.getPagamentosFatAgrupada(7741, 0, "2031-05-01", "2031-05-31").Rows.Count);
            DataRow pg = fcc.getPagamentosFatAgrupada(7741, 84102, "2031-05-01", "2031-05-31").Rows.Cast<DataRow>().Single();
            Assert.Equal(200m, Convert.ToDecimal(pg["nvalor"]));
            Assert.Equal("BRL", pg["dssigla"]);
            Assert.Equal("BOLETO L4", pg["dstipotitulo"]);

            // Titles are passed as a comma-separated list.
            DataTable baixados = fcc.getTitulosBaixados("84101,84103");
            Assert.Equal(2, baixados.Rows.Count);
            Assert.Equal(2m, Convert.ToDecimal(Linha(baixados, "idtitulo", 84103)["njurosdesc"]));
            // The payment on 84101 sets no njurosdesc, yet it reads as 0, not DBNull, which
            // Convert.ToDecimal would reject.
            Assert.Equal(0m, Convert.ToDecimal(Linha(baixados, "idtitulo", 84101)["njurosdesc"]));
            Assert.All(baixados.Rows.Cast<DataRow>(), r => Assert.Equal("Cliente L4", r["dsRazao"]));

            // Open titles by issue date: the invoice summed in one row, the payable on its own, negative.
            DataTable abertos = fcc.getFluxoCaixaContas("2031-05-01", "2031-05-31", "", "0", moeda.ToString(), 0, 0, 0);
            DataRow fatura = abertos.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["nrfatura"]) == 94101);
            // The invoice's titles are summed into one row with idconta 0. vltitulo 500 = 300 +
            // 200, and vlSaldo 200 = 500 - 100 - 200.
            Assert.Equal(0, Convert.ToInt32(fatura["idconta"]));
            Assert.Equal(500m, Convert.ToDecimal(fatura["vltitulo"]));
            Assert.Equal(200m, Convert.ToDecimal(fatura["vlSaldo"]));
            Assert.Equal("A RECEBER", fatura["status"]);
            Assert.Equal("cliente@l4", fatura["ChavePix"]);
            DataRow pagar = Linha(abertos, "idconta", c3);
            // Payables come back negative: title -150, paid -50, balance -100.
            Assert.Equal(-150m, Convert.ToDecimal(pagar["vltitulo"]));
            Assert.Equal(-50m, Convert.ToDecimal(pagar["valorPago"]));
            Assert.Equal(-100m, Convert.ToDecimal(pagar["vlSaldo"]));
            Assert.Equal("A PAGAR", pagar["status"]);

            // Filters: payables only; by due date outside the period; only invoiced titles, one row each.
            DataTable soPagar = fcc.getFluxoCaixaContas("2031-05-01", "2031-05-31", tipo.ToString(), "0", moeda.ToString(), 0, 0, 2);
            Assert.Equal(c3, Convert.ToInt32(soPagar.Rows.Cast<DataRow>().Single()["idconta"]));
            // All due dates fall after this period's end, so filtering by due date ("1") leaves
            // nothing.
            Assert.Empty(fcc.getFluxoCaixaContas("2031-05-01", "2031-05-19", "", "1", moeda.ToString(), 0, 0, 0).Rows);
            DataTable faturados = fcc.getFluxoCaixaContas("2031-05-01", "2031-05-31", "", "0", moeda.ToString(), 0, 1, 0);
            // The seventh argument set to 1 lists invoiced titles one row each instead of summed.
            Assert.Equal(new[] { c1, c2 }, faturados.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idconta"])).OrderBy(i => i));

            // June: two partial payments of one title count once; a title with no payment is all balance, with or without invoice.
            int c4 = banco.Id(conta + $"(84104, 1, 1, 'RECEBERFATURADO', {pessoa}, {tipo}, {moeda}, {venda}, 94102, '2031-06-02', '2031-06-20', 600, 600, 0)");
            int c5 = banco.Id(conta + $"(84105, 1, 1, 'RECEBERFATURADO', {pessoa}, {tipo}, {moeda}, {venda}, 94103, '2031-06-02', '2031-06-20', 250, 250, 0)");
            int c6 = banco.Id(conta + $"(84106, 1, 1, 'RECEBER', {pessoa}, {tipo}, {moeda}, NULL, NULL, '2031-06-03', '2031-06-25', 400, 400, 0)");
            int c7 = banco.Id(conta + $"(84107, 1, 1, 'RECEBER', {pessoa}, {tipo}, {moeda}, NULL, NULL, '2031-06-03', '2031-06-25', 180, 180, 0)");
            // c4 and c6 appear twice so each gets two payments of 100.
            foreach (int c in new[] { c4, c4, c6, c6 })
                banco.Sql($"INSERT INTO Pagamentos (idconta, ddata, nvalor, nvalorMo, ntaxacambio) VALUES ({c}, '2031-06-10', 100, 100, 1)");
            DataTable junho = fcc.getFluxoCaixaContas("2031-06-01", "2031-06-30", "", "0", moeda.ToString(), 0, 0, 0);
            DataRow f2 = Linha(junho, "nrfatura", 94102);
            // 600, not 1200: two payments must not repeat the title amount in the sum. Balance 400
            // = 600 - 200.
            Assert.Equal(600m, Convert.ToDecimal(f2["vltitulo"]));
            Assert.Equal(400m, Convert.ToDecimal(f2["vlSaldo"]));
            Assert.Equal(250m, Convert.ToDecimal(Linha(junho, "nrfatura", 94103)["vlSaldo"]));
            DataRow s6 = Linha(junho, "idconta", c6);
            Assert.Equal(400m, Convert.ToDecimal(s6["vltitulo"]));
            // 200 = 400 - two payments of 100.
            Assert.Equal(200m, Convert.ToDecimal(s6["vlSaldo"]));
            Assert.Equal(180m, Convert.ToDecimal(Linha(junho, "idconta", c7)["vlSaldo"]));
            DataTable faturadosJunho = fcc.getFluxoCaixaContas("2031-06-01", "2031-06-30", "", "0", moeda.ToString(), 0, 1, 0);
            Assert.Equal(400m, Convert.ToDecimal(Linha(faturadosJunho, "idconta", c4)["vlSaldo"]));
            Assert.Equal(250m, Convert.ToDecimal(Linha(faturadosJunho, "idconta", c5)["vlSaldo"]));
        }

        [Fact]
        public void L4_contas_contabeis_da_fatura_agrupada()
        {
            int caixa = banco.Id("INSERT INTO contascontabeis (nmcontacontabil) VALUES ('CAIXA L4')");
            int banco1 = banco.Id("INSERT INTO contascontabeis (nmcontacontabil) VALUES ('BANCO L4')");
            int fat = banco.Id($"INSERT INTO FatAgrupadaContas (CONTA1, PAGOVALCONTA1, CAMBIOCONTA1, VALORNAMOEDA1, CONTA2, PAGOVALCONTA2, CAMBIOCONTA2, VALORNAMOEDA2) VALUES ({caixa}, 120, 1, 120, {banco1}, 380, 1, 380)");
            // A row with no accounts must give no rows, not an empty pair.
            int semContas = banco.Id("INSERT INTO FatAgrupadaContas (CONTA1) VALUES (NULL)");

            DataTable contas = new cFluxoCaixaConciliacao().getContasContabeisFatAgrupada(fat);
            Assert.Equal(2, contas.Rows.Count);
            // The numbered columns come back as one row per account, named by titulo, with
            // PAGOVALCONTA holding that account's paid value.
            DataRow r1 = Linha(contas, "titulo", "CONTA1");
            Assert.Equal("CAIXA L4", r1["nmcontacontabil"]);
            Assert.Equal(120m, Convert.ToDecimal(r1["PAGOVALCONTA"]));
            Assert.Equal(380m, Convert.ToDecimal(Linha(contas, "titulo", "CONTA2")["PAGOVALCONTA"]));
            Assert.Empty(new cFluxoCaixaConciliacao().getContasContabeisFatAgrupada(semContas).Rows);
        }
    }
}
