using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The weekly due-date calendar of a unit (table vencimentosiatas): for a year and month, the
    /// due day of each week of the month (VectoSemana1..4).
    /// </summary>
    public class cVencimentosIatas : cGeradorSql
    {
        public cVencimentosIatas() : base("vencimentosiatas") { }
        public cVencimentosIatas(SqlTransaction ttransacao) : base("vencimentosiatas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
