using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        /// <summary>
        /// This shape is used at booking level and again per service, so each level carries its own
        /// fee and price parts.
        /// </summary>
        public class Pricebreakdown
        {
            public NetProvider netProvider { get; set; }
            public OperatorFee operatorFee { get; set; }
            public OperatorManagementFee operatorManagementFee { get; set; }
            public PaymentFee paymentFee { get; set; }
            public MicrositeFee micrositeFee { get; set; }
            public AgencyFee agencyFee { get; set; }
            public AgencyManagerFee agencyManagerFee { get; set; }
            public AgencyManagementFee agencyManagementFee { get; set; }
            public TotalPrice totalPrice { get; set; }
            public NonCommissionableNetPrice nonCommissionableNetPrice { get; set; }
            public Taxes taxes { get; set; }
            /// <summary>
            /// withHoldings and countryTaxes elements stay untyped JSON tokens.
            /// </summary>
            public List<object> withHoldings { get; set; }
            public List<object> countryTaxes { get; set; }
            public ProviderNetPrice providerNetPrice { get; set; }
            /// <summary>
            /// Exchange rates are double and bind as 0 when absent, so check before dividing by
            /// them.
            /// </summary>
            public double exchangeRateMicrosite { get; set; }
            public double exchangeRateCommissionMicrosite { get; set; }
            public NetProviderPrice netProviderPrice { get; set; }
            public ProviderFee providerFee { get; set; }
        }
    }
}
