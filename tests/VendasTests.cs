/*
 * Tests cVendasEmissivo directly against the shared database: listing filters, profitability,
 * due-date rules, copying and cancelling, item total calculations and payment checks. Venda, Item
 * and Pessoa insert rows with raw SQL. VendaComItens builds a sale with one priced item, one
 * refund item and one passenger, which several tests start from. A cVendasEmissivo instance works
 * in its own transaction, which each test ends with fechaTransacao or rolls back with
 * cancelaTransacao. The payment test also sets the thread culture and parameter rows for a while
 * and puts both back in finally blocks.
 */
using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L5: emissive sales (cVendasEmissivo): list, filter, copy, cancel, profitability, due dates.</summary>
    [Collection("banco")]
    public class VendasTests
    {
        /// <summary>
        /// The collection fixture shared with the other "banco" tests, used here for raw SQL and
        /// user creation.
        /// </summary>
        private readonly Banco banco;
        public VendasTests(Banco banco) { this.banco = banco; }


        /// <summary>A draft emissive sale of the client, numbered after the highest one (its key, codVenda, is the identity's).</summary>
        private int Venda(int cliente, int unidade, string colunas = "", string valores = "")
        {
            // The new idVenda is the highest existing one plus 1, and ISNULL makes it 1 on an
            // empty table.
            int id = Convert.ToInt32(banco.Sql("SELECT ISNULL(MAX(idvenda), 0) + 1 FROM vendames"));
            // colunas and valores are appended after the fixed columns, so callers must start each
            // with ", ", as in ", TotalPortal" and ", 900".
            banco.Sql($"INSERT INTO vendames (idVenda, idCliente, idEmpresa, nSistema, nSituacao, dDataEmissao{colunas}) " +
                      $"VALUES ({id}, {cliente}, {unidade}, 0, 1, '2024-05-10'{valores})");
            return id;
        }

        /// <summary>
        /// Returns the new item's key, later used as IDITEM in vendapax rows.
        /// </summary>
        private int Item(int venda, int seq, string colunas, string valores) =>
            banco.Id($"INSERT INTO vendaitens (IDVENDA, IDSEQITENS, {colunas}) VALUES ({venda}, {seq}, {valores})");

        /// <summary>
        /// Uses the same leading-comma convention as Venda for the optional columns.
        /// </summary>
        private int Pessoa(string nome, string colunas = "", string valores = "") =>
            banco.Id($"INSERT INTO pessoas (dsRazao{colunas}) VALUES ('{nome}'{valores})");

        /// <summary>A sale of 1000 (repasse 50 × 2, net 600, expenses 50, issuer 25 × 2) with one passenger and a refund item.</summary>
        private (int venda, int unidade, int cliente) VendaComItens(string sufixo)
        {
            // ndiasPrazo 10 drives the due date in the L5 test: issued on the 10th, due on the
            // 20th.
            int cliente = Pessoa("Cliente " + sufixo, ", idCategoria, ndiasPrazo, nDiaVencimento", ", 'CLI', 10, 11");
            int fornecedor = Pessoa("Hotel " + sufixo, ", idCategoria", ", 'FOR'");
            // A unit of its own lets the listing filters and counts find only this test's sales.
            int unidade = banco.Id($"INSERT INTO unidades (nmunidade) VALUES ('Filial {sufixo}')");
            // TotalPortal 900 against the item total of 1000 is the 100 that rentabilidade reports
            // as DiferencaVenda.
            int venda = Venda(cliente, unidade, ", TotalPortal", ", 900");
            // Quantity 2 turns the per-unit passed-on commission of 50 into 100 and the issuer's
            // 25 into 50. The locator LOC-suffix is what the supplier-locator filter searches for.
            int item = Item(venda, 1, "IDFORNECEDOR, IDMOEDA, NQUANTIDADE, NTOTALITEM, NCOMISSAOREPASSE, NTOTALNET, NADICBONUS, NADICDESPESA, NTAXAPROVISAO, NTAXACCEMPRESA, NCOMISSAOEMISSOR, NPAGODIRETO, DSLOCALIZADORHOTEL",
                $"{fornecedor}, 1, 2, 1000, 50, 600, 10, 15, 5, 10, 25, 0, 'LOC-{sufixo}'");
            // The refund item is the second row that the listing shows without a passenger. A copy
            // keeps it, giving 1000 + 300 = 1300.
            Item(venda, 2, "TIPOVENDA, IDMOEDA, NQUANTIDADE, NTOTALITEM", "'REEMBOLSO', 1, 1, 300");
            // The surname SILVA plus the suffix makes the passenger findable by the nomepax
            // filter. It is shown as "SILVAL5/ ANA" in the listing.
            banco.Sql($"INSERT INTO vendapax (idVenda, IDITEM, idSeqItens, idSeqPax, dsNome, dsSobrenome, nStatusFornecedor) VALUES ({venda}, {item}, 1, 1, 'ANA', 'SILVA{sufixo}', 0)");
            return (venda, unidade, cliente);
        }

        [Fact]
        public void L5_filtra_lista_rentabilidade_vencimento_copia_e_cancela()
        {
            var (venda, unidade, cliente) = VendaComItens("L5");
            int usuario = banco.NovoUsuario("maria.l5", "x");
            var vendas = new cVendasEmissivo();

            // The filter returns the matching sale ids as one string, here the only match. The
            // search text "silval5" is lowercase and still matches.
            string achadas = vendas.FiltarListagemDeVendas("silval5", "2024-05-01", "2024-05-31", 0, unidade, "nomepax", "", 0, "");
            Assert.Equal(venda.ToString(), achadas);
            // The ids found above are passed in as the last argument, and the result has one row
            // per item.
            DataTable lista = vendas.listavendasbyvendedor("silval5", 0, 10, 0, achadas);
            Assert.Equal(2, lista.Rows.Count);
            // The rows are sorted before comparing because the test does not rely on their order.
            // The refund item has no passenger, so its name is empty.
            Assert.Equal(new[] { "", "SILVAL5/ ANA" }, lista.Rows.Cast<DataRow>().Select(r => (string)r["dsnomepax"]).OrderBy(n => n));
            Assert.Equal("Cliente L5", lista.Rows[0]["cliente"]);

            DataRow rent = vendas.calcularRentabilidadeVenda(venda).Rows[0];
            Assert.Equal(1000m, Convert.ToDecimal(rent["totalvenda"]));
            // The figures fit the helper's summary: 1000 − 600 net − 100 passed on − 50 issuer =
            // 250, less 50 of expenses = 200, and 200 / 1000 is 20 percent.
            Assert.Equal(250m, Convert.ToDecimal(rent["resultado"]));
            Assert.Equal(200m, Convert.ToDecimal(rent["resultadoliquido"]));
            Assert.Equal(20m, Convert.ToDecimal(rent["perrentabilidade"]));
            Assert.Equal(100m, Convert.ToDecimal(rent["DiferencaVenda"]));

            // The client pays 10 days after issue (its nDiaVencimento 11).
            Assert.Equal(new DateTime(2024, 5, 20), cVendasEmissivo.calculaDataVencimento(null, unidade, new DateTime(2024, 5, 10), 0, cliente));

            // The copy takes its number from the control sequence: it goes past the numbers the other tests gave their sales.
            banco.SequenciaAposVendas("L5");
            var copiadora = new cVendasEmissivo();
            // The copy runs in the instance's own transaction, passed as trasacao. The new rows
            // can be read through banco only after fechaTransacao on the next line.
            int copia = copiadora.copiarVenda(venda, usuario, copiadora.trasacao, 0, 0, 0, 0, 0);
            copiadora.fechaTransacao();
            DataRow cabeca = banco.Tabela($"SELECT nSituacao, idCliente, dsIncluiu FROM vendames WHERE idVenda = {copia}").Rows[0];
            // The copy comes out in situation 1, for the same client, with the copier's login at
            // the end of dsIncluiu.
            Assert.Equal(1, Convert.ToInt32(cabeca["nSituacao"]));
            Assert.Equal(cliente, Convert.ToInt32(cabeca["idCliente"]));
            Assert.EndsWith("maria.l5", (string)cabeca["dsIncluiu"]);
            Assert.Equal(1300m, Convert.ToDecimal(banco.Sql($"SELECT SUM(NTOTALITEM) FROM vendaitens WHERE IDVENDA = {copia}")));
            // The join requires the copied passenger's IDITEM to belong to the copy, so the
            // passenger was moved onto the new item and not left on the old one.
            Assert.Equal(1, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM vendapax p JOIN vendaitens i ON i.IDITEM = p.IDITEM WHERE p.idVenda = {copia} AND i.IDVENDA = {copia}")));

            // An integracao row pointing at the sale. Cancelling with "INTEGRACAO" must clear its
            // idVenda.
            int integracao = banco.Id($"INSERT INTO integracao (idVenda, DSIGNORAR) VALUES ({venda}, 'N')");
            var cancela = new cVendasEmissivo();
            // The cancel also runs in the instance's transaction and is made visible by
            // fechaTransacao.
            cancela.cancelarVenda(venda, usuario, "INTEGRACAO", 0, 0);
            cancela.fechaTransacao();
            DataRow cancelada = banco.Tabela($"SELECT nSituacao, dsAlterou FROM vendames WHERE idVenda = {venda}").Rows[0];
            Assert.Equal(cVendasEmissivo.CANCELADA, Convert.ToInt32(cancelada["nSituacao"]));
            // dsAlterou ends with the login in upper case, while dsIncluiu of the copy kept it as
            // typed.
            Assert.EndsWith("MARIA.L5", (string)cancelada["dsAlterou"]);
            Assert.Equal(DBNull.Value, banco.Sql($"SELECT idVenda FROM integracao WHERE idintegracao = {integracao}"));
        }
        [Fact]
        public void Vencimento_pelas_regras_do_dia_e_pelos_calendarios_da_unidade()
        {
            int unidade = banco.Id("INSERT INTO unidades (nmunidade) VALUES ('Filial V5')");
            // The unit's client days are 10, 20 and 5, its supplier days are 7, 17 and 27, and
            // commissions passed on fall due 15 days after issue.
            banco.Sql($"INSERT INTO parametroscontabeis (idunidade, nVcto1Cliente, nVcto2Cliente, nVcto3Cliente, nVcto1Fornec, nVcto2Fornec, nVcto3Fornec, nDiasRepasse) VALUES ({unidade}, 10, 20, 5, 7, 17, 27, 15)");
            // Fixes the arrival, the departure and the presentation day, and varies the rule
            // number (dia), the term in days (prazo) and the issue date.
            Func<int, int, DateTime, DateTime> regra = (dia, prazo, emissao) =>
                cVendasEmissivo.calculaDataVencimento(null, unidade, emissao, 0, 0, "2024-04-25", "2024-04-28", prazo, dia, dataApresentacao: "2024-05-02");
            Assert.Equal(new DateTime(2024, 5, 10), regra(9, 10, new DateTime(2024, 4, 20)));   // after the 15th: from the 1st of next month
            // From the 15th, 15 + 10 = 25.
            Assert.Equal(new DateTime(2024, 4, 25), regra(9, 10, new DateTime(2024, 4, 5)));    // up to the 15th: from the 15th
            Assert.Equal(new DateTime(2024, 5, 3), regra(10, 3, new DateTime(2024, 4, 5)));
            // Rule 11 counts from issue: 5 + 3 = 8.
            Assert.Equal(new DateTime(2024, 4, 8), regra(11, 3, new DateTime(2024, 4, 5)));
            // Arrival on the 25th + 2 = 27.
            Assert.Equal(new DateTime(2024, 4, 27), regra(12, 2, new DateTime(2024, 4, 5)));    // from arrival
            // Departure on the 28th + 2 = 30.
            Assert.Equal(new DateTime(2024, 4, 30), regra(13, 2, new DateTime(2024, 4, 5)));    // from departure
            // Presentation on the 2nd + 2 = 4.
            Assert.Equal(new DateTime(2024, 5, 4), regra(14, 2, new DateTime(2024, 4, 5)));     // from presentation
            Assert.Equal(new DateTime(2024, 4, 10), regra(3, 0, new DateTime(2024, 4, 3)));     // next Wednesday, never the same day

            // A client with no due day takes the unit's calendar: day numbers for clients, or weekly days.
            int cliente = Pessoa("Cliente V5");
            // The client row has no due day and no term, so the unit's client days 10, 20 and 5
            // from parametroscontabeis set the dates.
            Assert.Equal(new DateTime(2024, 3, 10), cVendasEmissivo.calculaDataVencimento(null, unidade, new DateTime(2024, 3, 3), 0, cliente));
            Assert.Equal(new DateTime(2024, 4, 20), cVendasEmissivo.calculaDataVencimento(null, unidade, new DateTime(2024, 3, 15), 0, cliente));
            Assert.Equal(new DateTime(2024, 4, 5), cVendasEmissivo.calculaDataVencimento(null, unidade, new DateTime(2024, 3, 25), 0, cliente));
            int fornecedor = Pessoa("Fornecedor V5");
            // A supplier uses the supplier days 7, 17 and 27 instead.
            Assert.Equal(new DateTime(2024, 4, 17), cVendasEmissivo.calculaDataVencimento(null, unidade, new DateTime(2024, 3, 15), fornecedor, 0));
            // A weekly calendar row for this unit and month 5 only. Its days 10, 18, 25 and 5
            // replace the day numbers for May.
            banco.Sql($"INSERT INTO vencimentosiatas (idunidade, Ano, Mes, VectoSemana1, VectoSemana2, VectoSemana3, VectoSemana4) VALUES ({unidade}, 2024, 5, 10, 18, 25, 5)");
            // The row with idunidade 0 and Mes 0 is the year's calendar that the June case falls
            // back on.
            banco.Sql("INSERT INTO vencimentosiatas (idunidade, Ano, Mes, VectoSemana1, VectoSemana2, VectoSemana3, VectoSemana4) VALUES (0, 2024, 0, 12, 19, 26, 6)");
            Assert.Equal(new DateTime(2024, 5, 10), cVendasEmissivo.calculaDataVencimento(null, unidade, new DateTime(2024, 5, 3), 0, cliente));
            // Issued late in May, the due date is the calendar's 5th, taken in the following
            // month.
            Assert.Equal(new DateTime(2024, 6, 5), cVendasEmissivo.calculaDataVencimento(null, unidade, new DateTime(2024, 5, 26), 0, cliente));
            // There is no month-6 row for the unit, so the year's row gives the 19th.
            Assert.Equal(new DateTime(2024, 6, 19), cVendasEmissivo.calculaDataVencimento(null, unidade, new DateTime(2024, 6, 12), 0, cliente));   // the year's row

            // The passed-on commission falls due nDiasRepasse after issue, unless something was invoiced.
            Assert.Equal(new DateTime(2024, 5, 25), cVendasEmissivo.calculaVencimentoRepasse(unidade, new DateTime(2024, 5, 10), new DateTime(2024, 6, 30), 0));
            Assert.Equal(new DateTime(2024, 6, 30), cVendasEmissivo.calculaVencimentoRepasse(unidade, new DateTime(2024, 5, 10), new DateTime(2024, 6, 30), 100));
        }

        [Fact]
        public void Rentabilidade_por_moeda_e_venda_so_de_reembolso()
        {
            int cliente = Pessoa("Cliente R5");
            // The conversion factors "*" and "/" are the ones Linha also uses for its items.
            int dolar = banco.Id("INSERT INTO Moedas (dsNome, dsSimbolo, dssigla, dsFatorConversao, dsFatorConversaoInverso) VALUES ('Dolar R5', 'US$', 'USD', '*', '/')");
            int venda = Venda(cliente, 1);
            // In dollars: total 500, net 300, paid directly 100, nothing passed on. The same item
            // is worth 2500 in local currency.
            Item(venda, 1, "IDMOEDA, NQUANTIDADE, NTOTALITEM, NTOTALITEMMO, NTOTALNETMO, NCOMISSAOREPASSEMO, NPAGODIRETOMO", $"{dolar}, 1, 2500, 500, 300, 0, 100");
            // The card pays 300 dollars, worth 1500 locally.
            banco.Sql($"INSERT INTO cartoesdavenda (IdVenda, idMoeda, tpConta, nValorCartao, nValorCartaoMO) VALUES ({venda}, {dolar}, 1, 1500, 300)");
            var vendas = new cVendasEmissivo();
            // The result has one entry per currency. Its values are strings, so they are parsed
            // with the invariant culture below.
            var porMoeda = vendas.CalcularRentabilidadePorMoeda(venda, 0);
            var dolares = Assert.Single(porMoeda);
            Assert.Equal("Dolar R5", dolares["moeda"]);
            Assert.Equal(100m, decimal.Parse(dolares["faltadistribuirMO"], System.Globalization.CultureInfo.InvariantCulture));   // 500 - 300 - 100
            // The per-currency profitability agrees with the 100 before any fee is added.
            Assert.Equal(100m, Convert.ToDecimal(vendas.calcularRentabilidadeVendaPorMoeda(venda).Rows[0]["resultado"]));
            // Provision and credit fees are expenses in the per-currency report as in the other queries: 100 - 10 - 5.
            banco.Sql($"UPDATE vendaitens SET NTAXAPROVISAOMO = 10, NTAXACREDITOSMO = 5 WHERE IDVENDA = {venda}");
            Assert.Equal(85m, decimal.Parse(Assert.Single(vendas.CalcularRentabilidadePorMoeda(venda, 0))["resultadoMO"], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(85m, Convert.ToDecimal(vendas.calcularRentabilidadeVendaPorMoeda(venda).Rows[0]["resultado"]));

            int soReembolso = Venda(cliente, 1);
            Item(soReembolso, 1, "TIPOVENDA, NQUANTIDADE, NTOTALITEM", "'REEMBOLSO', 1, 90");
            // A sale with only refund items gives no profitability row at all.
            Assert.Empty(vendas.calcularRentabilidadeVenda(soReembolso).Rows);
            // A sale with no items still gives a row from the per-currency query, with 0 percent.
            Assert.Equal(0m, Convert.ToDecimal(vendas.calcularRentabilidadeVendaPorMoeda(Venda(cliente, 1)).Rows[0]["perrentabilidade"]));
        }

        [Fact]
        public void Filtros_da_listagem_de_vendas()
        {
            var (venda, unidade, cliente) = VendaComItens("F5");
            var vendas = new cVendasEmissivo();
            Func<string, string, int, string> filtra = (tipo, texto, portais) =>
                vendas.FiltarListagemDeVendas(texto, "2024-05-01", "2024-05-31", 0, unidade, tipo, "", portais, "");
            // A sale number is trimmed and returned as typed, without a check against the sales.
            Assert.Equal("123", filtra("numvenda", " 123 ", 0));
            // Text that is not a number gives "0".
            Assert.Equal("0", filtra("numvenda", "12a", 0));
            Assert.Equal(venda.ToString(), filtra("localizadordofornecedor", "LOC-F5", 1));
            // With the portal flag 1, only the whole locator matches.
            Assert.Equal("", filtra("localizadordofornecedor", "F5", 1));         // exact for portal locators
            Assert.Equal(venda.ToString(), filtra("localizadordofornecedor", "F5", 0));
            Assert.Equal(venda.ToString(), filtra("nomedocliente", "Cliente F5", 0));
            Assert.Equal(venda.ToString(), filtra("nomepax", "silvaf5 / ana", 0));
            // The same client in June finds nothing, since the sale was issued in May.
            Assert.Equal("", vendas.FiltarListagemDeVendas("Cliente F5", "2024-06-01", "2024-06-30", 0, unidade, "nomedocliente", "", 0, ""));

            // With the last argument "1" both items of the sale in the unit and period are
            // counted. With "0" the same query counts none.
            Assert.Equal(2, vendas.listavendasbyvendedorcount("", 0, 0, 0, "", "2024-05-01", "2024-05-31", 0, unidade, "", "1"));
            Assert.Equal(0, new cVendasEmissivo().listavendasbyvendedorcount("", 0, 0, 0, "", "2024-05-01", "2024-05-31", 0, unidade, "", "0"));
        }

        /// <summary>The message of the refused cancellation (its transaction rolled back).</summary>
        private string Recusa(int venda, int usuario)
        {
            // A new instance per call, so each attempt has its own transaction.
            var vendas = new cVendasEmissivo();
            try
            {
                vendas.cancelarVenda(venda, usuario, "", 0, 0);
                // null means the cancellation was accepted. The tests here expect a message.
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                // The rollback runs in both cases, so the sale keeps its situation for the next
                // attempt and for the check at the end of the test.
                vendas.cancelaTransacao();
            }
        }

        [Fact]
        public void Cancelamento_recusado_com_item_escalado_ou_pagamento_do_cliente()
        {
            var (venda, unidade, cliente) = VendaComItens("C5");
            int usuario = banco.NovoUsuario("joao.c5", "x");
            // An item with IDESCALA set blocks the cancellation.
            banco.Sql($"UPDATE vendaitens SET IDESCALA = 7 WHERE IDVENDA = {venda} AND IDSEQITENS = 1");
            Assert.Contains("ITEM ESCALADO", Recusa(venda, usuario));

            // The item is cleared so that only the payment can cause the next refusal.
            banco.Sql($"UPDATE vendaitens SET IDESCALA = NULL WHERE IDVENDA = {venda}");
            // An account of the sale with a title of 500 and naberfech 0, with a payment of 200 on
            // it.
            int conta = banco.Id($"INSERT INTO contas (idvenda, idcategoria, tpconta, vltitulo, naberfech) VALUES ({venda}, 1, 1, 500, 0)");
            banco.Sql($"INSERT INTO pagamentos (idconta, nvalor) VALUES ({conta}, 200)");
            // The client's payment is on an account of the sale, so it counts among the sale's card accounts too.
            Assert.Equal("#A venda possui pagamentos de Cliente, Operadora", Recusa(venda, usuario));
            // After two refused attempts the sale is still in situation 1.
            Assert.Equal(1, Convert.ToInt32(banco.Sql($"SELECT nSituacao FROM vendames WHERE idVenda = {venda}")));
        }

        /// <summary>An item row for the calculations: every column 0 but the ones given.</summary>
        private static DataRow Linha(params (string coluna, object valor)[] valores)
        {
            // DataTable.Columns.Add with only a name creates string columns, so every value in
            // this row, 0 included, is stored as text.
            var t = new DataTable();
            foreach (string c in ("NFORMALANCAMENTO NTARIFAMO NTAXADUMO NTAXAEMBARQUEMO NSEGUROSMO NOUTRASTAXASMO NVALORDESCONTOMO NCAMBIOFORNECEDOR NADICLUCROMO NADICDESPESAMO " +
                                  "NDIFERENCACAMBIOMO NADICBONUSMO NADICBRINDESMO NADICEXTRASLUCROMO NVALORIRRFMO NVALORIOFMO NPAX NNOITES NPAGODIRETO NPAGOOUTROS NPAGODIRETOMO " +
                                  "NCOMISSAOOVERMO NCOMISSAONORMALMO NTAXACCCFMO NQUANTIDADE NRAVMO NRAV NADICEXTRASMO NCOMISSAONORMALREPASSEMO NCOMISSAOOVERREPASSEMO").Split(' '))
                t.Columns.Add(c);
            t.Columns.Add("DSFATORCONVERSAO");
            DataRow r = t.NewRow();
            foreach (DataColumn c in t.Columns)
                r[c] = c.ColumnName == "DSFATORCONVERSAO" ? (object)"*" : 0;
            foreach (var v in valores)
                r[v.coluna] = v.valor;
            return r;
        }

        [Fact]
        public void Totais_do_item_na_moeda_do_fornecedor_e_na_local()
        {
            var vendas = new cVendasEmissivo();
            // Entry mode 0: the unit value (100 + RAV 10) goes to local currency at rate 2, times 3 nights and 2 pax; the extras count once.
            DataRow convertido = Linha(("NTARIFAMO", 100), ("NCAMBIOFORNECEDOR", 2), ("NPAX", 2), ("NNOITES", 3), ("NADICLUCROMO", 10));
            // The second argument is the unit RAV and the third the amount passed on per night and
            // pax.
            var total = vendas.CalculaCampoTotalItem(convertido, 10, 5);
            // (100 + 10) × 3 nights × 2 pax = 660, plus the 10 of NADICLUCROMO counted once = 670.
            Assert.Equal(670m, total.NTOTALITEMMO);
            // 670 × rate 2 = 1340 in local currency.
            Assert.Equal(1340m, total.NTOTALITEM);
            // 670 − 5 × 3 × 2 = 640.
            Assert.Equal(640m, total.NETCLIENTEMO);      // less 5 passed on per night and pax
            Assert.Equal(670m, total.NPAGOOUTROSMO);     // nothing paid directly: all to others
            // Another mode converts only the fare; no nights count as one; a direct payment alone takes the whole total.
            var direto = vendas.CalculaCampoTotalItem(Linha(("NFORMALANCAMENTO", 1), ("NTARIFAMO", 100), ("NTAXADUMO", 7), ("NCAMBIOFORNECEDOR", 2), ("NPAX", 1), ("NPAGODIRETO", 1)), 0, 0);
            // 100 × 2 + 7 = 207: only the fare is converted, and no nights count as one.
            Assert.Equal(207m, direto.NTOTALITEM);
            Assert.Equal(207m, direto.NPAGODIRETO);
            Assert.Equal(0m, direto.NPAGOOUTROS);

            // The supplier's net: fare and taxes less the company commission (over + normal - card fee), times quantity, less paid directly.
            var net = vendas.CalculaCampoNetFornecedor(Linha(("NTARIFAMO", 100), ("NTAXADUMO", 10), ("NTAXAEMBARQUEMO", 5), ("NCOMISSAOOVERMO", 10), ("NCOMISSAONORMALMO", 5),
                ("NTAXACCCFMO", 2), ("NQUANTIDADE", 2), ("NPAGODIRETOMO", 50), ("NCAMBIOFORNECEDOR", 3)));
            Assert.Equal(new[] { 13m, 154m, 87m }, new[] { net.NCOMISSAOEMPRESAMO, net.NTOTALNETMO, net.NTARIFANETMO });
            // 154 × rate 3 = 462.
            Assert.Equal(462m, net.NTOTALNET);

            // Extras: 20% is kept as profit and the rest, per unit, becomes RAV passed on with the commission, less the card fee.
            var cliente = vendas.CalculaCampoNetCliente(Linha(("NADICEXTRASMO", 300), ("NADICEXTRASLUCROMO", 60), ("NQUANTIDADE", 3), ("NCOMISSAONORMALREPASSEMO", 20),
                ("NTAXACCCFMO", 2), ("NFORMALANCAMENTO", 1)), 0.2m);
            // 20% of 300 is the profit 60. The remaining 240 over 3 units is RAV 80. Passed on: 80
            // + 20 − 2 = 98.
            Assert.Equal(new[] { 60m, 80m, 98m }, new[] { cliente.NADICEXTRASLUCROMO, cliente.NRAVMO, cliente.NCOMISSAOREPASSEMO });
            Assert.Equal(0m, vendas.CalculaCampoNetCliente(Linha(("NTAXACCCFMO", 2)), 0.2m).NCOMISSAOREPASSEMO);   // no commission: no fee taken
        }

        [Fact]
        public void Pagamentos_da_venda_conferem_com_o_total_e_as_parcelas()
        {
            // The current culture is kept so that the outer finally can put it back whatever the
            // test does.
            var cultura = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
            try
            {
                var (venda, unidade, cliente) = VendaComItens("P5");
                // Clears every commission and sets one pax, so these do not enter the payment
                // checks.
                banco.Sql($"UPDATE vendaitens SET NPAX = 1, NPERCOMISSAO = 0, NCOMISSAONORMALMO = 0, NPERCOMISSAOREPASSE = 0, NCOMISSAONORMALREPASSEMO = 0, NCOMISSAOPROMOTOR = 0 WHERE IDVENDA = {venda}");
                banco.Sql($"UPDATE vendaitens SET NPAX = 0 WHERE IDVENDA = {venda} AND IDSEQITENS = 2");
                // 600 on store credit and 100 passed on, due in June.
                banco.Sql($"UPDATE vendames SET dVencimentoRepasse = '2024-06-10', nPagoCreditoLoja = 600, nValorRepasse = 100 WHERE idVenda = {venda}");
                banco.Sql($"INSERT INTO cartoesdavenda (IdVenda, tpConta, nValorCartao, juros) VALUES ({venda}, 1, 400, 0)");
                // The checks run in the sale's transaction, which the caller then rolls back: the message, or "" when they pass.
                Func<string> valida = () =>
                {
                    // Each check loads the sale afresh through addWhere and CarregarObj and rolls
                    // back in finally, so a check never changes the data the next one sees.
                    var v = new cVendasEmissivo();
                    v.addWhere("idVenda", venda);
                    v.CarregarObj();
                    try { v.validarPagamentosVendaEmissivo(1, "/tmp"); return ""; }
                    catch (Exception e) { return e.Message; }
                    finally { v.cancelaTransacao(); }
                };

                // 600 on credit + 400 by card = 1000, but no instalments yet.
                Assert.StartsWith("#Não há distribuição das parcelas", valida());
                // Two instalments of 250 due in June and July make all the checks pass.
                banco.Sql($"INSERT INTO parcelasdavenda (idVenda, nParcela, dVencimento, nValor) VALUES ({venda}, 1, '2024-06-10', 250), ({venda}, 2, '2024-07-10', 250)");
                Assert.Equal("", valida());
                // Moving the first instalment earlier makes the instalment check fail.
                banco.Sql($"UPDATE parcelasdavenda SET dVencimento = '2024-05-01' WHERE idVenda = {venda} AND nParcela = 1");
                Assert.StartsWith("#Existem parcelas", valida());

                // A card of 300 leaves the payments 100 short of the sale.
                banco.Sql($"UPDATE cartoesdavenda SET nValorCartao = 300 WHERE IdVenda = {venda}");
                Assert.StartsWith("#A soma dos valores de pagamento", valida());

                // Processing with the conference by currency: 1000 in reais (repasse 100) and 100 dollars (500 in reais, repasse 10 dollars or 50),
                // each paid by a card in its currency. The sale is saved before the card fees and accounts, which this unit has no parameters for.
                banco.Sql("INSERT INTO parametros (nmparametro, vlparametro) VALUES ('conferirpagtomoeda', '1'), ('faturadotabelacv', '1')");
                int dolar = banco.Id("INSERT INTO Moedas (dsNome, dsSimbolo, dssigla, dsFatorConversao, dsFatorConversaoInverso) VALUES ('Dolar P5', 'US$', 'USD', '*', '/')");
                int fornecedor = Pessoa("Hotel P5M", ", idCategoria", ", 'FOR'");
                // A second sale for the same client and unit, with the repasse due date set.
                int emMoedas = Venda(cliente, unidade, ", dVencimentoRepasse", ", '2024-06-10'");
                string colunas = "IDFORNECEDOR, IDMOEDA, NQUANTIDADE, NPAX, NTOTALITEM, NTOTALITEMMO, NCOMISSAOREPASSE, NCOMISSAOREPASSEMO, NCAMBIOCLIENTE, NCAMBIOFORNECEDOR, " +
                                 "NPERCOMISSAO, NCOMISSAONORMALMO, NPERCOMISSAOREPASSE, NCOMISSAONORMALREPASSEMO, NCOMISSAOPROMOTOR, NVALORDESCONTO, NVALORDESCONTOAUTORIZADO";
                // The local-currency item: 1000 at rate 1, with 100 passed on.
                int emReais = Item(emMoedas, 1, colunas, $"{fornecedor}, 1, 1, 1, 1000, 1000, 100, 100, 1, 1, 0, 0, 0, 0, 0, 0, 0");
                // The dollar item: 100 dollars at rate 5 = 500, with 10 dollars passed on = 50.
                Item(emMoedas, 2, colunas, $"{fornecedor}, {dolar}, 1, 0, 500, 100, 50, 10, 5, 5, 0, 0, 0, 0, 0, 0, 0");
                banco.Sql($"INSERT INTO vendapax (idVenda, IDITEM, idSeqItens, idSeqPax, dsNome, dsSobrenome, nStatusFornecedor) VALUES ({emMoedas}, {emReais}, 1, 1, 'RUI', 'SOUSA', 0)");
                // Each card pays its item in that item's currency: 1000 local and 100 dollars
                // (500).
                banco.Sql($"INSERT INTO cartoesdavenda (IdVenda, idMoeda, tpConta, nValorCartao, nValorCartaoMO, juros, nTaxaCC, nTaxaAntecip) VALUES ({emMoedas}, 1, 1, 1000, 1000, 0, 0, 0), ({emMoedas}, {dolar}, 1, 500, 100, 0, 0, 0)");
                var processa = new cVendasEmissivo();
                processa.addWhere("idVenda", emMoedas);
                processa.CarregarObj();
                try
                {
                    // Record.Exception takes whatever processing throws later on, so the totals it
                    // had already saved can still be checked.
                    Record.Exception(() => processa.processarPagamentosVendaEmissivo(1, "/tmp"));
                    // The sale is saved with its totals in reais, not the last currency's (100 and 10 dollars).
                    DataRow salva = processa.executaQuerySql($"SELECT nTotaldaVenda, nValorRepasse FROM vendames WHERE idVenda = {emMoedas}", false).Rows[0];
                    // 1000 + 500 = 1500 and 100 + 50 = 150, both in local currency.
                    Assert.Equal(new[] { 1500m, 150m }, new[] { Convert.ToDecimal(salva["nTotaldaVenda"]), Convert.ToDecimal(salva["nValorRepasse"]) });
                }
                finally
                {
                    processa.cancelaTransacao();
                    banco.Sql("DELETE FROM parametros WHERE nmparametro IN ('conferirpagtomoeda', 'faturadotabelacv')");
                }

                // The validation's check by currency (tipovalores 0, no exchange asked) leaves the sale's stored totals in place too.
                banco.Sql($"UPDATE vendames SET nTotaldaVenda = 1500, nValorRepasse = 150 WHERE idVenda = {emMoedas}");
                banco.Sql("INSERT INTO parametros (nmparametro, vlparametro) VALUES ('tipovalores', '0'), ('solicitarcambio', '0')");
                var confere = new cVendasEmissivo();
                confere.addWhere("idVenda", emMoedas);
                confere.CarregarObj();
                try
                {
                    // There is no catch here, so the validation must pass for this sale.
                    confere.validarPagamentosVendaEmissivo(1, "/tmp");
                    Assert.Equal(new[] { 1500m, 150m }, new[] { confere.nTotaldaVenda, confere.nValorRepasse });
                }
                finally
                {
                    confere.cancelaTransacao();
                    banco.Sql("DELETE FROM parametros WHERE nmparametro IN ('tipovalores', 'solicitarcambio')");
                }
            }
            finally
            {
                // Runs whether or not an assert failed, so later tests on this thread get the
                // culture back.
                System.Threading.Thread.CurrentThread.CurrentCulture = cultura;
            }
        }
    }
}
