using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Seguranca
{
    /// <summary>The system's users (table usuarios).</summary>
    public class cUsuario : cGeradorSql
    {
        public cUsuario() : base("usuarios") { }
        public cUsuario(SqlTransaction ttransacao) : base("usuarios")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idusuario { get; set; }
        public string nmusuario { get; set; }
        public int idpessoa { get; set; }
        public int idunidade { get; set; }

        /// <summary>The user's own data and the name of the user's unit.</summary>
        public List<Dictionary<string, string>> ListaDadosDoUsuario(string idusuario)
        {
            string sql = @"SELECT u.idusuario, u.nmusuario, u.idpessoa, u.idunidade, un.nmunidade
                           FROM usuarios u LEFT JOIN unidades un ON un.idunidade = u.idunidade
                           WHERE u.idusuario = @idusuario";
            return executaQuerySqlList(sql, true, new SqlParameter("@idusuario", idusuario));
        }

        /// <summary>The id of the active user with this login and password, or 0.</summary>
        public int ValidaLogin(string nmusuario, string senha)
        {
            string sql = "SELECT idusuario FROM usuarios WHERE nmusuario = @nmusuario AND dssenha = @dssenha AND flativo = 1";
            object id = executaEscalar(sql, true, new SqlParameter("@nmusuario", nmusuario ?? ""), new SqlParameter("@dssenha", HashSenha(senha)));
            return id == null ? 0 : System.Convert.ToInt32(id);
        }

        /// <summary>How dssenha keeps a password: its SHA-256 in lowercase hex.</summary>
        public static string HashSenha(string senha)
        {
            using (SHA256 sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(senha ?? "")).Select(b => b.ToString("x2")));
        }

        /// <summary>The e-mail (DSEMAIL) and categories (IDCATEGORIA) of the person with this id; empty when none.</summary>
        public Dictionary<string, dynamic> BuscaEmailEmissor(int idPessoa)
        {
            return registro("SELECT p.idPessoa AS IDPESSOA, p.dsEmail AS DSEMAIL, p.idCategoria AS IDCATEGORIA FROM pessoas p WHERE p.idPessoa = @id",
                new SqlParameter("@id", idPessoa));
        }

        /// <summary>
        /// The issuer (a user) whose person has this id, as the imports read it (like the
        /// "emissornaolocalizado" row of table Integrador): pessoa (the person), id (the user),
        /// unidade, nome, email, categoria; empty when none.
        /// </summary>
        public Dictionary<string, object> BuscarDadosEmissor(int idPessoa)
        {
            return registro(camposEmissorImportacao + "WHERE p.idPessoa = @id", new SqlParameter("@id", idPessoa));
        }

        /// <summary>The issuer whose person has this e-mail, as BuscarDadosEmissor(int) gives it; operadora 1: active users only.</summary>
        public Dictionary<string, object> BuscarDadosEmissor(string email, int operadora)
        {
            return registro(camposEmissorImportacao + "WHERE p.dsEmail = @email AND (@operadora <> 1 OR u.flativo = 1)",
                new SqlParameter("@email", email ?? ""), new SqlParameter("@operadora", operadora));
        }

        /// <summary>The issuer whose person has this e-mail or, failing that, this document (CPF); empty when none.</summary>
        public Dictionary<string, object> PegarDadosEmissor(string email, string documento)
        {
            return registro(camposEmissor + "WHERE (@email <> '' AND p.dsEmail = @email) OR (@documento <> '' AND p.dsCnpjCpf = @documento) ORDER BY CASE WHEN p.dsEmail = @email THEN 0 ELSE 1 END",
                new SqlParameter("@email", email ?? ""), new SqlParameter("@documento", documento ?? ""));
        }

        private const string camposEmissor = @"SELECT TOP 1 p.idPessoa AS Id, u.idusuario AS IdUsuario, p.dsRazao AS Nome, p.dsEmail AS Email,
                                                      ISNULL(u.idunidade, p.idunidade) AS Unidade, p.idCategoria AS Categoria
                                               FROM usuarios u JOIN pessoas p ON p.idPessoa = u.idpessoa ";

        private const string camposEmissorImportacao = @"SELECT TOP 1 p.idPessoa AS pessoa, u.idusuario AS id, ISNULL(u.idunidade, p.idunidade) AS unidade,
                                                                 p.dsRazao AS nome, p.dsEmail AS email, p.idCategoria AS categoria
                                                          FROM usuarios u JOIN pessoas p ON p.idPessoa = u.idpessoa ";

        private Dictionary<string, object> registro(string sql, params SqlParameter[] parametros)
        {
            System.Data.DataTable dt = executaQuerySql(sql, true, parametros);
            var resultado = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);
            if (dt.Rows.Count > 0)
                foreach (System.Data.DataColumn c in dt.Columns)
                    resultado[c.ColumnName] = dt.Rows[0][c] == System.DBNull.Value ? null : dt.Rows[0][c];
            return resultado;
        }
    }
}
