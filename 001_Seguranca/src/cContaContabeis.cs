using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The ledger accounts (table contascontabeis): id, accounting code and name of each account.</summary>
    public class cContaContabeis : cGeradorSql
    {
        public cContaContabeis() : base("contascontabeis") { }
        public cContaContabeis(SqlTransaction ttransacao) : base("contascontabeis")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idcontacontabil { get; set; }
        public string dscodcontabil { get; set; }
    }
}
