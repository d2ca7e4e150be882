using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Maps table cepcidades: a city of the postal-code records with its state and country.
    /// </summary>
    public class cCepCidades : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idcepcidade { get; set; }

        public string dscidade { get; set; }

        [Atributo(IsFk = true)]
        public int IdEstado { get; set; }

        [Atributo(IsFk = true)]
        public int idPais { get; set; }

        public cCepCidades() : base("cepcidades") { }

        public cCepCidades(SqlTransaction ttransacao) : base("cepcidades")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
