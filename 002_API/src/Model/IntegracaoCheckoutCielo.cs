namespace API.Model
{
    /// <summary>
    /// Cielo's sales API as the back office uses it: the card sale sent with POST /1/sales
    /// (PagamentoCielo), the sale answered and looked up with GET /1/sales/{PaymentId}
    /// (ResponseCielo, which also takes Cielo's change notification: PaymentId) and its error (ErroCielo).
    /// </summary>
    public static class IntegracaoCheckoutCielo
    {
        /// <summary>A card sale: the order's id, the customer and the payment (Amount in cents).</summary>
        public class PagamentoCielo
        {
            public string MerchantOrderId { get; set; }
            public CustomerCielo Customer { get; set; }
            public PaymentCielo Payment { get; set; }
        }

        /// <summary>A sale as Cielo answers it; a notification brings only PaymentId (PaymentID).</summary>
        public class ResponseCielo
        {
            public string MerchantOrderId { get; set; }
            public CustomerCielo Customer { get; set; }
            public PaymentCielo Payment { get; set; }
            public string PaymentID { get; set; }
        }

        public class ErroCielo
        {
            public int Code { get; set; }
            public string Message { get; set; }
        }

        public class CustomerCielo
        {
            public string Name { get; set; }
            public string Identity { get; set; }
            public string Email { get; set; }
        }

        /// <summary>
        /// The payment: sent with Type, Amount, Installments, Capture and the card; answered with
        /// PaymentId, Status (2: captured), the authorisation and what was captured.
        /// </summary>
        public class PaymentCielo
        {
            public string Type { get; set; }
            public int Amount { get; set; }
            public int Installments { get; set; }
            public bool Capture { get; set; }
            public string SoftDescriptor { get; set; }
            public CreditCardCielo CreditCard { get; set; }
            public string PaymentId { get; set; }
            public int Status { get; set; }
            public string ReturnMessage { get; set; }
            public string AuthorizationCode { get; set; }
            public int CapturedAmount { get; set; }
            public string CapturedDate { get; set; }
        }

        public class CreditCardCielo
        {
            public string CardNumber { get; set; }
            public string Holder { get; set; }
            public string ExpirationDate { get; set; }
            public string SecurityCode { get; set; }
            public string Brand { get; set; }
        }
    }
}
