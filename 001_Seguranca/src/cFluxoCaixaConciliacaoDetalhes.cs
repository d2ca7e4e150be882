/*
 * Maps the FluxoCaixaConciliacaoDetalhes table on top of cGeradorSql. The properties mirror one
 * detail row, and getFluxoCaixaConciliacaoDetalhes returns every detail row of one import,
 * including its conciliado column, through the inherited executaQuerySql. The constructor that
 * takes a transaction stores it and its connection in the inherited fields so the query can share
 * the caller's transaction.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace Seguranca { 
    public class cFluxoCaixaConciliacaoDetalhes : cGeradorSql {
        public cFluxoCaixaConciliacaoDetalhes()
            : base("FluxoCaixaConciliacaoDetalhes", null, "") {
        }
        public cFluxoCaixaConciliacaoDetalhes(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("FluxoCaixaConciliacaoDetalhes") {
            if (ttransacao != null) {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public int idFluxoCaixaConciliacaoDetalhes { get; set; }
        public int idFluxoCaixaConciliacao { get; set; }
        public string data { get; set; }
        public string descricao { get; set; }
        public string documento { get; set; }
        public decimal creditodebito { get; set; }
        public decimal saldoParcial { get; set; }

        public DataTable getFluxoCaixaConciliacaoDetalhes(int idFluxoCaixaConciliacao, string dtInicial, string dtFinal, int statusConciliado) {
            // The id is an int, so it goes into the SQL directly, and with no ORDER BY the row
            // order is not fixed.
            var query = $@"
                      SELECT idFluxoCaixaConciliacaoDetalhes, idFluxoCaixaConciliacao, data, descricao, documento, creditodebito, saldoParcial, conciliado
                      FROM FluxoCaixaConciliacaoDetalhes 
                      WHERE idFluxoCaixaConciliacao = {idFluxoCaixaConciliacao}; ";

            return executaQuerySql(query, false);
        }
    }
}
