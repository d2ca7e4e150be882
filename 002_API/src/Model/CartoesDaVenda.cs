using System;
using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// A payment of a sale (cartoesdavenda) with its grouping category (tpCategoria), as the API
    /// returns it and the integrations build it.
    /// </summary>
    public class CartoesDaVenda
    {
        /// <summary>
        /// Every member is a plain auto-property with no default, so a payment built without a
        /// value keeps DateTime.MinValue, 0 or null.
        /// </summary>
        public DateTime dDataEmissao { get; set; }
        public DateTime dPrimeiroVcto { get; set; }
        public string dsAutorizacao { get; set; }
        public string dsnome { get; set; }
        public string dsTipo { get; set; }
        public int idAgrupamentoPagamento { get; set; }
        public int idMoeda { get; set; }
        public int IdOperadora { get; set; }
        public decimal juros { get; set; }
        public string localizador { get; set; }
        public decimal nCambio { get; set; }
        public int nDiaVencimentoCC { get; set; }
        /// <summary>
        /// Kept as text, so leading zeros stay and no numeric range applies.
        /// </summary>
        public string nNumeroCartao { get; set; }
        public int nNumParcelas { get; set; }
        public decimal nTaxaAntecip { get; set; }
        public decimal nTaxaCC { get; set; }
        public decimal nValorCartao { get; set; }
        public decimal nValorCartaoMO { get; set; }
        public decimal nValorLiquido { get; set; }
        public decimal nValorLiquidoMO { get; set; }
        public string tpCategoria { get; set; }
        public int tpConta { get; set; }
    }
}
