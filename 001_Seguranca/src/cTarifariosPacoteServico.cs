using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The services of a combo (table TarifariosPacoteServico): each line names a service, its
    /// supplier and its tariff (tarifaservicos) for a period; its combo prices are in
    /// TarifariosItensCombo.
    /// </summary>
    public class cTarifariosPacoteServico : cGeradorSql
    {
        public cTarifariosPacoteServico() : base("TarifariosPacoteServico") { }
        public cTarifariosPacoteServico(SqlTransaction ttransacao) : base("TarifariosPacoteServico")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The combo's services valid on the service date: idTarifarioPacoteServico, idServico
        /// (null when the service is not in the catalogue), dsServico, dsCateg, idFornecedor
        /// (0 when none) and idTarifario.
        /// </summary>
        public List<Dictionary<string, dynamic>> buscarItensCombo(int idCombo, string DataServico)
        {
            string sql = "SELECT p.idTarifarioPacoteServico, s.IdServico AS idServico, ISNULL(s.dsNome, '') AS dsServico, " +
                "ISNULL(s.dsCateg, '') AS dsCateg, ISNULL(p.idFornecedor, 0) AS idFornecedor, ISNULL(p.idTarifario, 0) AS idTarifario " +
                "FROM TarifariosPacoteServico p LEFT JOIN Servicos s ON s.IdServico = p.idServico " +
                "WHERE p.idPacote = @combo AND (p.dtInicial IS NULL OR p.dtInicial <= @data) AND (p.dtFinal IS NULL OR p.dtFinal >= @data) " +
                "ORDER BY p.idTarifarioPacoteServico";
            var linhas = new List<Dictionary<string, dynamic>>();
            foreach (var l in cTarifarios.Linhas(executaQuerySql(sql, false, new SqlParameter("@combo", idCombo),
                new SqlParameter("@data", SqlDbType.DateTime) { Value = Convert.ToDateTime(DataServico).Date })))
            {
                var d = new Dictionary<string, dynamic>();
                foreach (var c in l)
                    d.Add(c.Key, c.Value);
                linhas.Add(d);
            }
            return linhas;
        }
    }
}
