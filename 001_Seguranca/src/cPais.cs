using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Maps table paises: the countries of the back office's city records.
    /// </summary>
    public class cPais : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idpais { get; set; }

        public string dspais { get; set; }

        public cPais() : base("paises") { }

        public cPais(SqlTransaction ttransacao) : base("paises")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
