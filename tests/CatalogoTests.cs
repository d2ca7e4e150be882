using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L9 (packages, blocks and prices) and L10 (tariffs of guides and hotel items), through Seguranca.</summary>
    [Collection("banco")]
    public class CatalogoTests
    {
        private readonly Banco banco;
        public CatalogoTests(Banco banco) { this.banco = banco; }


        /// <summary>A sale header (vendames) with these columns, numbered after the highest sale; its idVenda (the key, codVenda, is the identity's).</summary>

        [Fact]
        public void L9_pacote_com_item_bloqueio_e_precos()
        {
            // The hotel's tpimposto is set, but nothing below asserts on it.
            int hotel = banco.Id("INSERT INTO pessoas (dsRazao, idCategoria, tpimposto) VALUES ('Hotel Mar L9', 'HOT', 'ISS')");
            int promotor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Promotor L9')");
            banco.Sql($"INSERT INTO perpromotor (idpromotor, percomissao) VALUES ({promotor}, 3.5)");
            int servico = banco.Id("INSERT INTO Servicos (dsNome, dsCateg) VALUES ('Hospedagem L9', 'H')");
            int cidade = banco.Id("INSERT INTO cepcidades (dscidade) VALUES ('Natal L9')");
            int moeda = banco.Id("INSERT INTO Moedas (dsNome) VALUES ('Real L9')");
            int quarto = banco.Id("INSERT INTO TipoQuartos (dsNome) VALUES ('Luxo L9')");
            // nativo 1 marks the package as active.
            int pacote = banco.Id("INSERT INTO Pacotes (DsNome, nativo, nNacInt, nSistema) VALUES ('Reveillon L9', 1, 0, 2)");
            // The tariff is 200 and the net is 150, so the item's commission works out to 50.
            banco.Sql($@"INSERT INTO Pacotes_Itens (idPacote, idServico, idFornecedor, idMoeda, idDestino, dsLocalizador, nTarifa, nTarifaNet)
                         VALUES ({pacote}, {servico}, {hotel}, {moeda}, {cidade}, 'LOC9', 200, 150)");
            // Each day row of this block keeps its total rooms next to the rooms still available.
            int bloqueio = banco.Id($"INSERT INTO Pacotes_Bloq_Hotel (idPacote, idHotel, qtdias) VALUES ({pacote}, {hotel}, 2)");
            banco.Sql($@"INSERT INTO Pacotes_Bloqueio_Quartos (idPacoteBloqHotel, dia, qtdQuartos, quartosDisponiveis)
                         VALUES ({bloqueio}, '2025-12-30', 10, 7), ({bloqueio}, '2025-12-31', 10, 4)");
            // This tariff links option 'Opcao A' to the block, and the block's grid and
            // getTarifasItens both read the option from here.
            banco.Sql($"INSERT INTO Pacotes_TarifaHotel (idpacote, idPacoteBloqHotel, dsOpcao, nOrdemPrecos) VALUES ({pacote}, {bloqueio}, 'Opcao A', 1)");
            int valor = banco.Id($"INSERT INTO Pacotes_ValorVenda (idpacote, idMoeda, idtipoquarto, qtdeVagas, dsOpcao) VALUES ({pacote}, {moeda}, {quarto}, 20, 'Opcao A')");

            // The locator is passed as "loc9" but stored as 'LOC9', so the lookup matches
            // regardless of case.
            DataRow item = new cPacotes().getDadosPacoteItem(pacote, "loc9", promotor).Rows.Cast<DataRow>().Single();
            Assert.Equal("Hospedagem L9", item["nmServico"]);
            Assert.Equal("Natal L9", item["dscidade"]);
            // The commission is the tariff minus the net: 200 - 150 = 50.
            Assert.Equal(50m, Convert.ToDecimal(item["vlcomissao"]));
            // The percentage is the commission over the tariff: 50 / 200 = 25.
            Assert.Equal(25m, Convert.ToDecimal(item["percomissao"]));
            // This value comes from perpromotor for the promotor passed in, not from the item.
            Assert.Equal(3.5m, Convert.ToDecimal(item["nperPromotorConsiderar"]));

            DataRow linha = new cPacotesItens().listaItensPorPacotes(pacote).Rows.Cast<DataRow>().Single();
            Assert.Equal("Natal L9", linha["destino"]);
            Assert.Equal("Real L9", linha["dsmoeda"]);
            Assert.Contains(new cPacotesItens().encheGridEventos().Rows.Cast<DataRow>(), r => (string)r["DsNome"] == "Reveillon L9");

            // The rows are sorted by day here, so the reserved counts line up with 30 and 31
            // December.
            var dias = new cPacote_Bloq_Hotel().encheGridBloqueio(pacote).Rows.Cast<DataRow>().OrderBy(r => r["dia"]).ToList();
            // Reserved is total minus available: 10 - 7 = 3 and 10 - 4 = 6.
            Assert.Equal(new[] { 3, 6 }, dias.Select(r => Convert.ToInt32(r["reservados"])));
            Assert.All(dias, r => Assert.Equal("Opcao A", r["dsOpcao"]));
            Assert.Equal(2, new cPacotes_Bloqueio_Quartos().ListaBloquioDeQuartos(bloqueio).Count);
            Assert.Equal("Opcao A", new cPacotes().getTarifasItens(bloqueio).Rows[0]["dsOpcao"]);

            // There is one price row per package, currency and room type.
            DataRow preco = new cPacotes_ValorVenda().listaPrecosPorPacotes(pacote).Rows.Cast<DataRow>().Single();
            Assert.Equal("Luxo L9", preco["dsTipoQuarto"]);
            Assert.Equal(20, Convert.ToInt32(preco["qtdeVagas"]));
            // getPacotePreco looks up the price by its own key and returns the currency name as
            // dsNome.
            Assert.Equal("Real L9", new cPacotes_ValorVenda().getPacotePreco(valor).Rows[0]["dsNome"]);
        }

        [Fact]
        public void L9_filtros_de_pacotes_itens_e_fornecedores()
        {
            int pacote = banco.Id("INSERT INTO Pacotes (DsNome, nativo, nNacInt) VALUES ('Serra Gaucha L9', 1, 1)");
            // nativo 0 makes this package inactive, so the search below must skip it even though
            // its name matches.
            banco.Id("INSERT INTO Pacotes (DsNome, nativo) VALUES ('Serra Gaucha L9 velho', 0)");
            int aereo = banco.Id("INSERT INTO Servicos (dsNome, dsCateg) VALUES ('Voo L9', 'A')");
            int outro = banco.Id("INSERT INTO Servicos (dsNome, dsCateg) VALUES ('Seguro L9', 'X')");
            int cia = banco.Id("INSERT INTO pessoas (dsRazao, nmfantasia, idCategoria) VALUES ('Cia Aerea L9', 'Voa L9', 'FAC')");
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao, idCategoria) VALUES ('Cliente Aereo L9', 'CLI')");
            // The three items are an air service, a non-air service sold to a client, and an item
            // with no service.
            banco.Sql($@"INSERT INTO Pacotes_Itens (idPacote, idServico, idFornecedor, dsDestinos, dsLocalizador) VALUES
                         ({pacote}, {aereo}, {cia}, 'POA-GRU', 'AR1'), ({pacote}, {outro}, {cliente}, 'nada', 'SG1'), ({pacote}, NULL, {cia}, NULL, 'SEM')");

            // The filter "Gaucha L9" is only part of the name, and it still finds the package.
            var ativos = new cPacotes().listaPacotesAtivos("Gaucha L9").Rows.Cast<DataRow>().Select(r => r["label"]).ToList();
            Assert.Equal(new object[] { "Serra Gaucha L9" }, ativos);
            // nNacInt 1 is shown as the text "Internacional".
            Assert.Equal("Internacional", new cPacotes().encheGridEventosDadosGerais().Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["IdPacote"]) == pacote)["nNacInt"]);

            // The dictionary is keyed by locator, so each item stays one key even where
            // destinations repeat or are null.
            var destinos = new cPacotesItens().listaItensPorPacotes(pacote).Rows.Cast<DataRow>().ToDictionary(r => (string)r["dsLocalizador"], r => r["destino"]);
            Assert.Equal("POA-GRU", destinos["AR1"]);
            // Only the air item (category 'A') shows dsDestinos, so the 'X' item shows an empty
            // string instead of 'nada'.
            Assert.Equal("", destinos["SG1"]);
            Assert.Equal(2, new cPacotesItens().getItensPacote(pacote).Rows.Count);  // the item without a service is left out
            // The locator is found by package, service and supplier together.
            Assert.Equal("AR1", new cPacotesItens().ListaLocalizador(pacote, aereo, cia).Rows[0]["dslocalizador"]);
            DataTable eventos = new cPacotesItens().listaEventosServico(pacote);  // newest first
            // The item without a service comes first, with a null description.
            Assert.Equal(new object[] { DBNull.Value, "Seguro L9", "Voo L9" }, eventos.Rows.Cast<DataRow>().Select(r => r["DescServicos"]).ToArray());
            // Row 2 is the oldest item, which is the air item supplied by the airline.
            Assert.Equal("Cia Aerea L9", new cPacotesItens().getItem(eventos.Rows[2]["idChave"]).Rows[0]["dsFornecedor"]);

            // The search text "l9" is lower case while the names contain "L9".
            var fornecedores = new cPacotesItens().ListaFornecedores("l9", pacote);
            Assert.Equal(2, fornecedores.Count);  // once per item of the supplier; the client is not a supplier
            // idpessoa comes back as a string, so it is compared with cia.ToString().
            Assert.All(fornecedores, f => Assert.Equal(cia.ToString(), f["idpessoa"]));
            // The label is built as razão | fantasia - ID: id.
            Assert.Equal($"Cia Aerea L9 | Voa L9 - ID: {cia}", fornecedores[0]["label"]);
            // The key is parsed as a number before any query runs, so text like this fails with
            // FormatException.
            Assert.Throws<FormatException>(() => new cPacotesItens().getItem("1 or 1=1"));
        }

        [Fact]
        public void L9_fechamento_bloqueios_por_hotel_e_opcoes_de_venda()
        {
            int pacote = banco.Id("INSERT INTO Pacotes (DsNome, nativo) VALUES ('Fechamento L9', 1)");
            int conta = banco.Id("INSERT INTO contascontabeis (nmcontacontabil) VALUES ('Receita L9')");
            // Sale 1 has a credit of 100, and sale 2 has a credit of 50 and a debit of 30.
            banco.Sql($@"INSERT INTO lancamentos (idvenda, idpacote, idreduzido, vlvalor, dsoperacao) VALUES
                         (1, {pacote}, {conta}, 100, 'C'), (2, {pacote}, {conta}, 50, 'C'), (2, {pacote}, {conta}, 30, 'D')");
            // gridFecha lists every entry on its own line.
            Assert.Equal(3, new cPacotes().gridFecha(pacote).Rows.Count);
            // Mode 1 groups by account and operation.
            var porConta = new cPacotes().gridFechamento(pacote, 1).Rows.Cast<DataRow>().ToList();
            // The two credits sum to 100 + 50 = 150, and the debit of 30 stays on its own line.
            Assert.Equal(new[] { 150m, 30m }, porConta.Select(r => Convert.ToDecimal(r["vlvalor"])));
            Assert.Equal("Receita L9", porConta[0]["nmcontacontabil"]);
            Assert.Equal(3, new cPacotes().gridFechamento(pacote, 2).Rows.Count);  // per sale and operation

            int hotel = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Pousada L9')");
            int bloqueio = banco.Id($"INSERT INTO Pacotes_Bloq_Hotel (idPacote, idHotel, qtdias) VALUES ({pacote}, {hotel}, 1)");
            // This day has 8 rooms with 5 available, so 3 are reserved.
            banco.Sql($"INSERT INTO Pacotes_Bloqueio_Quartos (idPacoteBloqHotel, dia, qtdQuartos, quartosDisponiveis) VALUES ({bloqueio}, '2026-01-10', 8, 5)");
            DataRow lista = new cPacote_Bloq_Hotel().getListaBloqueioHotel(pacote).Rows.Cast<DataRow>().Single();
            Assert.Equal("Pousada L9", lista["hotel"]);
            Assert.Equal(3, Convert.ToInt32(lista["reservados"]));
            Assert.Equal("Pousada L9", new cPacote_Bloq_Hotel().getBloqueio(bloqueio).Rows[0]["dsHotelE"]);
            // A hotel already blocked in the package returns one row, and any other hotel returns
            // none.
            Assert.Single(new cPacote_Bloq_Hotel().VerificaHotelCadastro(pacote, hotel));
            Assert.Empty(new cPacote_Bloq_Hotel().VerificaHotelCadastro(pacote, hotel + 1000));

            // 'Suite' is inserted twice, and 'Outra' belongs to a different package.
            banco.Sql($"INSERT INTO Pacotes_ValorVenda (idpacote, dsOpcao) VALUES ({pacote}, 'Suite'), ({pacote}, 'Luxo'), ({pacote}, 'Suite'), (999999, 'Outra')");
            var opcoes = new cPacotes_ValorVenda().selectOpcaoValorVenda(pacote).Rows.Cast<DataRow>().Select(r => r["dsOpcao"]);
            // The options come back distinct and in alphabetical order, so the duplicate 'Suite'
            // collapses and the other package's option is left out.
            Assert.Equal(new object[] { "Luxo", "Suite" }, opcoes);
            // An empty package argument lists options across all packages.
            Assert.Contains("Outra", new cPacotes_ValorVenda().selectOpcaoValorVenda("").Rows.Cast<DataRow>().Select(r => r["dsOpcao"]));
        }

        [Fact]
        public void L10_tarifario_de_guias_e_de_hotel()
        {
            int ingles = banco.Id("INSERT INTO Idiomas (dsNome) VALUES ('Ingles L10')");
            int espanhol = banco.Id("INSERT INTO Idiomas (dsNome) VALUES ('Espanhol L10')");
            // English costs 300 and Spanish costs 250.
            banco.Sql($"INSERT INTO TarifarioGuia (idIdioma, valor) VALUES ({ingles}, 300), ({espanhol}, 250)");
            int venda = banco.NovaVenda("ididioma", $"{ingles}");
            // An idguia other than 0 marks an item as guided, and the item with 0 below is not
            // guided.
            int guiado = banco.Id($"INSERT INTO VendaItens (idvenda, idguia) VALUES ({venda}, 5)");
            int semGuia = banco.Id($"INSERT INTO VendaItens (idvenda, idguia) VALUES ({venda}, 0)");

            var guia = new cTarifarioGuia().BuscarTarifarioGuia($"{guiado},{semGuia}", "");
            Assert.Equal(300m, (decimal)guia["valor"]);  // the dearer of the sale's languages: English
            // Only the guided item is listed in Itens.
            Assert.Equal(guiado.ToString(), guia["Itens"]);
            Assert.Contains(new cTarifarioGuia().buscarTarifarioGuia(), t => (string)t["Idioma"] == "Espanhol L10" && (decimal)t["valor"] == 250m);

            // Both languages are priced for item 77, at 40 and 55.
            banco.Sql($"INSERT INTO TarifarioItemGuia (IdTarifarioItem, Idioma, Valor) VALUES (77, {ingles}, 40), (77, {espanhol}, 55)");
            Assert.Equal(new[] { "Espanhol L10", "Ingles L10" }, new cTarifarioItemGuia().ListarItemGuia(77).Select(g => (string)g["Idioma"]).OrderBy(n => n));
            var itemGuia = new cTarifarioItemGuia().BuscarTarifarioItemGuia("77", guiado.ToString(), $"{ingles},{espanhol}");
            // The dearer of the two languages requested is picked, which is 55.
            Assert.Equal(55m, (decimal)itemGuia["Valor"]);

            int regime = banco.Id("INSERT INTO RegimeHotel (dsNome) VALUES ('Cafe L10')");
            int quarto = banco.Id("INSERT INTO TipoQuartos (dsNome) VALUES ('Standard L10')");
            int moeda = banco.Id("INSERT INTO Moedas (dsNome, dsSimbolo, dsFatorConversao, cultureinfo) VALUES ('Dolar L10', 'US$', '5.1', 'en-US')");
            // The sales window runs from 2025-01-01 to 2025-12-31, and the supplier column is
            // spelt idForncedor.
            int tarifario = banco.Id("INSERT INTO Tarifario (idServico, idForncedor, dtVendaInicial, dtVendaFinal) VALUES (10, 20, '2025-01-01', '2025-12-31')");
            banco.Sql($@"INSERT INTO TarifarioItemHotel (idTarifario, idSeqItensHotel, idTipoRegime, idTipoQuarto, idMoedaVenda, idMoedaNet, nValorVendaSgl, nValorNetSgl)
                         VALUES ({tarifario}, 1, {regime}, {quarto}, {moeda}, {moeda}, 120, 90)");
            var hotel = new cTarifarioItemHotel();
            // The second argument filters by idSeqItensHotel, and with 0 the sequence-1 row is
            // returned.
            DataRow itemHotel = hotel.listaTodosItensHotel(tarifario, 0).Rows.Cast<DataRow>().Single();
            Assert.Equal("Standard L10", itemHotel["tipoQuarto"]);
            // This value packs the currency's id, symbol, conversion factor and culture, separated
            // by '|'.
            Assert.Equal($"{moeda}|US$|5.1|en-US", itemHotel["idMoedaVendaValue"]);
            // The next sequence is the highest one plus 1: 1 + 1 = 2.
            Assert.Equal(2, hotel.getIdSeqItensHotel(tarifario));

            using (var quartos = new cTipoQuartos())
            {
                // The grid upper-cases room names and builds its element ids from the type passed
                // in ("VENDA").
                string grade = hotel.getQuartosXocupacao(quartos, "VENDA");
                Assert.Contains(">STANDARD L10</div>", grade);
                Assert.Contains("id=\"idMoedaVENDAHotel\"", grade);
            }
        }

        [Fact]
        public void L10_regras_do_tarifario()
        {
            // flidioma 1 marks this language as the default.
            int portugues = banco.Id("INSERT INTO Idiomas (dsNome, flidioma) VALUES ('Portugues L10', 1)");
            banco.Sql($"INSERT INTO TarifarioGuia (idIdioma, valor) VALUES ({portugues}, 180)");
            // This sale has no language of its own.
            int venda = banco.NovaVenda("ididioma", "NULL");
            int item = banco.Id($"INSERT INTO VendaItens (idvenda, idguia) VALUES ({venda}, 0)");
            var guia = new cTarifarioGuia().BuscarTarifarioGuia(item.ToString(), "");  // no guided item: the default language
            Assert.Equal(180m, (decimal)guia["valor"]);
            Assert.Null(guia["Itens"]);
            Assert.Empty(new cTarifarioGuia().BuscarTarifarioGuia("", ""));   // no items: nothing to price

            int regime = banco.Id("INSERT INTO RegimeHotel (dsNome) VALUES ('Meia L10')");
            int quarto = banco.Id("INSERT INTO TipoQuartos (dsNome) VALUES ('Master L10')");
            int moeda = banco.Id("INSERT INTO Moedas (dsNome, dsSimbolo, dsFatorConversao, cultureinfo) VALUES ('Real L10', 'R$', '1', 'pt-BR')");
            int tarifario = banco.Id("INSERT INTO Tarifario (idServico, idForncedor, dtVendaInicial, dtVendaFinal) VALUES (11, 21, '2025-03-01', '2025-03-31')");
            // Only the double (Dpl) values are set: sale 210 and net 160.
            int id = banco.Id($@"INSERT INTO TarifarioItemHotel (idTarifario, idSeqItensHotel, idTipoRegime, idTipoQuarto, idMoedaVenda, idMoedaNet, nValorVendaDpl, nValorNetDpl)
                           VALUES ({tarifario}, 3, {regime}, {quarto}, {moeda}, {moeda}, 210, 160)");
            var hotel = new cTarifarioItemHotel();
            Assert.Equal(id, hotel.listaIdTarifarioItemHotelPorIDQuarto(tarifario, regime, quarto));
            // A room type with no row returns 0, not an exception.
            Assert.Equal(0, hotel.listaIdTarifarioItemHotelPorIDQuarto(tarifario, regime, quarto + 1000));
            Assert.True(hotel.verificaRegimeCadastrado(tarifario, regime));
            Assert.False(hotel.verificaRegimeCadastrado(tarifario, regime + 1000));
            // No row has sequence 2, because the only one has sequence 3.
            Assert.Empty(hotel.listaTodosItensHotel(tarifario, 2).Rows);
            Assert.Single(hotel.listaTodosItensHotelPorServico(11).Rows);
            // The date is matched against the tariff's sales window, which runs from 2025-03-01 to
            // 2025-03-31.
            Assert.Single(hotel.listaTodosItensHotelPorRegime(11, regime, 21, "2025-03-15").Rows);
            // 15 April falls outside the window.
            Assert.Empty(hotel.listaTodosItensHotelPorRegime(11, regime, 21, "2025-04-15").Rows);

            // The edit grid reads one saved row per room type, in the room types' order.
            banco.Sql("INSERT INTO OcupacaoQuartos (dsDescricao) VALUES ('Duplo'), ('Casal')");
            using var quartos = new cTipoQuartos();
            // salvos keeps the columns of salvo and receives one row per room type: the saved row
            // for the Master type, and an empty row for every other type.
            DataTable salvo = hotel.listaTodosItensHotel(tarifario, 3), salvos = salvo.Clone();
            foreach (DataRow q in quartos.listaCadastroTipoQuarto().Rows)
                if (Convert.ToInt32(q["IdTipoQuarto"]) == quarto) salvos.ImportRow(salvo.Rows[0]); else salvos.Rows.Add(salvos.NewRow());
            // indice is the position of the Master row, and the element ids below carry it.
            int indice = salvos.Rows.Cast<DataRow>().ToList().FindIndex(r => r["idTarifarioItemHotel"] != DBNull.Value);
            string edicao = hotel.getQuartosXocupacao(quartos, "NET", salvos);
            // The id is followed by a line break, and Duplo's value is the double net of 160.
            Assert.Contains($"id='nValor-NET-DUPLO{indice}' \r\n", edicao);
            Assert.Contains("value='160.00'", edicao);
            Assert.Contains($"id='nValor-NET-CASAL{indice}'", edicao);
            string caixas = hotel.createQuartosXocupacaoComCheckbox(quartos, "VENDA", salvos);
            // The checkbox id packs occupation, position, the sale value 210.00, the room type id
            // and the room name.
            Assert.Contains($"id='cbxValor-VENDA-DUPLO-{indice}-210.00-{quarto}-MASTER L10' \r\n", caixas);
            // The net value travels in data-valorNet.
            Assert.Contains("data-valorNet='160.00'", caixas);
        }
    }
}
