using System;
using System.CodeDom;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Security.Cryptography;
using System.Web;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// For each card payment of the sale with no recorded payment, this replaces its
        /// receivables with one entry per non-zero card instalment. It returns the next free
        /// nrParcela. All helpers share this.trasacao, so the removals and inserts belong to the
        /// caller's transaction.
        /// </summary>
        public int gerarContasParcelasCartao(cVendasEmissivo venda, int nrParcela, cParametrosContabeis pcontabil, int idUsuarioSession)
        {
            cContas objCnts = new cContas(this.trasacao);
            cTipoCategoria objTipCat = new cTipoCategoria(objCnts.trasacao);
            cContas objCntAux = new cContas(objCnts.trasacao);
            cCartoesDaVendaParcela objCardParc = new cCartoesDaVendaParcela(objCnts.trasacao);
            cPessoas objPes = new cPessoas(objCnts.trasacao);
            cCartoesDaVenda objCardVen = new cCartoesDaVenda(objCnts.trasacao);
            cPagamentos objPag = new cPagamentos(objCnts.trasacao);
            cUsuario objUsu = new cUsuario(objCnts.trasacao);
            try
            {
                objUsu.addWhere("idusuario", idUsuarioSession);
                objUsu.Carregar();
                objCardVen.addWhere("IdVenda", venda.idVenda);

                var tabelaCardVenda = objCardVen.getDadosCartoesVenda(venda.idVenda, false);

                DataTable dtbParcsCardDaVenda = new DataTable();

                decimal vlr_parcela_tit;

                objCnts.deletacontas(venda.idVenda);

                string idcategoria = "";
                int nrParcelaCard = 0;
                int idCredDev = 0;
                int seqParcelaCard = 0;
              
                int partidaCntsPessoa = 0;

                vlr_parcela_tit = 0;
                Decimal vlrParc = 0;
                Decimal vlParcMoeda_Acres = 0;

                bool gerarcontaspagodinheiro = (pcontabil.dsGerarContasPagoDinheiro == 1 ? true : false);

                foreach (DataRow row in tabelaCardVenda.Rows)
                {
                    // Only cards with no payment recorded are rebuilt. Cards already paid keep
                    // their existing entries.
                    if (this.getPagamentosCartaoDaVenda(venda.idVenda, Convert.ToInt32(row["IdLancamento"]), false) == 0)
                    {

                        cParametrosContabeisFinanceiro paramContaFin = new cParametrosContabeisFinanceiro(objCnts.trasacao);
                        paramContaFin.addWhere("idempresa", venda.idEmpresa);
                        paramContaFin.addWhere("idpessoa", row["IdOperadora"]);
                        paramContaFin.CarregarObj();

                        cAgrupamentoPagamento objAGP = new cAgrupamentoPagamento(objCnts.trasacao);
                        objAGP.addWhere("idAgrupamentoPagamento", row["idAgrupamentoPagamento"]);
                        objAGP.CarregarObj();

                        // The card's current entries are removed before regenerating, so running
                        // this again does not duplicate instalments.
                        removeContasCartoesDaVenda(venda.idVenda, Convert.ToInt32(row["IdLancamento"]));

                        
                        idCredDev = 0;

                        // A payment without an operator is owed by the sale's client.
                        idCredDev = (row["IdOperadora"].Equals(System.DBNull.Value) ? venda.idCliente : Convert.ToInt32(row["IdOperadora"]));

                        // A filled, non-zero reimbursement account replaces the creditor with the
                        // company's nreembolsoRecep, even when an operator is present.
                        if (!String.IsNullOrEmpty(row["idcontareembolsos"].ToString()) && row["idcontareembolsos"].ToString() != "0")
                        {
                            cParametrosContabeis p = new cParametrosContabeis(objCnts.trasacao);
                            p.addWhere("idEmpresa", venda.idEmpresa);
                            p.Carregar();

                            idCredDev = p.getValorAsInt("nreembolsoRecep");
                        }



                        // This skip comes after removeContasCartoesDaVenda. A card without an
                        // operator, when cash accounts are off and tpconta is not 3, therefore
                        // loses its earlier entries and gets no new ones.
                        if (!gerarcontaspagodinheiro && (row["IdOperadora"].Equals(System.DBNull.Value) && row["tpconta"].ToString() != "3"))
                        {
                            continue;
                        }

                        // A zero count would make the decimal division below throw
                        // DivideByZeroException. It is reported as a readable message instead.
                        nrParcelaCard = Convert.ToInt32(row["nNumParcelas"]);
                        if (nrParcelaCard == 0)
                        {
                            throw new Exception($"#Cartão - <b>{row["dsRazao"]}</b> - Autorizaçào: {row["dsAutorizacao"]} não tem parcelas definida.");

                        }

                        var valor_bruto = Convert.ToDecimal(row["nValorLiquido"]);

                        vlrParc = Math.Round(valor_bruto / nrParcelaCard, 2);

                        objCardParc.addWhere("idLancamento", row["IdLancamento"]);

                        dtbParcsCardDaVenda = objCardParc.getParcelasdoCartao(row["IdLancamento"].ToString());

                        // If the card has no instalment rows yet, they are created from its due
                        // day and grouping category and then read back.
                        if (dtbParcsCardDaVenda.Rows.Count == 0)
                        {
                            objCardParc.GerarParcelasCartao(Convert.ToInt32(row["IdLancamento"]), idUsuarioSession, objCnts.trasacao, Convert.ToInt32(row["nDiaVencimentoCC"]), objAGP.tpCategoria, false);
                            dtbParcsCardDaVenda = objCardParc.getTodosRegistros(false);
                        }

                        objPes.addWhere("idPessoa", idCredDev);
                        objPes.Carregar();
                        idcategoria = objPes.getValorAsString("idCategoria");

                        
                        // The sequence restarts at 1 for every card.
                        seqParcelaCard = 0;

                        partidaCntsPessoa = getPartidaContasPessoa(idcategoria);
                        objTipCat.getValorAsInt("idtpcategoria");

                        //PERCORRE AS PARCELAS DO CARTÃO.
                        

                        foreach (DataRow linha in dtbParcsCardDaVenda.Rows)
                        {
                            vlr_parcela_tit = Convert.ToDecimal(linha["nValorParcela"]);
                            vlParcMoeda_Acres = vlr_parcela_tit;
                            // Zero-value instalments insert nothing and use up neither a sequence
                            // number nor nrParcela.
                            if (vlr_parcela_tit != 0)
                            {
                                //GERAÇÃO DE PARCELAS
                                objCnts.addCampo("idtitulo", venda.idVenda, true);
                                objCnts.addCampo("idvenda", venda.idVenda, true);
                                objCnts.addCampo("idsequenciaparcela", (seqParcelaCard = seqParcelaCard + 1), true);
                                objCnts.addCampo("idtptitulo", row["idtptitulo"], true);
                                objCnts.addCampo("idCartoesDaVenda", row["IdLancamento"], true);
                                objCnts.addCampo("idVencimentoParcela", linha["idVencimentoCartao"], true);
                                objCnts.addCampo("dtemissao", row["dDataEmissao"], true);
                                // A missing due date falls back to the sale's emission date.
                                objCnts.addCampo("dtvencimento", linha["dVencimento"].Equals(System.DBNull.Value) ? (object)venda.dDataEmissao : linha["dVencimento"], true);


                                // Conversion runs only for a foreign currency with a positive
                                // rate. Otherwise the currency amount equals the local instalment
                                // value.
                                if (Convert.ToInt32(row["idMoeda"]) > 1 && Convert.ToDecimal(row["nCambio"]) > 0)
                                {
                                    vlParcMoeda_Acres = funcoes.calculacambio(row["dsfatorconversaoinverso"].ToString(), Convert.ToDecimal(linha["nValorParcela"]), Convert.ToDecimal(row["nCambio"]), 3);
                                }

                                Decimal taxaCartaoParc = Convert.ToDecimal(row["nTaxaCC"]);

                                if (paramContaFin.dsGeraValorLiquido == "S")
                                {
                                    // The card fee is taken from each instalment and rounded to 2
                                    // decimals, so fees are summed per instalment, not per card.
                                    // For example, 33.33 at 2.5 % loses Math.Round(0.83325, 2) =
                                    // 0.83 and becomes 32.50. The currency amount is reduced on
                                    // its own with its own rounding.
                                    vlr_parcela_tit = vlr_parcela_tit - Math.Round(vlr_parcela_tit * taxaCartaoParc / 100, 2);
                                    vlParcMoeda_Acres = vlParcMoeda_Acres - Math.Round(vlParcMoeda_Acres * taxaCartaoParc / 100, 2);
                                }

                                // vlfatura carries the card's whole net value on every instalment.
                                // vltitulo carries the instalment's share.
                                objCnts.addCampo("vlfatura", row["nValorLiquido"], true);
                                objCnts.addCampo("vltitulo", vlr_parcela_tit, true);
                                // Local-currency cards store the same values in the currency
                                // columns.
                                if (Convert.ToInt32(row["idMoeda"]) > 1)
                                {
                                    objCnts.addCampo("vlfaturamo", row["nValorLiquidoMO"], true);
                                    objCnts.addCampo("vltitulomo", vlParcMoeda_Acres, true);
                                }
                                else
                                {
                                    objCnts.addCampo("vlfaturamo", row["nValorLiquido"], true);
                                    objCnts.addCampo("vltitulomo", vlr_parcela_tit, true);
                                }

                                objCnts.addCampo("idbanco", 1, true);
                                objCnts.addCampo("idcreddev", idCredDev, true);
                                objCnts.addCampo("idservico", venda.IdPacote, true);
                                objCnts.addCampo("idunidade", venda.idEmpresa, true);
                                objCnts.addCampo("idempresa", venda.idEmpresa, true);
                                objCnts.addCampo("naberfech", 0, true);
                                objCnts.addCampo("idmoeda", row["idMoeda"], true);

                                //Origem da Venda
                                if (venda.nSistema == cVendasEmissivo.EMISSIVO)
                                {

                                    // tpconta 3 is always stored as 2, whatever the sale's origin.
                                    if (row["tpconta"].ToString() == "3")
                                    {
                                        objCnts.addCampo("tpconta", 2, true);
                                    }
                                    else
                                    {
                                        objCnts.addCampo("tpconta", row["tpconta"], true);
                                    }
                                }
                                else
                                {
                                    // For sales from other systems, tpConta 0 skips the instalment
                                    // without inserting.
                                    if (Convert.ToInt32(row["tpConta"]) == 0)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        if (row["tpconta"].ToString() == "3")
                                        {
                                            objCnts.addCampo("tpconta", 2, true);
                                        }
                                        else
                                        {
                                            objCnts.addCampo("tpconta", row["tpconta"], true);
                                        }
                                    }
                                }


                                // Payments without an operator post to the account of the CLI
                                // category, and that category must exist. Others post to the
                                // account derived from the creditor's category.
                                if (row["IdOperadora"].Equals(System.DBNull.Value))
                                {

                                    objTipCat.AllClean();
                                    objTipCat.addWhere("siglatpcategoria", "CLI");
                                    objTipCat.Carregar();
                                    if (!objTipCat.temregistro)
                                    {
                                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria ENTRADAS/A VISTA");
                                    }
                                    objCnts.addCampo("idPartida", objTipCat.getValor("idcontacontabil"), true);
                                    objCnts.addCampo("dsnfautorizacao", row["dsAutorizacao"], true);
                                }
                                else
                                {
                                    objCnts.addCampo("idPartida", partidaCntsPessoa.ToString(), true);
                                    // With no authorization, the payer's CPF/CNPJ and the cheque
                                    // number identify the entry.
                                    if (string.IsNullOrEmpty(row["dsAutorizacao"].ToString()))
                                    {
                                        objCnts.addCampo("dsnfautorizacao", row["dscpfcnpj"].ToString() + " " + linha["nrcheque"].ToString(), true);
                                    }
                                    else
                                    {
                                        objCnts.addCampo("dsnfautorizacao", row["dsAutorizacao"].ToString() + " " + linha["nrcheque"].ToString(), true);
                                    }

                                }
                                objCnts.addCampo("idcentrocusto", venda.idCentroCusto, true);


                                //Ajustando mumerador de CONTARECEBER CASO JÁ EXISTA UM NUMERO NA BASE DE DADOS
                                objCntAux.addWhere("idtitulo", venda.idVenda);
                                objCntAux.addWhere("nrparcelas", nrParcela);
                                objCntAux.Carregar();
                                while (objCntAux.temregistro)
                                {
                                    objCntAux.WhereClean();
                                    objCntAux.addWhere("idtitulo", venda.idVenda);
                                    objCntAux.addWhere("nrparcelas", (nrParcela = nrParcela + 1));
                                    objCntAux.Carregar();
                                }


                                objCnts.addCampo("idparcela", nrParcela, true);
                                objCnts.addCampo("nrparcelas", nrParcela, true);
                                objCnts.Insert(idUsuarioSession);

                                // The number just inserted is taken, so the next search starts
                                // after it.
                                nrParcela = nrParcela + 1;

                                objCnts.AllClean();
                                objTipCat.AllClean();
                                objCntAux.AllClean();
                            }

                        }
                    }
                    objCardParc.AllClean();
                    objPes.AllClean();

                }

            }
            catch (Exception e)
            {
                // Callers get only the original message. The exception type becomes Exception.
                throw new Exception(e.Message);
            }

            // The caller can pass this value on so later payables continue the same numbering.
            return nrParcela;
        }


        /// <summary>
        /// Creates one payable per sale item with a non-zero pass-on commission, skipping cancelled
        /// items and items already paid. It returns the next free nrParcela.
        /// </summary>
        public int gerarContasRepasse(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int nSistema, string gerarcontasnamoeda, int idseqitens, string dtVencimentoRepasse, string provisionarRepasseContas, int nComRepasse, int idReembolsoReceptivo = 0)
        {
           

            cContas objCnts = new cContas(this.trasacao);
            cTipoCategoria objTipCat = new cTipoCategoria(this.trasacao);
            cContas objCntAux = new cContas(this.trasacao);
            cTipoTituloServico objTtitulo_serv = new cTipoTituloServico(this.trasacao);

            string paxprincipal = paxPrincipalReceptivo(venda.idVenda);

            decimal vlrTotrepasse = 0;
            int item_seq = 0;

            foreach (System.Data.DataRow linha in listaItens.Rows)
            {
                // Refund rows never create pass-on payables.
                if (linha["TIPOVENDA"].ToString() == "REEMBOLSO")
                {
                    continue;
                }

                // idseqitens is used only here. Any non-zero value reprocesses every processed
                // item, not just the one with that sequence.
                if (linha["PROCESSADA"].ToString() == "1" && idseqitens == 0)
                {
                    continue;
                }


                // System 1 uses the item total. Other systems multiply the commission by quantity,
                // for example 12.50 × 4 = 50.00.
                if (nSistema == 1)
                {
                    vlrTotrepasse = Convert.ToDecimal(linha["NTOTALREPASSE"]);
                }
                else
                {
                    vlrTotrepasse = (Convert.ToDecimal(linha["NCOMISSAOREPASSE"]) * Convert.ToInt32(linha["NQUANTIDADE"]));
                }

                item_seq = Convert.ToInt32(linha["IDSEQITENS"]);

                // The old FATPAGARREPASSE payable and its refund entries are removed only while
                // the item has no recorded payment. Once a payment exists, the old payable stays
                // and the condition below inserts nothing.
                var lancado = GetPagamentoRepasse(venda.idVenda, item_seq);

                if (lancado == 0)
                {
                    //REMOVE A CONTA DO FINANCEIRO CASO JÁ EXISTA
                    objCnts.AllClean();
                    objCnts.addWhere("idvenda", venda.idVenda);
                    objCnts.addWhere("idseqitens", item_seq);
                    objCnts.addWhere("dsoperacao", "FATPAGARREPASSE");
                    objCnts.Delete(idUsuarioSession);

                    removeLanctosContasItemReembolso(venda.idVenda, linha["IDITEM"].ToString(), "FATPAGARREPASSE");
                }

                var idstatusSrv = !String.IsNullOrEmpty(linha["IDSTATUSSERVICO"].ToString()) ? Convert.ToInt32(linha["IDSTATUSSERVICO"]) : 0;
                // An item with status 4 still has its unpaid payable deleted above, but no new one
                // is made. An empty status counts as 0.
                if (idstatusSrv != 4 && vlrTotrepasse != 0 && lancado == 0) // VERIFICA SE O SERVIÇO NÃO ESTÁ CANCELADO E SE O VALOR DE REPASSE É DIFERENTE DE 0 E SE AINDA NÃO EXISTE CONTAS PARA O LANÇAMENTO SENDO GERADO OU JÁ GERADO NO FINANCEIRO
                {
                    objCnts.AllClean();
                    // CAMPOS PARA GERAÇÃO DO REPASSE
                    objCnts.addCampo("idtitulo", venda.idVenda, true);
                    objCnts.addCampo("idvenda", venda.idVenda, true);
                    objCnts.addCampo("idseqitens", item_seq, true);
                    objCnts.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);

                    // A negative pass-on is stored as a positive amount with tpconta 1. For
                    // example, -30 becomes 30.
                    if (vlrTotrepasse < 0)
                    {
                        objCnts.addCampo("tpconta", 1, true);
                        vlrTotrepasse = vlrTotrepasse * -1;
                    }
                    else
                    {
                        objCnts.addCampo("tpconta", 2, true);
                    }

                    if (nSistema == 1)
                    {
                        objCnts.addCampo("idunidade", linha["IDUNIDADE"], true);
                        objCnts.addCampo("idempresa", linha["IDUNIDADE"], true);

                        // An empty date leaves the field unset.
                        if (!string.IsNullOrEmpty(linha["DATAAPRESENTACAO"].ToString()))
                        {
                            objCnts.addCampo("dtvencimento", Convert.ToDateTime(linha["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                        }

                        if (!String.IsNullOrEmpty(linha["DDATARESERVA"].ToString()))
                        {
                            objCnts.addCampo("dtemissao", Convert.ToDateTime(linha["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                        }


                    }
                    else
                    {
                        objCnts.addCampo("idunidade", venda.idEmpresa, true);
                        objCnts.addCampo("idempresa", venda.idEmpresa, true);

                        objCnts.addCampo("dtemissao", venda.dDataEmissao, true);

                        if (!String.IsNullOrEmpty(dtVencimentoRepasse))
                        {
                            // The string is parsed with the current culture and stored as
                            // yyyy-MM-dd.
                            objCnts.addCampo("dtvencimento", Convert.ToDateTime(dtVencimentoRepasse).ToString("yyyy-MM-dd"), true);
                        }
                        else
                        {
                            objCnts.addCampo("dtvencimento", venda.dDataEmissao, true);
                        }
                    }

                    // In this branch the currency amounts keep the sign of NCOMISSAOREPASSEMO.
                    // Only vlrTotrepasse was made positive above.
                    if (gerarcontasnamoeda == "1")
                    {
                        objCnts.addCampo("idmoeda", linha["idMoeda"], true);
                        objCnts.addCampo("vlfaturamo", Convert.ToDecimal(linha["NCOMISSAOREPASSEMO"]) * Convert.ToInt32(linha["NQUANTIDADE"]), true);
                        objCnts.addCampo("vltitulomo", Convert.ToDecimal(linha["NCOMISSAOREPASSEMO"]) * Convert.ToInt32(linha["NQUANTIDADE"]), true);
                        objCnts.addCampo("vlfatura", vlrTotrepasse, true);
                        objCnts.addCampo("vltitulo", vlrTotrepasse, true);
                    }
                    else
                    {
                        objCnts.addCampo("idmoeda", 1, true);
                        objCnts.addCampo("vlfaturamo", vlrTotrepasse, true);
                        objCnts.addCampo("vltitulomo", vlrTotrepasse, true);
                        objCnts.addCampo("vlfatura", vlrTotrepasse, true);
                        objCnts.addCampo("vltitulo", vlrTotrepasse, true);
                    }

                    objCnts.addCampo("dsobservacao", paxprincipal, true);
                    objCnts.addCampo("idbanco", 1, true);
                    objCnts.addCampo("idcreddev", venda.idCliente, true);
                    objCnts.addCampo("idservico", venda.IdPacote, true);
                    objCnts.addCampo("naberfech", 0, true);
                    objCnts.addCampo("idtptitulo", 2, true);
                    objCnts.addCampo("idcategoria", 1, true);
                    objCnts.addCampo("dsoperacao", "FATPAGARREPASSE", true);

                    // Category 1 must exist, or the whole payable fails.
                    objTipCat.addWhere("idtpcategoria", 1);
                    objTipCat.Carregar();

                    if (!objTipCat.temregistro)
                    {
                        throw new Exception("Não foi possível encontrar a conta contabil para a categoria 1");
                    }
                    objCnts.addCampo("idPartida", objTipCat.getValor("idcontacontabil"), true);
                    objCnts.addCampo("idcentrocusto", venda.idCentroCusto, true);

                    // Any value other than "0", null included, turns on provision.
                    var flProvisao = provisionarRepasseContas != "0";

                    //Ajustando mumerador de CONTARECEBER CASO JÁ EXISTA UM NUMERO NA BASE DE DADOS
                    objCntAux.addWhere("idtitulo", venda.idVenda);
                    objCntAux.addWhere("nrparcelas", nrParcela);
                    objCntAux.Carregar();
                    while (objCntAux.temregistro)
                    {
                        objCntAux.WhereClean();
                        objCntAux.addWhere("idtitulo", venda.idVenda);
                        objCntAux.addWhere("nrparcelas", (nrParcela = nrParcela + 1));
                        objCntAux.Carregar();
                    }

                    objCnts.addCampo("idparcela", nrParcela, true);
                    objCnts.addCampo("nrparcelas", nrParcela, true);

                    // A provisioned payable is flagged and offset against nComRepasse.
                    if (flProvisao)
                    {
                        objCnts.addCampo("flprovisao", 1, true);
                        objCnts.addCampo("idcontrapartida", nComRepasse, true);
                    }

                    objCnts.Insert(idUsuarioSession);
                    nrParcela = nrParcela + 1;

                    objCnts.AllClean();
                    objTipCat.AllClean();
                    objCntAux.AllClean();
                    // For a refund, the payable also gets a ledger entry in the original
                    // direction, linked through objCnts.chave.
                    if (idReembolsoReceptivo > 0)
                    {
                        this.gerarLancamentoRepasseOriginal(idReembolsoReceptivo, idUsuarioSession, objCnts.chave, true);
                    }
                }
            }

            return nrParcela;
        }
        /// <summary>
        /// The ledger account of a person's category: idcategoria holds the person's category
        /// siglas joined by '-'; the first one found in tipocategoria gives the account (0 for none).
        /// </summary>
        public int getPartidaContasPessoa(string idcategoria)
        {
            foreach (string sigla in (idcategoria ?? "").Split('-'))
            {
                object conta = executaEscalar("SELECT TOP 1 idcontacontabil FROM tipocategoria WHERE siglatpcategoria = @sigla", false,
                    new SqlParameter("@sigla", sigla.Trim()));
                if (conta != null && conta != DBNull.Value)
                    return Convert.ToInt32(conta);
            }
            return 0;
        }

        /// <summary>
        /// Posts one ledger entry for the pass-on commission of a refund's items. Only the first
        /// row returned is used. The query excludes sales in situation 3 and items with no pass-on.
        /// The amount is the absolute value of commission times quantity.
        /// </summary>
        public void gerarLancamentoRepasseOriginal(int idReembolsoReceptivo, int idusuario, int idconta, bool original)
        {
            string sql = string.Format(@"select i.idunidade m,i.idunidade ,
                            i.DDATARESERVA, i.DATAAPRESENTACAO,
                            'VENDA Nº '+CAST(i.idvenda as varchar(10)) +'-'+cast(i.idseqitens as varchar(10))+', COMISSAO REPASSE ' as dsComplemento,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) < 0 THEN (NCOMISSAOREPASSE*NQUANTIDADE) *-1 ELSE (NCOMISSAOREPASSE*NQUANTIDADE)  END vlvalor,
                            ct.idcontacontabil,
                            nComRepasse ,
                            0 as idExterno,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) > 0 then 'D' else 'C' end as dsOperacao ,
                            'S' as sistemaGerou,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) < 0 THEN (NCOMISSAOREPASSE*NQUANTIDADE) *-1 ELSE (NCOMISSAOREPASSE*NQUANTIDADE)  END vlvalormo,
                            vm.idvenda,
                            vm.IdPacote,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) < 0 THEN (NCOMISSAOREPASSE*NQUANTIDADE) *-1 ELSE (NCOMISSAOREPASSE*NQUANTIDADE)  END vlvalormoeda,
                            1 as idMoeda,
                            'FATPAGARREPASSE' as dsOperacaoContas,
                            i.iditem
                        FROM VENDAITENS I
                        JOIN VENDAMES VM ON VM.IDVENDA = I.IDVENDA
                        join parametroscontabeis pc on pc.idunidade = i.idunidade
                        join contascontabeis ct on ct.idcontacontabil = pc.nComRepasse 
                        WHERE VM.nSituacao <> 3 
                        AND I.iditem in(select iditem from reembolsosreceptivos_itens WHERE idreembolsosreceptivos = {0} group by iditem)
                        and i.ncomissaorepasse <> 0 ", idReembolsoReceptivo);

            var dr = this.executaQuerySqlList(sql);
            cLancamentos obj = new cLancamentos(this.trasacao);

            if (dr.Any())
            {
                obj.addCampo("idunidade", dr[0]["idunidade"].ToString(), true);
                obj.addCampo("idempresa", dr[0]["idunidade"].ToString(), true);
                // Both dates must be non-null, or Convert.ToDateTime throws.
                obj.addCampo("dtmovimento", Convert.ToDateTime(dr[0]["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                obj.addCampo("dtCompetencia", Convert.ToDateTime(dr[0]["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                obj.addCampo("dscomplemento", dr[0]["dsComplemento"].ToString(), true);
                // The value is written as text with a dot separator, since ToString can yield a
                // comma under the current culture.
                obj.addCampo("vlvalor", dr[0]["vlvalor"].ToString().Replace(",", "."), true);
                obj.addCampo("idcontacontabil", dr[0]["idcontacontabil"].ToString(), true);
                obj.addCampo("idreduzido", dr[0]["nComRepasse"].ToString(), true);
                obj.addCampo("idexterno", dr[0]["idExterno"].ToString(), true);
                // The direction comes from original (D, otherwise C). The query's dsOperacao
                // column is not used.
                if (original)
                    obj.addCampo("dsoperacao", "D", true);
                else
                    obj.addCampo("dsoperacao", "C", true);

                obj.addCampo("dssistemagerou", dr[0]["sistemaGerou"].ToString(), true);
                obj.addCampo("vlvalormo", dr[0]["vlvalormo"].ToString().Replace(",", "."), true);
                obj.addCampo("idvenda", dr[0]["idvenda"].ToString(), true);
                obj.addCampo("idpacote", dr[0]["IdPacote"].ToString(), true);
                obj.addCampo("idlancamentodavenda", dr[0]["idvenda"].ToString(), true);
                obj.addCampo("vlvalormoeda", dr[0]["vlvalormoeda"].ToString().Replace(",", "."), true);
                obj.addCampo("idmoeda", dr[0]["idMoeda"].ToString(), true);
                obj.addCampo("dsoperacaocontas", dr[0]["dsOperacaoContas"].ToString(), true);
                obj.addCampo("idItem", dr[0]["iditem"].ToString(), true);
                obj.addCampo("idconta", idconta, true);
                obj.addCampo("idreembolsopago", idReembolsoReceptivo, true);

                obj.Insert(Convert.ToInt32(idusuario));
                obj.AllClean();
            }
        }
        /// <summary>
        /// Posts the company-commission counterpart for a refund's items, using only the first row.
        /// Categories A and H use commission times quantity. Others use total minus net, guide,
        /// parking, stop and rescue, for example 500 − 380 − 20 − 0 − 0 − 0 = 100. Rows worth 0 are
        /// filtered out.
        /// </summary>
        public void gerarLancamentoFornecedorOriginal(int idReembolsoReceptivo, int idusuario, int idconta, bool original)
        {
            string sql = string.Format(@"select * from (
                            select i.idunidade idunidade,i.idunidade idempresa,
                            i.DDATARESERVA, i.DATAAPRESENTACAO,
                            'VENDA Nº '+CAST(i.idvenda as varchar(10)) +'-'+cast(i.idseqitens as varchar(10))+', COMISSAO ITEM ' dscomplemento,
                            CASE WHEN S.dsCateg = 'A' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            WHEN S.dsCateg ='H' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            ELSE  I.NTOTALITEM - NTOTALNET - VLGUIA - VLESTACIONAMENTO - VLPARADA - VLRESGATE END vlvalor,
                            ct.idcontacontabil,
                            s.ncontacon,
                            0 idpessoa,
                            CASE WHEN (NCOMISSAOREPASSE*NQUANTIDADE) > 0 then 'C' else 'D' end  dsoperacao,
                            'S' dssistemagerou,
                            CASE WHEN S.dsCateg = 'A' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            WHEN S.dsCateg ='H' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            ELSE  I.NTOTALITEM - NTOTALNET - VLGUIA - VLESTACIONAMENTO - VLPARADA - VLRESGATE END vlvalormo,
                            vm.idvenda idvenda,
                            vm.IdPacote,
                            vm.idvenda idlancamentovenda,
                            CASE WHEN S.dsCateg = 'A' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            WHEN S.dsCateg ='H' THEN NCOMISSAOEMPRESA *NQUANTIDADE
                            ELSE  I.NTOTALITEM - NTOTALNET - VLGUIA - VLESTACIONAMENTO - VLPARADA - VLRESGATE END vlvalormoeda,
                            1 idmoeda,
                            'FATCOMISSAOITEM' dsoperacaocontas,                           
                            i.iditem
                            FROM VENDAITENS I
                            JOIN VENDAMES VM ON VM.IDVENDA = I.IDVENDA
                            join servicos s on s.IdServico = i.IDSERVICO
                            join contascontabeis ct on ct.idcontacontabil = s.ncontacon
                            WHERE VM.nSituacao <> 3 
                            AND I.iditem in(select iditem from reembolsosreceptivos_itens WHERE idreembolsosreceptivos = {0}  group by iditem)
                            ) as t
                            where vlvalor <> 0 ", idReembolsoReceptivo);

            var dr = this.executaQuerySqlList(sql);
            cLancamentos obj = new cLancamentos(this.trasacao);

            if (dr.Any())
            {
                obj.addCampo("idunidade", dr[0]["idunidade"].ToString(), true);
                obj.addCampo("idempresa", dr[0]["idempresa"].ToString(), true);
                obj.addCampo("dtmovimento", Convert.ToDateTime(dr[0]["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                obj.addCampo("dtCompetencia", Convert.ToDateTime(dr[0]["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                obj.addCampo("dscomplemento", dr[0]["dscomplemento"].ToString(), true);
                obj.addCampo("vlvalor", dr[0]["vlvalor"].ToString().Replace(",", "."), true);
                obj.addCampo("idcontacontabil", dr[0]["idcontacontabil"].ToString(), true);
                obj.addCampo("idreduzido", dr[0]["ncontacon"].ToString(), true);
                // The query always returns 0 for idpessoa.
                obj.addCampo("idexterno", dr[0]["idpessoa"].ToString(), true);
                // The direction is the reverse of gerarLancamentoRepasseOriginal: C when original,
                // otherwise D.
                if (original)
                    obj.addCampo("dsoperacao", "C", true);
                else
                    obj.addCampo("dsoperacao", "D", true);

                obj.addCampo("dssistemagerou", dr[0]["dssistemagerou"].ToString(), true);
                obj.addCampo("vlvalormo", dr[0]["vlvalormo"].ToString().Replace(",", "."), true);
                obj.addCampo("idvenda", dr[0]["idvenda"].ToString(), true);
                obj.addCampo("idpacote", dr[0]["IdPacote"].ToString(), true);
                obj.addCampo("idlancamentodavenda", dr[0]["idlancamentovenda"].ToString(), true);
                obj.addCampo("vlvalormoeda", dr[0]["vlvalormoeda"].ToString().Replace(",", "."), true);
                obj.addCampo("idmoeda", dr[0]["idmoeda"].ToString(), true);
                obj.addCampo("dsoperacaocontas", dr[0]["dsoperacaocontas"].ToString(), true);
                obj.addCampo("idItem", dr[0]["iditem"].ToString(), true);
                obj.addCampo("idconta", idconta, true);
                obj.addCampo("idreembolsopago", idReembolsoReceptivo, true);

                obj.Insert(Convert.ToInt32(idusuario));
                obj.AllClean();
            }
        }
    }
}
