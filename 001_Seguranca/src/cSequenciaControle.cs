using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The control sequence (table sequenciacontrole): every row inserted takes the next number,
    /// which the system uses as the id of a new sale.
    /// </summary>
    public class cSequenciaControle : cGeradorSql
    {
        public cSequenciaControle() : base("sequenciacontrole") { }
        public cSequenciaControle(SqlTransaction ttransacao) : base("sequenciacontrole")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>Inserts the row given by addCampo (dsprocedimento, ...); chave receives the new number.</summary>
        public new void InsertObj(int idUsuario = 0, bool returnId = false)
        {
            addCampo("idusuario", idUsuario);
            addCampo("dtinclusao", DateTime.Now);
            Insert(idUsuario);
        }

        /// <summary>The next sale number, taken inside the caller's transaction.</summary>
        public static int gerarSeqVenda(SqlTransaction transacao, int idUsuario)
        {
            cSequenciaControle sequencia = new cSequenciaControle(transacao);
            sequencia.addCampo("dsprocedimento", "VENDA");
            sequencia.InsertObj(idUsuario, true);
            return sequencia.chave;
        }
    }
}
