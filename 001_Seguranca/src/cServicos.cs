using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The services sold (table servicos); dsCateg is the category ("A" air, "H" hotel, ...).</summary>
    public class cServicos : cGeradorSql
    {
        public cServicos() : base("servicos") { }
        public cServicos(SqlTransaction ttransacao) : base("servicos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int IdServico { get; set; }
        public string dsNome { get; set; }
        public string dsCateg { get; set; }
    }
}
