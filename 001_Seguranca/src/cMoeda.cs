using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// Currencies (table moedas). dsFatorConversao is the operator ("*" or "/") that turns an amount
    /// in this currency into local currency with a rate; dsFatorConversaoInverso turns local back.
    /// </summary>
    public class cMoeda : cGeradorSql
    {
        public cMoeda() : base("moedas") { }
        public cMoeda(SqlTransaction ttransacao) : base("moedas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int IdMoeda { get; set; }
        public string dsNome { get; set; }
        public string dssigla { get; set; }
        public string dsSimbolo { get; set; }
        public string dsFatorConversao { get; set; }
        public string dsFatorConversaoInverso { get; set; }

        private const string colunasMoeda = "SELECT IdMoeda AS Id, dsNome AS Nome, dssigla AS Sigla, dsSimbolo AS Simbolo, dsFatorConversao AS Operador, dsFatorConversaoInverso AS OperadorInverso FROM moedas ";

        /// <summary>The loaded row's column, or padrao when it is empty.</summary>
        public string getValorAsString(string campo, string padrao)
        {
            string valor = getValorAsString(campo);
            return string.IsNullOrEmpty(valor) ? padrao : valor;
        }

        /// <summary>An amount in this currency converted to local currency with the rate (dsFatorConversao).</summary>
        public decimal calcularCambio(decimal valor, decimal cambio)
        {
            return funcoes.calculacambio(string.IsNullOrEmpty(dsFatorConversao) ? "*" : dsFatorConversao, valor, cambio, 2);
        }

        /// <summary>A local amount converted to this currency with the rate (dsFatorConversaoInverso).</summary>
        public decimal calcularCambioInverso(decimal valor, decimal cambio)
        {
            return funcoes.calculacambio(string.IsNullOrEmpty(dsFatorConversaoInverso) ? "/" : dsFatorConversaoInverso, valor, cambio, 2);
        }

        /// <summary>The currency with this id: Id, Nome, Sigla, Simbolo, Operador, OperadorInverso (keys in any case).</summary>
        public List<Dictionary<string, string>> BuscarMoedaPorId(int idMoeda)
        {
            return lista(colunasMoeda + "WHERE IdMoeda = @id", false, new SqlParameter("@id", idMoeda));
        }

        /// <summary>The currency with this id as one record (empty when there is none).</summary>
        public Dictionary<string, object> BuscarMoedaPorId(int idMoeda, bool fechaConexao)
        {
            return registro(colunasMoeda + "WHERE IdMoeda = @id", fechaConexao, new SqlParameter("@id", idMoeda));
        }

        /// <summary>The currency with this code (sigla) as one record.</summary>
        public Dictionary<string, object> BuscarMoedaPorTipo(string sigla, bool fechaConexao)
        {
            return registro(colunasMoeda + "WHERE dssigla = @sigla", fechaConexao, new SqlParameter("@sigla", sigla ?? ""));
        }

        /// <summary>The currency with this code, or else with this name, as one record.</summary>
        public Dictionary<string, object> BuscarMoedaPorTipo(string nome, string sigla, bool fechaConexao)
        {
            return registro(colunasMoeda + "WHERE dssigla = @sigla OR dsNome = @nome ORDER BY CASE WHEN dssigla = @sigla THEN 0 ELSE 1 END",
                fechaConexao, new SqlParameter("@sigla", sigla ?? ""), new SqlParameter("@nome", nome ?? ""));
        }

        /// <summary>The currencies with this code, or else with this name (code matches first).</summary>
        public List<Dictionary<string, string>> BuscarMoeda(string nome, string sigla, bool fechaConexao = false)
        {
            return lista(colunasMoeda + "WHERE dssigla = @sigla OR dsNome = @nome ORDER BY CASE WHEN dssigla = @sigla THEN 0 ELSE 1 END",
                fechaConexao, new SqlParameter("@sigla", sigla ?? ""), new SqlParameter("@nome", nome ?? ""));
        }

        private List<Dictionary<string, string>> lista(string sql, bool fechaConexao, params SqlParameter[] parametros)
        {
            return executaQuerySql(sql, fechaConexao, parametros).Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => Convert.ToString(r[c]), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        private Dictionary<string, object> registro(string sql, bool fechaConexao, params SqlParameter[] parametros)
        {
            DataTable dt = executaQuerySql(sql, fechaConexao, parametros);
            var resultado = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (dt.Rows.Count > 0)
                foreach (DataColumn c in dt.Columns)
                    resultado[c.ColumnName] = dt.Rows[0][c] == DBNull.Value ? null : dt.Rows[0][c];
            return resultado;
        }
    }
}
