/*
 * Fetches reservations from the web service registered under "Afiliados" and turns each one not
 * yet imported into a sale with its products and payments. ConsultaOSAfiliadosII reads every page
 * into the caller's reservation list and returns the codes the database reports as not imported.
 * ImportarAfiliadosII takes those codes, matches each to its reservation by "AF" plus sr_id, and
 * saves it through SalvarReservaAfiliados. That method builds the sale header, product list and
 * payment list before handing them to salvarVendaII. StatusCode, Mensagem and Venda are static, so
 * every call and thread shares them, and Mensagem keeps whatever the last step wrote.
 * RegistrarPaxII writes one passenger row per registered passenger of a sale item inside a
 * transaction the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using RestSharp;
using Seguranca;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {
        /// <summary>
        /// Static and shared by all calls, so a status set by one import is still there for the
        /// next unless something resets it.
        /// </summary>
        public static HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        /// <summary>
        /// Several steps overwrite this text, and the catch in ConsultaOSAfiliadosII appends to it,
        /// so earlier text can carry into later errors.
        /// </summary>
        public static string Mensagem { get; set; } = "";
        public static int Venda { get; set; } = 0;

        #region Consulta Onasys
        /// <summary>
        /// Appends every fetched reservation to the caller's list rather than replacing it, so
        /// reservations already in the list count toward the empty check below. The result lists
        /// the "reserva" values that SelecionaReservasNaoImportadas returns. For automatic import
        /// that is the list of codes still to import. For manual import a first row with situacao
        /// "0" or "1" throws instead.
        /// </summary>
        public static List<string> ConsultaOSAfiliadosII(string TipoImportacao, ref List<ReservaAfiliados> reservas)
        {
            string reservasList = "";
            int UltimaPagina = 1;
            string urlUltimas = "";

            // The service URL comes from the cWS row whose dsws is "Afiliados". The using block
            // closes that lookup before any HTTP call.
            using (cWS cWS = new cWS())
            {
                cWS.addWhere("dsws", "Afiliados");
                cWS.CarregarObj();
                urlUltimas = cWS.dsurl;
            }

            ListaAfiliados listareservas = new ListaAfiliados();

            // UltimaPagina starts at 1 and each response replaces it with its last_page, so the
            // first request also finds the page count. With last_page 3, pages 1, 2 and 3 are
            // read. A last_page of 0 stops after page 1.
            for (int i = 1; i <= UltimaPagina; i++)
            {
                var response = Rest.GetRequestAfiliados($"{urlUltimas}?page={i}");
                // Any failed page aborts the whole query. Pages read before it stay in the
                // caller's list because that list is passed by ref.
                if (!response.IsSuccessful)
                {
                    throw new Exception($"#Erro: não foi importada por problemas no Sistema Afiliados., código: {response.StatusCode}");
                }
                listareservas = JsonConvert.DeserializeObject<ListaAfiliados>(response.Content);
                UltimaPagina = listareservas.last_page;
                if (listareservas.data.Any())
                {
                    reservas.AddRange(listareservas.data);
                }
            }
            // An empty result after all pages counts as a failure of the source, not as "nothing
            // to import".
            if (reservas.Count == 0)
            {
                throw new Exception($"#Reserva não foi importada por problemas no Afiliados. código: {HttpStatusCode.BadRequest}");
            }

            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();

            reservasList = "";
            DateTime.Today.ToString("yyyy-MM-dd");

            // TipoImportacao must match these exact strings. Any other value goes down the
            // single-reservation branch and never throws the "already imported" error further
            // down.
            if (TipoImportacao == "Importação Automática")
            {
                foreach (ReservaAfiliados reserva in reservas)
                {
                    // Each reservation adds one insert of its code into the temp table, all in one
                    // batch. For example, sr_id 120 and 121 give two statements for 'AF120' and
                    // 'AF121'.
                    reservasList += $"insert into #temp_reservas (reserva) values ('AF{reserva.sr_id}'); ";
                }
            }
            else
            {
                // Manual import checks only the first reservation, and passes its bare id without
                // the "AF" prefix.
                reservasList = reservas[0].sr_id.ToString();
            }
            cVendaItensReceptivo test = new cVendaItensReceptivo();

            List<Dictionary<string, string>> dictionaries = new List<Dictionary<string, string>>();
            List<string> listaIntegrador = new List<string>();

            try
            {
                if (reservasList.Length > 0)
                {
                    // The query text and TipoImportacao both go to SelecionaReservasNaoImportadas,
                    // which returns rows keyed by column name.
                    dictionaries = test.SelecionaReservasNaoImportadas(reservasList, TipoImportacao);

                    foreach (var dictionary in dictionaries)
                    {
                        // Every returned row must have a "reserva" key. A missing key throws
                        // inside this try and takes the e-mail path below.
                        listaIntegrador.Add(dictionary["reserva"]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here sends an error e-mail with the query text and the exception
                // before it is rethrown with Mensagem.
                Email email = new Email();
                email.EnviarAvisoDeErro("", $"Erro ao tentar inserir -  Reserva:   {reservasList} - {ex.Message} - {ex.InnerException}");
                Mensagem += $"#{ex.Message} - {HttpStatusCode.BadRequest}";
                throw new Exception(Mensagem);
            }

            // An automatic run that finds nothing sets an informational message and returns an
            // empty list instead of throwing.
            if (dictionaries.Count == 0 && TipoImportacao == "Importação Automática")
            {
                Mensagem = $"#Não tem reservas para importar {HttpStatusCode.OK}";
            }
            else
            {
                if (dictionaries.Count > 0)
                {
                    // Only the first row's situacao is looked at. In manual mode "0" or "1"
                    // reports the sale it was imported into and stops the import.
                    if (dictionaries[0]["situacao"] == "0" || dictionaries[0]["situacao"] == "1")
                    {
                        if (TipoImportacao == "Importação Manual")
                        {
                            Mensagem = $"#Reserva Importada para venda {dictionaries[0]["venda"]} - {HttpStatusCode.BadRequest}";
                            throw new Exception(Mensagem);
                        }
                    }
                }
            }
            return listaIntegrador;
        }
        #endregion
        #region Validção e importação
        /// <summary>
        /// Loads the commission categories once, then saves reservations one at a time and collects
        /// the sale numbers they produce in ListaVendas. A failure on one reservation is logged and
        /// the loop moves on to the next, so one bad reservation does not stop the rest.
        /// </summary>
        public static void ImportarAfiliadosII(List<string> localizadores, ref List<ReservaAfiliados> reservas, ref List<int> ListaVendas)
        {

            // Not wrapped in using: the connection is closed right after loading, or the
            // transaction is cancelled in the catch.
            cWS cWS = new cWS();

            try
            {
                cWS.addWhere("dsws", "Afiliados");
                cWS.CarregarObj();
                cWS.fechaConexao();

                // These class-level members keep the category ids from the "Afiliados" ws row for
                // the save steps that follow.
                ComissaoCategoriaExterna = cWS.idCategoriaComissaoExterno;
                ComissaoCategoria = cWS.idCategoriaComissao;
            }
            catch (Exception ex)
            {
                cWS.cancelaTransacao();
                Utils.GravarErro("Erro ao carregar tabela ws " + ex.Message);
                Utils.OnException("#Erro ao carregar tabela ws " + ex.Message, HttpStatusCode.BadRequest);
            }

            ReservaAfiliados reserva = new ReservaAfiliados();

            foreach (string localizador in localizadores)
            {
                VendaAfiliados vendaFinalizada = new VendaAfiliados();
                try
                {
                    // Matching uses the same "AF" plus sr_id form the query step inserted. If
                    // nothing matches, null is passed on, and the exception that follows is caught
                    // and logged below.
                    SalvarReservaAfiliados(reservas.FirstOrDefault(venda => $"AF{venda.sr_id}" == localizador), ref vendaFinalizada);
                    // OS stays 0 when SalvarReservaAfiliados returned early, so only saved sales
                    // are reported.
                    if (vendaFinalizada.OS > 0)
                        ListaVendas.Add(vendaFinalizada.OS);
                }
                catch (Exception ex)
                {
                    // Both log lines carry the code, so the failed reservation can be found from
                    // the log. The second line also adds the stack trace.
                    funcoes.GravarErro($"Afiliados Erro Salavar Venda Dados: Integraor: {localizador} {ex.Message} - {ex.InnerException}");
                    funcoes.GravarErro($"Erro Afiliados: Integrador:" + localizador + " " + ex.Message + " - " + ex.StackTrace);
                }
            }
        }
        #endregion
        #region SalvarReserva
        /// <summary>
        /// Requires approved payments and an integer vc_os. A vc_os above zero means the items are
        /// added to that existing sale, whose next item sequence is read first. Zero means a new
        /// sale starting at sequence 1. The discount is then calculated, the header, products and
        /// payments are built, and everything is saved together.
        /// </summary>
        public static void SalvarReservaAfiliados(ReservaAfiliados Reserva, ref VendaAfiliados venda)
        {

            int idItem = 0;
            int sereq = 1;
            venda = new VendaAfiliados();
            List<Produtos> produtos = new List<Produtos>();
            List<Pagamento> pagamentos = new List<Pagamento>();
            List<Usuario> listaUsuarios = new List<Usuario>();

            // With no products and no payments there is nothing to save: venda stays new with OS
            // 0, which the caller skips.
            if (Reserva.produtos.Count == 0 && Reserva.pagamentos_aprovados.Count == 0)
            {
                return;
            }
            // Products without payments are logged and raised with PaymentRequired.
            if (Reserva.pagamentos_aprovados.Count == 0)
            {
                funcoes.GravarErro($"#Afiliados não enviou os metodos de pagamento da reserva: AF{Reserva.sr_id}.");
                Utils.OnException($"#Afiliados não enviou os metodos de pagamento da reserva: AF{Reserva.sr_id}.", HttpStatusCode.PaymentRequired);
            }
            // Checked before cleanup, so vc_os must already parse as an int. " 42 " passes and
            // becomes "42" below, while "12-3" is rejected even though cleanup would give "123".
            VerificarSeStringEInteiro(Reserva, Reserva.vc_os);
            // Removes every run of characters that are not letters or digits.
            Reserva.vc_os = Regex.Replace(Reserva.vc_os, "[^0-9a-zA-Z]+", "");

            // Only a positive OS looks up an existing sale. Zero or less leaves sereq at 1 for a
            // new sale.
            if (int.TryParse(Reserva.vc_os, out int OS) && Convert.ToInt32(Reserva.vc_os) > 0)
            {
                cVendasMes cVendasMes = new cVendasMes();
                try
                {
                    cVendasMes.addWhere("idvenda", Convert.ToInt32(Reserva.vc_os));
                    cVendasMes.CarregarObj();
                    // A missing sale is logged and thrown. The catch below then sends the error
                    // and rethrows it with only its message.
                    if (!cVendasMes.temregistro)
                    {
                        funcoes.GravarErro($"Reserva não encontrada: Reserva: AF{Reserva.sr_id} . OS:{Reserva.vc_os}");
                        throw new Exception($"Reserva não encontrada: Reserva: AF{Reserva.sr_id} . OS:{Reserva.vc_os}");
                    }
                    cVendasMes.fechaConexao();
                }
                catch (Exception ex)
                {
                    cVendasMes.cancelaTransacao();
                    EnviarErro(venda, ex);
                    throw new Exception(ex.Message);
                }

                cVendaItensEmissivo test = new cVendaItensEmissivo();

                try
                {
                    // New items continue after the sale's existing ones: if BuscarSequenciaDeItens
                    // returns 3, the first new item uses 4.
                    sereq = test.BuscarSequenciaDeItens(Convert.ToInt32(Reserva.vc_os)) + 1;
                }
                catch (Exception ex)
                {
                    test.cancelaTransacao();
                    throw new Exception(ex.Message);
                }
            }

            // Runs on the reservation's own product and payment lists before they are converted,
            // so anything it changes there feeds into the lists built below.
            CalcularDescontoPromocional(Reserva, Reserva.produtos, Reserva.pagamentos_aprovados);
            venda = GerarVendaReceptivo(Reserva);


            if (Reserva.produtos.Count > 0)
            {
                produtos = GerarListaProdutos(Reserva.produtos);
            }

            if (Reserva.pagamentos_aprovados.Count > 0)
            {
                // The parsed OS tells GerarListaPagamentos whether to read the client and invoiced
                // total from an existing sale.
                pagamentos = GerarListaPagamentos(venda, Reserva.pagamentos_aprovados, Convert.ToInt32(Reserva.vc_os));
            }

            // sereq and idItem go by ref, so salvarVendaII can move the sequence and report the
            // sale it used.
            salvarVendaII(venda, pagamentos, produtos, ref sereq, ref idItem);
            // idItem comes back as the sale number used: the saved sale is handed on in venda.OS.
            venda.OS = idItem;
        }
        #endregion

        #region Gerar das Listas da reserva
        /// <summary>
        /// Copies the reservation's header fields into a new sale. It then resolves the tourism
        /// type, language and package to local ids through lookup tables. Any failure sends the
        /// error with the partly filled sale and rethrows only the message.
        /// </summary>
        private static VendaAfiliados GerarVendaReceptivo(ReservaAfiliados reserva)
        {
            VendaAfiliados venda = new VendaAfiliados();
            List<Afiliado> listaAfiliados = new List<Afiliado>();

            try
            {
                venda.idReserva = reserva.sr_id;
                venda.idAfiliado = reserva.it_afiliado;
                venda.idUsuario = reserva.usuario.vc_codigo_backoffice;
                venda.Status = reserva.it_status;
                venda.NomeTitular = reserva.vc_nome_titular;
                venda.DocTitular = reserva.vc_documento_titular;
                venda.TipoDocumento = reserva.vc_documento_titular;
                venda.Telefone = reserva.vc_telefone_titular;
                venda.Email = reserva.vc_email_titular;
                venda.Hotel = reserva.vc_local_da_hospedagem;
                venda.Consideracoes = reserva.tx_consideracoes;
                // The caller has already cleaned vc_os. This check makes the conversion below fail
                // with a clear message rather than a format error.
                VerificarSeStringEInteiro(reserva, reserva.vc_os);
                venda.OS = Convert.ToInt32(reserva.vc_os);
                venda.CreatedAt = reserva.updated_at;
                venda.UpdatedAt = reserva.updated_at;
                venda.dsIncluiu = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") ?? "";
                venda.idCliente = reserva.afiliado.vc_cod_back_office;

                using (Seguranca.cTipoTurismo cTipoTurismo = new Seguranca.cTipoTurismo())
                {
                    // A value with dashes carries its id in the third part when there are more
                    // than two parts, otherwise in the second. "A - B - 7" gives 7 and "City - 12"
                    // gives 12. A part that is not a number throws, and the catch turns it into a
                    // sent error.
                    if (reserva.tipo_de_turismo != null && reserva.tipo_de_turismo.Contains('-'))
                    {
                        string[] parts = reserva.tipo_de_turismo.Split('-');
                        int lastPart = 0;
                        if (parts.Count() > 2)
                        {
                            lastPart = Convert.ToInt32(parts[2].Replace("-", "").Trim());
                        }
                        else
                        {
                            lastPart = Convert.ToInt32(parts[1].Replace("-", "").Trim());
                        }
                        cTipoTurismo.addWhere("idTipoTurismo", lastPart);
                        cTipoTurismo.Carregar();
                        // idTipoTurismo is set only when the id exists in the table. Otherwise it
                        // keeps its default.
                        if (cTipoTurismo.temregistro)
                        {
                            venda.idTipoTurismo = cTipoTurismo.getValorAsInt("idTipoTurismo");
                        }
                    }
                    else
                    {
                        // Without a dash the value is looked up by name, with apostrophes removed
                        // first.
                        cTipoTurismo.addWhere("dsNome", reserva.tipo_de_turismo.Replace("'", ""));
                        cTipoTurismo.Carregar();
                        if (cTipoTurismo.temregistro)
                        {
                            venda.idTipoTurismo = cTipoTurismo.getValorAsInt("idTipoTurismo");
                        }
                    }
                }

                using (cIdiomas cIdiomas = new Seguranca.cIdiomas())
                {
                    cIdiomas.addWhere("dsNome", reserva.idioma);
                    cIdiomas.Carregar();
                    // Language 3 is the fallback when the name is not found.
                    venda.idIdioma = 3;
                    if (cIdiomas.temregistro)
                    {
                        venda.idIdioma = cIdiomas.getValorAsInt("idIdioma");
                    }
                }


                using (cPacotes cPacotes = new Seguranca.cPacotes())
                {
                    // Uses the same id-from-part rule as the tourism type. A value without a dash
                    // leaves idPacote unset.
                    if (reserva.pacote_grupo != null && reserva.pacote_grupo.Contains('-'))
                    {
                        string[] parts = reserva.pacote_grupo.Split('-');
                        int lastPart = 0;
                        if (parts.Count() > 2)
                        {
                            lastPart = Convert.ToInt32(parts[2].Replace("-", "").Trim());
                        }
                        else
                        {
                            lastPart = Convert.ToInt32(parts[1].Replace("-", "").Trim());
                        }
                        cPacotes.addWhere("IdPacote", lastPart);
                        cPacotes.Carregar();
                        if (cPacotes.temregistro)
                        {
                            venda.idPacote = cPacotes.getValorAsInt("IdPacote");
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                EnviarErro(venda, ex);
                throw new Exception(ex.Message);
            }


            return venda;
        }

        /// <summary>
        /// Only validates: throws a message naming the OS and the reservation when valor is not an
        /// int, and discards the parsed value.
        /// </summary>
        private static void VerificarSeStringEInteiro(ReservaAfiliados reserva, string valor)
        {
            if (!int.TryParse(valor, out int nValorConvertido))
            {
                throw new Exception($"Numero de OS: {reserva.vc_os} inválido! Verifique a Reserva AF{reserva.sr_id}");
            }
        }

        /// <summary>
        /// Builds one product per source product. Each carries passengers parsed from its itens
        /// JSON, service, combo and supplier ids, a description, and the integration locators
        /// joined together.
        /// </summary>
        private static List<Produtos> GerarListaProdutos(List<ProdutoAfiliados> produtoAfiliados)
        {
            List<Produtos> produtos = new List<Produtos>();
            // Declared outside the product loop, so a product with no pax items keeps the value
            // set by the previous product.
            string privativo = "";
            foreach (ProdutoAfiliados prodAfiliados in produtoAfiliados)
            {
                string nReservaGerada = "";
                List<infoFornecedor> fornecedors = new List<infoFornecedor>();
                List<InfoProduto> infoProdutos = new List<InfoProduto>();
                List<Pax> Paxs = new List<Pax>();
                List<PaxAfiliados> paxAfiliados = new List<PaxAfiliados>();
                Produtos produto = new Produtos();
                //Calcular o Valor e a quantidade de Pax
                if (prodAfiliados.itens.ToString() != "False")
                {
                    paxAfiliados = JsonConvert.DeserializeObject<List<PaxAfiliados>>(prodAfiliados.itens.ToString());
                }

                foreach (var item in paxAfiliados)
                {
                    Pax paxs = new Pax();
                    paxs.Tarifario = item.vc_tarifario;
                    paxs.Descritivo = item.vc_descritivo;
                    // A "PRV" item becomes one paying ADT row with the full tariff. A FREE row
                    // with zero tariff follows for the other people, so it_quantidade_pax 4 gives
                    // ADT plus FREE with QtdePax 3.
                    paxs.tpPax = item.vc_tipo == "PRV" ? "ADT" : item.vc_tipo;
                    paxs.QtdePax = item.it_quantidade;
                    paxs.Tarifa = item.vc_valor;
                    Paxs.Add(paxs);

                    if (item.vc_tipo == "PRV")
                    {
                        paxs = new Pax();
                        paxs.Descritivo = "PRIVATIVO " + item.vc_descritivo;
                        paxs.Tarifario = "PRIVATIVO " + item.vc_tarifario;
                        paxs.tpPax = "FREE";
                        paxs.QtdePax = item.it_quantidade_pax - 1;
                        paxs.Tarifa = 0;
                        Paxs.Add(paxs);
                    }
                    // Every item overwrites this, so only the last item decides the prefix: a PRV
                    // item followed by a regular one leaves it empty.
                    privativo = item.vc_tipo == "PRV" ? item.vc_descritivo : "";
                }

                InfoProduto infoProduto = new InfoProduto();
                // An empty back-office code becomes 0. Non-numeric text throws and ends the save
                // of this reservation.
                infoProduto.idServico = !string.IsNullOrEmpty(prodAfiliados.produto.vc_codigo_back_office) ? Convert.ToInt32(prodAfiliados.produto.vc_codigo_back_office) : 0;
                infoProduto.idCombo = !string.IsNullOrEmpty(prodAfiliados.produto.vc_codigo_back_office_combo) ? Convert.ToInt32(prodAfiliados.produto.vc_codigo_back_office_combo) : 0;
                infoProduto.idFornecedor = prodAfiliados.produto.it_fornecedor;
                infoProduto.NomeProduto = prodAfiliados.produto.vc_nome;
                infoFornecedor fornecedor = new infoFornecedor();
                fornecedor.CodBack = Convert.ToInt32(prodAfiliados.produto.fornecedor.vc_codigo_backoffice);
                fornecedors.Add(fornecedor);
                infoProduto.Fornecedor = fornecedors;
                infoProdutos.Add(infoProduto);

                produto.idProduto = prodAfiliados.sr_id;
                produto.Produto = prodAfiliados.it_produto;
                produto.Reserva = prodAfiliados.it_reserva;
                produto.DataAtividade = prodAfiliados.dt_atividade;
                produto.Status = prodAfiliados.it_status;
                produto.CodigoVoucher = prodAfiliados.vc_codigo_voucher;
                produto.CreatedAt = prodAfiliados.created_at;
                produto.UpdatedAt = prodAfiliados.updated_at;
                var observacao = !string.IsNullOrEmpty(prodAfiliados.tx_observacoes) ? prodAfiliados.tx_observacoes.ToUpper() : "";
                // The prefix and notes are always joined with " - ". With no private item and
                // notes "sem almoço" the result is " - SEM ALMOÇO".
                produto.Descricao = privativo + " - " + observacao;
                produto.idHotel = prodAfiliados.it_id_hotel;
                produto.Pax = Paxs;
                if (prodAfiliados.reserva_integracoes.Count > 0)
                {
                    foreach (Integraco integracao in prodAfiliados.reserva_integracoes)
                    {
                        // Locators are joined with a trailing separator, for example "L1;L2;".
                        nReservaGerada = nReservaGerada + integracao.vc_limber_localizador + ";";
                    }
                }
                produto.nReserva = nReservaGerada;

                produto.InfoProduto = infoProdutos;
                produtos.Add(produto);
            }

            return produtos;
        }

        /// <summary>
        /// First chooses the client: the existing sale's client when OS is positive, else the
        /// reservation's client if found, else a fallback from the integrator data. It then maps
        /// each payment by method: invoices, discounts, and everything else as card or pix with
        /// operator fees. Any failure cancels the transaction, sends the error and rethrows, so no
        /// partial list is returned.
        /// </summary>
        private static List<Pagamento> GerarListaPagamentos(VendaAfiliados Reserva, List<PagamentoAfiliados> pagamentoAfiliados, int OS)
        {
            List<Pagamento> pagamentos = new List<Pagamento>();
            Pagamento pagamento = new Pagamento();
            cVendasEmissivo cVendasEmissivo = new cVendasEmissivo();
            decimal ValorFatutador = 0.00m;
            // The person lookup runs on the same transaction as the sale lookup.
            cPessoas cPessoas = new cPessoas(cVendasEmissivo.trasacao);
            int ClienteOs = 0;
            Dictionary<string, string> dictionaries = new Dictionary<string, string>();
            decimal valor = 0.00m, valorfaturador = 0.00m;

            try
            {
                if (OS > 0)
                {
                    // For an existing sale the amount already invoiced is the starting point for
                    // new invoices.
                    ValorFatutador = cVendasEmissivo.BuscarValorFaturadoDaVenda(OS);
                    cVendasEmissivo.addWhere("idvenda", OS);
                    cVendasEmissivo.CarregarObj();
                    ClienteOs = cVendasEmissivo.idCliente;
                }
                else
                {
                    cPessoas.AllClean();
                    cPessoas.addWhere("idpessoa", Reserva.idCliente);
                    cPessoas.CarregarObj();
                    if (!cPessoas.temregistro)
                    {
                        // An unknown client falls back to the "onasys" value of the first
                        // "clientenaolocalizado" row, and Mensagem records the missing id.
                        ClienteOs = Convert.ToInt32(funcoes.BuscarDadosIntegrador("clientenaolocalizado", false)[0]["onasys"]);
                        Mensagem = $"Cliente Não Encontrado idCliente:{Reserva.idCliente}";
                    }
                    else { ClienteOs = Reserva.idCliente; }

                }

                foreach (var itens in pagamentoAfiliados)
                {
                    pagamento = new Pagamento();
                    // Dates that fail validation become 0001-01-01. The card branch later uses
                    // that value to skip the due date.
                    pagamento.UpdatedAt = funcoes.ValidarData(itens.updated_at) ? Convert.ToDateTime(itens.updated_at) : Convert.ToDateTime("0001-01-01");
                    pagamento.CreatedAt = funcoes.ValidarData(itens.created_at) ? Convert.ToDateTime(itens.created_at) : Convert.ToDateTime("0001-01-01");

                    if (itens.vc_metodo == "invoice")
                    {
                        // The invoice amount is a running total. For a new sale, invoices of 100
                        // and 50 carry Valor 100 then 150. For an existing sale with 200 invoiced,
                        // each invoice restarts from 200, so an invoice of 100 carries 300.
                        if (OS > 0) { valorfaturador = ValorFatutador; }
                        valor = Convert.ToDecimal(itens.de_valor);
                        valorfaturador += valor;
                        // Invoices are always put in payment group 4.
                        pagamento.idAgrupamentoPagamento = 4;
                        pagamento.idPagamento = itens.sr_id;
                        pagamento.Reserva = itens.it_reserva;
                        pagamento.Metodo = itens.vc_metodo;
                        pagamento.nValorCartao = Convert.ToDouble(Convert.ToDecimal(itens.de_valor));
                        pagamento.nValorCartaoMO = pagamento.nValorCartao;
                        pagamento.Bandeira = !string.IsNullOrEmpty(itens.vc_bandeira) ? itens.vc_bandeira.ToString() : "";
                        pagamento.Autorizacao = !string.IsNullOrEmpty(itens.vc_autorizacao) ? itens.vc_autorizacao.ToString() : "";
                        pagamento.Valor = valorfaturador;
                        pagamento.Parcelas = itens.it_parcelas;
                        pagamento.Status = itens.it_status;
                        pagamento.idCliente = ClienteOs;

                        // The due date is worked out from the payment's creation date and the
                        // chosen client, on the sale lookup's transaction.
                        System.DateTime dtVencimento = Seguranca.cVendasEmissivo.calculaDataVencimento(cVendasEmissivo.trasacao, 1, pagamento.CreatedAt, 0, ClienteOs);
                        pagamento.dtVencimento = dtVencimento;
                            pagamentos.Add(pagamento);
                    }
                    else if (itens.vc_metodo == "desconto")
                    {
                        // A discount resets the running invoice total to the sale's invoiced
                        // amount, which is 0 for a new sale. Later invoices then count from there.
                        valorfaturador = ValorFatutador;

                        pagamento.idPagamento = itens.sr_id;
                        pagamento.Reserva = itens.it_reserva;
                        pagamento.Metodo = itens.vc_metodo;
                        // The text "True" gives null and "False" or null gives an empty string.
                        // Any other text throws and fails the whole list.
                        pagamento.Bandeira = Convert.ToBoolean(itens.vc_bandeira) ? null : "";
                        pagamento.Autorizacao = Convert.ToBoolean(itens.vc_autorizacao) ? null : "";
                        pagamento.Valor = itens.de_valor;
                        pagamento.Parcelas = itens.it_parcelas;
                        pagamento.Status = itens.it_status;
                        pagamento.idCliente = ClienteOs;

                        pagamentos.Add(pagamento);
                    }
                    else
                    {
                        // The operator key is the method, or the card brand when the method is
                        // empty.
                        string operadora = !string.IsNullOrEmpty(itens.vc_metodo) ? itens.vc_metodo : itens.vc_bandeira;

                        dictionaries = funcoes.BuscarTipoPagamento(operadora);
                        // A manual card entry whose identifier mentions Cielo is mapped with the
                        // "cielo" entry instead.
                        if (itens.vc_metodo == "cartaomanual" && itens.vc_identificador.Contains("Cielo"))
                        {
                            dictionaries = funcoes.BuscarTipoPagamento("cielo");
                        }

                        // A payment with no mapping aborts the whole list, so the sale is not
                        // saved with some payments missing.
                        if (dictionaries.Count == 0)
                        {
                            throw new Exception($"Dados Pagamentos Nao encontrado: {operadora}, idPagamento: {itens.sr_id}");
                        }

                        Seguranca.cTaxasJurosOperCC cTaxasJurosOperCC = new Seguranca.cTaxasJurosOperCC();
                        cTaxasJurosOperCC.addWhere("idparcela", itens.it_parcelas);
                        cTaxasJurosOperCC.addWhere("idoperadora", dictionaries["onasys"]);
                        // The fee row is found by installment count and operator id.
                        cTaxasJurosOperCC.CarregarObj();
                        cTaxasJurosOperCC.fechaConexao();
                        decimal valorParceladoleve = 0;
                        decimal valorcartaoleve = Convert.ToDecimal(itens.de_valor);

                        if (cTaxasJurosOperCC.temregistro)
                        {
                            // The fee is a percentage of the gross amount: 300 at a rate of 2.5
                            // gives 7.5 and a net of 292.5. With no fee row the net equals the
                            // gross.
                            valorParceladoleve = valorcartaoleve * (cTaxasJurosOperCC.ntaxaoperacao / 100);
                        }

                        decimal valorLiquido = valorcartaoleve - valorParceladoleve;

                        // An empty group value in the mapping becomes group 0.
                        pagamento.idAgrupamentoPagamento = dictionaries["agrupamento"].Equals("") ? 0 : Convert.ToInt32(dictionaries["agrupamento"]);
                        pagamento.IdOperadora = Convert.ToInt32(dictionaries["onasys"]);
                        pagamento.nTaxaCC = Convert.ToDouble(cTaxasJurosOperCC.ntaxaoperacao);
                        pagamento.nTaxaAntecip = Convert.ToDouble(cTaxasJurosOperCC.ntaxaantecipacao);
                        pagamento.nValorCartao = Convert.ToDouble(Convert.ToDecimal(itens.de_valor));
                        pagamento.nValorCartaoMO = pagamento.nValorCartao;
                        // This class-level total grows with every card payment's gross amount and
                        // is not reset in this method.
                        pagamentoDiretoFornecedor += Convert.ToDecimal(pagamento.nValorCartao);
                        pagamento.nValorLiquido = Convert.ToDouble(valorLiquido);
                        pagamento.nValorLiquidoMO = pagamento.nValorLiquido;
                        pagamento.dsTipo = "C";
                        // The zero date text sets the emission date to now and the first due date
                        // to 0001-01-01.
                        pagamento.dDataEmissao = itens.created_at.Equals("0000-00-00 00:00:00") ? DateTime.Now : Convert.ToDateTime(itens.created_at);
                        pagamento.dPrimeiroVcto = itens.created_at.Equals("0000-00-00 00:00:00") ? Convert.ToDateTime("0001-01-01") : Convert.ToDateTime(itens.created_at);
                        pagamento.idMoeda = 1;
                        pagamento.nCambio = 0;
                        pagamento.tpConta = 1;
                        pagamento.localizador = itens.sr_id.ToString();
                        pagamento.idPagamento = itens.sr_id;
                        pagamento.Reserva = itens.it_reserva;
                        pagamento.Metodo = !string.IsNullOrEmpty(itens.vc_metodo) ? itens.vc_metodo : "";
                        pagamento.Bandeira = !string.IsNullOrEmpty(itens.vc_bandeira) ? itens.vc_bandeira : "";

                        // Rewrites the source item's method after Metodo was copied, so the
                        // payment keeps "pix-cielo" but takes its authorization from vc_nsu like
                        // pix.
                        if (!string.IsNullOrEmpty(itens.vc_metodo) && itens.vc_metodo.Contains("pix-cielo"))
                        {
                            itens.vc_metodo = "pix";
                        }
                        pagamento.Autorizacao = itens.vc_metodo == "pix" ? itens.vc_nsu : !string.IsNullOrEmpty(itens.vc_autorizacao) ? itens.vc_autorizacao : "";
                        pagamento.Valor = itens.de_valor;
                        pagamento.Parcelas = itens.it_parcelas;
                        pagamento.Status = itens.it_status;
                        pagamento.idCliente = ClienteOs;

                        // The default creation date is detected by its text form, and in that case
                        // no due date is computed.
                        if (pagamento.CreatedAt.ToString() != "01/01/0001 00:00:00")
                        {
                            DateTime dtVencimento = cVendasEmissivo.calculaDataVencimento(cVendasEmissivo.trasacao, 1, Convert.ToDateTime(pagamento.CreatedAt), 0, ClienteOs);
                            pagamento.dtVencimento = dtVencimento;
                        }
                        pagamentos.Add(pagamento);
                    }
                }
                // The connection is closed only after every payment is mapped.
                cVendasEmissivo.fechaConexao();
            }
            catch (Exception ex)
            {
                // On any failure the error is sent and rethrown, so the sale is not saved with
                // only part of its payments.
                cVendasEmissivo.cancelaTransacao();
                EnviarErro(Reserva, ex);
                throw new Exception(ex.Message);
            }

            return pagamentos;
        }
        #endregion


        #region registrar pax receptivo
        /// <summary>
        /// For each pax type key with a positive quantity, fetches up to that many registered
        /// passengers of the sale and type. It inserts one sale-passenger row for each one found,
        /// linked to the given item and sequence. All rows use the caller's transaction. Any
        /// failure is rethrown as one message naming the sale and item sequence, and rows already
        /// inserted stay in that transaction for the caller to commit or roll back.
        /// </summary>
        private static void RegistrarPaxII(SqlTransaction transacao, Dictionary<string, Paxs> itemPaxs, int venda, int item, int sequencia, string telefone)
        {
            Seguranca.cPaxReceptivo cPaxReceptivo = new Seguranca.cPaxReceptivo(transacao);
            Seguranca.cVendaPax cVendaPax = new Seguranca.cVendaPax(transacao);

            List<Dictionary<string, dynamic>> pax = new List<Dictionary<string, dynamic>>();
            int sequenciaPax = 0;
            try
            {
                foreach (var itemPax in itemPaxs.Keys)
                {
                    Paxs quantidade = itemPaxs[itemPax];

                    if (quantidade.quantidade > 0)
                    {

                        pax = cPaxReceptivo.BuscarPaxReceptivoPorQuantidadeETipo(venda, itemPax, quantidade.quantidade);
                        sequenciaPax = 0;
                        // Math.Min inserts only what was found: a quantity of 3 with 2 registered
                        // passengers inserts 2 rows.
                        for (int i = 0; i < Math.Min(pax.Count, quantidade.quantidade); i++)
                        {
                            cVendaPax.idVenda = venda;
                            cVendaPax.IDITEM = item;
                            cVendaPax.idSeqItens = sequencia;
                            // The counter is reset for each pax type, so numbering starts at 1
                            // again for every type within the same item.
                            cVendaPax.idSeqPax = sequenciaPax += 1;
                            cVendaPax.dsNome = pax[i]["nmPax"];
                            cVendaPax.dsTipoPax = pax[i]["tpPax"];
                            cVendaPax.idPaxReceptivo = pax[i]["idPaxReceptivo"];
                            // ADT is a full entry, COLO and FREE are free, and every other type is
                            // a half entry.
                            if (cVendaPax.dsTipoPax == "ADT")
                            {
                                cVendaPax.EntradaEvento = "INTEIRA";
                            }
                            else if (cVendaPax.dsTipoPax == "COLO" || cVendaPax.dsTipoPax == "FREE")
                            {
                                cVendaPax.EntradaEvento = "FREE";
                            }
                            else
                            {
                                cVendaPax.EntradaEvento = "MEIA";
                            }
                            cVendaPax.tipoPaxAnterior = quantidade.tipoTarifa;
                            // Adults get no half-entry reason and children get "CHD". Other types
                            // take the justification at the same index, or an empty string when
                            // there is none.
                            if (cVendaPax.dsTipoPax == "ADT")
                            {
                                cVendaPax.tipoMeiaEntrada = "";
                            }
                            else if (cVendaPax.dsTipoPax == "CHD")
                            {
                                cVendaPax.tipoMeiaEntrada = "CHD";
                            }
                            else
                            { 
                                cVendaPax.tipoMeiaEntrada = quantidade.justificativa != null && quantidade.justificativa.Count > i ? quantidade.justificativa[i] : "";
                            }
                            
                            cVendaPax.dsTelefone = telefone;
                            cVendaPax.InsertObj(1, true);
                            // Clears the object after each insert so no field carries over to the
                            // next passenger.
                            cVendaPax.AllClean();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"#Pax Nao Registrado, Reserva {venda} - Sequencia Item: {sequencia} - MSG: {ex.Message}");
            }
        }
        #endregion
    }
}
