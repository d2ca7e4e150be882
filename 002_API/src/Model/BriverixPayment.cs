namespace API.Model
{
    /// <summary>A payable of a MultiPag batch as MultiPag takes it: the account, amount, dates, beneficiary and how to pay it.</summary>
    public class BriverixPayment
    {
        public string id_briverix { get; set; }
        public string id_banco_pagante { get; set; }
        public decimal amount { get; set; }
        public string id_fatura { get; set; }
        /// <summary>yyyy-MM-dd.</summary>
        public string due_date { get; set; }
        /// <summary>yyyy-MM-dd.</summary>
        public string payment_date { get; set; }
        public string moeda { get; set; }
        public string payment_method { get; set; }
        public string id_categoria { get; set; }
        public string description { get; set; }
        public Beneficiary beneficiary { get; set; }
        public PaymentDetails payment_details { get; set; }
    }
}
