using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Maps table PerEmpresa: the company's commission settings for a service, supplier and
    /// provider (percentages, over, pass-on, deflators, card fee and whether the DU fee applies).
    /// </summary>
    public class cPerEmpresa : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idPerEmpresa { get; set; }

        [Atributo(IsFk = true)]
        public int IdEmpresa { get; set; }

        [Atributo(IsFk = true)]
        public int IdServico { get; set; }

        [Atributo(IsFk = true)]
        public int IdFornecedor { get; set; }

        public int idPrestador { get; set; }

        public decimal PerEmpresa { get; set; }

        public decimal PerOver { get; set; }

        public decimal PerOverAdic { get; set; }

        public decimal PerRepasse { get; set; }

        public decimal OverRepasse { get; set; }

        public decimal IndiceComissao { get; set; }

        public decimal IndiceRepasse { get; set; }

        public decimal TaxaCCCF { get; set; }

        public string TemTaxaDu { get; set; }

        public cPerEmpresa() : base("PerEmpresa") { }

        public cPerEmpresa(SqlTransaction ttransacao) : base("PerEmpresa")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
