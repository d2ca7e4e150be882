using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// What an integrator's code stands for in the back office (table Integrador): the key
    /// (dsChave) an integrator sends, the back office's id (onasys) and the person, unit, provider
    /// name and services that go with it. A row with servicopadrao set is the default for that
    /// kind of service ("Fornecedor", "Aereo", "Hotel", ...).
    /// </summary>
    public class cIntegrador : cGeradorSql
    {
        public cIntegrador() : base("Integrador") { }
        public cIntegrador(SqlTransaction ttransacao) : base("Integrador")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>A default service of an integration, as BuscarCodigoPadrao gives it.</summary>
        public class Integrador
        {
            public int idIntegrador { get; set; }
            public string dsChave { get; set; }
            public int onasys { get; set; }
            public int Agrupamento { get; set; }
            /// <summary>The markup (percent) applied to the service's fares.</summary>
            public int Markup { get; set; }
        }

        private static List<Dictionary<string, object>> Linhas(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>()
                .Select(r => dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? null : r[c]))
                .ToList();
        }

        /// <summary>
        /// The active rows of a key, every column and onasys also as "id" (the user, where the key
        /// stands for an issuer), oldest first; empty when there is none.
        /// </summary>
        public List<Dictionary<string, object>> BuscarDadosDoIntegrador(string codigo, bool fechaConexao = false)
        {
            var linhas = Linhas(executaQuerySql("SELECT * FROM Integrador WHERE dsChave = @chave AND flativo = 1 ORDER BY idIntegrador",
                fechaConexao, new SqlParameter("@chave", codigo ?? "")));
            foreach (var linha in linhas)
                linha["id"] = linha["onasys"];
            return linhas;
        }

        /// <summary>
        /// The active rows of a key as text, onasys also as "briverix" (the operator or account, where
        /// the key is a payment method or card brand); log writes a key that has no row to the error log.
        /// </summary>
        public List<Dictionary<string, string>> BuscarDadosIntegrador(string chave, bool fechaConexao = false, bool log = false)
        {
            var linhas = executaQuerySqlList("SELECT *, onasys AS briverix FROM Integrador WHERE dsChave = @chave AND flativo = 1 ORDER BY idIntegrador",
                fechaConexao, new SqlParameter("@chave", chave ?? ""));
            if (log && linhas.Count == 0)
                funcoes.GravarErro("Integrador não localizado: " + chave);
            return linhas;
        }

        /// <summary>
        /// The operator ("Id") and payment grouping ("Agrupamento") of the first active row whose
        /// key is one of a list of quoted values ("'A','B'", quotes inside doubled, as for a SQL
        /// IN); empty when none is.
        /// </summary>
        public Dictionary<string, object> BuscarDadosIntegradorIN(string valores)
        {
            var chaves = new List<string>();
            string texto = valores ?? "";
            int i = 0;
            while (i < texto.Length)
            {
                if (texto[i] != '\'') { i++; continue; }
                var atual = new System.Text.StringBuilder();
                i++;
                while (i < texto.Length)
                {
                    if (texto[i] == '\'' && i + 1 < texto.Length && texto[i + 1] == '\'') { atual.Append('\''); i += 2; }
                    else if (texto[i] == '\'') { i++; break; }
                    else atual.Append(texto[i++]);
                }
                chaves.Add(atual.ToString());
            }
            if (chaves.Count == 0)
                return new Dictionary<string, object>();
            var parametros = chaves.Select((c, n) => new SqlParameter("@c" + n, c)).ToArray();
            var linhas = Linhas(executaQuerySql("SELECT onasys AS Id, agrupamento AS Agrupamento FROM Integrador WHERE flativo = 1 AND dsChave IN ("
                + string.Join(", ", parametros.Select(p => p.ParameterName)) + ") ORDER BY idIntegrador", false, parametros));
            if (linhas.Count == 0)
                return new Dictionary<string, object>();
            var linha = linhas[0];
            return new Dictionary<string, object> { { "Id", Convert.ToInt32(linha["Id"]) }, { "Agrupamento", Convert.ToInt32(linha["Agrupamento"] ?? 0) } };
        }

        /// <summary>The active default rows, every column, by the kind of service they are the default for.</summary>
        public Dictionary<string, Dictionary<string, object>> BuscarServicoPadrao(bool fechaConexao = false)
        {
            var padroes = new Dictionary<string, Dictionary<string, object>>();
            foreach (var linha in Linhas(executaQuerySql("SELECT * FROM Integrador WHERE servicopadrao IS NOT NULL AND flativo = 1 ORDER BY idIntegrador", fechaConexao)))
            {
                string servico = Convert.ToString(linha["servicopadrao"]);
                if (!padroes.ContainsKey(servico))
                    padroes.Add(servico, linha);
            }
            return padroes;
        }

        /// <summary>The active default rows as Integrador, by the kind of service they are the default for.</summary>
        public Dictionary<string, Integrador> BuscarCodigoPadrao(bool fechaConexao = false)
        {
            return BuscarServicoPadrao(fechaConexao).ToDictionary(p => p.Key, p => new Integrador
            {
                idIntegrador = Convert.ToInt32(p.Value["idIntegrador"]),
                dsChave = Convert.ToString(p.Value["dsChave"]),
                onasys = Convert.ToInt32(p.Value["onasys"]),
                Agrupamento = Convert.ToInt32(p.Value["agrupamento"] ?? 0),
                Markup = Convert.ToInt32(p.Value["markup"] ?? 0)
            });
        }
    }
}
