/*
 * Tests refunds of emissive sales and other refunds against the shared database fixture. Each test
 * builds its own rows, using the fixture's raw SQL or the classes under test and names with a
 * per-test suffix. It then reads those rows back through the listing and total queries. Emissive
 * refunds are saved through Reembolsar, which commits the passenger transaction, so readers using
 * new objects see committed data. The closing test moves one refund through invoice link, unlink
 * and stamp in that order, because each step's expected totals rest on the step before.
 */
using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L6: refunds of emissive sales (cReembolsosEmissivo) and other refunds (cReembolsosOutros).</summary>
    [Collection("banco")]
    public class ReembolsosTests
    {
        /// <summary>
        /// Shared fixture of the banco collection. Id runs an insert and yields the new row's id,
        /// and Sql runs a statement and yields one value where one is read, as their uses below
        /// show.
        /// </summary>
        private readonly Banco banco;
        public ReembolsosTests(Banco banco) { this.banco = banco; }


        /// <summary>An emissive sale of a new client with one item and two passengers; its id, client and passengers.</summary>
        private (int venda, int cliente, int pax1, int pax2) Venda(string sufixo)
        {
            int cliente = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Cliente {sufixo}', 'CLI')");
            int fornecedor = banco.Id($"INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Cia {sufixo}', 'FOR')");
            // vendames is given its id explicitly, so the next id is the current maximum plus one,
            // or 1 on an empty table. Tests in one xUnit collection do not run in parallel, so two
            // sales cannot take the same id.
            int venda = Convert.ToInt32(banco.Sql("SELECT ISNULL(MAX(idvenda), 0) + 1 FROM vendames"));
            banco.Sql($"INSERT INTO vendames (idVenda, idCliente, idEmpresa, nSistema, nSituacao, dDataEmissao) VALUES ({venda}, {cliente}, 1, 0, 0, '2024-06-01')");
            // One item of quantity 2, matching the two passengers below, both hung on this item.
            int item = banco.Id($"INSERT INTO vendaitens (IDVENDA, IDSEQITENS, IDFORNECEDOR, NQUANTIDADE, NTOTALITEM) VALUES ({venda}, 1, {fornecedor}, 2, 800)");
            // Both passengers share a surname so the listed name format can be checked.
            int pax1 = banco.Id($"INSERT INTO vendapax (idVenda, IDITEM, idSeqItens, idSeqPax, dsNome, dsSobrenome) VALUES ({venda}, {item}, 1, 1, 'JOAO', 'SOUZA')");
            int pax2 = banco.Id($"INSERT INTO vendapax (idVenda, IDITEM, idSeqItens, idSeqPax, dsNome, dsSobrenome) VALUES ({venda}, {item}, 1, 2, 'LIA', 'SOUZA')");
            return (venda, cliente, pax1, pax2);
        }

        /// <summary>Saves a refund of the passenger as a caller does, in the passengers' transaction, and links the passenger to it.</summary>
        private int Reembolsar(int venda, int pax, decimal multa, decimal devolver, int id = 0)
        {
            var passageiros = new cVendaPax();
            // The passenger object is handed in so the refund is written in its transaction. An id
            // of 0 adds a refund, an existing id updates that refund, and the returned id is the
            // one written.
            int reembolso = new cReembolsosEmissivo().salvarReembolso(passageiros, venda, pax.ToString(), "2024-06-10", "2024-06-20",
                10, 20, 0, 5, 1, 30, multa, devolver, "Cancelamento", 0, id, 1);
            // Links the passenger row to the refund inside the same transaction. fechaTransacao
            // then commits both the refund and the link.
            passageiros.addCampo("idReembolsosEmissivo", reembolso);
            passageiros.addWhere("idVendaPax", pax);
            passageiros.Update(1);
            passageiros.fechaTransacao();
            return reembolso;
        }

        [Fact]
        public void L6_salva_e_lista_reembolso()
        {
            var (venda, cliente, pax1, _) = Venda("L6");
            int reembolso = Reembolsar(venda, pax1, 50, 400);

            var lista = new cReembolsosEmissivo().BuscarReembolsosSolictados(venda, reembolso, 0);
            var linha = Assert.Single(lista);
            Assert.Equal(pax1, Convert.ToInt32(linha["idVendaPax"]));
            // The name comes as surname, slash, space, given name: SOUZA and JOAO give SOUZA/
            // JOAO. The cancel date 2024-06-10 comes back as day/month/year.
            Assert.Equal("SOUZA/ JOAO", linha["NomePax"]);
            Assert.Equal("Cliente L6", linha["nomeCliente"]);
            Assert.Equal("Cia L6", linha["Fornecedor"]);
            Assert.Equal("10/06/2024", linha["dtCancelamentoRE"]);
            Assert.Equal(50m, Convert.ToDecimal(linha["totalMulta"]));
            Assert.Equal(1, Convert.ToInt32(linha["qtdeEmissivo"]));

            // Saving with the refund's id updates it instead of adding another.
            Assert.Equal(reembolso, Reembolsar(venda, pax1, 70, 380, reembolso));
            Assert.Equal(70m, Convert.ToDecimal(Assert.Single(new cReembolsosEmissivo().BuscarReembolsosSolictados(venda, reembolso, 0))["totalMulta"]));
            // With refund id 0 the list returns two rows for this sale, which has two passengers
            // but, after the update above, still one refund.
            Assert.Equal(2, new cReembolsosEmissivo().BuscarReembolsosSolictados(venda, 0, 0).Count);
        }

        [Fact]
        public void Fechamento_do_cliente_liga_e_desliga_os_reembolsos_da_fatura()
        {
            var (venda, cliente, pax1, pax2) = Venda("F6");
            int r1 = Reembolsar(venda, pax1, 0, 300);
            int r2 = Reembolsar(venda, pax2, 0, 200);
            var emissivo = new cReembolsosEmissivo();

            DataTable abertos = emissivo.getSP_ReembolsosEmissivo("2024-06-01", "2024-06-30", cliente.ToString(), 0, 0, 0, 0, 0);
            // Rows come in refund order with the refund id in the first column, so r1 comes before
            // r2.
            Assert.Equal(new[] { r1, r2 }, abertos.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
            // 300 plus 200 gives 500 over June, the period holding the sale and refund dates.
            Assert.Equal(500m, emissivo.getTotal_SP_ReembEmissivo("2024-06-01", "2024-06-30", cliente.ToString(), 0, 0, 0, 0, 0));
            // Outside the period there is nothing to bill.
            Assert.Equal(0m, emissivo.getTotal_SP_ReembEmissivo("2024-07-01", "2024-07-31", cliente.ToString(), 0, 0, 0, 0, 0));

            // Only r1 is stamped with the temporary key, so only r1 matches the key used to
            // invoice.
            banco.Sql($"UPDATE reembolsos_emissivo SET FaturaTemporaria = 'TMP-F6' WHERE idReembolsosEmissivo = {r1}");
            var fatura = new cFaturaCliente();
            // Links refunds carrying TMP-F6 to invoice 9106 in the invoice's transaction, which is
            // closed before reading.
            emissivo.AtualizaFatCliente(fatura, 9106, "TMP-F6");
            fatura.fechaTransacao();
            // With an invoice number as the last argument, the dates, here a single day in 2000,
            // do not restrict the total: it is r1's 300.
            Assert.Equal(300m, emissivo.getTotal_SP_ReembEmissivo("2000-01-01", "2000-01-01", cliente.ToString(), 0, 0, 0, 0, 9106));
            // An invoiced refund no longer shows among those still to bill.
            Assert.Equal(200m, emissivo.getTotal_SP_ReembEmissivo("2024-06-01", "2024-06-30", cliente.ToString(), 0, 0, 0, 0, 0));
            // Situation 1 totals the invoiced ones instead.
            Assert.Equal(300m, emissivo.getTotal_SP_ReembEmissivo("2024-06-01", "2024-06-30", cliente.ToString(), 0, 0, 1, 0, 0));

            var desfaz = new cReembolsosEmissivo();
            // The object serves as its own transaction holder, so closing it commits the unlink.
            // Afterwards r1 has no temporary key, and both refunds count as open again, for 500.
            desfaz.RemoveFaturaCliente(desfaz, 9106);
            desfaz.fechaTransacao();
            Assert.Equal(DBNull.Value, banco.Sql($"SELECT FaturaTemporaria FROM reembolsos_emissivo WHERE idReembolsosEmissivo = {r1}"));
            Assert.Equal(500m, new cReembolsosEmissivo().getTotal_SP_ReembEmissivo("2024-06-01", "2024-06-30", cliente.ToString(), 0, 0, 0, 0, 0));

            // The closing stamps the client's open refunds of the period with its temporary key.
            var marca = new cFaturaCliente();
            new cReembolsosEmissivo().AtualizaFaturaTemporaria(marca, "TMP-F6B", "2024-06-01", "2024-06-30", cliente, 0, 0);
            marca.fechaTransacao();
            // Both refunds of this sale get the new key, since both are open after the unlink.
            Assert.Equal(2, Convert.ToInt32(banco.Sql($"SELECT COUNT(*) FROM reembolsos_emissivo WHERE FaturaTemporaria = 'TMP-F6B' AND idVenda = {venda}")));
        }

        [Fact]
        public void Outros_reembolsos_filtros_da_lista_e_saldo_do_cliente()
        {
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Cliente O6')");
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Hotel O6')");
            int conta = banco.Id("INSERT INTO contascontabeis (dscodcontabil, nmcontacontabil) VALUES ('2.1.9', 'Reembolsos O6')");
            var outro = new cReembolsosOutros
            {
                idfornecedor = fornecedor, idcliente = cliente, idcontacontabil = conta, idempresa = 1, ddata = new DateTime(2024, 6, 5),
                dsfaturaconferencia = "FC-O6-1", dsoperacao = "C", nvalor = 120, nvalormo = 120, dsobservacao = "Hotel\r\nfechado"
            };
            // The initialised fields are inserted and committed before the raw insert and the
            // reads.
            outro.InsertObj(1);
            outro.fechaTransacao();
            // A July debit is written straight to the table, so the filters and the balance have
            // one row of each operation to tell apart.
            banco.Sql($"INSERT INTO reembolsos_outros (idfornecedor, idcliente, idcontacontabil, idempresa, ddata, dsfaturaconferencia, dsoperacao, nvalor) " +
                      $"VALUES ({fornecedor}, {cliente}, {conta}, 1, '2024-07-05', 'FC-O6-2', 'D', 30)");

            DataTable todos = new cReembolsosOutros().getListaReembolsos(0, fornecedor, 0, "", null, null, 0);
            // Operation C shows as Receber and D as Pagar, in insertion order.
            Assert.Equal(new[] { "Receber", "Pagar" }, todos.Rows.Cast<DataRow>().Select(r => (string)r["dsoperacao"]));
            // The line break in the note comes back as one space.
            Assert.Equal("Hotel fechado", todos.Rows[0]["dsobservacao"]);
            // The account shows its id in brackets before its name, not its code 2.1.9.
            Assert.Equal($"({conta}) Reembolsos O6", todos.Rows[0]["nmcontacontabil"]);
            // Account, a fragment of the conference invoice and the client together keep only
            // FC-O6-2.
            Assert.Single(new cReembolsosOutros().getListaReembolsos(0, fornecedor, conta, "O6-2", null, null, cliente).Rows);
            // The June range keeps only the row dated June 5.
            Assert.Single(new cReembolsosOutros().getListaReembolsos(0, fornecedor, 0, "", new DateTime(2024, 6, 1), new DateTime(2024, 6, 30), 0).Rows);

            // The client's balance: a credit counts for it, a debit against it.
            Assert.Equal(90m, new cReembolsosOutros().getTotal_SP_ReembOutros("2024-06-01", "2024-07-31", cliente.ToString(), 0, 0, 0, 0, 0));
        }
    }
}
