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
            Seguranca.cVendasEmissivo gLancamentos = new Seguranca.cVendasEmissivo();
            Seguranca.cParametrosContabeis pc = new Seguranca.cParametrosContabeis(gLancamentos.trasacao);
            Seguranca.cPessoas pessoa = new Seguranca.cPessoas(gLancamentos.trasacao);

            string msgRetorno = "";
            int? idpacote = null;

            try
            {
                for (int i = 0; i < Venda.Count; i++)
                {
                    // Clears the fields set for the previous sale so none of its values reach this
                    // insert.
                    gLancamentos.AllClean();

                    vendas venda = new vendas();

                    Seguranca.cUsuario user = new Seguranca.cUsuario(gLancamentos.trasacao);
                    string dsIncluir = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " API BRIVERIX";
                    string idEmissor = Venda[i]["idEmissor"];

                    // A null or empty issuer stops the rest of the batch by jumping to the catch
                    // block.
                    if (string.IsNullOrEmpty(idEmissor))
                    {
                        throw new Exception("#Informe o Emissor da venda");
                    }

                    //BUSCA O PRÓXIMO IDVENDA                                        
                    int idVenda = Seguranca.cSequenciaControle.gerarSeqVenda(gLancamentos.trasacao, 1);
                    // The single due date has to be worked out first because the pass-on due date
                    // takes it as an input.
                    DateTime dVencimentoUnico = cVendasEmissivo.calculaDataVencimento(gLancamentos.trasacao, Venda[i]["idEmpresa"], Venda[i]["dDataEmissao"], 0, Venda[i]["idCliente"]);
                    DateTime dVencimentoRepasse = cVendasEmissivo.calculaVencimentoRepasse(Venda[i]["idEmpresa"], Venda[i]["dDataEmissao"]
                                                                                            , dVencimentoUnico, Venda[i]["nPagoCreditoLoja"]);
                    //INCLUIR A VENDA                   
                    gLancamentos.addCampo("idVenda", idVenda);
                    gLancamentos.addCampo("nSituacao", cVendasEmissivo.RASCUNHO);
                    gLancamentos.addCampo("nSistema", cVendasEmissivo.EMISSIVO);
                    gLancamentos.addCampo("dVencimentoRepasse", dVencimentoRepasse);
                    gLancamentos.addCampo("dVencimentoUnico", dVencimentoUnico);
                    gLancamentos.addCampo("nDiaVencimento", Venda[i]["nDiaVencimento"]);
                    gLancamentos.addCampo("dsincluiu", dsIncluir);

                    venda.idVenda = idVenda;
                    venda.dsIncluiu = dsIncluir;
                    venda.dVencimentoUnico = Convert.ToDateTime(dVencimentoUnico).ToString("dd/MM/yyyy");
                    venda.dVencimentoRepasse = Convert.ToDateTime(dVencimentoRepasse).ToString("dd/MM/yyyy");

                    // Throws FormatException unless the issue date is exactly dd/MM/yyyy; it is
                    // stored as yyyy-MM-dd.
                    DateTime dDataContbail = DateTime.ParseExact(Venda[i]["dDataEmissao"], "dd/MM/yyyy", null); //Busca data contabil
                    gLancamentos.addCampo("ddatacontabil", dDataContbail.ToString("yyyy-MM-dd"));


                    gLancamentos.addCampo("idEmpresa", Venda[i]["idEmpresa"]);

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

                    gLancamentos.addCampo("IdPacote", idpacote);
                    gLancamentos.addCampo("idCentroCusto", Venda[i]["idcentrodecusto"]);
                    gLancamentos.addCampo("nImportadorVenda", idpayment);
                    gLancamentos.addCampo("idCliente", Venda[i]["idCliente"]);
                    gLancamentos.addCampo("dsSolicitante", Venda[i]["dsSolicitante"]);
                    gLancamentos.addCampo("idagente", Venda[i]["idAgente"]);
                    gLancamentos.addCampo("idPromotor", Venda[i]["idPromotor"]);
                    gLancamentos.addCampo("idComercial", Venda[i]["idComercial"]);
                    gLancamentos.addCampo("idEmissor", idEmissor);

                    gLancamentos.addCampo("dsObservacoes1", Venda[i]["dsObservacoes1"]);
                    gLancamentos.addCampo("dsObservacoes2", Venda[i]["dsObservacoes2"]);
                    gLancamentos.addCampo("dsObservacoes3", Venda[i]["dsObservacoes3"]);

                    gLancamentos.addCampo("idUsuario", 1);
                    gLancamentos.addCampo("dtHora", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"));

                    //// Informações Pacote
                    gLancamentos.addCampo("dsOpcaoPacote", Venda[i]["dsOpcaoPacote"]);
                    gLancamentos.addCampo("idOcupacaoPacote", null);
                    gLancamentos.addCampo("idTipoQuartoPacote", null);
                    gLancamentos.addCampo("idMoedaPacote", null);
                    gLancamentos.addCampo("idOcupacaoPacote", Venda[i]["idOcupacaoPacote"]);
                    gLancamentos.addCampo("idTipoQuartoPacote", Venda[i]["idTipoQuartoPacote"]);
                    gLancamentos.addCampo("idMoedaPacote", Venda[i]["idMoedapacote"]);
                    gLancamentos.addCampo("vlValorPacote", Venda[i]["vlValorPacote"]);
                    gLancamentos.addCampo("vlCambio", Venda[i]["vlCambio"]);
                    gLancamentos.addCampo("nPerDesconto", Venda[i]["nPerDesconto"]);

                    // Writes every field added since AllClean as one row.
                    gLancamentos.Insert(1);
                }
            }
            catch (Exception ex)
            {
                gLancamentos.cancelaTransacao();

                msgRetorno = msgRetorno + "ERRO AO IMPORTAR VENDAS. " + ex.Message;

                throw new Exception(msgRetorno, ex);
            }
            finally
            {
                // Runs after both success and cancellation, so the transaction is always closed.
                gLancamentos.fechaTransacao();
            }
        }
    }
}
