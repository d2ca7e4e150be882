/*
 * Turns each payment entry of a booking into payment records for a sale, choosing a branch by the
 * entry's upper-cased type description and, for some types, by its status and payment condition.
 * Before the loop it resets and then recomputes the class-wide JurosTaxas and descontoPagamento
 * from all entries, and uses one cVendasEmissivo to read the amount already billed to the sale.
 * Most branches look up settings with BuscarTipoPagamento, fill one Pagamentos object, add it to
 * the result and start a fresh one, and several of them also take an operator fee, read through
 * cTaxasJurosOperCC, off the gross amount. The gross amount of each record filled and added this
 * way is also summed into the shared pagamentoDiretoFornecedor. Store-credit entries instead go to
 * ContratoPagamentos and report their amount through the ref parameter pgtoCreditoLoja, without
 * adding a record.
 */
using System.Linq;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Web.Http;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        /// <summary>
        /// Reads reserva.Pagamentos in list order and returns the records built for it: one per
        /// accepted entry of the simple types, and one per card, financing item, bank slip or Pix
        /// item for the remaining types. Entries turned away by a status check add nothing. Besides
        /// the return value it writes venda.dsObservacoes2, the ref pgtoCreditoLoja and the class
        /// fields JurosTaxas, descontoPagamento and pagamentoDiretoFornecedor, so callers should
        /// read those after the call.
        /// </summary>
        private static List<Pagamentos> GerarPagamento(IntegracaoCompreFacil.ReservaCompreFacil reserva, VendasEmissivo venda, ref decimal pgtoCreditoLoja, IntegracaoCompreFacil.ParametrosManuais param, int operadora)
        {
            // cVenda serves only the due-date call and the billed-value lookup below; its
            // connection is closed once both are done.
            Seguranca.cVendasEmissivo cVenda = new Seguranca.cVendasEmissivo();
            // p is the record being filled. Each branch that adds it replaces it with a new
            // instance right after the Add, so the records added by those branches are distinct
            // objects.
            Pagamentos p = new Pagamentos();
            var pagamentos = new List<Pagamentos>();

            // JurosTaxas and pagamentoDiretoFornecedor are reset before any entry is read, so
            // totals from an earlier booking never carry over into this one.
            JurosTaxas = new IntegracaoCompreFacil.Juros();
            pagamentoDiretoFornecedor = 0;

            // Called statically with cVenda.trasacao, the sale's company, issue date and client,
            // and with zeros or empty strings for every other argument; its return value is not
            // kept.
            Seguranca.cVendasEmissivo.calculaDataVencimento(cVenda.trasacao, venda.idEmpresa,
                            venda.dDataEmissao, 0, venda.idCliente, "", "", 0, 0, 0, 0, 0, 0, 0, 0, 0, "");

            decimal valorPgtoCredito = 0.00M;
            // The lookup runs only for a positive param.Venda. Otherwise valorPgtoCredito stays 0
            // and the credit branch adds only the entry's own amount.
            if (param.Venda > 0)
            {
                valorPgtoCredito = cVenda.BuscarValorFaturadoDaVenda(param.Venda);
            }
            // Closed only after both uses of cVenda, since the billed-value lookup above still
            // needs it.
            cVenda.fechaConexao();


            int idPagamento = 0;

            decimal pgtoTotal = 0.00M;
            var dadosSettings = new Dictionary<string, string>();
            // Adds up the negative Juros values and flips the sign, leaving out entries whose
            // payment form is exactly "Pagamento Agencia" (compared without upper-casing).
            // Example: Juros of -10 and -5 on two card entries plus +8 on a third gives a
            // descontoPagamento of 15.
            descontoPagamento = Convert.ToDecimal(reserva.Pagamentos.Where(x => x.Juros < 0 && x.CondicaoPagamento.FormaPagamento.Descricao != "Pagamento Agencia").Sum(x => x.Juros)) * -1;
            // Groups the entries that have positive Juros by TipoDesc and keeps the sums of the
            // first group, in order of first appearance. Example: type A with Juros 5, type B with
            // 3, then type A with 2 gives juros 7; type B is not counted.
            JurosTaxas = reserva.Pagamentos.Where(x => x.Juros > 0).GroupBy(x => x.TipoDesc)
            .Select(z => new IntegracaoCompreFacil.Juros { juros = z.Sum(x => x.Juros), taxas = z.Sum(x => x.Taxas) }).FirstOrDefault();
            // FirstOrDefault gives null when no entry has positive Juros, so zeros are stored in
            // place of a missing value.
            if (JurosTaxas == null)
            {
                JurosTaxas = new IntegracaoCompreFacil.Juros { juros = 0, taxas = 0 };
            }
            // Index-based loop over every entry; each branch reads the current entry as
            // reserva.Pagamentos[f].
            for (int f = 0; f < reserva.Pagamentos.Count; f++)
            {
                // Matching uses the upper-cased TipoDesc, so "pix" and "Pix" both reach the PIX
                // case, while the deposit label must also carry its accents to match.
                switch (reserva.Pagamentos[f].TipoDesc.ToUpper())
                {
                    // These types are paid with store credit or billed to the agency, unless the
                    // payment condition is "FATURADO | BOLETO", which is handled as a record of
                    // its own.
                    case "COMISSAO":
                    case "CONTA CORRENTE":
                    case "CUENTA CORRIENTE":
                    case "PAGAMENTO AGENCIA":
                    case "FATURADO":

                        //Faturado | Boleto -> Financiamento
                        if (reserva.Pagamentos[f].CondicaoPagamento.Descricao.ToUpper() == "FATURADO | BOLETO")
                        {
                            // Only a CONFIRMADO entry produces a record. Any other status skips
                            // the entry through the continue below, so it also leaves
                            // pgtoCreditoLoja and pgtoTotal untouched.
                            if (reserva.Pagamentos[f].StatusDesc == "CONFIRMADO")
                            {
                                // Settings are keyed by the payment condition description here,
                                // not by the type description.
                                dadosSettings = BuscarTipoPagamento(reserva.Pagamentos[f].CondicaoPagamento.Descricao.ToUpper());

                                Seguranca.cTaxasJurosOperCC contaCorrente = new Seguranca.cTaxasJurosOperCC();
                                decimal taxas = 0;
                                decimal valorOriginal = System.Convert.ToDecimal(reserva.Pagamentos[f].Valor);
                                // A briverix of 0 in the settings means there is no fixed
                                // operator, so the sale's client id is used as the operator
                                // instead.
                                var idOperadora = Convert.ToInt32(dadosSettings["briverix"]) == 0 ? venda.idCliente : Convert.ToInt32(dadosSettings["briverix"]);
                                // The fee row is picked by installment count and operator id. When
                                // no row matches, temregistro is false and no fee is taken.
                                contaCorrente.addWhere("idparcela", reserva.Pagamentos[f].CondicaoPagamento.Parcelas);
                                contaCorrente.addWhere("idoperadora", idOperadora);
                                contaCorrente.CarregarObj();
                                contaCorrente.fechaConexao();
                                if (contaCorrente.temregistro)
                                {
                                    // The operator rate is a percentage. Example: 1000 at 2.5
                                    // gives a fee of 25 and a net amount of 975.
                                    taxas = valorOriginal * (contaCorrente.ntaxaoperacao / 100);
                                }

                                idPagamento = reserva.Pagamentos[f].Id;
                                double pagejuros = 0;
                                decimal vlLiquido = valorOriginal - taxas;

                                // The reservation's payment date is used as the transaction date
                                // for this type, and also as first due date and due day below.
                                DateTime dDataTransacao = Convert.ToDateTime(reserva.DataPagamento);

                                // The grouping id is read from the settings as text and converted,
                                // so a missing key or non-numeric value throws here.
                                p.idAgrupamentoPagamento = Convert.ToInt32(dadosSettings["agrupamento"]);
                                p.IdOperadora = idOperadora;
                                p.nNumParcelas = reserva.Pagamentos[f].CondicaoPagamento.Parcelas;
                                p.nTaxaCC = Convert.ToDouble(contaCorrente.ntaxaoperacao);
                                p.nTaxaAntecip = Convert.ToDouble(contaCorrente.ntaxaantecipacao);
                                p.nValorCartao = Convert.ToDouble(valorOriginal);// pagamento válido
                                p.nValorCartaoMO = p.nValorCartao;
                                // Adds the gross amount of this record to the class-wide supplier
                                // total that was reset at the start of the call.
                                pagamentoDiretoFornecedor += Convert.ToDecimal(p.nValorCartao);
                                p.nValorLiquido = Convert.ToDouble(vlLiquido);
                                p.nValorLiquidoMO = p.nValorLiquido;
                                p.dsTipo = "";
                                // A transaction date equal to DateTime.MinValue falls back to the
                                // reservation's DataPagamento.Value.
                                p.dDataEmissao = dDataTransacao.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : dDataTransacao;
                                p.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                                p.idMoeda = 1;
                                p.nCambio = 0;
                                p.tpConta = 1;
                                // Payer first name and surname joined with a single space.
                                p.dsnome = reserva.Pagamentos[f].PaxPagante.Nome + " " + reserva.Pagamentos[f].PaxPagante.Sobrenome;
                                p.dsemail = reserva.Pagamentos[f].PaxPagante.Email;
                                p.dstelefone = reserva.Pagamentos[f].PaxPagante.Celular;
                                // Day of the month of the payment date; a payment on the 15th
                                // gives 15.
                                p.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                                // The reservation id, as text, links each record back to its
                                // booking.
                                p.localizador = reserva.Id.ToString();
                                p.juros = Convert.ToDouble(pagejuros);
                                pagamentos.Add(p);
                                // A fresh object, so the next entry does not overwrite the record
                                // just added.
                                p = new Pagamentos();
                                // Skips the store-credit handling below, which applies only to
                                // entries that are not "FATURADO | BOLETO".
                                continue;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // Each credit entry restarts pgtoTotal from the amount already billed to
                        // the sale and then adds its own amount, so the total reflects the billed
                        // amount plus the last credit entry.
                        if (param.Venda > 0)
                        {
                            pgtoTotal = valorPgtoCredito;
                        }
                        // Overwritten, not summed, across credit entries: entries of 100 and then
                        // 50 leave the caller's pgtoCreditoLoja at 50.
                        pgtoCreditoLoja = Convert.ToDecimal(reserva.Pagamentos[f].Valor);

                        pgtoTotal += pgtoCreditoLoja;

                        idPagamento = reserva.Pagamentos[f].Id;
                        // Agency-paid entries write their upper-cased payment form into
                        // venda.dsObservacoes2, visible to the caller through venda.
                        if (reserva.Pagamentos[f].CondicaoPagamento.FormaPagamento.Descricao.ToUpper() == "PAGAMENTO AGENCIA")
                        {
                            venda.dsObservacoes2 = reserva.Pagamentos[f].CondicaoPagamento.FormaPagamento.Descricao.ToUpper();
                        }


                        // Passes true for credit entries. p is neither added nor replaced here, so
                        // whatever ContratoPagamentos leaves on p is where the next record filled
                        // in this loop starts.
                        ContratoPagamentos(reserva, idPagamento, p, true);
                        break;
                    case "DEPÓSITO/TRANSFERÊNCIA BANCÁRIA":
                        // Deposits need the status APROVADO, not CONFIRMADO; other statuses add
                        // nothing for this entry.
                        if (reserva.Pagamentos[f].StatusDesc == "APROVADO")
                        {
                            // Settings are keyed by the upper-cased type description.
                            dadosSettings = BuscarTipoPagamento(reserva.Pagamentos[f].TipoDesc.ToUpper());

                            Seguranca.cTaxasJurosOperCC contaCorrente = new Seguranca.cTaxasJurosOperCC();
                            contaCorrente.addWhere("idparcela", reserva.Pagamentos[f].CondicaoPagamento.Parcelas);
                            // The operator id is passed as the settings text, not converted to a
                            // number as in the billed-slip branch.
                            contaCorrente.addWhere("idoperadora", dadosSettings["briverix"]);
                            contaCorrente.CarregarObj();
                            contaCorrente.fechaConexao();

                            idPagamento = reserva.Pagamentos[f].Id;
                            int pagejuros = 0;
                            // Called before the fields below are set, so any field that it and
                            // this branch both assign ends with the value assigned here.
                            ContratoPagamentos(reserva, idPagamento, p, false);
                            decimal taxas = 0;
                            decimal valorOriginal = Convert.ToDecimal(reserva.Pagamentos[f].Valor);
                            if (contaCorrente.temregistro)
                            {
                                taxas = valorOriginal * (contaCorrente.ntaxaoperacao / 100);
                            }
                            decimal vlLiquido = valorOriginal - taxas;

                            DateTime dDataTransacao = Convert.ToDateTime(reserva.DataPagamento);

                            p.idAgrupamentoPagamento = Convert.ToInt32(dadosSettings["agrupamento"]);
                            // The ledger account is a fixed number for deposits rather than a
                            // settings value, and no operator id is stored.
                            p.idContaContabil = 136;
                            p.nNumParcelas = reserva.Pagamentos[f].CondicaoPagamento.Parcelas;
                            p.nTaxaCC = Convert.ToDouble(contaCorrente.ntaxaoperacao);
                            p.nTaxaAntecip = Convert.ToDouble(contaCorrente.ntaxaantecipacao);
                            p.nValorCartao = Convert.ToDouble(valorOriginal);// pagamento válido
                            p.nValorCartaoMO = p.nValorCartao;
                            pagamentoDiretoFornecedor += Convert.ToDecimal(p.nValorCartao);
                            p.nValorLiquido = Convert.ToDouble(vlLiquido);
                            p.nValorLiquidoMO = p.nValorLiquido;
                            p.dsTipo = "";
                            p.dDataEmissao = dDataTransacao.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : dDataTransacao;
                            p.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                            p.idMoeda = 1;
                            p.nCambio = 0;
                            p.tpConta = 1;
                            // Unlike the other branches, deposits set no payer name, email or
                            // phone.
                            p.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                            p.localizador = reserva.Id.ToString();
                            p.juros = Convert.ToDouble(pagejuros);
                            pagamentos.Add(p);
                            p = new Pagamentos();
                        }
                        break;
                    case "A VISTA":
                        // Cash entries need CONFIRMADO; the fee lookup and record layout match the
                        // deposit branch, except that payer contact details are filled and no
                        // ledger account is set.
                        if (reserva.Pagamentos[f].StatusDesc == "CONFIRMADO")
                        {
                            dadosSettings = BuscarTipoPagamento(reserva.Pagamentos[f].TipoDesc.ToUpper());

                            Seguranca.cTaxasJurosOperCC contaCorrente = new Seguranca.cTaxasJurosOperCC();
                            decimal taxas = 0;
                            decimal valorOriginal = Convert.ToDecimal(reserva.Pagamentos[f].Valor);
                            contaCorrente.addWhere("idparcela", reserva.Pagamentos[f].CondicaoPagamento.Parcelas);
                            // The operator id only selects the fee row; p.IdOperadora is not set
                            // in this branch.
                            contaCorrente.addWhere("idoperadora", dadosSettings["briverix"]);
                            contaCorrente.CarregarObj();
                            contaCorrente.fechaConexao();
                            if (contaCorrente.temregistro)
                            {
                                taxas = valorOriginal * (contaCorrente.ntaxaoperacao / 100);
                            }

                            idPagamento = reserva.Pagamentos[f].Id;
                            int pagejuros = 0;
                            decimal vlLiquido = valorOriginal - taxas;

                            DateTime dDataTransacao = Convert.ToDateTime(reserva.DataPagamento);

                            p.idAgrupamentoPagamento = Convert.ToInt32(dadosSettings["agrupamento"]);
                            p.nNumParcelas = reserva.Pagamentos[f].CondicaoPagamento.Parcelas;
                            p.nTaxaCC = Convert.ToDouble(contaCorrente.ntaxaoperacao);
                            p.nTaxaAntecip = Convert.ToDouble(contaCorrente.ntaxaantecipacao);
                            p.nValorCartao = Convert.ToDouble(valorOriginal);// pagamento válido
                            p.nValorCartaoMO = p.nValorCartao;
                            pagamentoDiretoFornecedor += Convert.ToDecimal(p.nValorCartao);
                            p.nValorLiquido = Convert.ToDouble(vlLiquido);
                            p.nValorLiquidoMO = p.nValorLiquido;
                            p.dsTipo = "";
                            p.dDataEmissao = dDataTransacao.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : dDataTransacao;
                            p.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                            p.idMoeda = 1;
                            p.nCambio = 0;
                            p.tpConta = 1;
                            p.dsnome = reserva.Pagamentos[f].PaxPagante.Nome + " " + reserva.Pagamentos[f].PaxPagante.Sobrenome;
                            p.dsemail = reserva.Pagamentos[f].PaxPagante.Email;
                            p.dstelefone = reserva.Pagamentos[f].PaxPagante.Celular;
                            p.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                            p.localizador = reserva.Id.ToString();
                            p.juros = Convert.ToDouble(pagejuros);
                            pagamentos.Add(p);
                            p = new Pagamentos();
                        }
                        break;
                    case "PAYPAL":
                        if (reserva.Pagamentos[f].StatusDesc == "CONFIRMADO")
                        {
                            // Settings are keyed by the payment condition description, and there
                            // is no operator fee lookup for this type.
                            dadosSettings = BuscarTipoPagamento(reserva.Pagamentos[f].CondicaoPagamento.Descricao.ToUpper());

                            // taxas stays 0, so the net amount equals the gross amount and both
                            // rates are stored as 0.
                            decimal taxas = 0;
                            decimal valorOriginal = Convert.ToDecimal(reserva.Pagamentos[f].Valor);

                            idPagamento = reserva.Pagamentos[f].Id;
                            int pagejuros = 0;
                            decimal vlLiquido = valorOriginal - taxas;

                            DateTime dDataTransacao = Convert.ToDateTime(reserva.DataPagamento);

                            p.idAgrupamentoPagamento = Convert.ToInt32(dadosSettings["agrupamento"]);
                            p.IdOperadora = Convert.ToInt32(dadosSettings["briverix"]);
                            p.nNumParcelas = reserva.Pagamentos[f].CondicaoPagamento.Parcelas;
                            p.nTaxaCC = 0;
                            p.nTaxaAntecip = 0;
                            p.nValorCartao = Convert.ToDouble(valorOriginal);// pagamento válido
                            p.nValorCartaoMO = p.nValorCartao;
                            pagamentoDiretoFornecedor += Convert.ToDecimal(p.nValorCartao);
                            p.nValorLiquido = Convert.ToDouble(vlLiquido);
                            p.nValorLiquidoMO = p.nValorLiquido;
                            p.dsTipo = "";
                            p.dDataEmissao = dDataTransacao.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : dDataTransacao;
                            p.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                            p.idMoeda = 1;
                            p.nCambio = 0;
                            p.tpConta = 1;
                            // No card number applies here, so the card-number field holds "0".
                            p.nNumeroCartao = "0";
                            p.dsnome = reserva.Pagamentos[f].PaxPagante.Nome + " " + reserva.Pagamentos[f].PaxPagante.Sobrenome;
                            p.dsemail = reserva.Pagamentos[f].PaxPagante.Email;
                            p.dstelefone = reserva.Pagamentos[f].PaxPagante.Celular;
                            p.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                            p.localizador = reserva.Id.ToString();
                            p.juros = Convert.ToDouble(pagejuros);
                            pagamentos.Add(p);
                            p = new Pagamentos();
                        }
                        break;
                    case "PIX":
                        // Built by Pagamentos.Pix from the entry, payment date and reservation id.
                        // This case adds nothing to pagamentoDiretoFornecedor and does not replace
                        // p.
                        pagamentos.Add(p.Pix(reserva.Pagamentos[f], reserva.DataPagamento, reserva.Id));
                        break;
                    case "INVOICE UNITED STATES - PAYMENT WIRE":
                    case "INVOICE CANADA - PAYMENT WIRE":
                    case "CONFIRMACAO_TERCEIROS":
                        // Wire and third-party entries need APROVADO; other statuses add nothing.
                        if (reserva.Pagamentos[f].StatusDesc == "APROVADO")
                        {
                            // Settings are keyed by the payment condition description, not by the
                            // type description.
                            dadosSettings = BuscarTipoPagamento(reserva.Pagamentos[f].CondicaoPagamento.Descricao.ToUpper());

                            Seguranca.cTaxasJurosOperCC contaCorrente = new Seguranca.cTaxasJurosOperCC();
                            contaCorrente.addWhere("idparcela", reserva.Pagamentos[f].CondicaoPagamento.Parcelas);
                            contaCorrente.addWhere("idoperadora", dadosSettings["briverix"]);
                            contaCorrente.CarregarObj();
                            contaCorrente.fechaConexao();

                            idPagamento = reserva.Pagamentos[f].Id;
                            int pagejuros = 0;
                            ContratoPagamentos(reserva, idPagamento, p, false);

                            decimal taxas = 0;

                            // pagejuros is 0 in this branch, so valorOriginal equals the entry's
                            // Valor: 500 stays 500.
                            decimal valorOriginal = Convert.ToDecimal(reserva.Pagamentos[f].Valor) + Convert.ToDecimal(pagejuros);
                            if (contaCorrente.temregistro)
                            {
                                // Same percentage fee as the other branches: 500 at 2 gives a fee
                                // of 10 and a net amount of 490.
                                taxas = valorOriginal * (contaCorrente.ntaxaoperacao / 100);
                            }

                            decimal vlLiquido = valorOriginal - taxas;

                            DateTime dDataTransacao = Convert.ToDateTime(reserva.DataPagamento);

                            p.idAgrupamentoPagamento = Convert.ToInt32(dadosSettings["agrupamento"]);
                            // For wire and third-party payments, briverix is stored as the
                            // accounting account and not as the operator.
                            p.idContaContabil = Convert.ToInt32(dadosSettings["briverix"]);
                            p.nNumParcelas = reserva.Pagamentos[f].CondicaoPagamento.Parcelas;
                            p.nTaxaCC = Convert.ToDouble(contaCorrente.ntaxaoperacao);
                            p.nTaxaAntecip = Convert.ToDouble(contaCorrente.ntaxaantecipacao);
                            p.nValorCartao = Convert.ToDouble(valorOriginal);// pagamento válido
                            p.nValorCartaoMO = p.nValorCartao;
                            pagamentoDiretoFornecedor += Convert.ToDecimal(p.nValorCartao);
                            p.nValorLiquido = Convert.ToDouble(vlLiquido);
                            p.nValorLiquidoMO = p.nValorLiquido;
                            p.dsTipo = "";
                            p.dDataEmissao = dDataTransacao.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : dDataTransacao;
                            p.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                            p.idMoeda = 1;
                            p.nCambio = 0;
                            p.tpConta = 1;
                            p.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                            p.localizador = reserva.Id.ToString();
                            p.juros = Convert.ToDouble(pagejuros);
                            pagamentos.Add(p);
                            p = new Pagamentos();
                        }
                        break;
                    default: // Cartão de crédito e Financiamento & Boleto
                        // Every entry that reaches the default case adds its Valor here, before
                        // any status check.
                        pgtoTotal += Convert.ToDecimal(reserva.Pagamentos[f].Valor);
                        // The first non-empty collection decides how the entry is recorded,
                        // checked in the order cards, financing, bank slips, Pix.
                        if (reserva.Pagamentos[f].Cartoes.Any())
                        {
                            for (int c = 0; c < reserva.Pagamentos[f].Cartoes.Count; c++)
                            {
                                // The status belongs to the payment entry, not the card, so either
                                // every card of the entry yields a record or none does.
                                if (reserva.Pagamentos[f].StatusDesc == "APROVADO")
                                {
                                    string operadoraDesc = reserva.Pagamentos[f].Cartoes[c].WebServiceDesc;
                                    // For the Mercado Pago, PagSeguro and Barte gateways the
                                    // gateway name selects the settings; for any other gateway the
                                    // card brand does.
                                    operadoraDesc =
                                        operadoraDesc == "Mercado Pago" ? operadoraDesc :
                                        operadoraDesc == "PagSeguro" ? operadoraDesc :
                                        operadoraDesc == "Barte" ? operadoraDesc :
                                        reserva.Pagamentos[f].Cartoes[c].Bandeira;

                                    dadosSettings = BuscarTipoPagamento(operadoraDesc);

                                    Seguranca.cTaxasJurosOperCC contaCorrente = new Seguranca.cTaxasJurosOperCC();
                                    contaCorrente.addWhere("idparcela", reserva.Pagamentos[f].CondicaoPagamento.Parcelas);
                                    contaCorrente.addWhere("idoperadora", dadosSettings["briverix"]);
                                    contaCorrente.CarregarObj();
                                    contaCorrente.fechaConexao();

                                    idPagamento = reserva.Pagamentos[f].Id;
                                    // Only Juros of -1 or less is reported, through
                                    // Utils.OnException with BadRequest; a value such as -0.5
                                    // passes and lowers the gross amount.
                                    if (reserva.Pagamentos[f].Juros <= -1d)
                                    {
                                        Utils.OnException(reserva, $"#Pagamento Cartões Inválido - Juros Negativo: {reserva.Pagamentos[f].Juros}", HttpStatusCode.BadRequest, true);
                                    }
                                    var pagejuros = reserva.Pagamentos[f].Juros;
                                    var taxa = reserva.Pagamentos[f].Taxas;
                                    ContratoPagamentos(reserva, idPagamento, p, false);
                                    double taxas = 0;
                                    // Gross is the entry value plus charges and interest. Example:
                                    // 1000 + 20 + 50 gives 1070; at a 3% rate the fee is 32.10 and
                                    // the net amount is 1037.90.
                                    double valorOriginal = reserva.Pagamentos[f].Valor + taxa + pagejuros;
                                    if (contaCorrente.temregistro)
                                    {
                                        // The decimal rate is divided by 100 and converted to
                                        // double, because this branch does its arithmetic in
                                        // double.
                                        taxas = valorOriginal * Convert.ToDouble(contaCorrente.ntaxaoperacao / 100);
                                    }
                                    double vlLiquido = valorOriginal - taxas;

                                    // The card's own transaction date is used; a default date
                                    // falls back to the reservation's payment date two lines
                                    // below.
                                    DateTime dDataTransacao = reserva.Pagamentos[f].Cartoes[c].DateTransacao;

                                    p.idAgrupamentoPagamento = Convert.ToInt32(dadosSettings["agrupamento"]);
                                    p.IdOperadora = Convert.ToInt32(dadosSettings["briverix"]);
                                    p.nNumParcelas = reserva.Pagamentos[f].CondicaoPagamento.Parcelas;
                                    p.nTaxaCC = Convert.ToDouble(contaCorrente.ntaxaoperacao);
                                    p.nTaxaAntecip = Convert.ToDouble(contaCorrente.ntaxaantecipacao);
                                    p.nValorCartao = valorOriginal;
                                    p.nValorCartaoMO = p.nValorCartao;
                                    pagamentoDiretoFornecedor += Convert.ToDecimal(p.nValorCartao);
                                    p.nValorLiquido = Convert.ToDouble(vlLiquido);
                                    p.nValorLiquidoMO = p.nValorLiquido;
                                    p.dsTipo = "C";
                                    p.dDataEmissao = dDataTransacao.Equals(Convert.ToDateTime("0001-01-01")) ? reserva.DataPagamento.Value : dDataTransacao;
                                    p.dPrimeiroVcto = Convert.ToDateTime(reserva.DataPagamento);
                                    p.nNumeroCartao = reserva.Pagamentos[f].Cartoes[c].Numero;
                                    p.dsAutorizacao = !string.IsNullOrEmpty(reserva.Pagamentos[f].Cartoes[c].ExtrasIntegrador) ? reserva.Pagamentos[f].Cartoes[c].ExtrasIntegrador : "";
                                    // Keeps the text before the first slash of the integrator
                                    // extras: "ABC123/XYZ" gives "ABC123", and empty input stays
                                    // empty.
                                    p.dsAutorizacao = p.dsAutorizacao.Length > 0 ? p.dsAutorizacao.Split('/')[0] : "";
                                    p.idMoeda = 1;
                                    p.nCambio = 0;
                                    p.tpConta = 1;
                                    // The cardholder name is used here, not the payer's name.
                                    p.dsnome = reserva.Pagamentos[f].Cartoes[c].Nome;
                                    p.nDiaVencimentoCC = Convert.ToDateTime(reserva.DataPagamento).Day;
                                    p.localizador = reserva.Id.ToString();
                                    p.juros = Convert.ToDouble(pagejuros);
                                    pagamentos.Add(p);
                                    p = new Pagamentos();
                                }
                            }
                            // Skips the other collections and the final else, so an entry with
                            // cards is never also reported as having no payment type.
                            continue;
                        }
                        else if (reserva.Pagamentos[f].Financiamentos.Any())
                        {
                            for (int c = 0; c < reserva.Pagamentos[f].Financiamentos.Count; c++)
                            {
                                // Each financing item reads the "Financiamento" settings and calls
                                // ContratoPagamentos before its own fields are set.
                                dadosSettings = BuscarTipoPagamento("Financiamento");

                                Seguranca.cTaxasJurosOperCC contaCorrente = new Seguranca.cTaxasJurosOperCC();
                                idPagamento = reserva.Pagamentos[f].Id;
                                ContratoPagamentos(reserva, idPagamento, p, false);

                                // The fee row uses the installment count of the financing item,
                                // while nNumParcelas below comes from the payment condition.
                                contaCorrente.addWhere("idparcela", reserva.Pagamentos[f].Financiamentos[c].Parcelas);
                                contaCorrente.addWhere("idoperadora", dadosSettings["briverix"]);
                                contaCorrente.CarregarObj();
                                contaCorrente.fechaConexao();
                                decimal taxas = 0;
                                // The fee is taken from the amount with interest, and the down
                                // payment is stored separately below.
                                decimal valorOriginal = Convert.ToDecimal(reserva.Pagamentos[f].ValorComJuros);
                                decimal valorEntrada = Convert.ToDecimal(reserva.Pagamentos[f].Financiamentos[c].ValorEntrada);

                                decimal taxa = Convert.ToDecimal(reserva.Pagamentos[f].Taxas);

                                if (contaCorrente.temregistro)
                                {
                                    taxas = valorOriginal * (contaCorrente.ntaxaoperacao / 100);
                                }
                                // Example: ValorComJuros 1200 at a 2% rate gives a fee of 24 and a
                                // net amount of 1176.
                                decimal vlLiquido = valorOriginal - taxas;

                                if (reserva.Pagamentos[f].Juros <= -1d)
                                {
                                    Utils.OnException(reserva, $"#Pagamento Financiamento Inválido - Juros Negativo: {reserva.Pagamentos[f].Juros}", HttpStatusCode.BadRequest, true);
                                }
                                // Stores the absolute value of Juros: -0.5 becomes 0.5, and 3
                                // stays 3.
                                double pagejuros = (reserva.Pagamentos[f].Juros < 0 ? (reserva.Pagamentos[f].Juros) * -1 : (reserva.Pagamentos[f].Juros >= 0 ? reserva.Pagamentos[f].Juros : 0));

                                p.idAgrupamentoPagamento = Convert.ToInt32(dadosSettings["agrupamento"]);
                                p.IdOperadora = Convert.ToInt32(dadosSettings["briverix"]);
                                p.nNumParcelas = reserva.Pagamentos[f].CondicaoPagamento.Parcelas;
                                p.nTaxaCC = Convert.ToDouble(contaCorrente.ntaxaoperacao);
                                p.nTaxaAntecip = Convert.ToDouble(contaCorrente.ntaxaantecipacao);
                                // The gross amount adds Taxas, but the net amount above does not:
                                // with Taxas 30 the gross becomes 1230 while the net stays 1176.
                                p.nValorCartao = Convert.ToDouble(valorOriginal + taxa);
                                p.nValorCartaoMO = p.nValorCartao;
                                pagamentoDiretoFornecedor += Convert.ToDecimal(p.nValorCartao);
                                p.nValorLiquido = Convert.ToDouble(vlLiquido);
                                p.nValorLiquidoMO = p.nValorLiquido;
                                p.dsTipo = "C";
                                // The issue date is one calendar month before the first due date;
                                // AddMonths keeps the day, clamping to the month's last day, so a
                                // due date on the 31st after a 30-day month gives the 30th.
                                p.dDataEmissao = reserva.Pagamentos[f].Financiamentos[c].DataPrimeiroVencimento.AddMonths(-1);
                                p.dPrimeiroVcto = reserva.Pagamentos[f].Financiamentos[c].DataPrimeiroVencimento;
                                p.idMoeda = 1;
                                p.nCambio = 0;
                                p.tpConta = 1;
                                // The financing holder's CPF goes through RemoveCaracterEspeciais
                                // before it is stored.
                                p.dscpfcnpj = Seguranca.funcoes.RemoveCaracterEspeciais(reserva.Pagamentos[f].Financiamentos[c].CPF, true, true, true, true, false, false);
                                p.dsnome = reserva.Pagamentos[f].Financiamentos[c].Nome + " " + reserva.Pagamentos[f].Financiamentos[c].Sobrenome;
                                p.dsemail = reserva.Pagamentos[f].Financiamentos[c].Email;
                                p.dstelefone = reserva.Pagamentos[f].Financiamentos[c].Celular;
                                p.nDiaVencimentoCC = reserva.Pagamentos[f].Financiamentos[c].DataPrimeiroVencimento.Day;
                                p.localizador = reserva.Id.ToString();
                                p.juros = Convert.ToDouble(pagejuros);
                                // Only financing records carry the down payment.
                                p.ValorEntrada = Convert.ToDouble(valorEntrada);
                                pagamentos.Add(p);
                                p = new Pagamentos();
                            }
                            continue;
                        }
                        else if (reserva.Pagamentos[f].Boletos.Any())
                        {
                            // Each bank slip is a separate record with its own digitable line, due
                            // dates and amount.
                            foreach (var boleto in reserva.Pagamentos[f].Boletos)
                            {
                                // Each bank slip reads the "Boletos" settings and calls
                                // ContratoPagamentos with the shared p before its own fields are
                                // set.
                                dadosSettings = BuscarTipoPagamento("Boletos");

                                idPagamento = reserva.Pagamentos[f].Id;
                                ContratoPagamentos(reserva, idPagamento, p, false);

                                decimal valorOriginal = Convert.ToDecimal(boleto.Valor);
                                // Bank slips have no operator fee, so the net amount equals the
                                // slip value.
                                decimal vlLiquido = valorOriginal;

                                string CPF = reserva.Pagamentos[f].PaxPagante.CPF;
                                // A null CPF is turned into an empty string before it is passed to
                                // RemoveCaracterEspeciais.
                                CPF = string.IsNullOrEmpty(CPF) ? "" : CPF;

                                p.idAgrupamentoPagamento = Convert.ToInt32(dadosSettings["agrupamento"]);
                                p.idContaContabil = Convert.ToInt32(dadosSettings["briverix"]);
                                // The slip's digitable line is stored in the card-number field.
                                p.nNumeroCartao = boleto.LinhaDigitavel;
                                p.nNumParcelas = reserva.Pagamentos[f].CondicaoPagamento.Parcelas;
                                p.nTaxaCC = 0;
                                p.nTaxaAntecip = 0;
                                p.nValorCartao = Convert.ToDouble(valorOriginal);// pagamento válido
                                p.nValorCartaoMO = p.nValorCartao;
                                pagamentoDiretoFornecedor += Convert.ToDecimal(p.nValorCartao);
                                p.nValorLiquido = Convert.ToDouble(vlLiquido);
                                p.nValorLiquidoMO = p.nValorLiquido;
                                p.dsTipo = "C";
                                // Issued on the reservation's payment date, and first due on the
                                // slip's own due date, whose day also becomes nDiaVencimentoCC.
                                p.dDataEmissao = Convert.ToDateTime(reserva.DataPagamento);
                                p.dPrimeiroVcto = Convert.ToDateTime(boleto.Vencimento);
                                p.idMoeda = 1;
                                p.nCambio = 0;
                                p.tpConta = 1;
                                p.localizador = reserva.Id.ToString();
                                p.dscpfcnpj = Seguranca.funcoes.RemoveCaracterEspeciais(CPF, true, true, true, true, false, false);
                                p.dsnome = reserva.Pagamentos[f].PaxPagante.Nome + " " + reserva.Pagamentos[f].PaxPagante.Sobrenome;
                                p.dsemail = reserva.Pagamentos[f].PaxPagante.Email;
                                // Bank slips and Pix items take the payer's Telefone, where the
                                // other branches take Celular.
                                p.dstelefone = reserva.Pagamentos[f].PaxPagante.Telefone;
                                p.nDiaVencimentoCC = Convert.ToDateTime(boleto.Vencimento).Day;
                                pagamentos.Add(p);
                                p = new Pagamentos();
                            }
                            continue;
                        }

                        else if (reserva.Pagamentos[f].PagamentoPixs.Any())
                        {
                            // One record per Pix charge on the entry, each using the "PIX"
                            // settings.
                            foreach (var boleto in reserva.Pagamentos[f].PagamentoPixs)
                            {
                                string operadoraDesc = reserva.Pagamentos[f].CondicaoPagamento.Descricao.ToUpper();

                                dadosSettings = BuscarTipoPagamento("PIX");

                                idPagamento = reserva.Pagamentos[f].Id;

                                // When present, ValorOriginal is text; dots are replaced by commas
                                // and the result is parsed with the current culture. Otherwise the
                                // entry's Valor is used. There is no fee, so net equals gross.
                                double valorOriginal = (!string.IsNullOrEmpty(boleto.ValorOriginal) ? Convert.ToDouble(boleto.ValorOriginal.Replace(".", ",")) : reserva.Pagamentos[f].Valor);
                                double vlLiquido = valorOriginal;

                                // The debtor CPF of the Pix charge is preferred, falling back to
                                // the payer's CPF.
                                string CPF = !string.IsNullOrEmpty(boleto.DevedorCpf) ? boleto.DevedorCpf : reserva.Pagamentos[f].PaxPagante.CPF;

                                p.idAgrupamentoPagamento = Convert.ToInt32(dadosSettings["agrupamento"]);
                                p.idContaContabil = Convert.ToInt32(dadosSettings["briverix"]);
                                // The transaction id goes in the card-number field and the Pix key
                                // in the authorization field.
                                p.nNumeroCartao = boleto.Txid;
                                p.dsAutorizacao = boleto.Chave;
                                p.nNumParcelas = reserva.Pagamentos[f].CondicaoPagamento.Parcelas;
                                p.nTaxaCC = 0;
                                p.nTaxaAntecip = 0;
                                p.nValorCartao = valorOriginal;// pagamento válido
                                p.nValorCartaoMO = p.nValorCartao;
                                pagamentoDiretoFornecedor += Convert.ToDecimal(p.nValorCartao);
                                p.nValorLiquido = vlLiquido;
                                p.nValorLiquidoMO = p.nValorLiquido;
                                p.dsTipo = "C";
                                p.dDataEmissao = Convert.ToDateTime(reserva.DataPagamento);
                                // The first due date is the entry's creation time from Alteracoes,
                                // and its day becomes nDiaVencimentoCC below.
                                p.dPrimeiroVcto = Convert.ToDateTime(reserva.Pagamentos[f].Alteracoes.CriadoEm);
                                p.idMoeda = 1;
                                p.nCambio = 0;
                                p.tpConta = 1;
                                p.localizador = reserva.Id.ToString();
                                p.dscpfcnpj = Seguranca.funcoes.RemoveCaracterEspeciais(CPF, true, true, true, true, false, false);
                                p.dsemail = reserva.Pagamentos[f].PaxPagante.Email;
                                p.dstelefone = reserva.Pagamentos[f].PaxPagante.Telefone;
                                if (reserva.Pagamentos[f].PagamentoPixs.Count > 0)
                                {
                                    // Every record of the entry takes the debtor name of the first
                                    // Pix charge, falling back to the payer's full name when that
                                    // name is empty.
                                    p.dsnome = !string.IsNullOrEmpty(reserva.Pagamentos[f].PagamentoPixs[0].DevedorNome) ? reserva.Pagamentos[f].PagamentoPixs[0].DevedorNome : reserva.Pagamentos[f].PaxPagante.Nome + " " + reserva.Pagamentos[f].PaxPagante.Sobrenome;
                                }
                                else
                                {
                                    p.dsnome = reserva.Pagamentos[f].PaxPagante.Nome + " " + reserva.Pagamentos[f].PaxPagante.Sobrenome;
                                }
                                p.nDiaVencimentoCC = p.dPrimeiroVcto.Day;
                                pagamentos.Add(p);
                                p = new Pagamentos();
                            }
                            continue;
                        }
                        else
                        {
                            // An entry of a default type with no cards, financing, slips or Pix
                            // charges is reported with PaymentRequired and adds no record.
                            Utils.OnException(reserva, $"#Não foi encontrado o tipo do pagamento", HttpStatusCode.PaymentRequired, true);
                        }
                        break;
                }
            }
            // Contains only the records built above; store-credit entries reach the caller through
            // pgtoCreditoLoja and ContratoPagamentos instead.
            return pagamentos;
        }
    }
}
