using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The prices of a combo's service (table TarifariosItensCombo, by idTarifarioPacoteServico):
    /// like a service's tariff, by date, kind of transfer, currency and group size.
    /// </summary>
    public class cTarifariosItensCombo : cGeradorSql
    {
        public cTarifariosItensCombo() : base("TarifariosItensCombo") { }
        public cTarifariosItensCombo(SqlTransaction ttransacao) : base("TarifariosItensCombo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The prices of the combo line valid for the date, kind of transfer, currency and group
        /// (as cTarifarios.BuscarTarifario), of a service of category CategServico (empty: any)
        /// and of the supplier (0: any); the rows have the same columns, Id being the line's
        /// tariff (tarifaservicos).
        /// </summary>
        public List<Dictionary<string, object>> BuscarTarifarioCombo(int ADT, int CHD, int COLO, int MI, int RED, int FREE,
            string DataServico, int idFornecedor, int idTipoTransfer, int idMoeda, int idPacoteServico, string CategServico)
        {
            string sql = "SELECT ISNULL(p.idTarifario, 0) AS Id, s.dsNome AS Servico, ISNULL(p.idFornecedor, 0) AS Fornecedor, s.dsCateg, " +
                "ISNULL(c.nValorADT, 0) AS ADT, ISNULL(c.nValorCHD, 0) AS CHD, ISNULL(c.nValorINF, 0) AS INF, " +
                "ISNULL(c.nValorMelhorIdade, 0) AS SNR, ISNULL(c.nValorReduzida, 0) AS RED, " +
                "ISNULL(c.nNetADT, 0) AS NetADT, ISNULL(c.nNetCHD, 0) AS NetCHD, ISNULL(c.nNetINF, 0) AS NetINF, " +
                "ISNULL(c.nNetMelhorIdade, 0) AS NetSNR, ISNULL(c.nNetReduzida, 0) AS NetRED " +
                "FROM TarifariosItensCombo c INNER JOIN TarifariosPacoteServico p ON p.idTarifarioPacoteServico = c.idTarifarioPacoteServico " +
                "LEFT JOIN Servicos s ON s.IdServico = p.idServico " +
                "WHERE c.idTarifarioPacoteServico = @pacoteservico " + cTarifarios.FiltroTarifa("c") +
                " AND (@fornecedor = 0 OR p.idFornecedor = @fornecedor) AND (@categ = '' OR s.dsCateg = @categ) " +
                "ORDER BY " + cTarifarios.OrdemTarifa("c") + ", c.idTarifarioItemCombo DESC";
            return cTarifarios.Linhas(executaQuerySql(sql, false, cTarifarios.ParametrosTarifa(ADT + CHD + COLO + MI + RED + FREE, DataServico, idTipoTransfer, idMoeda,
                new SqlParameter("@pacoteservico", idPacoteServico), new SqlParameter("@fornecedor", idFornecedor),
                new SqlParameter("@categ", CategServico ?? ""))));
        }

        /// <summary>As BuscarTarifarioCombo; fechaConexao closes the connection after the query.</summary>
        public List<Dictionary<string, object>> BuscarTarifarioCombo(int ADT, int CHD, int COLO, int MI, int RED, int FREE,
            string DataServico, int idFornecedor, int idTipoTransfer, int idMoeda, int idPacoteServico, string CategServico, bool fechaConexao)
        {
            var tarifas = BuscarTarifarioCombo(ADT, CHD, COLO, MI, RED, FREE, DataServico, idFornecedor, idTipoTransfer, idMoeda, idPacoteServico, CategServico);
            if (fechaConexao)
                this.fechaConexao();
            return tarifas;
        }

        /// <summary>The first (most specific) of the prices that BuscarTarifarioCombo found.</summary>
        public cTarifarios.TarifaItem MontarTarifa(List<Dictionary<string, object>> tarifas)
        {
            return new cTarifarios().MontarTarifa(tarifas);
        }
    }
}
