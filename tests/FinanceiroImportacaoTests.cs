using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L15: imports of air tickets (cImportacaoBilhete) and of card and bank statements (cImportacaoCartoes).</summary>
    [Collection("banco")]
    public class FinanceiroImportacaoTests
    {
        private readonly Banco banco;
        public FinanceiroImportacaoTests(Banco banco) { this.banco = banco; }


        /// <summary>A sale header (vendames) with these columns, numbered after the highest sale; its idVenda (the key, codVenda, is the identity's).</summary>

        [Fact]
        public void L15_bilhetes_importados_do_arquivo_e_troca_de_fornecedor()
        {
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('GOL L15')");
            int consolidadora = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Consolidadora L15')");
            string b = "INSERT INTO importacaobilhetes (idusuario, idFornecedor, arquivo, dssigla, dsbilhete, loc, tarifacc, tarifainv, taxasembarque, valornet, utilizado, TrocarFornecedorInter, nomepax) VALUES ";
            // b1 has a card fare of 100 and an invoice fare of 400, and names the consolidator as
            // the supplier to switch to.
            int b1 = banco.Id(b + $"(1, {fornecedor}, 'gol-l15.csv', 'G3', '1272100000002', 'ABC123', 100, 400, 30, 450, NULL, {consolidadora}, 'SILVA/ANA')");
            int b2 = banco.Id(b + $"(1, {fornecedor}, 'gol-l15.csv', 'G3', '1272100000001', 'ABC124', 0, 300, 30, 310, NULL, NULL, 'SOUZA/RUI')");
            // Already used ('S' in utilizado), so it must not be loaded again.
            banco.Sql(b + $"(1, {fornecedor}, 'gol-l15.csv', 'G3', '1272100000003', 'ABC125', 0, 200, 30, 210, 'S', NULL, 'JA USADO')");
            // Another airline code in the same file, so the sigla filter drops it.
            banco.Sql(b + $"(1, {fornecedor}, 'gol-l15.csv', 'LA', '0452100000004', 'LAT126', 0, 200, 30, 210, NULL, NULL, 'OUTRA CIA')");
            // Same airline but another file name, so the file filter drops it.
            banco.Sql(b + $"(1, {fornecedor}, 'gol-l15-b.csv', 'G3', '1272100000005', 'ABC127', 0, 200, 30, 210, NULL, NULL, 'OUTRO ARQUIVO')");

            var imp = new cImportacaoBilhete();
            DataTable lidos = imp.carregarImportacao(1, "G3", fornecedor, "gol-l15.csv", "", "");
            // Only b1 and b2 remain. b2 has the lower ticket number and comes first, so this is
            // not insertion order.
            Assert.Equal(new[] { b2, b1 }, lidos.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idimportacao"])));
            // Row 1 is b1. Its invoice fare comes back as 400 + 100 = 500, while tarifacc keeps
            // 100.
            DataRow r1 = lidos.Rows[1];
            Assert.Equal(500m, Convert.ToDecimal(r1["tarifainv"]));      // invoice fare plus card fare
            Assert.Equal(100m, Convert.ToDecimal(r1["tarifacc"]));
            Assert.Equal("Consolidadora L15", r1["NomeFornecedorTroca"]);
            Assert.Equal("SILVA/ANA", r1["nomepax"]);
            // b2 has no replacement supplier, so the joined name stays DBNull.
            Assert.Equal(DBNull.Value, lidos.Rows[0]["NomeFornecedorTroca"]);
            // A sigla with a quote in it must give an empty table, not an exception, because the
            // quote is taken as part of the code.
            Assert.Empty(imp.carregarImportacao(1, "G3'", fornecedor, "gol-l15.csv", "", "").Rows);
            imp.fechaConexao();

            // The sale of a ticket changes supplier, in the item and in the entries.
            int venda = banco.NovaVenda("nSituacao", "1");
            int item = banco.Id($"INSERT INTO VendaItens (IDVENDA, IDSEQITENS, IDFORNECEDOR, IDPRESTADOR, dsnomeprestador) VALUES ({venda}, 1, {fornecedor}, {fornecedor}, 'GOL L15')");
            // This entry's idexterno is the old supplier, so it is the one to be switched.
            int lanc = banco.Id($"INSERT INTO lancamentos (idlancamentodavenda, idexterno, dsoperacao, vlvalor) VALUES ({venda}, {fornecedor}, 'D', 450)");
            // This entry belongs to another party (idexterno 1) and must keep its idexterno.
            int outro = banco.Id($"INSERT INTO lancamentos (idlancamentodavenda, idexterno, dsoperacao, vlvalor) VALUES ({venda}, 1, 'C', 500)");
            using (var troca = new cImportacaoBilhete())
            {
                troca.SubstituirFornecedornaVenda(consolidadora, "Consolidadora L15", item);
                // Only entries of this sale whose idexterno equals the third argument move to the
                // consolidator.
                troca.SubstituirFornecedornoContabil(consolidadora, venda, fornecedor);
                troca.darUpdate(venda);
                // The checks below read through banco, so they run only after fechaTransacao.
                troca.fechaTransacao();
            }
            DataRow vi = banco.Tabela($"SELECT IDFORNECEDOR, IDPRESTADOR, dsnomeprestador FROM VendaItens WHERE IDITEM = {item}").Rows[0];
            Assert.Equal(consolidadora, Convert.ToInt32(vi["IDFORNECEDOR"]));
            Assert.Equal(consolidadora, Convert.ToInt32(vi["IDPRESTADOR"]));
            Assert.Equal("Consolidadora L15", vi["dsnomeprestador"]);
            Assert.Equal(consolidadora, Convert.ToInt32(banco.Sql($"SELECT idexterno FROM lancamentos WHERE idlancamento = {lanc}")));
            Assert.Equal(1, Convert.ToInt32(banco.Sql($"SELECT idexterno FROM lancamentos WHERE idlancamento = {outro}")));
            // darUpdate also moves the sale from situation 1 to 3.
            Assert.Equal(3, Convert.ToInt32(banco.Sql($"SELECT nSituacao FROM VendaMes WHERE idVenda = {venda}")));
        }

        [Fact]
        public void L15_localizadores_duplicados_do_cliente_no_periodo()
        {
            string vm = "idcliente, ddataemissao, nSituacao, nsituacaoprocessada";
            // v1 and v2 are unprocessed. processada is marked in nsituacaoprocessada.
            int v1 = banco.NovaVenda(vm, "10977, '2019-02-01', 1, NULL");
            int v2 = banco.NovaVenda(vm, "10977, '2019-02-03', 1, NULL");
            int processada = banco.NovaVenda(vm, "10977, '2019-02-03', 1, 1");
            string vp = "INSERT INTO VendaPax (idVenda, idSeqItens, dsNome, dsLocalizador, dsBilheteLocInicial) VALUES ";
            banco.Sql(vp + $"({v1}, 1, 'ANA', 'DUPL15', '9570000000015')");
            banco.Sql(vp + $"({v2}, 1, 'ANA', 'DUPL15', '9570000000015')");
            // UNIC15 occurs once, so it is not a duplicate.
            banco.Sql(vp + $"({v1}, 1, 'RUI', 'UNIC15', '9570000000016')");
            // PROC15 repeats, but only inside a processed sale, so it is not reported.
            banco.Sql(vp + $"({processada}, 1, 'EVA', 'PROC15', '9570000000017')");
            banco.Sql(vp + $"({processada}, 1, 'EVA', 'PROC15', '9570000000017')");

            DataTable dup = new cImportacaoBilhete().buscalocalizadores();
            // Other tests share the database, so only locators ending in 15 are checked.
            var meus = dup.Rows.Cast<DataRow>().Where(r => ((string)r["dslocalizador"]).EndsWith("15")).ToList();
            Assert.Equal(new[] { v1, v2 }, meus.Select(r => Convert.ToInt32(r["idVenda"])));
            Assert.All(meus, r => Assert.Equal("DUPL15", r["dslocalizador"]));
            // Each duplicate row carries its locator's total count, 2 here.
            Assert.All(meus, r => Assert.Equal(2, Convert.ToInt32(r["cnt_loc"])));
        }

        /// <summary>
        /// An idConta of "0" marks the unmatched copy of an import line; any other value marks the
        /// matched one. Single throws when there is none or more than one.
        /// </summary>
        private static Dictionary<string, string> Uma(IEnumerable<Dictionary<string, string>> linhas, string idImportacao, bool conferida) =>
            linhas.Single(l => l["idImportacao"] == idImportacao && (l["idConta"] != "0") == conferida);

        [Fact]
        public void L15_extrato_do_cartao_conferido_com_as_parcelas_das_vendas()
        {
            int usuario = banco.NovoUsuario("importador.l15", "x");
            int operadora = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Rede L15')");
            int outraOperadora = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Stone L15')");
            int venda = banco.NovaVenda("nSituacao", "1");
            int cartao = banco.Id($"INSERT INTO CartoesDaVenda (IdVenda, IdOperadora, dsAutorizacao, nValorCartao) VALUES ({venda}, {operadora}, '001234', 750)");
            int vencimento = banco.Id($"INSERT INTO CartoesDaVendaVencimento (IdLancamento, nParcela, dVencimento, nValorParcela) VALUES ({cartao}, 2, '2031-08-15', 250)");
            // This is the receivable for instalment 2 of 3, keyed by authorisation 001234 and
            // linked to the due date above.
            int conta = banco.Id($"INSERT INTO contas (idtitulo, idparcela, tpconta, dsoperacao, idcreddev, idvenda, vltitulo, naberfech, dsnfautorizacao, idsequenciaparcela, nrparcelas, idVencimentoParcela) VALUES (71501, 2, 1, 'RECEBERCARTAO', {operadora}, {venda}, 250, 0, '001234', 2, 3, {vencimento})");

            string ic = "INSERT INTO importacaoCartoes (idUsuario, idOperadora, nmarquivo, nrAutorizacao, NumParcela, descricao, vlBruto, vltaxas, dtPagamento, dtVenda, nrCartao, Bandeira, nrDocumento, nomepax, loc, nrFatura) VALUES ";
            // m1 matches the receivable, with the same operator, authorisation and instalment.
            int m1 = banco.Id(ic + $"({usuario}, {operadora}, 'rede-l15.csv', '001234', 2, 'VENDA-2/3', 255, 5, '15/08/2031', '01/06/2031', '4111****1111', 'VISA', 'DOC1', 'ANA', 'LOC1', NULL)");
            // No sale carries m2's authorisation, so it comes only unmatched, with net 100 − 2 =
            // 98.
            int m2 = banco.Id(ic + $"({usuario}, {operadora}, 'rede-l15.csv', '999999', 1, 'VENDA-1/1', 100, 2, '15/08/2031', '02/06/2031', '5500****0000', 'MASTER', 'DOC2', NULL, NULL, NULL)");
            // m3 belongs to another operator and is dropped by the operadora filter.
            int m3 = banco.Id(ic + $"({usuario}, {outraOperadora}, 'rede-l15.csv', '001234', 2, 'VENDA-2/3', 255, 5, '15/08/2031', '01/06/2031', '4111****1111', 'VISA', 'DOC3', NULL, NULL, NULL)");
            // Already invoiced (nrFatura set), so OUTROS leaves it out.
            banco.Id(ic + $"({usuario}, {operadora}, 'rede-l15.csv', '001234', 2, 'VENDA-2/3', 255, 5, '15/08/2031', '01/06/2031', '4111****1111', 'VISA', 'DOC4', NULL, NULL, 88)");
            // m5 carries the authorisation without leading zeros and sits in another file.
            int m5 = banco.Id(ic + $"({usuario}, {operadora}, 'cielo-l15.csv', '1234', 2, 'VENDA-2/3', 250, 4, '15/08/2031', '01/06/2031', '4111****1111', 'VISA', 'DOC5', NULL, NULL, NULL)");

            var imp = new cImportacaoCartoes();
            // Loading by user returns all five lines, whatever their file or operator.
            Assert.Equal(5, imp.carregarImportacao(usuario).Rows.Count);

            // OUTROS with join: the line of the instalment comes matched (and again unmatched), the
            // line of another operator and the one already invoiced are left out.
            var outros = imp.carregaImportacaoCartao("rede-l15.csv", operadora.ToString(), "outros", "join");
            // That is m1 twice (matched and unmatched) plus m2 unmatched.
            Assert.Equal(3, outros.Count);
            var conferida = Uma(outros, m1.ToString(), true);
            Assert.Equal(conta.ToString(), conferida["idConta"]);
            // Net is gross minus fees, 255 − 5 = 250. The difference is gross minus instalment,
            // 255 − 250 = 5.
            Assert.Equal(250m, Convert.ToDecimal(conferida["vlLiquido"]));
            Assert.Equal(250m, Convert.ToDecimal(conferida["nValorParcela"]));
            Assert.Equal(5m, Convert.ToDecimal(conferida["vlDiferenca"]));
            Assert.Equal(5m, Convert.ToDecimal(conferida["diferença"]));
            Assert.Equal(2, Convert.ToInt32(conferida["nrparcelaarquivo"]));
            Assert.Equal(3, Convert.ToInt32(conferida["nrparcelas"]));
            Assert.Equal(cartao.ToString(), conferida["idCartoesdaVenda"]);
            // dtPagamento is stored as '15/08/2031' and read day first.
            Assert.Equal(new DateTime(2031, 8, 15), Convert.ToDateTime(conferida["dtPagamento"]));
            Assert.Equal("ANA", conferida["dsnomepax"]);
            // The unmatched copy has no receivable, so vltitulo is 0.
            Assert.Equal(0m, Convert.ToDecimal(Uma(outros, m1.ToString(), false)["vltitulo"]));
            Assert.Equal(98m, Convert.ToDecimal(Uma(outros, m2.ToString(), false)["vlLiquido"]));
            Assert.DoesNotContain(outros, l => l["idImportacao"] == m3.ToString());

            // CIELO pads the authorisation to six digits on both sides.
            var cielo = imp.carregaImportacaoCartao("cielo-l15.csv", operadora.ToString(), "cielo", "join");
            var c5 = Uma(cielo, m5.ToString(), true);
            Assert.Equal("001234", c5["nrAutorizacao"]);
            Assert.Equal(conta.ToString(), c5["idConta"]);
            // Gross 250 equals the instalment 250, so there is no difference.
            Assert.Equal(0m, Convert.ToDecimal(c5["vlDiferenca"]));

            // FUNPAY never joins: every line of the file, unmatched.
            var funpay = imp.carregaImportacaoCartao("rede-l15.csv", operadora.ToString(), "funpay", "join");
            // The count is three, as with OUTROS, but none of the lines is joined.
            Assert.Equal(3, funpay.Count);
            Assert.All(funpay, l => Assert.Equal("0", l["idConta"]));
            imp.fechaConexao();
        }

        [Fact]
        public void L15_extrato_de_boletos_sicoob_e_de_fornecedor_receptivo()
        {
            int operadora = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Sicoob L15')");
            int venda = banco.NovaVenda("nSituacao", "1");
            int cancelada = banco.NovaVenda("nSituacao", "3");
            int cartao = banco.Id($"INSERT INTO CartoesDaVenda (IdVenda, dsnome, localizador, dscpfcnpj, nValorCartao) VALUES ({venda}, 'MARIA SILVA', 'LOCS15', '12345678909', 480.5)");
            banco.Sql($"INSERT INTO CartoesDaVenda (IdVenda, dsnome, localizador, dscpfcnpj, nValorCartao) VALUES ({cancelada}, 'JOAO LIMA', 'LOCC15', '98765432100', 90)");
            string ic = "INSERT INTO importacaoCartoes (nmarquivo, valor, dssacado, nImportadorVenda, descricao, dtPagamento, dtVencimento, dtVenda, nrDocumento, SeuNumero, NossoNumero, vlMora) VALUES ";
            // s1 carries the locator and payer name of the open sale's card row.
            int s1 = banco.Id(ic + "('sicoob-l15.ret', 480.5, 'MARIA SILVA', 'LOCS15', 'BOLETO-1/2', '10/09/2031', '05/09/2031', '01/08/2031', '111', 'S1', 'N1', 1.5)");
            // s2 names the cancelled sale (nSituacao 3).
            int s2 = banco.Id(ic + "('sicoob-l15.ret', 90, 'JOAO LIMA', 'LOCC15', 'BOLETO-1/1', '10/09/2031', '05/09/2031', '01/08/2031', '222', 'S2', 'N2', NULL)");

            var linhas = new cImportacaoCartoes().carregaImportacaoCartao("sicoob-l15.ret", operadora.ToString(), "sicoob", "");
            // These are s1 matched, s1 unmatched and s2 unmatched.
            Assert.Equal(3, linhas.Count);
            var daVenda = linhas.Single(l => l["idImportacao"] == s1.ToString() && l["idvenda"] != "0");
            Assert.Equal(venda.ToString(), daVenda["idvenda"]);
            Assert.Equal(cartao.ToString(), daVenda["idCartoesdaVenda"]);
            Assert.Equal("12345678909", daVenda["dscpfcnpj"]);
            Assert.Equal(480.5m, Convert.ToDecimal(daVenda["vlLiquido"]));
            Assert.Equal(1, Convert.ToInt32(daVenda["nrparcelaarquivo"]));
            // '05/09/2031' is read day first.
            Assert.Equal(new DateTime(2031, 9, 5), Convert.ToDateTime(daVenda["dtVencimento"]));
            // The sale that was cancelled is not matched; both lines come unmatched too.
            Assert.DoesNotContain(linhas, l => l["idImportacao"] == s2.ToString() && l["idvenda"] != "0");
            // An unmatched line carries nrDocumento in dscpfcnpj.
            Assert.Equal("222", linhas.Single(l => l["idImportacao"] == s2.ToString())["dscpfcnpj"]);
            // A NULL vlMora comes back as 0.
            Assert.Equal(0m, Convert.ToDecimal(linhas.Single(l => l["idImportacao"] == s2.ToString())["vlMora"]));

            // A receptive supplier's statement, matched by booking locator to the item's payable.
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Receptivo L15')");
            banco.Sql($"INSERT INTO VendaItens (IDVENDA, IDSEQITENS, DSRESERVA, NTOTALNET) VALUES ({venda}, 1, 'RSV15', 300)");
            // This is the item's payable to the receptive supplier, equal to its net total of 300.
            int contaItem = banco.Id($"INSERT INTO contas (tpconta, dsoperacao, idcreddev, idvenda, idseqitens, vltitulo, naberfech, idparcela) VALUES (2, 'FATPAGARITEM', {fornecedor}, {venda}, 1, 300, 0, 1)");
            // Gross 310 minus fees 10 gives net 300, matching the item. The difference is 310 −
            // 300 = 10.
            int r1 = banco.Id($"INSERT INTO importacaoCartoes (nmarquivo, idOperadora, Localizador, vlBruto, vltaxas, dtPagamento) VALUES ('recep-l15.csv', {fornecedor}, 'RSV15', 310, 10, '20/09/2031')");
            var recep = new cImportacaoCartoes().carregaImportacaoFornecedorRecep("recep-l15.csv", fornecedor.ToString(), "receptivo");
            // These are one matched and one unmatched copy of r1.
            Assert.Equal(2, recep.Count);
            var casada = recep.Single(l => l["idConta"] != "0");
            Assert.Equal(contaItem.ToString(), casada["idConta"]);
            Assert.Equal(300m, Convert.ToDecimal(casada["TotalItem"]));
            Assert.Equal(10m, Convert.ToDecimal(casada["vlDiferenca"]));
            Assert.Equal(300m, Convert.ToDecimal(casada["vlLiquido"]));
            Assert.Equal(r1.ToString(), recep.Single(l => l["idConta"] == "0")["idImportacao"]);
            // A supplier with no lines gives an empty list.
            Assert.Empty(new cImportacaoCartoes().carregaImportacaoFornecedorRecep("recep-l15.csv", (fornecedor + 100000).ToString(), "receptivo"));
        }
    }
}
