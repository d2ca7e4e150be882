using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Seguranca
{
    /// <summary>
    /// Base of the data classes: builds and runs the SQL of one table against SQL Server.
    /// The connection opens on first use; a transaction begins on the first write (or when
    /// another class asks for <see cref="trasacao"/> to join it) and is finished by
    /// fechaTransacao (commit), cancelaTransacao (rollback) or fechaConexao (commit and close).
    /// Generated statements take their values as parameters; SQL that callers pass is run as is.
    /// </summary>
    public class cGeradorSql : IDisposable
    {
        public const string ConexaoPadrao = "Seguranca";

        private readonly string tabela;
        private readonly string nomeConexao;
        private SqlConnection _conexao;
        private SqlTransaction _trasacao;
        private readonly List<KeyValuePair<string, object>> campos = new List<KeyValuePair<string, object>>();
        private readonly List<Tuple<string, object, string, string, string, string>> wheres = new List<Tuple<string, object, string, string, string, string>>();
        private DataRow registro;
        /// <summary>True from AllClean until CarregarObj loads a row.</summary>
        private bool limpo;
        private static readonly Dictionary<string, HashSet<string>> colunasDaTabela = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Key of the last row inserted (its identity).</summary>
        public int chave { get; set; }

        /// <summary>True when the last Carregar/CarregarObj found a row.</summary>
        public bool temregistro { get; set; }

        public cGeradorSql(string tabela) : this(tabela, null, "") { }

        /// <summary>conexaoBancodedados: a connection-string name of the configuration (empty: the default one).</summary>
        public cGeradorSql(string tabela, SqlTransaction ttransacao, string conexaoBancodedados)
        {
            this.tabela = tabela;
            nomeConexao = string.IsNullOrEmpty(conexaoBancodedados) ? ConexaoPadrao : conexaoBancodedados;
            if (ttransacao != null)
            {
                _trasacao = ttransacao;
                _conexao = ttransacao.Connection;
            }
        }

        #region Conexão e transação

        public SqlConnection conexao
        {
            get
            {
                if (_conexao == null)
                    _conexao = new SqlConnection(ConfigurationManager.ConnectionStrings[nomeConexao].ConnectionString);
                if (_conexao.State != ConnectionState.Open)
                    _conexao.Open();
                return _conexao;
            }
            set { _conexao = value; }
        }

        /// <summary>The open transaction; begins one when there is none.</summary>
        public SqlTransaction trasacao
        {
            get
            {
                if (_trasacao == null || _trasacao.Connection == null)
                    _trasacao = conexao.BeginTransaction();
                return _trasacao;
            }
            set { _trasacao = value; }
        }

        private bool transacaoAberta
        {
            get { return _trasacao != null && _trasacao.Connection != null; }
        }

        private SqlCommand comando(string sql, bool escrita)
        {
            SqlCommand cmd = new SqlCommand(sql, conexao);
            cmd.CommandTimeout = 120;
            if (escrita || transacaoAberta)
                cmd.Transaction = trasacao;
            return cmd;
        }

        /// <summary>Commits the open transaction and closes the connection.</summary>
        public void fechaTransacao()
        {
            if (transacaoAberta)
                _trasacao.Commit();
            fechaConexao();
        }

        /// <summary>Rolls the open transaction back and closes the connection.</summary>
        public void cancelaTransacao()
        {
            if (transacaoAberta)
                _trasacao.Rollback();
            fechaConexao();
        }

        /// <summary>Commits what is pending and closes the connection.</summary>
        public void fechaConexao()
        {
            if (transacaoAberta)
                _trasacao.Commit();
            _trasacao = null;
            if (_conexao != null)
                _conexao.Close();
        }

        public void Dispose()
        {
            if (transacaoAberta)
                _trasacao.Rollback();
            _trasacao = null;
            if (_conexao != null)
                _conexao.Close();
        }

        #endregion

        #region Campos e filtros

        public void addCampo(string campo, object valor)
        {
            addCampo(campo, valor, true);
        }

        /// <summary>A column's value to write; an unset date (DateTime.MinValue) is written as null, as the object's properties are.</summary>
        public void addCampo(string campo, object valor, bool substitui)
        {
            campos.RemoveAll(c => string.Equals(c.Key, campo, StringComparison.OrdinalIgnoreCase));
            campos.Add(new KeyValuePair<string, object>(campo, valor is DateTime && (DateTime)valor == DateTime.MinValue ? null : valor));
        }

        /// <summary>
        /// Adds a condition "campo operador valor" joined by conector, with optional parentheses
        /// around it. operador IN takes a comma-separated list; a null value with "=" becomes IS NULL.
        /// </summary>
        public void addWhere(string campo, object valor, string operador = "=", string conector = "AND", string abreParenteses = "", string fechaParenteses = "")
        {
            wheres.Add(Tuple.Create(campo, valor, operador, conector, abreParenteses, fechaParenteses));
        }

        public void camposClean()
        {
            campos.Clear();
        }

        public void WhereClean()
        {
            wheres.Clear();
        }

        /// <summary>Forgets the values of the loaded row (getValor); the object's properties keep theirs.</summary>
        public void valoresClean()
        {
            registro = null;
            temregistro = false;
        }

        /// <summary>
        /// Clears the object: its properties go back to their defaults, so that no value carries over
        /// into the next row, and the fields, the filters and the loaded row are cleared. Until a
        /// CarregarObj loads a row, UpdateObj writes only the properties set since. temregistro still
        /// tells whether the last load found a row.
        /// </summary>
        public void AllClean()
        {
            camposClean();
            WhereClean();
            registro = null;
            foreach (PropertyInfo p in propriedades())
                p.SetValue(this, padrao(p));
            limpo = true;
        }

        private string montaWhere(SqlCommand cmd)
        {
            if (wheres.Count == 0)
                return "";
            var sb = new System.Text.StringBuilder(" WHERE ");
            for (int i = 0; i < wheres.Count; i++)
            {
                var w = wheres[i];
                if (i > 0)
                    sb.Append(' ').Append(w.Item4).Append(' ');
                sb.Append(w.Item5);
                string operador = w.Item3.Trim();
                object valor = valorParametro(w.Item2);
                if (operador.Equals("IN", StringComparison.OrdinalIgnoreCase) || operador.Equals("NOT IN", StringComparison.OrdinalIgnoreCase))
                {
                    var nomes = new List<string>();
                    foreach (string item in Convert.ToString(w.Item2).Split(','))
                    {
                        string nome = "@w" + i + "_" + nomes.Count;
                        cmd.Parameters.AddWithValue(nome, item.Trim());
                        nomes.Add(nome);
                    }
                    sb.AppendFormat("{0} {1} ({2})", w.Item1, operador, string.Join(", ", nomes));
                }
                else if (valor == DBNull.Value && operador == "=")
                    sb.AppendFormat("{0} IS NULL", w.Item1);
                else if (valor == DBNull.Value && operador == "<>")
                    sb.AppendFormat("{0} IS NOT NULL", w.Item1);
                else
                {
                    sb.AppendFormat("{0} {1} @w{2}", w.Item1, operador, i);
                    cmd.Parameters.AddWithValue("@w" + i, valor);
                }
                sb.Append(w.Item6);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The value as a parameter takes it: null and an unset date (DateTime.MinValue, as the
        /// object's properties give it too) as DBNull, an enum as its number, a char as
        /// text, and a value of another convertible type (a JSON value read from an answer) as the
        /// plain value it holds.
        /// </summary>
        private static object valorParametro(object valor)
        {
            if (valor == null || (valor is DateTime && (DateTime)valor == DateTime.MinValue))
                return DBNull.Value;
            if (valor is Enum)
                return Convert.ToInt32(valor);
            if (valor is char)
                return valor.ToString();
            IConvertible convertivel = valor as IConvertible;
            if (convertivel != null && valor.GetType().Namespace != "System")
                return convertivel.GetTypeCode() == TypeCode.Empty ? DBNull.Value : Convert.ChangeType(valor, convertivel.GetTypeCode());
            return valor;
        }

        #endregion

        #region Leitura

        /// <summary>Loads the first row that the filters select; temregistro tells whether there was one.</summary>
        public void Carregar()
        {
            DataTable dt = getTodosRegistros(false);
            registro = dt.Rows.Count > 0 ? dt.Rows[0] : null;
            temregistro = registro != null;
        }

        /// <summary>Carregar, then copies the row's columns into the properties of the same name.</summary>
        public void CarregarObj()
        {
            Carregar();
            if (!temregistro)
                return;
            limpo = false;
            foreach (PropertyInfo p in propriedades())
            {
                if (!registro.Table.Columns.Contains(p.Name) || registro[p.Name] == DBNull.Value)
                    continue;
                Type tipo = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                p.SetValue(this, tipo.IsEnum ? Enum.ToObject(tipo, registro[p.Name]) : Convert.ChangeType(registro[p.Name], tipo));
            }
        }

        /// <summary>Every row of the table that the filters select.</summary>
        public DataTable getTodosRegistros(bool fechaConexao)
        {
            SqlCommand cmd = comando("", false);
            cmd.CommandText = "SELECT * FROM " + tabela + montaWhere(cmd);
            return preenche(cmd, fechaConexao);
        }

        /// <summary>A column of the loaded row; DBNull when no row is loaded.</summary>
        public object getValor(string campo)
        {
            if (registro == null)
                return DBNull.Value;
            return registro[campo];
        }

        public string getValorAsString(string campo)
        {
            return Convert.ToString(getValor(campo));
        }

        public int getValorAsInt(string campo)
        {
            object valor = getValor(campo);
            return valor == DBNull.Value ? 0 : Convert.ToInt32(valor);
        }

        public decimal getValorAsDecimal(string campo)
        {
            object valor = getValor(campo);
            return valor == DBNull.Value ? 0 : Convert.ToDecimal(valor);
        }

        /// <summary>True for 1, "1", "S" or "true" (any case).</summary>
        public bool getValorAsBool(string campo)
        {
            string valor = getValorAsString(campo).Trim();
            return valor == "1" || valor.Equals("S", StringComparison.OrdinalIgnoreCase) || valor.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public DataTable executaQuerySql(string sql, bool fechaConexao = false, params SqlParameter[] parametros)
        {
            SqlCommand cmd = comando(sql, false);
            cmd.Parameters.AddRange(parametros);
            return preenche(cmd, fechaConexao);
        }

        /// <summary>Each row as column name → value text.</summary>
        public List<Dictionary<string, string>> executaQuerySqlList(string sql, bool fechaConexao = false, params SqlParameter[] parametros)
        {
            return executaQuerySql(sql, fechaConexao, parametros).Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => Convert.ToString(r[c])))
                .ToList();
        }

        /// <summary>Each row as column name → value (null for SQL NULL when nuloComoDBNull is false).</summary>
        public List<Dictionary<string, dynamic>> executaQuerySqlListDynamic(string sql, bool fechaConexao = false, bool nuloComoDBNull = false, params SqlParameter[] parametros)
        {
            return executaQuerySql(sql, fechaConexao, parametros).Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => (dynamic)(r[c] == DBNull.Value && !nuloComoDBNull ? null : r[c])))
                .ToList();
        }

        public List<Dictionary<string, object>> executaQuerySqlListObj(string sql, bool fechaConexao = false, params SqlParameter[] parametros)
        {
            return executaQuerySqlListDynamic(sql, fechaConexao, false, parametros).Select(d => d.ToDictionary(k => k.Key, k => (object)k.Value)).ToList();
        }

        public object executaEscalar(string sql, bool fechaConexao = false, params SqlParameter[] parametros)
        {
            SqlCommand cmd = comando(sql, false);
            cmd.Parameters.AddRange(parametros);
            try
            {
                return cmd.ExecuteScalar();
            }
            finally
            {
                if (fechaConexao)
                    this.fechaConexao();
            }
        }

        public int executaNaoQuery(string sql, bool fechaConexao = false)
        {
            SqlCommand cmd = comando(sql, true);
            try
            {
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                if (fechaConexao)
                    this.fechaConexao();
            }
        }

        private DataTable preenche(SqlCommand cmd, bool fechaConexao)
        {
            DataTable dt = new DataTable();
            try
            {
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    da.Fill(dt);
            }
            finally
            {
                if (fechaConexao)
                    this.fechaConexao();
            }
            return dt;
        }

        #endregion

        #region Escrita

        /// <summary>Inserts the fields given by addCampo; chave receives the new identity.</summary>
        public void Insert(int idUsuario = 0)
        {
            insere(campos);
        }

        /// <summary>Insert for callers that hand the user id over as an object.</summary>
        public void Insert(object idUsuario)
        {
            Insert(Convert.ToInt32(idUsuario));
        }

        /// <summary>Updates the rows that the filters select with the fields given by addCampo.</summary>
        public void Update(int idUsuario = 0)
        {
            SqlCommand cmd = comando("", true);
            var sets = campos.Select((c, i) => c.Key + " = @c" + i).ToList();
            for (int i = 0; i < campos.Count; i++)
                cmd.Parameters.AddWithValue("@c" + i, valorParametro(campos[i].Value));
            cmd.CommandText = "UPDATE " + tabela + " SET " + string.Join(", ", sets) + montaWhere(cmd);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Deletes the rows that the filters select.</summary>
        public void Delete(int idUsuario = 0)
        {
            SqlCommand cmd = comando("", true);
            cmd.CommandText = "DELETE FROM " + tabela + montaWhere(cmd);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts the object's properties that are columns of the table: the [Atributo(IsPk)]
        /// key is left to the identity and receives it, an [Atributo(IsFk)] property at 0 is left out.
        /// returnId: the new key goes to chave (it always does).
        /// </summary>
        public void InsertObj(int idUsuario = 0, bool returnId = false)
        {
            var valores = valoresObj(false);
            insere(valores);
            PropertyInfo pk = propriedades().FirstOrDefault(p => atributo(p).IsPk);
            if (pk != null)
                pk.SetValue(this, Convert.ChangeType(chave, Nullable.GetUnderlyingType(pk.PropertyType) ?? pk.PropertyType));
        }

        /// <summary>
        /// Updates the table's columns from the object's properties: the row is the one of the
        /// [Atributo(IsPk)] key, or those that the filters select where the class has no key or
        /// its key is not set (0) and there are filters. After AllClean, only the properties set since.
        /// </summary>
        public void UpdateObj(int idUsuario = 0, bool somenteObj = false)
        {
            SqlCommand cmd = comando("", true);
            var valores = valoresObj(true);
            cmd.CommandText = "UPDATE " + tabela + " SET " + string.Join(", ", valores.Select((c, i) => c.Key + " = @c" + i));
            for (int i = 0; i < valores.Count; i++)
                cmd.Parameters.AddWithValue("@c" + i, valores[i].Value);
            PropertyInfo pk = propriedades().FirstOrDefault(p => atributo(p).IsPk);
            if (pk != null && (wheres.Count == 0 || Convert.ToInt64(pk.GetValue(this)) != 0))
            {
                cmd.CommandText += " WHERE " + pk.Name + " = @pk";
                cmd.Parameters.AddWithValue("@pk", pk.GetValue(this));
            }
            else
                cmd.CommandText += montaWhere(cmd);
            cmd.ExecuteNonQuery();
        }

        private void insere(List<KeyValuePair<string, object>> valores)
        {
            SqlCommand cmd = comando("", true);
            for (int i = 0; i < valores.Count; i++)
                cmd.Parameters.AddWithValue("@c" + i, valorParametro(valores[i].Value));
            cmd.CommandText = "INSERT INTO " + tabela + " (" + string.Join(", ", valores.Select(v => v.Key)) + ") VALUES ("
                + string.Join(", ", valores.Select((v, i) => "@c" + i)) + "); SELECT SCOPE_IDENTITY()";
            object id = cmd.ExecuteScalar();
            chave = id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
        }

        private List<KeyValuePair<string, object>> valoresObj(bool update)
        {
            HashSet<string> colunasTabela = colunas();
            var valores = new List<KeyValuePair<string, object>>();
            foreach (PropertyInfo p in propriedades())
            {
                AtributoAttribute a = atributo(p);
                object valor = p.GetValue(this);
                if (!colunasTabela.Contains(p.Name) || a.IsPk || (update && limpo && Equals(valor, padrao(p))))
                    continue;
                if (a.IsFk && (valor == null || Convert.ToInt64(valor) == 0))
                {
                    if (update)
                        valores.Add(new KeyValuePair<string, object>(p.Name, DBNull.Value));
                    continue;
                }
                if (valor is DateTime && (DateTime)valor == DateTime.MinValue)
                    valor = null;
                valores.Add(new KeyValuePair<string, object>(p.Name, valorParametro(valor)));
            }
            return valores;
        }

        private HashSet<string> colunas()
        {
            lock (colunasDaTabela)
            {
                HashSet<string> nomes;
                if (!colunasDaTabela.TryGetValue(tabela, out nomes))
                {
                    DataTable dt = preenche(comando("SELECT TOP 0 * FROM " + tabela, false), false);
                    nomes = new HashSet<string>(dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName), StringComparer.OrdinalIgnoreCase);
                    colunasDaTabela[tabela] = nomes;
                }
                return nomes;
            }
        }

        private IEnumerable<PropertyInfo> propriedades()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.DeclaringType != typeof(cGeradorSql) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p =>
                {
                    Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
                });
        }

        private static object padrao(PropertyInfo p)
        {
            return p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null;
        }

        private static AtributoAttribute atributo(PropertyInfo p)
        {
            return p.GetCustomAttribute<AtributoAttribute>() ?? new AtributoAttribute();
        }

        #endregion
    }
}
