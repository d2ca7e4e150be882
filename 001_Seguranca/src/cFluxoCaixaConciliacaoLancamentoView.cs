/*
 * Holds one ledger entry for display, with the same fields getLancamentos selects; every value is
 * text except the integer conciliado.
 */
namespace Seguranca
{
    public class cFluxoCaixaConciliacaoLancamentoView
    {
        public string dscomplemento { get; set; }
        public string dsoperacao { get; set; }
        public string dtmovimento { get; set; }
        public string idlancamento { get; set; }
        public string vlvalorCreditoDebito { get; set; }
        public int conciliado { get; set; }
    }
}
