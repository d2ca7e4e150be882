/*
 * Holds one booking payment as plain settable properties with no logic of its own; many field
 * names (idAgrupamentoPagamento, nTaxaCC, nValorCartao, dsTipo, localizador) are the same as in
 * Pagamentos.
 */
using System;

namespace API.Model
{
    /// <summary>
    /// One approved payment of an affiliates booking (card, pix, invoice or discount), with the
    /// card values that are saved as a payment of the sale (cartoesdavenda).
    /// </summary>
    public class Pagamento
    {
        public int idPagamento { get; set; }
        public int Reserva { get; set; }
        public string Metodo { get; set; }
        public string Bandeira { get; set; }
        public string Autorizacao { get; set; }
        /// <summary>
        /// Valor is decimal, while the card amounts below (nValorCartao, nValorLiquido and their MO
        /// pairs) are double, so moving a value between them needs an explicit conversion.
        /// </summary>
        public decimal Valor { get; set; }
        public int Parcelas { get; set; }
        public int Status { get; set; }
        public int idCliente { get; set; }
        /// <summary>
        /// These dates are not nullable, so any left unset stay at DateTime.MinValue.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime dtVencimento { get; set; }
        public int idAgrupamentoPagamento { get; set; }
        public int IdOperadora { get; set; }
        public double nTaxaCC { get; set; }
        public double nTaxaAntecip { get; set; }
        public double nValorCartao { get; set; }
        public double nValorCartaoMO { get; set; }
        public double nValorLiquido { get; set; }
        public double nValorLiquidoMO { get; set; }
        public string dsTipo { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime dPrimeiroVcto { get; set; }
        public int idMoeda { get; set; }
        /// <summary>
        /// nCambio is decimal here but double in Pagamentos, so copying it across needs a cast.
        /// </summary>
        public decimal nCambio { get; set; }
        public int tpConta { get; set; }
        public string localizador { get; set; }
        public string Operacao { get; set; }
    }
}
