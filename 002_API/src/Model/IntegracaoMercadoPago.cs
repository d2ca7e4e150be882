/*
 * Turns a Mercado Pago payment lookup into a back-office payment record, using the payment link
 * row both to find the sale's user and to stop a payment from being imported twice.
 * SalvarPagamentoMercadoPago reads the JSON into ResponseMP and stops unless the payment is
 * accredited. It then loads the link and a fee row, and fills a cCartoesDaVenda row. The link is
 * opened on the payment's transaction, so the insert and the link's change to PAGO commit or roll
 * back together. The operator or account comes from IntegracaoPagSeguro.BuscarTipoPagamento, which
 * the PagSeguro import also uses.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Seguranca;

namespace API.Model
{
    /// <summary>
    /// The Mercado Pago payments API as the back office uses it: the notification it posts
    /// (Notificacao), the payment looked up with GET /v1/payments/{id} (ResponseMP), and the saving
    /// of an accredited payment as a payment of its link's sale.
    /// </summary>
    public static class IntegracaoMercadoPago
    {
        /// <summary>A notification: the payment's id.</summary>
        public class Notificacao
        {
            public DataNotificacao data { get; set; }
        }

        public class DataNotificacao
        {
            public string id { get; set; }
        }

        /// <summary>A payment: status_detail accredited when paid; external_reference is the sale.</summary>
        public class ResponseMP
        {
            public long id { get; set; }
            public string status_detail { get; set; }
            public string external_reference { get; set; }
            public decimal transaction_amount { get; set; }
            public int installments { get; set; }
            public string authorization_code { get; set; }
            /// <summary>
            /// Used as the payment's emission date, as its first due date and as the link's new
            /// dataCriacao.
            /// </summary>
            public DateTime date_last_updated { get; set; }
            public PayerMP payer { get; set; }
            public CardMP card { get; set; }
        }

        public class PayerMP
        {
            public string email { get; set; }
            public string first_name { get; set; }
            public string last_name { get; set; }
            public IdentificationMP identification { get; set; }
        }

        public class IdentificationMP
        {
            public string number { get; set; }
        }

        public class CardMP
        {
            public string first_six_digits { get; set; }
            public string last_four_digits { get; set; }
            public CardholderMP cardholder { get; set; }
        }

        public class CardholderMP
        {
            public string name { get; set; }
        }

        /// <summary>
        /// Saves a payment (the JSON of GET /v1/payments/{id}) as a payment of its link's sale when it
        /// is accredited and its link (reference = the payment's id) is still open: a card payment
        /// (link CREDIT_CARD) goes to the MERCADOPAGO operator with its fee by instalments, a Pix to
        /// the PIXMP account; the link becomes PAGO with it. alerta tells what happened.
        /// </summary>
        public static void SalvarPagamentoMercadoPago(string json, ref string alerta)
        {
            ResponseMP mp = JsonConvert.DeserializeObject<ResponseMP>(json);
            // Only the exact text accredited goes on; any other status leaves the database
            // untouched and is reported in alerta.
            if (mp.status_detail != "accredited")
            {
                alerta = "Pagamento " + mp.id + " " + mp.status_detail;
                return;
            }

            cCartoesDaVenda pagamento = new cCartoesDaVenda();
            // The link shares the payment's transaction, so cancelaTransacao or fechaTransacao on
            // pagamento covers the link too.
            cPagamentosPixPagSeguro link = new cPagamentosPixPagSeguro(pagamento.trasacao);
            try
            {
                link.addWhere("reference", mp.id.ToString());
                link.CarregarObj();
                // A missing link, or one already PAGO or holding a lancamento, ends the import
                // with a rollback, so a repeated notification adds no second row.
                if (!link.temregistro || link.status == "PAGO" || link.idLancamento > 0)
                {
                    pagamento.cancelaTransacao();
                    alerta = "Pagamento " + mp.id + (link.temregistro ? " já importado" : " sem link de pagamento");
                    return;
                }

                // Card or Pix is decided by the link's stored type, not by anything in the Mercado
                // Pago payment.
                bool cartao = link.getValorAsString("tipoPagamento") == "CREDIT_CARD";
                Dictionary<string, object> operadora = IntegracaoPagSeguro.BuscarTipoPagamento(cartao ? "MERCADOPAGO" : "PIXMP");
                // A card payment reporting 0 installments is looked up as 1; a Pix is always 1.
                int parcelas = cartao ? Math.Max(mp.installments, 1) : 1;
                decimal taxaCC = 0;
                using (cTaxasJurosOperCC taxa = new cTaxasJurosOperCC())
                {
                    taxa.addWhere("idparcela", parcelas);
                    taxa.addWhere("idoperadora", operadora["briverix"]);
                    taxa.CarregarObj();
                    if (taxa.temregistro)
                        taxaCC = Math.Round(mp.transaction_amount * taxa.ntaxaoperacao / 100, 2);
                    pagamento.nTaxaAntecip = taxa.ntaxaantecipacao;
                    pagamento.nTaxaCC = taxa.ntaxaoperacao;
                }

                if (cartao)
                {
                    pagamento.IdOperadora = Convert.ToInt32(operadora["briverix"]);
                    pagamento.dsAutorizacao = mp.authorization_code;
                    pagamento.dsnome = mp.card?.cardholder?.name;
                    pagamento.dsTipo = "C";
                    // The card number is masked as first six digits, six asterisks and last four;
                    // a null card yields only the asterisks.
                    pagamento.nNumeroCartao = mp.card?.first_six_digits + "******" + mp.card?.last_four_digits;
                }
                else
                {
                    pagamento.idContaContabil = Convert.ToInt32(operadora["briverix"]);
                    pagamento.dsAutorizacao = "PIX " + mp.id;
                    pagamento.dsnome = (mp.payer?.first_name + " " + mp.payer?.last_name).Trim();
                    // For Pix the payer's name fills the card-number field.
                    pagamento.nNumeroCartao = pagamento.dsnome;
                }
                pagamento.idAgrupamentoPagamento = Convert.ToInt32(operadora["agrupamento"]);
                pagamento.tpConta = 1;
                pagamento.idMoeda = 1;
                // The sale comes from external_reference; a non-numeric value throws here and the
                // catch rolls everything back.
                pagamento.IdVenda = Convert.ToInt32(mp.external_reference);
                pagamento.idUsuario = link.getValorAsInt("idUsuario");
                pagamento.dDataEmissao = mp.date_last_updated;
                pagamento.dPrimeiroVcto = mp.date_last_updated;
                pagamento.nNumParcelas = parcelas;
                pagamento.dscpfcnpj = mp.payer?.identification?.number;
                pagamento.dsemail = mp.payer?.email;
                pagamento.nValorCartao = mp.transaction_amount;
                pagamento.nValorCartaoMO = mp.transaction_amount;
                pagamento.nValorLiquido = mp.transaction_amount - taxaCC;
                pagamento.nValorLiquidoMO = mp.transaction_amount - taxaCC;
                pagamento.localizador = mp.id.ToString();
                pagamento.InsertObj();

                link.status = "PAGO";
                // The link is updated only after the insert, because it needs the new row's key.
                link.idLancamento = pagamento.chave;
                link.dataCriacao = mp.date_last_updated;
                link.UpdateObj();
                pagamento.fechaTransacao();
                alerta = "Pagamento " + mp.id + " importado no pagamento " + link.idLancamento;
            }
            catch (Exception)
            {
                pagamento.cancelaTransacao();
                // The rollback comes before the rethrow, so a failure at any step leaves neither
                // the payment nor the link changed.
                throw;
            }
        }
    }
}
