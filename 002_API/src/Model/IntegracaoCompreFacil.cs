/*
 * Imports one reservation from the CompreFacil portal as a sale, and also checks whether a locator
 * code already belongs to a sale. The import fetches the reservation and checks its agency and
 * that it holds at least one product. It then reads the integration parameters and builds the sale
 * header and its payments. Next it adds hotel, air, service, house, package, offline, insurance,
 * car, circuit and Beto Carrero items, numbering them through one shared counter. The sale is
 * saved in one of two ways, chosen by the receptive flag. Per-import state lives in static fields
 * of this partial class, so the import runs under one class-wide lock and resets those fields
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;

namespace API.Model
{
    public static partial class IntegracaoCompreFacil
    {
        public static HttpStatusCode StatusCode { get; set; }
        public static string Menssagem { get; set; }
        public static int Venda { get; set; }
        private static List<string> BilheteAereo;
        private static Juros JurosTaxas;
        private static int idEmissorItem;
        private static int idCategoriaComissao;
        /// <summary>
        /// Default services keyed by name, each holding a field-to-value map; filled during
        /// parameter loading with BuscarServicoPadrao(false).
        /// </summary>
        private static Dictionary<string, Dictionary<string, object>> ServicosPadroes { get; set; }
        /// <summary>
        /// One static instance for the whole class, so every import in the process waits on the
        /// same lock.
        /// </summary>
        private static readonly object lockImportacao = new object();

        /// <summary>
        /// Checks that a locator has not already been imported into any sale; finding it is an
        /// error that names the sale holding it.
        /// </summary>
        public static void ValidarLocalizador(string localizador)
        {
            Seguranca.cVendaItensEmissivo app = new Seguranca.cVendaItensEmissivo();
            try
            {
                var lecVendaItensEmissivo = app.ValidarLocazador(localizador);
                // The first matching row's IDVENDA goes into the message; when several sales
                // match, only the first is shown.
                if (lecVendaItensEmissivo.Any())
                    throw new Exception("#Localizador <b>" + localizador + "</b> não importado </p> O localizador foi importado na venda <b>" + lecVendaItensEmissivo[0]["IDVENDA"] + "</b>");
            }

            catch (Exception E)
            {
                // Any failure lands here, including one from the lookup itself, and is reported as
                // BadRequest with a leading "#".
                Utils.OnException("#" + E.Message, HttpStatusCode.BadRequest);
            }
        }
        /// <summary>
        /// Runs one full import: fetch, validate, read parameters, build the sale, load items in a
        /// fixed order, then save; vendas is cleared first and filled by the save step.
        /// </summary>
        public static void ImportarCompreFacil(int localizador, Token token, ParametrosManuais param, ref string vendas)
        {
            // Imports share the static fields of this class, so only one runs at a time.
            lock (lockImportacao)
            {
            #region [ Baixar Reserva ]
            #region [ Comum ]
            // These shared fields may still hold values from the previous import, so they are
            // reset before anything reads them.
            vendas = "";
            telefonePax = "";
            TaxaAdicionada = false;
            valorTaxaUasa = false;

            // idV is passed by reference to the fetch; nothing later in this method reads it.
            int idV = 0;
            // Item numbering starts at 1 for a new sale; it is raised below when items go into an
            // existing sale.
            int iItemEmissivo = 1;
            ReservaCompreFacil reserva = new ReservaCompreFacil();
            reserva = BuscarReservaCompraFacil(localizador, token, ref idV, param);
            // Agency and product checks run before any parameters are read or any sale is built.
            ValidarItensDaReserva(reserva);
            var importaPorOperadora = VerificarImportacaoPorOperadora(param);
            // A reservation with no payment entries is reported as PaymentRequired, since payments
            // and the repasse due date are built from them.
            if (reserva.Pagamentos.Count == 0)
                Utils.OnException(reserva, string.Format("#Portal não está retornando o tipos de pagamento. Reserva{0}", reserva.Id), HttpStatusCode.PaymentRequired);

            #endregion

            #region [ Regras Importação ]
            // Loads the integration parameters into shared fields, one parameter at a time on a
            // single cParametros object.
            void PegarParametrosIntegração()
            {
                using (Seguranca.cParametros RParam = new Seguranca.cParametros())
                {
                    #region[Parametros MMC]
                    RParam.addWhere("nmparametro", "tipovalores");
                    RParam.CarregarObj();
                    // An empty tipovalores turns currency conversion on and leaves tipoValor as
                    // ""; any value turns it off and is kept as the value type.
                    converterMoeda = string.IsNullOrEmpty(RParam.vlparametro) == true ? true : false;//Variavel que converte dolar
                    tipoValor = string.IsNullOrEmpty(RParam.vlparametro) == true ? "" : RParam.vlparametro; 
                    // AllClean clears the filter so the next addWhere does not stack on this one.
                    RParam.AllClean();

                    RParam.addWhere("nmparametro", "Servidor");
                    RParam.CarregarObj();
                    Servidor = RParam.vlparametro;
                    RParam.AllClean();

                    RParam.addWhere("nmparametro", "FornecedorAereoCiaValidadora");
                    RParam.Carregar();
                    // An empty value gives false; any other value goes through Convert.ToBoolean,
                    // which throws on text other than true or false.
                    FornecedorAereoCiaValidadora = string.IsNullOrEmpty(RParam.getValorAsString("vlparametro")) == true ? false : Convert.ToBoolean(RParam.getValorAsString("vlparametro"));
                    RParam.AllClean();

                    RParam.addWhere("nmparametro", "ConsolidadoraAereo");
                    RParam.Carregar();
                    ConsolidadoraAereo = string.IsNullOrEmpty(RParam.getValorAsString("vlparametro")) == true ? "" : RParam.getValorAsString("vlparametro");
                    RParam.AllClean();

                    RParam.addWhere("nmparametro", "MarkupTermometro");
                    RParam.Carregar();
                    // An empty value gives false; otherwise the result is whatever getValorAsBool
                    // returns.
                    MarkupTermometro = string.IsNullOrEmpty(RParam.getValorAsString("vlparametro")) == true ? false : RParam.getValorAsBool("vlparametro") == true ? RParam.getValorAsBool("vlparametro") : false;
                    RParam.AllClean();

                    RParam.addWhere("nmparametro", "MarkupTaxaEmbarque");
                    RParam.Carregar();
                    MarkupTaxaEmbarque = string.IsNullOrEmpty(RParam.getValorAsString("vlparametro")) == true ? false : RParam.getValorAsBool("vlparametro") == true ? RParam.getValorAsBool("vlparametro") : false;
                    RParam.AllClean();

                    RParam.addWhere("nmparametro", "agenciaBloqueada");
                    RParam.Carregar();
                    AgenciasBloqueadas = string.IsNullOrEmpty(RParam.getValorAsString("vlparametro")) == false ? RParam.getValorAsString("vlparametro") : "";

                    // The default-service lookup runs on the same transaction as the parameter
                    // reads.
                    ServicosPadroes = new Seguranca.cIntegrador(RParam.trasacao).BuscarServicoPadrao(false);
                }
                #endregion
            }

            #endregion

            #endregion
            #region [ Criar Venda ]
            #region [ Verifica parametro do usuario MMC e Pegar os parmetros do sistema ]
            // Parameters must load before the MMC check below, because that check reads Servidor.
            PegarParametrosIntegração();

            nomePaxPrincipal = "";
            temPaxPrincipal = false;
            isComboReceptivo = false;
            idComboReceptivo = 0;
            #region [ SE FOR MMC PEGA O NOME DO PAXPRINCIPAL E BUSCA NO PAINEL SE EXISTE ]
            if (Servidor == "MMC")
            {
                // Each pass overwrites the name, so with several payments the payer of the last
                // one becomes the main passenger.
                foreach (var pax in reserva.Pagamentos)
                {
                    nomePaxPrincipal = pax.PaxPagante.Nome.ToUpper() + " " + pax.PaxPagante.Sobrenome.ToUpper();
                }

                // A caller-supplied sale id means items are appended to that sale.
                if (param.Venda != 0)
                    temPaxPrincipal = true;

                if (param.Venda == 0)
                {
                    Seguranca.cVendasMes buscaVenda = new Seguranca.cVendasMes();
                    // With no sale given, an existing sale is searched by the main passenger's
                    // uppercase full name.
                    var lstPaxMESVenda = buscaVenda.buscaVendaPorNomePaxMMCPortal(nomePaxPrincipal);
                    if (lstPaxMESVenda.Count > 0)
                    {
                        // When several sales match the name, the first one returned is used.
                        param.Venda = lstPaxMESVenda[0]["idVenda"];
                        temPaxPrincipal = true;
                    }
                    buscaVenda.fechaTransacao();
                }
            }
            #endregion
            #region[Trata ItemEmisso]
            if (param.Venda > 0)
            {
                Seguranca.cVendaItensEmissivo VenItemEmi = new Seguranca.cVendaItensEmissivo();
                try
                {
                    // Items continue after the sale's current sequence; if the sale already holds
                    // items up to 3, new ones start at 4.
                    iItemEmissivo = VenItemEmi.BuscarSequenciaDeItens(param.Venda) + 1;
                }
                catch (Exception)
                {
                    // On failure the connection is closed and numbering stays at 1.
                    VenItemEmi.fechaConexao();
                }
            }
            #endregion

            CalcularDescontoPromocional(reserva);
            // These totals are passed by reference through the header, payment and item builders,
            // and each builder adds its share.
            decimal valorTotalVenda = 0.00M;
            decimal valorFaturado = 0.00M;
            Dictionary<string, object> dicDadosAreoUltimaTrecho = new Dictionary<string, object>();
            decimal vlrTotalPagFat = 0.00M;
            BuscarPercentualComissaoPromotor(reserva);

            var venda = GerarVendaEmissivo(reserva, param, ref valorTotalVenda, importaPorOperadora, ref dicDadosAreoUltimaTrecho, ref valorFaturado);
            var pagamentos = GerarPagamento(reserva, venda, ref vlrTotalPagFat, param, importaPorOperadora);
            // The total paid in store credit comes from the payment builder, so payments must be
            // built before this line.
            venda.nPagoCreditoLoja = vlrTotalPagFat;
            // The repasse due date depends on the company, the reservation payment date, the
            // single due date and the store-credit amount.
            venda.dVencimentoRepasse = Seguranca.cVendasEmissivo.calculaVencimentoRepasse(venda.idEmpresa, Convert.ToDateTime(reserva.DataPagamento), venda.dVencimentoUnico,vlrTotalPagFat);

            List<VendaPax> notUsed = new List<VendaPax>();
            List<VendaPax> veAereo = new List<VendaPax>();
            List<VendaPax> servicos = new List<VendaPax>();
            CarregarDadosPacoteReservaHotelSevicos(reserva);
            // Every loader receives iItemEmissivo by reference, so the call order decides which
            // items get the lower numbers.
            var veHotel = CarregarDadosHoteis(reserva, venda, ref iItemEmissivo, ref notUsed, ref valorTotalVenda, importaPorOperadora, dicDadosAreoUltimaTrecho, ref valorFaturado);
            var veAereos = CarregarDadosAereos(reserva, venda, ref iItemEmissivo, ref veAereo, ref valorTotalVenda, importaPorOperadora, ref valorFaturado);
            var veServicos = CarregarDadosServicos(reserva, venda, ref iItemEmissivo, ref servicos, ref valorTotalVenda, importaPorOperadora, dicDadosAreoUltimaTrecho, ref valorFaturado, param);
            // House items go into the same service list as ordinary services.
            veServicos.AddRange(CarregarDadosCasas(reserva, venda, ref iItemEmissivo, ref servicos, ref valorTotalVenda, importaPorOperadora, dicDadosAreoUltimaTrecho, ref valorFaturado, param));

            // Package air and offline items are added after the main lists exist, because they
            // append to the hotel, air and service lists.
            CarregarDadosPacotesRervaAereo(reserva, venda, ref veAereos, ref veAereo, ref iItemEmissivo, importaPorOperadora, ref valorTotalVenda);
            CarregarDadosOffline(reserva, venda, ref veAereos, ref veHotel, ref veServicos, ref iItemEmissivo, importaPorOperadora, ref valorTotalVenda, dicDadosAreoUltimaTrecho, ref notUsed, ref servicos, ref veAereo, ref valorFaturado);
            CarregarDadosSeguros(reserva, venda, ref veServicos, ref iItemEmissivo, ref servicos, importaPorOperadora, ref valorTotalVenda, dicDadosAreoUltimaTrecho, ref valorFaturado);
            CarregarDadosCarros(reserva, venda, ref veServicos, ref iItemEmissivo, ref servicos, importaPorOperadora, ref valorTotalVenda, dicDadosAreoUltimaTrecho, ref valorFaturado);
            CarregarDadosCircuito(reserva, venda, ref veServicos, ref iItemEmissivo, ref servicos, importaPorOperadora, ref valorTotalVenda, dicDadosAreoUltimaTrecho, ref valorFaturado);
            // Beto Carrero tickets are loaded only when the reservation has at least one.
            if (reserva.BetoCarreroIngressos.Count() > 0)
                CarregarDadosBetoCarrero(reserva, venda, ref veServicos, ref iItemEmissivo, ref servicos, importaPorOperadora, ref valorTotalVenda, dicDadosAreoUltimaTrecho, ref valorFaturado);

            // flreceptivo, read after all the loaders, picks the receptive save path when it is
            // non-zero.
            if (flreceptivo == 0)
                salvarVenda(reserva, venda, pagamentos, veHotel, notUsed, veAereos, veAereo, veServicos, servicos, param, ref vendas, importaPorOperadora);
            else
                salvarVendaReceptivo(reserva, venda, pagamentos, veHotel, notUsed, veAereos, veAereo, veServicos, servicos, param, ref vendas, importaPorOperadora);
            #endregion
            #endregion
            }
        }

        /// <summary>
        /// Makes sure the reservation's agency maps to a registered person and that the reservation
        /// has at least one product.
        /// </summary>
        private static void ValidarItensDaReserva(ReservaCompreFacil reserva)
        {
            #region [ Verificar Agência ]
            using (Seguranca.cPessoas PES = new Seguranca.cPessoas())
            {
                // The agency code is turned into text before the empty check.
                if (string.IsNullOrEmpty(reserva.Agencia.CodigoERP.ToString()))
                    Utils.OnException(reserva, "#Agência: " + reserva.Agencia.NomeFantasia + " não tem o CodigoERP cadastrado.", HttpStatusCode.BadRequest);

                PES.addWhere("idpessoa", reserva.Agencia.CodigoERP);
                PES.Carregar();

                // If no person has the agency code as its id, the agency's CNPJ is used as a
                // fallback lookup.
                if (!PES.temregistro)
                {
                    if (string.IsNullOrEmpty(reserva.Agencia.CNPJ))
                        Utils.OnException(reserva, "#Agência: " + reserva.Agencia.NomeFantasia + " Não tem documento cadastrado", HttpStatusCode.BadRequest);

                    PES.AllClean();
                    // Special characters are stripped so a formatted CNPJ matches the stored
                    // digits.
                    PES.addWhere("dscnpjcpf", Seguranca.funcoes.RemoveCaracterEspeciais(reserva.Agencia.CNPJ, true, true, true));
                    PES.CarregarObj();
                    if (!PES.temregistro)
                        Utils.OnException(reserva, string.Format("#Agência: {0} está com o CodigoERP invalido: {1} E CNPJ {2} não foi cadastrado no Briverix.", reserva.Agencia.NomeFantasia, reserva.Agencia.CodigoERP, reserva.Agencia.CNPJ), HttpStatusCode.BadRequest);

                    // The reservation is changed in place, so every later step uses the id found
                    // through the CNPJ.
                    reserva.Agencia.CodigoERP = PES.idPessoa;
                }
            }
            #endregion

            #region [ Validar Reserva ]
            // A reservation counts as empty only when all ten product lists are empty; one product
            // of any kind is enough to continue.
            if (!reserva.Hoteis.Any() &&
               !reserva.Aereos.Any() &&
               !reserva.Servicos.Any() &&
               !reserva.PacoteReservas.Any() &&
               !reserva.OfflineProdutos.Any() &&
               !reserva.Seguros.Any() &&
               !reserva.Carros.Any() &&
               !reserva.Circuitos.Any() &&
               !reserva.BetoCarreroIngressos.Any() &&
               !reserva.Casas.Any())
                  Utils.OnException(reserva, "#Não é possível importar reserva sem serviços.", HttpStatusCode.BadRequest);

            #endregion
        }

        /// <summary>
        /// Returns the accounting flag that decides whether the reservation is imported per
        /// operator.
        /// </summary>
        private static int VerificarImportacaoPorOperadora(ParametrosManuais param)
        {
            int parametroUnidade = 0;
            Seguranca.cParametrosContabeis paramContabil = new Seguranca.cParametrosContabeis();
            paramContabil.addWhere("idunidade", param.Unidade);
            paramContabil.CarregarObj();
            // The connection is closed right after loading, before the flag is read from the
            // loaded object.
            paramContabil.fechaConexao();

            //1- PARA IMPORTAR A RESERVA POR OPERADORA, 0- NAO IMPORTA  
            if (param.Unidade != 0)
                parametroUnidade = paramContabil.nImportaNetCF;
            else
                parametroUnidade = 1;

            // With no unit given the result is 1; otherwise it is the unit's nImportaNetCF value.
            return parametroUnidade;
        }
    }
}
