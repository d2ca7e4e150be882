using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Financial accounting settings of a card operator or financier in a company (table
    /// parametroscontabeis_financeira): its provision and interest accounts, and whether its
    /// instalments are generated net of the card fee (dsGeraValorLiquido "S").
    /// </summary>
    public class cParametrosContabeisFinanceiro : cGeradorSql
    {
        public cParametrosContabeisFinanceiro() : base("parametroscontabeis_financeira") { }
        public cParametrosContabeisFinanceiro(SqlTransaction ttransacao) : base("parametroscontabeis_financeira")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idparametrofinanceiro { get; set; }
        public string dsGeraValorLiquido { get; set; }
    }
}
