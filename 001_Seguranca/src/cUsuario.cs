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
    }
}
