namespace API.Controller
{
    /// <summary>
    /// A sale imported by VendasController.cadVenda: its new number, who included it and its due
    /// dates (dd/MM/yyyy). In API.Controller, the namespace of its only user.
    /// </summary>
    public class vendas
    {
        public int idVenda { get; set; }
        public string dsIncluiu { get; set; }
        public string dVencimentoUnico { get; set; }
        public string dVencimentoRepasse { get; set; }
    }
}
