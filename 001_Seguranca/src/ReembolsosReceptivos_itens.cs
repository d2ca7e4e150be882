/*
 * Table mapping for reembolsosreceptivos_itens on the cGeradorSql base: an item linked to a
 * receptive refund, with the id of its original item.
 */
using System.Web;

namespace Seguranca
{
    public class ReembolsosReceptivos_itens : cGeradorSql
    {
        public ReembolsosReceptivos_itens() : base("reembolsosreceptivos_itens") { }
        /// <summary>
        /// A given transaction and its connection replace the inherited fields; null changes
        /// nothing.
        /// </summary>
        public ReembolsosReceptivos_itens(System.Data.SqlClient.SqlTransaction ttransacao) : base("ReembolsosReceptivos_itens")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        [Atributo(IsPk = true)] public int idreembolsosreceptivositem { get; set; }
        public int iditem { get; set; }
        public int idreembolsosreceptivos { get; set; }
        public int idItemOriginal { get; set; }
    }
}
