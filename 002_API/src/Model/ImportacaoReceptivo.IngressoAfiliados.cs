/*
 * Imports affiliate tickets into existing sales and holds the pricing helpers for affiliate
 * reservations. SalvarIngressoAfiliados validates the request body, then opens one database
 * transaction through a cVendasEmissivo and hands it to the item, status and ticket table objects
 * so every write commits or rolls back together. The discount pair shares the static
 * descontoPromocional: CalcularDescontoPromocional must run first to set the ratio, and
 * CalcularDescontoPorItem then applies it to each item. The fare helpers turn passenger counts per
 * type into a tariff lookup and wrap any failure in an exception whose message starts with "#Erro
 * ao buscar Tarifa:".
 */
using Newtonsoft.Json;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using static API.Controller.IntegradorController;
using Ingresso = API.Controller.IntegradorController.Ingresso;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {

        #region atributos

        /// <summary>
        /// Returns 400 for a bad body, 500 with the exception text when anything fails inside the
        /// transaction, and otherwise 200 with a message built from one fragment per ticket, which
        /// either reports a ticket already on file or a ticket just imported.
        /// </summary>
        public static RetornoIngresso SalvarIngressoAfiliados(IngressoAfiliados Ingresso)
        {
            RetornoIngresso retorno = new RetornoIngresso();
            String msg = "";

            // ==== PASSO 1: Validação do Objeto Principal (Ingresso) ====

            if (Ingresso == null)
            {
                retorno.Status = (int)HttpStatusCode.BadRequest; // 400
                retorno.Mensagem = "O objeto de entrada (Body) está nulo.";
                return retorno;
            }

            // Validação do osBriverix (int) - Assumindo que 0 ou negativo é inválido
            if (Ingresso.osBriverix <= 0)
            {
                retorno.Status = (int)HttpStatusCode.BadRequest;
                retorno.Mensagem = string.Format("O campo 'osBriverix' é inválido ou obrigatório. Valor recebido: {0}", Ingresso.osBriverix);
                return retorno;
            }

            // Validação da lista principal 'ingressos' (List<Ingresso>)
            if (Ingresso.ingressos == null || !Ingresso.ingressos.Any())
            {
                retorno.Status = (int)HttpStatusCode.BadRequest;
                retorno.Mensagem = "A lista de 'ingressos' está vazia ou nula.";
                return retorno;
            }

            // The other three table objects are built on venda.trasacao, so all their reads and
            // writes join the sale's transaction, and the one commit or rollback on venda covers
            // them all.
            cVendasEmissivo venda = new cVendasEmissivo();
            cVendaItensReceptivo vi = new cVendaItensReceptivo(venda.trasacao);
            cStatusServicos stats = new cStatusServicos(venda.trasacao);
            cIngressosAfiliados IngressosAfiliados = new cIngressosAfiliados(venda.trasacao);

            // ==== PASSO 2: Validação dos Itens (dentro do loop) ====

            foreach (var item in Ingresso.ingressos)
            {
                // 2a. Validação de 'osBriverixVoucher' (int)
                if (item.osBriverixVoucher <= 0)
                {
                    // The table objects and their transaction already exist at this point, so each
                    // early return in this loop rolls back first; the checks above return before
                    // anything is opened. All items are checked before any write, so one bad item
                    // rejects the whole batch.
                    retorno.Status = (int)HttpStatusCode.BadRequest;
                    retorno.Mensagem = "Item com 'osBriverixVoucher' inválido.";
                    venda.cancelaTransacao();
                    return retorno;
                }

                // 2b. Validação de 'localizador' (string)
                if (string.IsNullOrWhiteSpace(item.localizador))
                {
                    retorno.Status = (int)HttpStatusCode.BadRequest;
                    retorno.Mensagem = string.Format("Item {0} está sem o campo 'localizador'.", item.osBriverixVoucher);
                    venda.cancelaTransacao();
                    return retorno;
                }
            }

            //  PASSO 3: Execução
            try
            {
                // 3a. Buscar a Venda (Otimizado: só busca a venda pai 1 vez)
                venda.addWhere("idVenda", (Object)Ingresso.osBriverix);
                // The parent sale is loaded once for the whole batch; every ticket is written
                // against Ingresso.osBriverix.
                venda.CarregarObj();

                if (!venda.temregistro)
                {
                    // Lança exceção para iniciar o CATCH e o ROLLBACK
                    throw new Exception(string.Format("Venda Briverix {0} não encontrada.", Ingresso.osBriverix));
                }

                // 3b. Iterar e processar cada ingresso
                foreach (var item in Ingresso.ingressos)
                {
                    // Limpar VendaItens
                    vi.AllClean();
                    vi.addWhere("IDITEM", (Object)item.osBriverixVoucher);
                    vi.Carregar();
                    // The current reservation and hotel locator texts are kept so the new locator
                    // can be appended to them in the update below.
                    String reserva = vi.getValorAsString("DSRESERVA");
                    String LOCALIZADORHOTEL = vi.getValorAsString("DSLOCALIZADORHOTEL");

                    if (!vi.temregistro)
                    {
                        // Lança exceção para iniciar o CATCH e o ROLLBACK
                        throw new Exception(string.Format("Venda Briverix {0} não encontrada.", Ingresso.osBriverix));
                    }

                    // A ticket is matched by its PDF URL; if that URL is already stored, the
                    // ticket is only reported with the sale and item it belongs to, and nothing is
                    // written for it.
                    IngressosAfiliados.AllClean();
                    IngressosAfiliados.addWhere("UrlPDF", (Object)item.ingressoUrl);
                    IngressosAfiliados.Carregar();

                    if (IngressosAfiliados.temregistro)
                    {
                        msg += string.Format("O Ingresso {0} foi cadastrado para a Venda {1} Voucher: {2} |",
                                             item.localizador, IngressosAfiliados.getValorAsInt("idVenda"), IngressosAfiliados.getValorAsInt("IDITEM"));

                        continue;
                    }
                    else
                    {
                        //Excluindo caso já exsita 

                        IngressosAfiliados.AllClean();
                        IngressosAfiliados.addWhere("IDITEM", (Object)item.osBriverixVoucher);
                        IngressosAfiliados.addWhere("Localizador", (Object)item.localizador);
                        IngressosAfiliados.Delete();

                        // Salvar o ingresso na tabela dedicada de ingressos
                        IngressosAfiliados.AllClean();
                        IngressosAfiliados.addCampo("IDITEM", (Object)item.osBriverixVoucher);
                        IngressosAfiliados.addCampo("idVenda", (Object)Ingresso.osBriverix);
                        IngressosAfiliados.addCampo("DataEmissao", (Object)DateTime.Now);
                        IngressosAfiliados.addCampo("Localizador", (Object)item.localizador);
                        IngressosAfiliados.addCampo("URLPDF", (Object)item.ingressoUrl, false);
                        IngressosAfiliados.Insert();

                        // Se deu certo, atualizar o VendaItens
                        vi.AllClean();
                        stats.AllClean();
                        stats.addWhere("dsstatusservico", (Object)"EMITIDO ");
                        stats.Carregar();
                        if (stats.temregistro)
                        {
                            vi.addCampo("IDSTATUSSERVICO", stats.getValorAsInt("idstatusservico"));
                        }
                        
                        vi.addWhere("IDITEM", (Object)item.osBriverixVoucher);
                        // Appends to the existing reservation text: with reserva "ABC" and locator
                        // "X1" the field becomes "ABC;X1", and an empty field becomes just "X1".
                        if (reserva != "")
                        {
                            vi.addCampo("DSRESERVA", reserva + ";" + item.localizador);
                        }
                        else
                        {
                            vi.addCampo("DSRESERVA", item.localizador);
                        }

                        // The hotel locator field is built the same way but joined with " | ", so
                        // "H1" and "X1" give "H1 | X1".
                        if (LOCALIZADORHOTEL != "")
                        {
                            vi.addCampo("DSLOCALIZADORHOTEL", LOCALIZADORHOTEL + " | " + item.localizador);
                        }
                        else
                        {
                            vi.addCampo("DSLOCALIZADORHOTEL", item.localizador);
                        }
                        vi.Update();

                        msg += string.Format("Ingresso {0} importado Voucher {1} | ", item.localizador, item.osBriverixVoucher);
                    }
                }

                // Se chegamos aqui, todos os ingressos foram processados com sucesso. Confirmar a transação.
                venda.fechaTransacao();
            }
            catch (Exception ex)
            {
                // Se CATCH do escopo final para garantir que QUALQUER erro de BD seja capturado e a transação desfeita.
                venda.cancelaTransacao();

                retorno.Status = (int)HttpStatusCode.InternalServerError; // 500
                retorno.Mensagem = ex.Message;
                return retorno;
            }

            // PASSO 4: Fim Com Sucesso (Retorno 200)
            retorno.Status = (int)HttpStatusCode.OK; // 200
            retorno.Mensagem = msg.ToString();
            return retorno;
        }

        /// <summary>
        /// Sets the static descontoPromocional to the ratio of discounts paid to discounts quoted.
        /// Payments count only when vc_metodo is "desconto"; quoted discounts are the value times
        /// quantity of each pax under a product whose tx_observacoes is "DESCONTO", compared
        /// without regard to case. With 30 paid and 60 quoted the ratio is 0.5.
        /// </summary>
        private static void CalcularDescontoPromocional(
            ReservaAfiliados reserva,
            List<ProdutoAfiliados> produtos,
            List<PagamentoAfiliados> pagAfiliado)
        {
            List<PaxAfiliados> itens = new List<PaxAfiliados>();
            // The ratio starts at zero on every call, so a value from an earlier reservation never
            // carries over.
            descontoPromocional = 0;
            decimal descontosPagamentoAfiliados = 0.00M;
            decimal descontosCotacaoAfiliados = 0;

            foreach (PagamentoAfiliados pItem in pagAfiliado)
            {
                if (pItem.vc_metodo != "desconto") continue;
                descontosPagamentoAfiliados += funcoes.PontoPorVirgula(pItem.de_valor);
            }

            foreach (ProdutoAfiliados item in produtos)
            {
                // The product's item list is deserialized only when its text is not the text of
                // false; the inner loop then walks the list held in itens.
                if (item.itens.ToString() != false.ToString())
                    itens = JsonConvert.DeserializeObject<List<PaxAfiliados>>(item.itens.ToString());

                foreach (PaxAfiliados pax in itens)
                {
                    if ((!string.IsNullOrEmpty(item.tx_observacoes) ? item.tx_observacoes : "").ToUpper() == "DESCONTO")
                        descontosCotacaoAfiliados += funcoes.PontoPorVirgula(pax.vc_valor * pax.it_quantidade);
                }
            }

            // When both totals are zero, they are equal and the ratio stays at 1. When the quoted
            // total is positive, the rounded quotient replaces it, so equal positive totals also
            // give 1.
            if (descontosCotacaoAfiliados == descontosPagamentoAfiliados)
                descontoPromocional = 1;

            if (descontosCotacaoAfiliados > 0)
                descontoPromocional = Math.Round(descontosPagamentoAfiliados / descontosCotacaoAfiliados, 4);
        }
        /// <summary>Calcula o desconto promocional de 1 item</summary>
        private static decimal CalcularDescontoPorItem(decimal valorItem, decimal taxa, out decimal percentualDescontoItem)
        {
            // Returns the item's discount amount as its value times the ratio, rounded to 8
            // places. Through the out parameter it also gives that amount as a percentage of the
            // value less the fee. With value 200, fee 20 and ratio 0.5 the discount is 100 and the
            // percentage is 100 / 180 * 100 = 55.5556.
            percentualDescontoItem = 0;
            decimal descontoTotalPromocionalItem = 0;

            // A zero value is treated as 1, so a free item still gets a discount of ratio × 1.
            if (valorItem == 0)
                valorItem = 1;

            if (descontoPromocional > 0)
            {
                descontoTotalPromocionalItem = Math.Round(valorItem * descontoPromocional, 8);
                // The percentage is left at 0 when the value equals the fee, which keeps the
                // division away from zero.
                if (valorItem - taxa != 0)
                    percentualDescontoItem = Math.Round(((descontoTotalPromocionalItem / (valorItem - taxa)) * 100), 4);
            }

            return descontoTotalPromocionalItem;
        }

        /// <summary>Calcula a Tarifa do servico</summary>
        private static cTarifarios.TarifaItem BuscarTarifaPorServico(Dictionary<string, Paxs> itemPaxs,
                                                                 int idTipoTransfer,
                                                                 int idServico,
                                                                 int idMoedaItem,
                                                                 string DataServico,
                                                                 ref string dsCateg)
        {
            List<Dictionary<string, string>> resultItens = new List<Dictionary<string, string>>();
            cTarifarios tarifario = new cTarifarios();


            try
            {
                // A transfer type of 1 is regular, and every other value is treated as private.
                string dstipotransfer = (idTipoTransfer == 1 ? "REGULAR" : "PRIVATIVO");

                // A passenger type missing from the dictionary counts as zero.
                var qtdeAdt = (itemPaxs.ContainsKey("ADT") ? itemPaxs["ADT"].quantidade : 0);
                var qtdeChd = (itemPaxs.ContainsKey("CHD") ? itemPaxs["CHD"].quantidade : 0);
                var qtdeColo = (itemPaxs.ContainsKey("COLO") ? itemPaxs["COLO"].quantidade : 0);
                var qtdeMi = (itemPaxs.ContainsKey("MI") ? itemPaxs["MI"].quantidade : 0);
                var qtdeRed = (itemPaxs.ContainsKey("RED") ? itemPaxs["RED"].quantidade : 0);
                var qtdeFREE = (itemPaxs.ContainsKey("FREE") ? itemPaxs["FREE"].quantidade : 0);

                // On private transfers the free passengers are added to the adult count, so 2 ADT
                // and 1 FREE are looked up as 3 adults, with the FREE count still passed on its
                // own.
                qtdeAdt = (dstipotransfer == "PRIVATIVO" ? qtdeAdt + qtdeFREE : qtdeAdt);

                cServicos objServico;
                string nomeServicoErro = "";
                // The service row gives the name used in the not-found message and the category
                // passed to the tariff search; an unknown id puts the id into the message instead.
                using (objServico = new cServicos())
                {
                    objServico.addWhere("idservico", (Object)idServico);
                    objServico.CarregarObj();

                    if (objServico.temregistro)
                        nomeServicoErro = objServico.dsNome;
                    else
                        nomeServicoErro = "IDSERVIÇO NÃO ENCONTRADO #(" + idServico.ToString() + ")";
                }

                List<Dictionary<string, object>> infoTarifario = tarifario.BuscarTarifario(
                    qtdeAdt, qtdeChd,
                    qtdeColo, qtdeMi,
                    qtdeRed, qtdeFREE,
                    DataServico, 0,
                    idTipoTransfer, 1,
                    idServico, objServico.dsCateg);

                // An empty result is turned into an exception, which the catch below wraps, so the
                // caller sees "#Erro ao buscar Tarifa: Tarifa NÃO ENCONTRADA ...".
                if (infoTarifario.Count == 0)
                {
                    throw new Exception("Tarifa NÃO ENCONTRADA Tipo: " + dstipotransfer + " Serviço: " + nomeServicoErro);
                }

                cTarifarios.TarifaItem tarIndex = tarifario.MontarTarifa(infoTarifario);
                // The service category is written back to the caller only when a tariff was found
                // and built.
                dsCateg = objServico.dsCateg;

                return tarIndex;
            }
            catch (Exception ex)
            {
                throw new Exception("#Erro ao buscar Tarifa: " + ex.Message);
            }
        }

        private static List<Dictionary<String, object>> BuscarTarifaCombos(
                                                                int idCombo,
                                                                string DataServico)
        {
            cTarifaServicosPacotes Combo = new cTarifaServicosPacotes();
            List<Dictionary<string, string>> resultItens = new List<Dictionary<string, string>>();

            try
            {
                // Any failure of the combo lookup is rethrown with the same prefix that the other
                // fare helpers use.
                return Combo.BuscarTarifaItensCombo(idCombo, DataServico, false);
            }
            catch (Exception ex)
            {
                throw new Exception("#Erro ao buscar Tarifa: " + ex.Message);
            }
        }

        /// <summary>
        /// Works like BuscarTarifaPorServico, but the lookup keys on the package service id and on
        /// the category given by the caller. idServico is used only to find the service name for
        /// the error text.
        /// </summary>
        private static cTarifarios.TarifaItem BuscarTarifaComboPorServico(
                                                                 Dictionary<string, Paxs> itemPaxs,
                                                                 int idTipoTransfer,
                                                                 int idPacoteServico,
                                                                 int idMoedaItem,
                                                                 string DataServico,
                                                                 string CategServico,
                                                                 int idCombo,
                                                                 int idServico)
        {
            List<Dictionary<string, string>> resultItens = new List<Dictionary<string, string>>();
            cTarifariosItensCombo tarifario = new cTarifariosItensCombo();

            try
            {
                string dstipotransfer = (idTipoTransfer == 1 ? "REGULAR" : "PRIVATIVO");

                var qtdeAdt = (itemPaxs.ContainsKey("ADT") ? itemPaxs["ADT"].quantidade : 0);
                var qtdeChd = (itemPaxs.ContainsKey("CHD") ? itemPaxs["CHD"].quantidade : 0);
                var qtdeColo = (itemPaxs.ContainsKey("COLO") ? itemPaxs["COLO"].quantidade : 0);
                var qtdeMi = (itemPaxs.ContainsKey("MI") ? itemPaxs["MI"].quantidade : 0);
                var qtdeRed = (itemPaxs.ContainsKey("RED") ? itemPaxs["RED"].quantidade : 0);
                var qtdeFREE = (itemPaxs.ContainsKey("FREE") ? itemPaxs["FREE"].quantidade : 0);

                qtdeAdt = (dstipotransfer == "PRIVATIVO" ? qtdeAdt + qtdeFREE : qtdeAdt);

                string nomeServicoErro = "";
                using (cServicos objServico = new cServicos())
                {
                    objServico.addWhere("idservico", (Object)idServico);
                    objServico.CarregarObj();

                    nomeServicoErro = objServico.dsNome;
                }

                List<Dictionary<string, object>> infoTarifario = tarifario.BuscarTarifarioCombo(
                    qtdeAdt, qtdeChd,
                    qtdeColo, qtdeMi,
                    qtdeRed, qtdeFREE,
                    DataServico, 0,
                    idTipoTransfer, 1,
                    idPacoteServico, CategServico);

                if (infoTarifario.Count == 0)
                {
                    // The activity date is parsed again only for this message; if the parse fails,
                    // that exception is wrapped by the catch instead.
                    throw new Exception($"Tarifa NÃO ENCONTRADA Combo: {idCombo} Serviço: {nomeServicoErro} Data da Atividade: {Convert.ToDateTime(DataServico).ToString("dd/MM/yyyy")}");
                }

                cTarifarios.TarifaItem tarIndex = tarifario.MontarTarifa(infoTarifario);

                return tarIndex;
            }
            catch (Exception ex)
            {
                throw new Exception("#Erro ao buscar Tarifa: " + ex.Message);
            }
        }

        private static void EnviarErro(VendaAfiliados reserva, Exception e, int localizador = 0)
        {
            Email email = new Email();

            // The reservation id is used when it is non-zero; otherwise the given locator is used,
            // so the reported text reads like "AF123 #message".
            int IdReserva = Convert.ToInt32(reserva.idReserva) != 0
                        ? Convert.ToInt32(reserva.idReserva)
                        : localizador;

            Utils.OnException(reserva, string.Format("AF{0} #{1}", IdReserva, e.Message), HttpStatusCode.BadRequest);
        }
        #endregion
    }
}
