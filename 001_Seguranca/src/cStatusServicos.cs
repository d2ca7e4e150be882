using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The statuses of a sale's services (table statusservicos): a name and the internal flag
    /// (flinterno) the code acts on, e.g. "CONFIRMADO" or "REMARCACAO".
    /// </summary>
    public class cStatusServicos : cGeradorSql
    {
        public cStatusServicos() : base("statusservicos") { }
        public cStatusServicos(SqlTransaction ttransacao) : base("statusservicos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idstatusservico { get; set; }
        public string dsNome { get; set; }
        public string flinterno { get; set; }

        /// <summary>Every service status (idstatusservico, dsNome, flinterno) by name.</summary>
        public List<Dictionary<string, string>> ListaStatusServico()
        {
            return executaQuerySqlList("SELECT idstatusservico, dsNome, flinterno FROM statusservicos ORDER BY dsNome", true);
        }
    }
}
