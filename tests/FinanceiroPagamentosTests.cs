/*
 * Exercises the payment classes against the shared database fixture. Each test seeds its own rows
 * with raw SQL through Banco.Id and Banco.Sql, calls the class under test, and asserts the figures
 * it returns. Every test in the "banco" collection shares one database, so each test uses its own
 * title, lot, invoice and booking numbers and checks only the rows it made. Writes through a table
 * class follow a fixed order: fill the fields, call Insert or InsertObj, read the new key, then
 * commit with fechaTransacao or the transaction. Only after the commit do the reads through fresh
 * instances run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L7: payments and their distribution (cPagamentos, cPagamentosDistribuidos, cPagamentosPax,
    /// cPagamentosPixPagSeguro, cPagamentoTelevendas, cPagarMeLog, cReservaPagamentos, PagamentoNota).</summary>
    [Collection("banco")]
    public class FinanceiroPagamentosTests
    {
        /// <summary>
        /// Fixture shared by the collection. As these tests use it, Id runs an INSERT and returns
        /// the new row's key, and Sql runs a statement and returns a single value.
        /// </summary>
        private readonly Banco banco;
        /// <summary>
        /// xUnit builds a new instance of this class for each test and passes in the same
        /// collection fixture every time.
        /// </summary>
        public FinanceiroPagamentosTests(Banco banco) { this.banco = banco; }


        /// <summary>
        /// The account is worth 500 and receives payments of 200 and 99.50, so its open balance is
        /// 200.50. The test also checks the lookup by commission invoice and the check for whether
        /// a payment was used as a card credit.
        /// </summary>
        [Fact]
        public void L7_pagamentos_de_uma_conta_saldo_fatura_e_creditos()
        {
            // Receivable account linked to commission invoice 47701, used for the invoice lookup
            // further down.
            int conta = banco.Id("INSERT INTO contas (idtitulo, tpconta, dsoperacao, vltitulo, vltitulomo, idFatComissao, naberfech) VALUES (7701, 1, 'RECEBERFATURADO', 500, 500, 47701, 0)");
            // A second account that never gets a payment. Its invoice number 47702 gives the zero
            // cases.
            int semPagamento = banco.Id("INSERT INTO contas (idtitulo, tpconta, vltitulo, vltitulomo, idFatComissao, naberfech) VALUES (7702, 1, 80, 80, 47702, 0)");

            // Two payments saved through cPagamentos, as cContas does.
            var ids = new List<int>();
            // The using block disposes the instance after the commit below.
            using (var pag = new cPagamentos())
            {
                foreach (decimal valor in new[] { 200m, 99.50m })
                {
                    // Clears the fields before each row is built, so the second payment does not
                    // inherit values set for the first.
                    pag.AllClean();
                    pag.addCampo("idconta", conta);
                    pag.addCampo("nvalor", valor);
                    pag.addCampo("nvalormo", valor);
                    pag.addCampo("ddata", new DateTime(2031, 6, 3));
                    pag.addCampo("idmoeda", 1);
                    pag.addCampo("dsobs", "PAGAMENTO L7");
                    pag.addCampo("operacao", "RECEBER");
                    pag.addCampo("dsbaixapartot", "P");
                    // After Insert, chave holds the key of the row just written, and it is
                    // collected for the credit checks.
                    pag.Insert(1);
                    ids.Add(pag.chave);
                }
                // One commit covers both inserts. The reads below use a new instance and rely on
                // these rows already being committed.
                pag.fechaTransacao();
            }
            // Two distinct keys show that each Insert created its own row rather than overwriting
            // the first.
            Assert.Equal(2, ids.Distinct().Count());

            var pagamentos = new cPagamentos();
            // Worked example: 500 − (200 + 99.50) = 200.50 still open.
            Assert.Equal(200.50m, pagamentos.getValorTotalPagamentos(conta.ToString()));
            // With no payments, the whole value of 80 remains open.
            Assert.Equal(80m, pagamentos.getValorTotalPagamentos(semPagamento.ToString()));
            // The account under 47701 has payments, so the lookup returns the invoice number it
            // was given.
            Assert.Equal(47701, pagamentos.verificaPagamentoEfetuadoPorFatura(47701));
            // The account under 47702 has no payments, so the lookup returns 0 rather than the
            // number.
            Assert.Equal(0, pagamentos.verificaPagamentoEfetuadoPorFatura(47702));

            // The second payment was used as a card credit on a sale.
            Assert.Equal(0, pagamentos.verificaPagamentoCreditos(ids[1].ToString()));
            // Records the second payment as a card credit on a sale. This row is what the checks
            // below find.
            banco.Sql($"INSERT INTO CartoesDaVenda (IdVenda, idpagamento, nValorCartao) VALUES (1, {ids[1]}, 100)");
            // Once referenced, the check returns the payment's own key.
            Assert.Equal(ids[1], pagamentos.verificaPagamentoCreditos(ids[1].ToString()));
            // The lookup by account reaches the same payment through its idconta.
            Assert.Equal(ids[1], pagamentos.verificaPagamentoCreditosPorIdConta(conta));
            // The account with no payments has nothing that could be referenced, so the result is
            // 0.
            Assert.Equal(0, pagamentos.verificaPagamentoCreditosPorIdConta(semPagamento));
            // Closes the connection used by the read-only instance.
            pagamentos.fechaConexao();
        }

        /// <summary>
        /// A payment lot lists only the open payables it names. Each entry carries its outstanding
        /// amount and the supplier's bank and Pix data.
        /// </summary>
        [Fact]
        public void L7_lote_multipag_lista_as_contas_a_pagar_abertas_com_dados_bancarios()
        {
            // Supplier with a Pix key and full bank details. Every entry in the lot copies them.
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao, dscpfcnpj, ChavePix, dsTipoChavePix, dsBancoDeposito, dsAgenciaDeposito, nAgenciaDepositoDig, dsContaDeposito, nContaDepositoDig, dsTipoContaOperacao) VALUES ('Hotel Mar L7', '11222333000181', 'pix@hotelmar', 'EMAIL', '001', '1234', '5', '99887', '1', 'CORRENTE')");
            int moeda = banco.Id("INSERT INTO Moedas (dsNome, dssigla) VALUES ('Real', 'BRL')");
            int tipo = banco.Id("INSERT INTO tipotitulo (dstipotitulo) VALUES ('HOSPEDAGEM')");
            string conta = "INSERT INTO contas (idtitulo, tpconta, idcreddev, idmoeda, idtptitulo, nrfatura, dtvencimento, vltitulo, vltitulomo, naberfech) VALUES ";
            // Open payable of 900 with an invoice number. A payment of 150 is recorded against it
            // below.
            int c1 = banco.Id(conta + $"(7711, 2, {fornecedor}, {moeda}, {tipo}, 97711, '2031-06-20', 900, 900, 0)");
            // Open payable of 400 with no invoice number. Its id_fatura comes back null.
            int c2 = banco.Id(conta + $"(7712, 2, {fornecedor}, {moeda}, {tipo}, NULL, '2031-06-21', 400, 400, 0)");
            // naberfech 1 marks this payable as closed. It is put in the lot but must not be
            // listed.
            int fechada = banco.Id(conta + $"(7713, 2, {fornecedor}, {moeda}, {tipo}, NULL, '2031-06-21', 300, 300, 1)");
            // The 150 already paid lowers the amount sent for this payable: 900 − 150 = 750.
            banco.Sql($"INSERT INTO Pagamentos (idconta, ddata, nvalor, nvalorMo) VALUES ({c1}, '2031-06-01', 150, 150)");
            // All three payables go into lot 7710, the closed one included.
            foreach (var (c, forma) in new[] { (c1, "PIX"), (c2, "TED"), (fechada, "PIX") })
                banco.Sql($"INSERT INTO MultiPagLotes (idLote, idconta, idBancoPagante, dsFormaPagamento) VALUES (7710, {c}, 3, '{forma}')");
            // The same payable also sits in lot 7719. The list for 7710 must still show it once.
            banco.Sql($"INSERT INTO MultiPagLotes (idLote, idconta, idBancoPagante, dsFormaPagamento) VALUES (7719, {c2}, 3, 'TED')");

            // The date passed here becomes payment_date on every entry. due_date comes from the
            // payable itself.
            var lote = new cPagamentos().api_PagamentosMultiPag(7710, new DateTime(2031, 6, 15));
            // id_briverix carries the account key. The result is in account order and leaves out
            // the closed payable.
            Assert.Equal(new[] { c1, c2 }, lote.Select(d => Convert.ToInt32(d["id_briverix"])));
            var p1 = lote[0];
            // Worked value: 900 owed minus the 150 payment = 750.
            Assert.Equal(750m, Convert.ToDecimal(p1["amount"]));
            Assert.Equal("97711", Convert.ToString(p1["id_fatura"]));
            Assert.Equal(new DateTime(2031, 6, 20), Convert.ToDateTime(p1["due_date"]));
            Assert.Equal(new DateTime(2031, 6, 15), Convert.ToDateTime(p1["payment_date"]));
            Assert.Equal("BRL", p1["id_moeda"]);
            Assert.Equal("PIX", p1["payment_method"]);
            // The description joins the title type name and idtitulo.
            Assert.Equal("HOSPEDAGEM 7711", p1["description"]);
            Assert.Equal("Hotel Mar L7", p1["name"]);
            Assert.Equal("11222333000181", p1["tax_id"]);
            // The key name is kept as the method returns it. It holds the supplier's ChavePix.
            Assert.Equal("pix@hotelmar", p1["prix_key"]);
            Assert.Equal("99887", p1["account"]);
            Assert.Equal(400m, Convert.ToDecimal(lote[1]["amount"]));
            // A missing invoice number stays null; it is not turned into an empty string.
            Assert.Null(lote[1]["id_fatura"]);
            // A lot number with no rows gives an empty list, not null.
            Assert.Empty(new cPagamentos().api_PagamentosMultiPag(7718, new DateTime(2031, 6, 15)));
        }

        /// <summary>
        /// Spreads two card payments of a sale over its items. Queries then report what is still
        /// undistributed, what each item received and which items count as cancelled.
        /// </summary>
        [Fact]
        public void L7_distribui_os_cartoes_da_venda_pelos_itens()
        {
            int emissor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Operadora L7')");
            int servico = banco.Id("INSERT INTO Servicos (dsNome) VALUES ('Passeio de barco L7')");
            // The new sale has nSituacao set to 1. The items and cards below belong to it.
            int venda = banco.NovaVenda("nSituacao", "1");
            string item = "INSERT INTO VendaItens (IDVENDA, IDSEQITENS, IDSERVICO, idEmissorItem, tipovenda, NTOTALITEM, NPAGODIRETO, NPAGOCCCREDITO, nimportadorvenda, IDSTATUSSERVICO) VALUES ";
            // Item 1: 100 paid entirely by card credit.
            int i1 = banco.Id(item + $"({venda}, 1, {servico}, {emissor}, 'RECEPTIVO', 100, 0, 100, 'LOC1', 1)");
            // Item 2: total 60, of which 10 is paid directly and 50 by card credit.
            int i2 = banco.Id(item + $"({venda}, 2, {servico}, {emissor}, 'RECEPTIVO', 60, 10, 50, 'LOC2', 1)");
            // Item 3 has status 9. It only drops out once the cancelled-status parameter names 9.
            int cancelado = banco.Id(item + $"({venda}, 3, {servico}, {emissor}, 'RECEPTIVO', 70, 0, 0, 'LOC3', 9)");
            // The two cards total 120 + 40 = 160, more than the 150 owed by card on items 1 and 2.
            int card1 = banco.Id($"INSERT INTO CartoesDaVenda (IdVenda, dsAutorizacao, nValorCartao) VALUES ({venda}, 'A1', 120)");
            int card2 = banco.Id($"INSERT INTO CartoesDaVenda (IdVenda, dsAutorizacao, nValorCartao) VALUES ({venda}, 'B2', 40)");
            // A receivable for item 1 with invoice 97720, paid in full by the next row. This
            // supplies Fatura and Pagamento for item 1 in the listing.
            int conta = banco.Id($"INSERT INTO contas (tpconta, dsoperacao, idvenda, idseqitens, nrfatura, vltitulo) VALUES (1, 'RECEBERFATURADO', {venda}, 1, 97720, 100)");
            banco.Sql($"INSERT INTO Pagamentos (idconta, ddata, nvalor, nvalorMo) VALUES ({conta}, '2031-06-05', 100, 100)");

            // Before any distribution both cards are missing it.
            var dist = new cPagamentosDistribuidos();
            // With no distribution rows yet, both cards are reported as missing distribution.
            var faltando = dist.BuscarPagamentosFaltandoDistribuicao(venda, true);
            Assert.Equal(new[] { card1, card2 }, faltando.Select(d => Convert.ToInt32(d["IdLancamento"])).OrderBy(i => i));
            // A card with no distribution still yields one row, with a null Pagamento and a total
            // of 0.
            var vazio = new cPagamentosDistribuidos().BuscaPagamentoDistribuido(card1, true).Single();
            Assert.Null(vazio["Pagamento"]);
            Assert.Equal(0m, Convert.ToDecimal(vazio["totalDistribuido"]));

            // Greedy allocation as ImportacaoReceptivo saves it: item 1 takes 100 of card 1, item 2
            // takes the other 20 of card 1 and 30 of card 2.
            using (var salva = new cPagamentosDistribuidos())
            {
                // Card 1 gives 100 + 20 = 120, all of its value. Card 2 gives 30 of its 40.
                foreach (var (it, pg, valor) in new[] { (i1, card1, 100m), (i2, card1, 20m), (i2, card2, 30m) })
                {
                    salva.AllClean();
                    salva.Item = it;
                    salva.Pagamento = pg;
                    salva.Venda = venda;
                    salva.Valor = valor;
                    // InsertObj writes the properties set above and fills Id with the new key,
                    // which is checked at once.
                    salva.InsertObj(1, true);
                    Assert.True(salva.Id > 0);
                }
                // Commits all three rows before the fresh instances below read them.
                salva.fechaTransacao();
            }

            var cartao1 = new cPagamentosDistribuidos().BuscaPagamentoDistribuido(card1, true).Single();
            Assert.Equal(card1, Convert.ToInt32(cartao1["Pagamento"]));
            Assert.Equal("A1", cartao1["autorizacao"]);
            Assert.Equal(120m, Convert.ToDecimal(cartao1["valorPagamento"]));
            // totalDistribuido equals valorPagamento (120), so card 1 counts as fully distributed.
            Assert.Equal(120m, Convert.ToDecimal(cartao1["totalDistribuido"]));

            // Card 1 is now complete, so only card 2 is left. This call leaves out the optional
            // second argument.
            var resto = new cPagamentosDistribuidos().BuscarPagamentosFaltandoDistribuicao(venda).Single();
            Assert.Equal(card2, Convert.ToInt32(resto["IdLancamento"]));
            // Card 2 has 30 of its 40 spread, and Valor reports 30.
            Assert.Equal(30m, Convert.ToDecimal(resto["Valor"]));

            // Voucher is the item key. DistribuidoPorPagamento is what this one card gave this one
            // item.
            var porItem = new cPagamentosDistribuidos().BuscaPagamentoDistribuidoPorItem(i2, card2, true).Single();
            Assert.Equal(i2, Convert.ToInt32(porItem["Voucher"]));
            Assert.Equal(30m, Convert.ToDecimal(porItem["DistribuidoPorPagamento"]));
            // Card 2 gave nothing to item 1, so there is no row.
            Assert.Empty(new cPagamentosDistribuidos().BuscaPagamentoDistribuidoPorItem(i1, card2, true));

            // The items of the sale for card 1: with the seed's "0" every one; with status 9 as
            // cancelled, that one is left out.
            Assert.Equal(new[] { i1, i2, cancelado }, new cPagamentosDistribuidos().ListarItensPagamentosDistribuidos(venda, card1, true).Select(d => Convert.ToInt32(d["Voucher"])));
            // Sets the parameter so that status 9 counts as cancelled. The change stays in the
            // shared database after this test.
            banco.Sql("UPDATE parametros SET vlparametro = '9' WHERE nmparametro = 'statusservicoscancelados'");
            var itens = new cPagamentosDistribuidos().ListarItensPagamentosDistribuidos(venda, card1, true);
            Assert.Equal(new[] { i1, i2 }, itens.Select(d => Convert.ToInt32(d["Voucher"])));
            Assert.DoesNotContain(itens, d => Convert.ToInt32(d["Voucher"]) == cancelado);
            // For item 1, TotalItem is its card-credit part (100), and all 100 of it is
            // distributed.
            Assert.Equal(100m, Convert.ToDecimal(itens[0]["TotalItem"]));
            Assert.Equal(100m, Convert.ToDecimal(itens[0]["TotalDistribuido"]));
            // TotalPagamentoPorItem is only card 1's share of the item.
            Assert.Equal(100m, Convert.ToDecimal(itens[0]["TotalPagamentoPorItem"]));
            // Fatura and Pagamento come from the receivable for item 1 and its payment of 100.
            Assert.Equal(97720, Convert.ToInt32(itens[0]["Fatura"]));
            Assert.Equal(100m, Convert.ToDecimal(itens[0]["Pagamento"]));
            Assert.Equal("Passeio de barco L7", itens[0]["Servico"]);
            Assert.Equal("Operadora L7", itens[0]["Emissor"]);
            // For item 2, TotalItem is 50, its card-credit part rather than its total of 60. Both
            // cards together cover it: 20 + 30 = 50.
            Assert.Equal(50m, Convert.ToDecimal(itens[1]["TotalItem"]));
            Assert.Equal(50m, Convert.ToDecimal(itens[1]["TotalDistribuido"]));
            // Card 1's share of item 2 is 20.
            Assert.Equal(20m, Convert.ToDecimal(itens[1]["TotalPagamentoPorItem"]));
            // Item 2 has no receivable, so Fatura is null and Pagamento is 0.
            Assert.Null(itens[1]["Fatura"]);
            Assert.Equal(0m, Convert.ToDecimal(itens[1]["Pagamento"]));

            // All distribution rows of card 1: 100 to item 1 and 20 to item 2, in insert order by
            // Id.
            var doCartao = new cPagamentosDistribuidos().CarregarPagamentosDistribuidos(card1, true);
            Assert.Equal(new[] { 100m, 20m }, doCartao.OrderBy(d => Convert.ToInt32(d["Id"])).Select(d => Convert.ToDecimal(d["Valor"])));
            // Each row also carries the item's NPAGOCCCREDITO, 100 for item 1.
            Assert.Equal(100m, Convert.ToDecimal(doCartao.Single(d => Convert.ToInt32(d["Item"]) == i1)["NPAGOCCCREDITO"]));
        }

        /// <summary>
        /// One item receives 55 + 30 + 5 = 90 from three cards. Its row shows that total and joins
        /// the authorizations with " / ", skipping the card that has none.
        /// </summary>
        [Fact]
        public void L7_item_pago_por_dois_cartoes_mostra_o_total_e_as_autorizacoes()
        {
            int venda = banco.NovaVenda("nSituacao", "1");
            int item = banco.Id($"INSERT INTO VendaItens (IDVENDA, IDSEQITENS, NTOTALITEM) VALUES ({venda}, 1, 90)");
            int semDistribuicao = banco.Id($"INSERT INTO VendaItens (IDVENDA, IDSEQITENS, NTOTALITEM) VALUES ({venda}, 2, 10)");
            int card1 = banco.Id($"INSERT INTO CartoesDaVenda (IdVenda, dsAutorizacao, nValorCartao) VALUES ({venda}, 'AUT111', 60)");
            int card2 = banco.Id($"INSERT INTO CartoesDaVenda (IdVenda, dsAutorizacao, nValorCartao) VALUES ({venda}, 'AUT222', 30)");
            // A card with a null authorization. Its 5 counts toward the value but adds no text.
            int semAutorizacao = banco.Id($"INSERT INTO CartoesDaVenda (IdVenda, dsAutorizacao, nValorCartao) VALUES ({venda}, NULL, 5)");
            foreach (var (pg, valor) in new[] { (card1, 55m), (card2, 30m), (semAutorizacao, 5m) })
                banco.Sql($"INSERT INTO PagamentosDistribuidos (Pagamento, Venda, Item, Valor) VALUES ({pg}, {venda}, {item}, {valor})");

            // Valor sums every distribution row of the item: 55 + 30 + 5 = 90.
            var doItem = new cPagamentosDistribuidos().BuscarPagamentosDistribuidoDoItem(item, true).Single();
            Assert.Equal(90m, Convert.ToDecimal(doItem["Valor"]));
            // The join order is not fixed, so the parts are sorted before comparing.
            Assert.Equal(new[] { "AUT111", "AUT222" }, ((string)doItem["Autorizacao"]).Split(new[] { " / " }, StringSplitOptions.None).OrderBy(s => s));

            // An item with no distribution still gives one row, with null Valor and null
            // Autorizacao.
            var nada = new cPagamentosDistribuidos().BuscarPagamentosDistribuidoDoItem(semDistribuicao, true).Single();
            Assert.Null(nada["Valor"]);
            Assert.Null(nada["Autorizacao"]);
        }

        /// <summary>
        /// Covers supplier payments per item and per sale, payments split over open passengers, and
        /// the balance left after checked amounts.
        /// </summary>
        [Fact]
        public void L7_pagamentos_ao_fornecedor_por_item_e_por_venda()
        {
            int venda = banco.NovaVenda("nSituacao", "1");
            // Item 1: net charge 1000, prepaid 100, charged prepaid 50. Different methods below
            // use each figure.
            banco.Sql($"INSERT INTO VendaItens (IDVENDA, IDSEQITENS, NTOTALNETCOB, NVALORPREPAGTO, NVALORPREPAGTOCOB) VALUES ({venda}, 1, 1000, 100, 50)");
            // Item 2 has a null prepaid amount, so nothing is added to its 60.
            banco.Sql($"INSERT INTO VendaItens (IDVENDA, IDSEQITENS, NTOTALNETCOB, NVALORPREPAGTO) VALUES ({venda}, 2, 300, NULL)");
            banco.Sql($"INSERT INTO PagamentosPax (IdVenda, IdSeqItens, IdSeqPax, nValor, nValorMo) VALUES ({venda}, 1, NULL, 250, 240)");
            banco.Sql($"INSERT INTO PagamentosPax (IdVenda, IdSeqItens, IdSeqPax, nValor, nValorMo) VALUES ({venda}, 1, NULL, 150, 160)");
            // This payment names passenger 1. It counts in the supplier total but not in the split
            // among open passengers.
            banco.Sql($"INSERT INTO PagamentosPax (IdVenda, IdSeqItens, IdSeqPax, nValor, nValorMo) VALUES ({venda}, 1, 1, 999, 999)");
            banco.Sql($"INSERT INTO PagamentosPax (IdVenda, IdSeqItens, nValor) VALUES ({venda}, 2, 60)");
            // Three passengers on item 1: two with supplier status 0 and one with status 1. Only
            // the two open ones share the split.
            foreach (int status in new[] { 0, 0, 1 })
                banco.Sql($"INSERT INTO VendaPax (idVenda, idSeqItens, dsNome, nStatusFornecedor) VALUES ({venda}, 1, 'PAX', {status})");

            // The expected totals use nValor. For item 1, nValorMo would give 240 + 160 + 999
            // instead.
            var pax = new cPagamentosPax();
            Assert.Equal(1499m, pax.getPagamentosAoFornecedor(venda, 1));   // 250 + 150 + 999 paid, 100 prepaid
            Assert.Equal(60m, pax.getPagamentosAoFornecedor(venda, 2));
            // Item 0 sums the whole sale: 1499 + 60 = 1559.
            Assert.Equal(1559m, pax.getPagamentosAoFornecedor(venda, 0));   // whole sale
            // An unknown sale gives 0 rather than null.
            Assert.Equal(0m, pax.getPagamentosAoFornecedor(venda + 100000, 0));

            // Only payments without passenger: 400 split by the two passengers still open.
            DataRow parcial = pax.getPagamentoParcialFornecedor(venda, 1).Rows.Cast<DataRow>().Single();
            // 250 + 150 = 400 is paid without a passenger; 400 / 2 open passengers = 200 each.
            Assert.Equal(200m, Convert.ToDecimal(parcial["valordividido"]));
            // Amount still to settle: net 1000 − 400 = 600.
            Assert.Equal(600m, Convert.ToDecimal(parcial["saldoabaixar"]));
            Assert.Equal(1000m, Convert.ToDecimal(parcial["ntotalnetcob"]));

            // Net 1000 - prepaid 50 - checked 300 (a row without invoice and one already grouped don't count).
            banco.Sql($"INSERT INTO conferenciapax (idvenda, idseqitens, nvalor, dsfaturaconferencia) VALUES ({venda}, 1, 300, 'NF-88')");
            // A check with an empty invoice text does not count toward the balance.
            banco.Sql($"INSERT INTO conferenciapax (idvenda, idseqitens, nvalor, dsfaturaconferencia) VALUES ({venda}, 1, 70, '')");
            // A check already grouped into an invoice (idfatagrupada set) does not count either.
            banco.Sql($"INSERT INTO conferenciapax (idvenda, idseqitens, nvalor, dsfaturaconferencia, idfatagrupada) VALUES ({venda}, 1, 20, 'NF-89', 5)");
            // Worked value: 1000 − 50 (NVALORPREPAGTOCOB, not the 100 of NVALORPREPAGTO) − 300 =
            // 650.
            Assert.Equal(650m, pax.getSaldoComConferido(venda, 1));
            // Item 2 has net 300, no charged prepaid amount and no checks, so the balance is the
            // full 300.
            Assert.Equal(300m, pax.getSaldoComConferido(venda, 2));   // item 2: nothing checked yet
            // Closes the connection used by this reading instance.
            pax.fechaConexao();
        }

        /// <summary>
        /// Covers payment links and their Pix discount, the payment gateway log, monthly telesales
        /// totals, booking payments and the static note total.
        /// </summary>
        [Fact]
        public void L7_links_de_pagamento_log_do_pagarme_televendas_e_reservas()
        {
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao, tppessoa) VALUES ('Cliente Link L7', 'F')");
            int venda = banco.NovaVenda("nSituacao", "1");
            int link;
            // The first link is a pending Pix for 1000 with a 5% discount (950 to pay), tied to
            // the sale and a client.
            using (var novo = new cPagamentosPixPagSeguro())
            {
                novo.addCampo("tipoPagamento", "PIX");
                novo.addCampo("reference", "ORDE_L7_1");
                novo.addCampo("status", "PENDENTE");
                novo.addCampo("idUsuario", 5);
                novo.addCampo("valorBase", 1000m);
                novo.addCampo("valorPagamento", 950m);
                novo.addCampo("perDescontoPix", 5m);
                novo.addCampo("idVenda", venda);
                novo.addCampo("idCliente", cliente);
                novo.addCampo("nomeCliente", "Cliente Link L7");
                novo.addCampo("dataCriacao", new DateTime(2031, 7, 1, 10, 0, 0));
                novo.addCampo("dtValidadeLink", new DateTime(2031, 7, 3));
                novo.addCampo("Link", "http://127.0.0.1/link/1");
                // chave is read right after Insert so this link can be found by its key.
                novo.Insert();
                link = novo.chave;
                // Clears the field set, so the second link carries only the fields set below it.
                novo.camposClean();
                novo.addCampo("tipoPagamento", "CARTAO");
                novo.addCampo("reference", "ORDE_L7_2");
                novo.addCampo("status", "PAGO");
                novo.addCampo("valorBase", 500m);
                novo.addCampo("valorPagamento", 500m);
                novo.addCampo("idVenda", venda);
                novo.Insert();
                // One commit for both links before any reads.
                novo.fechaTransacao();
            }

            // The row joins the client, whose tppessoa appears as tipoPessoa, and exposes
            // dtValidadeLink as DataValidade.
            DataRow porId = new cPagamentosPixPagSeguro().buscaIDPagamento(link).Rows.Cast<DataRow>().Single();
            Assert.Equal("ORDE_L7_1", porId["reference"]);
            Assert.Equal("F", porId["tipoPessoa"]);
            Assert.Equal(new DateTime(2031, 7, 3), Convert.ToDateTime(porId["DataValidade"]));
            Assert.Equal(5m, Convert.ToDecimal(porId["perDescontoPix"]));

            var sel = new cPagamentosPixPagSeguro().selecionaPagamentosPorID(link.ToString()).Single();
            Assert.Equal("PIX", sel["tipoPagamento"]);
            Assert.Equal(950m, Convert.ToDecimal(sel["valorPagamento"]));
            // As the test expects, an id that is not numeric fails with FormatException.
            Assert.Throws<FormatException>(() => new cPagamentosPixPagSeguro().selecionaPagamentosPorID("1 or 1=1"));

            // Both links of the sale; they are sorted by id because the returned order is not
            // fixed.
            var links = new cPagamentosPixPagSeguro().CarregarLinkPagamentos(venda);
            Assert.Equal(new[] { "PIX", "CARTAO" }, links.OrderBy(l => Convert.ToInt32(l["id"])).Select(l => (string)l["tipoPagamento"]));

            // No discount until the Pix link is paid; the controller marks it paid through CarregarObj/UpdateObj.
            Assert.Equal(0m, new cPagamentosPixPagSeguro().BuscarDescontoLinkPagamentos(venda));
            using (var pix = new cPagamentosPixPagSeguro())
            {
                // addWhere sets the filter. CarregarObj loads the matching row into properties and
                // sets temregistro when a row is found.
                pix.addWhere("reference", "ORDE_L7_1");
                pix.CarregarObj();
                Assert.True(pix.temregistro);
                Assert.Equal("PENDENTE", pix.status);
                pix.status = "PAGO";
                pix.idLancamento = 4321;
                pix.dataCriacao = new DateTime(2031, 7, 2, 9, 30, 0);
                // UpdateObj writes the changed properties back to the loaded row. The commit
                // follows.
                pix.UpdateObj();
                pix.fechaTransacao();
            }
            // Once paid, the discount is 1000 − 950 = 50, which is 5% of 1000. The unpaid card
            // link adds nothing.
            Assert.Equal(50m, new cPagamentosPixPagSeguro().BuscarDescontoLinkPagamentos(venda));
            // Confirms that idLancamento was saved through UpdateObj.
            Assert.Equal(4321, Convert.ToInt32(banco.Sql($"SELECT idLancamento FROM pagamentosPixPagSeguro WHERE id = {link}")));

            // Pagar.me log, written as PagamentosController does.
            using (var log = new cPagarMeLog())
            {
                // The third argument of addCampo varies per field here, as the log is written
                // elsewhere in the program.
                log.addCampo("Reference", "or_L7", false);
                log.addCampo("DataInclusão", new DateTime(2031, 7, 2), true);
                log.addCampo("Json", "{\"id\":\"or_L7\"}", false);
                log.addCampo("Operacao", "RetornoOrderWebHook", false);
                log.Insert();
                // This commits through the exposed transaction object instead of calling
                // fechaTransacao.
                log.trasacao.Commit();
            }
            using (var log = new cPagarMeLog())
            {
                // Reads the row back by Reference to check that each field round-trips.
                log.addWhere("Reference", "or_L7");
                log.CarregarObj();
                Assert.True(log.temregistro);
                Assert.Equal("RetornoOrderWebHook", log.Operacao);
                Assert.Equal("{\"id\":\"or_L7\"}", log.Json);
                Assert.Equal(new DateTime(2031, 7, 2), log.DataInclusão);
            }

            // Telesales: this month's paid transactions of one consultant.
            int consultor = banco.NovoUsuario("consultor.l7", "x");
            // A second consultant whose paid row must not count in the first one's total.
            int outro = banco.NovoUsuario("outro.l7", "x");
            // First day of the current month, worked out at run time, so the rows below always
            // fall into "this month" or the month before.
            DateTime inicioMes = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            string tv = "INSERT INTO pagamentotelevendas (idconsultor, vltransacao, dsstatus, dttransacao) VALUES ";
            banco.Sql(tv + $"({consultor}, 300, 'PAGO', '{inicioMes:yyyy-MM-dd}')");
            banco.Sql(tv + $"({consultor}, 200, 'PAGO', '{DateTime.Today:yyyy-MM-dd}')");
            banco.Sql(tv + $"({consultor}, 999, 'PENDENTE', '{inicioMes:yyyy-MM-dd}')");
            // Three days before the month starts, so the row is paid but outside the month.
            banco.Sql(tv + $"({consultor}, 888, 'PAGO', '{inicioMes.AddDays(-3):yyyy-MM-dd}')");
            banco.Sql(tv + $"({outro}, 777, 'PAGO', '{inicioMes:yyyy-MM-dd}')");
            // 300 + 200 paid this month = 500. The pending 999, the previous month's 888 and the
            // other consultant's 777 are left out.
            Assert.Equal(500m, Convert.ToDecimal(new cPagamentoTelevendas().vlMes(consultor)));
            // A consultant with no rows gives 0.
            Assert.Equal(0m, Convert.ToDecimal(new cPagamentoTelevendas().vlMes(consultor + 100000)));
            // The grid lists all four rows of the consultant, whatever their status or month, each
            // with the user name.
            DataTable grid = new cPagamentoTelevendas().dtGrid(consultor);
            Assert.Equal(4, grid.Rows.Count);
            Assert.All(grid.Rows.Cast<DataRow>(), r => Assert.Equal("consultor.l7", r["nmusuario"]));
            // Passing 0 lists every consultant. The check is a minimum because other rows may be
            // in the shared database.
            Assert.True(new cPagamentoTelevendas().dtGrid(0).Rows.Count >= 5);

            // Booking payments through the table class.
            using (var rp = new cReservaPagamentos())
            {
                rp.addCampo("idreserva", 77001);
                rp.addCampo("dsformapagamento", "PIX");
                rp.addCampo("nvalor", 180.5m);
                rp.addCampo("dtpagamento", new DateTime(2031, 7, 4));
                // chave holds the new key, which must be positive.
                rp.Insert();
                Assert.True(rp.chave > 0);
                rp.fechaTransacao();
            }
            var reserva = new cReservaPagamentos();
            reserva.addWhere("idreserva", 77001);
            // getTodosRegistros applies the addWhere filter, so only this booking's single payment
            // comes back.
            DataRow r0 = reserva.getTodosRegistros(true).Rows.Cast<DataRow>().Single();
            Assert.Equal(180.5m, Convert.ToDecimal(r0["nvalor"]));

            // A static property, so the value is shared by all code in the process.
            PagamentoNota.valorTotalPagtoNota = 350.25m;
            Assert.Equal(350.25m, PagamentoNota.valorTotalPagtoNota);
        }
    }
}
