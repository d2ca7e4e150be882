using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L2: accounting entries (cLancamentos): post, list, reverse, reports.</summary>
    [Collection("banco")]
    public class LancamentosTests
    {
        private readonly Banco banco;
        public LancamentosTests(Banco banco) { this.banco = banco; }


        /// <summary>
        /// Accounts with dstipo 'R' count as result accounts in the DRE. Those with 'A' do not.
        /// </summary>
        private int Conta(string codigo, string nome, string tipo) =>
            banco.Id($"INSERT INTO contascontabeis (dscodcontabil, nmcontacontabil, dstipo, idmoeda, flexterno) VALUES ('{codigo}', '{nome}', '{tipo}', 1, 0)");

        [Fact]
        public void L2_partida_dobrada_lista_estorno_e_balancete()
        {
            int unidade = banco.Id("INSERT INTO unidades (nmunidade) VALUES ('Unidade L2')");
            int caixa = Conta("1.1.02.001", "CAIXA L2", "A");
            int receita = Conta("3.1.02.001", "RECEITA L2", "R");
            int banco1 = Conta("1.1.02.002", "BANCO L2", "A");
            int cancelamento = Conta("3.9.02.001", "CANCELAMENTOS L2", "R");
            int pessoa = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Cliente L2')");
            // The reversal debits the cancellation account named here for the unit.
            banco.Sql($"INSERT INTO parametroscontabeis (idunidade, idempresa, idcancelamento) VALUES ({unidade}, {unidade}, {cancelamento})");
            // The reversal credits the bank's ledger account (banco1).
            int idbanco = banco.Id($"INSERT INTO bancos (dsbanco, idunidade, idcontacontabil) VALUES ('Banco L2', {unidade}, {banco1})");

            // post: debit the cash, credit the revenue, each leg pointing at the other
            int idDebito, idCredito;
            using (var debito = new cLancamentos())
            {
                // Both objects share the debit's transaction, so all three writes commit together
                // at fechaTransacao.
                var credito = new cLancamentos(debito.trasacao);
                var vinculo = new cLancamentos(debito.trasacao);
                debito.LancamentoDebito(debito, caixa, "1.1.02.001", receita, unidade, "3.1.02.001", pessoa, unidade, "VENDA L2", 150.75m, 1);
                debito.LancamentoCredito(credito, caixa, "1.1.02.001", receita, unidade, "3.1.02.001", pessoa, unidade, "VENDA L2", 150.75m, debito.chave, 1);
                // This runs only after both legs exist, because it needs both keys.
                debito.LancamentoContraPartida(vinculo, credito.chave, debito.chave, 1);
                debito.fechaTransacao();
                idDebito = debito.chave;
                idCredito = credito.chave;
            }

            // list
            DataTable lista = new cLancamentos().pesquisaLancamento("", 0, 100, " and lancamentos.dscomplemento = 'VENDA L2'", "", "", "", "");
            Assert.Equal(2, lista.Rows.Count);
            DataRow d = lista.Select("dsoperacao = 'D'").Single(), c = lista.Select("dsoperacao = 'C'").Single();
            Assert.Equal(caixa, Convert.ToInt32(d["idreduzido"]));
            Assert.Equal(receita, Convert.ToInt32(c["idreduzido"]));
            Assert.Equal(150.75m, Convert.ToDecimal(d["vlvalor"]));
            Assert.Equal(idCredito, Convert.ToInt32(d["idlancamentocpartida"]));
            Assert.Equal(idDebito, Convert.ToInt32(c["idlancamentocpartida"]));
            // braces in the search text are searched as plain text (first page starts at 0)
            Assert.Equal(0, new cLancamentos().pesquisaLancamento("{VENDA L2}", 0, 100, " and lancamentos.dscomplemento = 'VENDA L2'", "", "", "", "").Rows.Count);
            // The count agrees with the empty page.
            Assert.Equal(0, new cLancamentos().countPesquisaLancamento("{VENDA L2}", " and lancamentos.dscomplemento = 'VENDA L2'", "", "", "", ""));

            // reverse: the entry's value goes from the bank to the cancellation account
            var parcelas = new DataTable();
            parcelas.Columns.Add("idunidade", typeof(int));
            parcelas.Columns.Add("idlancorigem", typeof(int));
            parcelas.Columns.Add("vlparcela", typeof(decimal));
            parcelas.Columns.Add("idbanco", typeof(int));
            parcelas.Columns.Add("idpessoa", typeof(int));
            // One row per entry to reverse. idlancorigem is the debit leg, and vlparcela is the
            // amount moved.
            parcelas.Rows.Add(unidade, idDebito, 150.75m, idbanco, pessoa);
            using (var e1 = new cLancamentos())
            {
                e1.CancelaLancamentos(e1, new cLancamentos(e1.trasacao), new cLancamentos(e1.trasacao), parcelas, 1, unidade);
                e1.fechaTransacao();
            }
            DataTable estorno = banco.Tabela($"SELECT idlancamento, dsoperacao, idreduzido, vlvalor, idlancamentocpartida, idlancorigem FROM lancamentos WHERE dscomplemento LIKE 'CANCELAMENTO DE LANCAMENTO%' AND idunidade = {unidade}");
            Assert.Equal(2, estorno.Rows.Count);
            DataRow ed = estorno.Select("dsoperacao = 'D'").Single(), ec = estorno.Select("dsoperacao = 'C'").Single();
            Assert.Equal(cancelamento, Convert.ToInt32(ed["idreduzido"]));
            Assert.Equal(banco1, Convert.ToInt32(ec["idreduzido"]));
            Assert.Equal(150.75m, Convert.ToDecimal(ec["vlvalor"]));
            // The debit leg of the reversal points at its credit leg.
            Assert.Equal(Convert.ToInt32(ec["idlancamento"]), Convert.ToInt32(ed["idlancamentocpartida"]));
            // both legs of the reversal point at the entry they reverse
            Assert.Equal(new[] { idDebito, idDebito }, new[] { ed, ec }.Select(r => Convert.ToInt32(r["idlancorigem"])));

            // trial balance of the unit: each account's debits, credits and balance
            string hoje = DateTime.Today.ToString("yyyy-MM-dd"), amanha = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            // The period runs from today to tomorrow because the entries above were posted today.
            var balancete = new cLancamentos().treeView_Geral("", "", hoje, amanha, unidade.ToString(), "0", "0", "0");
            var linhaCaixa = balancete.Single(l => Convert.ToInt32(l["idcontacontabil"]) == caixa);
            Assert.Equal(150.75m, Convert.ToDecimal(linhaCaixa["vldebito"]));
            Assert.Equal(150.75m, Convert.ToDecimal(linhaCaixa["vlsaldoatual"]));
            var linhaReceita = balancete.Single(l => Convert.ToInt32(l["idcontacontabil"]) == receita);
            Assert.Equal(150.75m, Convert.ToDecimal(linhaReceita["vlcredito"]));
            // Credits count negative in the balance.
            Assert.Equal(-150.75m, Convert.ToDecimal(linhaReceita["vlsaldoatual"]));
            // Four accounts: cash, revenue, cancellation and bank. 150.75 − 150.75 + 150.75 −
            // 150.75 = 0.
            Assert.Equal(4, balancete.Count);
            Assert.Equal(0m, balancete.Sum(l => Convert.ToDecimal(l["vlsaldoatual"])));
        }

        [Fact]
        public void Balancete_filtra_contas_periodo_e_saldo_anterior()
        {
            int unidade = banco.Id("INSERT INTO unidades (nmunidade) VALUES ('Unidade L2b')");
            int a = Conta("5.1.01", "ATIVO L2b", "A"), b = Conta("5.2.01", "PASSIVO L2b", "A"), fora = Conta("6.1.01", "FORA L2b", "A");
            // The "fora" account's code 6.1.01 falls outside the range 5.1.01–5.9.99 queried
            // below.
            foreach (var (conta, op, valor, data) in new[] { (a, "D", 100m, "2024-01-10"), (b, "C", 100m, "2024-01-10"), (a, "D", 40m, "2024-02-05"), (b, "C", 40m, "2024-02-05"), (fora, "D", 9m, "2024-02-05"), (a, "C", 5m, "2024-03-01") })
                banco.Sql($"INSERT INTO lancamentos (idunidade, idempresa, dtmovimento, dtcompetencia, vlvalor, dsoperacao, idreduzido, dssistemagerou) VALUES ({unidade}, {unidade}, '{data}', '{data}', {valor.ToString(System.Globalization.CultureInfo.InvariantCulture)}, '{op}', {conta}, 'N')");

            var linhas = new cLancamentos().treeView_Geral("5.1.01", "5.9.99", "2024-02-01", "2024-02-28", unidade.ToString(), "0", "0", "0");
            // Only a and b remain, since fora is outside the code range.
            Assert.Equal(2, linhas.Count);
            var la = linhas.Single(l => Convert.ToInt32(l["idcontacontabil"]) == a);
            // January's 100 becomes the prior balance. February adds the 40 debit, and March's 5
            // credit falls after the period, so 100 + 40 = 140.
            Assert.Equal(100m, Convert.ToDecimal(la["vlsaldoanterior"]));
            Assert.Equal(40m, Convert.ToDecimal(la["vldebito"]));
            Assert.Equal(140m, Convert.ToDecimal(la["vlsaldoatual"]));

            // month by month: one row per account and month; the pivot list keeps only the months it names
            var meses = new cLancamentos().treeView_MesMes("[2024-01],[2024-02]", "5.1.01", "5.1.01", "2024-01-01", "2024-03-31", unidade.ToString(), "0", "0", "0");
            // March is in the date range but not in the pivot list, so it is dropped.
            Assert.Equal(new[] { "2024-01", "2024-02" }, meses.Select(m => (string)m["mes"]).ToArray());
            Assert.Equal(40m, Convert.ToDecimal(meses[1]["vlsaldo"]));
        }

        [Fact]
        public void Dre_mes_a_mes_so_contas_de_resultado()
        {
            int unidade = banco.Id("INSERT INTO unidades (nmunidade) VALUES ('Unidade DRE')");
            int receita = Conta("7.1.01", "RECEITA DRE", "R"), despesa = Conta("7.2.01", "DESPESA DRE", "R"), caixa = Conta("7.0.01", "CAIXA DRE", "A");
            foreach (var (conta, op, valor, data) in new[] { (receita, "C", 300m, "2024-04-03"), (caixa, "D", 300m, "2024-04-03"), (despesa, "D", 120m, "2024-04-20"), (receita, "C", 50m, "2024-05-02") })
                banco.Sql($"INSERT INTO lancamentos (idunidade, idempresa, dtmovimento, dtcompetencia, vlvalor, dsoperacao, idreduzido, dssistemagerou) VALUES ({unidade}, {unidade}, '{data}', '{data}', {valor}, '{op}', {conta}, 'N')");

            var dre = new cLancamentos().treeView_DR_MesMes("", "", "", "2024-04-01", "2024-05-31", unidade.ToString(), "1", "0", "0", "");
            // The rows are revenue in April, expense in April and revenue in May. The 'A' cash
            // account is excluded.
            Assert.Equal(3, dre.Count);
            Assert.DoesNotContain(dre, l => Convert.ToInt32(l["idcontacontabil"]) == caixa);
            Assert.Equal(300m, Convert.ToDecimal(dre.Single(l => Convert.ToInt32(l["idcontacontabil"]) == receita && (string)l["mes"] == "2024-04")["vlresultado"]));
            // A debit on a result account shows as a negative result.
            Assert.Equal(-120m, Convert.ToDecimal(dre.Single(l => Convert.ToInt32(l["idcontacontabil"]) == despesa)["vlresultado"]));

            // With "D" only the debited account remains.
            var soDespesas = new cLancamentos().treeView_DR_MesMes("", "", "", "2024-04-01", "2024-05-31", unidade.ToString(), "1", "0", "0", "D");
            Assert.Equal(despesa, Convert.ToInt32(soDespesas.Single()["idcontacontabil"]));
        }

        [Fact]
        public void Movimento_fechado_bloqueia_a_data_da_conta()
        {
            int conta = Conta("8.1.01", "CAIXA FECHADO", "A");
            banco.Sql($"INSERT INTO caixa (idcontacontabil, idexterno, dtfechamento) VALUES ({conta}, 0, '2024-06-30')");
            var l = new cLancamentos();
            // The account is closed up to 2024-06-30, so a date on or before it returns the
            // message, and a later date returns "".
            Assert.Equal($"Caixa da conta ({conta}) não está aberto.", l.getFechamentoContaContabil(null, "2024-06-15", "", conta.ToString(), null, "", "", ""));
            Assert.Equal("", l.getFechamentoContaContabil(null, "2024-07-01", "", conta.ToString(), null, "", "", ""));
            // A non-numeric third argument raises FormatException.
            Assert.Throws<FormatException>(() => l.getFechamentoContaContabil(null, "2024-07-01", "abc", "", "", "", "", ""));
        }

        [Fact]
        public void Comissao_da_escala_e_apagar_lancamentos_do_sistema()
        {
            int venda = 880001;
            var item = new Dictionary<string, dynamic>
            {
                ["Venda"] = venda, ["Item"] = 7, ["Unidade"] = 1, ["Sequencia"] = 2, ["Escala"] = null,
                ["DataReserva"] = new DateTime(2024, 8, 1), ["DataApresentacao"] = new DateTime(2024, 8, 10)
            };
            var contas = new Dictionary<string, dynamic> { ["receitaReceptivo"] = "3.3.01", ["idReceitaReceptivo"] = 33 };
            using (var l = new cLancamentos())
            {
                // A negative commission posts a debit of its absolute value (45.5). The zero call
                // below posts nothing, hence a single row.
                l.GerarComissaoEmpresaEscala(l, item, "FATCOMISSAOITEM", -45.5m, contas, 1);
                l.GerarComissaoEmpresaEscala(l, item, "FATCOMISSAOITEM", 0m, contas, 1);
                l.fechaTransacao();
            }
            DataTable t = banco.Tabela($"SELECT dsoperacao, vlvalor, idreduzido, dscomplemento, idlancamentodavenda FROM lancamentos WHERE idvenda = {venda}");
            Assert.Single(t.Rows);
            Assert.Equal("D", t.Rows[0]["dsoperacao"]);
            Assert.Equal(45.5m, Convert.ToDecimal(t.Rows[0]["vlvalor"]));
            // The complement is "VENDA Nº" followed by sale, sequence and the type passed in.
            Assert.Equal("VENDA Nº 880001-2-FATCOMISSAOITEM", t.Rows[0]["dscomplemento"]);

            // deleting a sale's entries removes only those the system generated outside titles and payments
            banco.Sql($"INSERT INTO lancamentos (idlancamentodavenda, idvenda, dssistemagerou, vlvalor, dsoperacao) VALUES ({venda}, {venda}, 'N', 10, 'D')");
            banco.Sql($"INSERT INTO lancamentos (idlancamentodavenda, idvenda, dssistemagerou, vlvalor, dsoperacao, idpagamento) VALUES ({venda}, {venda}, 'S', 10, 'C', 5)");
            // Of the three rows, the commission entry is removed. The 'N' row and the row with
            // idpagamento 5 are kept.
            new cLancamentos().deletaLancamento(venda);
            DataTable resto = banco.Tabela($"SELECT dssistemagerou, idpagamento FROM lancamentos WHERE idvenda = {venda} ORDER BY idlancamento");
            Assert.Equal(2, resto.Rows.Count);
            Assert.Equal("N", resto.Rows[0]["dssistemagerou"]);
            Assert.Equal(5, Convert.ToInt32(resto.Rows[1]["idpagamento"]));
        }
    }
}
