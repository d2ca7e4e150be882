using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The control sequence of the NFS-e (table sequenciacontrole_nf): every row inserted takes the
    /// next number, which makes the reference of a note sent to the provider.
    /// </summary>
    public class cSequenciaControle_NF : cGeradorSql
    {
        public cSequenciaControle_NF() : base("sequenciacontrole_nf") { }
        public cSequenciaControle_NF(SqlTransaction ttransacao) : base("sequenciacontrole_nf")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idsequencia { get; set; }
        public string dsprocedimento { get; set; }
    }
}
