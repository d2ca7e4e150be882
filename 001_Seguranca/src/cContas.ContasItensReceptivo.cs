using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    //nsAPI_Vendas
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Builds supplier payable titles (FATPAGARITEM) for the listed items of a sale. It returns
        /// the next free installment number.
        /// </summary>
        public int gerarContasItensReceptivoFornecedor(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens, int idReembolsoReceptivo = 0)
        {
            int idSeqItens;
            decimal valorFaturaMO;
            valorFaturaMO = 0;

            var contas = new cContas(this.trasacao);
            var tipocategoria = new cTipoCategoria(this.trasacao);
            var contasConsulta = new cContas(this.trasacao);
            var tipoTitulo = new cTipoTituloServico(this.trasacao);

            var servico = new cServicos(this.trasacao);
            var parametros = new cParametros(this.trasacao);
            var contasHotelAereo = parametros.getParametroPorChaveInt(parametros, "gerarcontashoteisaereo", 0);

            var passageiro = new cPaxReceptivo(this.trasacao);

            // The main passenger's name goes into dsobservacao of every title this call creates.
            passageiro.addWhere("idvenda", venda.idVenda);
            passageiro.addWhere("flprincipal", "SIM");
            passageiro.CarregarObj();
            var nmpassageiro = passageiro.nmPax;

            foreach (DataRow DRow in listaItens.Rows)
            {
                // Rows already marked PROCESSADA are skipped unless idseqitens is non-zero. Any
                // non-zero value reprocesses every row in the table, not just the row with that
                // id.
                if ((DRow["PROCESSADA"].ToString() != "1") || idseqitens != 0)
                {
                    idSeqItens = (int)DRow["IDSEQITENS"];

                    // Only items with no supplier payment are touched. A paid item keeps its
                    // existing title and is never regenerated here.
                    if (getPagamentoItemReceptivoFornecedor(venda.idVenda, idSeqItens) == 0)
                    {

                        // The shared service object is reset before each load so the previous
                        // row's filter is not kept.
                        servico.AllClean();
                        servico.addWhere("idservico", DRow["IDSERVICO"].ToString());
                        servico.CarregarObj();

                        int nAdt = Convert.ToInt32(DRow["NADT"]);
                        int nChd = Convert.ToInt32(DRow["NCHD"]);
                        int nCol = Convert.ToInt32(DRow["NCOLO"]);
                        int nMIdade = 0;

                        if (!string.IsNullOrEmpty(DRow["NMIDADE"].ToString()))
                            nMIdade = Convert.ToInt32(DRow["NMIDADE"]);

                        // The payable amount is the net cost minus what was paid straight to the
                        // supplier, so 1000 - 300 = 700.
                        decimal valorFatura = Convert.ToDecimal(DRow["NTOTALNET"]) - Convert.ToDecimal(DRow["NPAGODIRETO"]);
                        valorFaturaMO = Convert.ToDecimal(DRow["NTOTALNETMO"]) - Convert.ToDecimal(DRow["NPAGODIRETOMO"]);

                        // The old unpaid title is removed before any check on value or status. An
                        // item that has dropped to zero, been replaced, or is an excluded hotel or
                        // air item ends up with no title at all.
                        removeContasItensReceptivoFornecedor(venda.idVenda, idSeqItens);

                        if (idReembolsoReceptivo > 0) {
                            // For a refund, ledger entries of this item with FATPAGARITEM are
                            // cleared first. That way the entry recreated after the insert does
                            // not sit next to the old one.
                            removeLanctosContasItemReembolso(venda.idVenda, DRow["IDITEM"].ToString(), "FATPAGARITEM");
                        }
                                                
                        if (valorFatura != 0)
                        {
                            var statuservico = (!string.IsNullOrEmpty(DRow["IDSTATUSSERVICO"].ToString()) ? Convert.ToInt32(DRow["IDSTATUSSERVICO"]) : 0);

                            if (statuservico != 4) //NAO GERA SE O HOTEL FOI SUBSTITUIDO
                            {

                                // When the gerarcontashoteisaereo parameter is 0, air (A) and
                                // hotel (H) services produce no payable title. Any other value
                                // lets them through.
                                if (contasHotelAereo == 0 && (servico.dsCateg == "A" || servico.dsCateg == "H")) {

                                }
                                else
                                {
                                    // Every title of a sale uses the sale id as idtitulo.
                                    // Installments are told apart only by nrparcelas.
                                    contas.addCampo("idtitulo", venda.idVenda, true);
                                    contas.addCampo("idvenda", venda.idVenda, true);
                                    contas.addCampo("idseqitens", idSeqItens, true);
                                    contas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                                    contas.addCampo("idunidade", DRow["IDUNIDADE"], true);
                                    contas.addCampo("idempresa", DRow["IDUNIDADE"], true);

                                    if (!string.IsNullOrEmpty(DRow["DATAAPRESENTACAO"].ToString()))
                                        contas.addCampo("dtvencimento", Convert.ToDateTime(DRow["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);

                                    if (!string.IsNullOrEmpty(DRow["DDATARESERVA"].ToString()))
                                        contas.addCampo("dtemissao", Convert.ToDateTime(DRow["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);

                                    contas.addCampo("idescala", DRow["IDESCALA"], true);

                                    contas.addCampo("idmoeda", 1, true);   //SEMPRE EM REAIS
                                    // The sign of the net value decides tpconta, and the stored
                                    // amounts are always positive. A value of -250 is stored as
                                    // 250 with tpconta 1, and 250 is stored with tpconta 2.
                                    if (valorFatura < 0)
                                    {
                                        contas.addCampo("vlfaturamo", valorFatura * -1, true);
                                        contas.addCampo("vltitulomo", valorFatura * -1, true);
                                        contas.addCampo("vlfatura", valorFatura * -1, true);
                                        contas.addCampo("vltitulo", valorFatura * -1, true);
                                        contas.addCampo("tpconta", 1, true);
                                    }
                                    else
                                    {
                                        contas.addCampo("vlfaturamo", valorFatura, true);
                                        contas.addCampo("vltitulomo", valorFatura, true);
                                        contas.addCampo("vlfatura", valorFatura, true);
                                        contas.addCampo("vltitulo", valorFatura, true);
                                        contas.addCampo("tpconta", 2, true);
                                    }

                                    contas.addCampo("dsobservacao", nmpassageiro, true);
                                    contas.addCampo("idbanco", venda.idbanco, true);
                                    contas.addCampo("idcreddev", DRow["IDFORNECEDOR"], true);
                                    contas.addCampo("idservico", venda.IdPacote, true);
                                    contas.addCampo("naberfech", 0, true);
                                    var tptitulo = tipoTitulo.buscaTipoTituloServico(DRow["IDSERVICO"].ToString());
                                    contas.addCampo("idtptitulo", tptitulo, true);
                                    contas.addCampo("idcategoria", 8, true);

                                    contas.addCampo("dsnfautorizacao", DRow["dslocalizadorhotel"], true);
                                    contas.addCampo("dsoperacao", "FATPAGARITEM", true);
                                    tipocategoria.addWhere("idtpcategoria", 8);
                                    tipocategoria.Carregar();

                                    // Without a ledger account for category 8 the whole call
                                    // throws. Rows after this one are not processed.
                                    if (tipocategoria.temregistro != true)
                                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria 5");

                                    contas.addCampo("idPartida", tipocategoria.getValor("idcontacontabil"), true);
                                    contas.addCampo("idcentrocusto", venda.idCentroCusto, true);

                                    contasConsulta.addWhere("idtitulo", venda.idVenda);
                                    contasConsulta.addWhere("nrparcelas", nrParcela);
                                    contasConsulta.Carregar();

                                    // Find the first free installment number for this title,
                                    // starting at nrParcela. With installments 1, 2 and 3 already
                                    // stored and nrParcela = 2, the loop probes 2 and 3, stops at
                                    // 4, and the title is inserted as 4.
                                    while (contasConsulta.temregistro)
                                    {
                                        // The filter is cleared before each probe so the
                                        // conditions do not pile up between queries.
                                        contasConsulta.WhereClean();
                                        contasConsulta.addWhere("idtitulo", venda.idVenda);
                                        contasConsulta.addWhere("nrparcelas", ++nrParcela);
                                        contasConsulta.Carregar();
                                    }

                                    contas.addCampo("idparcela", nrParcela, true);
                                    contas.addCampo("nrparcelas", nrParcela, true);

                                    contas.Insert(idUsuarioSession);
                                    // Moves past the number just used, so the next item starts
                                    // probing after it.
                                    nrParcela++;

                                    // The same objects are reused for every row. Clearing them
                                    // after each insert keeps fields and filters from one item out
                                    // of the next.
                                    contas.AllClean();
                                    tipocategoria.AllClean();
                                    contasConsulta.AllClean();

                                    // Runs only for refunds, after the title has been inserted.
                                    if (idReembolsoReceptivo > 0) {
                                        gerarLancamentoFornecedorOriginal(idReembolsoReceptivo, idUsuarioSession, contas.chave, true);
                                    }

                                }

                            }
                        }

                    }
                }
            }

            // The caller gets the next candidate installment number. It can pass this straight to
            // the next generator so the titles of one sale keep counting from where this one
            // stopped.
            return nrParcela;
        }
        /// <summary>
        /// Removes the extra and invoiced titles of each listed item. Each kind is checked
        /// separately, and any kind that already has a payment is kept.
        /// </summary>
        public void deletarItensContasExtraFaturado(cVendasEmissivo venda, DataTable listaItens, int idUsuarioSession)
        {

            int idSeqItens;
            var contas = new cContas(this.trasacao);

            foreach (DataRow DRow in listaItens.Rows)
            {
                idSeqItens = (int)DRow["IDSEQITENS"];

                if (GetPagamentoVendedorExtra(venda.idVenda, idSeqItens) == 0)
                {
                    removeContasVendedorExtra(venda.idVenda, idSeqItens);
                }

                if (GetPagamentoItensFaturado(venda.idVenda, idSeqItens) == 0)
                {
                    removeContasItensFaturado(venda.idVenda, idSeqItens);
                }

            }
        }

        /// <summary>
        /// Builds receivable titles (RECEBEREXTRA) for items sold as EXTRA and returns the next
        /// installment number.
        /// </summary>
        public int gerarContasVendedorExtra(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession)
        {
            int idSeqItens;
            decimal valorFaturaMO;
            valorFaturaMO = 0;

            var contas = new cContas(this.trasacao);
            var tipocategoria = new cTipoCategoria(this.trasacao);
            var contasConsulta = new cContas(this.trasacao);
            var observacao = this.paxPrincipalReceptivo(venda.idVenda);

            foreach (DataRow DRow in listaItens.Rows)
            {
                idSeqItens = (int)DRow["IDSEQITENS"];

                if (GetPagamentoVendedorExtra(venda.idVenda, idSeqItens) == 0)
                {
                    // Unpaid extra titles are cleared before the TIPOVENDA check, so rows of any
                    // sale type lose them. Only EXTRA rows get a new one.
                    removeContasVendedorExtra(venda.idVenda, idSeqItens);

                    var statuservico = (!string.IsNullOrEmpty(DRow["IDSTATUSSERVICO"].ToString()) ? Convert.ToInt32(DRow["IDSTATUSSERVICO"]) : 0);

                    if (statuservico != 4) //NAO GERA SE O VOUCHER FOI SUBSTITUIDO
                    {
                        decimal nPagoCCCredito = (!string.IsNullOrEmpty(DRow["NPAGOCCCREDITO"].ToString()) ? Convert.ToDecimal(DRow["NPAGOCCCREDITO"]) : 0);
                        decimal nPagoCCCreditoMO = (!string.IsNullOrEmpty(DRow["NPAGOCCCREDITOMO"].ToString()) ? Convert.ToDecimal(DRow["NPAGOCCCREDITOMO"]) : 0);

                        // The amount to receive is the item total minus card credit and direct
                        // payment, so 500 - 200 - 100 = 200. An empty card-credit column counts as
                        // 0, but NTOTALITEM and NPAGODIRETO must not be null, or Convert.ToDecimal
                        // throws.
                        decimal valorFatura = Convert.ToDecimal(DRow["NTOTALITEM"]) - (nPagoCCCredito) - Convert.ToDecimal(DRow["NPAGODIRETO"]);
                        valorFaturaMO = Convert.ToDecimal(DRow["NTOTALITEMMO"]) - (nPagoCCCreditoMO) - Convert.ToDecimal(DRow["NPAGODIRETOMO"]);

                        if (DRow["TIPOVENDA"].ToString() == "EXTRA")
                        {
                            // A zero balance creates no title. A negative balance is stored with
                            // its sign and tpconta 1, with no flip.
                            if (valorFatura != 0)
                            {
                                contas.addCampo("idunidade", DRow["IDUNIDADE"], true);
                                contas.addCampo("idempresa", DRow["IDUNIDADE"], true);

                                contas.addCampo("idtitulo", venda.idVenda, true);
                                contas.addCampo("idvenda", venda.idVenda, true);
                                contas.addCampo("idseqitens", idSeqItens, true);
                                contas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);

                                if (!string.IsNullOrEmpty(DRow["DATAAPRESENTACAO"].ToString()))
                                    contas.addCampo("dtvencimento", Convert.ToDateTime(DRow["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);

                                if (!string.IsNullOrEmpty(DRow["DDATARESERVA"].ToString()))
                                    contas.addCampo("dtemissao", Convert.ToDateTime(DRow["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);

                                contas.addCampo("idmoeda", 1, true);   //SEMPRE EM REAIS
                                contas.addCampo("vlfaturamo", valorFatura, true);
                                contas.addCampo("vltitulomo", valorFatura, true);
                                contas.addCampo("vlfatura", valorFatura, true);
                                contas.addCampo("vltitulo", valorFatura, true);
                                contas.addCampo("dsobservacao", observacao, true);
                                contas.addCampo("idbanco", venda.idbanco, true);

                                // Extra items are receivable from the emitter of the item.
                                contas.addCampo("idcreddev", DRow["idEmissorItem"].ToString(), true);
                                contas.addCampo("idservico", DRow["IDSERVICO"], true);
                                contas.addCampo("naberfech", 0, true);
                                contas.addCampo("tpconta", 1, true);
                                contas.addCampo("idtptitulo", 16, true);
                                contas.addCampo("idcategoria", 1, true);
                                contas.addCampo("dsnfautorizacao", DRow["dslocalizadorhotel"], true);

                                contas.addCampo("dsoperacao", "RECEBEREXTRA", true);
                                tipocategoria.addWhere("idtpcategoria", 1);
                                tipocategoria.Carregar();

                                if (tipocategoria.temregistro != true)
                                    throw new Exception("Não foi possível encontrar a conta contabil para a categoria 18");

                                contas.addCampo("idPartida", tipocategoria.getValor("idcontacontabil"), true);
                                contas.addCampo("idcentrocusto", venda.idCentroCusto, true);
                                contasConsulta.addWhere("idtitulo", venda.idVenda);
                                contasConsulta.addWhere("nrparcelas", nrParcela);
                                contasConsulta.Carregar();

                                while (contasConsulta.temregistro)
                                {
                                    contasConsulta.WhereClean();
                                    contasConsulta.addWhere("idtitulo", venda.idVenda);
                                    contasConsulta.addWhere("nrparcelas", ++nrParcela);
                                    contasConsulta.Carregar();
                                }

                                contas.addCampo("idparcela", nrParcela, true);
                                contas.addCampo("nrparcelas", nrParcela, true);
                                contas.Insert(idUsuarioSession);
                                nrParcela++;

                                contas.AllClean();
                                tipocategoria.AllClean();
                                contasConsulta.AllClean();
                            }
                        }
                    }
                }

            }
            return nrParcela;
        }
        /// <summary>
        /// Always returns 0. idlocal is not read.
        /// </summary>
        public int getContaDespesaEmissor(string idlocal)
        {
            return 0;
        }
        /// <summary>
        /// Builds receivable titles (RECEBERFATURADO) for items sold as FATURADO and returns the
        /// next installment number.
        /// </summary>
        public int gerarContasVendaItensFaturado(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession)
        {

            int idSeqItens;
            decimal valorFaturaMO;
            valorFaturaMO = 0;

            var contas = new cContas(this.trasacao);
            var tipocategoria = new cTipoCategoria(this.trasacao);
            var contasConsulta = new cContas(this.trasacao);

            // CASOS DE NÃO GERAR CONTAS
            var parametrosConsulta = new cParametros(this.trasacao);
            parametrosConsulta.addWhere("nmparametro", "processadiferencas");
            parametrosConsulta.Carregar();

            // The mere presence of a processadiferencas parameter row turns this generator off.
            // Its value is never read. Nothing is removed either, so existing invoiced titles stay
            // as they are.
            if (parametrosConsulta.temregistro) {
                return nrParcela;
            }

            var observacao = this.paxPrincipalReceptivo(venda.idVenda);

            foreach (DataRow DRow in listaItens.Rows)
            {
                idSeqItens = (int)DRow["IDSEQITENS"];

                if (GetPagamentoItensFaturado(venda.idVenda, idSeqItens) == 0)
                {
                    // Unpaid invoiced titles are cleared before the TIPOVENDA check, so rows of
                    // any sale type lose them. Only FATURADO rows get a new one.
                    removeContasItensFaturado(venda.idVenda, idSeqItens);

                    var statuservico = (!string.IsNullOrEmpty(DRow["IDSTATUSSERVICO"].ToString()) ? Convert.ToInt32(DRow["IDSTATUSSERVICO"]) : 0);

                    if (statuservico != 4) //NAO GERA SE O VOUCHER FOI SUBSTITUIDO
                    {
                        decimal nPagoCCCredito = (!string.IsNullOrEmpty(DRow["NPAGOCCCREDITO"].ToString()) ? Convert.ToDecimal(DRow["NPAGOCCCREDITO"]) : 0);
                        decimal nPagoCCCreditoMO = (!string.IsNullOrEmpty(DRow["NPAGOCCCREDITOMO"].ToString()) ? Convert.ToDecimal(DRow["NPAGOCCCREDITOMO"]) : 0);

                       decimal valorFatura = Convert.ToDecimal(DRow["NTOTALITEM"]) - (nPagoCCCredito) - Convert.ToDecimal(DRow["NPAGODIRETO"]);
                        valorFaturaMO = Convert.ToDecimal(DRow["NTOTALITEMMO"]) - (nPagoCCCreditoMO) - Convert.ToDecimal(DRow["NPAGODIRETOMO"]);

                        if (DRow["TIPOVENDA"].ToString() == "FATURADO")
                        {
                            if (valorFatura != 0)
                            {

                                contas.addCampo("idunidade", DRow["IDUNIDADE"], true);
                                contas.addCampo("idempresa", DRow["IDUNIDADE"], true);

                                contas.addCampo("idtitulo", venda.idVenda, true);
                                contas.addCampo("idvenda", venda.idVenda, true);
                                contas.addCampo("idseqitens", idSeqItens, true);
                                contas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);

                                if (!string.IsNullOrEmpty(DRow["DATAAPRESENTACAO"].ToString()))
                                    contas.addCampo("dtvencimento", Convert.ToDateTime(DRow["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);

                                if (!string.IsNullOrEmpty(DRow["DDATARESERVA"].ToString()))
                                    contas.addCampo("dtemissao", Convert.ToDateTime(DRow["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);

                       
                                contas.addCampo("idmoeda", 1, true);   //SEMPRE EM REAIS
                                contas.addCampo("vlfaturamo", valorFatura, true);
                                contas.addCampo("vltitulomo", valorFatura, true);
                                contas.addCampo("vlfatura", valorFatura, true);
                                contas.addCampo("vltitulo", valorFatura, true);
                                contas.addCampo("dsobservacao", observacao, true);
                                contas.addCampo("idbanco", venda.idbanco, true);
                                // Invoiced items are receivable from the sale's client, not from
                                // the item's emitter.
                                contas.addCampo("idcreddev", venda.idCliente, true);
                                contas.addCampo("idservico", DRow["IDSERVICO"], true);

                                contas.addCampo("naberfech", 0, true);
                                contas.addCampo("tpconta", 1, true);
                                contas.addCampo("idtptitulo", 1, true);
                                contas.addCampo("idcategoria", 1, true);
                                contas.addCampo("dsnfautorizacao", DRow["dslocalizadorhotel"], true);

                                contas.addCampo("dsoperacao", "RECEBERFATURADO", true);
                                tipocategoria.addWhere("idtpcategoria", 1);
                                tipocategoria.Carregar();

                                if (tipocategoria.temregistro != true)
                                    throw new Exception("Não foi possível encontrar a conta contabil para a categoria 18");

                                contas.addCampo("idPartida", tipocategoria.getValor("idcontacontabil"), true);
                                contas.addCampo("idcentrocusto", venda.idCentroCusto, true);

                                contasConsulta.addWhere("idtitulo", venda.idVenda);
                                contasConsulta.addWhere("nrparcelas", nrParcela);
                                contasConsulta.Carregar();

                                while (contasConsulta.temregistro)
                                {
                                    contasConsulta.WhereClean();
                                    contasConsulta.addWhere("idtitulo", venda.idVenda);
                                    contasConsulta.addWhere("nrparcelas", ++nrParcela);
                                    contasConsulta.Carregar();
                                }

                                contas.addCampo("idparcela", nrParcela, true);
                                contas.addCampo("nrparcelas", nrParcela, true);
                                contas.Insert(idUsuarioSession);
                                nrParcela++;

                                contas.AllClean();
                                tipocategoria.AllClean();
                                contasConsulta.AllClean();

                            }
                        }
                    }
                }
            }
            return nrParcela;
        }
        /// <summary>
        /// Builds refund titles for supplier costs already paid, dated on the refund date.
        /// </summary>
        public int gerarContasFornecedorReembolsoReceptivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens, string dataReembolso, int idReembolsoReceptivo)
        {
            int idSeqItens;
            decimal valorFaturaMO;
            valorFaturaMO = 0;

            var contas = new cContas(this.trasacao);
            var tipocategoria = new cTipoCategoria(this.trasacao);
            var contasConsulta = new cContas(this.trasacao);
            var tipoTitulo = new cTipoTituloServico(this.trasacao);

            var servico = new cServicos(this.trasacao);

            var passageiro = new cPaxReceptivo(this.trasacao);

            passageiro.addWhere("idvenda", venda.idVenda);
            passageiro.addWhere("flprincipal", "SIM");
            passageiro.CarregarObj();
            var nmpassageiro = passageiro.nmPax;

            foreach (DataRow DRow in listaItens.Rows)
            {
                if ((DRow["PROCESSADA"].ToString() != "1") || idseqitens != 0)
                {
                    idSeqItens = (int)DRow["IDSEQITENS"];
                    int iditem = (int)DRow["IDITEM"];

                    var pagoFornecedorReembolso = getPagamentoItemReceptivoFornecedor(venda.idVenda, idSeqItens);

                    // This test is the reverse of the normal generator. When the supplier has not
                    // been paid, the pending title and its ledger entries are only removed and
                    // nothing is created. A reversing title is created only when a payment already
                    // exists.
                    if (pagoFornecedorReembolso == 0)
                    {
                        //COMISSAO NÃO PAGA
                        removeContasItensReceptivoFornecedor(venda.idVenda, idSeqItens);
                        removeLanctosContasItemReembolso(venda.idVenda, DRow["IDITEM"].ToString(), "FATPAGARITEM");
                    }

                    if (pagoFornecedorReembolso > 0)
                    {

                        servico.AllClean();
                        servico.addWhere("idservico", DRow["IDSERVICO"].ToString());
                        servico.CarregarObj();

                        int nAdt = Convert.ToInt32(DRow["NADT"]);
                        int nChd = Convert.ToInt32(DRow["NCHD"]);
                        int nCol = Convert.ToInt32(DRow["NCOLO"]);
                        int nMIdade = 0;

                        if (!string.IsNullOrEmpty(DRow["NMIDADE"].ToString()))
                            nMIdade = Convert.ToInt32(DRow["NMIDADE"]);

                        decimal valorFatura = Convert.ToDecimal(DRow["NTOTALNET"]) - Convert.ToDecimal(DRow["NPAGODIRETO"]);
                        valorFaturaMO = Convert.ToDecimal(DRow["NTOTALNETMO"]) - Convert.ToDecimal(DRow["NPAGODIRETOMO"]);


                        // Air and hotel services never get a refund title here, whatever the
                        // gerarcontashoteisaereo parameter says.
                        if (valorFatura != 0 && servico.dsCateg != "A" && servico.dsCateg != "H")
                        {

                            contas.addCampo("idtitulo", venda.idVenda, true);
                            contas.addCampo("idvenda", venda.idVenda, true);
                            contas.addCampo("idseqitens", idSeqItens, true);
                           
                            contas.addCampo("idreembolsosreceptivos", idReembolsoReceptivo, true);
                            contas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                            contas.addCampo("idunidade", DRow["IDUNIDADE"], true);
                            contas.addCampo("idempresa", DRow["IDUNIDADE"], true);

                            // dataReembolso is parsed with the current culture. Text that cannot
                            // be parsed throws a FormatException and stops the call.
                            contas.addCampo("dtemissao", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                            contas.addCampo("dtvencimento", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);

                            contas.addCampo("idescala", DRow["IDESCALA"], true);

                            contas.addCampo("idmoeda", 1, true);   //SEMPRE EM REAIS
                            // This sign mapping is the mirror of
                            // gerarContasItensReceptivoFornecedor: -250 is stored as 250 with
                            // tpconta 2, and 250 with tpconta 1. A refund title therefore runs the
                            // opposite way from the title that method would create for the same
                            // amount.
                            if (valorFatura < 0)
                            {
                                contas.addCampo("vlfaturamo", valorFatura * -1, true);
                                contas.addCampo("vltitulomo", valorFatura * -1, true);
                                contas.addCampo("vlfatura", valorFatura * -1, true);
                                contas.addCampo("vltitulo", valorFatura * -1, true);
                                contas.addCampo("tpconta", 2, true);
                            }
                            else
                            {
                                contas.addCampo("vlfaturamo", valorFatura, true);
                                contas.addCampo("vltitulomo", valorFatura, true);
                                contas.addCampo("vlfatura", valorFatura, true);
                                contas.addCampo("vltitulo", valorFatura, true);
                                contas.addCampo("tpconta", 1, true);
                            }

                            contas.addCampo("dsobservacao", nmpassageiro, true);
                            contas.addCampo("idbanco", venda.idbanco, true);
                            contas.addCampo("idcreddev", DRow["IDFORNECEDOR"], true);
                            contas.addCampo("idservico", venda.IdPacote, true);
                            contas.addCampo("naberfech", 0, true);
                            var tptitulo = tipoTitulo.buscaTipoTituloServico(DRow["IDSERVICO"].ToString());
                            contas.addCampo("idtptitulo", tptitulo, true);
                            contas.addCampo("idcategoria", 8, true);

                            contas.addCampo("dsnfautorizacao", DRow["dslocalizadorhotel"], true);
                            contas.addCampo("dsoperacao", "FATPAGARITEM", true);
                            tipocategoria.addWhere("idtpcategoria", 8);
                            tipocategoria.Carregar();

                            if (tipocategoria.temregistro != true)
                                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 5");

                            contas.addCampo("idPartida", tipocategoria.getValor("idcontacontabil"), true);
                            contas.addCampo("idcentrocusto", venda.idCentroCusto, true);

                            contasConsulta.addWhere("idtitulo", venda.idVenda);
                            contasConsulta.addWhere("nrparcelas", nrParcela);
                            contasConsulta.Carregar();

                            while (contasConsulta.temregistro)
                            {
                                contasConsulta.WhereClean();
                                contasConsulta.addWhere("idtitulo", venda.idVenda);
                                contasConsulta.addWhere("nrparcelas", ++nrParcela);
                                contasConsulta.Carregar();
                            }

                            contas.addCampo("idparcela", nrParcela, true);
                            contas.addCampo("nrparcelas", nrParcela, true);

                            contas.Insert(idUsuarioSession);

                            nrParcela++;

                            contas.AllClean();
                            tipocategoria.AllClean();
                            contasConsulta.AllClean();

                            this.gerarLancamentoFornecedorOriginal(idReembolsoReceptivo, idUsuarioSession, contas.chave, false);
                        }
                    }
                }
            }
            // Returns the key of the inserted title, not the next installment number like the
            // other generators.
            return contas.chave;
        }
        /// <summary>
        /// Builds refund titles for transfers already received, dated on the refund date, and
        /// records their ledger entries.
        /// </summary>
        public int gerarContasRepasseReembolsoReceptivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int nSistema, string gerarcontasnamoeda, int idseqitens, string dtVencimentoRepasse, string dataReembolso, int idReembolsoReceptivo)
        {
            var contas = new cContas(this.trasacao);
            var tipocategoria = new cTipoCategoria(this.trasacao);
            var contasConsulta = new cContas(this.trasacao);
            var tipoTit = new cTipoTitulo(this.trasacao);
            var observacao = this.paxPrincipalReceptivo(venda.idVenda);

            decimal valorRepasse;
            valorRepasse = 0;

            int idSeqItens = 0;
            foreach (DataRow DRow in listaItens.Rows)
            {
                if ((DRow["PROCESSADA"].ToString() != "1") || idseqitens != 0)
                {

                    // In system 1 the transfer value is the row total. Otherwise it is the unit
                    // commission times quantity, so 12.50 × 4 gives 50.00.
                    if (nSistema == 1)
                        valorRepasse = Convert.ToDecimal(DRow["NTOTALREPASSE"]);
                    else
                        valorRepasse = Convert.ToDecimal(DRow["NCOMISSAOREPASSE"]) * (int)DRow["NQUANTIDADE"];

                    idSeqItens = (int)DRow["IDSEQITENS"];
                    int idItem = (int)DRow["IDITEM"];

                    var aReceberRepasse = GetPagamentoRepasse(venda.idVenda, idSeqItens);

                    // An unpaid transfer has its FATPAGARREPASSE title and ledger entries deleted,
                    // and nothing is recreated for it.
                    if (aReceberRepasse == 0)
                    {
                        //COMISSAO NÃO PAGA
                        contas.AllClean();
                        contas.addWhere("idvenda", venda.idVenda);
                        contas.addWhere("idseqitens", idSeqItens);
                        contas.addWhere("dsoperacao", "FATPAGARREPASSE");
                        contas.Delete(idUsuarioSession);
                        removeLanctosContasItemReembolso(venda.idVenda, DRow["IDITEM"].ToString(), "FATPAGARREPASSE");
                    }

                    if (aReceberRepasse > 0)
                    {
                        contas.AllClean();

                        contas.addCampo("idtitulo", venda.idVenda, true);
                        contas.addCampo("idvenda", venda.idVenda, true);
                        contas.addCampo("idseqitens", idSeqItens, true);
                        contas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);

                        // A negative transfer is flipped to positive with tpconta 2. valorRepasse
                        // is recomputed at the top of every row, so the flip never carries over to
                        // the next item.
                        if (valorRepasse < 0)
                        {
                            contas.addCampo("tpconta", 2, true);
                            valorRepasse = valorRepasse * -1;
                        }
                        else
                        {
                            contas.addCampo("tpconta", 1, true);
                        }

                        contas.addCampo("idreembolsosreceptivos", idReembolsoReceptivo, true);

                        contas.addCampo("dtemissao", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                        contas.addCampo("dtvencimento", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);

                        if (nSistema == 1)
                        {
                            contas.addCampo("idunidade", DRow["IDUNIDADE"], true);
                            contas.addCampo("idempresa", DRow["IDUNIDADE"], true);
                        }
                        else
                        {
                            contas.addCampo("idunidade", venda.idEmpresa, true);
                            contas.addCampo("idempresa", venda.idEmpresa, true);
                            contas.addCampo("dtemissao", venda.dDataEmissao, true);
                        }

                        // With gerarcontasnamoeda set to "1", the MO columns take the row currency
                        // amount (commission × quantity). vlfatura and vltitulo still hold the
                        // value in reais.
                        if (gerarcontasnamoeda == "1")
                        {
                            contas.addCampo("idmoeda", DRow["idMoeda"], true);
                            contas.addCampo("vlfaturamo", Convert.ToDecimal(DRow["NCOMISSAOREPASSEMO"]) * (int)DRow["NQUANTIDADE"], true);
                            contas.addCampo("vltitulomo", Convert.ToDecimal(DRow["NCOMISSAOREPASSEMO"]) * (int)DRow["NQUANTIDADE"], true);
                            contas.addCampo("vlfatura", valorRepasse, true);
                            contas.addCampo("vltitulo", valorRepasse, true);
                        }
                        else
                        {
                            contas.addCampo("idmoeda", 1, true);   //SEMPRE EM REAIS
                            contas.addCampo("vlfaturamo", valorRepasse, true);
                            contas.addCampo("vltitulomo", valorRepasse, true);
                            contas.addCampo("vlfatura", valorRepasse, true);
                            contas.addCampo("vltitulo", valorRepasse, true);
                        }
                        contas.addCampo("dsobservacao", observacao, true);
                        // Transfer titles always use bank 1, not the sale's bank.
                        contas.addCampo("idbanco", 1, true);

                        contas.addCampo("idcreddev", venda.idCliente, true);

                        contas.addCampo("idservico", venda.IdPacote, true);
                        contas.addCampo("naberfech", 0, true);
                        contas.addCampo("idtptitulo", 2, true);
                        contas.addCampo("idcategoria", 1, true);

                        contas.addCampo("dsoperacao", "FATPAGARREPASSE", true);
                        tipocategoria.addWhere("idtpcategoria", 1);
                        tipocategoria.Carregar();

                        if (tipocategoria.temregistro != true)
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");

                        contas.addCampo("idPartida", tipocategoria.getValor("idcontacontabil"), true);
                        contas.addCampo("idcentrocusto", venda.idCentroCusto, true);

                        contasConsulta.addWhere("idtitulo", venda.idVenda);
                        contasConsulta.addWhere("nrparcelas", nrParcela);
                        contasConsulta.Carregar();

                        while (contasConsulta.temregistro)
                        {
                            contasConsulta.WhereClean();
                            contasConsulta.addWhere("idtitulo", venda.idVenda);
                            contasConsulta.addWhere("nrparcelas", ++nrParcela);
                            contasConsulta.Carregar();
                        }

                        contas.addCampo("idparcela", nrParcela, true);
                        contas.addCampo("nrparcelas", nrParcela, true);
                        contas.Insert(idUsuarioSession);
                        nrParcela++;

                        contas.AllClean();
                        tipocategoria.AllClean();
                        contasConsulta.AllClean();

                        // lançamento contábil repasse
                        this.gerarLancamentoRepasseOriginal(idReembolsoReceptivo, idUsuarioSession, contas.chave, false);
                    }
                }
            }

            return nrParcela;
        }

        /// <summary>
        /// Writes one commission ledger entry for a refund, linked to the title in idConta and the
        /// refund in idReembolsoReceptivo.
        /// </summary>
        private void gerarLancamentosReembolso(SqlTransaction transaction, int idvenda, int iditem, int idConta, int idUsuarioSession, int idUnidade, string dataReembolso, bool recriarOriginal, string dsOperacaoConta, int idReembolsoReceptivo, decimal totalComissao, string idPessoa, string idUnidadePartida, string siglaCategoria) {

            cLancamentos lancamentoAux = new cLancamentos(transaction);

            cParametrosContabeis parametroCategoria = new cParametrosContabeis(transaction);

            cContaContabeis contaContabil = new cContaContabeis(transaction);

            parametroCategoria.AllClean();
            parametroCategoria.addWhere("idunidade", idUnidade);
            parametroCategoria.Carregar();

            // A unit without accounting parameters stops the entry here with an exception. That
            // makes the check on the next branch always true.
            if (!parametroCategoria.temregistro) {
                throw new Exception("Contas contábeis não parametrizadas.");
            }

            int nReduzido = 0;
            string codContabil = "";

            if (parametroCategoria.temregistro) {
                // The ledger account comes from the unit's parameters, chosen by operation. For
                // the emitter operation, the external-emitter account is used unless the category
                // sigla contains USUVI. Any other operation leaves nReduzido at 0 and looks up
                // account 0.
                if (dsOperacaoConta == "FATPAGAREMISSOR") {
                    nReduzido = parametroCategoria.getValorAsInt("nComEmissorExterno");

                    if (siglaCategoria.Contains("USUVI")) {
                        nReduzido = parametroCategoria.getValorAsInt("nComEmissor");
                    }

                } else if (dsOperacaoConta == "FATPAGARPROMOTOR") {
                    nReduzido = parametroCategoria.getValorAsInt("nComPromotor");
                } else if (dsOperacaoConta == "FATPAGARCOMERCIAL") {
                    nReduzido = parametroCategoria.getValorAsInt("nComComercial");
                }

                contaContabil.AllClean();
                contaContabil.addWhere("idcontacontabil", nReduzido);
                contaContabil.Carregar();
                codContabil = contaContabil.getValorAsString("dscodcontabil").ToString();
            }

            string dataLancamento = Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd");

            lancamentoAux.AllClean();

            lancamentoAux.addCampo("idvenda", idvenda, true);
            lancamentoAux.addCampo("iditem", iditem, true);
            lancamentoAux.addCampo("idunidade", idUnidade, true);
            lancamentoAux.addCampo("idempresa", idUnidade, true);
            lancamentoAux.addCampo("dtmovimento", dataLancamento, true);
            lancamentoAux.addCampo("dtCompetencia", dataLancamento, true);
            lancamentoAux.addCampo("dssistemagerou", "S", true);
            // The month and year are cut by position from the yyyy-MM-dd text. This only works
            // because dataLancamento was formatted just above.
            lancamentoAux.addCampo("dscomplemento", "COMISSAO MES " + dataLancamento.Substring(5, 2) + "/" + dataLancamento.Substring(0, 4) + " FATURA: " + 0, true);

            // The ledger amount is always positive. The direction is carried only by dsoperacao
            // further down.
            decimal valorComissao = totalComissao < 0 ? totalComissao * -1 : totalComissao;

            // decimal.ToString follows the current culture. Swapping the comma for a dot gives a
            // dot-decimal text on comma cultures, so 150,75 becomes 150.75.
            lancamentoAux.addCampo("vlvalor", valorComissao.ToString().Replace(",", "."), true);
            lancamentoAux.addCampo("vlvalormo", valorComissao.ToString().Replace(",", "."), true);
            lancamentoAux.addCampo("idcontacontabil", codContabil, true);
            lancamentoAux.addCampo("idreduzido", nReduzido, true);
            lancamentoAux.addCampo("idreembolsopago", idReembolsoReceptivo, true);
            lancamentoAux.addCampo("nClassificacaoUsuario", "0", true);
            lancamentoAux.addCampo("dsoperacaocontas", dsOperacaoConta, true);
            lancamentoAux.addCampo("idconta", idConta, true);

            // The debit/credit direction depends on both the flag and the sign. With
            // recriarOriginal true, a negative commission is C and a positive one is D. With it
            // false the two swap, so -80 becomes D 80 and 80 becomes C 80.
            if (recriarOriginal) {
                if (totalComissao < 0) {
                    lancamentoAux.addCampo("dsoperacao", "C", true);
                } else {
                    lancamentoAux.addCampo("dsoperacao", "D", true);
                }
            } else {
                if (totalComissao < 0) {
                    lancamentoAux.addCampo("dsoperacao", "D", true);
                } else {
                    lancamentoAux.addCampo("dsoperacao", "C", true);
                }
            }

            lancamentoAux.Insert(idUsuarioSession);

            int remmissor = lancamentoAux.chave;
        }

    }
}
