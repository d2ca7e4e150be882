using API.Controller;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Web;
using static API.Controller.IntegradorController;
using static Seguranca.cVendaItensEmissivo;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        private static void BuscarPercentualComissaoPromotor(Dictionary<string, dynamic> cliente, DateTime dataPagamento)
        {
            Seguranca.cPerPromotor per = new Seguranca.cPerPromotor();
            dynamic percentualComissaoConfigurado = per.getPerPromotorComprefacil(cliente["Id"], dataPagamento.ToString("yyyy-MM-dd"));
            // With no configured row the rate is 0 and DataVencimentoPromotor keeps its previous
            // value.
            PercentualPromotor = percentualComissaoConfigurado.Rows.Count > 0 ? Convert.ToDecimal(percentualComissaoConfigurado.Rows[0]["percomissao"]) : 0;
            if (percentualComissaoConfigurado.Rows.Count > 0)
            {
                DateTime month = Convert.ToDateTime(dataPagamento);
                month = month.AddMonths(1);
                int mes = month.Month;
                int ano = month.Year;
                // The due date is the 8th of the month after payment. AddMonths carries the year,
                // so a December payment falls due on the 8th of January of the next year.
                DataVencimentoPromotor = Convert.ToDateTime($"{ano}-{mes.ToString().PadLeft(2, '0')}-08");
            }
        }

        private static DateTime PegarDataEmissao(TravelCompositorBooking booking)
        {
            // With no history entries, the second payment date serves as the issue date.
            if (!booking.historical.Any()) return Convert.ToDateTime(booking.payment.secondPaymentDate);
            else return Convert.ToDateTime(booking.historical[0].dateTime);
        }

        private static int GerarParametosVenda(API.Controller.IntegradorController.Parametros parametros)
        {
            int RetornoItemVenda;
            using (Seguranca.cIntegrador buscarServicoPadrao = new Seguranca.cIntegrador())
            {
                ServicosPadroes = buscarServicoPadrao.BuscarServicoPadrao(false);
                // These lookups reuse the transaction of buscarServicoPadrao, so they must run
                // before the using block disposes it.
                PerextraLucro = new Seguranca.cParametros(buscarServicoPadrao.trasacao).BuscarPercentualComissionamentoExtra();
                RetornoItemVenda = new Seguranca.cVendaItensEmissivo(buscarServicoPadrao.trasacao).BuscarSequenciaDeItens(parametros.Venda);
            }

            using (var busc = new Seguranca.cMoeda())
            {
                MoedaPadrao = busc.BuscarMoedaPorId(1, false);
            }

            return RetornoItemVenda;
        }
    }
}
