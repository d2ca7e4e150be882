/*
 * Integration tests that check how sales turn into receivable and payable accounts, run against
 * the shared database fixture. Each test seeds rows with raw SQL through Banco, calls cContas or a
 * related class, then reads the tables back to check the result. Cenario and Venda build the seed
 * data a test needs, and GerarContas runs account generation inside the sale's own transaction.
 * Every test shares one database, so each scenario creates its own unit, client and accounts and
 * filters its queries by the ids it inserted.
 */
using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L1: accounts payable/receivable (cContas): generate, confer, close, balances.</summary>
    [Collection("banco")]
    public class ContasTests
    {
        /// <summary>
        /// Injected by xUnit for the "banco" collection and shared by every test class in it, so
        /// rows written by other tests can be in the same tables.
        /// </summary>
        private readonly Banco banco;
        public ContasTests(Banco banco) { this.banco = banco; }


        /// <summary>A sale header (vendames) with these columns, numbered after the highest sale; its idVenda (the key, codVenda, is the identity's).</summary>

        /// <summary>A sale of the unit to the client paid on credit (nPagoCreditoLoja), with one item and the given instalments.</summary>
        private int Venda(int unidade, int cliente, decimal faturado, params (decimal valor, string vencimento)[] parcelas)
        {
            // The sale is marked as paid on store credit for the faturado amount. The instalments
            // inserted below must add up to that amount, as the refusal case in the
            // negative-instalment test shows.
            int venda = banco.NovaVenda("idEmpresa, idCliente, nSistema, nSituacao, nPagoCreditoLoja, nValorRepasse, DifFaturamento, dDataEmissao, dDataContabil, nNotaFiscal, idbanco, IdPacote, idCentroCusto, idMoeda, idPromotor",
                                  $"{unidade}, {cliente}, 0, 0, {faturado}, 0, 0, '2024-05-02', '2024-05-02', 0, 1, 0, 0, 1, 0");
            banco.Sql($"INSERT INTO vendaitens (IDVENDA, IDSEQITENS, IDUNIDADE, TIPOVENDA, NQUANTIDADE, NADICBONUS, NADICBONUSMO, NCOMISSAOPROMOTOR, DDATAEMISSAOITEM, DDATAIN, DDATAOUT, IDMOEDA) " +
                      $"VALUES ({venda}, 1, {unidade}, 'FATURADO', 1, 0, 0, 0, '2024-05-02', '2024-06-01', '2024-06-05', 1)");
            // The test expects this passenger to be copied into PaxPrincipal as surname/name.
            banco.Sql($"INSERT INTO vendapax (idVenda, idSeqItens, idSeqPax, dsNome, dsSobrenome) VALUES ({venda}, 1, 1, 'ANA', 'SILVA')");
            // Each tuple becomes one parcelasdavenda row with the same value in local and foreign
            // currency and nothing paid. Negative values are allowed.
            foreach (var p in parcelas)
                banco.Sql($"INSERT INTO parcelasdavenda (IdVenda, nValor, nValorMoeda, VlPago, dVencimento) VALUES ({venda}, {p.valor}, {p.valor}, 0, '{p.vencimento}')");
            return venda;
        }

        /// <summary>
        /// Loads the sale by id and builds a cContas on the sale's own transaction, so both share
        /// one unit of work. It commits only if generation returns. Otherwise it rolls back and
        /// rethrows, so callers can assert on the message and find no contas rows left behind.
        /// </summary>
        private void GerarContas(int idvenda)
        {
            using var venda = new cVendasEmissivo();
            venda.addWhere("idVenda", idvenda);
            venda.CarregarObj();
            try
            {
                new cContas(venda.trasacao).gerarContasVenda(venda, 1);
                venda.fechaTransacao();
            }
            catch
            {
                venda.cancelaTransacao();
                throw;
            }
        }

        /// <summary>
        /// Creates a unit, a client and a client ledger account whose code ends in the unit id. It
        /// points category 1 at that account and records it as the unit's nCliente parameter. The
        /// L1 test expects generated receivables to carry this ledger id as idpartida. The UPDATE
        /// on category 1 is global, so the most recent scenario's account is the one in force.
        /// </summary>
        private (int unidade, int cliente, int contaClientes) Cenario(string nome)
        {
            int unidade = banco.Id($"INSERT INTO unidades (nmunidade) VALUES ('{nome}')");
            int cliente = banco.Id($"INSERT INTO pessoas (dsRazao) VALUES ('Cliente {nome}')");
            int contaClientes = banco.Id($"INSERT INTO contascontabeis (dscodcontabil, nmcontacontabil, flexterno) VALUES ('1.1.3.{unidade}', 'CLIENTES {nome}', 1)");
            banco.Sql($"UPDATE tipocategoria SET idcontacontabil = {contaClientes} WHERE idtpcategoria = 1");
            banco.Sql($"INSERT INTO parametroscontabeis (idunidade, idempresa, nCliente, nForIRRF, nForBonus) VALUES ({unidade}, {unidade}, {contaClientes}, 0, 0)");
            return (unidade, cliente, contaClientes);
        }

        [Fact]
        public void Faturas_do_fornecedor_pela_emissao_do_item()
        {
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Cia FF')");
            int venda = banco.NovaVenda("idCliente, nSituacao, dDataEmissao, nTotaldaVenda, nPagoCreditoLoja", "0, 1, '2024-05-02', 0, 0");
            // Two items from the same supplier, emitted a month apart, with tickets FF1 and FF2.
            foreach (var (seq, emissao) in new[] { (1, "2024-05-02"), (2, "2024-06-02") })
            {
                banco.Sql($"INSERT INTO vendaitens (IDVENDA, IDSEQITENS, IDFORNECEDOR, NPAX, DDATAEMISSAOITEM) VALUES ({venda}, {seq}, {fornecedor}, 1, '{emissao}')");
                banco.Sql($"INSERT INTO vendapax (idVenda, idSeqItens, idSeqPax, dsTipoPassagem, dsBilheteLocInicial) VALUES ({venda}, {seq}, 1, 'T', 'FF{seq}')");
            }

            // The supplier filter goes in as a raw SQL fragment, and the emission window covers
            // only the first month. Only FF1 should come back.
            var faturas = new cContas().BuscarFaturasFornecedor("", 0, 0, "", $" AND i.idfornecedor = {fornecedor}", "", new DateTime(2024, 5, 1), new DateTime(2024, 5, 31));
            Assert.Equal("FF1", Assert.Single(faturas)["Etickt"]);
        }

        [Fact]
        public void L1_gera_confere_fecha_e_saldo_do_cliente()
        {
            var (unidade, cliente, contaClientes) = Cenario("L1");
            int venda = Venda(unidade, cliente, 1000m, (600m, "2024-06-02"), (400m, "2024-07-02"));

            // With instalments of 600 and 400, the test expects two receivables (tpconta 1) in
            // instalment order. Each one carries the client as idcreddev, the scenario's ledger
            // account as idpartida, the RECEBERFATURADO operation and the first instalment's due
            // date.
            GerarContas(venda);

            DataTable contas = banco.Tabela($"SELECT idconta, idparcela, tpconta, idtptitulo, vltitulo, idcreddev, idpartida, dsoperacao, naberfech, dtvencimento, PaxPrincipal FROM contas WHERE idvenda = {venda} ORDER BY idparcela");
            Assert.Equal(2, contas.Rows.Count);
            Assert.Equal(new[] { 600m, 400m }, contas.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["vltitulo"])).ToArray());
            Assert.Equal(new[] { 1, 2 }, contas.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["idparcela"])).ToArray());
            Assert.All(contas.Rows.Cast<DataRow>(), r =>
            {
                Assert.Equal(1, Convert.ToInt32(r["tpconta"]));
                Assert.Equal(cliente, Convert.ToInt32(r["idcreddev"]));
                Assert.Equal(contaClientes, Convert.ToInt32(r["idpartida"]));
                Assert.Equal("RECEBERFATURADO", r["dsoperacao"]);
                Assert.Equal("SILVA/ANA", r["PaxPrincipal"]);
            });
            Assert.Equal(new DateTime(2024, 6, 2), Convert.ToDateTime(contas.Rows[0]["dtvencimento"]));
            string ids = string.Join(",", contas.Rows.Cast<DataRow>().Select(r => r["idconta"]));

            // confer them into invoice 7001, then record a payment of the first instalment
            new cContas().marcarConferidos(7001, ids, 0, "2024-06-10", "2024-05-20", "FAT L1", "1", 1);
            // Paying 600 of the first instalment leaves 400 owed. The invoice total stays 600 +
            // 400 = 1000, and its saldo is 1000 − 600 = 400, still Pendente.
            banco.Sql($"INSERT INTO pagamentos (idconta, nvalor, nvalormo, ddata) VALUES ({contas.Rows[0]["idconta"]}, 600, 600, '2024-06-10')");

            DataRow saldo = new cContas().BuscarSaldoDevido(cliente).Rows[0];
            Assert.Equal(400m, Convert.ToDecimal(saldo["vlsaldo"]));
            var fatura = new cContas().buscarFaturasClientes(cliente, true).Single();
            Assert.Equal(7001, Convert.ToInt32(fatura["Fatura"]));
            Assert.Equal(1000m, Convert.ToDecimal(fatura["ValorFatura"]));
            Assert.Equal(400m, Convert.ToDecimal(fatura["Saldo"]));
            Assert.Equal("Pendente", fatura["Situacao"]);

            // the second instalment paid in two parts of 200 counts once in the invoice
            foreach (string dia in new[] { "2024-06-12", "2024-06-15" })
                banco.Sql($"INSERT INTO pagamentos (idconta, nvalor, nvalormo, ddata) VALUES ({contas.Rows[1]["idconta"]}, 200, 200, '{dia}')");
            // Saldo becomes 1000 − 600 − 200 − 200 = 0. ValorFatura stays 1000, which shows the
            // two payment rows on one account do not repeat that account's 400 in the invoice
            // total.
            fatura = new cContas().buscarFaturasClientes(cliente, true).Single();
            Assert.Equal(1000m, Convert.ToDecimal(fatura["ValorFatura"]));
            Assert.Equal(0m, Convert.ToDecimal(fatura["Saldo"]));

            // close them
            new cContas().executaNaoQuery(cContas.fecharContaPorIdContas(ids, "IN"), true);
            // After closing, the invoice reads Liquidado and the client's saldo is 0.
            Assert.Equal("Liquidado", new cContas().buscarFaturasClientes(cliente, true).Single()["Situacao"]);
            Assert.Equal(0m, Convert.ToDecimal(new cContas().BuscarSaldoDevido(cliente).Rows[0]["vlsaldo"]));
        }

        [Fact]
        public void Parcela_negativa_vira_conta_a_pagar_e_parcelas_que_nao_fecham_sao_recusadas()
        {
            var (unidade, cliente, _) = Cenario("L1b");
            // The instalments 600 and −100 add up to the 500 credited. The −100 one is expected to
            // become a payable (tpconta 2) of 100 with idtptitulo 2.
            int venda = Venda(unidade, cliente, 500m, (600m, "2024-06-02"), (-100m, "2024-06-02"));
            GerarContas(venda);
            DataRow pagar = banco.Tabela($"SELECT tpconta, idtptitulo, vltitulo FROM contas WHERE idvenda = {venda} AND tpconta = 2").Rows.Cast<DataRow>().Single();
            Assert.Equal(2, Convert.ToInt32(pagar["idtptitulo"]));
            Assert.Equal(100m, Convert.ToDecimal(pagar["vltitulo"]));

            // generating again rebuilds the same accounts instead of adding to them
            GerarContas(venda);
            // Still exactly two rows, one receivable and one payable, after generating the
            // accounts a second time.
            Assert.Equal(2, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM contas WHERE idvenda = {venda}")));

            // A single 600 instalment against 1000 credited leaves value undistributed. Generation
            // throws with the "#Valores Distribuidos" prefix, and the rollback in GerarContas
            // leaves no contas rows for this sale.
            int errada = Venda(unidade, cliente, 1000m, (600m, "2024-06-02"));
            var erro = Assert.Throws<Exception>(() => GerarContas(errada));
            Assert.StartsWith("#Valores Distribuidos", erro.Message);
            Assert.Equal(0, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM contas WHERE idvenda = {errada}")));
        }

        [Fact]
        public void Conferencia_marca_so_contas_abertas_e_pode_ser_desfeita()
        {
            // Two open payables. The second is already tied to invoice 99.
            int a = banco.Id("INSERT INTO contas (idtitulo, tpconta, vltitulo, naberfech) VALUES (401, 2, 10, 0)");
            int b = banco.Id("INSERT INTO contas (idtitulo, tpconta, vltitulo, naberfech, nrfatura) VALUES (402, 2, 20, 0, 99)");
            var contas = new cContas();
            // Conferring with 0 in the third argument puts invoice 8001 only on accounts that have
            // no invoice number yet. With 0 as the last argument, the account stays open
            // (naberfech 0).
            contas.marcarConferidos(8001, a + "," + b, 0, "2024-07-01", "2024-06-20", "F1", "1", 0);
            DataTable t = banco.Tabela($"SELECT idconta, nrfatura, naberfech FROM contas WHERE idconta IN ({a},{b}) ORDER BY idconta");
            Assert.Equal(8001, Convert.ToInt32(t.Rows[0]["nrfatura"]));
            Assert.Equal(0, Convert.ToInt32(t.Rows[0]["naberfech"]));          // without gerarContasItens it stays open
            Assert.Equal(99, Convert.ToInt32(t.Rows[1]["nrfatura"]));          // already invoiced: untouched

            // The same call with 1 in the third argument undoes the conference and sets nrfatura
            // back to NULL.
            contas.marcarConferidos(8001, a.ToString(), 1, "", "", "", "1", 0);
            Assert.Equal(DBNull.Value, banco.Tabela($"SELECT nrfatura FROM contas WHERE idconta = {a}").Rows[0]["nrfatura"]);
        }

        [Fact]
        public void Parcelas_do_cartao_dividem_o_liquido_por_mes()
        {
            // 100 net over three instalments. The split is 33.33, 33.33 and the remainder 33.34 on
            // the last, so the sum is exactly 100.
            int cartao = banco.Id("INSERT INTO cartoesdavenda (IdVenda, nNumParcelas, nValorLiquido, nValorLiquidoMO, dDataEmissao, dPrimeiroVcto) VALUES (1, 3, 100, 100, '2024-01-20', '2024-03-05')");
            using (var parcelas = new cCartoesDaVendaParcela())
                parcelas.GerarParcelasCartao(cartao, 1, parcelas.trasacao, 10, "OPE", true);
            DataTable p = new cCartoesDaVendaParcela().getParcelasdoCartao(cartao.ToString());
            Assert.Equal(new[] { 33.33m, 33.33m, 33.34m }, p.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["nValorParcela"])).ToArray());
            Assert.Equal(new[] { new DateTime(2024, 2, 10), new DateTime(2024, 3, 10), new DateTime(2024, 4, 10) },
                p.Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r["dVencimento"])).ToArray());

            // a client grouping falls due from the payment's first due date
            int crediario = banco.Id("INSERT INTO cartoesdavenda (IdVenda, nNumParcelas, nValorLiquido, dDataEmissao, dPrimeiroVcto) VALUES (1, 2, 50, '2024-01-20', '2024-03-05')");
            // With type CLI the schedule starts from the payment's first due date and keeps its
            // day, so the second instalment falls a month after the first, still on the 5th.
            using (var cli = new cCartoesDaVendaParcela())
                cli.GerarParcelasCartao(crediario, 1, cli.trasacao, 10, "CLI", true);
            Assert.Equal(new DateTime(2024, 4, 5), Convert.ToDateTime(new cCartoesDaVendaParcela().getParcelasdoCartao(crediario.ToString()).Rows[1]["dVencimento"]));

            // Zero instalments and no transaction: generation is expected to throw.
            int semParcelas = banco.Id("INSERT INTO cartoesdavenda (IdVenda, nNumParcelas, nValorLiquido) VALUES (1, 0, 50)");
            using (var falha = new cCartoesDaVendaParcela())
                Assert.Throws<Exception>(() => falha.GerarParcelasCartao(semParcelas, 1, null, 10, "OPE", false));
        }

        [Fact]
        public void Pax_receptivos_contados_por_tipo_e_partida_da_categoria_da_pessoa()
        {
            int venda = 990001;
            // Three ADT and one CHD under a sale id that is never created as a sale. Only
            // paxreceptivo rows refer to it.
            foreach (var (nome, tipo) in new[] { ("ANA", "ADT"), ("BIA", "ADT"), ("CAIO", "CHD"), ("DUDA", "ADT") })
                banco.Sql($"INSERT INTO paxreceptivo (idVenda, nmPax, tpPax, flPrincipal) VALUES ({venda}, '{nome}', '{tipo}', 'NAO')");
            var pax = new cPaxReceptivo();
            // The single count row has a column per pax type, with 0 for types that have no
            // passengers, such as COLO.
            var qtd = pax.BuscarQuantidadePorTipoPax(venda).Single();
            Assert.Equal(3, (int)qtd["ADT"]);
            Assert.Equal(1, (int)qtd["CHD"]);
            Assert.Equal(0, (int)qtd["COLO"]);
            // Asking for 2 ADT is expected to return the first two inserted, in that order.
            Assert.Equal(new[] { "ANA", "BIA" }, pax.BuscarPaxReceptivoPorQuantidadeETipo(venda, "ADT", 2).Select(p => (string)p["nmPax"]).ToArray());
            Assert.Equal(1, pax.BuscarQuantidadePax(venda, "CHD"));

            int conta = banco.Id("INSERT INTO contascontabeis (dscodcontabil, nmcontacontabil) VALUES ('2.1.9', 'VENDEDORES EXTERNOS')");
            banco.Sql($"INSERT INTO tipocategoria (siglatpcategoria, idcontacontabil) VALUES ('USUVX', {conta})");
            // A value ending in "-USUVX" resolves to the ledger account of the category with that
            // acronym. Plain "NADA" matches no category and yields 0.
            Assert.Equal(conta, new cContas().getPartidaContasPessoa("NADA-USUVX"));
            Assert.Equal(0, new cContas().getPartidaContasPessoa("NADA"));
        }
    }
}
