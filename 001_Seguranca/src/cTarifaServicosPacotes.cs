using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The services of the combos with their prices (TarifariosPacoteServico with TarifariosItensCombo).</summary>
    public class cTarifaServicosPacotes : cGeradorSql
    {
        public cTarifaServicosPacotes() : base("TarifariosPacoteServico") { }
        public cTarifaServicosPacotes(SqlTransaction ttransacao) : base("TarifariosPacoteServico")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The combo's services valid on the service date, each with its price lines
        /// (idTarifarioPacoteServico, idServico, idFornecedor, idTarifario, idTipoTransfer,
        /// nPaxMin, nPaxMax, the sale and net values per passenger type).
        /// </summary>
        public List<Dictionary<string, object>> BuscarTarifaItensCombo(int idCombo, string DataServico, bool fechaConexao)
        {
            string sql = "SELECT p.idTarifarioPacoteServico, p.idServico, p.idFornecedor, p.idTarifario, c.idTipoTransfer, c.nPaxMin, c.nPaxMax, " +
                "c.nValorADT, c.nValorCHD, c.nValorINF, c.nValorMelhorIdade, c.nValorReduzida, c.nNetADT, c.nNetCHD, c.nNetINF, c.nNetMelhorIdade, c.nNetReduzida " +
                "FROM TarifariosPacoteServico p INNER JOIN TarifariosItensCombo c ON c.idTarifarioPacoteServico = p.idTarifarioPacoteServico " +
                "WHERE p.idPacote = @combo AND (p.dtInicial IS NULL OR p.dtInicial <= @data) AND (p.dtFinal IS NULL OR p.dtFinal >= @data) " +
                "ORDER BY p.idTarifarioPacoteServico, c.idTarifarioItemCombo";
            return cTarifarios.Linhas(executaQuerySql(sql, fechaConexao, new SqlParameter("@combo", idCombo),
                new SqlParameter("@data", SqlDbType.DateTime) { Value = Convert.ToDateTime(DataServico).Date }));
        }
    }
}
