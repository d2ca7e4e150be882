using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices.ComTypes;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {
        /// <summary>
        /// Imports one affiliate booking in three stages: the sale header with its passengers, then
        /// the priced items, then the card payments. All wrappers share the sale's transaction,
        /// which is closed at the end. Each stage catches its own exception, cancels the
        /// transaction, logs and reports the error, and the next stage still runs. sequenciaItens
        /// and idVenda are passed by ref, so the caller sees the next free item sequence and the
        /// sale number used.
        /// </summary>
        private static void salvarVendaII(VendaAfiliados venda, List<Pagamento> Pagamentos, List<Produtos> Produtos, ref int sequenciaItens, ref int idVenda)
        {
            var _cVendasEmissivo = new cVendasEmissivo();

            var _cVendaItensEmissivo = new cVendaItensReceptivo(_cVendasEmissivo.trasacao);

            var _cCartoesDaVenda = new cCartoesDaVenda(_cVendasEmissivo.trasacao);

            var _cPaxReceptivo = new cPaxReceptivo(_cVendasEmissivo.trasacao);

            var _cPessoas = new cPessoas(_cVendasEmissivo.trasacao);

            var pcIdadeMinCrianca = false;

            // These are static members. They are reset so totals from a previous import never
            // carry into this one.
            SaldoCartao = 0.00M;
            TotalCartao = 0.00M;
            string registroPaxCybetor = "";
            string registroFpCybetor = "";
            List<Dictionary<string, string>> dadosPagamento = new List<Dictionary<string, string>>();
            cTarifarios.TarifaItem tarifaEscolhida = new cTarifarios.TarifaItem();
            string NomePagante = "";
            // Hotel 0 means the sale has no hotel yet. Items use it as their fallback hotel.
            Hotel = 0;

            try
            {
                _cVendasEmissivo.AllClean();
                // Only sales in situation 0, 1 or 2 are treated as existing. Any other situation
                // falls through to creating a new sale.
                _cVendasEmissivo.addWhere("idvenda", Convert.ToInt32(venda.OS));
                _cVendasEmissivo.addWhere("nSituacao", "0,1,2", "IN");
                _cVendasEmissivo.CarregarObj();

                _cPessoas.AllClean();
                _cPessoas.addWhere("idpessoa", venda.idUsuario);
                _cPessoas.CarregarObj();

                NomePagante = _cPessoas.temregistro ? _cPessoas.dsRazao : "Não encontrado";

                if (_cVendasEmissivo.temregistro)
                {
                    // Existing sales must use the receptive layout. Throwing here cancels the
                    // whole header stage.
                    if (_cVendasEmissivo.FLRECEPTIVO == 0)
                        throw new Exception(string.Format("A reserva {0} não pode ser importada porque a venda {1} está no layout antigo", venda.idReserva, venda.OS));

                    Hotel = _cVendasEmissivo.idHotel;
                    _cVendasEmissivo.nSituacao = 1;
                    _cVendasEmissivo.nSituacaoProcessada = 1;
                    // Notes are appended with a "; " separator, so each re-import adds to them.
                    _cVendasEmissivo.dsObservacoes3 += "; " + venda.Consideracoes;
                    _cVendasEmissivo.dsObservacoes2 += "; " + venda.Hotel;
                    // The change stamp uses a two-digit year, then the payer name and the channel
                    // tag.
                    _cVendasEmissivo.dsAlterou = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " " + NomePagante + " " + "AFILIADOS";
                    _cVendasEmissivo.UpdateObj(1, true);

                    idVenda = _cVendasEmissivo.idVenda;
                }
                else
                {
                    _cVendasEmissivo.AllClean();
                    _cPessoas.AllClean();
                    _cPessoas.addWhere("idpessoa", venda.idCliente);
                    _cPessoas.CarregarObj();

                    // An unknown client is replaced by the placeholder client configured for the
                    // integrator. Mensagem keeps the original id. If that setting has no row,
                    // indexing it throws.
                    if (!_cPessoas.temregistro)
                    {
                        var cliNaoLocalizado = funcoes.BuscarDadosIntegrador("clientenaolocalizado");
                        _cVendasEmissivo.idCliente = Convert.ToInt32(cliNaoLocalizado[0]["onasys"]);
                        Mensagem = $"Cliente Não Encontrado idCliente:{venda.idCliente}";
                    }
                    else
                        _cVendasEmissivo.idCliente = venda.idCliente;

                    _cVendasEmissivo.dsNomePax = venda.NomeTitular;
                    _cVendasEmissivo.nSistema = 1;
                    _cVendasEmissivo.dsObservacoes3 = venda.Consideracoes;
                    _cVendasEmissivo.dsObservacoes2 = venda.Hotel;
                    _cVendasEmissivo.idEmpresa = 7;
                    // The new sale number is generated inside the same transaction, before the
                    // insert.
                    idVenda = cSequenciaControle.gerarSeqVenda(_cVendasEmissivo.trasacao, _cVendasEmissivo.idUsuario);
                    _cVendasEmissivo.idVenda = idVenda;
                    _cVendasEmissivo.idEmissor = venda.idUsuario;
                    _cVendasEmissivo.dDataEmissao = venda.CreatedAt;
                    _cVendasEmissivo.dsIncluiu = _cVendasEmissivo.dsIncluiu + " " + NomePagante + " - AFILIADOS";
                    _cVendasEmissivo.dsemail = venda.Email;
                    _cVendasEmissivo.nSituacao = 1;
                    _cVendasEmissivo.nSituacaoProcessada = 1;
                    _cVendasEmissivo.FLRECEPTIVO = 1;
                    _cVendasEmissivo.flprospectar = 1;
                    _cVendasEmissivo.idTipoTurismo = venda.idTipoTurismo;
                    _cVendasEmissivo.idIdioma = venda.idIdioma;
                    _cVendasEmissivo.IdPacote = venda.idPacote;

                    _cVendasEmissivo.InsertObj(1, true);
                }

                // Pax registration belongs to the header stage, so a failure here also cancels the
                // sale insert or update.
                registroPaxCybetor = CadastrarPaxREceptivo(_cVendasEmissivo.trasacao, venda, Produtos, idVenda, _cPaxReceptivo, registroPaxCybetor, _cVendasEmissivo, ref registroFpCybetor);
            }
            catch (Exception ex)
            {
                _cVendasEmissivo.cancelaTransacao();

                funcoes.GravarErro($"Afiliados Erro ao salvarVendaII: Integrador: {venda.OS} - {ex.Message} - {ex.InnerException}");
                EnviarErro(venda, ex, 0);
            }

            try
            {
                foreach (var pagamento in Pagamentos)
                {
                    // Invoice and discount payments are not card money. They are left out of
                    // TotalCartao and dadosPagamento. Example: a card payment of 100 plus an
                    // invoice of 50 gives TotalCartao 100.
                    if (pagamento.Metodo != "invoice" && pagamento.Metodo != "desconto")
                    {
                        var dic = new Dictionary<string, string>();
                        dic.Add("id", pagamento.idPagamento.ToString());
                        dic.Add("autorizacao", !string.IsNullOrEmpty(pagamento.Autorizacao) ? pagamento.Autorizacao.ToString() : "");
                        dic.Add("valor", pagamento.Valor.ToString());

                        dadosPagamento.Add(dic);

                        TotalCartao += pagamento.Valor;
                    }
                }
                SaldoCartao = TotalCartao;

                var _cUsuario = new cUsuario(_cVendasEmissivo.trasacao);
                var _cContas = new cContas(_cVendasEmissivo.trasacao);
                var _cPerEmissorDife = new cPerEmissorDife(_cVendasEmissivo.trasacao);

                foreach (var produto in Produtos)
                {
                    foreach (var infoProduto in produto.InfoProduto)
                    {
                        // idCombo 0 marks a standalone item. A combo entry must have idServico 0.
                        // An entry with both values set is neither saved nor reported.
                        if (infoProduto.idCombo == 0)
                        {
                            _cVendaItensEmissivo.AllClean();
                            // Existing items are matched by reservation, affiliate product and
                            // sale, so a re-import updates the item instead of adding a duplicate.
                            _cVendaItensEmissivo.addWhere("nimportadorvenda", $"AF{venda.idReserva}");
                            _cVendaItensEmissivo.addWhere("idProdutoAfiliados", produto.idProduto);
                            _cVendaItensEmissivo.addWhere("idVenda", idVenda);
                            _cVendaItensEmissivo.CarregarObj();

                            // Clearing here keeps values from the previous loop pass out of a new
                            // insert. temregistro from this lookup later decides between insert
                            // and update.
                            if (!_cVendaItensEmissivo.temregistro)
                            {
                                _cVendaItensEmissivo.AllClean();
                            }

                            // A sale without a hotel takes the hotel of the first product that has
                            // one.
                            if (Hotel == 0 && produto.idHotel > 0)
                            {
                                _cVendasEmissivo.AllClean();
                                _cVendasEmissivo.addCampo("idhotel", produto.idHotel, true);
                                _cVendasEmissivo.addWhere("idvenda", idVenda);
                                _cVendasEmissivo.Update(1);

                                _cVendasEmissivo.AllClean();
                                _cVendasEmissivo.addWhere("idVenda", idVenda);
                                _cVendasEmissivo.CarregarObj();
                            }

                            Dictionary<string, Paxs> dicPax = new Dictionary<string, Paxs>();

                            var tipoTransfer = MontarDadosDosPaxsDoItem(produto, dicPax);

                            // NPAX sums every pax type, FREE included. A zero count aborts this
                            // stage, because later steps divide by NQUANTIDADE and NPAX.
                            _cVendaItensEmissivo.NPAX = dicPax.Sum(pax => pax.Value.quantidade);

                            if (_cVendaItensEmissivo.NPAX == 0)
                            {
                                throw new Exception($"Item sem Pax Cadastrado Afiliados_idReserva {venda.idReserva} {produto.InfoProduto[0].idServico} - {produto.InfoProduto[0].NomeProduto} ");
                            }

                            _cVendaItensEmissivo.NQUANTIDADE = _cVendaItensEmissivo.NPAX;
                            _cVendaItensEmissivo.idTipoTransfer = tipoTransfer;
                            bool ecProdutoDesconto = produto.Descricao.Contains("DESCONTO") ? true : false;

                            string operacao = "";

                            // operacao "I" marks an invoiced tariff. Its item gets the "NAO
                            // EMITIDO" service status.
                            tarifaEscolhida = BuscarTarifaPorServico(dicPax, tipoTransfer, produto.InfoProduto[0].idServico, 1, produto.DataAtividade, ref operacao);

                            //Se for invoice buscar o Status Servico equivalente #NAO EMITIDO#
                            if (operacao == "I")
                            {
                                using (var stat = new cStatusServicos())
                                {
                                    stat.addWhere("dsstatusservico", "NAO EMITIDO");
                                    stat.Carregar();
                                    _cVendaItensEmissivo.IDSTATUSSERVICO = stat.getValorAsInt("idstatusservico");
                                }
                            }

                            _cVendaItensEmissivo.DSRESERVA = produto.nReserva;
                            _cVendaItensEmissivo.IDHOTELITEM = produto.idHotel > 0 ? produto.idHotel : Hotel;
                            _cVendaItensEmissivo.IDVENDA = idVenda;
                            _cVendaItensEmissivo.idPacoteItem = 0;
                            _cVendaItensEmissivo.idProdutoAfiliados = produto.idProduto;
                            _cVendaItensEmissivo.ORIGEM = "ITENS";
                            _cVendaItensEmissivo.DSDESCRICAO2 = venda.Hotel;
                            _cVendaItensEmissivo.DSDESCRICAO1 = produto.Descricao;
                            _cVendaItensEmissivo.idEmissorItem = venda.idUsuario;

                            _cPessoas.AllClean();
                            _cPessoas.addWhere("idpessoa", _cVendaItensEmissivo.idEmissorItem);
                            _cPessoas.Carregar();

                            _cUsuario.AllClean();
                            _cUsuario.addWhere("idpessoa", _cVendaItensEmissivo.idEmissorItem);
                            _cUsuario.CarregarObj();

                            // Unit 7 is the fallback when the emitter has no user record.
                            _cVendaItensEmissivo.IDUNIDADE = _cUsuario.temregistro ? _cUsuario.idunidade : 7;

                            var catego = "";

                            // idCategoria is a hyphen-separated list, and the last matching code
                            // wins. FRE counts as USUVE. Example: "X-USUVI-FRE" gives USUVE.
                            foreach (var i in _cPessoas.getValorAsString("idCategoria").Split('-'))
                            {
                                if (i == "USUVE")
                                {
                                    catego = "USUVE";
                                }
                                else if (i == "USUVI")
                                {
                                    catego = "USUVI";
                                }
                                else if (i == "FRE")
                                {
                                    catego = "USUVE";
                                }
                            }

                            // With no recognised category, the emitter becomes 71 and the
                            // commission category becomes 6. Neither branch below applies then.
                            if (catego != "USUVE" && catego != "USUVI")
                            {
                                _cVendaItensEmissivo.idEmissorItem = 71; //NENHUM                            
                                _cVendaItensEmissivo.IDCATEGORIACOMISSAO = 6;
                            }

                            if (catego == "USUVE")
                            {
                                _cVendaItensEmissivo.IDCATEGORIACOMISSAO = ComissaoCategoriaExterna;
                            }
                            else if (catego == "USUVI")
                            {
                                _cVendaItensEmissivo.IDCATEGORIACOMISSAO = ComissaoCategoria;
                            }

                            _cVendaItensEmissivo.DDATARESERVA = produto.CreatedAt;
                            _cVendaItensEmissivo.DDATAEMISSAOITEM = produto.CreatedAt;
                            _cVendaItensEmissivo.IDLEADSPDV = 1;
                            // SERVICO
                            _cVendaItensEmissivo.IDSERVICO = produto.InfoProduto[0].idServico;
                            _cVendaItensEmissivo.DSSERVICO = tarifaEscolhida.Servico;
                            _cVendaItensEmissivo.IDTARIFASERVICO = tarifaEscolhida.Id;
                            var idTarifaEscolhida = tarifaEscolhida.Id;
                            _cVendaItensEmissivo.IDFORNECEDOR = tarifaEscolhida.Fornecedor;

                            _cVendaItensEmissivo.VLADULTOVENDABASEMO = tarifaEscolhida.ADT.Tarifa;

                            _cVendaItensEmissivo.VLCHDVENDABASEMO = tarifaEscolhida.CHD.Tarifa;

                            _cVendaItensEmissivo.VLINFVENDABASEMO = tarifaEscolhida.INF.Tarifa;

                            _cVendaItensEmissivo.VLSENIORVENDABASEMO = tarifaEscolhida.SNR.Tarifa;

                            _cVendaItensEmissivo.VLREDVENDABASEMO = tarifaEscolhida.RED.Tarifa;


                            // Tarifa Escolhida
                            decimal valorDaTarifa = 0.00M;
                            if (!dicPax.ContainsKey("ADT"))
                            {
                                valorDaTarifa = _cVendaItensEmissivo.NTARIFAADT;
                            }
                            else
                            {
                                valorDaTarifa = dicPax["ADT"].valor;
                            }
                            // A price sent by the channel for a pax type wins. Otherwise the
                            // tariff base is the fallback.
                            _cVendaItensEmissivo.NTARIFAADT = dicPax.ContainsKey("ADT") ? dicPax["ADT"].valor : _cVendaItensEmissivo.VLADULTOVENDABASEMO;
                            _cVendaItensEmissivo.NTARIFACHD = dicPax.ContainsKey("CHD") ? dicPax["CHD"].valor : _cVendaItensEmissivo.VLCHDVENDABASEMO;
                            _cVendaItensEmissivo.NTARIFACOLO = dicPax.ContainsKey("COLO") ? dicPax["COLO"].valor : _cVendaItensEmissivo.VLINFVENDABASEMO;
                            _cVendaItensEmissivo.NTARIFAMIDADE = dicPax.ContainsKey("MI") ? dicPax["MI"].valor : _cVendaItensEmissivo.VLSENIORVENDABASEMO;
                            _cVendaItensEmissivo.NTARIFARED = dicPax.ContainsKey("RED") ? dicPax["RED"].valor : _cVendaItensEmissivo.VLREDVENDABASEMO;

                            // Descontos do escolhido (aplicado ao real e moeda original)
                            _cVendaItensEmissivo.NTARIFAADT = ecProdutoDesconto ? Utils.CalcularDescontoItem("*", _cVendaItensEmissivo.NTARIFAADT, descontoPromocional) : _cVendaItensEmissivo.NTARIFAADT;
                            _cVendaItensEmissivo.NTARIFAADTMO = _cVendaItensEmissivo.NTARIFAADT;
                            _cVendaItensEmissivo.NTARIFACHD = ecProdutoDesconto ? Utils.CalcularDescontoItem("*", _cVendaItensEmissivo.NTARIFACHD, descontoPromocional) : _cVendaItensEmissivo.NTARIFACHD;
                            _cVendaItensEmissivo.NTARIFACHDMO = _cVendaItensEmissivo.NTARIFACHD;
                            _cVendaItensEmissivo.NTARIFACOLO = ecProdutoDesconto ? Utils.CalcularDescontoItem("*", _cVendaItensEmissivo.NTARIFACOLO, descontoPromocional) : _cVendaItensEmissivo.NTARIFACOLO;
                            _cVendaItensEmissivo.NTARIFACOLOMO = _cVendaItensEmissivo.NTARIFACOLO;
                            _cVendaItensEmissivo.NTARIFAMIDADE = ecProdutoDesconto ? Utils.CalcularDescontoItem("*", _cVendaItensEmissivo.NTARIFAMIDADE, descontoPromocional) : _cVendaItensEmissivo.NTARIFAMIDADE;
                            _cVendaItensEmissivo.NTARIFAMIDADEMO = _cVendaItensEmissivo.NTARIFAMIDADE;
                            _cVendaItensEmissivo.NTARIFARED = ecProdutoDesconto ? Utils.CalcularDescontoItem("*", _cVendaItensEmissivo.NTARIFARED, descontoPromocional) : _cVendaItensEmissivo.NTARIFARED;
                            _cVendaItensEmissivo.NTARIFAREDMO = _cVendaItensEmissivo.NTARIFARED;

                            // Tarifa Net da Tarifa Escolhida
                            _cVendaItensEmissivo.NTARIFANETADTBASEMO = tarifaEscolhida.ADT.NetBase;
                            _cVendaItensEmissivo.NTARIFANETADTBASE = _cVendaItensEmissivo.NTARIFANETADTBASEMO;
                            _cVendaItensEmissivo.NTARIFANETCHDBASEMO = tarifaEscolhida.CHD.NetBase;
                            _cVendaItensEmissivo.NTARIFANETCHDBASE = _cVendaItensEmissivo.NTARIFANETCHDBASEMO;
                            _cVendaItensEmissivo.NTARIFANETCOLOBASEMO = tarifaEscolhida.INF.NetBase;
                            _cVendaItensEmissivo.NTARIFANETCOLOBASE = _cVendaItensEmissivo.NTARIFANETCOLOBASEMO;
                            _cVendaItensEmissivo.NTARIFANETMIBASEMO = tarifaEscolhida.SNR.NetBase;
                            _cVendaItensEmissivo.NTARIFANETMIBASE = _cVendaItensEmissivo.NTARIFANETMIBASEMO;
                            _cVendaItensEmissivo.NTARIFANETREDBASEMO = tarifaEscolhida.RED.NetBase;
                            _cVendaItensEmissivo.NTARIFANETREDBASE = _cVendaItensEmissivo.NTARIFANETREDBASEMO;
                            _cVendaItensEmissivo.NTARIFANETFREEMO = _cVendaItensEmissivo.NTARIFANETFREE = 0;
                            _cVendaItensEmissivo.NTARIFANETADT = _cVendaItensEmissivo.NTARIFANETADTBASEMO;
                            _cVendaItensEmissivo.NTARIFANETADTMO = _cVendaItensEmissivo.NTARIFANETADT;
                            _cVendaItensEmissivo.NTARIFANETCHD = _cVendaItensEmissivo.NTARIFANETCHDBASEMO;
                            _cVendaItensEmissivo.NTARIFANETCHDMO = _cVendaItensEmissivo.NTARIFANETCHD;
                            _cVendaItensEmissivo.NTARIFANETCOLO = _cVendaItensEmissivo.NTARIFANETCOLOBASEMO;
                            _cVendaItensEmissivo.NTARIFANETCOLOMO = _cVendaItensEmissivo.NTARIFANETCOLO;
                            _cVendaItensEmissivo.NTARIFANETMIDADE = _cVendaItensEmissivo.NTARIFANETMIBASEMO;
                            _cVendaItensEmissivo.NTARIFANETMIDADEMO = _cVendaItensEmissivo.NTARIFANETMIDADE;
                            _cVendaItensEmissivo.NTARIFANETRED = _cVendaItensEmissivo.NTARIFANETREDBASEMO;
                            _cVendaItensEmissivo.NTARIFANETREDMO = _cVendaItensEmissivo.NTARIFANETRED;
                            _cVendaItensEmissivo.IDMOEDA = 1;
                            _cVendaItensEmissivo.IDMOEDANET = 1;
                            _cVendaItensEmissivo.NADT = dicPax.ContainsKey("ADT") ? dicPax["ADT"].quantidade : 0;
                            _cVendaItensEmissivo.NCHD = dicPax.ContainsKey("CHD") ? dicPax["CHD"].quantidade : 0;
                            _cVendaItensEmissivo.NCOLO = dicPax.ContainsKey("COLO") ? dicPax["COLO"].quantidade : 0;
                            _cVendaItensEmissivo.NMIDADE = dicPax.ContainsKey("MI") ? dicPax["MI"].quantidade : 0;
                            _cVendaItensEmissivo.RED = dicPax.ContainsKey("RED") ? dicPax["RED"].quantidade : 0;
                            _cVendaItensEmissivo.FREE = dicPax.ContainsKey("FREE") ? dicPax["FREE"].quantidade : 0;
                            _cVendaItensEmissivo.tipoEntradaADT = "INTEIRA";
                            _cVendaItensEmissivo.tipoEntradaCHD = "MEIA";
                            _cVendaItensEmissivo.tipoEntradaINF = "MEIA";
                            _cVendaItensEmissivo.tipoEntradaRED = "MEIA";
                            _cVendaItensEmissivo.tipoEntradaSNR = "MEIA";
                            _cVendaItensEmissivo.tipoEntradaFREE = "FREE";

                            // On a new sale, the first item that has any pax copies its counts to
                            // the header. pcIdadeMinCrianca then stops later items from
                            // overwriting them.
                            if ((Convert.ToInt32(venda.OS) == 0) && (!pcIdadeMinCrianca))
                            {
                                _cVendasEmissivo.AllClean();
                                _cVendasEmissivo.addWhere("idVenda", idVenda);
                                _cVendasEmissivo.CarregarObj();

                                _cVendasEmissivo.nAdt = _cVendaItensEmissivo.NADT;
                                _cVendasEmissivo.nChd = _cVendaItensEmissivo.NCHD;
                                _cVendasEmissivo.nColo = _cVendaItensEmissivo.NCOLO;
                                _cVendasEmissivo.nMidade = _cVendaItensEmissivo.NMIDADE;
                                _cVendasEmissivo.UpdateObj(1, true);

                                if (_cVendasEmissivo.nAdt > 0 || _cVendasEmissivo.nChd > 0 || _cVendasEmissivo.nColo > 0 || _cVendasEmissivo.nMidade > 0)
                                {
                                    pcIdadeMinCrianca = true;
                                }
                            }

                            // FREE pax are counted in the net total at a net of zero but left out
                            // of NTOTALITEM. NQUANTIDADE still counts them. Example: 2 ADT at 100
                            // sale and 70 net plus 1 CHD at 50 and 35 give NTOTALITEM 250,
                            // NTOTALNET 175, NTARIFA 83.33, NTARIFANET 58.33 and NCOMISSAOEMPRESA
                            // 25.
                            _cVendaItensEmissivo.NTOTALNET = _cVendaItensEmissivo.NTARIFANETADT * _cVendaItensEmissivo.NADT + _cVendaItensEmissivo.NTARIFANETCHD * _cVendaItensEmissivo.NCHD + _cVendaItensEmissivo.NTARIFANETCOLO * _cVendaItensEmissivo.NCOLO + _cVendaItensEmissivo.NTARIFANETMIDADE * _cVendaItensEmissivo.NMIDADE + _cVendaItensEmissivo.NTARIFANETRED * _cVendaItensEmissivo.RED + _cVendaItensEmissivo.NTARIFANETFREE * _cVendaItensEmissivo.FREE;
                            _cVendaItensEmissivo.NTOTALITEM = _cVendaItensEmissivo.NTARIFAADT * _cVendaItensEmissivo.NADT + _cVendaItensEmissivo.NTARIFACHD * _cVendaItensEmissivo.NCHD + _cVendaItensEmissivo.NTARIFACOLO * _cVendaItensEmissivo.NCOLO + _cVendaItensEmissivo.NTARIFAMIDADE * _cVendaItensEmissivo.NMIDADE + _cVendaItensEmissivo.NTARIFARED * _cVendaItensEmissivo.RED;
                            _cVendaItensEmissivo.NTOTALITEMMO = _cVendaItensEmissivo.NTOTALITEM;
                            _cVendaItensEmissivo.NTARIFANETMO = _cVendaItensEmissivo.NTARIFANET = _cVendaItensEmissivo.NTOTALNET / _cVendaItensEmissivo.NQUANTIDADE;
                            _cVendaItensEmissivo.NTARIFANETMO = _cVendaItensEmissivo.NTARIFANET;
                            _cVendaItensEmissivo.NTOTALNETMO = _cVendaItensEmissivo.NTOTALNET;
                            var nTotalItemNet = _cVendaItensEmissivo.NTOTALNET;
                            _cVendaItensEmissivo.NTARIFA = _cVendaItensEmissivo.NTOTALITEM / _cVendaItensEmissivo.NQUANTIDADE;
                            _cVendaItensEmissivo.NTARIFAMO = _cVendaItensEmissivo.NTARIFA;
                            _cVendaItensEmissivo.DATAAPRESENTACAO = Convert.ToDateTime(produto.DataAtividade);
                            _cVendaItensEmissivo.DDATAIN = Convert.ToDateTime(produto.DataAtividade);
                            _cVendaItensEmissivo.DDATARESERVA = venda.CreatedAt;
                            _cVendaItensEmissivo.TIPOVENDA = "EXTRA";
                            _cVendaItensEmissivo.NTOTALDESCONTOMO = 0.00M;
                            _cVendaItensEmissivo.NTOTALDESCONTO = 0.00M;
                            // This guards the division when the item total is zero. The discount
                            // is always zero here, so the percentage is 0.
                            if (_cVendaItensEmissivo.NTOTALITEM > 0)
                            {
                                _cVendaItensEmissivo.NPERDESCONTO = (_cVendaItensEmissivo.NTOTALDESCONTO / (_cVendaItensEmissivo.NTOTALITEM)) * 100;
                            }
                            _cVendaItensEmissivo.NVALORDESCONTOMO = _cVendaItensEmissivo.NVALORDESCONTO = _cVendaItensEmissivo.NTOTALDESCONTO / _cVendaItensEmissivo.NQUANTIDADE;
                            _cVendaItensEmissivo.NCOMISSAOEMPRESA = (_cVendaItensEmissivo.NTOTALITEM - _cVendaItensEmissivo.NTOTALNET) / _cVendaItensEmissivo.NQUANTIDADE;
                            _cVendaItensEmissivo.NCOMISSAOEMPRESAMO = _cVendaItensEmissivo.NCOMISSAOEMPRESA;
                            _cVendaItensEmissivo.NCOMISSAONORMAL = _cVendaItensEmissivo.NCOMISSAOEMPRESA;
                            _cVendaItensEmissivo.NCOMISSAONORMALMO = _cVendaItensEmissivo.NCOMISSAONORMAL;
                            _cVendaItensEmissivo.NCOMISSAOEMPRESACOB = _cVendaItensEmissivo.NCOMISSAOEMPRESA;
                            // The "AF" prefix marks the import origin of the item.
                            _cVendaItensEmissivo.NIMPORTADORVENDA = $"AF{venda.idReserva}";
                            _cVendaItensEmissivo.idReservaAfiliados = venda.idReserva;
                            _cVendaItensEmissivo.NLUCROVENDA = 0.00M;
                            _cVendaItensEmissivo.NLUCROVENDAMO = 0.00M;
                            _cVendaItensEmissivo.NCAMBIOCLIENTE = 1;
                            _cVendaItensEmissivo.NCAMBIOFORNECEDOR = 1;

                            var dtTemp = new DataTable();
                            var _cPerRepasse = new cPerRepasse();
                            // The repasse suggestion is looked up by supplier, service, company
                            // and client. When none is found, the repasse fields are left as they
                            // were. Example: 10% of 250 is 25 in total, 8.33 per pax for 3 pax,
                            // and 225 net to the client.
                            dtTemp = _cPerRepasse.getSugestaoPercentualComissaoRepasse(_cPerRepasse.trasacao, _cVendaItensEmissivo.IDFORNECEDOR.ToString(), _cVendaItensEmissivo.IDSERVICO.ToString(), _cVendasEmissivo.idEmpresa.ToString(), _cVendasEmissivo.idCliente.ToString());
                            if (dtTemp.Rows.Count > 0)
                            {
                                _cVendaItensEmissivo.NPERCOMISSAOREPASSE = Convert.ToDecimal(dtTemp.Rows[0]["PerRepasse"]);
                                _cVendaItensEmissivo.NTOTALREPASSE = _cVendaItensEmissivo.NTOTALITEM * (_cVendaItensEmissivo.NPERCOMISSAOREPASSE / 100);
                                _cVendaItensEmissivo.NTOTALREPASSEMO = _cVendaItensEmissivo.NTOTALREPASSE;
                                _cVendaItensEmissivo.NCOMISSAOREPASSE = (_cVendaItensEmissivo.NTOTALREPASSE / _cVendaItensEmissivo.NPAX);
                                _cVendaItensEmissivo.NCOMISSAOREPASSEMO = _cVendaItensEmissivo.NCOMISSAOREPASSE;
                                _cVendaItensEmissivo.NCOMISSAONORMALREPASSE = _cVendaItensEmissivo.NCOMISSAOREPASSE;
                                _cVendaItensEmissivo.NCOMISSAONORMALREPASSEMO = _cVendaItensEmissivo.NCOMISSAOREPASSE;
                                _cVendaItensEmissivo.NETCLIENTE = _cVendaItensEmissivo.NTOTALITEM - _cVendaItensEmissivo.NTOTALREPASSE;
                                _cVendaItensEmissivo.NETCLIENTEMO = _cVendaItensEmissivo.NETCLIENTE;
                            }
                            if (_cVendaItensEmissivo.NPAX > 0)
                            {
                                // Profit is the item total minus the net, the per-pax costs times
                                // NPAX, the guide and the parking. It is then stored per pax.
                                // Example: 250 - 175 - 25 of repasse = 50, which over 3 pax is
                                // 16.67. NCAMBIOCLIENTE is 1, so the MO value matches.
                                _cVendaItensEmissivo.NLUCROVENDA = _cVendaItensEmissivo.NTOTALITEM - _cVendaItensEmissivo.NTOTALNET -
                                        (_cVendaItensEmissivo.NCOMISSAOREPASSE * _cVendaItensEmissivo.NPAX) -
                                        (_cVendaItensEmissivo.NCOMISSAOPROMOTOR * _cVendaItensEmissivo.NPAX) -
                                        ((_cVendaItensEmissivo.NTAXAANTECCCEMPRESA + _cVendaItensEmissivo.NTAXACCEMPRESA) * _cVendaItensEmissivo.NPAX) -
                                        _cVendaItensEmissivo.VLGUIA - _cVendaItensEmissivo.VLESTACIONAMENTO;
                                _cVendaItensEmissivo.NLUCROVENDAMO = _cVendaItensEmissivo.NLUCROVENDA / _cVendaItensEmissivo.NCAMBIOCLIENTE;
                                _cVendaItensEmissivo.NLUCROVENDA = _cVendaItensEmissivo.NLUCROVENDA / _cVendaItensEmissivo.NPAX;
                                _cVendaItensEmissivo.NLUCROVENDAMO = _cVendaItensEmissivo.NLUCROVENDAMO / _cVendaItensEmissivo.NPAX;
                            }
                            // The emitter commission comes back as a total and is stored per unit
                            // of quantity.
                            var dados = _cPerEmissorDife.Calculacomissaotarifario(Convert.ToString(_cVendaItensEmissivo.IDTARIFASERVICO), Convert.ToString(_cVendaItensEmissivo.IDCATEGORIACOMISSAO),
                                                     _cVendaItensEmissivo.NTOTALITEM, nTotalItemNet,
                                                     _cVendaItensEmissivo.NCAMBIOFORNECEDOR, Convert.ToString(_cVendaItensEmissivo.IDSERVICO), _cVendaItensEmissivo.DDATARESERVA.ToString("yyyy-MM-dd"),
                                                     _cVendaItensEmissivo.TIPOVENDA, _cVendaItensEmissivo.idEmissorItem);

                            _cVendaItensEmissivo.NPERORIGINAL = dados.peroriginal;
                            _cVendaItensEmissivo.NMARKUP = dados.npermkp;
                            _cVendaItensEmissivo.NPEREMISSOR = dados.percentual;
                            _cVendaItensEmissivo.NCOMISSAOEMISSOR = dados.comissao / _cVendaItensEmissivo.NQUANTIDADE;
                            _cVendaItensEmissivo.NCOMISSAOEMISSORMO = (dados.comissaomo / _cVendaItensEmissivo.NQUANTIDADE);

                            var dbChave = 0;

                            _cVendaItensEmissivo.ondegravou = $"Integracao Afiliados - {DateTime.Now}";
                            // A new item takes the current sequence and reports its new key. An
                            // existing item keeps its stored IDSEQITENS and key, and its dates
                            // move to the product's UpdatedAt.
                            if (!_cVendaItensEmissivo.temregistro)
                            {
                                _cVendaItensEmissivo.IDSEQITENS = sequenciaItens;
                                _cVendaItensEmissivo.InsertObj(1, true);
                                dbChave = _cVendaItensEmissivo.chave;
                            }
                            else
                            {
                                _cVendaItensEmissivo.DDATARESERVA = produto.UpdatedAt;
                                _cVendaItensEmissivo.DDATAEMISSAOITEM = produto.UpdatedAt;
                                _cVendaItensEmissivo.UpdateObj(1, true);
                                dbChave = _cVendaItensEmissivo.IDITEM;
                            }

                            // Pax rows are linked to the item key, which is the new key or the
                            // existing IDITEM.
                            RegistrarPaxII(_cVendasEmissivo.trasacao, dicPax, _cVendaItensEmissivo.IDVENDA, dbChave, _cVendaItensEmissivo.IDSEQITENS, venda.Telefone);

                            // Accounts are generated for each item as soon as it is saved.
                            _cContas.gerarContasVenda(_cVendasEmissivo, 1, true, _cVendaItensEmissivo.IDSEQITENS);

                            // The counter advances for updated items as well as inserted ones.
                            sequenciaItens++;
                        }
                        else if (infoProduto.idServico == 0)
                        {
                            // Combos are saved by their own routine. It shares the transaction and
                            // the item sequence.
                            salvarItemComboII(_cVendasEmissivo.trasacao, venda, infoProduto.idCombo, Pagamentos, produto, dadosPagamento, _cVendasEmissivo.idVenda, ref sequenciaItens);
                        }
                    }
                }

                // OS 0 means a new sale. Its header counts are rebuilt from the pax records
                // actually saved, not from the first item.
                if (Convert.ToInt32(venda.OS) == 0)
                {
                    var dados = _cPaxReceptivo.BuscarQuantidadePorTipoPax(_cVendasEmissivo.idVenda);

                    if (dados.Count <= 0)
                        throw new Exception($"Não foi encontrado quantidade de pax para CAPA reserva {venda.idAfiliado}");


                    // A sale with no pax of any counted type is rejected.
                    if (dados[0]["ADT"] == 0 && dados[0]["CHD"] == 0 && dados[0]["COLO"] == 0 && dados[0]["MI"] == 0 && dados[0]["RED"] == 0)
                    {
                        throw new Exception($"Não foi encontrado quantidade de pax para CAPA reserva {venda.idAfiliado}");
                    }

                    // When only RED pax exist, they are shown as adults on the header. Example:
                    // RED 3 with all others 0 gives nAdt 3.
                    if (dados[0]["ADT"] == 0 && dados[0]["CHD"] == 0 && dados[0]["COLO"] == 0 && dados[0]["MI"] == 0 && dados[0]["RED"] > 0)
                        dados[0]["ADT"] = dados[0]["RED"];

                    _cVendasEmissivo.AllClean();
                    _cVendasEmissivo.addWhere("idVenda", idVenda);
                    _cVendasEmissivo.CarregarObj();

                    _cVendasEmissivo.nAdt = dados[0]["ADT"];
                    _cVendasEmissivo.nChd = dados[0]["CHD"];
                    _cVendasEmissivo.nColo = dados[0]["COLO"];
                    _cVendasEmissivo.nMidade = dados[0]["MI"];
                    _cVendasEmissivo.UpdateObj(1, true);
                }
            }
            catch (Exception ex)
            {
                _cVendasEmissivo.cancelaTransacao();

                funcoes.GravarErro($"Afiliados Erro Salvar Venda Dados: Integrador:AF{venda.idReserva} OS: {venda.OS} {ex.Message} - {ex.InnerException}");
                EnviarErro(venda, ex, 0);
            }

            try
            {
                // Only card-type payments are stored. A match on reservation, payment and sale
                // turns a re-import into an update.
                foreach (var pagamento in Pagamentos)
                {
                    //Nesse codigo ele esta gravando o cartao de todos os pagantes
                    if (pagamento.Metodo != "invoice" && pagamento.Metodo != "desconto")
                    {
                        _cCartoesDaVenda.addWhere("idReservaAfiliados", venda.idReserva);
                        _cCartoesDaVenda.addWhere("idPagamentoAfiliados", pagamento.idPagamento);
                        _cCartoesDaVenda.addWhere("idVenda", _cVendasEmissivo.idVenda);
                        _cCartoesDaVenda.CarregarObj();
                        _cCartoesDaVenda.idAgrupamentoPagamento = pagamento.idAgrupamentoPagamento;
                        _cCartoesDaVenda.idMoeda = 1;
                        _cCartoesDaVenda.IdOperadora = pagamento.IdOperadora;
                        _cCartoesDaVenda.IdVenda = _cVendasEmissivo.idVenda;
                        _cCartoesDaVenda.dDataEmissao = pagamento.dDataEmissao;
                        _cCartoesDaVenda.dPrimeiroVcto = pagamento.dPrimeiroVcto;
                        _cCartoesDaVenda.dsAutorizacao = pagamento.Autorizacao;
                        _cCartoesDaVenda.dsTipo = pagamento.dsTipo;
                        _cCartoesDaVenda.nCambio = 1;
                        _cCartoesDaVenda.nNumParcelas = pagamento.Parcelas;
                        _cCartoesDaVenda.nTaxaAntecip = (decimal)Convert.ToDouble(pagamento.nTaxaAntecip);
                        _cCartoesDaVenda.nTaxaCC = (decimal)Convert.ToDouble(pagamento.nTaxaCC);
                        _cCartoesDaVenda.nValorCartao = (decimal)Convert.ToDouble(pagamento.nValorCartao);
                        _cCartoesDaVenda.nValorCartaoMO = (decimal)Convert.ToDouble(pagamento.nValorCartaoMO);
                        _cCartoesDaVenda.nValorLiquido = (decimal)Convert.ToDouble(pagamento.nValorLiquido);
                        _cCartoesDaVenda.nValorLiquidoMO = (decimal)Convert.ToDouble(pagamento.nValorLiquidoMO);
                        _cCartoesDaVenda.Operacao = pagamento.Operacao;
                        _cCartoesDaVenda.tpConta = pagamento.tpConta;
                        _cCartoesDaVenda.idReservaAfiliados = venda.idReserva;
                        _cCartoesDaVenda.idPagamentoAfiliados = pagamento.idPagamento;

                        if (!_cCartoesDaVenda.temregistro)
                        {
                            _cCartoesDaVenda.InsertObj(1, true);
                        }
                        else
                        {
                            _cCartoesDaVenda.UpdateObj(1, true);
                        }

                        // addWhere accumulates, so the wrapper is cleared after every payment to
                        // keep filters from stacking up for the next lookup.
                        _cCartoesDaVenda.AllClean();
                    }
                }


            }
            catch (Exception ex)
            {
                _cVendasEmissivo.cancelaTransacao();

                funcoes.GravarErro($"Afiliados Erro Salavar Venda Dados: Integraor: {venda.OS} {ex.Message} - {ex.InnerException}");
                EnviarErro(venda, ex, 0);
            }

            // The transaction is closed after all three stages, whatever their outcome.
            _cVendasEmissivo.fechaTransacao();
        }
    }
}
