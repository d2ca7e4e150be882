using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Refunds of receptive sales (table reembolsosreceptivos), with the account they settle and the sale type they refund.</summary>
    public class cReembolsoReceptivo : cGeradorSql
    {
        public cReembolsoReceptivo() : base("reembolsosreceptivos") { }
        public cReembolsoReceptivo(SqlTransaction ttransacao) : base("reembolsosreceptivos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
