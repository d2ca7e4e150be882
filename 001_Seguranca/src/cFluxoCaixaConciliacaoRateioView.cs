/*
 * Carries six text fields for one row tied to a FluxoCaixaConciliacaoDetalhes row by its id; even
 * the percentage and the amount are strings.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cFluxoCaixaConciliacaoRateioView
    {
        public string Data { get; set; }
        public string IdUnidade { get; set; }
        public string Unidade { get; set; }
        public string ValorPercentual { get; set; }
        public string Valor { get; set; }
        public string IdFluxoCaixaConciliacaoDetalhes { get; set; }
    }
}
