using System;
using System.Data;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    /// <summary>L8: pass-on percentages (cPerRepasse).</summary>
    [Collection("banco")]
    public class FinanceiroRepasseTests
    {
        private readonly Banco banco;
        public FinanceiroRepasseTests(Banco banco) { this.banco = banco; }


        /// <summary>
        /// Reads the first row with invariant culture. It throws when nothing is suggested, so use
        /// it only where a row is expected.
        /// </summary>
        private static decimal Sugestao(string fornecedor, string servico, string empresa, string cliente)
        {
            var repasse = new cPerRepasse();
            DataTable dt = repasse.getSugestaoPercentualComissaoRepasse(repasse.trasacao, fornecedor, servico, empresa, cliente);
            return Convert.ToDecimal(dt.Rows[0]["PerRepasse"], System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void L8_sugestao_de_repasse_pela_empresa_pela_unidade_zero_pelo_cliente_e_pelo_parametro_geral()
        {
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao, nPerRepasse) VALUES ('Agencia Cliente L8', 7)");
            int semRepasse = banco.Id("INSERT INTO pessoas (dsRazao, nPerRepasse) VALUES ('Agencia Sem Repasse L8', 0)");
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Fornecedor L8')");
            int servico = banco.Id("INSERT INTO Servicos (dsNome) VALUES ('Transfer L8')");
            int outroServico = banco.Id("INSERT INTO Servicos (dsNome) VALUES ('City tour L8')");
            string pr = "INSERT INTO PerRepasse (idcliente, idfornecedor, idservico, idempresa, perrepasse, over_repasse, indice_repasse) VALUES ";
            // Exact match for company 5: rate 12, over 1.5, index 0.9.
            banco.Sql(pr + $"({cliente}, {fornecedor}, {servico}, 5, 12, 1.5, 0.9)");
            // Company 0 row, used when the company has no row of its own.
            banco.Sql(pr + $"({cliente}, {fornecedor}, {servico}, 0, 10, 0, 1)");
            banco.Sql(pr + $"({cliente}, {fornecedor}, {outroServico}, 0, 8, 0, 1)");
            // Replaced rather than updated, so the general rate is exactly 2.5 whether or not a
            // seed row exists.
            banco.Sql("DELETE FROM parametros WHERE nmparametro = 'vlpercentualrepasse'");
            banco.Sql("INSERT INTO parametros (nmparametro, vlparametro) VALUES ('vlpercentualrepasse', '2.5')");

            var exato = new cPerRepasse();
            DataRow r = exato.getSugestaoPercentualComissaoRepasse(exato.trasacao, fornecedor.ToString(), servico.ToString(), "5", cliente.ToString()).Rows[0];
            Assert.Equal(12m, Convert.ToDecimal(r["PerRepasse"]));
            Assert.Equal(1.5m, Convert.ToDecimal(r["over_repasse"]));
            Assert.Equal(0.9m, Convert.ToDecimal(r["indice_repasse"]));

            // Company 6 has no row, so the company 0 row answers with 10.
            Assert.Equal(10m, Sugestao(fornecedor.ToString(), servico.ToString(), "6", cliente.ToString()));       // unit 0
            Assert.Equal(8m, Sugestao(fornecedor.ToString(), outroServico.ToString(), "5", cliente.ToString()));   // unit 0, other service
            // No row for this service, so the client's own nPerRepasse of 7 is used.
            Assert.Equal(7m, Sugestao(fornecedor.ToString(), "999999", "5", cliente.ToString()));                 // the client's own rate
            // A client rate of 0 falls through to the general parameter.
            Assert.Equal(2.5m, Sugestao(fornecedor.ToString(), servico.ToString(), "5", semRepasse.ToString()));  // client at 0: general setting

            // An id that is not a number: the lookup is cancelled and nothing is suggested.
            var invalido = new cPerRepasse();
            // A non-numeric id gives an empty table instead of an exception.
            Assert.Empty(invalido.getSugestaoPercentualComissaoRepasse(invalido.trasacao, "abc", servico.ToString(), "5", cliente.ToString()).Rows);
            // This lookup rejects non-numeric text with ArgumentException before querying.
            Assert.Throws<ArgumentException>(() => new cPerRepasse().getPerRepassePessoa("1;DROP TABLE pessoas"));
            Assert.Empty(new cPerRepasse().getPerRepassePessoa("999999").Rows);
        }

        [Fact]
        public void L8_repasse_cadastrado_procura_do_mais_ao_menos_especifico()
        {
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Cliente Busca L8')");
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Fornecedor Busca L8')");
            int prestador = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Prestador Busca L8')");
            int servico = banco.Id("INSERT INTO Servicos (dsNome) VALUES ('Mergulho L8')");
            int estado = banco.Id("INSERT INTO estados (dsestado, idpais) VALUES ('Bahia', 1)");
            string pr = "INSERT INTO PerRepasse (idcliente, IdEstado, idservico, idfornecedor, idprestador, perrepasse, over_repasse, indice_repasse, taxaduate, pertaxadu, temtaxadu) VALUES ";
            // Lookup order: client with provider (11), then state (9), then client without
            // provider (7), then provider with no client or state (5). Each delete below exposes
            // the next level.
            int porCliente = banco.Id(pr + $"({cliente}, 0, {servico}, {fornecedor}, {prestador}, 11, 1, 1, 100, 3, 'S')");
            int porEstado = banco.Id(pr + $"(0, {estado}, {servico}, {fornecedor}, {prestador}, 9, 0, 1, 0, 0, 'N')");
            int clienteSemPrestador = banco.Id(pr + $"({cliente}, 0, {servico}, {fornecedor}, 0, 7, 0, 1, 0, 0, 'N')");
            banco.Sql(pr + $"(0, 0, {servico}, {fornecedor}, {prestador}, 5, 0, 1, 0, 0, 'N')");

            var repasse = new cPerRepasse();
            var achado = repasse.BuscarRepasseCadastrado(1, servico, fornecedor, prestador, cliente, estado);
            Assert.Equal(11m, Convert.ToDecimal(achado["perrepasse"]));
            Assert.Equal(100m, Convert.ToDecimal(achado["taxaduate"]));
            Assert.Equal("S", achado["temtaxadu"]);

            banco.Sql($"DELETE FROM PerRepasse WHERE idparamcliente = {porCliente}");
            Assert.Equal(9m, Convert.ToDecimal(repasse.BuscarRepasseCadastrado(1, servico, fornecedor, prestador, cliente, estado)["perrepasse"]));
            banco.Sql($"DELETE FROM PerRepasse WHERE idparamcliente = {porEstado}");
            Assert.Equal(7m, Convert.ToDecimal(repasse.BuscarRepasseCadastrado(1, servico, fornecedor, prestador, cliente, estado)["perrepasse"]));
            banco.Sql($"DELETE FROM PerRepasse WHERE idparamcliente = {clienteSemPrestador}");
            Assert.Equal(5m, Convert.ToDecimal(repasse.BuscarRepasseCadastrado(1, servico, fornecedor, prestador, cliente, estado)["perrepasse"]));
            // No level matches an unknown provider, so the result is empty.
            Assert.Empty(repasse.BuscarRepasseCadastrado(1, servico, fornecedor, prestador + 100000, cliente, estado));
            repasse.fechaConexao();
        }

        [Fact]
        public void L8_cadastro_de_repasse_grava_e_lista_com_os_nomes()
        {
            int unidade = banco.Id("INSERT INTO unidades (nmunidade) VALUES ('Filial Repasse L8')");
            int cliente = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Cliente Cadastro L8')");
            int fornecedor = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Fornecedor Cadastro L8')");
            int prestador = banco.Id("INSERT INTO pessoas (dsRazao) VALUES ('Guia Cadastro L8')");
            int servico = banco.Id("INSERT INTO Servicos (dsNome) VALUES ('Trilha L8')");
            int estado = banco.Id("INSERT INTO estados (dsestado, idpais) VALUES ('Pernambuco', 1)");
            banco.Id("INSERT INTO Empresas (dsRazao) VALUES ('Empresa Repasse L8')");

            int id;
            using (var cadastro = new cPerRepasse())
            {
                cadastro.idcliente = cliente;
                cadastro.idempresa = unidade;
                cadastro.idfornecedor = fornecedor;
                cadastro.idservico = servico;
                cadastro.idprestador = prestador;
                // IdEstado is set as text, unlike the other ids.
                cadastro.IdEstado = estado.ToString();
                cadastro.perrepasse = 6.5m;
                cadastro.over_repasse = 1m;
                cadastro.indice_repasse = 0.95m;
                cadastro.temtaxadu = "N";
                cadastro.InsertObj(1, true);
                // The new key is read back from idparamcliente after InsertObj.
                id = cadastro.idparamcliente;
                cadastro.fechaTransacao();
            }
            Assert.True(id > 0);

            // Picked by id because the table holds rows from other tests.
            DataRow lista = new cPerRepasse().listaCadastroParametrosClientes().Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["idparamcliente"]) == id);
            Assert.Equal("Filial Repasse L8", lista["nomeempresa"]);
            Assert.Equal("Fornecedor Cadastro L8", lista["nomefornecedor"]);
            Assert.Equal("Cliente Cadastro L8", lista["nomecliente"]);
            Assert.Equal("Trilha L8", lista["nomeservico"]);
            Assert.Equal("Guia Cadastro L8", lista["nomeprestador"]);
            Assert.Equal("Pernambuco", lista["dsestado"]);
            Assert.Equal(6.5m, Convert.ToDecimal(lista["perrepasse"]));

            DataRow um = new cPerRepasse().getCadastroParametrosClientes(id.ToString()).Rows.Cast<DataRow>().Single();
            Assert.Equal(unidade, Convert.ToInt32(um["idunidade"]));
            // aidipessoa holds the supplier and idpessoa the client.
            Assert.Equal(fornecedor, Convert.ToInt32(um["aidipessoa"]));
            Assert.Equal(cliente, Convert.ToInt32(um["idpessoa"]));
            Assert.Equal(servico, Convert.ToInt32(um["idservico"]));

            // A rate with no client, supplier or service still lists, with empty names.
            int generico = banco.Id("INSERT INTO PerRepasse (perrepasse) VALUES (3)");
            DataRow g = new cPerRepasse().listaCadastroParametrosClientes().Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["idparamcliente"]) == generico);
            // Missing links still list the rate. The name columns come back as DBNull.
            Assert.Equal(DBNull.Value, g["nomecliente"]);

            Assert.Contains(new cPerRepasse().carregaServicos().Rows.Cast<DataRow>(), r => (string)r["dsNome"] == "Trilha L8");
            Assert.Contains(new cPerRepasse().carregaEmpresas().Rows.Cast<DataRow>(), r => (string)r["dsRazao"] == "Empresa Repasse L8");
            // The supplier and provider lists are expected to include the row inserted into
            // Empresas.
            Assert.Contains(new cPerRepasse().carregaFornecedor().Rows.Cast<DataRow>(), r => (string)r["dsRazao"] == "Empresa Repasse L8");
            Assert.Contains(new cPerRepasse().carregaPrestador().Rows.Cast<DataRow>(), r => (string)r["dsRazao"] == "Empresa Repasse L8");
        }
    }
}
