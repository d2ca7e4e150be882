namespace API.Model
{
    /// <summary>How a MultiPag payment is made: a Pix key, a bank account or a bank slip's barcode.</summary>
    public class PaymentDetails
    {
        public string pix_key { get; set; }
        public string pix_key_type { get; set; }
        public string bank_code { get; set; }
        public string branch { get; set; }
        public string branch_digit { get; set; }
        public string account { get; set; }
        public string account_digit { get; set; }
        public string account_type { get; set; }
        public string barcode { get; set; }
    }
}
