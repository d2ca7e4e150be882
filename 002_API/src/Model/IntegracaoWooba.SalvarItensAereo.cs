/*
 * Turns an imported air booking into sale rows. The lookups resolve the client, suppliers and
 * service provider to local ids, and fall back to integrator placeholder rows when nothing
 * matches. AdicionarItem writes an item with its passengers through Itens and Paxs, then records
 * the sale and its locators through LembrarVenda. AdicionarItemDetalhes adds that item's flights.
 * SalvarLocalizador runs after the items and links the sale to its locators. Several static fields
 * hold per-sale state between these calls, so one sale's calls must finish before the next sale
 * starts.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Linq;

namespace API.Model
{
    public static partial class IntegracaoWooba
    {
        /// <summary>
        /// Busca no sistema os dados do cliente de uma Agencia
        /// </summary>
        private static (int, int) BuscarDadosDoCliente(Agency agencia)
        {
            (int id, int Unidade) UnidadeNegocio = (0, 0);

            // Starts empty so that the later Any() checks are false when the customer code is not
            // numeric and no lookup by code is made.
            List<Dictionary<string, dynamic>> Fornecedor = new List<Dictionary<string, dynamic>>();

            // First try: the agency's customer code read as a number. A code like "12A" fails the
            // parse and goes straight to the document lookup.
            if (int.TryParse(agencia.BackofficeDetail.CostumerCode, out int codFornecedor))
            {
                using (cPessoas pessoa = new cPessoas())
                    Fornecedor = pessoa.BuscarDadosFornecedor(codFornecedor);

                if (Fornecedor.Any())
                {
                    // The first matching row wins. "idPessoa" and "Unidade" are read as dynamic
                    // and converted to int by the tuple assignment.
                    UnidadeNegocio = (Fornecedor[0]["idPessoa"], Fornecedor[0]["Unidade"]);
                }
            }

            // A match by code ends the search, so the document is never consulted for that agency.
            if (Fornecedor.Any())
                return UnidadeNegocio;

            using (cPessoas pessoa = new cPessoas())
            {
                // Strips the document number down to the characters the flags keep before it is
                // used as the search key.
                string doc = funcoes.RemoveCaracterEspeciais(agencia.Document.Number, true, true, true, false, false, false);
                Fornecedor = pessoa.BuscarDadosFornecedor(doc);
            }

            if (Fornecedor.Any())
            {
                UnidadeNegocio = (Fornecedor[0]["idPessoa"], Fornecedor[0]["Unidade"]);
            }
            else
            {
                // Nothing matched by code or document, so the integrator row for an unknown client
                // supplies a fallback person and unit. If that row is missing too, the result
                // stays (0, 0).
                Dictionary<string, dynamic> integrador = BuscarDadosIntegrador("clientenaolocalizado");

                if (integrador.Any())
                {
                    // Note the different key casing here ("pessoa", "unidade") compared with the
                    // supplier rows ("idPessoa", "Unidade").
                    int id = integrador["pessoa"];
                    UnidadeNegocio = (id, integrador["unidade"]);
                }
            }

            return UnidadeNegocio;
        }

        /// <summary>
        /// Resolves a supplier id from a document. It returns the first match's idPessoa, or the
        /// unknown-supplier integrator's person, or 0 when both are missing.
        /// </summary>
        private static int BuscarDadosDoFornecedor(string documento)
        {
            int fornecedor = 0;
            List<Dictionary<string, dynamic>> Fornecedor = new List<Dictionary<string, dynamic>>();

            using (cPessoas pessoa = new cPessoas())
            {
                Fornecedor = pessoa.BuscarDadosFornecedor(documento);
                // Only the first row is used when several suppliers share the document.
                fornecedor = Fornecedor.Any() ? Fornecedor[0]["idPessoa"] : 0;
            }

            // Tested on the list, not on the id, so a found supplier whose idPessoa is 0 does not
            // trigger the fallback.
            if (!Fornecedor.Any())
            {
                Dictionary<string, dynamic> integrador = BuscarDadosIntegrador("fornecedornaolocalizado");

                if (integrador.Any())
                {
                    fornecedor = integrador["pessoa"];
                }
            }

            return fornecedor;
        }
        /// <summary>
        /// Same resolution as BuscarDadosDoFornecedor, but it searches hotel suppliers by name. The
        /// rows come back as strings, hence Convert.ToInt32 on the id.
        /// </summary>
        private static int BuscarDadosDoFornecedorHotel(string nomeFornecedor)
        {
            int fornecedor = 0;
            List<Dictionary<string, string>> Fornecedor = new List<Dictionary<string, string>>();

            using (cPessoas pessoa = new cPessoas())
            {
                // The search is by name only: id 0, with the hotel-specific unknown code passed as
                // an argument and WhereIntegrador off.
                Fornecedor = pessoa.BuscarFornecedorHotel(0, nomeFornecedor, "fornecedornaolocalizadoHotel", WhereIntegrador: false);
                fornecedor = Fornecedor.Any() ? Convert.ToInt32(Fornecedor[0]["idPessoa"]) : 0;
            }

            if (!Fornecedor.Any())
            {
                // The fallback uses the general unknown-supplier code, not the hotel one passed to
                // the search above.
                Dictionary<string, dynamic> integrador = BuscarDadosIntegrador("fornecedornaolocalizado");

                if (integrador.Any())
                {
                    fornecedor = integrador["pessoa"];
                }
            }

            return fornecedor;
        }

        /// <summary>
        /// Returns the whole integrator row for the given code, or the unknown-supplier row when
        /// the code has none. The result can still be empty, so callers must check Any() before
        /// reading keys.
        /// </summary>
        private static Dictionary<string, dynamic> BuscarDadosDoPrestador(string FornecedorId)
        {
            Dictionary<string, dynamic> fornecedor = new Dictionary<string, dynamic>();

            // The empty dictionary created above is replaced by this result, so it is never used.
            fornecedor = BuscarDadosIntegrador(FornecedorId);

            if (!fornecedor.Any())
            {
                fornecedor = BuscarDadosIntegrador("fornecedornaolocalizado");
            }

            return fornecedor;
        }

        /// <summary>
        /// Single-row integrator lookup. It yields the first row for the code, or a new empty
        /// dictionary when nothing is found, never null.
        /// </summary>
        private static Dictionary<string, dynamic> BuscarDadosIntegrador(string codigo)
        {
            List<Dictionary<string, dynamic>> integrador = new List<Dictionary<string, dynamic>>();

            // The lookup object is disposed right after the query. The returned rows are used
            // after that.
            using (cIntegrador BuscarDadosIntegrador = new cIntegrador())
                integrador = BuscarDadosIntegrador.BuscarDadosDoIntegrador(codigo);

            if (!integrador.Any())
                return new Dictionary<string, dynamic>();

            return integrador[0];
        }

        #region Variaveis globais ao processo

        /// <summary>
        /// The fields below hold values for the sale being imported and are shared by every method
        /// of this partial class.
        /// </summary>
        private static int Operadora = 1;
        private static int Markup = 0;
        /// <summary>
        /// These fields are static, so every call in the process reads and writes the same values;
        /// IntegrarVenda is synchronized, so one import at a time uses them.
        /// </summary>
        private static (int id, int Unidade) Cliente = (0, 0);
        private static int sequenciaPax = 0;
        private static int sequenciaItem = 0;
        private static decimal ExtraLucro = 0.00m;
        private static decimal Comissao = 0.00m;
        private static decimal Cambio = 0.00m;
        private static decimal Markups = 0.00m;
        private static decimal MkpFarePrice = 0.00m;
        private static decimal FuelFee = 0.00m;
        private static decimal Lucro = 0m;
        private static bool CartaoCCCF = false;
        private static bool FornecedorCiaAerea = false;
        private static string TipoTicket = "";
        private static bool CartaoCorporativo = false;

        #endregion
        /// <summary>
        /// What the item writers share: the sale's item being written (item), the object whose
        /// transaction the sale is written in (vendas), and for BancoJuros the card payment, its
        /// integrator row (_integrador, keys "Id" and "Agrupamento"), the integrator lookup and
        /// the rates it loads.
        /// </summary>
        private class ParametrosIntegracaoWooba
        {
            /// <summary>
            /// The item object being written; Paxs reads its IDVENDA, chave and IDSEQITENS after it
            /// has been inserted.
            /// </summary>
            public cVendaItensEmissivo item { get; set; }
            /// <summary>
            /// Supplies the transaction (trasacao) that flight and locator rows are written in.
            /// </summary>
            public cGeradorSql vendas { get; set; }
            public Payment pagamentosCartao { get; set; }
            public Dictionary<string, dynamic> _integrador { get; set; } = new Dictionary<string, dynamic>();
            public cIntegrador integrador { get; set; }
            public cTaxasJurosOperCC juros { get; set; }
        }

        /// <summary>
        /// Writes an air item and its passengers (Itens), and, once per sale, the card the
        /// integrator sent (SalvarCartaoIntegracao). The sale and its locator are kept for SalvarLocalizador.
        /// </summary>
        private static void AdicionarItem(cVendaItensEmissivo _item, VendaItensEmissivo _aereo, int _id, ref int _sequencia, bool TemSeatFee, ref cCartoesDaVenda vendaCartoes, ref cIntegracaoCartoes cartoes, IntegracaoCartoes integracaoCartoes)
        {
            // The parameter bundle carries the same _item that Itens fills and inserts, which is
            // what lets Paxs link passengers to the new item's key.
            var e = new ParametrosIntegracaoWooba { item = _item, vendas = vendaCartoes };
            // Itens increments _sequencia through ref, so the caller's counter already holds this
            // item's number on return.
            Itens(_item, _aereo, _id, ref _sequencia, TemSeatFee, e);
            // Called after Itens so that the locator of every written item, in the order written,
            // ends up in Localizador.
            LembrarVenda(_id, _aereo);
            // The card row is written with the first item only: InsertObj sets its Id.
            if (cartoes.Id == 0 && integracaoCartoes != null)
            {
                // SalvarCartaoIntegracao receives the sale id, the item and both card objects
                // bundled together. It is passed by ref, so it may replace the bundle.
                var b = new ItemEmGravacao { id = _id, item = _item, IntegracaoCartoes = integracaoCartoes, _integracaoCartoes = cartoes };
                SalvarCartaoIntegracao(ref b);
            }
        }

        /// <summary>Writes the flights of the air item with this sequence, in the sale's transaction.</summary>
        private static void AdicionarItemDetalhes(VendaItensEmissivo _aereo, int _id, int _sequencia, List<Flight> Voos, ref cCartoesDaVenda vendaCartoes)
        {
            // Only vendas is set, because VoosItens needs just the transaction. _sequencia must be
            // the value Itens gave the item, so the flights attach to it.
            VoosItens(_aereo, _id, _sequencia, Voos, new ParametrosIntegracaoWooba { vendas = vendaCartoes });
        }

        /// <summary>The issue date of the sale being written (for its integracao row).</summary>
        private static DateTime EmissaoWooba;

        /// <summary>
        /// Keeps the sale being written (VendaWooba), its issue date and its items' locators
        /// (Localizador); a new sale starts a new list.
        /// </summary>
        private static void LembrarVenda(int _id, VendaItensEmissivo _item)
        {
            // A different sale id, or the first call, resets the locator list. Calls for the same
            // sale keep adding to it.
            if (VendaWooba != _id || Localizador == null)
                Localizador = new List<string>();
            VendaWooba = _id;
            // Overwritten on every call, so the issue date of the last item written for the sale
            // is the one recorded.
            EmissaoWooba = _item.DDATAEMISSAOITEM;
            // Duplicates and empty locators are skipped. Two items with locator "ABC123" give one
            // entry.
            if (!string.IsNullOrEmpty(_item.DSLOCALIZADORHOTEL) && !Localizador.Contains(_item.DSLOCALIZADORHOTEL))
                Localizador.Add(_item.DSLOCALIZADORHOTEL);
        }

        /// <summary>
        /// Records the imported booking linked to its sale: one integracao row for VendaWooba and
        /// one integracao_trechos row for each of its locators, in the sale's transaction (that of
        /// vendaCartoes). Cancelling the sale later unlinks it (cVendasEmissivo).
        /// </summary>
        private static void SalvarLocalizador(ref cCartoesDaVenda vendaCartoes)
        {
            // Nothing is written when no sale has been remembered or no item carried a locator.
            if (VendaWooba == 0 || Localizador == null || !Localizador.Any())
                return;
            var integracao = new cIntegracao(vendaCartoes.trasacao);
            integracao.addCampo("idVenda", VendaWooba);
            integracao.addCampo("dataemissao", EmissaoWooba);
            integracao.addCampo("DSIGNORAR", "N");
            // The integracao row must be inserted first, because its generated key (chave) is the
            // foreign key of every trecho row below.
            integracao.Insert(Cons.TipoInsert.INICIAL);
            foreach (string loc in Localizador)
            {
                // A new row object per locator, all in the same transaction as the sale.
                var trecho = new cGeradorSql("integracao_trechos", vendaCartoes.trasacao, "");
                trecho.addCampo("idintegracao", integracao.chave);
                trecho.addCampo("loc", loc);
                trecho.Insert(Cons.TipoInsert.INICIAL);
            }
        }

        /// <summary>
        /// Picks the price entry whose type description equals tipoTarifa. First throws
        /// InvalidOperationException when no entry matches and does not catch it; with several
        /// matches the first one is used.
        /// </summary>
        internal static MonetaryInfo TarifaAdulto(List<MonetaryInfo> valores, string tipoTarifa)
        {
            return valores.First(valor => valor.MonetaryInfoTypeDescription == tipoTarifa);
        }
        /// <summary>
        /// Loads the card interest rates for the payment's installment count and the integrator's
        /// operator id into e.juros. When _integrador is empty or there is no card payment, e.juros
        /// is left as a new, unloaded object.
        /// </summary>
        private static void BancoJuros(ref ParametrosIntegracaoWooba e)
        {
            e.juros = new cTaxasJurosOperCC();
            // The new cIntegrador is also stored in e.integrador, and it is disposed when this
            // using block ends.
            using (cIntegrador IntegracaoWooba = e.integrador = new cIntegrador())
            {
                if (e._integrador.Any() && e.pagamentosCartao != null)
                {
                    // Example: a payment in 3 installments with integrator Id 5 loads the rate row
                    // where idparcela = 3 and idoperadora = 5.
                    e.juros.addWhere("idparcela", e.pagamentosCartao.CreditCard.Installments);
                    e.juros.addWhere("idoperadora", e._integrador["Id"]);
                    e.juros.CarregarObj();
                    e.juros.fechaConexao();
                }
            }
        }
        /// <summary>
        /// Copies the air item's fields onto the item object, inserts it, writes its passengers,
        /// then clears the object so it can be reused for the next item.
        /// </summary>
        private static void Itens(cVendaItensEmissivo _item, VendaItensEmissivo _aereo, int _id, ref int _sequencia, bool TemSeatFee = false, ParametrosIntegracaoWooba e = null)
        {
            // Pre-increment: a counter at 0 gives this item sequence 1, and the caller sees 1
            // after the call.
            _sequencia = _sequencia + 1;
            _item.IDVENDA = _id;
            _item.IDSEQITENS = _sequencia;
            _item.DSLOCALIZADORHOTEL = _aereo.DSLOCALIZADORHOTEL;
            _item.DDATAEMISSAOITEM = _aereo.DDATAEMISSAOITEM;
            _item.DVENCIMENTOFORNECEDOR = _aereo.DVENCIMENTOFORNECEDOR;
            _item.IDSERVICO = _aereo.IDSERVICO;
            _item.IDFORNECEDOR = _aereo.IDFORNECEDOR;
            _item.IDPRESTADOR = _aereo.IDPRESTADOR;
            _item.DSNOMEPRESTADOR = _aereo.DSNOMEPRESTADOR;
            _item.DSDESTINOHOTEL = _aereo.DSDESTINOHOTEL;
            _item.DSCIDADEPRESTADOR = _aereo.DSCIDADEPRESTADOR;
            _item.DDATAIN = _aereo.DDATAIN;
            _item.DDATAOUT = _aereo.DDATAOUT;
            _item.DSTIPOAPARTAMENTO = _aereo.DSTIPOAPARTAMENTO;
            _item.DSDESCRICAO1 = _aereo.DSDESCRICAO1;
            _item.DSDESTINOS = _aereo.DSDESCRICAO1;
            _item.DSORIGEM = _aereo.DSORIGEM;
            _item.NNOITES = _aereo.NNOITES;
            _item.DSREGIME = _aereo.DSREGIME;
            _item.NADT = _aereo.NADT;
            _item.NCHD = _aereo.NCHD;
            _item.NPAX = _aereo.NPAX;
            _item.NQUANTIDADE = _aereo.NQUANTIDADE;
            _item.DSTAXABRL = _aereo.DSTAXABRL;
            _item.IDMOEDA = _aereo.IDMOEDA;
            _item.NADICLUCRO = _aereo.NADICLUCRO;
            _item.NADICLUCROMO = _aereo.NADICLUCROMO;
            _item.NPEROVER = _aereo.NPEROVER;
            _item.NCOMISSAOOVER = _aereo.NCOMISSAOOVER;
            _item.NCOMISSAOOVERMO = _aereo.NCOMISSAOOVERMO;
            _item.NCOMISSAONORMAL = _aereo.NCOMISSAONORMAL;
            _item.NCOMISSAONORMALMO = _aereo.NCOMISSAONORMALMO;
            _item.NCOMISSAOEMPRESA = _aereo.NCOMISSAOEMPRESA;
            _item.NCOMISSAOEMPRESAMO = _aereo.NCOMISSAOEMPRESAMO;
            _item.NPERCOMISSAO = _aereo.NPERCOMISSAO;
            _item.NTARIFA = _aereo.NTARIFA;
            _item.NTARIFAMO = _aereo.NTARIFAMO;
            _item.NTARIFANET = _aereo.NTARIFANET;
            _item.NTARIFANETMO = _aereo.NTARIFANETMO;
            _item.NTAXAEMBARQUE = _aereo.NTAXAEMBARQUE;
            _item.NTAXAEMBARQUEMO = _aereo.NTAXAEMBARQUEMO;
            _item.NOUTRASTAXASMO = _aereo.NOUTRASTAXASMO;
            _item.NOUTRASTAXAS = _aereo.NOUTRASTAXAS;
            _item.NBASECOMISSAO = _aereo.NBASECOMISSAO;
            _item.NBASECOMISSAOMO = _aereo.NBASECOMISSAOMO;
            _item.NBASEREPASSE = _aereo.NBASEREPASSE;
            _item.NBASEREPASSEMO = _aereo.NBASEREPASSEMO;
            _item.NPERCOMISSAOREPASSE = _aereo.NPERCOMISSAOREPASSE;
            _item.NTOTALNET = _aereo.NTOTALNET;
            _item.NTOTALNETMO = _aereo.NTOTALNETMO;
            _item.NCOMISSAOREPASSE = _aereo.NCOMISSAOREPASSE;
            _item.NCOMISSAOREPASSEMO = _aereo.NCOMISSAOREPASSEMO;
            _item.NCOMISSAONORMALREPASSE = _aereo.NCOMISSAONORMALREPASSE;
            _item.NCOMISSAONORMALREPASSEMO = _aereo.NCOMISSAONORMALREPASSEMO;
            _item.NCOMISSAOREMARCREPASSE = _aereo.NCOMISSAOREMARCREPASSE;
            _item.NCOMISSAOREMARCREPASSEMO = _aereo.NCOMISSAOREMARCREPASSEMO;
            _item.NCOMISSAOOVERREPASSE = _aereo.NCOMISSAOOVERREPASSE;
            _item.NCOMISSAOOVERREPASSEMO = _aereo.NCOMISSAOOVERREPASSEMO;
            _item.NPEROVERREPASSE = _aereo.NPEROVERREPASSE;
            _item.NADICBONUSMO = _aereo.NADICBONUSMO;
            _item.NADICBONUS = _aereo.NADICBONUS;
            _item.NRAV = _aereo.NRAV;
            _item.NRAVMO = _aereo.NRAVMO;
            _item.NLUCROVENDA = _aereo.NLUCROVENDA;
            _item.NLUCROVENDAMO = _aereo.NLUCROVENDAMO;
            _item.NFORMAPAGAMENTO = _aereo.NFORMAPAGAMENTO;
            _item.NFORMALANCAMENTO = _aereo.NFORMALANCAMENTO;
            _item.NTOTALITEM = _aereo.NTOTALITEM;
            _item.NTOTALITEMMO = _aereo.NTOTALITEMMO;
            _item.NCAMBIOCLIENTE = _aereo.NCAMBIOCLIENTE;
            _item.NCAMBIOFORNECEDOR = _aereo.NCAMBIOFORNECEDOR;
            _item.NPERIRRF = _aereo.NPERIRRF;
            _item.NPERPROMOTOR = _aereo.NPERPROMOTOR;
            _item.NCOMISSAOPROMOTORMO = _aereo.NCOMISSAOPROMOTORMO;
            _item.NCOMISSAOPROMOTOR = _aereo.NCOMISSAOPROMOTOR;
            _item.NVALORIRRF = _aereo.NVALORIRRF;
            _item.NVALORIRRFMO = _aereo.NVALORIRRFMO;
            _item.NVALORDESCONTOMO = _aereo.NVALORDESCONTOMO;
            _item.NVALORDESCONTO = _aereo.NVALORDESCONTO;
            _item.NPERDESCONTO = _aereo.NPERDESCONTO;
            _item.NADICEXTRASMO = _aereo.NADICEXTRASMO;
            _item.NADICEXTRAS = _aereo.NADICEXTRAS;
            _item.NADICEXTRASLUCROMO = _aereo.NADICEXTRASLUCROMO;
            _item.NADICEXTRASLUCRO = _aereo.NADICEXTRASLUCRO;
            _item.NTOTALITEM = _aereo.NTOTALITEM;
            _item.NPAGODIRETOMO = _aereo.NPAGODIRETOMO;
            _item.NPAGODIRETO = _aereo.NPAGODIRETO;
            _item.NTOTALITEMMO = _aereo.NTOTALITEMMO;
            _item.NPAGOOUTROSMO = _aereo.NPAGOOUTROSMO;
            _item.NPAGOOUTROS = _aereo.NPAGOOUTROS;
            _item.NETCLIENTEMO = _aereo.NETCLIENTEMO;
            _item.NETCLIENTE = _aereo.NETCLIENTE;
            _item.IDMOEDACOB = _aereo.IDMOEDACOB;
            _item.NTARIFACOB = _aereo.NTARIFACOB;
            _item.NTARIFANETCOB = _aereo.NTARIFANETCOB;
            _item.NTAXADU = _aereo.NTAXADU;
            _item.NTAXADUMO = _aereo.NTAXADUMO;
            _item.NTAXADUCOB = _aereo.NTAXADUCOB;
            _item.NTAXAEMBARQUECOB = _aereo.NTAXAEMBARQUECOB;
            _item.NSEGUROSCOB = _aereo.NSEGUROSCOB;
            _item.NOUTRASTAXASCOB = _aereo.NOUTRASTAXASCOB;
            _item.NCOMISSAOOVERCOB = _aereo.NCOMISSAOOVERCOB;
            _item.NCOMISSAONORMALCOB = _aereo.NCOMISSAONORMALCOB;
            _item.NTAXACCCFCOB = _aereo.NTAXACCCFCOB;
            _item.NCOMISSAOEMPRESA = _aereo.NCOMISSAOEMPRESA;
            _item.NTOTALNETCOB = _aereo.NTOTALNETCOB;
            _item.NTAXAPROVISAO = _aereo.NTAXAPROVISAO;
            _item.NTAXAPROVISAOMO = _aereo.NTAXAPROVISAOMO;
            _item.NIMPORTADORVENDA = _aereo.NIMPORTADORVENDA;
            _item.WOOBAID = _aereo.WOOBAID;
            // The insert must happen before Paxs, because the passengers use the key (chave) this
            // insert gives the item.
            _item.InsertObj(1, true);

            // Paxs reads the item from e, not from _item, so e must be passed and must carry the
            // same item.
            Paxs(_item, _aereo.PAX, _aereo.SEATFEE, TemSeatFee, e);
            // Cleared only after the passengers are written, because Paxs still reads the item's
            // id, key and sequence.
            _item.AllClean();
        }
        /// <summary>
        /// Writes one flight row per flight, keyed by sale id and item sequence, in the transaction
        /// of e.vendas. An empty list writes nothing.
        /// </summary>
        private static void VoosItens(VendaItensEmissivo _aereo, int _id, int _sequencia, List<Flight> Voos, ParametrosIntegracaoWooba e = null)
        {
            foreach (Flight voo in Voos)
            {
                // A fresh row object for each flight, so no fields carry over from the previous
                // flight.
                cDadosVoo _voos = new cDadosVoo(e.vendas.trasacao);
                _voos.addCampo("idVenda", _id, true);
                _voos.addCampo("idSeqItens", _sequencia, true);
                // The flight label is the marketing airline code, a space, then the flight number,
                // e.g. "XX" and "123" give "XX 123".
                _voos.addCampo("dsVoo", voo.MarketingAirline.Code + " " + voo.FlightNumber, true);
                _voos.addCampo("dData", voo.DepartureDate, true);
                _voos.addCampo("dsOrigem", voo.DepartureAirportCode, true);
                _voos.addCampo("dsHorario", voo.DepartureTime, true);
                _voos.addCampo("dDataChegada", voo.ArrivalDate, true);
                _voos.addCampo("dsDestino", voo.ArrivalAirportCode, true);
                _voos.addCampo("dsHorarioChegada", voo.ArrivalTime, true);
                _voos.Insert(1);
            }
        }
        /// <summary>
        /// Writes each passenger of the item with one reused row object, which is cleared after
        /// every insert. Each passenger is linked to the item by the id, key and sequence taken
        /// from e.item.
        /// </summary>
        private static void Paxs(cVendaItensEmissivo _item, List<VendaPax> paxs, decimal seatfee, bool TemSeatFee, ParametrosIntegracaoWooba e = null)
        {
            // Uses the item's transaction, so the passengers are committed or rolled back together
            // with their item.
            cVendaPax _pas = new cVendaPax(_item.trasacao);
            string Bilhetes = "";
            foreach (VendaPax _pax in paxs)
            {
                // seat fee
                if (TemSeatFee && EMDS.Any())
                {
                    // For a seat-fee item, the ticket is the EMD issued to the passenger with the
                    // same first name and surname. With no match, FirstOrDefault gives null and
                    // the passenger is saved without a ticket.
                    Bilhetes = EMDS.Where(x => x.Passenger.Person.FirstName == _pax.dsNome && x.Passenger.Person.Surname == _pax.dsSobrenome).Select(y => (string)y.Ticket).FirstOrDefault();
                }
                else
                {
                    // Otherwise the passenger's own initial ticket is used. Bilhetes is set on
                    // each pass, so no passenger inherits the previous one's value.
                    Bilhetes = _pax.dsBilheteLocInicial; // bilhete
                }

                _pas.idVenda = e.item.IDVENDA;
                _pas.IDITEM = e.item.chave;
                _pas.idSeqItens = e.item.IDSEQITENS;
                _pas.idSeqPax = _pax.idSeqPax;
                _pas.dsNome = _pax.dsNome;
                _pas.dsSobrenome = _pax.dsSobrenome;
                _pas.idFatAgrupada = _pax.idFatAgrupada;
                _pas.IdFatAgrupadaComissao = _pax.IdFatAgrupadaComissao;
                _pas.dsLocalizador = _pax.dsLocalizador;
                _pas.idCentroCustoPessoa = _pax.idCentroCustoPessoa;
                // The same ticket is stored as both the initial and the final ticket.
                _pas.dsBilheteLocInicial = Bilhetes;
                _pas.dsBilheteLocFinal = Bilhetes;
                _pas.dsTipoPassagem = _pax.dsTipoPassagem;
                _pas.InsertObj(1, true);

                // Clearing after each insert makes the next passenger start from empty fields.
                _pas.AllClean();
            }
        }
    }
}
