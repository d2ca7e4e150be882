/*
 * Maps reembolsosreceptivos_paxs, linking a receptive refund to the sale, sale passenger, item and
 * item sequence it covers.
 */
using System.Web;

namespace Seguranca
{
    public class cReembolsosReceptivos_paxs : cGeradorSql
    {
        public cReembolsosReceptivos_paxs() : base("reembolsosreceptivos_paxs") { }
        public cReembolsosReceptivos_paxs(System.Data.SqlClient.SqlTransaction ttransacao) : base("reembolsosreceptivos_paxs")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// Only the row key is flagged; the other ids carry no key attribute.
        /// </summary>
        [Atributo(IsPk = true)] public int idreembolsosreceptivos_paxs { get; set; }
        public int idreembolsosreceptivos { get; set; }
        public int idvenda { get; set; }
        public int idvendapax { get; set; }
        public int iditem { get; set; }
        public int idseqitem { get; set; }



    }
}
