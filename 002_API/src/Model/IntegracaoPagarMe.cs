using System;
using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// The Pagar.me orders API as the back office uses it: the order that the portal sends on
    /// (OrderPagarMe, POST /orders) and the charge notification that Pagar.me posts back
    /// (WebHookPagarMe), whose charge (Data), as GET /charges/{id} answers it, is saved as a payment of the link's sale.
    /// </summary>
    public static class IntegracaoPagarMe
    {
        /// <summary>An order: its items, the customer and one payment (credit_card or pix). Amounts in cents.</summary>
        public class OrderPagarMe
        {
            public List<ItemPagarMe> items { get; set; }
            public CustomerPagarMe customer { get; set; }
            public List<PaymentPagarMe> payments { get; set; }
        }

        public class ItemPagarMe
        {
            public string code { get; set; }
            public string description { get; set; }
            public int amount { get; set; }
            public int quantity { get; set; }
        }

        public class CustomerPagarMe
        {
            public string name { get; set; }
            public string email { get; set; }
            public string document { get; set; }
            /// <summary>individual or company.</summary>
            public string type { get; set; }
        }

        public class PaymentPagarMe
        {
            /// <summary>credit_card or pix.</summary>
            public string payment_method { get; set; }
            public CreditCardPagarMe credit_card { get; set; }
            public PixPagarMe pix { get; set; }
        }

        public class CreditCardPagarMe
        {
            public int installments { get; set; }
            public string statement_descriptor { get; set; }
            public CardPagarMe card { get; set; }
        }

        /// <summary>The card as sent (number, holder, expiry, cvv) and as answered (brand, holder, first and last digits).</summary>
        public class CardPagarMe
        {
            public string number { get; set; }
            public string holder_name { get; set; }
            public string holder_document { get; set; }
            public int exp_month { get; set; }
            public int exp_year { get; set; }
            public string cvv { get; set; }
            public string brand { get; set; }
            public string first_six_digits { get; set; }
            public string last_four_digits { get; set; }
        }

        public class PixPagarMe
        {
            /// <summary>Seconds the QR code lasts.</summary>
            public int expires_in { get; set; }
        }

        /// <summary>A notification (charge.paid...): its id and the charge.</summary>
        public class WebHookPagarMe
        {
            public string id { get; set; }
            public Data data { get; set; }
        }

        /// <summary>A charge: its status (paid...), method (credit_card, pix), customer, order and last transaction.</summary>
        public class Data
        {
            public string id { get; set; }
            public string status { get; set; }
            public string payment_method { get; set; }
            public CustomerPagarMe customer { get; set; }
            public OrderRef order { get; set; }
            public LastTransaction last_transaction { get; set; }
        }

        public class OrderRef
        {
            public string id { get; set; }
        }

        /// <summary>The charge's transaction: amount in cents, the card (card payments) or the payer and Pix id (Pix).</summary>
        public class LastTransaction
        {
            public string id { get; set; }
            public int amount { get; set; }
            public int installments { get; set; }
            public DateTime created_at { get; set; }
            public string acquirer_auth_code { get; set; }
            public string pix_provider_tid { get; set; }
            public CardPagarMe card { get; set; }
            public Payer payer { get; set; }
        }

        public class Payer
        {
            public string name { get; set; }
            public string document { get; set; }
        }
    }
}
