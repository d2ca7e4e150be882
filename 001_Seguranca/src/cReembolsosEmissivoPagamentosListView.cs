/*
 * Carries one row of a refund-payment listing for emissive refunds: payer, card operator and type,
 * card and advance fees with their amounts, the amount to return, the holder's bank account data,
 * the card amount, payment form, open-accounts settlement flag, paid amounts and a row number.
 * Every field is a string and there is no base class or behaviour, so no value is parsed, checked
 * or converted here.
 */
namespace Seguranca
{
    public class cReembolsosEmissivoPagamentosListView
    {
        public string idReembPaggto           { get; set; }
        public string idReembolsoEmissivo     { get; set; }
        public string idPessoa                { get; set; }
        public string pessoa                  { get; set; }
        public string operadora               { get; set; }
        public string idCartoesVenda          { get; set; }
        public string tipo                    { get; set; }
        public string idContaCliente          { get; set; }
        public string ntaxaAdm                { get; set; }
        public string vlrTaxaCC               { get; set; }
        public string nTaxaAntecip            { get; set; }
        public string vlrTaxaAntecip          { get; set; }
        public string valorDevolver           { get; set; }
        public string titular                 { get; set; }
        public string documento               { get; set; }
        public string banco                   { get; set; }
        public string bancodig                { get; set; }
        public string agencia                 { get; set; }
        public string contaCorrente           { get; set; }
        public string valorCartao             { get; set; }
        public string nFormaPagamento         { get; set; }
        public string flBaixaContasAberto     { get; set; }
        public string valorPago               { get; set; }
        public string valorPagoMO             { get; set; }
        public string RowNum                  { get; set; }
    }
}
