using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web.Http;
using System.Web.UI.WebControls;
using static API.Model.IntegracaoCompreFacil;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        /// <summary>
        /// With faturado set, the contract data goes into static fields as the current contract and
        /// pagamentos is left untouched.
        /// </summary>
        private static void ContratoPagamentos(ReservaCompreFacil reserva, int pagamentoId, Pagamentos pagamentos, bool faturado = false)
        {
            try
            {
                // Nothing is recorded unless the first contract has signatures.
                if (reserva.Contratos.Count > 0 && reserva.Contratos[0].Assinaturas.Count > 0)
                {
                    
                    var retorno_return = new List<Assinatura>();
                    List<Contrato> retorno = reserva.Contratos.Where(cont => cont.ReservaPagamentoId == pagamentoId).ToList();

                    if (retorno.Count > 0)
                    {
                        // Only the first client signature of the contract linked to this payment
                        // is used. With no match, the contract is 0 and the status is empty.
                        retorno_return = retorno[0].Assinaturas.Where(ass => ass.TipoPessoaAssinatrua == TipoAssinaturaCompreFacil.CLIENTE).ToList();
                    }

                    //FAZER O UPDATE DO STATUS DO CONTRATO
                    if (faturado)
                    {

                        contratoVenda = retorno_return.Count > 0 ? retorno_return[0].ContratoId : 0;
                        _pagamentoId = pagamentoId;
                        // Any status other than Pendente or Confirmado is recorded as "Cancelado".
                        statusContrato = retorno_return.Count > 0 ? retorno_return[0].Status == ContratoStatus.Pendente ? "Pendente" : retorno_return[0].Status == ContratoStatus.Confirmado ? "Confirmado" : "Cancelado" : "";
                        return;
                    }

                    pagamentos.contrato = retorno_return.Count > 0 ? retorno_return[0].ContratoId : 0;
                    pagamentos.pagamentoId = pagamentoId;
                    pagamentos.statusContrato = retorno_return.Count > 0 ? retorno_return[0].Status == ContratoStatus.Pendente ? "Pendente" : retorno_return[0].Status == ContratoStatus.Confirmado ? "Confirmado" : "Cancelado" : "";

                }
            }
            catch (Exception)
            {
                Utils.OnException(reserva, "#Erro ao salvar dados do contrato", HttpStatusCode.PaymentRequired, LogarErro: true);
            }

        }


        private static Dictionary<string, string> BuscarTipoPagamento(string tipoPagamento)
        {
            cIntegrador integrador = new cIntegrador();
            List<Dictionary<string, string>> tempDataRow = new List<Dictionary<string, string>>();
            tempDataRow = integrador.BuscarDadosIntegrador(tipoPagamento, log: false);
            // An unknown provider falls back to the fixed "fornecedordecartaonaolocalizado" entry.
            if (tempDataRow.Count == 0)
                tempDataRow = integrador.BuscarDadosIntegrador("fornecedordecartaonaolocalizado", log: false);
            integrador.fechaTransacao();
            // Only the first row is returned. If even the fallback is missing, an empty dictionary
            // is returned instead of null.
            if (tempDataRow.Count > 0)
                return tempDataRow[0];
            else return new Dictionary<string, string>();
        }
    }
}
