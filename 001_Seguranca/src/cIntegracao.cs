using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Imported bookings waiting for or linked to a sale (table integracao).</summary>
    public class cIntegracao : cGeradorSql
    {
        public cIntegracao() : base("integracao") { }
        public cIntegracao(SqlTransaction ttransacao) : base("integracao")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
