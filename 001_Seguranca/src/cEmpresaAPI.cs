using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Companies that use the API (table EmpresaAPI), by CNPJ, with their addresses.</summary>
    public class cEmpresaAPI : cGeradorSql
    {
        public cEmpresaAPI() : base("EmpresaAPI") { }
        public cEmpresaAPI(string conexaoBancodedados) : base("EmpresaAPI", null, conexaoBancodedados) { }
        /// <summary>
        /// Reusing the transaction's connection makes the queries part of it. A null transaction
        /// keeps the base connection.
        /// </summary>
        public cEmpresaAPI(SqlTransaction ttransacao) : base("EmpresaAPI")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idempresa { get; set; }
        public string Nome { get; set; }
        public string cnpj { get; set; }
        public string IpExterno { get; set; }
        public string IpInterno { get; set; }
        public bool ativo { get; set; }

        /// <summary>The active companies.</summary>
        public List<Dictionary<string, object>> BuscarListaEmpresa()
        {
            // Lists only rows with ativo = 1, ordered by name.
            return executaQuerySqlListObj("SELECT idempresa, Nome, cnpj, IpExterno, IpInterno FROM EmpresaAPI WHERE ativo = 1 ORDER BY Nome", true);
        }
    }
}
