/*
 * Imports one affiliate webhook reservation as a sale. SalvarVendaWebHookAfiliados first validates
 * the payload and rejects any reservation already present in an open sale. It then has
 * GerarVendaAfiliados reuse or build the sale header, and generates the receptive items and card
 * payments for it. Issuer id, next item sequence, optional items and sale value travel between
 * these steps as ref variables into SalvaVendaAfiliadosWebHook. Any failure is written to the
 * affiliate log and rethrown with a prefixed message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using API.Controller;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using static API.Controller.IntegradorController;
using static System.Collections.Specialized.BitVector32;

namespace API.Model
{
public partial class ImportacaoReceptivo : Seguranca.cSessionControl
    {
        /// <summary>
        /// Entry point for the webhook. It returns a retornoAfiliados only on success, always with
        /// status OK, the sale id, the reservation id and the imported items. Every failure
        /// surfaces as an exception instead of an error status.
        /// </summary>
        public static retornoAfiliados SalvarVendaWebHookAfiliados(ReservaAfiliadosWebHook Reserva)
        {
            // Placeholder only; it is replaced by the sale's highest item sequence before any item
            // is generated.
            int seqItens = 1;
            List<VendaItensReceptivo> itens = new List<VendaItensReceptivo>();
            // Both ids are filled by GerarVendaAfiliados through ref, and idEmissor is then passed
            // on to item generation.
            int idEmissor = 0;
            int idUsuario = 0;
            bool novaVenda = false;

            retornoAfiliados retorno = new retornoAfiliados();
            List<ItensImportados> itensImportados = new List<ItensImportados>();

            // Filled by GerarItensReceptivoAfiliados through ref and handed unchanged to the save
            // step.
            Dictionary<int, Object> itensOpcionais = new Dictionary<int, Object>();

            decimal valorVenda = 0.00M;

            // Local function that reads the captured Reserva. Any problem throws, and the catch
            // below logs and rewraps it.
            void VerificaJsonValido() {
            
                // The header, item list and payment list must all be present before anything is
                // read from them.
                if (Reserva == null || Reserva.RESERVA == null || Reserva.ITENS == null || Reserva.PAGAMENTOS == null) {
                    throw new Exception("Dados inválidos no webhook de afiliados.");
                }
                 
                foreach (ItemAfiliados ws in Reserva.ITENS) {
                   
                    if (ws.ITEM_TIPO == null) {
                        throw new Exception("Tipo Serviço NULL. Serviço: " + ws.ITEM_NOME+" |");
                        
                    }

                    foreach (TarifaAF ages in ws.TARIFAS)
                    {
                        // One tariff with zero quantity or a missing product or pax type rejects
                        // the whole reservation, not just that item.
                        if(ages.QUANTIDADE == 0 || ages.TIPO_PRODUTO == null|| ages.TIPO_PAX == null){
                            throw new Exception($"Pax com dados Invalidos. Serviço: {ws.ITEM_NOME} | Pax: {ages.TIPO_PAX} | Quantidade: {ages.QUANTIDADE} | Tipo: {ages.TIPO_PAX}");

                        }                 

                    }
                
                }
         

                using (cVendaItensReceptivo itensReceptivo = new cVendaItensReceptivo())
                {
                    // Doubles single quotes because the id is placed straight inside a SQL string
                    // literal, e.g. 12'3 becomes 12''3.
                    string idReserva = Convert.ToString(Reserva.RESERVA.id_reserva).Replace("'", "''");

                    // Imported items carry the prefix AFW plus the reservation id in
                    // nimportadorvenda, and only sales in situation 0, 1 or 2 count as existing
                    // imports.
                    string query = $@"SELECT VI.idVenda, nSituacao, idSeqItens FROM VendaItens VI 
                                            JOIN VendaMes VM on VM.idVenda = VI.IDVENDA
                                            WHERE(VI.nimportadorvenda = 'AFW{idReserva}' 
                                                AND nSituacao IN(0, 1, 2))";

                    List<Dictionary<string, string>> dadosReserva = itensReceptivo.executaQuerySqlList(query);

                    // Any match stops the import. The message names the first matching sale and
                    // every matched item sequence, e.g. "Itens: 1 , 2 , ".
                    if (dadosReserva.Count > 0)
                    {
                        string ItensImportados = "";

                        for (int i = 0; i < dadosReserva.Count; i++) {

                            ItensImportados += dadosReserva[i]["idSeqItens"] + " , ";

                        }


                        throw new Exception("Reserva já importada Venda " + dadosReserva[0]["idVenda"] + " | Itens: " + ItensImportados);

                    }

                }
            }



            try
                {
                    // Verifica se o JSON enviado está válido
                    VerificaJsonValido();

                     // Sets novaVenda, idEmissor and idUsuario for the steps below.
                     VendasEmissivo venda = GerarVendaAfiliados(ref novaVenda, Reserva.RESERVA, ref idEmissor, ref idUsuario);

                    using (cVendaItensEmissivo vi = new cVendaItensEmissivo())
                    {
                        // Continuing from the sale's highest sequence keeps new items from
                        // clashing with items already on a reused sale.
                        seqItens = vi.BuscarSequenciaDeItens(venda.idVenda); //Pegar maior sequencia da venda
                    }

                    List<VendaItensReceptivo> shorExcursionItens = GerarItensReceptivoAfiliados(venda, Reserva.RESERVA, Reserva.ITENS, ref itensOpcionais, ref seqItens, ref idEmissor );
                    // valorVenda is accumulated from the payments through ref and later given to
                    // the save step.
                    List<CartoesDaVenda> Cartoes = GerarPagamentoAfiliados(venda, Reserva.PAGAMENTOS, ref valorVenda);

                    // Receives everything assembled above plus the novaVenda flag, and fills
                    // itensImportados for the response.
                    SalvaVendaAfiliadosWebHook(novaVenda, venda, Reserva.RESERVA, Reserva.ITENS, shorExcursionItens, Cartoes, itensOpcionais, valorVenda, ref itensImportados);

                    retorno.idVenda = venda.idVenda;
                    retorno.ReservaAfiliados = Reserva.RESERVA.id_reserva;
                    retorno.StatusCode = HttpStatusCode.OK;
                    retorno.Itens = itensImportados;
                    return retorno;
                }
                catch (Exception ex)
                {
                     // The log records only the exception message, in the Json field, and commits
                     // it on the log object's own transaction.
                     using (Seguranca.cAfiliadosLog logAfiliados = new Seguranca.cAfiliadosLog())
                    {
                        logAfiliados.addCampo("DataInclusão", DateTime.Now);
                        logAfiliados.addCampo("Operacao", "Erro WebHook");
                        logAfiliados.addCampo("Json", ex.Message,false);
                        logAfiliados.Insert();
                        logAfiliados.trasacao.Commit();
                    }


                // The caller sees this prefix followed by the inner message, which may already
                // carry its own prefix from GerarVendaAfiliados.
                throw new Exception("Erro ao salvar venda afiliados: " + ex.Message);
                }
            }

        /// <summary>
        /// Builds the sale header for the reservation. When the resolved number matches an open
        /// sale, that sale's stored fields are copied; otherwise a new sale is filled from the
        /// reservation. It reports which case happened through novaVenda and returns the resolved
        /// issuer and user through ref.
        /// </summary>
        private static VendasEmissivo GerarVendaAfiliados(ref bool novaVenda, ReservaAF reserva, ref int idEmissor, ref int idUsuario)
        {
            VendasEmissivo venda = new VendasEmissivo();



            int idVenda = 0;

            novaVenda = false;
            string nomeUsuario = "";
            int idCliente = 0;
            try
            {
                idEmissor = reserva.usuario_cod_briverix;
                // An empty client code becomes 0. A non-numeric one throws and is rewrapped by the
                // catch at the end.
                idCliente = string.IsNullOrEmpty(reserva.cliente_cod_briverix) ? 0 : Convert.ToInt32(reserva.cliente_cod_briverix);

                // Zero means no issuer was sent, so the active AfiliadosWebHook configuration
                // supplies the default.
                if (idEmissor == 0)
                {

                    /*Caso o json não contenha o código do Emissor o mesmo recebe o código de emissor padrão cadastrao no sistema*/

                    using (cWS ws = new cWS())
                    {

                        ws.addWhere("dsws", "AfiliadosWebHook");
                        ws.addWhere("flativo", "1");
                        ws.Carregar();

                        idEmissor = ws.getValorAsInt("idEmissorPadrao");
                    }

                }

                using (Seguranca.cUsuario usuario = new Seguranca.cUsuario())
                {
                    usuario.addWhere("idpessoa", idEmissor);
                    usuario.CarregarObj();

                    // When no user has this idpessoa, the name becomes "Não encontrado" and the
                    // user id falls back to the issuer id itself.
                    nomeUsuario = usuario.temregistro == true ? usuario.nmusuario : "Não encontrado";
                    idUsuario = usuario.temregistro == true ? usuario.idusuario : idEmissor;
                    idEmissor = usuario.temregistro == true ? usuario.idpessoa : idEmissor;
                }

                    using (cVendasEmissivo vmesmo = new cVendasEmissivo())
                    {
                        // Without cod_os_briverix a new sale number is generated. That call uses
                        // the raw usuario_cod_briverix, not the issuer resolved above. Otherwise
                        // the given number is tried as an existing sale. A non-numeric value
                        // throws here.
                        idVenda = reserva.cod_os_briverix == null ? cSequenciaControle.gerarSeqVenda(vmesmo.trasacao, reserva.usuario_cod_briverix) : Convert.ToInt32(reserva.cod_os_briverix);

                        vmesmo.addWhere("idvenda", Convert.ToInt32(idVenda));
                        // Only sales in situation 0, 1 or 2 are reused.
                        vmesmo.addWhere("nSituacao", "0,1,2", "IN", "AND","","");

                        vmesmo.CarregarObj();

                        if (vmesmo.temregistro)
                        {
                            venda.idVenda = vmesmo.idVenda;
                            // A reused sale is forced back to RASCUNHO. Its audit text is
                            // rewritten as the current time, the user name and AFILIADOS_LINK.
                            venda.nSituacao = cVendasEmissivo.RASCUNHO;
                            venda.nSituacaoProcessada = cVendasEmissivo.RASCUNHO;
                            venda.idCliente = vmesmo.idCliente;
                            venda.nSistema = vmesmo.nSistema;
                            venda.idHotel = vmesmo.idHotel;
                            venda.dsIncluiu = vmesmo.dsIncluiu;
                            venda.dsAlterou = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " " + nomeUsuario + " AFILIADOS_LINK";
                            venda.dsObservacoes3 = vmesmo.dsObservacoes3;
                            venda.dsObservacoes2 = vmesmo.dsObservacoes2;
                            venda.dsObservacoes1 = vmesmo.dsObservacoes1;
                            venda.idUsuario = vmesmo.idUsuario;
                            venda.idEmissor = vmesmo.idEmissor;
                            venda.idEmpresa = vmesmo.idEmpresa;
                            venda.idIdioma = vmesmo.idIdioma;
                            venda.dDataEmissao = vmesmo.dDataEmissao;
                            venda.dDataContabil = vmesmo.dDataContabil;
                            venda.dsemail = vmesmo.dsemail;
                            venda.dsNomePax = vmesmo.dsNomePax;
                            venda.flprospectar = vmesmo.flprospectar;
                            venda.idTipoTurismo = vmesmo.idTipoTurismo;
                            venda.IdPacote = vmesmo.IdPacote;
                    }
                    else
                    {
                        // No open sale has this number, so a new sale is built with it. This
                        // covers both a generated number and an unknown or closed cod_os_briverix.
                        novaVenda = true;
                        vmesmo.AllClean();
                    }
                }

                if (novaVenda)
                {
                    // The new sale keeps the resolved number and starts with the requested client.
                    venda.idVenda = idVenda;
                    venda.idCliente = idCliente;

                    using (Seguranca.cPessoas p = new Seguranca.cPessoas())
                    {
                        p.addWhere("idPessoa", venda.idCliente);
                        // The client must exist with a category containing CLI. Otherwise the
                        // configured default client replaces it, including when the client code
                        // was empty and parsed to 0.
                        p.addWhere("idCategoria", "%CLI%", "LIKE","AND","","");
                        p.CarregarObj();

                        if (!p.temregistro)
                        {
                            // Verifica se o cliente enviado como cod_briverix existe no banco, caso contrario coloca o cliente padrão definido pelo ws
                            using (Seguranca.cWS ws = new Seguranca.cWS())
                            {

                                ws.addWhere("dsws", "AfiliadosWebHook");
                                ws.addWhere("flativo", "1");
                                ws.Carregar();

                                idCliente = ws.getValorAsInt("idClientePadrao");
                            }
                            venda.idCliente = idCliente;
                        }
                    }
                    venda.dsNomePax = reserva.titular_nome + " " + reserva.titular_sobrenome;
                    venda.nSistema = 1;

                    // A non-numeric hospedagem_id gives 0. The lookup keeps the parsed id whether
                    // or not the person exists, since a found record has that same id.
                    int idHotel = Int32.TryParse(reserva.hospedagem_id, out int hospedagemId) ? hospedagemId : 0;

                    
                    using (Seguranca.cPessoas p = new Seguranca.cPessoas())
                    {
                        p.addWhere("idPessoa",idHotel);
                        p.CarregarObj();

                        idHotel = p.temregistro == true? p.idPessoa : idHotel;

                    }

                    venda.idHotel = idHotel;
                    venda.dsObservacoes2 = reserva.hospedagem_nome;
                    venda.idUsuario = idUsuario;
                    venda.idEmissor = idEmissor;
                    venda.idEmpresa = 7;
                    // A non-numeric language id falls back to 0, and the tourism type below
                    // follows the same rule.
                    venda.idIdioma = Int32.TryParse(reserva.idioma_id, out int idioma) ? idioma : 0;
                    venda.dDataEmissao = DateTime.Now;
                    // The accounting date comes from the reservation's last update, not from the
                    // import time.
                    venda.dDataContabil = reserva.atualizado_em;
                    // Appends to whatever dsIncluiu already holds on the fresh object, using the
                    // same time and user format as dsAlterou.
                    venda.dsIncluiu += DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " " + nomeUsuario + " - AFILIADOS";
                    venda.dsemail = reserva.titular_email;
                    // New sales start in situation 1, while reused ones are set to RASCUNHO above.
                    venda.nSituacao = 1;
                    venda.nSituacaoProcessada = 1;
                    venda.flprospectar = 1;
                    venda.IdPacote = 0;
                    venda.idTipoTurismo = Int32.TryParse(reserva.tipo_turismo_id, out int turismosId) ? turismosId : 0;
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure in this method, so the outer catch produces "Erro ao salvar
                // venda afiliados: Erro ao gerar venda afiliados: ...".
                throw new Exception("Erro ao gerar venda afiliados: " + ex.Message);
            }

            return venda;
        }

      




    }
}
