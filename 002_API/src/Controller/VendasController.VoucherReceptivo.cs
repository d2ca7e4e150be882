using API.Model;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Web;
using System.Web.Http;

namespace API.Controller
{
    public partial class VendasController : ApiController
    {

        #region Gerar voucher
        [Authorize]
        [HttpGet]
        [Route("consultaOS/{idvenda}")]
        public DadosVendaReceptivo ConsultaVoucherReceptivo(int idvenda)
        {
            var venda = new cVendasMes();
            var vendaCab = venda.voucherReceptivoCabeca(idvenda, false);
            var vendaItens = venda.voucherReceptivoItens(idvenda, true);


            var ret = new DadosVendaReceptivo();
            List<VoucherReceptivoItens> vecVouItem = new List<VoucherReceptivoItens>();
            PaxItem listDadosPax = new PaxItem();
            try
            {
                // Items are read only when a header row exists. With no header rows the result
                // keeps its defaults and Servicos is never assigned.
                if (vendaCab.Count > 0)
                {

                    // If the header query returns several rows, the last one wins.
                    foreach (var v in vendaCab)
                    {
                        ret.Venda = Convert.ToInt32(v["idvenda"]);
                        ret.idHotel = Convert.ToInt32(v["idHotel"]);
                        ret.Hotel = v["NomeHotel"];
                        ret.Titular = v["HospedePrincipal"];
                        ret.Email = v["Email"];
                        ret.Telefone = v["Telefone"];
                        ret.Documento = v["Documento"];
                        ret.Cliente = v["NomeCliente"];
                        ret.nADT = v["nAdt"];
                        ret.nCHD = v["nChd"];
                        ret.nCOLO = v["nColo"];
                        ret.nMIdade = v["nMidade"];
                        ret.FREE = v["FREE"];
                        ret.idIdioma = v["idIdioma"];
                        ret.Idioma = v["Idioma"];
                        ret.ObservacaoVenda = v["Observacao"];
                        ret.idTipoTurismo = v["idTipoTurismo"];
                        ret.TipoTurismo = v["TipoTurismo"];
                    }

                    foreach (var v in vendaItens)
                    {
                        var vouItem = new VoucherReceptivoItens();
                        vouItem.Voucher = v["Voucher"];
                        vouItem.idSeqItens = v["idSeqItens"];
                        vouItem.idServico = v["IdServico"];
                        vouItem.NomeServico = v["NomeServico"];
                        vouItem.idFornecedor = v["IDFORNECEDOR"];
                        vouItem.NomeFornecedor = v["NomeFornecedor"];
                        vouItem.ObservacaoServico = v["descricaoservico"];
                        vouItem.TipoTransfer = v["TipoTransfer"];
                        vouItem.Cia = v["Cia"];
                        vouItem.LocFornecedor = v["LocFornecedor"];
                        vouItem.Reserva = v["Reserva"];
                        vouItem.DataApresentacao = v["dataapresentacao"];
                        vouItem.QtdePax = v["NPAX"];
                        vouItem.HoraApresentacao = v["horaapresentacao"];
                        // Reserva can hold several locators separated by ';': "A1;B2" gives two
                        // lookups, each filtered by locator and by the item's voucher.
                        string[] localizadores = vouItem.Reserva.Split(';');
                        List<UrlIngresso> ingressos = new List<UrlIngresso>();
                        foreach(var localizador in localizadores)
                        {
                            // A new lookup object is created for each locator and disposed after
                            // its query.
                            using (cIngressosAfiliados ingressosAfiliados = new cIngressosAfiliados())
                            {
                                ingressosAfiliados.addWhere("Localizador", localizador);
                                ingressosAfiliados.addWhere("IDITEM", vouItem.Voucher);
                                ingressosAfiliados.Carregar();
                                // Only locators with a matching record add a ticket URL; the rest
                                // are dropped without notice.
                                if (ingressosAfiliados.temregistro)
                                {
                                    UrlIngresso urlIngressos = new UrlIngresso();
                                    urlIngressos.Localizador = ingressosAfiliados.getValorAsString("Localizador");
                                    urlIngressos.URLIngressos = ingressosAfiliados.getValorAsString("UrlPDF");

                                    ingressos.Add(urlIngressos);
                                }
                            }
                        }
                        vouItem.UrlIngressos = ingressos;
                        PaxItem listItemPax = new PaxItem();
                        // Per-category counts come from the item row, separate from the header
                        // totals.
                        listItemPax.Adulto = v["ADT"];
                        listItemPax.CHD = v["CHD"];
                        listItemPax.Reduzida = v["RED"];
                        listItemPax.MelhorIdade = v["MI"];
                        listItemPax.FREE = v["FREE"];
                        listDadosPax = listItemPax;
                        vouItem.PaxItens = listDadosPax;
                        vouItem.ObservacaoPax = v["obsPax"];
                        vouItem.LocPortal = v["LocPortal"];
                        vouItem.FileCliente = v["FileCliente"];

                        vouItem.idStatusServico = v["IDSTATUSSERVICO"];
                        vouItem.StatusServico = v["StatusServico"];

                        var listPaxes = new List<PaxItemDetalhe>();
                        // Passengers are loaded per item using the item's sequence, so each
                        // service lists only its own passengers.
                        using (cVendaPax oVendaPax = new cVendaPax())
                        {
                            var listDados = oVendaPax.CarregarDadosDoPaxReceptivo(idvenda, vouItem.idSeqItens);

                            foreach (var dicPax in listDados)
                            {
                                var paxItemDet = new PaxItemDetalhe();
                                paxItemDet.idSeqPax = Convert.ToInt32(dicPax["idSeqPax"]);
                                paxItemDet.NomePax = dicPax["nmPax"];
                                paxItemDet.Documento = dicPax["dsDocumento"];
                                paxItemDet.Nascimento = dicPax["dNascimento"];
                                paxItemDet.Telefone = dicPax["dsTelefone"];
                                paxItemDet.TipoPax = dicPax["tpPax"];
                                paxItemDet.EntradaEvento = dicPax["EntradaEvento"];
                                paxItemDet.Nacionalidade = dicPax["Nacionalidade"];
                                listPaxes.Add(paxItemDet);
                            }
                        }
                        vouItem.PaxDetalhes = listPaxes;

                        vecVouItem.Add(vouItem);
                    }
                    ret.Servicos = vecVouItem;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

            return ret;
        }
        #endregion

    }
}
