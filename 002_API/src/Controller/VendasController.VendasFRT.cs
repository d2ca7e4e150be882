using API.Model;
using Newtonsoft.Json;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Http;

namespace API.Controller
{
    /// <summary>
    /// Routes resolve as Vendas/VendasFRTporPeriodo/. [Authorize] on the action rejects
    /// unauthenticated callers before the body runs.
    /// </summary>
    public partial class VendasController : ApiController
    {
        /// <summary>
        /// Metodo que busca os dados de venda de acordo com os parametros que foram passados no filtro
        /// </summary>
        /// <param name="parametro"></param>
        /// <returns> RETORNA INFORMAÇÕES DAS VENDAS, ITENS DE CADA VENDA, PAX E LISTA DE PAGAMENTOS FEITOS DE CADA VENDA, TUDO EM UMA ESTRUTURA DE LISTA </returns>
        [Authorize]
        [HttpPost]
        [Route("VendasFRTporPeriodo/")]
        public List<VendasEmissivo> APIVendasFRT([System.Web.Http.FromBody] Parametros parametro)
        {
            cVendasMes vendas = new cVendasMes();
            int idvenda = parametro.Cliente;
            int idvendaAux = 0;
            // Cliente is passed as the sale id argument of this search. The search runs before the
            // try, so a failure here is not logged by the handlers below and reaches the caller
            // unchanged.
            var buscaVendas = vendas.BuscarVendasOnasys(parametro.Localizador, parametro.DataEmissao, idvenda, true);
            List<VendasEmissivo> listaVendas = new List<VendasEmissivo>();

            // Errors not caught per sale, mostly type conversions while mapping rows, end the
            // whole request. No partial list is returned.
            try
            {    
                // SE TIVER QUALQUER TIPO DE ERRO NA BUSCA DE DADOS DENTRO DESSAS VARIAVEIS, O VALOR VAI VIR VAZIO, MAS NAO DEVE IMPEDIR O FLUXO, INFORMAÇÃO NAO ESSENCIAL
                List<Dictionary<string, dynamic>> buscaCabecaVenda = new List<Dictionary<string, dynamic>>();
                List<Dictionary<string, dynamic>> buscaItensVenda = new List<Dictionary<string, dynamic>>();
                List<Dictionary<string,dynamic>> buscaPaxPorVenda = new List<Dictionary<string, dynamic>>();
                DataTable buscaCartoesPorVenda = new DataTable();

                VendasEmissivo UmaVenda = new VendasEmissivo();
                VendaItensEmissivo UmItemDaVenda = new VendaItensEmissivo();
                VendaPax UmPax = new VendaPax();
                CartoesDaVenda UmCartao = new CartoesDaVenda();

                List<VendaItensEmissivo> ListaDeItensDeUmaVenda = new List<VendaItensEmissivo>();
                List<VendaPax> ListaPax = new List<VendaPax>();
                List<CartoesDaVenda> ListaCartoesDeUmaVenda = new List<CartoesDaVenda>();

                foreach (var buscaPrincipalDeVendas in buscaVendas)
                {
                    // This holds the sale being processed so the outer catch can name it in its
                    // message. It stays 0 if the failure comes before the first sale.
                    idvendaAux = buscaPrincipalDeVendas["idVenda"]; // USAR PARA POSSIVEL ERRO DE VENDA NÃO ADICIONADA POR UM MOTIVO EX: CACHORRO ENTROU NO TEXTO.

                    // Each sale gets its own cVendasMes and transaction, shared by the three
                    // helpers below. A failure then only has to cancel that sale's transaction.
                    vendas = new cVendasMes();
                    cCartoesDaVenda cartoesDaVenda = new cCartoesDaVenda(vendas.trasacao);
                    cVendaItensEmissivo itensVenda = new cVendaItensEmissivo(vendas.trasacao);                    
                    cVendaPax paxVenda = new cVendaPax(vendas.trasacao);

                    try
                    {
                        // All four lookups share one try, so a failure in any of them drops the
                        // whole sale, not just that part of it.
                        buscaCabecaVenda = vendas.buscaCabecaVenda(buscaPrincipalDeVendas["idVenda"], false);                    
                        buscaItensVenda = itensVenda.getVendaItensAPI(buscaPrincipalDeVendas["idVenda"], false);
                        buscaPaxPorVenda = paxVenda.listaPaxAPI(buscaPrincipalDeVendas["idVenda"], false);
                        buscaCartoesPorVenda = cartoesDaVenda.getDadosCartoesVenda(buscaPrincipalDeVendas["idVenda"], true);
                    }
                    catch(Exception err)
                    {
                        funcoes.GravarErro("Erro ao buscar os dados do item: " + err.Message);
                        // The sale is cancelled, logged and skipped. It does not appear in the
                        // result and the loop goes on with the next sale.
                        vendas.cancelaTransacao();
                        continue;
                    }
                    // BUSCANDO OS DADOS PRINCIPAIS --->>
                    UmaVenda = new VendasEmissivo();
                    UmItemDaVenda = new VendaItensEmissivo();
                    UmPax = new VendaPax();
                    UmCartao = new CartoesDaVenda();

                    // These lists are recreated for each sale. Without this, items, passengers and
                    // cards of earlier sales would also appear under later ones.
                    ListaDeItensDeUmaVenda = new List<VendaItensEmissivo>();
                    ListaPax = new List<VendaPax>();
                    ListaCartoesDeUmaVenda = new List<CartoesDaVenda>();

                    // An empty passenger result leaves an empty list on the sale, never null. The
                    // card and item blocks below behave the same way.
                    if (buscaPaxPorVenda.Count > 0)
                    {
                        //USADO PARA RETORNAR OS DADOS DA TABELA BUSCAPAXPORVENDA
                        foreach (Dictionary<string, dynamic> paxDaVenda in buscaPaxPorVenda)
                        {
                            // A new object per row keeps each list entry distinct. Reusing one
                            // instance would fill the list with copies of the last row.
                            UmPax = new VendaPax();
                            UmPax.idSeqItens = paxDaVenda["idseqitens"];
                            UmPax.idSeqPax = paxDaVenda["idseqpax"];
                            UmPax.dsNome = paxDaVenda["dsnome"];
                            UmPax.dsSobrenome = paxDaVenda["dssobrenome"];
                            UmPax.dsBilheteLocInicial = paxDaVenda["dsBilheteLocInicial"];

                            ListaPax.Add(UmPax);
                        }
                    }                    

                    // USADO PARA RETORNAR OS NUMEROS DOS CARTOES
                    if (buscaCartoesPorVenda.Rows.Count > 0)
                    {
                        foreach(DataRow itensCartoes in buscaCartoesPorVenda.Rows)
                        {
                            UmCartao = new CartoesDaVenda();
                            UmCartao.idAgrupamentoPagamento = Convert.ToInt32(itensCartoes["idAgrupamentoPagamento"]);
                            // DBNull.ToString() is empty, so a null operator id becomes 0 instead
                            // of throwing. juros below follows the same rule.
                            UmCartao.IdOperadora = !string.IsNullOrEmpty(itensCartoes["IdOperadora"].ToString()) ? Convert.ToInt32(itensCartoes["IdOperadora"]) : 0;
                            UmCartao.tpCategoria = itensCartoes["tpCategoria"].ToString();                            
                            // Columns read without an empty check throw on DBNull. That happens
                            // outside the per-sale try, so one bad card row fails the whole
                            // request rather than just this sale.
                            UmCartao.nNumParcelas = Convert.ToInt32(itensCartoes["nNumParcelas"]);
                            UmCartao.nTaxaCC = Convert.ToDecimal(itensCartoes["nTaxaCC"]);
                            UmCartao.nTaxaAntecip = Convert.ToDecimal(itensCartoes["nTaxaAntecip"]);
                            UmCartao.nValorCartao = Convert.ToDecimal(itensCartoes["nValorCartao"]);
                            // The MO values are copies of the card values. nCambio is not applied
                            // to them.
                            UmCartao.nValorCartaoMO = UmCartao.nValorCartao;
                            UmCartao.nValorLiquido = Convert.ToDecimal(itensCartoes["nValorLiquido"]);
                            UmCartao.nValorLiquidoMO = UmCartao.nValorLiquido;                            
                            UmCartao.dsTipo = itensCartoes["dsTipo"].ToString();
                            // A missing date becomes 0001-01-01, the same as DateTime.MinValue, so
                            // callers must treat that value as "no date".
                            UmCartao.dDataEmissao = !string.IsNullOrEmpty(itensCartoes["dDataEmissao"].ToString()) ? Convert.ToDateTime(itensCartoes["dDataEmissao"]) : Convert.ToDateTime("0001-01-01");
                            UmCartao.dPrimeiroVcto = !string.IsNullOrEmpty(itensCartoes["dPrimeiroVcto"].ToString()) ? Convert.ToDateTime(itensCartoes["dPrimeiroVcto"]) : Convert.ToDateTime("0001-01-01");
                            UmCartao.nNumeroCartao = itensCartoes["nNumeroCartao"].ToString();
                            UmCartao.dsAutorizacao = itensCartoes["dsAutorizacao"].ToString();
                            UmCartao.idMoeda = Convert.ToInt32(itensCartoes["idMoeda"]);
                            UmCartao.nCambio = Convert.ToDecimal(itensCartoes["nCambio"]);                            
                            UmCartao.tpConta = Convert.ToInt32(itensCartoes["tpConta"]);
                            UmCartao.dsnome = itensCartoes["dsnome"].ToString();
                            UmCartao.nDiaVencimentoCC = Convert.ToInt32(itensCartoes["nDiaVencimentoCC"]);
                            UmCartao.localizador = itensCartoes["localizador"].ToString();
                            UmCartao.juros = !string.IsNullOrEmpty(itensCartoes["juros"].ToString()) ? Convert.ToDecimal(itensCartoes["juros"]) : 0;

                            ListaCartoesDeUmaVenda.Add(UmCartao);
                        }                        
                    }

                    //USADO PARA RETORNAR OS ITENS DAS VENDAS
                    if (buscaItensVenda.Count > 0)
                    {
                        foreach (Dictionary<string, dynamic> itemDaVenda in buscaItensVenda)
                        {
                            UmItemDaVenda = new VendaItensEmissivo();
                            UmItemDaVenda.IDITEM = itemDaVenda["IDITEM"];
                            UmItemDaVenda.IDVENDA = itemDaVenda["IDVENDA"];
                            UmItemDaVenda.IDSEQITENS = itemDaVenda["IDSEQITENS"];
                            UmItemDaVenda.DSLOCALIZADORHOTEL = itemDaVenda["DSLOCALIZADORHOTEL"];
                            UmItemDaVenda.DDATAEMISSAOITEM = itemDaVenda["DDATAEMISSAOITEM"];
                            UmItemDaVenda.DVENCIMENTOFORNECEDOR = itemDaVenda["DVENCIMENTOFORNECEDOR"];
                            UmItemDaVenda.IDSERVICO = itemDaVenda["IDSERVICO"];
                            UmItemDaVenda.IDFORNECEDOR = itemDaVenda["IDFORNECEDOR"];
                            UmItemDaVenda.IDPRESTADOR = itemDaVenda["IDPRESTADOR"];
                            UmItemDaVenda.DSNOMEPRESTADOR = itemDaVenda["DSNOMEPRESTADOR"];
                            UmItemDaVenda.DSDESTINOHOTEL = itemDaVenda["DSDESTINOHOTEL"];
                            UmItemDaVenda.DSCIDADEPRESTADOR = itemDaVenda["DSCIDADEPRESTADOR"];
                            UmItemDaVenda.DDATAIN = itemDaVenda["DDATAIN"];
                            UmItemDaVenda.DDATAOUT = itemDaVenda["DDATAOUT"];
                            UmItemDaVenda.DSTIPOAPARTAMENTO = itemDaVenda["DSTIPOAPARTAMENTO"];
                            UmItemDaVenda.DSDESCRICAO1 = itemDaVenda["DSDESCRICAO1"];
                            UmItemDaVenda.DSDESTINOS = itemDaVenda["DSDESTINOS"];
                            UmItemDaVenda.DSORIGEM = itemDaVenda["DSORIGEM"];
                            UmItemDaVenda.NNOITES = itemDaVenda["NNOITES"];
                            UmItemDaVenda.DSREGIME = itemDaVenda["DSREGIME"];
                            UmItemDaVenda.NADT = itemDaVenda["NADT"];
                            UmItemDaVenda.NCHD = itemDaVenda["NCHD"];
                            UmItemDaVenda.NPAX = itemDaVenda["NPAX"];
                            UmItemDaVenda.NQUANTIDADE = itemDaVenda["NQUANTIDADE"];
                            UmItemDaVenda.DSTAXABRL = itemDaVenda["DSTAXABRL"];
                            UmItemDaVenda.IDMOEDA = itemDaVenda["IDMOEDA"];
                            UmItemDaVenda.NADICLUCRO = itemDaVenda["NADICLUCRO"];
                            UmItemDaVenda.NADICLUCROMO = itemDaVenda["NADICLUCROMO"];
                            // Only the fare is rounded here, to 2 places using Math.Round's
                            // default midpoint-to-even rule (10.125 gives 10.12). The other fare
                            // and fee columns pass through unrounded.
                            UmItemDaVenda.NTARIFA = Math.Round(itemDaVenda["NTARIFA"], 2);
                            UmItemDaVenda.NTARIFAMO = itemDaVenda["NTARIFAMO"];
                            UmItemDaVenda.NTARIFANET = itemDaVenda["NTARIFANET"];
                            UmItemDaVenda.NTARIFANETMO = itemDaVenda["NTARIFANETMO"];
                            UmItemDaVenda.NTAXAEMBARQUE = itemDaVenda["NTAXAEMBARQUE"];
                            UmItemDaVenda.NTAXAEMBARQUEMO = itemDaVenda["NTAXAEMBARQUEMO"];
                            // This is a case-sensitive substring test, so any Integrador
                            // containing "Onasys" takes this branch. A null Integrador throws
                            // here, inside the outer try, which aborts the whole list.
                            if (parametro.Integrador.Contains("Onasys"))
                            {
                                UmItemDaVenda.NCOMISSAOOVER = itemDaVenda["NCOMISSAOOVERREPASSE"];
                                UmItemDaVenda.NCOMISSAOOVERMO = itemDaVenda["NCOMISSAOOVERREPASSEMO"];
                                UmItemDaVenda.NPERCOMISSAO = itemDaVenda["NPERCOMISSAOREPASSE"];
                                UmItemDaVenda.NCOMISSAONORMAL = itemDaVenda["NCOMISSAONORMALREPASSE"];
                                UmItemDaVenda.NCOMISSAONORMALMO = itemDaVenda["NCOMISSAONORMALREPASSEMO"];
                                UmItemDaVenda.NCOMISSAOEMPRESA = itemDaVenda["NCOMISSAOREPASSE"];
                                UmItemDaVenda.NCOMISSAOEMPRESAMO = itemDaVenda["NCOMISSAOREPASSEMO"];

                                // For this integrator the repasse figures are moved into the main
                                // commission fields above and the repasse fields are zeroed, so
                                // the same amount is not reported twice.
                                UmItemDaVenda.NPERCOMISSAOREPASSE = 0;
                                UmItemDaVenda.NCOMISSAONORMALREPASSE = 0;
                                UmItemDaVenda.NCOMISSAONORMALREPASSEMO = 0;
                                UmItemDaVenda.NCOMISSAOREPASSE = 0;
                                UmItemDaVenda.NCOMISSAOREPASSEMO = 0;
                                // These two lines must stay after the NCOMISSAOOVER assignments
                                // above and before the NPEROVER calculation. They replace the over
                                // commission with the discount values, and NPEROVER is computed
                                // from the replaced value. NVALORDESCONTO and NVALORDESCONTOMO
                                // themselves are not set in this branch.
                                UmItemDaVenda.NCOMISSAOOVERMO = itemDaVenda["NVALORDESCONTOMO"]; //desconto mo
                                UmItemDaVenda.NCOMISSAOOVER = itemDaVenda["NVALORDESCONTO"];//desconto
                                // NCOMISSAOOVER already holds the discount from the line above and
                                // NTARIFA is rounded to 2 places, so this is the discount as a
                                // percentage of the fare, kept to 4 places. Example: discount 15,
                                // fare 300 gives 15 * 100 / 300 = 5.0000. A zero NTARIFA gives
                                // 0. An exception from this line is outside the
                                // per-sale try, so it reaches the outer catch and ends the whole
                                // request.
                                UmItemDaVenda.NPEROVER = UmItemDaVenda.NTARIFA != 0 ? (Math.Round(((UmItemDaVenda.NCOMISSAOOVER * 100) / UmItemDaVenda.NTARIFA), 4)) : 0;
                            }
                            else
                            {
                                UmItemDaVenda.NCOMISSAOOVER = itemDaVenda["NCOMISSAOOVER"];
                                UmItemDaVenda.NCOMISSAOOVERMO = itemDaVenda["NCOMISSAOOVERMO"];
                                UmItemDaVenda.NPERCOMISSAO = itemDaVenda["NPERCOMISSAO"];
                                UmItemDaVenda.NCOMISSAONORMAL = itemDaVenda["NCOMISSAONORMAL"];
                                UmItemDaVenda.NCOMISSAONORMALMO = itemDaVenda["NCOMISSAONORMALMO"];
                                UmItemDaVenda.NPERCOMISSAOREPASSE = itemDaVenda["NPERCOMISSAOREPASSE"];
                                UmItemDaVenda.NCOMISSAONORMALREPASSE = itemDaVenda["NCOMISSAONORMALREPASSE"];
                                UmItemDaVenda.NCOMISSAONORMALREPASSEMO = itemDaVenda["NCOMISSAONORMALREPASSEMO"];
                                UmItemDaVenda.NCOMISSAOREPASSE = itemDaVenda["NCOMISSAOREPASSE"];
                                UmItemDaVenda.NCOMISSAOREPASSEMO = itemDaVenda["NCOMISSAOREPASSEMO"];
                                UmItemDaVenda.NCOMISSAOEMPRESA = itemDaVenda["NCOMISSAOEMPRESA"];
                                UmItemDaVenda.NCOMISSAOEMPRESAMO = itemDaVenda["NCOMISSAOEMPRESAMO"];
                                UmItemDaVenda.NVALORDESCONTOMO = itemDaVenda["NVALORDESCONTOMO"];
                                UmItemDaVenda.NVALORDESCONTO = itemDaVenda["NVALORDESCONTO"];
                            }
                            
                            UmItemDaVenda.NBASECOMISSAO = itemDaVenda["NBASECOMISSAO"];
                            UmItemDaVenda.NBASECOMISSAOMO = itemDaVenda["NBASECOMISSAOMO"];
                            UmItemDaVenda.NBASEREPASSE = itemDaVenda["NBASEREPASSE"];
                            UmItemDaVenda.NBASEREPASSEMO = itemDaVenda["NBASEREPASSEMO"];
                            UmItemDaVenda.NTOTALNET = itemDaVenda["NTOTALNET"];
                            UmItemDaVenda.NTOTALNETMO = itemDaVenda["NTOTALNETMO"];
                            UmItemDaVenda.NCOMISSAOREMARCREPASSE = itemDaVenda["NCOMISSAOREMARCREPASSE"];
                            UmItemDaVenda.NCOMISSAOREMARCREPASSEMO = itemDaVenda["NCOMISSAOREMARCREPASSEMO"];
                            UmItemDaVenda.NADICBONUS = itemDaVenda["NADICBONUS"];
                            UmItemDaVenda.NADICBONUSMO = itemDaVenda["NADICBONUSMO"];
                            UmItemDaVenda.NRAV = itemDaVenda["NRAV"];
                            UmItemDaVenda.NRAVMO = itemDaVenda["NRAVMO"];
                            UmItemDaVenda.NLUCROVENDA = itemDaVenda["NLUCROVENDA"];
                            UmItemDaVenda.NLUCROVENDAMO = itemDaVenda["NLUCROVENDAMO"];
                            UmItemDaVenda.NFORMAPAGAMENTO = itemDaVenda["NFORMAPAGAMENTO"];
                            UmItemDaVenda.NFORMALANCAMENTO = itemDaVenda["NFORMALANCAMENTO"];
                            UmItemDaVenda.NTOTALITEM = itemDaVenda["NTOTALITEM"];
                            UmItemDaVenda.NTOTALITEMMO = itemDaVenda["NTOTALITEMMO"];
                            UmItemDaVenda.NCAMBIOCLIENTE = itemDaVenda["NCAMBIOCLIENTE"];
                            UmItemDaVenda.NCAMBIOFORNECEDOR = itemDaVenda["NCAMBIOFORNECEDOR"];
                            UmItemDaVenda.NPERIRRF = itemDaVenda["NPERIRRF"];
                            UmItemDaVenda.NVALORIRRF = itemDaVenda["NVALORIRRF"];
                            UmItemDaVenda.NVALORIRRFMO = itemDaVenda["NVALORIRRFMO"];
                            UmItemDaVenda.NADICEXTRASMO = itemDaVenda["NADICEXTRASMO"];
                            UmItemDaVenda.NADICEXTRAS = itemDaVenda["NADICEXTRAS"];
                            UmItemDaVenda.NADICEXTRASLUCROMO = itemDaVenda["NADICEXTRASLUCROMO"];
                            UmItemDaVenda.NADICEXTRASLUCRO = itemDaVenda["NADICEXTRASLUCRO"];
                            UmItemDaVenda.NOUTRASTAXAS = itemDaVenda["NOUTRASTAXAS"];
                            UmItemDaVenda.NOUTRASTAXASCOB = itemDaVenda["NOUTRASTAXASCOB"];
                            UmItemDaVenda.NOUTRASTAXASMO = itemDaVenda["NOUTRASTAXASMO"];
                            UmItemDaVenda.NSEGUROS = itemDaVenda["NSEGUROS"];
                            UmItemDaVenda.NSEGUROSMO = itemDaVenda["NSEGUROSMO"];
                            UmItemDaVenda.NPAGOOUTROSMO = itemDaVenda["NPAGOOUTROSMO"];
                            UmItemDaVenda.NPAGOOUTROS = itemDaVenda["NPAGOOUTROS"];
                            UmItemDaVenda.NETCLIENTEMO = itemDaVenda["NETCLIENTEMO"];
                            UmItemDaVenda.NETCLIENTE = itemDaVenda["NETCLIENTE"];
                            UmItemDaVenda.IDMOEDACOB = itemDaVenda["IDMOEDACOB"];
                            UmItemDaVenda.NTARIFACOB = itemDaVenda["NTARIFACOB"];
                            UmItemDaVenda.NTARIFANETCOB = itemDaVenda["NTARIFANETCOB"];
                            UmItemDaVenda.NTAXADUCOB = itemDaVenda["NTAXADUCOB"];
                            UmItemDaVenda.NTAXAEMBARQUECOB = itemDaVenda["NTAXAEMBARQUECOB"];
                            UmItemDaVenda.NSEGUROSCOB = itemDaVenda["NSEGUROSCOB"];
                            UmItemDaVenda.NOUTRASTAXASCOB = itemDaVenda["NOUTRASTAXASCOB"];
                            UmItemDaVenda.NCOMISSAOOVERCOB = itemDaVenda["NCOMISSAOOVERCOB"];
                            UmItemDaVenda.NCOMISSAONORMALCOB = itemDaVenda["NCOMISSAONORMALCOB"];
                            UmItemDaVenda.NTAXACCCFCOB = itemDaVenda["NTAXACCCFCOB"];
                            if (!parametro.Integrador.Contains("Onasys"))
                                UmItemDaVenda.NCOMISSAOEMPRESA = itemDaVenda["NCOMISSAOEMPRESA"];
                            UmItemDaVenda.NTOTALNETCOB = itemDaVenda["NTOTALNETCOB"];
                            // An empty or null importer code falls back to "ONA" plus the sale id.
                            // For example, IDVENDA 1234 gives "ONA1234". The order number below
                            // uses the same fallback, and otherwise becomes "<importer> / 1234".
                            UmItemDaVenda.NIMPORTADORVENDA = string.IsNullOrEmpty(itemDaVenda["NIMPORTADORVENDA"]) ? string.Format("ONA{0}", itemDaVenda["IDVENDA"]) : itemDaVenda["NIMPORTADORVENDA"];
                            UmItemDaVenda.DSORDEMCOMPRA = string.IsNullOrEmpty(itemDaVenda["NIMPORTADORVENDA"]) ? string.Format("ONA{0}", itemDaVenda["IDVENDA"]) : string.Format("{0} / {1}", itemDaVenda["NIMPORTADORVENDA"], itemDaVenda["IDVENDA"]);

                            ListaDeItensDeUmaVenda.Add(UmItemDaVenda);
                        }
                    }    

                    // BUSCANDO O RETORNO DA TABELA VENDAS
                    foreach (Dictionary<string, dynamic> dadosCabecaVenda in buscaCabecaVenda)                        
                    {                        
                        // One VendasEmissivo is added per header row. If the header lookup returns
                        // no rows, the sale is left out even when items, passengers and cards were
                        // loaded.
                        UmaVenda = new VendasEmissivo();
                        UmaVenda.idVenda = dadosCabecaVenda["idVenda"];
                        // An empty or null header date becomes 0001-01-01. Otherwise the text is
                        // parsed with the server's current culture.
                        UmaVenda.dDataEmissao = string.IsNullOrEmpty(dadosCabecaVenda["dDataEmissao"]) ? Convert.ToDateTime("0001-01-01") : Convert.ToDateTime(dadosCabecaVenda["dDataEmissao"]);
                        UmaVenda.dDataContabil = string.IsNullOrEmpty(dadosCabecaVenda["dDataContabil"]) ? Convert.ToDateTime("0001-01-01") : Convert.ToDateTime(dadosCabecaVenda["dDataContabil"]);
                        UmaVenda.dsObservacoes1 = dadosCabecaVenda["dsObservacoes1"];
                        UmaVenda.dsObservacoes2 = dadosCabecaVenda["dsObservacoes2"];
                        UmaVenda.dsObservacoes3 = dadosCabecaVenda["dsObservacoes3"];
                        UmaVenda.nSituacao = dadosCabecaVenda["nSituacao"];
                        UmaVenda.nTotaldaVenda = dadosCabecaVenda["nTotaldaVenda"];
                        UmaVenda.nPagoDinheiro = dadosCabecaVenda["nPagoDinheiro"];
                        UmaVenda.nPagoCreditoLoja = dadosCabecaVenda["nPagoCreditoLoja"];
                        UmaVenda.nPagoCartaoLoja = dadosCabecaVenda["nPagoCartaoLoja"];
                        UmaVenda.nparcelasCredLoja = dadosCabecaVenda["nparcelasCredLoja"];
                        UmaVenda.nPerAntecVenda = dadosCabecaVenda["nPerAntecVenda"];
                        UmaVenda.idEmissor = dadosCabecaVenda["idEmissor"];
                        UmaVenda.idCliente = dadosCabecaVenda["idCliente"];
                        UmaVenda.idAgente = dadosCabecaVenda["idAgente"];
                        UmaVenda.dsEmailSolicitante = dadosCabecaVenda["dsEmailSolicitante"];
                        UmaVenda.dsSolicitante = dadosCabecaVenda["dsSolicitante"];
                        UmaVenda.idPromotor = dadosCabecaVenda["idPromotor"];
                        UmaVenda.idEmpresa = dadosCabecaVenda["idEmpresa"];
                        UmaVenda.idfinanceira = dadosCabecaVenda["idfinanceira"];
                        UmaVenda.dsObsCredito = dadosCabecaVenda["dsObsCredito"];
                        UmaVenda.idCentroCusto = dadosCabecaVenda["idCentroCusto"];
                        UmaVenda.dsAutorizouPrejuizo = dadosCabecaVenda["dsAutorizouPrejuizo"];
                        UmaVenda.dsIncluiu = dadosCabecaVenda["dsIncluiu"];
                        UmaVenda.dsAlterou = dadosCabecaVenda["dsAlterou"];
                        UmaVenda.dsLiberouCredito = dadosCabecaVenda["dsLiberouCredito"];
                        UmaVenda.dVencimentoRepasse = dadosCabecaVenda["dVencimentoRepasse"];
                        UmaVenda.dVencimentoUnico = dadosCabecaVenda["dVencimentoUnico"];
                        UmaVenda.nDiaVencimento = dadosCabecaVenda["nDiaVencimento"];
                        UmaVenda.idbanco = dadosCabecaVenda["idbanco"];
                        UmaVenda.nCambio = dadosCabecaVenda["nCambio"];                        
                        UmaVenda.idMoeda = dadosCabecaVenda["idMoeda"];
                        UmaVenda.dDataConferenciaFP = dadosCabecaVenda["dDataConferenciaFP"];
                        UmaVenda.dsUsuarioConferioFP = dadosCabecaVenda["dsUsuarioConferioFP"];
                        UmaVenda.idComercial = dadosCabecaVenda["idComercial"];
                        UmaVenda.nSituacaoProcessada = dadosCabecaVenda["nsituacaoprocessada"];
                        UmaVenda.IdPacote = dadosCabecaVenda["IdPacote"];
                        UmaVenda.nPerDesconto = dadosCabecaVenda["nPerDesconto"];
                        UmaVenda.vlValorPacote = dadosCabecaVenda["vlValorPacote"];
                        UmaVenda.dsOpcaoPacote = dadosCabecaVenda["dsOpcaoPacote"];
                        UmaVenda.idOcupacaoPacote = dadosCabecaVenda["idOcupacaoPacote"];
                        UmaVenda.idTipoQuartoPacote = dadosCabecaVenda["idTipoQuartoPacote"];
                        UmaVenda.idTipoQuartoPacote = dadosCabecaVenda["idTipoQuartoPacote"];
                        UmaVenda.idMoedaPacote = dadosCabecaVenda["idMoedapacote"];
                        // The header takes the importer code of its first item. A sale with no
                        // items gets the same "ONA" plus idVenda fallback.
                        UmaVenda.nImportadorVenda = ListaDeItensDeUmaVenda.Any() ? ListaDeItensDeUmaVenda[0].NIMPORTADORVENDA : string.Format("ONA{0}", UmaVenda.idVenda);
                        // Every header row of the same sale points to these same three list
                        // instances. They are only replaced when the next sale starts.
                        UmaVenda.ItensVenda = ListaDeItensDeUmaVenda;
                        UmaVenda.Pax = ListaPax;
                        UmaVenda.Pagamentos = ListaCartoesDeUmaVenda;
                        listaVendas.Add(UmaVenda);
                    }
                }
                // This holds only sales whose lookups all succeeded and that had at least one
                // header row, in the order returned by the main search.
                return listaVendas;
            }
            catch(Exception err)
            {
                funcoes.GravarErro(string.Format("Erro ao adicionar venda: {0} - Erro: {1}", idvendaAux, err.Message));
                // The new exception carries only the message text. The original exception type and
                // stack trace are not attached to it.
                throw new Exception(string.Format("Erro ao adicionar venda: {0} - Erro: {1}", idvendaAux, err.Message));
            }
            
            
        }
    }
}
