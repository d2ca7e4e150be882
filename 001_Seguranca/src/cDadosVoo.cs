using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The flights (legs) of a sale's air item (table dadosvoo).</summary>
    public class cDadosVoo : cGeradorSql
    {
        public cDadosVoo() : base("dadosvoo") { }
        public cDadosVoo(SqlTransaction ttransacao) : base("dadosvoo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
