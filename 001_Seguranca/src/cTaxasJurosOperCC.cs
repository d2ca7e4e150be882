using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Card operators' rates by number of instalments (table taxasjurosopercc): the operation fee and
    /// the anticipation fee, in percent.
    /// </summary>
    public class cTaxasJurosOperCC : cGeradorSql
    {
        public cTaxasJurosOperCC() : base("taxasjurosopercc") { }
        public cTaxasJurosOperCC(SqlTransaction ttransacao) : base("taxasjurosopercc")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idtaxajuros { get; set; }
        public int idoperadora { get; set; }
        public int idparcela { get; set; }
        public decimal ntaxaoperacao { get; set; }
        public decimal ntaxaantecipacao { get; set; }
    }
}
