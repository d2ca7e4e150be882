/*
 * Turns a TravelCompositor booking into the records the sales import needs. One record is a single
 * card payment built from the booking's payment and its first passenger. The other is a sale
 * header filled from consultant, commercial and client lookups. GerarDadosVenda hands the
 * consultant it looks up back to the caller through its ref parameter. It also stores the computed
 * due date in the shared DataVencimento member before copying it into the sale.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web.Http;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        /// <summary>
        /// Returns 1 whatever list is passed; the passengers are not read.
        /// </summary>
        public static int QuantidadePaxTravelCompositor(List<Distribution> paxs)
        {
            return 1;
        }

        /// <summary>
        /// Builds a one-element list holding a card payment for the deferred amount. It throws when
        /// the booking has no payment, or when the first distribution has no person, because that
        /// person supplies the payer's name, email and phone.
        /// </summary>
        private static List<Pagamentos> GerarPagamentos(TravelCompositorBooking booking)
        {
            Pagamentos itens = new Pagamentos();
            List<Pagamentos> lst = new List<Pagamentos>();

            var pagamentoNaoPatrocinado = booking.payment;
            if (pagamentoNaoPatrocinado == null)
                throw new Exception("#Reserva " + booking.id + " sem pagamentos.");

            if (!booking.distribution.Any() || !booking.distribution[0].person.Any())
                throw new Exception("#Reserva " + booking.id + " sem dados do pax pagante.");

            Person p = booking.distribution[0].person[0];

            // Looks up integrator data for the payment system under the card service; only its
            // Agrupamento entry is used below.
            Dictionary<string, dynamic> servicoIntegrador = Integrador.PegarDadoIntegrador(pagamentoNaoPatrocinado.paymentSystem, ServicosPadroes["Cartao"], true);

            // The deferred amount serves as both the card value and the net value, with zero fees
            // and one installment, so a deferred amount of 500 gives 500 for both.
            decimal valorLiquido = Convert.ToDecimal(pagamentoNaoPatrocinado.deferredAmount);

            itens.pagamentoId = booking.payment.id;
            itens.idAgrupamentoPagamento = servicoIntegrador["Agrupamento"];
            itens.nNumParcelas = 1;
            itens.nTaxaCC = 0;
            itens.nTaxaAntecip = 0;
            itens.nValorCartao = pagamentoNaoPatrocinado.deferredAmount;
            itens.nValorCartaoMO = itens.nValorCartao;
            itens.nValorLiquido = Convert.ToDouble(valorLiquido);
            itens.nValorLiquidoMO = itens.nValorLiquido;
            itens.dsTipo = "C";
            // Without a second payment date the issue date falls back to the current time. Its day
            // of month then becomes the card due day, so an issue date on the 17th gives 17.
            itens.dDataEmissao = pagamentoNaoPatrocinado.secondPaymentDate == null ? DateTime.Now : Convert.ToDateTime(pagamentoNaoPatrocinado.secondPaymentDate);
            itens.nNumeroCartao = "";
            itens.dsAutorizacao = pagamentoNaoPatrocinado.orderNumber;
            itens.idMoeda = 1;
            itens.nCambio = 0;
            itens.tpConta = 1;
            itens.dsnome = p.name + " " + p.lastName;
            itens.dscpfcnpj = "";
            itens.dsemail = p.email;
            itens.dstelefone = p.phone;
            itens.nDiaVencimentoCC = itens.dDataEmissao.Day;
            itens.localizador = booking.id;

            itens.juros = 0;
            lst.Add(itens);

            itens = new Pagamentos();
            return lst;
        }

        /// <summary>
        /// Fills a sale header from the booking's user and agency. The consultor argument is
        /// replaced by the data found for the user's email before the other lookups run. Any
        /// exception is passed to Utils.OnException with the booking and BadRequest.
        /// </summary>
        private static VendasEmissivo GerarDadosVenda(TravelCompositorBooking booking, API.Controller.IntegradorController.Parametros parametros, ref Dictionary<string, dynamic> consultor)
        {
            VendasEmissivo itens = new VendasEmissivo();
            try
            {
                // An agency document number of "Not defined" becomes empty, so the commercial and
                // client lookups receive an empty CNPJ alongside the agency email.
                string cnpj = booking.user.agency.documentNumber == "Not defined" ? "" : booking.user.agency.documentNumber;
                DateTime dataVenda = PegarDataEmissao(booking);
                string email = booking.user.agency.email;
                consultor = Pessoas.BuscarDadosDoConsultor(booking.user.email);
                Dictionary<string, dynamic> comercial = Pessoas.BuscarDadosComercial(cnpj, email);
                Dictionary<string, dynamic> cliente = Pessoas.BuscarDadosCliente(cnpj, email);
                Dictionary<string, string> dadosTransacao = new Dictionary<string, string>();

                cParametrosContabeis contabil = new cParametrosContabeis();
                // The gerador is only needed for its trasacao when the due date is computed from
                // the consultant's unit, the sale date and the client; it is disposed right after.
                using (cVendasEmissivo gerador = new cVendasEmissivo())
                {
                    DataVencimento = cVendasEmissivo.calculaDataVencimento(gerador.trasacao, consultor["Unidade"], dataVenda, 0, cliente["Id"]);
                    dadosTransacao= contabil.CarregarParametrosUnidade(consultor["Unidade"]);
                }
                BuscarPercentualComissaoPromotor(cliente, dataVenda);

                itens.nSistema = 0;
                itens.nSituacao = cVendasEmissivo.RASCUNHO;
                // The import key prefixes the booking id with IF, so booking 123 becomes IF123.
                itens.nImportadorVenda = "IF" + booking.id;
                itens.dDataEmissao = DateTime.Now;
                itens.dDataContabil = dataVenda;
                // The advance percentage comes from the unit's accounting parameters loaded above,
                // stored as a string and converted to decimal here.
                itens.nPerAntecVenda = Convert.ToDecimal(dadosTransacao["nAntecVendasFaturadas"]);

                itens.idUsuario = consultor["IdUsuario"];
                itens.idCliente = cliente["Id"];
                itens.idEmissor = consultor["Id"];
                itens.idComercial = comercial["Id"];
                itens.idPromotor = Pessoas.BuscarDadosPromotor(cliente);
                itens.idEmpresa = consultor["Unidade"];

                // Records the import type followed by the current time in day/month/year
                // hour:minute:second form.
                itens.dsIncluiu = parametros.TipoImportacao + " - " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                itens.nparcelasCredLoja = 1;
                itens.dVencimentoUnico = DataVencimento;
                itens.dsSolicitante = booking.user.name;
                itens.dsObservacoes1 = itens.dsSolicitante;
                // When the client's name contains DEFINIR, the agency name goes into the second
                // observation; otherwise that observation is left empty.
                itens.dsObservacoes2 = cliente["Nome"].Contains("DEFINIR") ? booking.user.agency.name : "";
            }
            catch (Exception eT)
            {
                Utils.OnException(booking, "#Gerar Venda InfoTravel - " + eT.Message, HttpStatusCode.BadRequest);
            }
            return itens;
        }
    }
}
