using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;

namespace API.Model
{
    public static partial class InfoTravel
    {
        /// <summary>
        /// If Utils.OnException returns, venda is still returned with only the fields set before
        /// the failure; consultor stays as already assigned.
        /// </summary>
        private static VendasEmissivo GerarVenda(BookingDetail booking, Controller.IntegradorController.Parametros parametros, ref Dictionary<string, dynamic> consultor)
        {
            VendasEmissivo venda = new VendasEmissivo();
            try
            {
                using (Seguranca.cMoeda moeda = new Seguranca.cMoeda())
                {
                    MoedaPadrao = moeda.BuscarMoedaPorId(1, false);
                }



                // Only the first client document is used; with none, the empty string plus the
                // email drive the lookups.
                string documentoCliente = booking.client.documents.Any() ? booking.client.documents[0].number : "";
                // Payments with an unset include date are skipped; if none remain, dataPagamento
                // is DateTime's default and still feeds the due-date and commission lookups.
                DateTime dataPagamento = booking.payments.Where(x => x.include != Convert.ToDateTime("01/01/0001")).Select(x => x.include).FirstOrDefault();
                string emailCliente = booking.client.email;


                consultor = Pessoas.BuscarDadosDoConsultor(booking.attendant);
                Dictionary<string, dynamic> comercial = Pessoas.BuscarDadosComercial(documentoCliente, emailCliente);
                Dictionary<string, dynamic> cliente = Pessoas.BuscarDadosCliente(documentoCliente, emailCliente);

                // Busca o percentual de comissão do promotor e a data de vencimento do promotor

                BuscarPercentualComissaoPromotor(cliente, dataPagamento);




                Dictionary<string, string> parametrosEvsanor = new Dictionary<string, string>();
                Seguranca.cParametrosContabeis cParametrosC = new Seguranca.cParametrosContabeis();
                using (Seguranca.cVendasEmissivo Cseguranca = new Seguranca.cVendasEmissivo())
                {
                    // DataVencimento must be computed here, before dVencimentoUnico copies it
                    // below.
                    DataVencimento = Seguranca.cVendasEmissivo.calculaDataVencimento(Cseguranca.trasacao, consultor["Unidade"], dataPagamento, 0, cliente["Id"]);
                    parametrosEvsanor = cParametrosC.CarregarParametrosUnidade(consultor["Unidade"]);
                }

                venda.nSistema = 0;
                venda.nSituacao = Seguranca.cVendasEmissivo.RASCUNHO;
                // The "IF" prefix plus the booking id marks the sale's import source.
                venda.nImportadorVenda = "IF" + booking.id;
                venda.dDataEmissao = DateTime.Now;
                venda.dDataContabil = booking.confirmationDate;
                venda.nPerAntecVenda = Convert.ToDecimal(parametrosEvsanor["nAntecVendasFaturadas"]);
                venda.idUsuario = consultor["IdUsuario"];
                venda.idCliente = cliente["Id"];
                venda.idEmissor = consultor["Id"];
                venda.idComercial = comercial["Id"];
                venda.idPromotor = Pessoas.BuscarDadosPromotor(cliente);
                venda.idEmpresa = consultor["Unidade"];
                Empresa = consultor["Unidade"];
                venda.dsIncluiu = parametros.TipoImportacao + " - " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                venda.nparcelasCredLoja = 1;
                venda.dVencimentoUnico = DataVencimento;
                venda.dsSolicitante = booking.user.name;
                venda.dsObservacoes1 = venda.dsSolicitante;

            }
            catch (Exception ex)
            {
                Utils.OnException(booking, "#Gerar Venda InfoTravel - " + ex.Message, HttpStatusCode.BadRequest);
            }
            return venda;
        }

        private static void BuscarPercentualComissaoPromotor(Dictionary<string, dynamic> cliente, DateTime dataPagamento)
        {
            Seguranca.cPerPromotor cPerPromotor = new Seguranca.cPerPromotor();

            var rs = cPerPromotor.getPerPromotorFenvavex(cliente["Id"], dataPagamento.ToString("yyyy-MM-dd"));
            PercentualPromotor = rs.Rows.Count > 0 ? Convert.ToDecimal(rs.Rows[0]["percomissao"]) : 0;

            // With no commission row, PercentualPromotor is 0 and DataVencimentoPromotor keeps its
            // earlier value.
            if (rs.Rows.Count > 0)
            {
                DateTime pagto = Convert.ToDateTime(dataPagamento);
                pagto = pagto.AddMonths(1);

                int month = pagto.Month;
                int year = pagto.Year;
                // Always the 8th of the following month: a payment on 15 March gives 8 April, and
                // December rolls over to 8 January of the next year.
                DataVencimentoPromotor = Convert.ToDateTime(year + "-" + month.ToString().PadLeft(2, '0') + "-08");
            }
        }
    }
}
