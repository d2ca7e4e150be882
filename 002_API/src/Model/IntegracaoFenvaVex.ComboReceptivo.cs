/*
 * Turns one combo receptive service of an integration reservation into sale item rows. For
 * supplier "OS" it reads the service's question-and-answer list for flight, time, date, hotel and
 * airport data, resolves the combo id from the service's ERP id, loads the combo's component
 * products for the start date, and prices each one into a VendaItensEmissivo appended to the
 * caller's list. Prices come from each component's tariff and are converted when the net currency
 * is not BRL and conversion is on; they then feed commission, promoter, IRRF, extras and
 * direct-payment figures. The item counter, item list and passenger list are passed by ref and
 * advanced here. Transfer answers, the combo id and the passenger total are written to class-level
 * fields of the partial class.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using API.Model;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using RestSharp;
using static API.Controllers.IntegracaoFenvaVexController;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        // Metodos de Rotina Combo Receptivo



        private static void carregaItensComboReceptivo(ReservaFenvaVex reserva, Servico _servico, ref List<VendaItensEmissivo> ListaDeServicos, VendasEmissivo venda, ref int sequenciaItens, ref  List<VendaPax> ListaDePaxs, ref decimal comissao, Dictionary<string, object> consultor, ref decimal perextralucro, ParametrosManuais param)
        {
            // Payment form for the ternaries below: 1 selects the direct-payment formulas, any
            // other value the commission-based ones. It is set to 0 here.
            int formapagamento = 0;
            decimal nValDDadicional = (decimal).00;
            decimal vlUnitario = (decimal).00;
            DateTime vencimento = DateTime.Now;
            List<Dictionary<string, dynamic>> produtos = new List<Dictionary<string, dynamic>>();

            // Starts at 1 and becomes the net currency's id when a conversion happens. A value of
            // 1 later selects BRL-side amounts for the COB fields and zero exchange rates. It is
            // declared outside the loop, so once set it carries over to later items.
            int _qtdServico = 1;
            int qtdpax = 0;
            List<Dictionary<string, string>> consultaMoeda = new List<Dictionary<string, string>>();
            cMoeda Moeda = new cMoeda();
            cTarifarios.TarifaItem _tarifa = new cTarifarios.TarifaItem();
            var airportArrival = "";
            var airportDepature = "";
            var cityArrivalAirport = "";
            var cityDepartureAirport = "";
            var departureTime = "";
            var dateDeparture = "";
            var dateArrival = "";
            var timeDeparture = "";
            try
            {
                // Loads currency id 1, whose sigla is later compared with the net currency's to
                // pick NFORMALANCAMENTO. On failure the connection is closed and the list stays
                // empty.
                consultaMoeda = Moeda.BuscarMoedaPorId(1);
            }
            catch (Exception)
            {
                Moeda.fechaConexao();
            }
          

            cVendaItensEmissivo servicoItem = new cVendaItensEmissivo();

            // Only supplier "OS" produces items. For any other supplier the method goes straight
            // to adding passengers.
            if (_servico.Fornecedor == "OS")
            {
                var extra = new ExtraIntegracao();
                // The ExtraIntegracao JSON carries IdERPServico, which identifies the combo
                // further down.
                extra = JsonConvert.DeserializeObject<ExtraIntegracao>(_servico.ExtraIntegracao);
                // Each answer is matched by a substring of its question, usually in both "da" and
                // "de" spellings. When several questions match the same field, the last one in the
                // list wins. Phone, pickup location and IATA codes go to class-level fields rather
                // than locals.
                foreach (var Schedule in _servico.Perguntas)
                {

                    if (Schedule.Pergunta.Contains("Telefone"))
                    {
                        telefonePax = Schedule.Resposta;
                    }

                    if (Schedule.Pergunta.Contains( "Localização para pegar"))
                    {
                        NomeHotelTransfer = Schedule.Resposta;
                    }

                    if(Schedule.Pergunta.Contains("Voo de chegada") || Schedule.Pergunta.Contains("Voo da chegada"))
                    {
                        airportArrival = Schedule.Resposta;
                    }

                    if (Schedule.Pergunta.Contains("Voo da saída") || Schedule.Pergunta.Contains("Voo de saída"))
                    {
                        airportDepature = Schedule.Resposta;
                    }

                    if (Schedule.Pergunta.Contains("Cia da chegada") || Schedule.Pergunta.Contains("Cia de chegada"))
                    {
                        cityArrivalAirport = Schedule.Resposta;
                    }

                    if (Schedule.Pergunta.Contains("Cia da saída") || Schedule.Pergunta.Contains("Cia de saída"))
                    {
                        cityDepartureAirport = Schedule.Resposta;
                    }

                    if (Schedule.Pergunta.Contains("Horário da chegada") || Schedule.Pergunta.Contains("Horário de chegada"))
                    {
                        // The arrival-time answer is kept in timeDeparture and becomes DSHORAIN
                        // for TI items. departureTime serves TO items and DSHORAOUT.
                        timeDeparture = Schedule.Resposta;
                    }

                    if (Schedule.Pergunta.Contains("Horário de saída") || Schedule.Pergunta.Contains("Horário da saída"))
                    {
                        departureTime = Schedule.Resposta;
                    }

                    if (Schedule.Pergunta.Contains("Data da chegada") || Schedule.Pergunta.Contains("Data de chegada"))
                    {
                        dateArrival = Schedule.Resposta;

                        // An eight-character answer without slashes is split as two digits of day,
                        // two of month and four of year, then joined with slashes. Any other
                        // format is kept as typed.
                        if (!dateArrival.Contains("/") && dateArrival.Length == 8)
                        {
                            var dia = Schedule.Resposta.Substring(0, 2);
                            var mes = Schedule.Resposta.Substring(2, 2);
                            var ano = Schedule.Resposta.Substring(4, 4);
                            dateArrival = dia + "/" + mes + "/" + ano;
                        }
                    }

                    if (Schedule.Pergunta.Contains("Data da saída") || Schedule.Pergunta.Contains("Data de saída"))
                    {
                        dateDeparture = Schedule.Resposta;
                        // Same eight-digit reformatting as for the arrival date.
                        if(!dateDeparture.Contains("/") && dateDeparture.Length == 8)
                        {
                            var dia = Schedule.Resposta.Substring(0, 2);
                            var mes = Schedule.Resposta.Substring(2, 2);
                            var ano = Schedule.Resposta.Substring(4, 4); 
                            dateDeparture = dia + "/" + mes + "/" + ano;
                        }
                    }

                    if (Schedule.Pergunta.Contains("Aeroporto de chegada (IATA)"))
                    {
                        AeroportoChegadaReceptivo = Schedule.Resposta;
                    }

                    if (Schedule.Pergunta.Contains("Aeroporto de saída (IATA)"))
                    {
                        AeroportoSaidaReceptivo = Schedule.Resposta;
                    }
                }
                // Airline and flight are joined with a space, e.g. "XY" and "123" give "XY 123".
                // With no answers each becomes a single space.
                airportArrival = cityArrivalAirport + " " + airportArrival;
                airportDepature = cityDepartureAirport + " " + airportDepature;
                // An ERP id containing C in any case is read as a combo reference: the first
                // character is dropped and the rest parsed, so "C45" gives 45. Otherwise the
                // class-level idComboReceptivo keeps whatever value it already had.
                if (extra.IdERPServico.ToUpper().Contains("C"))
                {
                    idComboReceptivo = Convert.ToInt32(extra.IdERPServico.Substring(1));
                }

                using (cTarifariosPacoteServico pcServico = new cTarifariosPacoteServico())
                {
                    // Component products of the combo valid on the service start date. An empty
                    // result aborts with the combo and reservation ids in the message.
                    produtos = pcServico.buscarItensCombo(idComboReceptivo, _servico.De.ToString("yyyy-MM-dd"));
                    if (produtos.Count == 0)
                    {
                        throw new Exception($"Não foi possível encontrar a tarifa do combo {idComboReceptivo} - {_servico.ReservaId}");
                    }
                }

                // One sale item per component. The index i also offsets the default in and out
                // dates by i days from the service start.
                for (int i = 0; i < produtos.Count; i++)
                {
                    VendaItensEmissivo item = new VendaItensEmissivo();
                    // Adult and child counts come from the service; their sum is both the pax
                    // count and the quantity.
                    item.NADT = _servico.Adt;
                    item.NCHD = _servico.Chd;
                    item.NPAX = item.NADT + item.NCHD;
                    item.NQUANTIDADE = item.NPAX;
                    // Tariff for this component, looked up with the adult and child counts, the
                    // component's idTarifarioPacoteServico, the start date and its category. Only
                    // the ADT part is read below.
                    _tarifa = BuscarTarifaComboPorServico(item.NADT, item.NCHD, 1, Convert.ToInt32(produtos[i]["idTarifarioPacoteServico"]), 1, _servico.De.ToString("yyyy-MM-dd"), produtos[i]["dsCateg"].ToString());
                    // For category "I", looks up the id of status "NAO EMITIDO" and stores it on
                    // servicoItem.
                    if (produtos[i]["dsCateg"].ToString() == "I")
                    {
                        using (cStatusServicos status = new cStatusServicos())
                        {
                            status.addWhere("dsstatusservico", "NAO EMITIDO");
                            status.Carregar();
                            servicoItem.IDSTATUSSERVICO = status.getValorAsInt("idstatusservico");
                        }
                    }

                    // Country name, or empty when the city has no state or the state has no
                    // country.
                    var pais = _servico.Cidade.Estado != null ? _servico.Cidade.Estado.Pais != null ? _servico.Cidade.Estado.Pais.Nome : "" : "";

                    
                    // Description and title are cut to their first 100 characters, and null or
                    // empty values become empty strings.
                    item.DSDESCRICAO1 = !String.IsNullOrEmpty(_servico.Descricao)? _servico.Descricao.Length > 100 ? _servico.Descricao.Substring(0, 100) : _servico.Descricao : "";
                    item.DSDESCRICAO2 = !String.IsNullOrEmpty(_servico.Titulo)? _servico.Titulo.Length > 100 ? _servico.Titulo.Substring(0, 100) : _servico.Titulo : "";


                    var transacao = new cIntegrador();
                    try
                    {
                        // Supplier due date for the sale's company, emission date and the
                        // component's supplier, computed inside the integrator's transaction. The
                        // connection is closed in finally whether or not the call succeeds.
                        vencimento = cVendasEmissivo.calculaDataVencimento(
                           transacao.trasacao,
                           venda.idEmpresa,
                           venda.dDataEmissao,
                           produtos[i]["idFornecedor"],
                           0);
                    }
                    catch (Exception e)
                    {
                        Utils.OnException(reserva, "#Erro ao calcular data de vencimento do serviço", HttpStatusCode.BadRequest, true);

                    }
                    finally
                    {
                        transacao.fechaConexao();
                    }

                    item.IDSERVICO  = produtos[i]["idServico"];
                    item.IDFORNECEDOR = produtos[i]["idFornecedor"];
                    item.IDPRESTADOR = item.IDFORNECEDOR;
                    item.DSNOMEPRESTADOR = produtos[i]["dsFornecedor"];
                    item.DVENCIMENTOFORNECEDOR = vencimento;



                    // Each item takes the caller's current counter and advances it, so numbering
                    // continues across calls. A counter of 5 with three components gives items 5,
                    // 6 and 7 and leaves the counter at 8.
                    int identificadorItem = sequenciaItens;
                    sequenciaItens = identificadorItem + 1;

                    item.IDSEQITENS = identificadorItem;
                    // The item emission date is the reservation payment date.
                    item.DDATAEMISSAOITEM = Convert.ToDateTime(reserva.DataPagamento);
                    item.NFORMAPAGAMENTO = 1;
                    item.DSSERVICO = _servico.Descricao;
                    item.DSDESTINOHOTEL = _servico.Cidade.Nome;
                    item.DSCIDADEPRESTADOR = _servico.Cidade.Nome;
                    item.ESTADO = _servico.Cidade.Estado != null ? _servico.Cidade.Estado.Nome : "";
                    item.PAIS = pais;
                    // Category TI takes the arrival date and TO the departure date, but only when
                    // the answer contains / or -. Any other category, or an answer without a
                    // separator, uses the start date plus i days; the third component gets start
                    // plus 2.
                    item.DDATAIN = produtos[i]["dsCateg"] == "TI" && (dateArrival.Contains("/") || dateArrival.Contains("-")) ? Convert.ToDateTime(dateArrival) : produtos[i]["dsCateg"] == "TO" && (dateDeparture.Contains("/") || dateDeparture.Contains("-")) ? Convert.ToDateTime(dateDeparture) : _servico.De.AddDays(i);
                    item.DSHORAIN = produtos[i]["dsCateg"] == "TO" ? departureTime : produtos[i]["dsCateg"] == "TI" ? timeDeparture : "";
                    // Only TO items can take the departure date as their out date. All others use
                    // start plus i, matching the default in date.
                    item.DDATAOUT = produtos[i]["dsCateg"] == "TO" && (dateDeparture.Contains("/") || dateDeparture.Contains("-")) ? Convert.ToDateTime(dateDeparture) : _servico.De.AddDays(i);
                    item.DSHORAOUT =departureTime;
                    item.DSCIAIN = airportArrival;
                    item.DSCIAOUT = airportDepature;
                    item.DSTAXABRL = "S";
                    item.NQUANTIDADE = item.NPAX;
                    item.DSDESCRICAO1 = _servico.Titulo;
                    // Inside this branch the supplier is "OS", so for companies in Empresas the
                    // locator becomes "OS" followed by Localizador. For other companies it is
                    // Localizador alone.
                    item.DSLOCALIZADORHOTEL = Empresas.Contains(param.Empresa) ? _servico.Fornecedor + (_servico.Fornecedor == "ARK" ? _servico.Agrupador : _servico.Localizador):_servico.Localizador;

                    List<Dictionary<string, string>> moedaPesquisada = new List<Dictionary<string, string>>();
                    Moeda = new cMoeda();
                    // The net currency is searched by its name with special characters removed and
                    // by its sigla. The first match supplies the operators and the id.
                    moedaPesquisada = Moeda.BuscarMoeda(funcoes.RemoveCaracterEspeciais(_servico.MoedaNet.Nome, true, true, true, false, false, false), _servico.MoedaNet.Sigla, true);
                    // The service rate is used only above 1: a rate of 5.2 stays 5.2, while 0.9 or
                    // 0 becomes 1.
                    decimal cambioNet = (_servico.Taxa > 1) ? Convert.ToDecimal(_servico.Taxa) : 1;

                    if (moedaPesquisada.Count == 0)
                    {
                        Utils.OnException(reserva, "#Moeda não casdastrada Moeda: " + _servico.MoedaNet.Nome + " - Sigla: " + _servico.MoedaNet.Sigla, HttpStatusCode.BadRequest, true);
                    }

                    decimal nValorDisponivel = (decimal).00;
                    decimal nValorReceber = (decimal).00;
                    decimal nValorCaixa = (decimal).00;

                    decimal tarifa = _tarifa.ADT.Tarifa;

                    decimal tarifaMO = (decimal).00;
                    decimal tarifaNet = _tarifa.ADT.NetBase;
                    decimal tarifaNetMO = (decimal).00;

                    // Both the adult sale tariff and its net base must be non-zero.
                    if (tarifa == (decimal).00 || tarifaNet == (decimal).00)
                    {
                        Utils.OnException(reserva, $"# Serviço #({item.IDSERVICO}) Sem valor de Tarifa: Tarifa = {tarifa} - Tarifa Net: {tarifaNet}", HttpStatusCode.BadRequest, true);
                    }
                    // operador converts the tariff amounts in the conversion branch.
                    // operadorInverso converts NTOTALITEM into NTOTALITEMMO further down.
                    var siglaMoeda = moedaPesquisada[0]["operador"];
                    var siglaInversaMoeda = moedaPesquisada[0]["operadorInverso"];
                    // Conversion runs only for a non-BRL net currency with the class-level
                    // converterMoeda flag on.
                    if (_servico.MoedaNet.Sigla != "BRL" && converterMoeda)
                    {
                        tarifaMO = Math.Round(funcoes.calculacambio(siglaMoeda, tarifa, cambioNet, 3), 2);
                        tarifaNetMO = Math.Round(funcoes.calculacambio(siglaMoeda, tarifaNet, cambioNet, 3), 2);
                        vlUnitario = Convert.ToDecimal(_servico.ValorVenda);
                        nValDDadicional = Math.Round(funcoes.calculacambio(siglaMoeda, vlUnitario, cambioNet, 3), 2);

                        // Here the MO tariff is the per-passenger adult tariff times pax, then
                        // converted with the service rate.
                        item.NTARIFAMO = tarifa * item.NPAX;
                        item.NTARIFA = Math.Round(funcoes.calculacambio(siglaMoeda, item.NTARIFAMO, cambioNet, 3), 2);
                        // With payment form other than 1, net is the MO tariff less the commission
                        // percentage: 200 at 10 percent gives 180.
                        item.NTARIFANETMO = formapagamento == 1 ? tarifaNet : Math.Round((item.NTARIFAMO - item.NTARIFAMO * comissao / 100), 2);

                        item.NTARIFANET = Math.Round(funcoes.calculacambio(siglaMoeda, item.NTARIFANETMO, cambioNet, 3), 2);
                        // Same commission deduction applied to the service sale value rounded to
                        // cents; NTOTALNET is then set to this MO figure as is.
                        item.NTOTALNETMO = formapagamento == 1 ? funcoes.CalcularValorItem(siglaMoeda, tarifaNetMO, item.NPAX, 0) : Math.Round(Convert.ToDecimal(_servico.ValorVenda) - Convert.ToDecimal(_servico.ValorVenda) * comissao / 100, 2);

                        item.NTOTALNET = item.NTOTALNETMO;
                        _qtdServico = Convert.ToInt32(moedaPesquisada[0]["id"]);
                    }
                    else
                    {
                        tarifaMO = tarifa;
                        tarifaNetMO = tarifaNet;
                        // Without conversion NTARIFA stays per passenger. vlUnitario and
                        // nValDDadicional hold the total for all passengers, e.g. 100 × 3 = 300.
                        vlUnitario = _tarifa.ADT.Tarifa * item.NPAX;
                        nValDDadicional = vlUnitario;
                        item.NTARIFA = tarifa;

                        item.NTARIFAMO = item.NTARIFA;
                        item.NTARIFANETMO = tarifaNet;
                        item.NTARIFANET = item.NTARIFANETMO;
                        
                        // Total net comes from CalcularValorItem with the net tariff, the currency
                        // operator and the pax count, and MO mirrors it.
                        item.NTOTALNET = funcoes.CalcularValorItem(siglaMoeda, tarifaNetMO, item.NPAX, 0);
                        item.NTOTALNETMO = item.NTOTALNET;
                    }

                    //****************Definir paraemtros de cálculo manuais ****************
                    item.NPERPROMOTOR = PercentualPromotor;
                    // Promoter percentage and due date come from class-level fields.
                    item.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;


                    item.IDMOEDA = Convert.ToInt32(moedaPesquisada[0]["id"]);
                    item.NBASECOMISSAOMO = item.NTARIFAMO;
                    item.NBASECOMISSAO = item.NTARIFA;
                    item.NCOMISSAOOVERMO = (decimal).00;
                    item.NCOMISSAOOVER = (decimal).00;
                    // Normal commission is tariff minus net tariff. The company commission and
                    // base figures mirror it.
                    item.NCOMISSAONORMALMO = (tarifaMO - tarifaNetMO);
                    item.NCOMISSAONORMAL = item.NCOMISSAONORMALMO;
                    item.NCOMISSAOEMPRESAMO = item.NCOMISSAONORMALMO;
                    item.NCOMISSAOEMPRESA = item.NCOMISSAONORMAL;
                    // Commission percentage relative to NTARIFA, to four decimals, or 0 when the
                    // tariff is not positive. A tariff of 100 and a net of 80 give 20.
                    item.NPERCOMISSAO = item.NTARIFA > 0 ? Math.Round((item.NCOMISSAONORMAL * 100) / item.NTARIFA, 4) : 0;
                    item.NBASEREPASSEMO = item.NTARIFAMO;
                    item.NBASEREPASSE = item.NTARIFA;
                    item.NPERCOMISSAOREPASSE = formapagamento == 1 ? comissao : 0;
                    item.NFORMAPAGAMENTO = 1;
                    // Launch form depends on whether the net currency's sigla matches that of
                    // currency id 1.
                    item.NFORMALANCAMENTO = SelecionarFormaLancamento(_servico.MoedaNet.Sigla, consultaMoeda[0]["sigla"]);
                    // Exchange rates are recorded only after a conversion has set _qtdServico to a
                    // currency id above 1; otherwise they are zero.
                    item.NCAMBIOCLIENTE = (_qtdServico > 1 ? cambioNet : (decimal).00);
                    item.NCAMBIOFORNECEDOR = (_qtdServico > 1 ? cambioNet : (decimal).00);

                    // Discounts use no fixed value. The first is on the unconverted unit value and
                    // its percentage is kept; the second is on the converted value and only its
                    // amount is used.
                    decimal nValorDesconto = CalcularDescontoPorItem(vlUnitario, (decimal).00, out decimal _nPercDesconto);
                    decimal nValorDescontoConvertido = CalcularDescontoPorItem(nValDDadicional, (decimal).00, out decimal nPercDesconto);

                    // Promoter commission is tariff times percentage over 100, rounded: 200 at 5
                    // percent gives 10.
                    item.NCOMISSAOPROMOTORMO = Math.Round((item.NTARIFAMO * item.NPERPROMOTOR) / 100, 2);
                    item.NCOMISSAOPROMOTOR = Math.Round((item.NTARIFA * item.NPERPROMOTOR) / 100, 2);
                    // The service IRRF value is converted only when the rate exceeds 1. Its
                    // percentage is computed against the item's total net.
                    decimal nValorIVAConvertido = cambioNet > 1 ? Math.Round(funcoes.calculacambio(siglaMoeda, Convert.ToDecimal(_servico.ValorIRRF), cambioNet, 3), 2) : Convert.ToDecimal(_servico.ValorIRRF);
                    item.NPERIRRF = CalcularPercentualIRRF(nValorIVAConvertido, item.NTOTALNET);
                    item.NVALORIRRFMO = nValorIVAConvertido;
                    item.NVALORIRRF = nValorIVAConvertido;

                    item.NVALORDESCONTOMO = nValorDesconto;
                    item.NVALORDESCONTO = nValorDesconto;
                    item.NPERDESCONTO = _nPercDesconto;
                    // Extras come from CalcularValorTermometro only under payment form 1;
                    // otherwise they are zero.
                    item.NADICEXTRASMO = formapagamento == 1 ? CalcularValorTermometro(reserva, nValDDadicional) : (decimal).00;  

                    item.NADICEXTRAS = item.NADICEXTRASMO;
                    // Profit share of extras: 100 at perextralucro 20 gives 20.
                    item.NADICEXTRASLUCROMO = Math.Round((item.NADICEXTRASMO * perextralucro) / 100, 2);
                    item.NADICEXTRASLUCRO = Math.Round((item.NADICEXTRAS * perextralucro) / 100, 2);
                    // The rest of the extras is spread per passenger: (100 − 20) / 2 pax gives 40.
                    // It is zero with no extras, so NPAX is divided only then.
                    item.NRAVMO = Math.Round(item.NADICEXTRAS > 0 ? ((item.NADICEXTRAS - item.NADICEXTRASLUCRO) / item.NPAX) : (decimal).00, 2);
                    item.NRAV = Math.Round(item.NADICEXTRAS > 0 ? ((item.NADICEXTRAS - item.NADICEXTRASLUCRO) / item.NPAX) : (decimal).00, 2);

                    // Repasse commission applies only under payment form 1, as tariff times
                    // comissao over 100, plus the per-passenger RAV.
                    decimal valorcomissao = formapagamento == 1 ? Math.Round((item.NTARIFA * comissao / 100), 2) : (decimal).00;
                    item.NCOMISSAOREPASSEMO = formapagamento == 1 ? valorcomissao + item.NRAV : (decimal).00;
                    item.NCOMISSAOREPASSE = item.NCOMISSAOREPASSEMO;
                    item.NCOMISSAONORMALREPASSEMO = item.NCOMISSAOREPASSEMO;
                    item.NCOMISSAONORMALREPASSE = item.NCOMISSAOREPASSE;
                    item.NCOMISSAOREMARCREPASSEMO = (0);
                    item.NCOMISSAOREMARCREPASSE = (0);
                    // Sale profit is normal commission less repasse and promoter commissions, plus
                    // the extras profit per passenger.
                    item.NLUCROVENDAMO = item.NCOMISSAONORMAL - valorcomissao - item.NCOMISSAOPROMOTOR + Math.Round(item.NADICEXTRASLUCRO / item.NPAX, 2);
                    item.NLUCROVENDA = item.NLUCROVENDAMO;
                    // Item total is the value after discount, plus IRRF and extras; the MO total
                    // is converted with the inverse operator.
                    item.NTOTALITEM = (nValDDadicional - nValorDescontoConvertido) + item.NVALORIRRF + item.NADICEXTRAS;
                    item.NTOTALITEMMO = Math.Round(funcoes.calculacambio(siglaInversaMoeda, item.NTOTALITEM, cambioNet, 3), 2);

                    // When part of the reservation is paid directly to the supplier, each item
                    // takes a proportional share. An item total of 300 in a 1000 reservation is 30
                    // percent; a direct payment of 500 gives 150 cash and 850 to receive, and net
                    // drops by 150.
                    if (formapagamento == 0 && pagamentoDiretoFornecedor > (decimal).00)
                    {
                        nValorDisponivel = Math.Round((item.NTOTALITEM * 100) / Convert.ToDecimal(reserva.ValorTotal), 2);
                        nValorCaixa = Math.Round((pagamentoDiretoFornecedor * nValorDisponivel) / 100, 2);
                        nValorReceber = Math.Round(Convert.ToDecimal(reserva.ValorTotal) - nValorCaixa, 2);
                        item.NTOTALNET = item.NTOTALNET - nValorCaixa;
                        item.NTOTALNETMO = item.NTOTALNET;
                    }

                    // Under payment form 1 the paid-direct and paid-other fields take the whole
                    // item total. Otherwise they take the cash and receivable split computed
                    // above.
                    item.NPAGODIRETO = formapagamento == 1 ? item.NTOTALITEM : nValorCaixa;
                    item.NPAGODIRETOMO = formapagamento == 1 ? item.NTOTALITEM : nValorCaixa;
                    item.NPAGOOUTROSMO = formapagamento == 1 ? item.NTOTALITEM : nValorReceber;
                    item.NPAGOOUTROS = formapagamento == 1 ? item.NTOTALITEM : nValorReceber;

                    // Client net is value plus extras, IRRF and cash share, less repasse
                    // commission times pax.
                    item.NETCLIENTEMO = nValDDadicional + item.NADICEXTRAS - (item.NCOMISSAOREPASSE * item.NPAX) + item.NVALORIRRF + nValorCaixa;
                    item.NETCLIENTE = nValDDadicional + item.NADICEXTRAS - (item.NCOMISSAOREPASSE * item.NPAX) + item.NVALORIRRF + nValorCaixa;
                    item.NTAXADUCOB = (decimal).00;
                    item.NSEGUROSCOB = (decimal).00;
                    item.NOUTRASTAXASCOB = (decimal).00;
                    item.NCOMISSAOOVERCOB = (decimal).00;
                    item.NTAXACCCFCOB = (decimal).00;
                    item.NPAGODIRETOCOB = (decimal).00;
                    // COB fields use the BRL-side values when _qtdServico is 1 and the MO values
                    // otherwise. The currency id is _qtdServico itself.
                    item.IDMOEDACOB = _qtdServico;
                    item.NTARIFACOB = _qtdServico == 1 ? item.NTARIFA : item.NTARIFAMO;
                    item.NTARIFANETCOB = _qtdServico == 1 ? item.NTARIFANET : item.NTARIFANETMO;
                    item.NTAXAEMBARQUECOB = (decimal).00;
                    item.NCOMISSAONORMALCOB = _qtdServico == 1 ? item.NCOMISSAONORMAL : item.NCOMISSAONORMALMO;
                    item.NCOMISSAOEMPRESACOB = _qtdServico == 1 ? item.NCOMISSAOEMPRESA : item.NCOMISSAOEMPRESAMO;
                    item.NTOTALNETCOB = _qtdServico == 1 ? item.NTOTALNET : item.NTOTALNETMO;
                    // Reservation id as text links the item back to the imported reservation.
                    item.NIMPORTADORVENDA = reserva.Id.ToString();
                    item.DSFILECLIENTE = _servico.CodigoCliente;
                    ListaDeServicos.Add(item);
                }
            }



            // Passengers are added and counted even when no item was built. The count is stored in
            // the class-level TotalPaxReceptivo.
            AdicionarPaxComboReceptivo(reserva.Pessoas, ref ListaDePaxs, ref qtdpax);
            TotalPaxReceptivo = qtdpax;
        }




     
    }
}
