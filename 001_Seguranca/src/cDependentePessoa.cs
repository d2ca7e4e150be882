using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The dependents of a person, such as the agents of a client agency (table dependentepessoa).</summary>
    public class cDependentePessoa : cGeradorSql
    {
        public cDependentePessoa() : base("dependentepessoa") { }
        /// <summary>
        /// With a null transaction, the object keeps the base constructor's connection.
        /// </summary>
        public cDependentePessoa(SqlTransaction ttransacao) : base("dependentepessoa")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>The agents with this CPF (digits compared, punctuation ignored).</summary>
        public List<Dictionary<string, object>> buscaAgentePorCPF(string cpf)
        {
            // Both sides keep digits only: the query strips dots, dashes and slashes from dscpf,
            // so a formatted and an unformatted CPF match the same row.
            string digitos = new string((cpf ?? "").Where(char.IsDigit).ToArray());
            string sql = @"SELECT iddependente, idpessoa, dsnome, dscpf, dsemail FROM dependentepessoa
                           WHERE REPLACE(REPLACE(REPLACE(dscpf, '.', ''), '-', ''), '/', '') = @cpf";
            var linhas = new List<Dictionary<string, object>>();
            foreach (System.Data.DataRow r in executaQuerySql(sql, true, new SqlParameter("@cpf", digitos)).Rows)
            {
                var linha = new Dictionary<string, object>();
                foreach (System.Data.DataColumn c in r.Table.Columns)
                    linha[c.ColumnName] = r[c] == System.DBNull.Value ? null : r[c];
                linhas.Add(linha);
            }
            return linhas;
        }
    }
}
