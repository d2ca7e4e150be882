using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The tariffs of the services sold by the receptive (table tarifaservicos): the service, its
    /// supplier and the sale value per passenger type (adult, child, reduced, senior).
    /// </summary>
    public class cTarifaServicos : cGeradorSql
    {
        public cTarifaServicos() : base("tarifaservicos") { }
        public cTarifaServicos(SqlTransaction ttransacao) : base("tarifaservicos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idtarifaservicos { get; set; }
        [Atributo(IsFk = true)]
        public int idservico { get; set; }
        [Atributo(IsFk = true)]
        public int idfornecedor { get; set; }
        public decimal nValorADT { get; set; }
        public decimal nValorCHD { get; set; }
        public decimal nValorReduzida { get; set; }
        public decimal nValorMelhorIdade { get; set; }

        /// <summary>
        /// The suppliers ("fornecedor") of a service's tariffs valid on a date (yyyy-MM-dd), in the
        /// order the tariffs were entered; a tariff without dates is always valid.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, dynamic>> buscaFornecedorPorIDServico(int idServico, string dtValidade)
        {
            System.Data.DataTable dt = executaQuerySql(@"SELECT idfornecedor AS fornecedor FROM tarifaservicos
                WHERE idservico = @servico AND idfornecedor IS NOT NULL
                  AND (dtInicial IS NULL OR dtInicial <= @data) AND (dtFinal IS NULL OR dtFinal >= @data)
                ORDER BY idtarifaservicos", false,
                new SqlParameter("@servico", idServico),
                new SqlParameter("@data", System.Convert.ToDateTime(dtValidade, System.Globalization.CultureInfo.InvariantCulture)));
            var lista = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, dynamic>>();
            foreach (System.Data.DataRow r in dt.Rows)
                lista.Add(new System.Collections.Generic.Dictionary<string, dynamic> { { "fornecedor", System.Convert.ToInt32(r["fornecedor"]) } });
            return lista;
        }
    }
}
