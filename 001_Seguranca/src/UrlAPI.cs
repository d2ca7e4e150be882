namespace Seguranca
{
    /// <summary>
    /// Paths of the payment gateways' lookups, appended to the base URL of the gateway's ws row:
    /// a PagSeguro order is {dsurl}{ConsultaPagamentoPagSeguro}/{order id}, a Mercado Pago payment
    /// {dsurl}{ConsultaPagamentoMP}{payment id}.
    /// </summary>
    public class UrlAPI
    {
        public string ConsultaPagamentoPagSeguro { get; set; } = "/orders";
        public string ConsultaPagamentoMP { get; set; } = "/v1/payments/";
    }
}
