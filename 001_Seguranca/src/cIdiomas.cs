using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The languages of the tours (table Idiomas: idIdioma, dsNome).</summary>
    public class cIdiomas : cGeradorSql
    {
        public cIdiomas() : base("Idiomas") { }
        public cIdiomas(SqlTransaction ttransacao) : base("Idiomas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
