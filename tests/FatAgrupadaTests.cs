using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L3: grouped settlements and supplier/person closings (cFatAgrupadaContas).</summary>
    [Collection("banco")]
    public class FatAgrupadaTests
    {
        private readonly Banco banco;
        public FatAgrupadaTests(Banco banco) { this.banco = banco; }


        /// <summary>An account of the person: tpconta 1 receivable, 2 payable.</summary>
        private int Conta(int unidade, int pessoa, int tpconta, decimal valor, string emissao, int titulo) =>
            banco.Id($"INSERT INTO contas (idtitulo, idparcela, idunidade, idempresa, idcreddev, tpconta, vltitulo, vltitulomo, idmoeda, dtemissao, dtvencimento, naberfech, idtptitulo, idcategoria) " +
               $"VALUES ({titulo}, 1, {unidade}, {unidade}, {pessoa}, {tpconta}, {valor}, {valor}, 1, '{emissao}', '{emissao}', 0, 1, 8)");

        /// <summary>
        /// A grouping of 0 leaves idfatagrupada NULL, marking a payment outside any grouped
        /// settlement.
        /// </summary>
        private void Pagamento(int idconta, decimal valor, string data, int fatagrupada = 0) =>
            banco.Sql($"INSERT INTO pagamentos (idconta, nvalor, nvalormo, ddata, idfatagrupada) VALUES ({idconta}, {valor}, {valor}, '{data}', {(fatagrupada == 0 ? "NULL" : fatagrupada.ToString())})");

        [Fact]
        public void L3_fechamento_do_fornecedor_na_data()
        {
            int unidade = banco.Id("INSERT INTO unidades (nmunidade) VALUES ('Unidade L3')");
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Fornecedor L3')");
            int aberta = Conta(unidade, fornecedor, 2, 1000m, "2024-01-10", 301);
            // This payment falls before the closing date, so it counts as paid on the date.
            Pagamento(aberta, 300m, "2024-01-20");
            Pagamento(aberta, 200m, "2024-02-15");                 // after the date: still owed on it
            // This account is fully paid before the date, so it drops out.
            int quitada = Conta(unidade, fornecedor, 2, 200m, "2024-01-05", 302);
            Pagamento(quitada, 200m, "2024-01-15");
            Conta(unidade, fornecedor, 2, 500m, "2024-02-05", 303);   // emitted after the date
            Conta(unidade, fornecedor, 1, 80m, "2024-01-12", 304);    // a receivable, not a payable

            // The second argument is the unit, passed as a string.
            DataTable fechamento = new cFatAgrupadaContas().FechamentoFonecedorAbertosNaData("2024-01-31", unidade.ToString());

            DataRow linha = Assert.Single(fechamento.Rows.Cast<DataRow>());
            Assert.Equal(aberta, Convert.ToInt32(linha["idconta"]));
            Assert.Equal(fornecedor, Convert.ToInt32(linha["idfornecedor"]));
            Assert.Equal("Fornecedor L3", linha["dsRazao"]);
            Assert.Equal(300m, Convert.ToDecimal(linha["vlpagonadata"]));
            // The balance on the date is 1000 - 300 = 700, and the payment of 200 in February is
            // ignored.
            Assert.Equal(700m, Convert.ToDecimal(linha["vlsaldo"]));
        }

        [Fact]
        public void Saldo_retroativo_do_fornecedor_e_da_pessoa_no_periodo()
        {
            int unidade = banco.Id("INSERT INTO unidades (nmunidade) VALUES ('Unidade L3b')");
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Fornecedor L3b')");
            // Emitted before the period, this account has 100 paid before the period starts, so
            // the previous balance is 400 - 100 = 300.
            int antiga = Conta(unidade, fornecedor, 2, 400m, "2023-12-01", 311);
            Pagamento(antiga, 100m, "2023-12-20");
            Pagamento(antiga, 150m, "2024-01-08");
            Conta(unidade, fornecedor, 2, 250m, "2024-01-15", 312);
            Conta(unidade, fornecedor, 1, 30m, "2024-01-16", 313);    // what the supplier owes us subtracts

            DataRow f = new cFatAgrupadaContas().FechamentoFonecedorNaData("2024-01-01", "2024-01-31", fornecedor).Rows.Cast<DataRow>().Single();
            // The previous balance is the unpaid part of the December account.
            Assert.Equal(300m, Convert.ToDecimal(f["vlsaldoanterior"]));
            // Titles in the period are the payable minus the receivable: 250 - 30 = 220.
            Assert.Equal(220m, Convert.ToDecimal(f["vltitulos"]));
            Assert.Equal(150m, Convert.ToDecimal(f["vlpagamentos"]));
            // The final balance is 300 + 220 - 150 = 370.
            Assert.Equal(370m, Convert.ToDecimal(f["vlsaldofinal"]));

            // the same accounts seen from the person's side: receivables add, payables subtract
            DataRow p = new cFatAgrupadaContas().FechamentoPessoaNaData("2024-01-01", "2024-01-31", "", fornecedor).Rows.Cast<DataRow>().Single();
            // From the person's side the signs flip, so the supplier's 300 owed reads -300.
            Assert.Equal(-300m, Convert.ToDecimal(p["vlsaldoanterior"]));
            Assert.Equal(-370m, Convert.ToDecimal(p["vlsaldofinal"]));

            // per sale and open on the date
            DataTable porVenda = new cFatAgrupadaContas().FechamentoFonecedorAbertosNaDataPorVenda("2024-01-10", fornecedor.ToString());
            // On 2024-01-10 both payments count: 400 - 100 - 150 = 150, and the account emitted on
            // the 15th is left out.
            Assert.Equal(150m, Convert.ToDecimal(porVenda.Rows.Cast<DataRow>().Single()["vlsaldo"]));
        }

        [Fact]
        public void Baixa_agrupada_lista_titulos_e_contabiliza_o_saldo()
        {
            int unidade = banco.Id("INSERT INTO unidades (nmunidade) VALUES ('Unidade L3c')");
            int pessoa = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Pessoa L3c')");
            int contaCategoria = banco.Id("INSERT INTO contascontabeis (dscodcontabil, nmcontacontabil, flexterno) VALUES ('2.1.03', 'FORNECEDORES L3c', 1)");
            int contaDespesa = banco.Id("INSERT INTO contascontabeis (dscodcontabil, nmcontacontabil, flexterno) VALUES ('4.1.03', 'DESPESA L3c', 0)");
            int categoria = banco.Id($"INSERT INTO tipocategoria (siglatpcategoria, idcontacontabil) VALUES ('FORL3C', {contaCategoria})");
            // This account carries the category, partida and contrapartida that the posting below
            // reads.
            int c1 = banco.Id($"INSERT INTO contas (idtitulo, idparcela, idunidade, idempresa, idcreddev, tpconta, vltitulo, vltitulomo, vlfaturamo, idmoeda, dtemissao, dtvencimento, naberfech, idcategoria, idpartida, idcontrapartida, flprovisao, dsobservacao) " +
                        $"VALUES (321, 1, {unidade}, {unidade}, {pessoa}, 2, 500, 500, 500, 1, '2024-03-01', '2024-03-10', 0, {categoria}, {contaCategoria}, {contaDespesa}, 0, 'HOTEL')");
            int c2 = Conta(unidade, pessoa, 2, 90m, "2024-03-02", 322);
            // VLTOTAL is 590 (500 + 90), while the payments in it total 290.
            int fatura = banco.Id($"INSERT INTO FatAgrupadaContas (IDPESSOA, DTPAGAMENTO, VLTOTAL) VALUES ({pessoa}, '2024-03-15', 590)");
            Pagamento(c1, 200m, "2024-03-15", fatura);
            Pagamento(c2, 90m, "2024-03-15", fatura);

            var fat = new cFatAgrupadaContas();
            // The accounts are listed comma-separated, in the order of their payments.
            Assert.Equal($"{c1},{c2}", fat.ListaTitulo(fatura));

            DataTable marcados = new cFatAgrupadaContas().getSaldoPorConta(c1 + "," + c2, true);
            DataRow m1 = marcados.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["idconta"]) == c1);
            // c1 still owes 500 - 200 = 300, and c2 is settled.
            Assert.Equal(300m, Convert.ToDecimal(m1["saldo"]));
            Assert.Equal(0m, Convert.ToDecimal(marcados.Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["idconta"]) == c2)["saldo"]));

            // the balance of the payable is posted on the person's account against the payment account (77);
            // the statement is written for the program's culture (pt-BR: "300,00" becomes 300.00)
            var cultura = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The statement is written in the current culture, so it is set to pt-BR and restored
            // in the finally block for the other tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
            string sql;
            try { sql = new cFatAgrupadaContas().reContabilizaContasAgrupada(fatura, m1, 1, 0, "2024-03-20", 1m, contaCategoria.ToString(), "2.1.03", "77").ToString(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = cultura; }
            // reContabilizaContasAgrupada only returns the SQL, and the posting happens here.
            banco.Sql(sql);
            DataTable l = banco.Tabela($"SELECT dsoperacao, vlvalor, idreduzido, idexterno, idreduzidocpartida, idcontacontabil, dscomplemento FROM lancamentos WHERE idfatagrupada = {fatura}");
            DataRow lanc = Assert.Single(l.Rows.Cast<DataRow>());
            // The balance of a payable is posted as a debit.
            Assert.Equal("D", lanc["dsoperacao"]);
            Assert.Equal(300m, Convert.ToDecimal(lanc["vlvalor"]));
            Assert.Equal(contaCategoria, Convert.ToInt32(lanc["idreduzido"]));
            Assert.Equal(pessoa, Convert.ToInt32(lanc["idexterno"]));
            Assert.Equal(77, Convert.ToInt32(lanc["idreduzidocpartida"]));
            // The complement is built as title.instalment: 321.1.
            Assert.Equal("TITULO Nº 321.1", lanc["dscomplemento"]);
        }

        [Fact]
        public void Contabilizacao_agrupada_recusa_conta_nao_numerica()
        {
            int pessoa = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Pessoa L3d')");
            int c = Conta(1, pessoa, 2, 50m, "2024-03-01", 331);
            DataRow m = new cFatAgrupadaContas().getSaldoPorConta(c.ToString(), true).Rows[0];
            // An empty account argument is parsed as a number and fails with FormatException.
            Assert.Throws<FormatException>(() => new cFatAgrupadaContas().reContabilizaContasAgrupada(1, m, 1, 0, "2024-03-20", 1m, "", "", "77"));
        }
    }
}
