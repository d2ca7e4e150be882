using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L11 (catalogue lookups), L12 (online-shop content), L13 (service orders from templates), L14 (surveys).</summary>
    [Collection("banco")]
    public class CatalogoConsultasTests
    {
        /// <summary>
        /// The fixture is shared across the banco collection, so tables also hold rows from other
        /// tests. Each test tags its data with its own suffix and mostly checks with Contains.
        /// </summary>
        private readonly Banco banco;
        public CatalogoConsultasTests(Banco banco) { this.banco = banco; }

        /// <summary>
        /// Returns the boxed values in row order, so Assert.Equal checks both order and DBNull
        /// entries.
        /// </summary>
        private static object[] Coluna(DataTable dt, string coluna) => dt.Rows.Cast<DataRow>().Select(r => r[coluna]).ToArray();

        [Fact]
        public void L11_consultas_de_catalogo()
        {
            banco.Sql("INSERT INTO hof_regimes (dsregime) VALUES ('Pensao completa L11')");
            banco.Sql("INSERT INTO RegimeHotel (dsNome) VALUES ('Tudo incluido L11')");
            int regiao = banco.Id("INSERT INTO RegioesBrasil (dsNome) VALUES ('Nordeste L11')");
            banco.Sql("INSERT INTO regioesestado (dsnome) VALUES ('Serra L11')");
            Assert.Contains("Pensao completa L11", Coluna(new cRegimes().listaRegimes(), "dsregime"));
            Assert.Contains("Tudo incluido L11", Coluna(new cRegimeHotel().listaCadastroRegimeHotel(), "dsNome"));
            // getRegiaoPorId must return exactly the one row.
            Assert.Equal(new object[] { "Nordeste L11" }, Coluna(new cRegioesBrasil().getRegiaoPorId(regiao), "dsNome"));
            Assert.Contains("Nordeste L11", Coluna(new cRegioesBrasil().carregaRegiaoBrasil(), "dsNome"));
            Assert.Contains("Serra L11", Coluna(new cRegioesEstados().listaRegioesEstado(), "dsnome"));

            int grupo = banco.Id("INSERT INTO GruposDeGrupoServico (nomeGrupo, qtdeLinhas) VALUES ('Passeios L11', 3)");
            var grupos = new cGruposDeGrupoServico();
            // The search term is cut from both ends of the name, so sugestGrupos must match inside
            // the text, not only as a prefix.
            Assert.Equal(grupo, Convert.ToInt32(grupos.sugestGrupos("asseios L1").Rows.Cast<DataRow>().Single()["idgrupo"]));
            // AtualizarOrdenacao receives a complete SQL statement.
            grupos.AtualizarOrdenacao($"UPDATE GruposDeGrupoServico SET qtdeLinhas = 5 WHERE idGrupo = {grupo}");
            // A fresh instance reads the change back.
            Assert.Equal(5, Convert.ToInt32(new cGruposDeGrupoServico().consultarGrupos().Single(g => Convert.ToInt32(g["idGrupo"]) == grupo)["qtdeLinhas"]));
            Assert.Contains(new cGruposDeGrupoServico().SelectGrupos(), g => (string)g["grupo"] == "Passeios L11");

            banco.Sql("INSERT INTO reservaspessoas (idreservahotel, dsnomepessoa, dssobrenome, dstipo, nridade) VALUES (811, 'Ana', 'Silva', 'ADT', 34), (811, 'Leo', NULL, 'CHD', 7)");
            var pessoas = new cReservasPessoas().dtPessoasReservaHotel(811);
            Assert.Equal(new object[] { DBNull.Value, "Ana Silva" }, Coluna(pessoas, "nome"));  // newest first; a null surname gives no name
            // Row 0 is Leo, the later insert. The type comes wrapped in parentheses.
            Assert.Equal("(CHD)", pessoas.Rows[0]["tipo"]);

            var roomlist = new cRoomlist_Eventos();
            roomlist.addCampo("nmhospede", "Ana Silva L11");
            roomlist.Insert();
            roomlist.fechaTransacao();
            // chave holds the key generated by Insert. The read-back follows fechaTransacao.
            Assert.Equal("Ana Silva L11", banco.Sql($"SELECT nmhospede FROM roomlist_eventos WHERE idroomlist = {roomlist.chave}"));
        }

        [Fact]
        public void L11_ocorrencias_do_retorno_bancario_e_oticas()
        {
            int pessoa = banco.Id("INSERT INTO pessoas (dsRazao, nrcep) VALUES ('Cliente L11', '01000-000')");
            int c200 = banco.Id($"INSERT INTO contratos (nrcontrato, idpessoa) VALUES ('C-200', {pessoa})");
            int c100 = banco.Id($"INSERT INTO contratos (nrcontrato, idpessoa) VALUES ('C-100', {pessoa})");
            banco.Sql(@"INSERT INTO arquivoremessa (idbanco, nrnsnumero, nrparcela, dtvencimento) VALUES
                        (9341, 'NN1', 2, '2025-05-20'), (9341, 'NN2', 1, '2025-04-20'), (9341, 'NN3', 3, '2025-04-20')");
            banco.Sql("INSERT INTO ocorrencias (idocorrencia, dsdescricao) VALUES (9006, 'Liquidacao L11')");
            int pago = banco.Id("INSERT INTO ocorrenciasmotivo (idmotivo, dsmotivo) VALUES (5, 'Pago no caixa')");
            int semMotivo = banco.Id("INSERT INTO ocorrenciasmotivo (idmotivo, dsmotivo) VALUES (0, 'Sem motivo')");
            // Seven return rows, each aimed at one filter. NN2 is instalment 1 and one NN1 row has
            // the "Sem motivo" motive. 2025-06-01 falls outside the May range and bank 9237 is a
            // different bank.
            banco.Sql($@"INSERT INTO retornoocorrencia (idbanco, idcontrato, nrnsnumero, ocorrencia, idmotivo, dtocorrencia) VALUES
                         (9341, {c200}, 'NN1', 9006, {pago}, '2025-05-02'), (9341, {c100}, 'NN3', 9006, {pago}, '2025-05-02'),
                         (9341, {c100}, 'NN2', 9006, {pago}, '2025-05-02'), (9341, {c200}, 'NN1', 9006, {semMotivo}, '2025-05-02'),
                         (9341, {c200}, 'NN1', 9006, {pago}, '2025-05-10'), (9341, {c200}, 'NN1', 9006, {pago}, '2025-06-01'),
                         (9237, {c200}, 'NN1', 9006, {pago}, '2025-05-05')");

            var retorno = new cRetornoOcorrencia();
            // Only bank 9341 dates inside the range appear, each once and newest first. The option
            // value keeps ISO form and the label is dd/MM/yyyy.
            Assert.Equal("<option value=''>Selecione</option><option value='2025-05-10'>10/05/2025</option><option value='2025-05-02'>02/05/2025</option>",
                retorno.ListaDataOcorrencias("9341", "2025-05-01", "2025-05-31"));
            var ocorrencias = retorno.ListaOcorrencias("2025-05-02", 9341);  // first instalments and motive 0 left out
            Assert.Equal(new object[] { "C-100", "C-200" }, Coluna(ocorrencias, "nrcontrato"));
            // Due dates come from arquivoremessa matched on nrnsnumero: NN3 gives 20/04 for C-100
            // and NN1 gives 20/05 for C-200.
            Assert.Equal(new object[] { "20/04/2025", "20/05/2025" }, Coluna(ocorrencias, "vencimento"));
            Assert.Equal("Liquidacao L11", ocorrencias.Rows[0]["dsdescricao"]);

            int sol = banco.Id("INSERT INTO oticasirregulares (nmfantasia, dsTelefones) VALUES ('Otica Sol L11', '5555-0001')");
            int lua = banco.Id("INSERT INTO oticasirregulares (nmfantasia) VALUES ('Otica Lua L11')");
            int vinculo = banco.Id($"INSERT INTO oficiootica (idoficio, idoticasirregulares) VALUES (71, {sol})");
            var oticas = new cOticasIrregulares();
            Assert.Equal("5555-0001", oticas.buscaOticairregular(sol).Rows[0]["dsTelefones"]);
            var todas = Coluna(oticas.ListaOticas(), "nmfantasia").ToList();
            // Lua sorts before Sol both alphabetically and newest first, so either order passes.
            Assert.True(todas.IndexOf("Otica Lua L11") < todas.IndexOf("Otica Sol L11"));
            DataRow doOficio = oticas.ListaOticasOficio(71).Rows.Cast<DataRow>().Single();
            // The row carries the id of the link itself, not the optician's.
            Assert.Equal(vinculo, Convert.ToInt32(doOficio["idoficiootica"]));
            Assert.Equal("Otica Sol L11", doOficio["nmfantasia"]);
        }

        [Fact]
        public void L12_conteudo_da_loja_online()
        {
            // Only the banner that is active and inside its period is listed. dtperidode is the
            // column name as spelled.
            banco.Sql(@"INSERT INTO OtaBanners (dsbanner, dtperidode, dtperiodoate, flativo) VALUES
                        ('Promo L12', DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE()), 1),
                        ('Desligado L12', DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE()), 0),
                        ('Vencido L12', DATEADD(day, -9, GETDATE()), DATEADD(day, -2, GETDATE()), 1)");
            Assert.Equal(new object[] { "Promo L12" }, Coluna(new cOtaBanner().listaBanner(), "dsbanner"));

            banco.Sql(@"INSERT INTO OtaSlider (dsslider, dstipo, dtperiodode, dtperiodoate, flativo) VALUES
                        ('Hotel L12', 'hotel', DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE()), 1),
                        ('Todos L12', '', DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE()), 1),
                        ('Aereo L12', 'aereo', DATEADD(day, -1, GETDATE()), DATEADD(day, 1, GETDATE()), 1),
                        ('Futuro L12', 'hotel', DATEADD(day, 2, GETDATE()), DATEADD(day, 9, GETDATE()), 1)");
            // An empty dstipo counts for every type. The result is sorted here because its order
            // is not asserted.
            Assert.Equal(new object[] { "Hotel L12", "Todos L12" }, Coluna(new cOtaSlider().listaSliders("hotel"), "dsslider").OrderBy(s => s).ToArray());

            int gru = banco.Id("INSERT INTO aeroportos (dsaeroporto, dsiata) VALUES ('Guarulhos L12', 'GRU')");
            int rec = banco.Id("INSERT INTO aeroportos (dsaeroporto, dsiata, idcidade) VALUES ('Recife L12', 'REC', 81)");
            int grupo = banco.Id("INSERT INTO OtaCidadeAereoSugestao (idcidade) VALUES (81)");
            int passado = banco.Id("INSERT INTO OtaCidadeAereoSugestao (idcidade) VALUES (82)");
            // Doubled braces survive interpolation as {0}, {1} and {2} for string.Format: group
            // id, fare and start offset in days. Every suggestion ends 30 days out.
            string sugestao = $"INSERT INTO OtaSugestaoAereo (idaereosugestao, idaeroportoorigem, idaeroportodestino, vltarifa, dtinicial, dtfinal) VALUES ({{0}}, {gru}, {rec}, {{1}}, DATEADD(day, {{2}}, GETDATE()), DATEADD(day, 30, GETDATE()))";
            banco.Id(string.Format(sugestao, grupo, 900, 10));
            int nova = banco.Id(string.Format(sugestao, grupo, 800, 20));
            // The 700 fare is the lowest but started five days ago, so it must not be picked.
            // passado has only a started fare.
            banco.Id(string.Format(sugestao, grupo, 700, -5));
            banco.Id(string.Format(sugestao, passado, 600, -5));
            // Filtering on the two group ids keeps rows from other tests in the shared database
            // out of the count.
            var aereo = new cOtaSugestaoAereo().getSugestaoAereoHome().Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["idaereosugestao"]) == grupo || Convert.ToInt32(r["idaereosugestao"]) == passado).ToList();
            Assert.Single(aereo);  // the newest suggestion not yet started; a group with none is left out
            Assert.Equal(nova, Convert.ToInt32(aereo[0]["idsugestaoaereo"]));
            Assert.Equal("GRU", aereo[0]["iata_origem"]);
            Assert.Equal("REC", aereo[0]["iata_destino"]);

            int pais = banco.Id("INSERT INTO paises (dspais) VALUES ('Brasil L12')");
            int estado = banco.Id($"INSERT INTO estados (dsestado, idpais) VALUES ('RS L12', {pais})");
            int gramado = banco.Id($"INSERT INTO cidades (dscidade, idestado) VALUES ('Gramado L12', {estado})");
            int bonito = banco.Id($"INSERT INTO cidades (dscidade, idestado) VALUES ('Bonito L12', {estado})");
            int sugGramado = banco.Id($"INSERT INTO OtaCidadeHotelariaSugestao (idcidade, nradt, flativo) VALUES ({gramado}, 2, 1)");
            banco.Id($"INSERT INTO OtaCidadeHotelariaSugestao (idcidade, nradt, flativo) VALUES ({bonito}, 2, 1)");
            string hotel = $"INSERT INTO OtaSugestaoHotel (idcidadehotelariasugestao, idcidade, idhotel, dshotel, vldiaria, dtfinal) VALUES ({sugGramado}, {gramado}, {{0}}, '{{1}}', {{2}}, DATEADD(day, {{3}}, GETDATE()))";
            int h1 = banco.Id(string.Format(hotel, 501, "Serra Azul", 350, 30));
            int h2 = banco.Id(string.Format(hotel, 502, "Casa da Montanha", 280, 30));
            // h3 is the cheapest but ended yesterday, so the 280 rate must win over it.
            int h3 = banco.Id(string.Format(hotel, 503, "Velho", 100, -1));
            var cidades = new cOtaSugestaoHotel().getListaSugestaoHotel().Rows.Cast<DataRow>().ToList();
            Assert.Equal(280m, Convert.ToDecimal(cidades.Single(r => (string)r["dscidade"] == "Gramado L12")["vldiaria"]));
            Assert.DoesNotContain(cidades, r => (string)r["dscidade"] == "Bonito L12");  // no rate on sale
            // The per-city list keeps ended rates and returns them in insertion order.
            Assert.Equal(new object[] { h1, h2, h3 }, Coluna(new cOtaSugestaoHotel().getListaHoteisSugestao(gramado), "idhsugestaohotel").Select(Convert.ToInt32).Cast<object>().ToArray());
            // 503 is both the newest and the cheapest row, so it comes first under either order.
            Assert.Equal(503, Convert.ToInt32(new cOtaSugestaoHotel().sugestaoCidade(gramado).Rows[0]["idhotel"]));
            Assert.Equal(gramado, Convert.ToInt32(new cOtaSugestaoHotel().sugestaoHotel(502).Rows[0]["idcidade"]));
            DataRow home = new cOtaSugestaoHotel().getSugestaoHotelHome().Rows.Cast<DataRow>().Single(r => (string)r["dscidade"] == "Gramado L12");
            Assert.Equal(502, Convert.ToInt32(home["idhotel"]));  // the cheapest not yet ended
        }

        [Fact]
        public void L13_ordens_de_servico_periodicas()
        {
            DateTime hoje = DateTime.Now;
            string modelo = "INSERT INTO ostemplates (dstitulo, dsos, dsmovimentacao, idusuariocriacao, idusuariodestino, idetapadadestino, idnivel, dsperiodicidade, dsfrequencia, dshora, flativo) VALUES ('{0}', 'Fazer L13', 'Aberta L13', 7, 8, 3, 1, '{1}', '{2}', '08:30', {3})";
            int diario = banco.Id(string.Format(modelo, "Diario L13", "d", "", 1));
            // DayOfWeek cast to int runs from 0 for Sunday to 6.
            int semanal = banco.Id(string.Format(modelo, "Semanal L13", "S", (int)hoje.DayOfWeek, 1));
            // The frequency is a comma list. The non-numeric "xx" entry sits beside today's day of
            // month, and the template must still run.
            banco.Id(string.Format(modelo, "Mensal L13", "M", "xx," + hoje.ToString("dd"), 1));
            // Tomorrow's day and month, so the yearly template must not run today.
            banco.Id(string.Format(modelo, "Anual L13", "A", hoje.AddDays(1).ToString("dd/MM"), 1));
            // flativo 0 keeps this template out whatever its periodicity.
            banco.Id(string.Format(modelo, "Inativo L13", "D", "", 0));
            banco.Sql($"INSERT INTO ostemplatesanexos (idos, dsarquivo) VALUES ({diario}, 'roteiro.pdf'), ({semanal}, 'modelo.xlsx')");

            new cOsTemplates().geraOsPeriodicas();

            DataTable os = banco.Tabela(@"SELECT o.dstitulo, o.idusuarioabertura, o.dthoraabertura, m.dsmovimentacao, m.idusuariodestino, a.dsarquivo
                FROM os o JOIN osmovimentacoes m ON m.idos = o.idos LEFT JOIN osanexos a ON a.idmovimentacao = m.idmovimentacao
                WHERE o.dstitulo LIKE '% L13' ORDER BY o.idos");
            Assert.Equal(new object[] { "Diario L13", "Semanal L13", "Mensal L13" }, Coluna(os, "dstitulo"));
            // Attachments follow their template onto the movement. Mensal has none, so the left
            // join yields DBNull.
            Assert.Equal(new object[] { "roteiro.pdf", "modelo.xlsx", DBNull.Value }, Coluna(os, "dsarquivo"));
            // The opening time is today's date plus dshora 08:30, i.e. 8.5 hours.
            Assert.Equal(hoje.Date.AddHours(8.5), os.Rows[0]["dthoraabertura"]);
            Assert.Equal("Aberta L13", os.Rows[0]["dsmovimentacao"]);
            Assert.Equal(8, Convert.ToInt32(os.Rows[0]["idusuariodestino"]));
        }

        [Fact]
        public void L14_pesquisa_de_hospedes()
        {
            int setor = banco.Id("INSERT INTO pesqsetores (nmsetor) VALUES ('Recepcao L14')");
            int outroSetor = banco.Id("INSERT INTO pesqsetores (nmsetor) VALUES ('Bar L14')");
            int limpeza = banco.Id("INSERT INTO pesqcategorias (dscategoria) VALUES ('Limpeza L14')");
            int atendimento = banco.Id("INSERT INTO pesqcategorias (dscategoria) VALUES ('Atendimento L14')");
            string pergunta = "INSERT INTO pesqperguntas (idsetor, idcategoria, dspergunta, nrordem, flativa, respostas_fixas) VALUES ({0}, {1}, '{2}', {3}, {4}, {5})";
            int quarto = banco.Id(string.Format(pergunta, setor, limpeza, "Quarto limpo?", 2, 1, 1));
            banco.Id(string.Format(pergunta, setor, limpeza, "Banheiro limpo?", 1, 1, 1));
            banco.Id(string.Format(pergunta, setor, atendimento, "Antiga", 1, 0, 1));
            banco.Id(string.Format(pergunta, setor, atendimento, "Sugestoes?", 5, 1, 0));
            banco.Id(string.Format(pergunta, outroSetor, limpeza, "Mesa limpa?", 3, 1, 1));
            // The answers are inserted out of order, so the check below proves they are sorted by
            // nrordem.
            banco.Sql($"INSERT INTO pesqperguntasrespostas (idpergunta, dsresposta, flrespostaaberta, nrordem) VALUES ({quarto}, 'Outro', 1, 2), ({quarto}, 'Otimo', 0, 1)");

            var pesquisa = new cPesqPergunta();
            // Atendimento drops out because its fixed-answer question is inactive and its active
            // question has open answers.
            Assert.Equal(new object[] { "Limpeza L14" }, Coluna(pesquisa.getPerguntasRespostasFixasCategorias(setor), "dscategoria"));
            // The list spans sectors and is sorted by nrordem: Banheiro 1, Quarto 2, Mesa 3.
            Assert.Equal(new object[] { "Banheiro limpo?", "Quarto limpo?", "Mesa limpa?" }, Coluna(pesquisa.getPerguntasRespostasFixas(limpeza), "dspergunta"));
            // Only active questions without fixed answers are returned.
            Assert.Equal(new object[] { "Sugestoes?" }, Coluna(pesquisa.getPerguntas(setor), "dspergunta"));
            var respostas = pesquisa.getPerguntasRespostas(quarto);
            Assert.Equal(new object[] { "Otimo", "Outro" }, Coluna(respostas, "dsresposta"));
            Assert.True(Convert.ToBoolean(respostas.Rows[1]["flrespostaaberta"]));

            var hospede = new cPesqHospede();
            hospede.addCampo("idpergunta", quarto);
            // Rows[0] is "Otimo" after the nrordem sort.
            hospede.addCampo("idpergunta_resposta", Convert.ToInt32(respostas.Rows[0]["idpergunta_resposta"]));
            hospede.addCampo("nmhospede", "Ana L14");
            hospede.Insert();
            hospede.fechaTransacao();
            Assert.Equal("Otimo", banco.Sql($"SELECT r.dsresposta FROM pesqhospedes h JOIN pesqperguntasrespostas r ON r.idpergunta_resposta = h.idpergunta_resposta WHERE h.idpesqhospede = {hospede.chave}"));
        }
    }
}
