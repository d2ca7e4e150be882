using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The company's units (table unidades).</summary>
    public class cUnidade : cGeradorSql
    {
        public cUnidade() : base("unidades") { }
        public cUnidade(SqlTransaction ttransacao) : base("unidades")
        {
            // With a transaction, the object works on that transaction's connection, so its reads
            // and writes join it. A null transaction leaves the object on its own connection.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idunidade { get; set; }
        public string nmunidade { get; set; }

        /// <summary>The unit's registration data.</summary>
        public List<Dictionary<string, string>> ListaDadosEmpresa(int idunidade)
        {
            string sql = @"SELECT idunidade, nmunidade, dsrazao, dscnpj, dsendereco, dscidade, dsuf, dstelefone, dsemail
                           FROM unidades WHERE idunidade = @idunidade";
            // idunidade is the primary key, so the list holds at most one entry.
            return executaQuerySqlList(sql, true, new SqlParameter("@idunidade", idunidade));
        }
    }
}
