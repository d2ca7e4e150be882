/*
 * Serves the receptive-sales routes of VendasController: reading a user's sales, service statuses,
 * user data, tariffs and passenger lists, registering sale items, and importing sales for a
 * period. Registration runs through one cVendasEmissivo, whose transaction (trasacao) every
 * Seguranca object built in SalvarItens joins, so all items are committed or rolled back together.
 * Import validates the request, maps the rows returned by cVendaItensReceptivo to models, attaches
 * each sale's passengers, and then flags the returned sales as imported in a separate update.
 * Wherever a user id is needed, it is the authenticated identity's name converted to int.
 */
using API.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;


namespace API.Controller
{
    public partial class VendasController : ApiController
    {
        /// <summary>
        /// The identity name is read as the numeric user id, and cVendasMes.buscaVendasMotorista
        /// returns that user's sales as rows of column name to text.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("BuscaVendasporUsuario")]

        public List<Dictionary<string,string>> BuscaVendasporUsuario()
        {
            Seguranca.cVendasMes vendas = new Seguranca.cVendasMes();
            int idUsuario = Convert.ToInt32(this.User.Identity.Name);

            return vendas.buscaVendasMotorista(idUsuario);
        }
            


        /// <summary>
        /// Unlike the routes around it, this one carries no [Authorize] attribute.
        /// </summary>
        [HttpGet]
        [Route("StatusServicos")]
        public List<Dictionary<string, string>> StatusServicos()
        {
            Seguranca.cStatusServicos servicos = new cStatusServicos();

            return servicos.ListaStatusServico();


        }

        /// <summary>
        /// Saves the request's items inside one transaction and answers with JSON rather than an
        /// HTTP error: codigoretorno "0" with an empty msg on success, or "1" with the exception
        /// message.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("CadastrarVendasReceptivo/")]
        public JObject CadastrarVendasReceptivo([FromBody] Model.Vendas request)
        {

            // The bound request is turned back into text and deserialized into a new Vendas;
            // dados, not request, is what SalvarItens receives.
            API.Model.Vendas dados = JsonConvert.DeserializeObject<API.Model.Vendas>(request.ToString());

            // This object owns the transaction that every helper in SalvarItens is built on, and
            // only this object commits or cancels it.
            Seguranca.cVendasEmissivo vendasEmissivo = new Seguranca.cVendasEmissivo();
            try
            {
                // itens da venda
                SalvarItens(vendasEmissivo, dados);
                // The commit comes after the last item is written, so a failure on any item leaves
                // none of the items saved.
                vendasEmissivo.fechaTransacao();
                return JObject.Parse("{\"codigoretorno\" : \"0\", \"msg\" : \"\"}");

            }
            catch (Exception e)
            {
                // Any exception from any item rolls back everything written during this call
                // before the error answer is built.
                vendasEmissivo.cancelaTransacao();
                return JObject.Parse("{\"codigoretorno\" : \"1\", \"msg\" : \"" + e.Message  + "\"}");
            }
        }

        /// <summary>
        /// Copies each payment's numparcelas onto the sale object; with several payments the last
        /// one's count is kept, and nothing is written to the database here.
        /// </summary>
        private void SalvarPagamento(Seguranca.cVendasEmissivo venda, API.Model.VendasReceptivo vendas)
        {

            cParcelasDaVenda pagamentos = new Seguranca.cParcelasDaVenda(venda.trasacao);

            foreach (VendaPagamento p in vendas.pagamentos)
            {
                venda.nparcelasCredLoja = p.numparcelas;
            }
        }

        /// <summary>
        /// For each item, loads its service status. A REMARCACAO status updates the date and time
        /// of an existing item, and any other status inserts a new item. The new item's sequence,
        /// service, supplier, unit and fares come from the database, the request and fixed codes.
        /// </summary>
        private void SalvarItens(Seguranca.cVendasEmissivo venda, API.Model.Vendas vendas)
        {
            // item is the record being written; nseq is a separate instance that only runs the
            // sequence query.
            cVendaItensReceptivo item = new Seguranca.cVendaItensReceptivo(venda.trasacao);
            Seguranca.cVendaItensReceptivo nseq = new cVendaItensReceptivo(venda.trasacao);
            Seguranca.cPessoas pessoa = new Seguranca.cPessoas(venda.trasacao);
            Seguranca.cStatusServicos ss = new Seguranca.cStatusServicos(venda.trasacao);
            // Yields the next idseqitens of the sale, which is max + 1, or 0 when the sale has no
            // items yet; e.g. items 0, 1 and 2 give 3. The query is built once but run for each
            // item, so each insert sees the rows already inserted in this transaction.
            string sqlSeq = string.Format("select isnull((select max(idseqitens)+1 as Seq from vendaitens where idvenda = {0}),0) ", vendas.Venda);

            foreach (VendaItens itens in vendas.Itens)
            {
                int stsid = itens.idStatusServico;


                ss.AllClean();
                // The status is looked up by the id the request sent, and the id stored on the
                // item is the one read back from the loaded status row.
                ss.addWhere("idstatusservico", stsid);
                ss.CarregarObj();
                item.IDSTATUSSERVICO = ss.idstatusservico;

                // A reschedule changes only the four date and time columns of an item that already
                // exists; no fares, passengers or sequence are touched.
                if (ss.flinterno == "REMARCACAO")
                {
                    // BUSCAR ITEM E ATUALIZAR
                    item.AllClean();
                    // The item to change is identified by its sequence within the sale, so
                    // itens.idSeqItens must belong to vendas.Venda.
                    item.addWhere("IDSEQITENS", itens.idSeqItens);
                    item.addWhere("IDVENDA", vendas.Venda);
                    item.Carregar();
                    // Only the columns registered with addCampo are written, and Update records
                    // the logged-in user's id.
                    item.addCampo("DATAAPRESENTACAO", Convert.ToDateTime(itens.DataApresentacao), true);
                    item.addCampo("HORAAPRESENTACAO", itens.HoraApresentacao.ToString(), true);
                    item.addCampo("DDATAIN", Convert.ToDateTime(itens.DataServico), true);
                    item.addCampo("DSHORAIN", itens.HoraServico.ToString(), true);
                    item.Update(Convert.ToInt32(this.User.Identity.Name));

                }
                else
                {
                    // Salva Itens
                    // Ajusta o sequencial do item
                    item.IDSEQITENS = Convert.ToInt32(nseq.executaEscalar(sqlSeq));
                    // The sequence set just above comes from the scalar query run on nseq.
                    item.IDVENDA = vendas.Venda;


                    // Carrega tarifario
                    cTarifaServicos ts = new cTarifaServicos(venda.trasacao);
                    // The tariff row chosen by itens.idTarifario supplies the item's service and
                    // supplier, and no other field of the row is used here.
                    ts.AllClean();
                    ts.addWhere("idtarifaservicos", itens.idTarifario);
                    ts.Carregar();

                    item.IDSERVICO = ts.getValorAsInt("idservico");
                    item.IDFORNECEDOR = ts.getValorAsInt("idfornecedor");

                    // Alimenta Campo dos Itens da venda
                    item.TIPOVENDA = "EXTRA";
                    // These markers are fixed for every inserted item, whatever the request
                    // contains: flaplicativo 1, IDLEADSPDV 1 and ORIGEM "ITENS", with TIPOVENDA
                    // "EXTRA" set just above.
                    item.flaplicativo = 1;
                    item.DDATARESERVA = itens.DataReserva;
                    item.DATAAPRESENTACAO = Convert.ToDateTime(itens.DataApresentacao);
                    item.HORAAPRESENTACAO = itens.HoraApresentacao.ToString();
                    item.DDATAIN = Convert.ToDateTime(itens.DataServico);
                    item.DSHORAIN = itens.HoraServico.ToString();
                    item.IDLEADSPDV = 1;
                    item.ORIGEM = "ITENS";

                    // The logged-in user becomes the item's emitter, guide and driver at once, and
                    // that person's unit is copied only when their pessoas row is found.
                    int idpessoa = Convert.ToInt32(this.User.Identity.Name);
                    // Busca dados da pessoa e atualiza a unidade da mesma na venda
                    pessoa.AllClean();
                    pessoa.addWhere("idPessoa", idpessoa);
                    pessoa.CarregarObj();

                    if (pessoa.temregistro)
                    {
                        item.IDUNIDADE = pessoa.idunidade;
                    }

                    item.idEmissorItem = idpessoa;
                    item.IDGUIA = idpessoa;
                    item.idMotorista = idpessoa;
                    // These are fixed codes: transfer type 1, commission category 2, currency 1
                    // for both client and supplier, and exchange rates of 1.
                    item.idTipoTransfer = 1;
                    item.IDCATEGORIACOMISSAO = 2;
                    item.IDMOEDA = 1;
                    item.IDMOEDANET = 1;
                    // With a client rate of 1, every …MO value below equals its local value; e.g.
                    // ADTVenda 150 / 1 = 150.
                    item.NCAMBIOCLIENTE = 1;
                    item.NCAMBIOFORNECEDOR = 1;
                    item.NADT = itens.Adulto;
                    item.NCHD = itens.CHD;
                    item.NMIDADE = itens.MelhorIdade;
                    item.NCOLO = itens.Reduzida;
                    item.FREE = itens.FREE;
                    // Sums all five passenger counts, FREE included; e.g. 2 adults, 1 child, 0
                    // reduced, 1 senior and 1 free give 5, and the quantity takes the same value.
                    item.NPAX = item.NADT + item.NCHD + item.NCOLO + item.NMIDADE + item.FREE;
                    item.NQUANTIDADE = item.NPAX;
                    item.NTARIFAADT = itens.ADTVenda;
                    item.NTARIFACHD = itens.CHDVenda;
                    item.NTARIFACOLO = itens.ReduzidaVenda;
                    item.NTARIFAMIDADE = itens.MelhorIdadeVenda;
                    item.NTARIFAADTMO = (itens.ADTVenda / item.NCAMBIOCLIENTE);
                    item.NTARIFACHDMO = (itens.CHDVenda / item.NCAMBIOCLIENTE);
                    item.NTARIFACOLOMO = (itens.ReduzidaVenda / item.NCAMBIOCLIENTE);
                    item.NTARIFAMIDADEMO = (itens.MelhorIdadeVenda / item.NCAMBIOCLIENTE);
                    // All discount fields start at zero, and only the per-type discounts are
                    // filled, and only for CONFIRMADO; NVALORDESCONTO and NTOTALDESCONTO (and
                    // their …MO fields) stay 0 in every case.
                    item.VLADTDESCONTO = 0;
                    item.VLCHDDESCONTO = 0;
                    item.VLCOLODESCONTO = 0;
                    item.VLMIDESCONTO = 0;
                    item.NVALORDESCONTO = 0;
                    item.NTOTALDESCONTO = 0;
                    item.VLADTDESCONTOMO = 0;
                    item.VLCHDDESCONTOMO = 0;
                    item.VLCOLODESCONTOMO = 0;
                    item.VLMIDESCONTOMO = 0;
                    item.NVALORDESCONTOMO = 0;
                    item.NTOTALDESCONTOMO = 0;

                    if (ss.flinterno == "CONFIRMADO")
                    {
                        item.VLADTDESCONTO = itens.ADTDesconto;
                        item.VLCHDDESCONTO = itens.CHDDesconto;
                        item.VLCOLODESCONTO = itens.ReduzidaDesconto;
                        item.VLMIDESCONTO = itens.MelhorIdadeDesconto;
                        item.VLADTDESCONTOMO = (itens.ADTDesconto / item.NCAMBIOCLIENTE);
                        item.VLCHDDESCONTOMO = (itens.CHDDesconto / item.NCAMBIOCLIENTE);
                        item.VLCOLODESCONTOMO = (itens.ReduzidaDesconto / item.NCAMBIOCLIENTE);
                        item.VLMIDESCONTOMO = (itens.MelhorIdadeDesconto / item.NCAMBIOCLIENTE);
                    }

                    // Adds the four per-type fares exactly as sent, with no count multiplier and
                    // no discount subtracted; e.g. ADT 100 and CHD 50 with the rest 0 give 150
                    // whatever NPAX is.
                    item.NTOTALITEM = item.NTARIFAADT + item.NTARIFACHD + item.NTARIFACOLO + item.NTARIFAMIDADE;
                    // The row is inserted under the user's id, and CalcularTotaisItem then runs
                    // for the new row's key in the same transaction.
                    item.InsertObj(Convert.ToInt32(this.User.Identity.Name)); 
                    item.CalcularTotaisItem(venda.trasacao, item.chave);
                    // A fresh instance is built for the next item, so no field of this item
                    // carries into the next insert; the REMARCACAO branch reuses item without
                    // doing this.
                    item = new Seguranca.cVendaItensReceptivo(venda.trasacao);
                }

            }
        }

        /// <summary>
        /// Marks the sale as a draft of the receptive system with processed situation 1. Only when
        /// idvenda is 0 does it number, stamp and insert a new sale; otherwise the fields are set
        /// on the object and nothing is written.
        /// </summary>
        private void SalvarVenda(Seguranca.cVendasEmissivo venda, API.Model.VendasReceptivo vendas)
        {
            Seguranca.cUsuario usuario = new Seguranca.cUsuario(venda.trasacao);

            venda.nSituacao = cVendasMes.RASCUNHO;
            venda.nSituacaoProcessada = 1;
            venda.nSistema = cVendasMes.RECEPTIVO;
            if (vendas.idvenda == 0)
            {
                // The sale number comes from cSequenciaControle on the shared transaction, and
                // dsIncluiu becomes "dd/MM/yy HH:mm:ss" followed by the user name in upper case.
                venda.idVenda = cSequenciaControle.gerarSeqVenda(venda.trasacao, Convert.ToInt32(this.User.Identity.Name));
                venda.dsIncluiu = System.DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " " + usuario.getValorAsString("nmusuario").ToUpper();
                venda.dDataEmissao = Convert.ToDateTime(vendas.dataEmissao);
                venda.idEmpresa = 1;
                venda.InsertObj(Convert.ToInt32(this.User.Identity.Name));
            }
        }

        /// <summary>
        /// Looks up the user by the identity name passed as text, with no conversion to int.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("DadosDoUsuario")]
        public List<Dictionary<string, string>> DadosDoUsuario()
        {
            Seguranca.cUsuario usuario = new Seguranca.cUsuario();

            return usuario.ListaDadosDoUsuario(this.User.Identity.Name);

        }

        /// <summary>
        /// Despite the variable's type, the list returned is the tariff list from
        /// cFormadePagamento.GetTarifario.
        /// </summary>
        [Authorize]
        [HttpGet]
        [Route("GetTarifario")]
        public List<Dictionary<string, string>> GetTarifario()
        {
            Seguranca.cFormadePagamento tarifario = new Seguranca.cFormadePagamento();

            return tarifario.GetTarifario();

        }

        /// <summary>
        /// Deserializes the body into importador, rejects a bad sale number or period with an
        /// exception, and returns the loaded sales, which CarregarVendasReceptivo also flags as
        /// imported.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("ImportarVendas")]
        public List<VendasReceptivoTodos> ImportarVendasPorPerodo([FromBody] JObject venda)
        {
            // Busca venda dentro do periodo
            importador vendas = JsonConvert.DeserializeObject<importador>(venda.ToString());
            ValidarEntradaDoImportador(vendas);
            List<VendasReceptivoTodos> listaDeVendas = CarregarVendasReceptivo(vendas);
            return listaDeVendas;
        }

        // Busca lista de pax por DATA DE SERVIÇO e por Guia -
        
        [Authorize]
        [HttpPost]
        [Route("BuscaListaPax")]
        public List<Dictionary<string, string>> BuscaListaPax(JObject data) {

            // dataServico is parsed with Convert.ToDateTime and passed on as yyyy-MM-dd, and
            // idguia is converted to int before the query.
            Seguranca.cVendaPax pax = new Seguranca.cVendaPax();
            string dtPax = Convert.ToDateTime(data["dataServico"]).ToString("yyyy-MM-dd");
            int idguia = Convert.ToInt32(data["idguia"]);


            return pax.BuscaListaPax(dtPax, idguia); 
            
        }
        
        /// <summary>
        /// Builds one result per row, that is, one per item, and loads the sale's passengers for
        /// each row. A sale with three items therefore gets its passenger list three times, and its
        /// id is added to listIdVenda three times.
        /// </summary>
        private List<VendasReceptivoTodos> CarregarVendasReceptivo(importador venda) 
        {
            
            List<Dictionary<string, string>> dados = new Seguranca.cVendaItensReceptivo().CarregarVendasReceptivo(venda.idVenda, venda.dataInicial, venda.dataFinal);
            List<int> listIdVenda = new List<int>();
            List<VendasReceptivoTodos> vendaLista = new List<VendasReceptivoTodos>();

            
            foreach (Dictionary<string, string> dic in dados)
            {
                VendasReceptivoTodos v = new VendasReceptivoTodos();

                v.idvenda = Convert.ToInt32(dic["idVenda"]);
                // Only the text before the first space of dataInclusao is kept, which drops a time
                // part.
                v.dataInclusao = dic["dataInclusao"].Split(' ')[0];
                v.dataEmissao = dic["dataEmissao"];
                v.dataContabil = dic["dataContabil"];
                v.unidade = dic["unidade"];
                v.emissor = dic["emissor"];
                v.tipoTurismo = dic["tipoTurismo"];
                v.cliente = dic["cliente"];
                v.pacote = dic["pacote"];
                v.observacoes = dic["observacoes"];
                v.Item = Convert.ToInt32(dic["idItem"]);
                // DataReserva takes the emission date, and DataServico and HoraServico repeat the
                // presentation date and time; the key dataApreserntacao is used as the query
                // returns it.
                v.DataReserva = Convert.ToDateTime(dic["dataEmissao"]);
                v.DataApresentacao = Convert.ToDateTime(dic["dataApreserntacao"]);
                v.HoraApresentacao = dic["horaApresentacao"];
                v.DataServico = Convert.ToDateTime(dic["dataApreserntacao"]);
                v.HoraServico = dic["horaApresentacao"];
                v.Adulto = Convert.ToInt32(dic["nADT"]);
                v.CHD = Convert.ToInt32(dic["nCHD"]);
                v.COLO = Convert.ToInt32(dic["nINF"]);
                v.MelhorIdade = Convert.ToInt32(dic["nMI"]);
                v.FREE = Convert.ToInt32(dic["nFREE"]);
                v.Servico = dic["servico"];
                v.Fornecedor = dic["fornecedor"];
                v.Hotel = dic["hotel"];
                v.pax = CarregarDadosDoPaxReceptivo(dic["idVenda"]);

                vendaLista.Add(v);
                listIdVenda.Add(v.idvenda);
            }

            // Ids 10, 10 and 12 give "10, 10, 12"; when no rows came back the string is empty and
            // no update runs.
            string idvendas = string.Join(", ", listIdVenda);
            if(!string.IsNullOrEmpty(idvendas)) {
                MarcarVendaComoImportada(idvendas);
            }

            return vendaLista;
        }

        /// <summary>
        /// Works like CarregarVendasReceptivo but returns one result per sale, with its passengers
        /// and items attached, and flags the same ids as imported.
        /// </summary>
        private List<VendasReceptivo> CarregarDadosGeraisDaVenda(importador venda)
        {
            List<Dictionary<string, string>> dados = new Seguranca.cVendaItensReceptivo().CarregarDadosGeraisDaVenda(venda.idVenda, venda.dataInicial, venda.dataFinal);
            List<int> listIdVenda = new List<int>();
            List<VendasReceptivo> vendaLista = new List<VendasReceptivo>();
            foreach (Dictionary<string, string> dic in dados)
            {
                VendasReceptivo v = new VendasReceptivo();

                v.idvenda = Convert.ToInt32(dic["idVenda"]);
                v.dataInclusao = dic["dataInclusao"].Split(' ')[0];
                v.dataEmissao = dic["dataEmissao"];
                v.dataContabil = dic["dataContabil"];
                v.unidade = dic["unidade"];
                v.emissor = dic["emissor"];
                v.tipoTurismo = dic["tipoTurismo"];
                v.cliente = dic["cliente"];
                v.pacote = dic["pacote"];
                v.observacoes = dic["observacoes"];
                v.pax = CarregarDadosDoPaxReceptivo(dic["idVenda"]);
                v.itens = CarregarDadosDosItens(dic["idVenda"]);
                vendaLista.Add(v);
                listIdVenda.Add(v.idvenda);
            }

            string idvendas = string.Join(", ", listIdVenda);
            if (!string.IsNullOrEmpty(idvendas))
            {
                MarcarVendaComoImportada(idvendas);
            }

            return vendaLista;
        }

        /// <summary>
        /// Sets flImportado = 1 for every id in the comma-separated list with one UPDATE … IN, in
        /// its own transaction that is separate from the read. On failure it rolls back and throws
        /// a generic message in place of the original one.
        /// </summary>
        private void MarcarVendaComoImportada(string idvendas)
        {
            Seguranca.cVendasEmissivo vendasI = new Seguranca.cVendasEmissivo();


            try
            {
                vendasI.addCampo("flImportado", 1, true);
                vendasI.addWhere("idvenda", idvendas, "IN");
                vendasI.Update(Convert.ToInt32(this.User.Identity.Name));
                vendasI.fechaTransacao();
            }
            catch (Exception)
            {
                vendasI.cancelaTransacao();

                throw new Exception("Erro ao atualizar Vendas");
            }


        }

        /// <summary>
        /// Maps each item row of the sale to a VendaItensReceptivo; descricao is filled from the
        /// guia column and veiculo from dsveiculo.
        /// </summary>
        public List<VendaItensReceptivo> CarregarDadosDosItens(object idvenda)
        {
            List<VendaItensReceptivo> itens = new List<VendaItensReceptivo>();
            List<Dictionary<string, string>> dados = new Seguranca.cVendaItensReceptivo().CarregarDadosItensReceptivo(idvenda);



            foreach (Dictionary<string, string> dado in dados)
            {
                VendaItensReceptivo item = new VendaItensReceptivo();

                item.idVenda = Convert.ToInt32(dado["idVenda"]);
                item.idItem = Convert.ToInt32(dado["idItem"]);
                item.idSeqItens = Convert.ToInt32(dado["idSeqItens"]);
                item.servico = dado["servico"];
                item.fornecedor = dado["fornecedor"];
                item.hotel = dado["hotel"];
                item.dataIn = dado["dataIn"];
                item.vooIn = dado["vooIN"];
                item.horaIn = dado["horaIn"];
                item.dataOut = dado["dataOut"];
                item.vooOut = dado["vooOut"];
                item.horaOut = dado["horaOut"];
                item.dataApresentacao = dado["dataApreserntacao"];
                item.horaApresentacao = dado["horaApresentacao"];
                item.descricao = dado["guia"];
                item.motorista = dado["motorista"];
                item.veiculo = dado["dsveiculo"];
                item.tipoTransfer = dado["tipoTransfer"];
                item.nADT = Convert.ToInt32(dado["nADT"]);
                item.nCHD = Convert.ToInt32(dado["nCHD"]);
                item.nINF = Convert.ToInt32(dado["nINF"]);
                item.nMI = Convert.ToInt32(dado["nMI"]);
                item.nFREE = Convert.ToInt32(dado["nFREE"]);

                itens.Add(item);
            }

            return itens;

        }

        /// <summary>
        /// Maps each passenger row of the sale, and the query is called with 0 as its second
        /// argument.
        /// </summary>
        private List<VendaPaxReceptivo> CarregarDadosDoPaxReceptivo(object idvenda)
        {
            List<VendaPaxReceptivo> itens = new List<VendaPaxReceptivo>();

            
            List<Dictionary<string, string>> dados  = new Seguranca.cVendaPax().CarregarDadosDoPaxReceptivo(idvenda, 0);

            foreach (Dictionary<string, string> dado in dados)
            {
                VendaPaxReceptivo pax = new VendaPaxReceptivo();
                
                pax.idVenda = Convert.ToInt32(dado["idVenda"]);
                pax.idItem = Convert.ToInt32(dado["idItem"]);
                pax.idSeqItem = Convert.ToInt32(dado["idSeqItens"]);
                pax.idSeqPax = Convert.ToInt32(dado["idSeqPax"]);
                pax.pax = dado["nmPax"];
                pax.documento = dado["dsDocumento"];
                pax.nascimento = dado["dNascimento"];
                pax.telefone = dado["dsTelefone"];
                pax.tipoPax = dado["tpPax"];
                pax.principal = dado["flPrincipal"];
                pax.necessidadeEspecial = dado["flNecessidadeEspecial"];
                pax.observacoes = dado["dsNecessidadeEspecial"];
                pax.ingresso = dado["EntradaEvento"];

                itens.Add(pax);
            }

            return itens;

        }

        /// <summary>
        /// Rejects a negative sale number, so 0 passes, and an initial date later than the final
        /// one, so equal dates pass; the messages carry &lt;b&gt; markup around the values.
        /// </summary>
        private void ValidarEntradaDoImportador(importador venda)
        {
            if (venda.idVenda < 0)
            {
                throw new Exception($"Número de venda inválida: <b>{venda.idVenda}</b>");
            }

            if (venda.dataInicial > venda.dataFinal)
            {
                throw new Exception($"A data Incial <b>{venda.dataInicial} </b> é Maior que data Final <b>{venda.dataFinal} </b>");
            }
        }
    }
}
