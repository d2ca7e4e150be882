using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        public partial class Payment
        {
            /// <summary>
            /// Amounts here are double, while the Tarifas fields are decimal, so copying them
            /// across needs an explicit cast.
            /// </summary>
            public double amount { get; set; }
            public string currency { get; set; }
            public string paymentType { get; set; }
            public string paymentSystem { get; set; }
            public string paymentConfigurationId { get; set; }
            public string paymentConfigurationDescription { get; set; }
            public bool deferredPayment { get; set; }
            public bool manualSecondPayment { get; set; }
            public double deferredAmount { get; set; }
            public int remainderCount { get; set; }
            public List<object> promotionCodes { get; set; }
            /// <summary>
            /// Deferred and second-payment dates and times stay as raw strings and are never parsed
            /// into DateTime here.
            /// </summary>
            public string deferredLimitDate { get; set; }
            public string secondPaymentDate { get; set; }
            public string secondPaymentTime { get; set; }
            public string secondPaymentOrderNumber { get; set; }
        }
    }
}
