using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Title types of the accounts payable and receivable (table tipotitulo).</summary>
    public class cTipoTitulo : cGeradorSql
    {
        public cTipoTitulo() : base("tipotitulo") { }
        public cTipoTitulo(SqlTransaction ttransacao) : base("tipotitulo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
