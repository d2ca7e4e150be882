/*
 * Turns a ReservaCompreFacil into a draft VendasEmissivo header and fills the commission and
 * extra-profit percentages and the consultant record through ref parameters. The consultant,
 * commercial, agency and requester lookups come first. The unit, seller and user then come from
 * the consultant when operadora is 1 and from the manual parameters otherwise. Accounting
 * parameters supply the due date and unit settings, and a short transaction is closed straight
 * after reading them. Shared static fields flreceptivo, idEmissorItem and
 * flDesconsiderarRepasseAdicionais are written here for later steps. Any failure is sent to
 * EnviarErro, and the sale object is still returned, possibly only partly filled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Mail;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Seguranca;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        /// <summary>
        /// The caller's consultor reference is replaced by the lookup result, so the caller sees
        /// the consultant found here even when a later step fails.
        /// </summary>
        private static VendasEmissivo GerarVendaEmissivo(ReservaCompreFacil reserva, ParametrosManuais param, ref Decimal comissao, int operadora, ref Dictionary<string, dynamic> consultor, ref decimal perextralucro)
        {
            VendasEmissivo emissivo = new VendasEmissivo();
            try
            {
                consultor = BuscarDadosDoConsultor(reserva, reserva.Consultor.Email, operadora);
                List<Dictionary<string, string>> dadosUsuario = BuscarDadosComercial(reserva.Agencia.CodigoERP, operadora);

                // The agency is looked up by the consultant's unit, so a consultant record without
                // "unidade" fails here before any sale field is set.
                dynamic dadosAgencia = BuscarDadosAgencia(Convert.ToInt32(consultor["unidade"]));
                // An empty flreceptivo value counts as 0, so the agency is treated as
                // non-receptive.
                flreceptivo = !String.IsNullOrEmpty(dadosAgencia[0]["flreceptivo"]) ? Convert.ToInt32(dadosAgencia[0]["flreceptivo"]) : 0;

                List<Dictionary<string, dynamic>> lstSolicitante = buscaDadosSolicitante(reserva);

                if (param.TipoImportacao == "Importação Automática")
                {
                    // On DALTELIX, automatic imports for non-receptive agencies are passed to
                    // Utils.OnException with a BadRequest status.
                    if (flreceptivo == 0 && Servidor == "DALTELIX")
                        Utils.OnException(String.Format("#Importação Automática Venda Emissivo bloqueado DALTELIX {0}</b>", reserva), HttpStatusCode.BadRequest, false);
                }

                // For example, with operadora 1 all three ids come from the consultant; with any
                // other operadora the unit is param.Unidade and both seller and user are
                // param.Emissor.
                Int32 idunidade = operadora == 1 ? Convert.ToInt32(consultor["unidade"]) : Convert.ToInt32(param.Unidade);
                Int32 idVendedor = operadora == 1 ? Convert.ToInt32(consultor["pessoa"]) : Convert.ToInt32(param.Emissor);
                Int32 idUsuario = operadora == 1 ? Convert.ToInt32(consultor["id"]) : Convert.ToInt32(param.Emissor);
                // idEmissorItem is a shared field, and it is read back below as the sale's
                // emitter.
                idEmissorItem = Convert.ToInt32(idVendedor);

                BuscarPercentualComissao(reserva, ref comissao);
                BuscarPercentualExtraLucro(ref perextralucro);

                cParametrosContabeis pc = new Seguranca.cParametrosContabeis();

                DateTime dtVencimento = new DateTime();
                Dictionary<string, string> parametrosUnidade = new Dictionary<string, string>();
                Int32 idClienteC;
                try
                {
                    dtVencimento = pc.calculaDataVencimento(typeof(cVendasEmissivo), pc.trasacao, idunidade, Convert.ToDateTime(reserva.DataPagamento), 0, reserva.Agencia.CodigoERP);
                    parametrosUnidade = pc.CarregarParametrosUnidade(idunidade);
                    // Convert.ToBoolean on the ERP code is true for any nonzero value, so a
                    // nonzero code becomes the client id and zero stays zero.
                    idClienteC = Convert.ToBoolean(reserva.Agencia.CodigoERP) ? reserva.Agencia.CodigoERP : 0;
                    // The transaction that the due date was read in is ended here, so it does not
                    // stay open under the sale's writes.
                    pc.fechaConexao();
                }
                catch (Exception e)
                {
                    // Any failure while reading the accounting parameters rolls back their
                    // transaction, and the original error is replaced by a fixed message.
                    pc.cancelaTransacao();
                    throw new Exception("#Erro ao buscar paramentros da unidade.");
                }

                Int32 idCliente;
                // With operadora 1 and no ERP code, the client is the integrator's
                // "clientenaolocalizado" entry; in every other case the ERP code is used even when
                // no agency row is found.
                if (operadora == 1 && idClienteC == 0)
                {
                    idCliente = Convert.ToInt32(BuscarDadosIntegrador("clientenaolocalizado", true)[0]["onasys"]);
                }
                else
                {
                    using (cPessoas pessoa = new cPessoas())
                    {
                        var dados = pessoa.buscarAgencia(idClienteC);
                        if (dados.Any())
                        {
                            flDesconsiderarRepasseAdicionais = Convert.ToInt32(dados[0]["flDesconsiderarRepasseAdicionais"]) == 1 ? true : false;

                            // AgenciasBloqueadas is a comma-separated list of documents; empty
                            // entries are skipped, and a match on the agency's cpfcnpj aborts the
                            // sale.
                            foreach (string item in AgenciasBloqueadas.Split(','))
                                if (item != "" && dados[0]["cpfcnpj"] == item)
                                    throw new System.Exception("#Agencia ID: " + dados[0]["idpessoa"] + " - " + dados[0]["nome"] + "   foi bloqueada para importação.");
                        }
                    }

                    idCliente = idClienteC;
                }

                // Only the first package reservation is used to find the package by name.
                if (reserva.PacoteReservas.Count > 0)
                {
                    cPacotes pacote = new cPacotes();
                    if (!String.IsNullOrEmpty(reserva.PacoteReservas[0].Pacote.ReferenciaInterna))
                    {
                        pacote.addWhere("DsNome", reserva.PacoteReservas[0].Pacote.ReferenciaInterna);
                        pacote.CarregarObj();
                        if (pacote.temregistro)
                        {
                            emissivo.IdPacote = pacote.IdPacote;
                        }
                    }
                    else
                    {
                        // This branch runs when the reference is empty, and a match sets the
                        // package only if the integrator has a "fornecedornaolocalizado" entry.
                        pacote.addWhere("DsNome", reserva.PacoteReservas[0].Pacote.ReferenciaInterna);
                        pacote.CarregarObj();
                        if (pacote.temregistro)
                        {
                            cIntegrador Integrador = new cIntegrador();
                            var IntegradorOnasys = Integrador.BuscarDadosIntegrador("fornecedornaolocalizado", false);
                            if (IntegradorOnasys.Count > 0)
                                emissivo.IdPacote = pacote.IdPacote;
                        }
                    }
                    // The package connection is closed whether or not a package was found.
                    pacote.fechaConexao();

                }

                emissivo.nSistema = 0;
                // The sale always starts as a draft, and NIMPORTADORVENDA keeps the reservation id
                // as the link to its source.
                emissivo.nSituacao = cVendasEmissivo.RASCUNHO;
                emissivo.NIMPORTADORVENDA = reserva.Id;
                // Companies listed in Empresas get the current time as emission date, and all
                // others get the payment date; the accounting date then copies the emission date.
                emissivo.dDataEmissao = Empresas.Contains(param.Empresa) ? DateTime.Now : Convert.ToDateTime(reserva.DataPagamento);
                emissivo.dDataContabil = emissivo.dDataEmissao;
                // A unit without nAntecVendasFaturadas makes the dictionary lookup throw, and the
                // outer catch handles it.
                emissivo.nPerAntecVenda = Convert.ToDecimal(parametrosUnidade["nAntecVendasFaturadas"]);
                emissivo.idUsuario = idUsuario;
                emissivo.idCliente = idCliente;
                emissivo.idEmissor = Convert.ToInt32(idEmissorItem);
                int agrupador = 0;
                using (cPessoas pessoa = new cPessoas())
                {
                    pessoa.addWhere("idPessoa", emissivo.idCliente);
                    pessoa.Carregar();
                    // An empty idAgrupador is stored as 0, which the promoter choice below reads
                    // as no grouping entity.
                    agrupador = String.IsNullOrEmpty(pessoa.getValorAsString("idAgrupador")) ? 0 : pessoa.getValorAsInt("idAgrupador");
                }
                // On the DALTELIX server the promoter comes from the shared promotor field;
                // elsewhere it is the client's grouping entity, falling back to the client itself
                // when it has none.
                emissivo.idPromotor = (Servidor == "DALTELIX" ? promotor : (agrupador == 0 ? emissivo.idCliente : agrupador));

                if (operadora == 1 && dadosUsuario.Count > 0)
                {
                    // The commercial id prefers the "comercial" key and falls back to "onasys";
                    // outside operadora 1, or with no rows, it is left unset.
                    emissivo.idComercial = dadosUsuario[0].ContainsKey("comercial") ? Convert.ToInt32(dadosUsuario[0]["comercial"]) : Convert.ToInt32(dadosUsuario[0]["onasys"]);
                }
                emissivo.idEmpresa = Convert.ToInt32(idunidade);
                emissivo.dsIncluiu = param.TipoImportacao + " - " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                emissivo.nparcelasCredLoja = 1;
                emissivo.dVencimentoUnico = dtVencimento;
                // The agent is the first requester's dependent id, or 0 when no requester was
                // found.
                emissivo.idAgente = lstSolicitante.Count > 0 ? lstSolicitante[0]["iddependente"] : 0;
                emissivo.dsSolicitante = reserva.Agente.Nome + " " + reserva.Agente.Sobrenome;
                emissivo.dsObservacoes1 = "" + emissivo.dsSolicitante;
                emissivo.dsEmailSolicitante = reserva.Agente.Email;
            }
            catch (Exception e)
            {
                // Errors are reported with code 0 and not rethrown, so callers get the object as
                // far as it was filled.
                EnviarErro(reserva, e, 0);
            }

            return emissivo;
        }
    }
}
