using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The kinds of tourism of a sale (table TipoTurismo: idTipoTurismo, dsNome).</summary>
    public class cTipoTurismo : cGeradorSql
    {
        public cTipoTurismo() : base("TipoTurismo") { }
        public cTipoTurismo(SqlTransaction ttransacao) : base("TipoTurismo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
