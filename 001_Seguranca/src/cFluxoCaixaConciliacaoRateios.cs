/*
 * Binds cGeradorSql to the FluxoCaixaConciliacaoRateios table without adding members of its own.
 * The second constructor stores a caller's transaction and that transaction's connection in the
 * inherited fields, unless the transaction is null.
 */
using System.Data.SqlClient;
using System.Windows;

namespace Seguranca {
    public class cFluxoCaixaConciliacaoRateios : cGeradorSql {

        public cFluxoCaixaConciliacaoRateios()
            : base("FluxoCaixaConciliacaoRateios", null, "") {
        }
        public cFluxoCaixaConciliacaoRateios(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("FluxoCaixaConciliacaoRateios") {
            if (ttransacao != null) {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
