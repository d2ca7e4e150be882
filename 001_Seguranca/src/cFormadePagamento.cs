using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The payment forms (table formapagamento) and the tariffs the receptive sells with them.</summary>
    public class cFormadePagamento : cGeradorSql
    {
        public cFormadePagamento() : base("formapagamento") { }
        public cFormadePagamento(SqlTransaction ttransacao) : base("formapagamento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idformapagamento { get; set; }
        public string dsformapagamento { get; set; }
        public int flpgtofornecedor { get; set; }

        /// <summary>
        /// The services' tariffs (tarifaservicos) by service name: idTarifario, the service and its
        /// supplier, and the sale value per passenger type as the sale's items take them
        /// (ADTVenda, CHDVenda, ReduzidaVenda, MelhorIdadeVenda).
        /// </summary>
        public List<Dictionary<string, string>> GetTarifario()
        {
            return executaQuerySqlList(@"SELECT ts.idtarifaservicos AS idTarifario, ts.idservico AS idServico, s.dsNome AS servico,
                                                ts.idfornecedor AS idFornecedor, f.dsRazao AS fornecedor,
                                                ISNULL(ts.nValorADT, 0) AS ADTVenda, ISNULL(ts.nValorCHD, 0) AS CHDVenda,
                                                ISNULL(ts.nValorReduzida, 0) AS ReduzidaVenda, ISNULL(ts.nValorMelhorIdade, 0) AS MelhorIdadeVenda
                                         FROM tarifaservicos ts
                                              JOIN servicos s ON s.IdServico = ts.idservico
                                              LEFT JOIN pessoas f ON f.idPessoa = ts.idfornecedor
                                         ORDER BY s.dsNome, ts.idtarifaservicos", true);
        }
    }
}
