using System;

namespace API.Model
{
    /// <summary>
    /// One payment of an imported sale as it is saved in cartoesdavenda (card, pix, invoice,
    /// financing), filled by the integrations from the booking's payments.
    /// </summary>
    public class Pagamentos
    {
        public int idAgrupamentoPagamento { get; set; }
        public int IdOperadora { get; set; }
        public int idContaContabil { get; set; }
        public int idMoeda { get; set; }
        public double nCambio { get; set; }
        public int tpConta { get; set; }
        public string dsTipo { get; set; }
        public int nNumParcelas { get; set; }
        public double nTaxaCC { get; set; }
        public double nTaxaAntecip { get; set; }
        public double nValorCartao { get; set; }
        public double nValorCartaoMO { get; set; }
        public double nValorLiquido { get; set; }
        public double nValorLiquidoMO { get; set; }
        public double juros { get; set; }
        public double ValorEntrada { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime dPrimeiroVcto { get; set; }
        /// <summary>When the payment record was made.</summary>
        public DateTime dtHora { get; set; } = DateTime.Now;
        public int nDiaVencimentoCC { get; set; }
        public string dsAutorizacao { get; set; }
        public string nNumeroCartao { get; set; }
        public string dsnome { get; set; }
        public string dscpfcnpj { get; set; }
        public string dsemail { get; set; }
        public string dstelefone { get; set; }
        public string localizador { get; set; }
        public string Operacao { get; set; }
        public string nrbanco { get; set; }
        public string nragencia { get; set; }
        /// <summary>Contract and payment ids of the booking platform, and the contract's status.</summary>
        public int contrato { get; set; }
        public int pagamentoId { get; set; }
        public string statusContrato { get; set; }
        /// <summary>Payer's address.</summary>
        public string endereco { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cidade { get; set; }
        public string estado { get; set; }
        public string cep { get; set; }
        public int idibge { get; set; }
    }
}
