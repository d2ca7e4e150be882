using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Maps table estados: the states of the back office's city records, each in a country.
    /// </summary>
    public class cEstado : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idestado { get; set; }

        public string dsestado { get; set; }

        [Atributo(IsFk = true)]
        public int idpais { get; set; }

        public cEstado() : base("estados") { }

        public cEstado(SqlTransaction ttransacao) : base("estados")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
