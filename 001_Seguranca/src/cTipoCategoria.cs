using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Categories of accounts (table tipocategoria): each one has a sigla (CLI, USUVI, USUVE…),
    /// the ledger account its entries post to and its default title type.
    /// </summary>
    public class cTipoCategoria : cGeradorSql
    {
        public cTipoCategoria() : base("tipocategoria") { }
        public cTipoCategoria(SqlTransaction ttransacao) : base("tipocategoria")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
