using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The NFS-e sent to the provider (table NFSe), one row by reference (ref): what was sent
    /// (sale, passenger or entry, value, RPS) and, when the provider's callback authorises it,
    /// its number and the links to the note.
    /// </summary>
    public class cNFSe : cGeradorSql
    {
        public cNFSe() : base("NFSe") { }
        public cNFSe(SqlTransaction ttransacao) : base("NFSe")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idNFSe { get; set; }
    }
}
