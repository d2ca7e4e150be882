using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using System.Web.Http;
using Seguranca;

namespace API.Controller
{
    public partial class VendasController : ApiController
    {
        /// <summary>
        /// Imports each dictionary in the list as a draft emissive sale. A missing key throws
        /// KeyNotFoundException, and any exception is caught below, which cancels the transaction.
        /// </summary>
        static void cadVenda(List<Dictionary<string, dynamic>> Venda)
        {
            Seguranca.cVendasEmissivo vendaEmissivo = new Seguranca.cVendasEmissivo();
            Seguranca.cParametrosContabeis pc = new Seguranca.cParametrosContabeis(vendaEmissivo.trasacao);
            Seguranca.cPessoas pessoa = new Seguranca.cPessoas(vendaEmissivo.trasacao);

            string msgRetorno = "";
            int? idpacote = null;

            try
            {
                for (int i = 0; i < Venda.Count; i++)
                {
                    // Clears the fields set for the previous sale so none of its values reach this
                    // insert.
                    vendaEmissivo.AllClean();

                    vendas venda = new vendas();

                    Seguranca.cUsuario user = new Seguranca.cUsuario(vendaEmissivo.trasacao);
                    string dsIncluir = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " API BRIVERIX";
                    string idEmissor = Venda[i]["idEmissor"];

                    // A null or empty issuer stops the rest of the batch by jumping to the catch
                    // block.
                    if (string.IsNullOrEmpty(idEmissor))
                    {
                        throw new Exception("#Informe o Emissor da venda");
                    }

                    //BUSCA O PRÓXIMO IDVENDA                                        
                    int idVenda = Seguranca.cSequenciaControle.gerarSeqVenda(vendaEmissivo.trasacao, 1);
                    // The single due date has to be worked out first because the pass-on due date
                    // takes it as an input.
                    DateTime dVencimentoUnico = cVendasEmissivo.calculaDataVencimento(vendaEmissivo.trasacao, Venda[i]["idEmpresa"], Venda[i]["dDataEmissao"], 0, Venda[i]["idCliente"]);
                    DateTime dVencimentoRepasse = cVendasEmissivo.calculaVencimentoRepasse(Venda[i]["idEmpresa"], Venda[i]["dDataEmissao"]
                                                                                            , dVencimentoUnico, Venda[i]["nPagoCreditoLoja"]);
                    //INCLUIR A VENDA                   
                    vendaEmissivo.addCampo("idVenda", idVenda);
                    vendaEmissivo.addCampo("nSituacao", cVendasEmissivo.RASCUNHO);
                    vendaEmissivo.addCampo("nSistema", cVendasEmissivo.EMISSIVO);
                    vendaEmissivo.addCampo("dVencimentoRepasse", dVencimentoRepasse);
                    vendaEmissivo.addCampo("dVencimentoUnico", dVencimentoUnico);
                    vendaEmissivo.addCampo("nDiaVencimento", Venda[i]["nDiaVencimento"]);
                    vendaEmissivo.addCampo("dsincluiu", dsIncluir);

                    venda.idVenda = idVenda;
                    venda.dsIncluiu = dsIncluir;
                    venda.dVencimentoUnico = Convert.ToDateTime(dVencimentoUnico).ToString("dd/MM/yyyy");
                    venda.dVencimentoRepasse = Convert.ToDateTime(dVencimentoRepasse).ToString("dd/MM/yyyy");

                    // Throws FormatException unless the issue date is exactly dd/MM/yyyy; it is
                    // stored as yyyy-MM-dd.
                    DateTime dDataContbail = DateTime.ParseExact(Venda[i]["dDataEmissao"], "dd/MM/yyyy", null); //Busca data contabil
                    vendaEmissivo.addCampo("ddatacontabil", dDataContbail.ToString("yyyy-MM-dd"));


                    vendaEmissivo.addCampo("idEmpresa", Venda[i]["idEmpresa"]);

                    // An empty, null or "0" package id stores null, and "12" stores 12. A
                    // non-numeric value throws and aborts the import.
                    if (Venda[i]["IdPacote"] != "" && Venda[i]["IdPacote"] != null && Convert.ToInt32(Venda[i]["IdPacote"]) != 0)
                    {
                        idpacote = Convert.ToInt32(Venda[i]["IdPacote"]);
                    }
                    else
                    {
                        // idpacote is declared outside the loop, so it must be reset here or the
                        // previous sale's package would carry over.
                        idpacote = null;
                    }

                    // Built from the incoming idVenda, not the generated sequence number; an input
                    // of 123 gives "ONA123".
                    string idpayment = string.Format("ONA{0}", Venda[i]["idVenda"]);

                    vendaEmissivo.addCampo("IdPacote", idpacote);
                    vendaEmissivo.addCampo("idCentroCusto", Venda[i]["idcentrodecusto"]);
                    vendaEmissivo.addCampo("nImportadorVenda", idpayment);
                    vendaEmissivo.addCampo("idCliente", Venda[i]["idCliente"]);
                    vendaEmissivo.addCampo("dsSolicitante", Venda[i]["dsSolicitante"]);
                    vendaEmissivo.addCampo("idagente", Venda[i]["idAgente"]);
                    vendaEmissivo.addCampo("idPromotor", Venda[i]["idPromotor"]);
                    vendaEmissivo.addCampo("idComercial", Venda[i]["idComercial"]);
                    vendaEmissivo.addCampo("idEmissor", idEmissor);

                    vendaEmissivo.addCampo("dsObservacoes1", Venda[i]["dsObservacoes1"]);
                    vendaEmissivo.addCampo("dsObservacoes2", Venda[i]["dsObservacoes2"]);
                    vendaEmissivo.addCampo("dsObservacoes3", Venda[i]["dsObservacoes3"]);

                    vendaEmissivo.addCampo("idUsuario", 1);
                    vendaEmissivo.addCampo("dtHora", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"));

                    //// Informações Pacote
                    vendaEmissivo.addCampo("dsOpcaoPacote", Venda[i]["dsOpcaoPacote"]);
                    vendaEmissivo.addCampo("idOcupacaoPacote", null);
                    vendaEmissivo.addCampo("idTipoQuartoPacote", null);
                    vendaEmissivo.addCampo("idMoedaPacote", null);
                    vendaEmissivo.addCampo("idOcupacaoPacote", Venda[i]["idOcupacaoPacote"]);
                    vendaEmissivo.addCampo("idTipoQuartoPacote", Venda[i]["idTipoQuartoPacote"]);
                    vendaEmissivo.addCampo("idMoedaPacote", Venda[i]["idMoedapacote"]);
                    vendaEmissivo.addCampo("vlValorPacote", Venda[i]["vlValorPacote"]);
                    vendaEmissivo.addCampo("vlCambio", Venda[i]["vlCambio"]);
                    vendaEmissivo.addCampo("nPerDesconto", Venda[i]["nPerDesconto"]);

                    // Writes every field added since AllClean as one row.
                    vendaEmissivo.Insert(1);
                }
            }
            catch (Exception ex)
            {
                vendaEmissivo.cancelaTransacao();

                msgRetorno = msgRetorno + "ERRO AO IMPORTAR VENDAS. " + ex.Message;

                throw new Exception(msgRetorno, ex);
            }
            finally
            {
                // Runs after both success and cancellation, so the transaction is always closed.
                vendaEmissivo.fechaTransacao();
            }
        }
    }
}
