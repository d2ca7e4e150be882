/*
 * Imports one TravelCompositor booking as a sale. The booking is fetched by locator, then sale
 * parameters, header data, payments and the four kinds of items are built in a fixed order. The
 * result is handed to `SalvarVenda`, which writes it all in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net.Http;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        #region Propriedades
        private static Dictionary<string, Dictionary<string, object>> ServicosPadroes { get; set; }
        private static decimal PerextraLucro { get; set; }
        private static Dictionary<string, object> MoedaPadrao { get; set; }
        private static DateTime DataVencimento { get; set; }
        private static DateTime DataVencimentoPromotor { get; set; }
        private static decimal PercentualPromotor { get; set; }
        #endregion

        #region Metodos / Proceduras Publicas
        public static void IntegrarVendaTravelCompositor(API.Controller.IntegradorController.Parametros parametros, String localizador, ref Token token, ref int venda)
        {
            var Booking = BuscarReservaPorID(parametros, localizador, token);

            var IdItem = 0;
            Dictionary<string, object> resultadoDados = new Dictionary<string, object>();

            // `IdItem` starts from the value returned here and is passed by ref through each
            // loader in turn. Each loader therefore sees whatever value the previous one left.
            IdItem = GerarParametosVenda(parametros);
            var Vendas = GerarDadosVenda(Booking, parametros, ref resultadoDados);
            var pagamentos = GerarPagamentos(Booking);

            List<VendaItensEmissivo> itens = new List<VendaItensEmissivo>();
            itens.AddRange(CarregarIngressos(Booking, Vendas, ref IdItem));
            itens.AddRange(CarregarTransfer(Booking, Vendas, ref IdItem));
            itens.AddRange(CarregarHotel(Booking, Vendas, ref IdItem));
            itens.AddRange(CarregarTransporte(Booking, Vendas, ref IdItem));

            // `venda` is passed by ref and receives the sale number chosen inside `SalvarVenda`.
            SalvarVenda(Booking, Vendas, itens, pagamentos, parametros, ref venda);
        }
        #endregion
    }
}
