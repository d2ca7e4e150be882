using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Seguranca;

namespace API.Model
{
    /// <summary>
    /// The PagSeguro (PagBank) orders API as the back office uses it: the order that the portal
    /// sends (PedidoBriverix), the order sent to the gateway (ObjectCharge), its answer
    /// (ResponseOrder), the card fees answer (Juros), and the saving of a paid order as a payment
    /// of the sale (cartoesdavenda) tied to its payment link (pagamentosPixPagSeguro).
    /// </summary>
    public static class IntegracaoPagSeguro
    {
        #region Pedido do portal

        /// <summary>An order of the portal: the sale, its payer, its items and how it is paid (a card charge or Pix QR codes).</summary>
        public class PedidoBriverix
        {
            public int idVenda { get; set; }
            public Cliente cliente { get; set; }
            public List<ItemPedido> items { get; set; }
            public List<Cobranca> pagamentos { get; set; }
            public List<QrCode> qr_codes { get; set; }
        }

        public class Cliente
        {
            public string nome { get; set; }
            public string email { get; set; }
            public string cpf_cnpj { get; set; }
        }

        public class ItemPedido
        {
            public string servico { get; set; }
            public int quantidade { get; set; }
            /// <summary>In reais with two decimals (150.00); sent to the gateway in cents.</summary>
            public decimal valor_unitario { get; set; }
        }

        /// <summary>A charge of the order: its value and payment method.</summary>
        public class Cobranca
        {
            public string descricao { get; set; }
            public Valor valor { get; set; }
            public MetodoPagamento metodo_pagamento { get; set; }
        }

        /// <summary>A value as text in reais with two decimals ("150.00").</summary>
        public class Valor
        {
            public string valor { get; set; }
        }

        public class MetodoPagamento
        {
            /// <summary>CREDIT_CARD, DEBIT_CARD or BOLETO.</summary>
            public string tipo { get; set; }
            public int parcelas { get; set; }
            public string descricao { get; set; }
            public Cartao cartao { get; set; }
        }

        public class Cartao
        {
            public string encrypted { get; set; }
            public string cod_seguranca { get; set; }
            public Titular titular { get; set; }
        }

        public class Titular
        {
            public string nome { get; set; }
        }

        #endregion

        #region Pedido do gateway (envio e resposta)

        /// <summary>The order as the gateway takes it (POST /orders).</summary>
        public class ObjectCharge
        {
            public string reference_id { get; set; }
            public CustomerCharge customer { get; set; }
            public List<ItemCharge> items { get; set; }
            public List<QrCode> qr_codes { get; set; }
            public List<ChargeCharge> charges { get; set; }
            public List<string> notification_urls { get; set; }
        }

        public class CustomerCharge
        {
            public string name { get; set; }
            public string email { get; set; }
            public string tax_id { get; set; }
        }

        public class ItemCharge
        {
            public string name { get; set; }
            public int quantity { get; set; }
            /// <summary>In cents.</summary>
            public int unit_amount { get; set; }
        }

        /// <summary>A Pix QR code: in the portal's order its valor, to the gateway its amount; the gateway answers with its id and text (the copy-and-paste code).</summary>
        public class QrCode
        {
            public string id { get; set; }
            public string text { get; set; }
            public Amount amount { get; set; }
            public Valor valor { get; set; }
        }

        public class Amount
        {
            /// <summary>In cents.</summary>
            public string value { get; set; }
        }

        /// <summary>A charge sent with the order.</summary>
        public class ChargeCharge
        {
            public string reference_id { get; set; }
            public string description { get; set; }
            public AmountCharge amount { get; set; }
            public PaymentMethodCharge payment_method { get; set; }
        }

        public class AmountCharge
        {
            /// <summary>In cents.</summary>
            public string value { get; set; }
            public string currency { get; set; }
            /// <summary>In the gateway's answer: what was paid of it.</summary>
            public Summary summary { get; set; }
        }

        public class Summary
        {
            public int paid { get; set; }
        }

        public class PaymentMethodCharge
        {
            public string type { get; set; }
            public int installments { get; set; }
            public bool capture { get; set; }
            public string soft_descriptor { get; set; }
            public CardCharge card { get; set; }
            /// <summary>In the gateway's answer to a Pix payment: who paid.</summary>
            public PixCharge pix { get; set; }
        }

        /// <summary>The card: sent encrypted with its security code; the gateway answers with brand and digits.</summary>
        public class CardCharge
        {
            public string encrypted { get; set; }
            public string security_code { get; set; }
            public HolderCharge holder { get; set; }
            public string brand { get; set; }
            public string first_digits { get; set; }
            public string last_digits { get; set; }
        }

        public class HolderCharge
        {
            public string name { get; set; }
            public string tax_id { get; set; }
        }

        public class PixCharge
        {
            public HolderCharge holder { get; set; }
        }

        /// <summary>The gateway's order (answer to POST /orders and GET /orders/{id}); erros is filled by the back office.</summary>
        public class ResponseOrder
        {
            public string id { get; set; }
            public string reference_id { get; set; }
            public CustomerCharge customer { get; set; }
            public List<Charge> charges { get; set; }
            public List<QrCode> qr_codes { get; set; }
            public Erro erros { get; set; }
        }

        /// <summary>A charge of the gateway's order: PAID, DECLINED, IN_ANALYSIS...</summary>
        public class Charge
        {
            public string id { get; set; }
            public string status { get; set; }
            public DateTime created_at { get; set; }
            public DateTime paid_at { get; set; }
            public AmountCharge amount { get; set; }
            public PaymentResponse payment_response { get; set; }
            public PaymentMethodCharge payment_method { get; set; }
        }

        public class PaymentResponse
        {
            public string message { get; set; }
            public RawData raw_data { get; set; }
        }

        public class RawData
        {
            public string authorization_code { get; set; }
        }

        #endregion

        #region Juros do cartão

        /// <summary>The gateway's card fees (GET charges/fees/calculate): for each brand its instalment plans.</summary>
        public class Juros
        {
            public MetodosJuros payment_methods { get; set; }
        }

        public class MetodosJuros
        {
            /// <summary>By brand (visa, mastercard...).</summary>
            public Dictionary<string, BandeiraJuros> credit_card { get; set; }
        }

        public class BandeiraJuros
        {
            public List<PlanoParcelas> installment_plans { get; set; }
        }

        public class PlanoParcelas
        {
            public int installments { get; set; }
            /// <summary>In cents.</summary>
            public int installment_value { get; set; }
            public bool interest_free { get; set; }
            public AmountJuros amount { get; set; }
        }

        public class AmountJuros
        {
            /// <summary>Total in cents, with the interest.</summary>
            public int value { get; set; }
        }

        #endregion

        /// <summary>
        /// The back office's accounts for a gateway account (its Integrador row, e.g. PGS_VISA_MASTERCARD,
        /// PIX, CIELO): "briverix", the operator (cards) or own account (Pix) the payment is booked to,
        /// and "agrupamento", its payment grouping (0 when none).
        /// </summary>
        public static Dictionary<string, object> BuscarTipoPagamento(string conta)
        {
            Dictionary<string, string> tipo = funcoes.BuscarTipoPagamento(conta);
            if (!tipo.ContainsKey("onasys"))
                throw new Exception("Conta de pagamento " + conta + " não cadastrada");
            return new Dictionary<string, object>
            {
                { "briverix", Convert.ToInt32(tipo["onasys"]) },
                { "agrupamento", string.IsNullOrEmpty(tipo["agrupamento"]) ? 0 : Convert.ToInt32(tipo["agrupamento"]) },
            };
        }

        /// <summary>
        /// Saves a paid gateway order (the JSON of GET /orders/{id}) as a payment of its link's sale:
        /// the first PAID charge becomes a cartoesdavenda row (card: by brand's operator, fee by
        /// instalments; Pix: the PIX account) and the link becomes PAGO with it. alerta tells what
        /// happened; an order without a link or already saved is left as it is.
        /// </summary>
        public static void SalvarPagamentoPagSeguro(string json, ref string alerta)
        {
            ResponseOrder order = JsonConvert.DeserializeObject<ResponseOrder>(json);
            Charge charge = order.charges?.FirstOrDefault(c => c.status == "PAID");
            if (charge == null)
            {
                alerta = "Pedido " + order.id + " sem pagamento";
                return;
            }

            cCartoesDaVenda pagamento = new cCartoesDaVenda();
            cPagamentosPixPagSeguro link = new cPagamentosPixPagSeguro(pagamento.trasacao);
            try
            {
                link.addWhere("reference", order.id);
                link.CarregarObj();
                if (!link.temregistro)
                {
                    pagamento.cancelaTransacao();
                    alerta = "Pedido " + order.id + " sem link de pagamento";
                    return;
                }
                if (link.status == "PAGO" || link.idLancamento > 0)
                {
                    pagamento.cancelaTransacao();
                    alerta = "Pedido " + order.id + " já importado";
                    return;
                }

                bool pix = charge.payment_method?.card == null;
                string bandeira = pix ? "" : (charge.payment_method.card.brand ?? "").ToLower();
                string conta = pix ? "PIX" : bandeira.Contains("mastercard") || bandeira.Contains("visa") ? "PGS_VISA_MASTERCARD" : "PGS_OUTRAS";
                Dictionary<string, object> operadora = BuscarTipoPagamento(conta);
                int parcelas = pix ? 1 : Math.Max(charge.payment_method.installments, 1);
                decimal valor = Convert.ToDecimal(charge.amount.value) / 100;

                decimal taxaCC = 0;
                using (cTaxasJurosOperCC taxa = new cTaxasJurosOperCC())
                {
                    taxa.addWhere("idparcela", parcelas);
                    taxa.addWhere("idoperadora", operadora["briverix"]);
                    taxa.CarregarObj();
                    if (taxa.temregistro)
                        taxaCC = Math.Round(valor * taxa.ntaxaoperacao / 100, 2);
                    pagamento.nTaxaAntecip = taxa.ntaxaantecipacao;
                    pagamento.nTaxaCC = taxa.ntaxaoperacao;
                }

                if (pix)
                {
                    pagamento.idContaContabil = Convert.ToInt32(operadora["briverix"]);
                    pagamento.dsAutorizacao = "PIX " + order.id;
                    pagamento.dsnome = charge.payment_method?.pix?.holder?.name?.Trim() ?? order.customer?.name;
                    pagamento.nNumeroCartao = pagamento.dsnome;
                }
                else
                {
                    pagamento.IdOperadora = Convert.ToInt32(operadora["briverix"]);
                    pagamento.dsAutorizacao = charge.payment_response?.raw_data?.authorization_code;
                    pagamento.dsnome = charge.payment_method.card.holder?.name;
                    pagamento.dsTipo = "C";
                    pagamento.nNumeroCartao = charge.payment_method.card.first_digits + "******" + charge.payment_method.card.last_digits;
                }
                pagamento.idAgrupamentoPagamento = Convert.ToInt32(operadora["agrupamento"]);
                pagamento.tpConta = 1;
                pagamento.idMoeda = 1;
                pagamento.IdVenda = link.getValorAsInt("idVenda");
                pagamento.idUsuario = link.getValorAsInt("idUsuario");
                pagamento.dDataEmissao = charge.paid_at;
                pagamento.dPrimeiroVcto = charge.paid_at;
                pagamento.nNumParcelas = parcelas;
                pagamento.dscpfcnpj = order.customer?.tax_id;
                pagamento.dsemail = order.customer?.email;
                pagamento.nValorCartao = valor;
                pagamento.nValorCartaoMO = valor;
                pagamento.nValorLiquido = valor - taxaCC;
                pagamento.nValorLiquidoMO = valor - taxaCC;
                pagamento.localizador = charge.id;
                pagamento.InsertObj();

                link.status = "PAGO";
                link.idLancamento = pagamento.chave;
                link.dataCriacao = charge.paid_at;
                link.UpdateObj();
                pagamento.fechaTransacao();
                alerta = "Pedido " + order.id + " importado no pagamento " + link.idLancamento;
            }
            catch (Exception)
            {
                pagamento.cancelaTransacao();
                throw;
            }
        }
    }
}
