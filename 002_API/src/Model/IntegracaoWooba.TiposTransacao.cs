using Newtonsoft.Json;
using RestSharp;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Results;

namespace API.Model
{
    public static partial class IntegracaoWooba
    {
        /// <summary>
        /// What the hotel writers share: the sale (id), the item being written (item), and the
        /// card the integrator sent (IntegracaoCartoes) with the row it goes to (_integracaoCartoes).
        /// </summary>
        private class ItemEmGravacao
        {
            public int id { get; set; }
            public cVendaItensEmissivo item { get; set; }
            public IntegracaoCartoes IntegracaoCartoes { get; set; }
            public cIntegracaoCartoes _integracaoCartoes { get; set; }
        }

        /// <summary>Writes a hotel item and its passengers (SalvarItemHotel) in the sale's transaction.</summary>
        private static void AdicionarHotel(Seguranca.cVendaItensEmissivo _item, API.Model.VendaItensEmissivo _hotel, int _id, ref int _sequencia, ref cCartoesDaVenda vendaCartoes, ref cIntegracaoCartoes cartoes)
        {
            var e = new ItemEmGravacao { id = _id, item = _item, _integracaoCartoes = cartoes };
            SalvarItemHotel(_item, _hotel, _id, ref _sequencia, ref e);
            LembrarVenda(_id, _hotel);
        }

        /// <summary>
        /// Copies one hotel item onto _item, inserts it, writes its passengers and then clears
        /// _item. _sequencia is incremented before it is assigned, so a caller starting at 0
        /// numbers its items 1, 2, 3. Passing it by ref keeps the caller's counter in step across
        /// calls.
        /// </summary>
        private static void SalvarItemHotel(Seguranca.cVendaItensEmissivo _item, API.Model.VendaItensEmissivo _hotel, int _id, ref int _sequencia, ref ItemEmGravacao e)
        {
            _sequencia++;

            _item.IDVENDA = _id;
            _item.IDSEQITENS = _sequencia;
            _item.DSLOCALIZADORHOTEL = _hotel.DSLOCALIZADORHOTEL;
            _item.DDATAEMISSAOITEM = _hotel.DDATAEMISSAOITEM;
            _item.DVENCIMENTOFORNECEDOR = _hotel.DVENCIMENTOFORNECEDOR;
            _item.IDSERVICO = _hotel.IDSERVICO;
            _item.IDFORNECEDOR = _hotel.IDFORNECEDOR;
            _item.IDPRESTADOR = _hotel.IDPRESTADOR;
            _item.DSNOMEPRESTADOR = _hotel.DSNOMEPRESTADOR;
            _item.DSDESTINOHOTEL = _hotel.DSDESTINOHOTEL;
            _item.DSCIDADEPRESTADOR = _hotel.DSCIDADEPRESTADOR;
            _item.DDATAIN = _hotel.DDATAIN;
            _item.DDATAOUT = _hotel.DDATAOUT;
            _item.DSTIPOAPARTAMENTO = _hotel.DSTIPOAPARTAMENTO;
            _item.DSDESCRICAO1 = _hotel.DSDESCRICAO1;
            _item.DSDESTINOS = _hotel.DSDESCRICAO1;
            _item.DSORIGEM = _hotel.DSORIGEM;
            _item.NNOITES = _hotel.NNOITES;
            _item.DSREGIME = _hotel.DSREGIME;
            _item.NADT = _hotel.NADT;
            _item.NCHD = _hotel.NCHD;
            _item.NPAX = _hotel.NPAX;
            _item.NQUANTIDADE = _hotel.NQUANTIDADE;
            _item.DSTAXABRL = _hotel.DSTAXABRL;
            _item.IDMOEDA = _hotel.IDMOEDA;
            _item.NADICLUCRO = _hotel.NADICLUCRO;
            _item.NADICLUCROMO = _hotel.NADICLUCROMO;
            _item.NPEROVER = _hotel.NPEROVER;
            _item.NCOMISSAOOVER = _hotel.NCOMISSAOOVER;
            _item.NCOMISSAOOVERMO = _hotel.NCOMISSAOOVERMO;
            _item.NCOMISSAONORMAL = _hotel.NCOMISSAONORMAL;
            _item.NCOMISSAONORMALMO = _hotel.NCOMISSAONORMALMO;
            _item.NCOMISSAOEMPRESA = _hotel.NCOMISSAOEMPRESA;
            _item.NCOMISSAOEMPRESAMO = _hotel.NCOMISSAOEMPRESAMO;
            _item.NPERCOMISSAO = _hotel.NPERCOMISSAO;
            _item.NTARIFA = _hotel.NTARIFA;
            _item.NTARIFAMO = _hotel.NTARIFAMO;
            _item.NTARIFANET = _hotel.NTARIFANET;
            _item.NTARIFANETMO = _hotel.NTARIFANETMO;
            _item.NTAXAEMBARQUE = _hotel.NTAXAEMBARQUE;
            _item.NTAXAEMBARQUEMO = _hotel.NTAXAEMBARQUEMO;
            _item.NOUTRASTAXASMO = _hotel.NOUTRASTAXASMO;
            _item.NOUTRASTAXAS = _hotel.NOUTRASTAXAS;
            _item.NBASECOMISSAO = _hotel.NBASECOMISSAO;
            _item.NBASECOMISSAOMO = _hotel.NBASECOMISSAOMO;
            _item.NBASEREPASSE = _hotel.NBASEREPASSE;
            _item.NBASEREPASSEMO = _hotel.NBASEREPASSEMO;
            _item.NPERCOMISSAOREPASSE = _hotel.NPERCOMISSAOREPASSE;
            _item.NTOTALNET = _hotel.NTOTALNET;
            _item.NTOTALNETMO = _hotel.NTOTALNETMO;
            _item.NCOMISSAOREPASSE = _hotel.NCOMISSAOREPASSE;
            _item.NCOMISSAOREPASSEMO = _hotel.NCOMISSAOREPASSEMO;
            _item.NCOMISSAONORMALREPASSE = _hotel.NCOMISSAONORMALREPASSE;
            _item.NCOMISSAONORMALREPASSEMO = _hotel.NCOMISSAONORMALREPASSEMO;
            _item.NCOMISSAOREMARCREPASSE = _hotel.NCOMISSAOREMARCREPASSE;
            _item.NCOMISSAOREMARCREPASSEMO = _hotel.NCOMISSAOREMARCREPASSEMO;
            _item.NADICBONUSMO = _hotel.NADICBONUSMO;
            _item.NADICBONUS = _hotel.NADICBONUS;
            _item.NRAV = _hotel.NRAV;
            _item.NRAVMO = _hotel.NRAVMO;
            _item.NLUCROVENDA = _hotel.NLUCROVENDA;
            _item.NLUCROVENDAMO = _hotel.NLUCROVENDAMO;
            _item.NFORMAPAGAMENTO = _hotel.NFORMAPAGAMENTO;
            _item.NFORMALANCAMENTO = _hotel.NFORMALANCAMENTO;
            _item.NTOTALITEM = _hotel.NTOTALITEM;
            _item.NTOTALITEMMO = _hotel.NTOTALITEMMO;
            _item.NCAMBIOCLIENTE = _hotel.NCAMBIOCLIENTE;
            _item.NCAMBIOFORNECEDOR = _hotel.NCAMBIOFORNECEDOR;
            _item.NPERIRRF = _hotel.NPERIRRF;
            _item.NPERPROMOTOR = _hotel.NPERPROMOTOR;
            _item.NCOMISSAOPROMOTORMO = _hotel.NCOMISSAOPROMOTORMO;
            _item.NCOMISSAOPROMOTOR = _hotel.NCOMISSAOPROMOTOR;
            _item.NVALORIRRF = _hotel.NVALORIRRF;
            _item.NVALORIRRFMO = _hotel.NVALORIRRFMO;
            _item.NVALORDESCONTOMO = _hotel.NVALORDESCONTOMO;
            _item.NVALORDESCONTO = _hotel.NVALORDESCONTO;
            _item.NPERDESCONTO = _hotel.NPERDESCONTO;
            _item.NADICEXTRASMO = _hotel.NADICEXTRASMO;
            _item.NADICEXTRAS = _hotel.NADICEXTRAS;
            _item.NADICEXTRASLUCROMO = _hotel.NADICEXTRASLUCROMO;
            _item.NADICEXTRASLUCRO = _hotel.NADICEXTRASLUCRO;

            _item.NTOTALITEM = _hotel.NTOTALITEM;
            _item.NPAGODIRETOMO = _hotel.NPAGODIRETOMO;
            _item.NPAGODIRETO = _hotel.NPAGODIRETO;
            _item.NTOTALITEMMO = _hotel.NTOTALITEMMO;
            _item.NPAGOOUTROSMO = _hotel.NPAGOOUTROSMO;
            _item.NPAGOOUTROS = _hotel.NPAGOOUTROS;
            _item.NETCLIENTEMO = _hotel.NETCLIENTEMO;
            _item.NETCLIENTE = _hotel.NETCLIENTE;
            _item.IDMOEDACOB = _hotel.IDMOEDACOB;
            _item.NTARIFACOB = _hotel.NTARIFACOB;

            _item.NTARIFANETCOB = _hotel.NTARIFANETCOB;

            _item.NTAXADU = _hotel.NTAXADU;
            _item.NTAXADUMO = _hotel.NTAXADUMO;


            _item.NTAXADUCOB = _hotel.NTAXADUCOB;
            _item.NTAXAEMBARQUECOB = _hotel.NTAXAEMBARQUECOB;
            _item.NSEGUROSCOB = _hotel.NSEGUROSCOB;
            _item.NOUTRASTAXASCOB = _hotel.NOUTRASTAXASCOB;
            _item.NCOMISSAOOVERCOB = _hotel.NCOMISSAOOVERCOB;
            _item.NCOMISSAONORMALCOB = _hotel.NCOMISSAONORMALCOB;
            _item.NTAXACCCFCOB = _hotel.NTAXACCCFCOB;

            _item.NCOMISSAOEMPRESA = _hotel.NCOMISSAOEMPRESA;
            _item.NTOTALNETCOB = _hotel.NTOTALNETCOB;
            _item.NTAXAPROVISAO = _hotel.NTAXAPROVISAO;
            _item.NTAXAPROVISAOMO = _hotel.NTAXAPROVISAOMO;

            _item.NIMPORTADORVENDA = _hotel.NIMPORTADORVENDA;
            _item.WOOBAID = _hotel.WOOBAID;

            // The item is inserted before its passengers are written. SalvarPaxItem builds its passenger
            // writer from _item.trasacao.
            _item.InsertObj(Cons.TipoInsert.INICIAL, true);

            //Gravar Passageiros
            SalvarPaxItem(_item, _hotel.PAX, ref e);


            // AllClean runs only after SalvarPaxItem has finished, because SalvarPaxItem still reads _item.
            _item.AllClean();

        }

        /// <summary>
        /// Writes one passenger row per entry in paxs, reusing a single cVendaPax built on
        /// _item.trasacao. An empty list writes nothing, and a null list throws at the foreach.
        /// Sale id, item key and item sequence come from e.item, not from _item, so e.item must
        /// refer to the item these passengers belong to when this runs.
        /// </summary>
        private static void SalvarPaxItem(Seguranca.cVendaItensEmissivo _item, List<VendaPax> paxs, ref ItemEmGravacao e)
        {
            Seguranca.cVendaPax _passageiros = new cVendaPax(_item.trasacao);
            String localizador = "";
            foreach (VendaPax _pax in paxs)
            {
                localizador = _pax.dsBilheteLocInicial;

                _passageiros.idVenda = e.item.IDVENDA;
                _passageiros.IDITEM = e.item.chave;
                _passageiros.idSeqItens = e.item.IDSEQITENS;
                _passageiros.idSeqPax = _pax.idSeqPax;
                _passageiros.dsNome = _pax.dsNome;
                _passageiros.dsSobrenome = _pax.dsSobrenome;
                _passageiros.idFatAgrupada = _pax.idFatAgrupada;
                _passageiros.IdFatAgrupadaComissao = _pax.IdFatAgrupadaComissao;
                _passageiros.dsLocalizador = _pax.dsLocalizador;
                _passageiros.idCentroCustoPessoa = _pax.idCentroCustoPessoa;
                // Both ends of the ticket range take the passenger's dsBilheteLocInicial, so each
                // row records a single ticket. The incoming final value is never read.
                _passageiros.dsBilheteLocInicial = localizador;
                _passageiros.dsBilheteLocFinal = localizador;
                _passageiros.dsTipoPassagem = _pax.dsTipoPassagem;

                _passageiros.InsertObj(Cons.TipoInsert.INICIAL, true);
                // Cleared after every insert so that no field set for one passenger carries into
                // the next row.
                _passageiros.AllClean();
            }

        }

        /// <summary>
        /// Stores card data for the sale only when the incoming card has a number. A null
        /// NumeroCartao skips the write, while an empty string still passes the check.
        /// e.IntegracaoCartoes must not be null, or the check itself throws.
        /// </summary>
        private static void SalvarCartaoIntegracao(ref ItemEmGravacao e)
        {
            if (e.IntegracaoCartoes.NumeroCartao != null)
            {
                // e.id links the card row to the sale. The remaining fields are copied one by one
                // from the incoming card.
                e._integracaoCartoes.Venda = e.id;
                e._integracaoCartoes.Titular = e.IntegracaoCartoes.Titular;
                e._integracaoCartoes.Bandeira = e.IntegracaoCartoes.Bandeira;
                e._integracaoCartoes.NumeroCartao = e.IntegracaoCartoes.NumeroCartao;
                e._integracaoCartoes.Validade = e.IntegracaoCartoes.Validade;
                e._integracaoCartoes.Emissao = e.IntegracaoCartoes.Emissao;
                e._integracaoCartoes.Parcelas = e.IntegracaoCartoes.Parcelas;
                e._integracaoCartoes.Valor = e.IntegracaoCartoes.Valor;
                e._integracaoCartoes.Autorizacao = e.IntegracaoCartoes.Autorizacao;
                e._integracaoCartoes.Moeda = e.IntegracaoCartoes.Moeda;
                e._integracaoCartoes.PagamentoId = e.IntegracaoCartoes.PagamentoId;

                e._integracaoCartoes.InsertObj(Cons.TipoInsert.INICIAL, true);
            }

        }

        /// <summary>
        /// Takes a passenger group's commercial values from its first passenger: Over,
        /// OverRepasse and AdditionalOver are the CommercialDetail entries of those type
        /// descriptions, Tax the "Sale" detail's "Tax" entry. A missing Over, AdditionalOver or Tax
        /// is null; a missing OverRepasse is a zero amount, so the repasse's own over applies.
        /// </summary>
        private static void FlightPassengersPricingData(Passenger itemPax)
        {
            List<MonetaryInfo> comercial = (itemPax?.CommercialDetail ?? new List<MonetaryDetail>())
                .Where(d => d.MonetaryInfo != null).SelectMany(d => d.MonetaryInfo).ToList();
            Over = comercial.FirstOrDefault(v => v.MonetaryInfoTypeDescription == "Over");
            OverRepasse = comercial.FirstOrDefault(v => v.MonetaryInfoTypeDescription == "OverRepasse") ?? new MonetaryInfo();
            AdditionalOver = comercial.FirstOrDefault(v => v.MonetaryInfoTypeDescription == "AdditionalOver");
            Tax = (itemPax?.MonetaryDetail ?? new List<MonetaryDetail>())
                .Where(d => d.MonetaryDetailTypeDescription == "Sale" && d.MonetaryInfo != null)
                .SelectMany(d => d.MonetaryInfo).FirstOrDefault(v => v.MonetaryInfoTypeDescription == "Tax");
        }

        /// <summary>
        /// Returns the amount as reported in the matched entry and puts the converted value in
        /// _valorConvertido. It also writes the shared Cambio as a side effect, so callers that
        /// read Cambio must do so right after the call whose rate they want.
        /// </summary>
        internal static decimal FlightPassengerPrice(Passenger itemPax, cMoeda Moeda, String tipoTarifa, String _tarifas, out decimal _valorConvertido)
        {
            _valorConvertido = 0.00m;
            decimal valor = 0.00m;

            // Two lookups are chained. The first takes the first MonetaryDetail whose description
            // equals tipoTarifa. The second takes that detail's first MonetaryInfo that matches
            // _tarifas, preferring one in Moeda.dssigla. String == is ordinal and case-sensitive. If no
            // MonetaryDetail has that description, FirstOrDefault yields null and reading
            // MonetaryInfo throws NullReferenceException, so callers may only ask for detail types
            // the passenger carries.
            IntegracaoWooba.MonetaryInfo valores = itemPax.MonetaryDetail.FirstOrDefault(_tipoTarifa => _tipoTarifa.MonetaryDetailTypeDescription == tipoTarifa)
                .MonetaryInfo.Where(_valor => _valor.MonetaryInfoTypeDescription == _tarifas)
                .OrderByDescending(_valor => _valor.CurrencyCode == Moeda.dssigla).FirstOrDefault();

            // When no MonetaryInfo matches, the return value and _valorConvertido both stay 0.00,
            // and Cambio keeps whatever an earlier call left in it.
            if (valores != null)
            {
                if (Moeda.dssigla != valores.CurrencyCode)
                {
                    cMoeda cMoedaOrigem;
                    using (cMoedaOrigem = new cMoeda())
                    {
                        cMoedaOrigem.addWhere("dssigla", valores.CurrencyCode);
                        cMoedaOrigem.CarregarObj();
                    }
                    Cambio = valores.ExchangeRate;
                    valor = valores.Amount;
                    _valorConvertido = funcoes.calculacambio(cMoedaOrigem.dsFatorConversao, valores.Amount, Cambio, 3);
                }
                else
                {
                    // In the same currency no conversion applies. An Amount of 150.00 returns
                    // 150.00, sets _valorConvertido to 150.00 and sets Cambio to 1.
                    valor = valores.Amount;
                    _valorConvertido = valor;
                    Cambio = 1M;
                }
            }

            return valor;
        }

        /// <summary>
        /// Same lookup and same Cambio side effect as FlightPassengerPrice, but read from a hotel's MonetaryDetail.
        /// It throws the same way when no detail has tipoTarifa. A change to one of the two should
        /// be mirrored in the other.
        /// </summary>
        internal static decimal HotelPrice(HotelReservationDetail hotel, cMoeda Moeda, String tipoTarifa, String _tarifas, out decimal _valorConvertido)
        {
            _valorConvertido = 0.00m;
            decimal valor = 0.00m;

            IntegracaoWooba.MonetaryInfo valores = hotel.MonetaryDetail.FirstOrDefault(_tipoTarifa => _tipoTarifa.MonetaryDetailTypeDescription == tipoTarifa)
                .MonetaryInfo.Where(_valor => _valor.MonetaryInfoTypeDescription == _tarifas)
                .OrderByDescending(_valor => _valor.CurrencyCode == Moeda.dssigla).FirstOrDefault();

            if (valores != null)
            {
                if (Moeda.dssigla != valores.CurrencyCode)
                {
                    cMoeda cMoedaOrigem;
                    using (cMoedaOrigem = new cMoeda())
                    {
                        cMoedaOrigem.addWhere("dssigla", valores.CurrencyCode);
                        cMoedaOrigem.CarregarObj();
                    }
                    Cambio = valores.ExchangeRate;
                    valor = valores.Amount;
                    _valorConvertido = funcoes.calculacambio(cMoedaOrigem.dsFatorConversao, valores.Amount, Cambio, 3);
                }
                else
                {
                    valor = valores.Amount;
                    _valorConvertido = valor;
                    Cambio = 1M;
                }
            }

            return valor;
        }

        /// <summary>
        /// The dates are nullable so that an unset bound stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        public class Request
        {
            public DateTime? DateFrom { get; set; }
            public DateTime? DateTo { get; set; }
            public List<int> TransactionTypes { get; set; }
            public List<int> TransactionStates { get; set; }
            public int FilterLinkType { get; set; }
            public int FilterImportState { get; set; }
            public string Locator { get; set; }
            public string Ticket { get; set; }
            public object AccessCredentials { get; set; }
        }

        public class Transaction
        {
            public int TransactionType { get; set; }
            public string TransactionTypeDescription { get; set; }
            public int Id { get; set; }
            public string UniqueId { get; set; }
            public string Locator { get; set; }
            public string Ticket { get; set; }
            public DateTime LastUpdate { get; set; }
            public int TransactionState { get; set; }
            public string TransactionStateDescription { get; set; }
            public int ImportState { get; set; }
            public string ImportStateDescription { get; set; }
            public object Parent { get; set; }
        }

        public class Errors
        {
            public string Message { get; set; }
            public string Exception { get; set; }
        }

        /// <summary>
        /// Transactions and Errors stay null when the JSON omits them, so check them before
        /// iterating.
        /// </summary>
        public class Lista
        {
            public Request Request { get; set; }
            public List<Transaction> Transactions { get; set; }
            public List<Errors> Errors { get; set; }
            public bool Success { get; set; }
            public DateTime RequestDate { get; set; }
        }

        /// <summary>
        /// Inicial and Final are not nullable, so a value missing from the incoming JSON binds as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public class Params
        {
            public String Consolidadora { get; set; }
            public DateTime Inicial { get; set; }
            public DateTime Final { get; set; }
            public String Tipo { get; set; }
            public int Usuario { get; set; }
        }

        public class Agency
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public Document Document { get; set; }
            public BackofficeDetail BackofficeDetail { get; set; }
            public string Iata { get; set; }
        }

        public class Airline
        {
            public string Code { get; set; }
            public object BackofficeDetail { get; set; }
        }

        public class AirTicketDetail
        {
            public List<Flight> Flights { get; set; }
            public DateTime IssueDate { get; set; }
            public string Tourcode { get; set; }
            public object Promocode { get; set; }
            public int Route { get; set; }
            public string RouteDescription { get; set; }
            public string FareBasisCode { get; set; }
            public Airline Airline { get; set; }
            public List<Passenger> Passengers { get; set; }
            public List<MonetaryDetail> MonetaryDetail { get; set; }
            public List<Emd> Emds { get; set; }
            public object ConjunctiveTicket { get; set; }
            public bool Reissued { get; set; }
        }

        public class BackofficeDetail
        {
            public string Code { get; set; }
            public string CostumerCode { get; set; }
            public string WoofficeCode { get; set; }
        }

        public class Baggage
        {
            public object UnitQualifier { get; set; }
            public int Quantity { get; set; }
            public decimal MaximumWeight { get; set; }
            public int Indicator { get; set; }
            public string IndicatorDescription { get; set; }
        }

        public class Brand
        {
            public string Code { get; set; }
            public string Name { get; set; }
        }

        public class CommercialDetail
        {
            public object Tourcode { get; set; }
            public List<MonetaryDetail> MonetaryDetail { get; set; }
        }

        public class Consolidator
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public object Document { get; set; }
            public object BackofficeDetail { get; set; }
            public object Iata { get; set; }
        }

        public class Context
        {
            public Organization Organization { get; set; }
            public Consolidator Consolidator { get; set; }
            public OperationalUnit OperationalUnit { get; set; }
            public PackageOperationalUnit PackageOperationalUnit { get; set; }
            public Agency Agency { get; set; }
            public object Customer { get; set; }
            public Entity Entity { get; set; }
            public object Credential { get; set; }
            public string PCC { get; set; }
            public string Iata { get; set; }
        }

        public class CorporateField
        {
            public int Type { get; set; }
            public string TypeDescription { get; set; }
            public int Id { get; set; }
            public string Value { get; set; }
            public object BackofficeDetail { get; set; }
        }

        public class Document
        {
            public int Type { get; set; }
            public string TypeDescription { get; set; }
            public string Number { get; set; }
        }

        public class Emd
        {
            public int Id { get; set; }
            public string Ticket { get; set; }
            public string ServiceDescription { get; set; }
            public DateTime IssueDate { get; set; }
            public Passenger Passenger { get; set; }
            public int Type { get; set; }
            public string TypeDescription { get; set; }
            public string CurrencyCode { get; set; }
            public decimal Amount { get; set; }
            public int State { get; set; }
            public string StateDescription { get; set; }
        }

        public class Entity
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public object Document { get; set; }
            public BackofficeDetail BackofficeDetail { get; set; }
            public object Iata { get; set; }
        }

        public class Flight
        {
            public string DepartureAirportCode { get; set; }
            public DateTime DepartureDate { get; set; }
            public string DepartureTime { get; set; }
            public string ArrivalAirportCode { get; set; }
            public DateTime ArrivalDate { get; set; }
            public string ArrivalTime { get; set; }
            public MarketingAirline MarketingAirline { get; set; }
            public bool CodeShare { get; set; }
            public object OperationAirline { get; set; }
            public string FlightNumber { get; set; }
            public string ClassOfService { get; set; }
            public string FareBasisCode { get; set; }
            public Brand Brand { get; set; }
            public string EquipmentType { get; set; }
            public Baggage Baggage { get; set; }
            public string AirlineLocator { get; set; }
        }

        /// <summary>
        /// Carries the same fields as Transaction.
        /// </summary>
        public class Header
        {
            public int TransactionType { get; set; }
            public string TransactionTypeDescription { get; set; }
            public int Id { get; set; }
            public string UniqueId { get; set; }
            public string Locator { get; set; }
            public string Ticket { get; set; }
            public DateTime LastUpdate { get; set; }
            public int TransactionState { get; set; }
            public string TransactionStateDescription { get; set; }
            public int ImportState { get; set; }
            public string ImportStateDescription { get; set; }
            public object Parent { get; set; }
        }

        public class Link
        {
            public int LinkType { get; set; }
            public string LinkTypeDescription { get; set; }
            public int TransactionType { get; set; }
            public string TransactionTypeDescription { get; set; }
            public int Id { get; set; }
            public string UniqueId { get; set; }
            public string Locator { get; set; }
            public string Ticket { get; set; }
            public DateTime LastUpdate { get; set; }
            public int TransactionState { get; set; }
            public string TransactionStateDescription { get; set; }
        }

        public class MarketingAirline
        {
            public string Code { get; set; }
            public object BackofficeDetail { get; set; }
        }


        /// <summary>
        /// Groups MonetaryInfo entries under one detail type. FlightPassengerPrice and HotelPrice pick a group by
        /// MonetaryDetailTypeDescription, not by MonetaryDetailType, and take only the first group
        /// with that description.
        /// </summary>
        public class MonetaryDetail
        {
            public int MonetaryDetailType { get; set; }
            public string MonetaryDetailTypeDescription { get; set; }
            public List<MonetaryInfo> MonetaryInfo { get; set; }
        }

        /// <summary>
        /// FlightPassengerPrice and HotelPrice match an entry on MonetaryInfoTypeDescription and CurrencyCode, never on the
        /// numeric MonetaryInfoType. Amount is expressed in CurrencyCode, and ExchangeRate is the
        /// rate handed to the conversion.
        /// </summary>
        public class MonetaryInfo
        {
            public string CurrencyCode { get; set; }
            public decimal Amount { get; set; }
            public decimal ExchangeRate { get; set; }
            public int MonetaryInfoType { get; set; }
            public string MonetaryInfoTypeDescription { get; set; }
        }

        public class OperationalUnit
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public Document Document { get; set; }
            public BackofficeDetail BackofficeDetail { get; set; }
            public string Iata { get; set; }
        }

        public class Organization
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public Document Document { get; set; }
            public object BackofficeDetail { get; set; }
            public object Iata { get; set; }
        }

        public class PackageOperationalUnit
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public Document Document { get; set; }
            public BackofficeDetail BackofficeDetail { get; set; }
            public string Iata { get; set; }
        }

        /// <summary>
        /// FlightPassengerPrice reads MonetaryDetail. CommercialDetail has the same MonetaryDetail shape.
        /// </summary>
        public class Passenger
        {
            public Person Person { get; set; }
            public string TypeCode { get; set; }
            public object ProviderId { get; set; }
            public string Ticket { get; set; }
            public List<MonetaryDetail> MonetaryDetail { get; set; }
            public List<MonetaryDetail> CommercialDetail { get; set; }
        }

        /// <summary>
        /// Every field except Person is typed object, so Newtonsoft binds whatever JSON arrives
        /// there as a token or a primitive without a type error.
        /// </summary>
        public class Passenger2
        {
            public Person Person { get; set; }
            public object TypeCode { get; set; }
            public object ProviderId { get; set; }
            public object Ticket { get; set; }
            public object MonetaryDetail { get; set; }
        }

        public class Payment
        {
            public int Id { get; set; }
            public int PaymentType { get; set; }
            public string PaymentTypeDescription { get; set; }
            public int PaymentForm { get; set; }
            public string PaymentFormDescription { get; set; }
            public object Ticket { get; set; }
            public string CurrencyCode { get; set; }
            public decimal Amount { get; set; }
            public decimal TransactionAmount { get; set; }
            public int PaymentState { get; set; }
            public string PaymentStateDescription { get; set; }
            public DateTime Date { get; set; }
            public CreditCard CreditCard { get; set; }
            public object BankAccount { get; set; }
            public object Checks { get; set; }
            public object BankSlips { get; set; }
            public object Provider { get; set; }
            public object MerchantTransactionId { get; set; }
            public object ProviderTransactionId { get; set; }
            public object VirtualCard { get; set; }
            public object ConsolidatorCard { get; set; }
            public List<Link> Links { get; set; }
            public Register Register { get; set; }
            public object Contractor { get; set; }
        }

        /// <summary>
        /// FirstInstallmentAmount, OtherInstallmentsAmount and InterestAmount are double, while
        /// Payment amounts are decimal. Mixing them needs an explicit cast.
        /// </summary>
        public class CreditCard
        {
            public string BrandCode { get; set; }
            public string BrandDescription { get; set; }
            public string CardNumber { get; set; }
            public string Holder { get; set; }
            public string ExpirationDate { get; set; }
            public int Installments { get; set; }
            public double FirstInstallmentAmount { get; set; }
            public double OtherInstallmentsAmount { get; set; }
            public double InterestAmount { get; set; }
            public object SoftDescriptor { get; set; }
            public string AuthorizationCode { get; set; }
            /// <summary>The card's first digits (BIN), by which its rates are found (cJuros).</summary>
            public string CardBin { get; set; }
            public object ProofOfSale { get; set; }
            public object PaymentAccountReference { get; set; }
            public object POS { get; set; }
        }

        public class Person
        {
            public string FirstName { get; set; }
            public string Surname { get; set; }
            public int Gender { get; set; }
            public string GenderDescription { get; set; }
        }

        /// <summary>
        /// Only AirTicketDetail and HotelReservationDetail are typed. The other product details are
        /// object and arrive as raw JSON tokens, or null when absent.
        /// </summary>
        public class ProductDetail
        {
            public int SalesChannel { get; set; }
            public string SalesChannelDescription { get; set; }
            public int InsertType { get; set; }
            public string InsertTypeDescription { get; set; }
            public DateTime InsertDate { get; set; }
            public object AirReservationDetail { get; set; }
            public AirTicketDetail AirTicketDetail { get; set; }
            public HotelReservationDetail HotelReservationDetail { get; set; }
            public object CarReservationDetail { get; set; }
            public object BusReservationDetail { get; set; }
            public object InsuranceReservationDetail { get; set; }
            public object ServiceReservationDetail { get; set; }
            public object CruiseReservationDetail { get; set; }
            public object ServiceTaxDetail { get; set; }
            public object BasketDetail { get; set; }
            public Provider Provider { get; set; }
        }

        public class Provider
        {
            public int Id { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            public Context Context { get; set; }
        }

    }
}
