using System;
using System.Linq;
using System.Data;
using System.Web;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {

        /// <summary>
        /// Turns a confirmed sale into accounting entries. nrParcela is passed through every
        /// generator, and each one returns the next installment number it leaves free. When
        /// idseqitens is above zero, only that item is read, and the whole-sale block below is
        /// skipped. When flrecptivo is true, the method returns early, so the balance check and the
        /// unit update never run.
        /// </summary>
        public void gerarContasVenda(cVendasEmissivo venda, int idUsuarioSession, bool flrecptivo = false, int idseqitens = 0, string vpromotorfixo = "0")
            {

                cParametrosContabeis param = new cParametrosContabeis(trasacao);
                param.carregarParametros(venda.idEmpresa);
                cVendaItensEmissivo venditens = new cVendaItensEmissivo(trasacao);

                string strSQL = string.Format("select i.*,(select top(1) dssobrenome + ' / ' + dsNome   from VendaPax Vp  where Vp.idvenda = i.idvenda\r\n            and i.idseqitens = vp.idSeqItens) as PaxPrincipal from vendaitens i where i.idvenda = {0} ", venda.idVenda);
                if (idseqitens > 0)
                {
                    strSQL += string.Format(" and i.idseqitens = {0} ", idseqitens);
                }

                DataTable listaItens = venditens.executaQuerySql(strSQL, false);


                // Each parameter keeps the default shown when its row is missing. A missing
                // flprepagamento therefore still generates prepayment entries.
                string flPagamentoPre = "0";
                cParametros pPrepagamento = new cParametros();
                pPrepagamento.addWhere("nmparametro", "flprepagamento");
                pPrepagamento.Carregar();
                if (pPrepagamento.temregistro)
                {
                    flPagamentoPre = pPrepagamento.getValorAsString("vlparametro");
                }

                string lancRepastePorTabelaCV = "0";
                cParametros pLancRepastePorTabelaCV = new cParametros();
                pLancRepastePorTabelaCV.addWhere("nmparametro", "faturadotabelacv");
                pLancRepastePorTabelaCV.Carregar();
                if (pLancRepastePorTabelaCV.temregistro)
                {
                    lancRepastePorTabelaCV = pLancRepastePorTabelaCV.getValorAsString("vlparametro");
                }

                // With the default "2" and faturadotabelacv "0", no repasse is generated for the
                // whole sale.
                string tpVlFaturadoCv = "2";
                cParametros pTpVlFaturadoCv = new cParametros();
                pTpVlFaturadoCv.addWhere("nmparametro", "tipovalores");
                pTpVlFaturadoCv.Carregar();
                if (pTpVlFaturadoCv.temregistro)
                {
                    tpVlFaturadoCv = pTpVlFaturadoCv.getValorAsString("vlparametro");
                }

                string pMoedaSistema = "0";
                cParametros pMMoedaSistema = new cParametros();
                pMMoedaSistema.addWhere("nmparametro", "gerarcontasnamoeda");
                pMMoedaSistema.Carregar();
                if (pMMoedaSistema.temregistro)
                {
                    pMoedaSistema = pMMoedaSistema.getValorAsString("vlparametro");
                }

                string pvalorNetEmissivo = "0";
                cParametros pvalornetEmi = new cParametros();
                pvalornetEmi.addWhere("nmparametro", "gerarcontasvalornetemissivo");
                pvalornetEmi.Carregar();
                if (pvalornetEmi.temregistro)
                {
                    pvalorNetEmissivo = pvalornetEmi.getValorAsString("vlparametro");
                }
                string pDespesas = "0";
                cParametros pDes = new cParametros();
                pDes.addWhere("nmparametro", "provisionarcontasdespesasdavenda");
                pDes.Carregar();
                if (pDes.temregistro)
                {
                    pDespesas = pDes.getValorAsString("vlparametro");
                }


                int nrParcela = 1;

                if (idseqitens == 0)
                {
                    // Sale installments are skipped when repasse is billed through the CV table or
                    // when nSistema is 1.
                    if (lancRepastePorTabelaCV != "1" && venda.nSistema != 1)
                    {
                        nrParcela = gerarContasParcelasVenda(venda, nrParcela, idUsuarioSession, pDespesas, param.nComRepasse);
                    }
                    nrParcela = gerarContasBonusVenda(venda, nrParcela, listaItens, param, idUsuarioSession, pMoedaSistema, lancRepastePorTabelaCV);
                    nrParcela = gerarContasIRRFVenda(venda, nrParcela, listaItens, param, idUsuarioSession, pMoedaSistema);
                    nrParcela = gerarContasIOFVenda(venda, nrParcela, listaItens, param, idUsuarioSession, pMoedaSistema);

                    if (pvalorNetEmissivo == "1")
                    {
                        nrParcela = gerarContasValorNetEmissivo(venda, nrParcela, listaItens, idUsuarioSession, idseqitens);
                    }


                    if (flPagamentoPre != "1")
                    {
                        nrParcela = gerarContasPrePagamento(venda, nrParcela, listaItens, param, idUsuarioSession, pMoedaSistema);
                    }

                    if (lancRepastePorTabelaCV == "0" && tpVlFaturadoCv == "2")
                    {
                        // When repasse is not billed through the CV table and tipovalores is "2",
                        // card installments are numbered from 30 onward, whatever number the
                        // earlier generators returned.
                        nrParcela = 30;
                    }
                    nrParcela = gerarContasParcelasCartao(venda, nrParcela, param, idUsuarioSession);

                    if (!flrecptivo)
                    {
                        nrParcela = gerarContasComissaoPromotor(venda, nrParcela, listaItens, param, idUsuarioSession, pMoedaSistema, vpromotorfixo);
                    }
                    if (flrecptivo)
                    {
                        nrParcela = gerarContasComissaoEmissor(venda, nrParcela, listaItens, idUsuarioSession, idseqitens, "EMISSOR");
                    }

                    // Repasse for the whole sale is generated only when tipovalores is "0" or
                    // faturadotabelacv is "1".
                    if (tpVlFaturadoCv == "0" || lancRepastePorTabelaCV == "1")
                    {
                        //data da emissão
                        string vencimentoRepasse = "dataemissao"; //data do vencimento do repasse, opções são: dataemissao, ultimaparcela
                        cParametros pParam = new cParametros();
                        pParam.addWhere("nmparametro", "vencimentorepasse");
                        pParam.Carregar();
                        if (pParam.temregistro)
                        {
                            vencimentoRepasse = pParam.getValorAsString("vlparametro");
                        }
                        string ultimoVencimentoCV = "";
                        if (vencimentoRepasse == "ultimaparcela")
                        {
                            // For "ultimaparcela", the due date is the latest card installment in
                            // client-category groupings. If there are none, it is the latest card
                            // installment of any grouping. With no card installments at all, it
                            // stays an empty string.
                            strSQL = string.Format("(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento\r\n                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} and ag.tpCategoria = 'CLI' )", venda.idVenda);
                            ultimoVencimentoCV = (string)executaEscalar(strSQL, false);
                            if (String.IsNullOrEmpty(ultimoVencimentoCV))
                            {
                                strSQL = string.Format("(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento\r\n                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} )", venda.idVenda);
                                ultimoVencimentoCV = (string)executaEscalar(strSQL, false);
                            }

                        }


                        nrParcela = gerarContasRepasse(venda, nrParcela, listaItens, idUsuarioSession,
                            venda.nSistema, pMoedaSistema, idseqitens, ultimoVencimentoCV, pDespesas, param.nComRepasse);
                    }
                }
                // In the receptive path, the repasse gets an empty due date, and supplier,
                // billed-item, extra-seller and promoter entries follow in this order before
                // returning.
                if (flrecptivo == true)
                {
                    nrParcela = gerarContasRepasse(venda, nrParcela, listaItens, idUsuarioSession,
                            venda.nSistema, pMoedaSistema, idseqitens, "", pDespesas, param.nComRepasse);
                    nrParcela = gerarContasItensReceptivoFornecedor(venda, nrParcela, listaItens, idUsuarioSession, idseqitens);
                    nrParcela = gerarContasVendaItensFaturado(venda, nrParcela, listaItens, idUsuarioSession);
                    nrParcela = gerarContasVendedorExtra(venda, nrParcela, listaItens, idUsuarioSession);

                    nrParcela = gerarContasComissaoPromotor(venda, nrParcela, listaItens, param, idUsuarioSession, pMoedaSistema, vpromotorfixo);
                    gerarUpdateClienteContas(venda.idCliente, venda.idVenda);
                    gerarUpdateVendaItensProcessada(venda.idVenda);
                    return;
                }
                else
                {
                    // The rounded installment total must equal credit paid minus repasse minus
                    // billing difference. For example, 1000.00 paid, 200.00 repasse and 0.00
                    // difference require installments totalling 800.00. This check only applies
                    // when faturadotabelacv is "0", and it also runs when a single item is
                    // processed.
                    if (Math.Round(conferirContasParcelasVenda(venda), 2) != Math.Round((venda.nPagoCreditoLoja - venda.nValorRepasse - venda.DifFaturamento), 2) && lancRepastePorTabelaCV == "0")
                    {
                        throw new Exception("#Valores Distribuidos no parcelamento da venda, não confere com o contas, refaça a açao [Distruibir Parcelas]");
                    }

                    // Business units are updated only when the whole sale is processed.
                    if (idseqitens == 0)
                    {
                        gerarUpdateUnidades(venda.idEmpresa, venda.idVenda);
                    }

                }

            }



        /// <summary>
        /// Creates or updates one FATPAGARITEM payable or receivable per sale item for the supplier
        /// net value minus prepayment. Returns the next free installment number.
        /// </summary>
        public int gerarContasValorNetEmissivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens, int idUsuarioSession, int idseqitens)
        {

            int idSeqItens = 0;
            decimal vlpagototalfornecedor = 0; //vlpago total do fornecedor (vltitulo). Por causa da moeda
            decimal vlfatura = 0; //vl fatura do fornecedor
            cContas contas = new cContas(trasacao);
            cTipoCategoria tpcategoria = new cTipoCategoria(trasacao);
            cContas lstcontas = new cContas(trasacao);
            cTipoTituloServico tpTituloServico = new cTipoTituloServico(trasacao);
            cServicos oServico = new cServicos(trasacao);
            cPagamentos oParcelaVenda = new cPagamentos(trasacao);

            // The principal passenger's name becomes the observation on every entry this method
            // writes.
            cPaxReceptivo oPaxPrincipal = new cPaxReceptivo(trasacao);
            oPaxPrincipal.addWhere("idvenda", venda.idVenda);
            oPaxPrincipal.addWhere("flprincipal", "SIM");
            oPaxPrincipal.CarregarObj();
            string nmPaxPrincipal = oPaxPrincipal.nmPax;

            foreach (DataRow EmissorItem in listaItens.Rows)
            {
                //Executado somente quando for o total da venda
                if (EmissorItem["PROCESSADA"].ToString() == "1" && idseqitens == 0)
                {
                    continue;
                }
                else
                {
                    idSeqItens = (int)EmissorItem["IDSEQITENS"];
                    contas.WhereClean();
                    contas.addWhere("idvenda", venda.idVenda);
                    contas.addWhere("idseqitens", idSeqItens);
                    contas.addWhere("dsoperacao", "FATPAGARITEM");
                    DataTable contasJaGeradas = contas.getTodosRegistros(false);
                    // When the item already has a FATPAGARITEM account, the first one found is
                    // updated in place instead of inserting a second one.
                    int idContaExistente = 0;
                    if (contasJaGeradas.Rows.Count > 0)
                    {
                        idContaExistente = Convert.ToInt32(contasJaGeradas.Rows[0]["idconta"].ToString());
                    }

                    // An item that already has a receptive supplier payment but no FATPAGARITEM
                    // account is left untouched.
                    if (getPagamentoItemReceptivoFornecedor(venda.idVenda, idSeqItens) != 0 && idContaExistente <= 0)
                    {
                        continue;
                    }
                    oServico.AllClean();
                    oServico.addWhere("idservico", EmissorItem["IDSERVICO"].ToString());
                    oServico.CarregarObj();
                    // vlfatura uses the billing-currency (COB) columns, and vlpagototalfornecedor
                    // uses the system-currency columns. For example, NTOTALNET 1500 minus
                    // NVALORPREPAGTO 500 gives a vltitulo of 1000, while 300 minus 100 in COB
                    // gives a vltitulomo of 200.
                    vlfatura = Convert.ToDecimal(EmissorItem["NTOTALNETCOB"]) - Convert.ToDecimal(EmissorItem["NVALORPREPAGTOCOB"]);
                    vlpagototalfornecedor = Convert.ToDecimal(EmissorItem["NTOTALNET"]) - Convert.ToDecimal(EmissorItem["NVALORPREPAGTO"]);

                    // Only when no account exists are the item's earlier receptive supplier
                    // entries removed, before the new one is inserted.
                    if (idContaExistente == 0)
                    {
                        removeContasItensReceptivoFornecedor(venda.idVenda, idSeqItens);
                    }

                    if (vlpagototalfornecedor != 0)
                    {

                        contas.addCampo("idtitulo", venda.idVenda);
                        contas.addCampo("idvenda", venda.idVenda);
                        contas.addCampo("idseqitens", idSeqItens);
                        contas.addCampo("dsnfautorizacao", venda.nNotaFiscal);
                        contas.addCampo("idunidade", EmissorItem["IDUNIDADE"]);
                        contas.addCampo("idempresa", EmissorItem["IDUNIDADE"]);
                        contas.addCampo("dtemissao", Convert.ToDateTime(EmissorItem["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));
                        contas.addCampo("dtvencimento", Convert.ToDateTime(EmissorItem["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));
                        contas.addCampo("idmoeda", EmissorItem["IDMOEDACOB"]);
                        // A negative net value is stored as a positive amount with tpconta 1, and
                        // a positive one with tpconta 2. For example, -250 becomes vltitulo 250
                        // with tpconta 1. A zero net value creates no entry.
                        if (vlpagototalfornecedor < 0)
                        {
                            contas.addCampo("vlfaturamo", vlfatura * -1);
                            contas.addCampo("vltitulomo", vlfatura * -1);
                            contas.addCampo("vlfatura", vlpagototalfornecedor * -1);
                            contas.addCampo("vltitulo", vlpagototalfornecedor * -1);
                            contas.addCampo("tpconta", 1);
                        }
                        else
                        {
                            contas.addCampo("vlfaturamo", vlfatura);
                            contas.addCampo("vltitulomo", vlfatura);
                            contas.addCampo("vlfatura", vlpagototalfornecedor);
                            contas.addCampo("vltitulo", vlpagototalfornecedor);
                            contas.addCampo("tpconta", 2);
                        }
                        contas.addCampo("dsobservacao", nmPaxPrincipal);
                        contas.addCampo("idbanco", venda.idbanco);
                        contas.addCampo("idcreddev", EmissorItem["IDFORNECEDOR"]);

                        contas.addCampo("idservico", venda.IdPacote);
                        contas.addCampo("naberfech", 0);
                        //tipo titulo 1 à 1. Por isso idtitulo é igual a idVenda, idseqitens não deve ser utilizado.
                        int tptitulo = 1;
                        contas.addCampo("idtptitulo", tptitulo);

                        //Categoria de conta que representa o item da venda. (Devolutivo/Hotel/Aer)
                        contas.addCampo("idcategoria", 8);
                        contas.addCampo("dsnfautorizacao", EmissorItem["dslocalizadorhotel"]);
                        contas.addCampo("dsoperacao", "FATPAGARITEM");
                        // Category 8 must exist, because its accounting account becomes idPartida.
                        // Otherwise the whole generation throws.
                        tpcategoria.addWhere("idtpcategoria", 8);
                        tpcategoria.Carregar();
                        if (!tpcategoria.temregistro)
                        {
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria 5");
                        }
                        contas.addCampo("idPartida", tpcategoria.getValor("idcontacontabil"));
                        contas.addCampo("idcentrocusto", venda.idCentroCusto);

                        // Steps upward from nrParcela until no account with this title (the sale
                        // id) uses that number, so installment numbers stay unique within the
                        // sale.
                        lstcontas.addWhere("idtitulo", venda.idVenda);
                        lstcontas.addWhere("nrparcelas", nrParcela);
                        lstcontas.Carregar();
                        while (lstcontas.temregistro)
                        {
                            lstcontas.WhereClean();
                            lstcontas.addWhere("idtitulo", venda.idVenda);
                            lstcontas.addWhere("nrparcelas", ++nrParcela);
                            lstcontas.Carregar();
                        }

                        contas.addCampo("idparcela", nrParcela);
                        contas.addCampo("nrparcelas", nrParcela);
                        contas.addCampo("DataIn", Convert.ToDateTime(EmissorItem["DDATAIN"]).ToString("yyyy-MM-dd"));
                        contas.addCampo("DataOut", Convert.ToDateTime(EmissorItem["DDATAOUT"]).ToString("yyyy-MM-dd"));
                        contas.addCampo("PaxPrincipal", EmissorItem["PaxPrincipal"]);

                        if (idContaExistente > 0)
                        {
                            contas.addWhere("idconta", idContaExistente);
                            contas.Update(idUsuarioSession);
                        }
                        else
                        {
                            contas.Insert(idUsuarioSession);
                        }


                        // The next entry starts searching from the number after the one just used.
                        nrParcela++;
                        contas.AllClean();
                        tpcategoria.AllClean();
                        lstcontas.AllClean();
                        //Provisionar item produto de compra
                        if (EmissorItem["TIPOVENDA"].ToString() == "PRODUTO_COMPRA")
                        {

                            DataTable dadosPax = getContaPaxVendaOriginal(venda.idVenda, idSeqItens.ToString());
                            for (int i = 0; i < dadosPax.Rows.Count; i++)
                            {
                                // Commas become dots so the amount is written with a dot separator
                                // whatever the culture formatting of the value.
                                string nValor = dadosPax.Rows[i]["nTotalItemPorPax"].ToString().Replace(",", ".");
                                oParcelaVenda.AllClean();
                                oParcelaVenda.addCampo("idconta", dadosPax.Rows[i]["IDConta"].ToString());
                                oParcelaVenda.addCampo("nvalor", nValor);
                                oParcelaVenda.addCampo("nvalormo", nValor);
                                oParcelaVenda.addCampo("ddata", venda.dDataEmissao);
                                oParcelaVenda.addCampo("idmoeda", 1);
                                oParcelaVenda.addCampo("dsobs", "ITEM/PRODUTO DE COMPRA DO PACOTE:" + oServico.IdServico.ToString() + "-" + oServico.dsNome);
                                oParcelaVenda.addCampo("operacao", "FATPAGARITEM");
                                oParcelaVenda.addCampo("dthora", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
                                oParcelaVenda.addCampo("idusuario", idUsuarioSession);
                                oParcelaVenda.addCampo("ddatahorabaixa", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"));
                                oParcelaVenda.addCampo("dsbaixapartot", "P");
                                oParcelaVenda.Insert(idUsuarioSession);
                            }
                        }

                    }

                }

            }//fim foreach das contas
            return nrParcela;
        }

        /// <summary>
        /// Links passengers of a purchase sale to their original sale passengers and accounts.
        /// nTotalItemPorPax is the item total in currency divided by the passenger count on that
        /// item. For example, 300.00 over 3 passengers gives 100.00 each. One row comes back per
        /// passenger and per account of the original sale. Because the filter is on paxOriginal,
        /// passengers without an original passenger are left out.
        /// </summary>
        public DataTable getContaPaxVendaOriginal(int idvenda, string idseqitens)
        {
            string strSQL = @"
		                  select 
		                        paxCompra.idVenda as idVendaCompra, 
		                        paxCompra.idVendaPax, 
		                        paxCompra.idSeqItens as idSeqItensCompra ,
		                        paxCompra.idVendaPaxOriginal, 
		                        paxOriginal.idVenda as idVendaOriginal,		
		                        conta.IDConta,		
		                        itens.NTOTALITEMMO,
	                            grVlItens.nTotalItemPorPax
                        from VendaPax paxCompra 
                        left join VendaPax paxOriginal on paxOriginal.idVendaPax = paxCompra.idVendaPaxOriginal  
                        left join contas conta on conta.idvenda = paxOriginal.idVenda 
                        left join VendaItens itens on itens.IDVENDA = paxCompra.idVenda and itens.IDSEQITENS = paxCompra.idSeqItens 
                        left join (select 
					                        paxCompraGrupo.idVenda, 		 
					                        paxCompraGrupo.idSeqItens,					
				                            itens.NTOTALITEMMO / count(paxCompraGrupo.idSeqItens) as nTotalItemPorPax
				                        from VendaPax paxCompraGrupo
				                        left join VendaItens itens on itens.IDVENDA = paxCompraGrupo.idVenda and itens.IDSEQITENS = paxCompraGrupo.idSeqItens 			
				                        group by paxCompraGrupo.idVenda, paxCompraGrupo.idSeqItens, itens.NTOTALITEMMO) as grVlItens on grVlItens.idVenda = paxCompra.idVenda and grVlItens.idSeqItens = paxCompra.idSeqItens 
                        where paxCompra.idVenda = {0} and paxOriginal.idSeqItens = {1};";

            int nIdSeqItens;
            // A non-numeric idseqitens becomes 0, so only an integer is placed in the query.
            int.TryParse(idseqitens, out nIdSeqItens);
            strSQL = string.Format(strSQL, idvenda, nIdSeqItens);

            return executaQuerySql(strSQL);
        }

        /// <summary>
        /// Uses the same rule as the due-date lookup in gerarContasVenda. It returns an empty
        /// string unless vencimentorepasse is "ultimaparcela" and card due dates exist.
        /// </summary>
        public string getDataVencimentoRepasse(int idVenda)
        {
            // Data da emissão
            string vencimentoRepasse = "dataemissao";

            // Obtém o parâmetro para o vencimento do repasse
            cParametros pParam = new cParametros();
            pParam.addWhere("nmparametro", "vencimentorepasse");
            pParam.Carregar();

            if (pParam.temregistro)
            {
                vencimentoRepasse = pParam.getValorAsString("vlparametro");
            }

            string ultimoVencimento = "";

            if (vencimentoRepasse == "ultimaparcela")
            {
                string strSQL = string.Format(@"(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} and ag.tpCategoria = 'CLI' )", idVenda);
                ultimoVencimento = (string)executaEscalar(strSQL);

                if (string.IsNullOrEmpty(ultimoVencimento))
                {
                    strSQL = string.Format(@"(select isnull(cast(max(cdv.dVencimento) as varchar(10)),'') as ultimovencimento from CartoesDaVenda cv join AgrupamentoPagamento ag on ag.idAgrupamentoPagamento = cv.idAgrupamentoPagamento
                                                    join CartoesDaVendaVencimento cdv on cdv.idLancamento = cv.IdLancamento where IdVenda = {0} )", idVenda);
                    ultimoVencimento = (string)executaEscalar(strSQL);
                }
            }

            return ultimoVencimento;
        }

        /// <summary>
        /// Each item's unit is taken from its issuer's IDUNIDADE in pessoas, and the same value is
        /// written as IDEMPRESA on contas and lancamentos. Items whose issuer has no pessoas row
        /// are not updated.
        /// </summary>
        public void gerarUpdateUnidadesItens(int idVenda)
        {
            DataTable listaVenda = new DataTable();
            string strSQL = "";

            strSQL = string.Format(@"select P.IDUNIDADE, VI.IDEMISSORITEM, IDITEM, IDSEQITENS from vendaitens VI
join pessoas p on p.idpessoa = vi.idemissoritem 
where idvenda = {0}  ", idVenda);

            listaVenda = executaQuerySql(strSQL);
            for (int i = 0; i < listaVenda.Rows.Count; i++)
            {
                // This matches by issuer, so every item of the sale with the same issuer gets the
                // same unit.
                strSQL = string.Format(@"update vendaitens set IDUNIDADE = {0}
                where IDEMISSORITEM = {1} and IDVENDA = {2} ",
                   listaVenda.Rows[i]["IDUNIDADE"].ToString(), listaVenda.Rows[i]["IDEMISSORITEM"].ToString(), idVenda);
                executaQuerySql(strSQL);

                strSQL = string.Format(@"update contas set IDUNIDADE = {0},
                IDEMPRESA =  {1}
                where IDSEQITENS = {2} and IDVENDA = {3} ",
                listaVenda.Rows[i]["IDUNIDADE"].ToString(), listaVenda.Rows[i]["IDUNIDADE"].ToString(), listaVenda.Rows[i]["IDSEQITENS"].ToString(), idVenda);
                // Accounts are matched by item sequence, and lancamentos by IDITEM, both within
                // this sale only.
                executaQuerySql(strSQL);

                strSQL = string.Format(@"update lancamentos set IDUNIDADE = {0},
                IDEMPRESA =  {1}
                where IDITEM = {2} and IDVENDA = {3} ",
                listaVenda.Rows[i]["IDUNIDADE"].ToString(), listaVenda.Rows[i]["IDUNIDADE"].ToString(), listaVenda.Rows[i]["IDITEM"].ToString(), idVenda);
                executaQuerySql(strSQL);
            }
        }

    }

}
