/*
 * Exposes an authorized POST endpoint that returns sales rows, each a dictionary of column name to
 * value, for one client and an emission date taken from a Parametros request body. The query runs
 * through one cVendasMes instance, whose transaction is cancelled if the query throws.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using Seguranca;

namespace API.Controller
{
    [RoutePrefix("Vendas")]
    public partial class VendasController: ApiController
    {
        #region Vendas

        [Authorize, HttpPost, Route("ConsultarVendasBriverix/")]
        public List<Dictionary<string, Object>> ConsultarVendasBriverix(Parametros parametro)
        {
            cVendasMes vendas = new cVendasMes();
            string strPeriodoInicial = parametro.PeriodoInicial;
            int intCliente = parametro.Cliente;
            List<Dictionary<string, Object>> retorno = new List<Dictionary<string, Object>>();

            try
            {
                // The third argument is always true here.
                retorno = vendas.BuscarVendasPorPeriodo(parametro.DataEmissao, intCliente, true);
            }
            catch (Exception)
            {
                // Cancels the transaction on the same instance that ran the query, then rethrows
                // with a fixed message.
                vendas.cancelaTransacao();
                throw new Exception("Erro ao consultar vendas Briverix");
            }

            return retorno;
        }
        #endregion
    }

    /// <summary>
    /// Bound from the request body; this endpoint reads only Cliente and DataEmissao.
    /// </summary>
    public class Parametros
    {
        public int Cliente { get; set; }
        public string PeriodoInicial { get; set; }
        public string PeriodoFinal { get; set; }
        public List<int> CondicaoPgto { get; set; }
        public List<int> FormaPgto { get; set; }
        public string DataEmissao { get; set; }
        public Boolean VerificaNotaEmitida { get; set; }
        public string Comissao { get; set; }
        public List<int> Navio { get; set; }
        public string Localizador { get; set; }
        public string Integrador { get; set; }

    }
}
