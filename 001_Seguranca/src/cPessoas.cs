using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// People of every kind (table pessoas): clients, suppliers, issuers, card operators... idCategoria
    /// lists a person's categories separated by "-" (e.g. "CLI-FOR").
    /// </summary>
    public class cPessoas : cGeradorSql
    {
        public cPessoas() : base("pessoas") { }
        public cPessoas(SqlTransaction ttransacao) : base("pessoas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #region Atributos

        [Atributo(IsPk = true)]
        public int idPessoa { get; set; }
        public string dsRazao { get; set; }
        public string dsEndereco { get; set; }
        /// <summary>"PF" or "PJ".</summary>
        public string tppessoa { get; set; }
        public string idCategoria { get; set; }
        public string CodigoOmnibees { get; set; }
        public int idEmpresa { get; set; }
        public int idunidade { get; set; }
        public decimal nPerImposto { get; set; }
        public string tpimposto { get; set; }

        #endregion

        /// <summary>Columns of the person records that the integrations exchange (Id, Nome, Documento, Email, Unidade...).</summary>
        private const string camposRegistro = "p.idPessoa AS Id, p.idPessoa, p.dsRazao AS Nome, p.nmfantasia AS NomeFantasia, p.dsCnpjCpf AS Documento, p.dsEmail AS Email, p.idunidade AS Unidade, p.idCategoria AS Categoria ";

        #region Regras da venda

        /// <summary>
        /// The client's credit still free: its credit limit less what it owes on open receivables
        /// of the unit (their amount less the payments made).
        /// </summary>
        public decimal getValorSaldo(int idCliente, int idEmpresa)
        {
            string sql = @"SELECT ISNULL(p.nLimiteCredito, 0) - ISNULL((
                               SELECT SUM(c.vltitulo - ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0))
                               FROM contas c
                               WHERE c.idcreddev = p.idPessoa AND c.tpconta = 1 AND c.naberFech = 0 AND c.idunidade = @idEmpresa), 0)
                           FROM pessoas p WHERE p.idPessoa = @idCliente";
            object saldo = executaEscalar(sql, false, new SqlParameter("@idCliente", idCliente), new SqlParameter("@idEmpresa", idEmpresa));
            return saldo == null || saldo == DBNull.Value ? 0 : Convert.ToDecimal(saldo);
        }

        /// <summary>1 when the person is active, 0 when it is inactive or does not exist.</summary>
        public int IsAtivo(int idPessoa)
        {
            object ativo = executaEscalar("SELECT ISNULL(flativo, 1) FROM pessoas WHERE idPessoa = @id", false, new SqlParameter("@id", idPessoa));
            return ativo == null || ativo == DBNull.Value ? 0 : Convert.ToInt32(ativo);
        }

        /// <summary>
        /// False when the supplier is accredited to a network (flcredenciado 1) and is not allowed
        /// to be sold directly (flpermitevendercredenciado not 1).
        /// </summary>
        public bool getPermiteVenderCredenciadoFornecedor(string idFornecedor)
        {
            int id;
            if (!int.TryParse(idFornecedor, out id))
                return true;
            DataTable dt = executaQuerySql("SELECT ISNULL(flcredenciado, 0) AS credenciado, ISNULL(flpermitevendercredenciado, 0) AS permite FROM pessoas WHERE idPessoa = @id",
                false, new SqlParameter("@id", id));
            if (dt.Rows.Count == 0)
                return true;
            return Convert.ToInt32(dt.Rows[0]["credenciado"]) != 1 || Convert.ToInt32(dt.Rows[0]["permite"]) == 1;
        }

        /// <summary>The latest daily rate of the currency registered up to the date (table cambiodiario); 0 when none.</summary>
        public decimal getUltimoCambioPorMoeda(string idMoeda, DateTime data)
        {
            object cambio = executaEscalar("SELECT TOP 1 nvalor FROM cambiodiario WHERE idmoeda = @moeda AND ddata <= @data ORDER BY ddata DESC", false,
                new SqlParameter("@moeda", Convert.ToInt32("0" + idMoeda)), new SqlParameter("@data", data.Date));
            return cambio == null || cambio == DBNull.Value ? 0 : Convert.ToDecimal(cambio);
        }

        #endregion

        #region Buscas das integrações

        /// <summary>The client with this document (CPF/CNPJ) or, failing that, this e-mail; empty when none.</summary>
        public Dictionary<string, object> BuscarDadosCliente(string documento, string email)
        {
            return registro("SELECT TOP 1 " + camposRegistro + "FROM pessoas p WHERE p.idCategoria LIKE '%CLI%' AND (p.dsCnpjCpf = @documento OR (@email <> '' AND p.dsEmail = @email)) ORDER BY CASE WHEN p.dsCnpjCpf = @documento THEN 0 ELSE 1 END",
                new SqlParameter("@documento", documento ?? ""), new SqlParameter("@email", email ?? ""));
        }

        /// <summary>The commercial agent (idComercial) of the client with this document or e-mail; empty when none.</summary>
        public Dictionary<string, object> BuscarDadosComercial(string documento, string email)
        {
            return registro("SELECT TOP 1 " + camposRegistro + "FROM pessoas cli JOIN pessoas p ON p.idPessoa = cli.idComercial WHERE cli.dsCnpjCpf = @documento OR (@email <> '' AND cli.dsEmail = @email) ORDER BY CASE WHEN cli.dsCnpjCpf = @documento THEN 0 ELSE 1 END",
                new SqlParameter("@documento", documento ?? ""), new SqlParameter("@email", email ?? ""));
        }

        /// <summary>The commercial agent of the client with this document or, failing that, this id.</summary>
        public Dictionary<string, object> BuscarDadosComercial(string documento, int idCliente)
        {
            return registro("SELECT TOP 1 " + camposRegistro + "FROM pessoas cli JOIN pessoas p ON p.idPessoa = cli.idComercial WHERE cli.dsCnpjCpf = @documento OR cli.idPessoa = @id ORDER BY CASE WHEN cli.dsCnpjCpf = @documento THEN 0 ELSE 1 END",
                new SqlParameter("@documento", documento ?? ""), new SqlParameter("@id", idCliente));
        }

        /// <summary>The commercial agent of the client (agency) with this id, its id also as "comercial".</summary>
        public List<Dictionary<string, string>> BuscarDadosComercial(int idAgencia)
        {
            return executaQuerySqlList("SELECT " + camposRegistro + ", p.idPessoa AS comercial FROM pessoas cli JOIN pessoas p ON p.idPessoa = cli.idComercial WHERE cli.idPessoa = @id", false,
                new SqlParameter("@id", idAgencia));
        }

        /// <summary>
        /// The agency (unit of the company) with this id: Id, Nome, Documento and flreceptivo (1 when
        /// it sells as a receptive agency, else 0).
        /// </summary>
        public List<Dictionary<string, string>> BuscarDadosAgencia(int idAgencia)
        {
            return executaQuerySqlList("SELECT u.idunidade AS Id, u.nmunidade AS Nome, u.dscnpj AS Documento, ISNULL(u.flreceptivo, 0) AS flreceptivo FROM unidades u WHERE u.idunidade = @id", false,
                new SqlParameter("@id", idAgencia));
        }

        /// <summary>The agency's id, name, document and whether repasse extras are ignored for it.</summary>
        public List<Dictionary<string, string>> buscarAgencia(int idAgencia)
        {
            return executaQuerySqlList(@"SELECT idPessoa AS idpessoa, dsRazao AS nome, dsCnpjCpf AS cpfcnpj, ISNULL(flDesconsiderarRepasseAdicionais, 0) AS flDesconsiderarRepasseAdicionais
                                         FROM pessoas WHERE idPessoa = @id", false, new SqlParameter("@id", idAgencia));
        }

        /// <summary>The supplier with this id.</summary>
        public List<Dictionary<string, dynamic>> BuscarDadosFornecedor(int idFornecedor)
        {
            return listaDinamica("SELECT " + camposRegistro + "FROM pessoas p WHERE p.idPessoa = @id AND p.idCategoria LIKE '%FOR%'", new SqlParameter("@id", idFornecedor));
        }

        /// <summary>The supplier with this document (CPF/CNPJ).</summary>
        public List<Dictionary<string, dynamic>> BuscarDadosFornecedor(string documento)
        {
            return listaDinamica("SELECT " + camposRegistro + "FROM pessoas p WHERE p.dsCnpjCpf = @documento AND p.idCategoria LIKE '%FOR%'", new SqlParameter("@documento", documento ?? ""));
        }

        /// <summary>
        /// The hotel supplier with this id as a record; when there is none, the supplier whose id the
        /// setting named padrao holds (e.g. "fornecedornaolocalizadoHotel").
        /// </summary>
        public Dictionary<string, object> BuscarFornecedorHotel(int idFornecedor, string padrao)
        {
            var fornecedor = registro("SELECT TOP 1 " + camposRegistro + "FROM pessoas p WHERE p.idPessoa = @id", new SqlParameter("@id", idFornecedor));
            if (fornecedor.Count == 0)
                fornecedor = registro("SELECT TOP 1 " + camposRegistro + "FROM parametros pr JOIN pessoas p ON CONVERT(VARCHAR(20), p.idPessoa) = pr.vlparametro WHERE pr.nmparametro = @padrao",
                    new SqlParameter("@padrao", padrao ?? ""));
            return fornecedor;
        }

        /// <summary>
        /// Hotel suppliers (category HOT) with this id or name. WhereIntegrador: when there is none,
        /// the supplier whose id the setting named padrao holds.
        /// </summary>
        public List<Dictionary<string, string>> BuscarFornecedorHotel(int idFornecedor, string nome, string padrao, bool WhereIntegrador = true)
        {
            var fornecedores = executaQuerySqlList("SELECT " + camposRegistro + "FROM pessoas p WHERE p.idCategoria LIKE '%HOT%' AND (p.idPessoa = @id OR p.dsRazao = @nome OR p.nmfantasia = @nome)",
                false, new SqlParameter("@id", idFornecedor), new SqlParameter("@nome", nome ?? ""));
            if (fornecedores.Count == 0 && WhereIntegrador)
                fornecedores = executaQuerySqlList("SELECT " + camposRegistro + "FROM parametros pr JOIN pessoas p ON CONVERT(VARCHAR(20), p.idPessoa) = pr.vlparametro WHERE pr.nmparametro = @padrao",
                    false, new SqlParameter("@padrao", padrao ?? ""));
            return fornecedores;
        }

        /// <summary>The state (idEstado) of the client's city; 0 when unknown.</summary>
        public int BuscarEstadoCliente(int idPessoa)
        {
            object estado = executaEscalar("SELECT c.IdEstado FROM pessoas p JOIN cidades c ON c.IdCidade = p.IdCidade WHERE p.idPessoa = @id", false,
                new SqlParameter("@id", idPessoa));
            return estado == null || estado == DBNull.Value ? 0 : Convert.ToInt32(estado);
        }

        /// <summary>The person's financing receivables (category FIN) still open and already due on dtVencimento.</summary>
        public List<Dictionary<string, object>> listaFinanciamentosVencidos(string idPessoa, string dtVencimento)
        {
            string sql = @"SELECT c.idconta, c.idvenda, c.idtitulo, c.idparcela, c.dtvencimento, c.vltitulo,
                                  c.vltitulo - ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS vlaberto
                           FROM contas c JOIN pessoas p ON p.idPessoa = c.idcreddev
                           WHERE c.idcreddev = @pessoa AND c.tpconta = 1 AND c.naberFech = 0 AND c.dtvencimento <= @data AND p.idCategoria LIKE '%FIN%'
                           ORDER BY c.dtvencimento";
            return executaQuerySql(sql, false, new SqlParameter("@pessoa", Convert.ToInt32(idPessoa)), new SqlParameter("@data", Convert.ToDateTime(dtVencimento)))
                .Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? null : r[c]))
                .ToList();
        }

        #endregion

        private Dictionary<string, object> registro(string sql, params SqlParameter[] parametros)
        {
            DataTable dt = executaQuerySql(sql, false, parametros);
            var resultado = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (dt.Rows.Count > 0)
                foreach (DataColumn c in dt.Columns)
                    resultado[c.ColumnName] = dt.Rows[0][c] == DBNull.Value ? null : dt.Rows[0][c];
            return resultado;
        }

        private List<Dictionary<string, dynamic>> listaDinamica(string sql, params SqlParameter[] parametros)
        {
            return executaQuerySql(sql, false, parametros).Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => (dynamic)(r[c] == DBNull.Value ? null : r[c]), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
