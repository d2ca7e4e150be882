using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Room occupancies (single, double, ...) of the hotel tariffs (table OcupacaoQuartos).</summary>
    public class cOcupacaoQuartos : cGeradorSql
    {
        public cOcupacaoQuartos() : base("OcupacaoQuartos") { }
        public cOcupacaoQuartos(SqlTransaction ttransacao) : base("OcupacaoQuartos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
