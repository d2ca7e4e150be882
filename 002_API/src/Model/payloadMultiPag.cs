using System;

namespace API.Model
{
    /// <summary>A MultiPag request: the batch of payables and the payment date.</summary>
    public class payloadMultiPag
    {
        public int Lote { get; set; }
        public DateTime DataPagamento { get; set; }
    }
}
