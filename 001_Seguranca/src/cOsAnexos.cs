using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Files attached to a service order's movement (table osanexos).</summary>
    public class cOsAnexos : cGeradorSql
    {
        public cOsAnexos() : base("osanexos") { }
        public cOsAnexos(SqlTransaction ttransacao) : base("osanexos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
