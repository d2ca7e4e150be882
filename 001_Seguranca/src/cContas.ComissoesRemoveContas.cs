using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows;

using System;
using System.Linq;


using System.Xml.Xsl;

using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Schema;

using System.ServiceModel;


using System.Security.Cryptography;



namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        #region contas a Pagar

        //GERAR CONTAS OPERAÇÃO =============================================


        #region CONTAS COMISSÃO PROMOTOR
        public int gerarContasComissaoPessoaReembolsoReceptivo(cVendasEmissivo venda, int nrParcela, DataTable listaItens,int idUsuarioSession, int idseqitens,string dataReembolso, string dsTipoOperacao, int idReembolsoReceptivo = 0)
        {
            var iSeqitem = 0;  
            var idItem = 0;

            #region Variaveis
            cContas fin_contas = new cContas(this.trasacao);
            cTipoCategoria tp_categ = new cTipoCategoria(this.trasacao);
            cContas conta = new cContas(this.trasacao); //classe contas para buscar as parcelas no DB
            
            #endregion



            string idtiposCreDev = "";
            decimal vlLocalMoeda = 0;
            decimal VlMoedaEstr = 0;
            decimal vlComissaoLocalMoeda = 0;
            decimal vlComissaoMoedaEstrangeira = 0;
            cPessoas cPessoa = new cPessoas(this.trasacao);
            cUsuario cUsuario = new cUsuario(this.trasacao);


           
            cTipoTitulo cTitulo = new cTipoTitulo(this.trasacao);
            
            // The principal passenger is loaded once per sale, and the name is written as the
            // observation on every conta created in the loop.
            cPaxReceptivo cPax = new cPaxReceptivo(this.trasacao);
            cPax.addWhere("idvenda", venda.idVenda);
            cPax.addWhere("flprincipal", "SIM");
            cPax.CarregarObj();
            var nmOperacao2 = cPax.nmPax;

            foreach (DataRow itens in listaItens.Rows)
            { 
                // These are reset on every row so one item's commission can never carry into the
                // next item.
                vlComissaoLocalMoeda = 0;
                vlComissaoMoedaEstrangeira = 0;
                string strOperacaoConta = "";

                // The three operation types are matched exactly. Any other value leaves both
                // commission amounts at zero, so no conta is inserted for the row.
                if (dsTipoOperacao == "PROMOTOR")
                {
                    strOperacaoConta = "FATPAGARPROMOTOR";
                    idtiposCreDev = itens["IDPROMOTORITEM"].ToString();
                    vlComissaoLocalMoeda = Convert.ToDecimal(itens["NCOMISSAOPROMOTOR"]);
                    vlComissaoMoedaEstrangeira = Convert.ToDecimal(itens["NCOMISSAOPROMOTORMO"]);


                }
                if (dsTipoOperacao == "EMISSOR")
                {
                    strOperacaoConta = "FATPAGAREMISSOR";
                    idtiposCreDev = itens["IDEMISSORITEM"].ToString();
                    vlComissaoLocalMoeda = Convert.ToDecimal(itens["NCOMISSAOEMISSOR"]);
                    vlComissaoMoedaEstrangeira = Convert.ToDecimal(itens["NCOMISSAOEMISSORMO"]);
                }
                if (dsTipoOperacao == "COMERCIAL")
                {
                    strOperacaoConta = "FATPAGARCOMERCIAL";
                    idtiposCreDev = itens["IDCOMERCIALITEM"].ToString();
                    vlComissaoLocalMoeda = Convert.ToDecimal(itens["NCOMISSAOCOMERCIAL"]);
                    vlComissaoMoedaEstrangeira = Convert.ToDecimal(itens["NCOMISSAOCOMERCIALMO"]);
                }
               
                iSeqitem = (int)itens["IDSEQITENS"];
                idItem = (int)itens["IDITEM"];


                var pagamento = this.GetPagamentoPessoaReembolso(venda.idVenda, iSeqitem, strOperacaoConta);

                // Unpaid contas and lancamentos for this item and operation are removed only when
                // no payment is registered. A new conta is written only when pagamento is above
                // zero, so one item never gets both actions.
                if (pagamento == 0)
                {
                    removeContasComissaoPessoaReembolso(venda.idVenda, iSeqitem, strOperacaoConta);
                    //remove os lancamentos na tabela lancamentos
                    removeLanctosContasItemReembolso(venda.idVenda, itens["IDITEM"].ToString(), strOperacaoConta);
                }
                    

                if (pagamento > 0)
                 {
                    
                    // The total is the unit commission times the item quantity. For example, 15.50
                    // × 3 gives 46.50.
                    vlLocalMoeda = vlComissaoLocalMoeda * Convert.ToDecimal(itens["NQUANTIDADE"]);
                    VlMoedaEstr = vlComissaoMoedaEstrangeira * Convert.ToDecimal(itens["NQUANTIDADE"]);

                   



                    // A zero total skips the item entirely. Negative totals are still inserted.
                    if (vlLocalMoeda != 0)
                    {
                        fin_contas.addCampo("idtitulo", venda.idVenda, true);
                        fin_contas.addCampo("idvenda", venda.idVenda, true);
                        fin_contas.addCampo("idseqitens", iSeqitem, true);
                        fin_contas.addCampo("idreembolsosreceptivos", idReembolsoReceptivo, true);
                        fin_contas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                        // The currency is fixed at 1, and the "mo" columns get the same
                        // local-currency amount as the plain columns.
                        fin_contas.addCampo("idmoeda", 1, true);
                        fin_contas.addCampo("vlfaturamo", vlLocalMoeda, true);
                        fin_contas.addCampo("vltitulomo", vlLocalMoeda, true);
                        fin_contas.addCampo("vlfatura", vlLocalMoeda, true);
                        fin_contas.addCampo("vltitulo", vlLocalMoeda, true);
                        fin_contas.addCampo("dsobservacao", nmOperacao2, true);
                        fin_contas.addCampo("idbanco", venda.idbanco, true);
                        fin_contas.addCampo("idunidade", itens["IDUNIDADE"], true);
                        fin_contas.addCampo("idempresa", itens["IDUNIDADE"], true);
                        fin_contas.addCampo("idcreddev", idtiposCreDev, true);

                        fin_contas.addCampo("idservico", itens["IDSERVICO"], true);
                        fin_contas.addCampo("dsnfautorizacao", itens["dslocalizadorhotel"], true);

                        //busca a recategoria do fornecedor.
                        cPessoa.AllClean();
                        cPessoa.addWhere("idpessoa", idtiposCreDev);
                        cPessoa.Carregar();


                        var tipoCategoria = "USUVI";


                        // idCategoria holds codes separated by '-'. Any USUVE entry switches the
                        // category, for example "FOR-USUVE" gives USUVE, and any other list keeps
                        // the USUVI default.
                        String[] strlist = cPessoa.getValorAsString("idCategoria").Split('-');
                        foreach (string Cat in strlist)
                        {
                            if (Cat == "USUVE")
                            {
                                tipoCategoria = "USUVE";
                            }
                        }


                        tp_categ.AllClean();
                        // A LIKE with no wildcard here matches the sigla exactly. Throwing stops
                        // the remaining items. Contas already inserted for earlier items share
                        // this.trasacao, so whether they remain depends on how the caller ends
                        // that transaction.
                        tp_categ.addWhere("siglatpcategoria", tipoCategoria, "like","AND","","");
                        tp_categ.Carregar();
                        
                        

                        if(!tp_categ.temregistro)
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria " + tipoCategoria );

                        // dataReembolso is parsed with the current culture and throws on text it
                        // cannot read. Emission and due dates are always the same day.
                        fin_contas.addCampo("dtemissao", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);
                        fin_contas.addCampo("dtvencimento", Convert.ToDateTime(dataReembolso).ToString("yyyy-MM-dd"), true);

                        fin_contas.addCampo("naberfech", 0, true);
                        fin_contas.addCampo("dsoperacao", strOperacaoConta, true);
                        fin_contas.addCampo("tpconta", 1, true);
                        // The accounting account, category and title type all come from the one
                        // category row found above.
                        fin_contas.addCampo("idPartida", tp_categ.getValor("idcontacontabil"), true);
                        
                        fin_contas.addCampo("idcentrocusto", venda.idCentroCusto, true);

                        fin_contas.addCampo("idcategoria", tp_categ.getValorAsInt("idtpcategoria"), true);
                        fin_contas.addCampo("idtptitulo", tp_categ.getValor("idtipotitulo"), true);

                        //incrementar nrparcelas
                        conta.addWhere("idtitulo", venda.idVenda);
                        conta.addWhere("nrparcelas", nrParcela);
                        conta.Carregar();
                        // This probes parcel numbers upward from nrParcela until one is free for
                        // this title, so existing parcels are never overwritten. For example, if
                        // nrParcela is 3 and parcels 3 and 4 already exist for the sale, the conta
                        // gets 5. The loop can re-add the title filter only because conta was
                        // fully cleaned at the end of the previous item.
                        while (conta.temregistro)
                        {
                            conta.WhereClean();
                            conta.addWhere("idtitulo", venda.idVenda);
                            conta.addWhere("nrparcelas", nrParcela += 1);
                            conta.Carregar();

                        }
                        fin_contas.addCampo("idparcela", nrParcela, true);
                        fin_contas.addCampo("nrparcelas", nrParcela, true);


                        fin_contas.Insert(idUsuarioSession);
                        // The number just used is consumed here, so the next item starts probing
                        // above it. The value returned at the end is the next number for the
                        // caller to pass on. In the example above, 6 is returned.
                        nrParcela++;
                        // This must run after Insert, because it reads the new key from
                        // fin_contas.chave. It must also run before AllClean, which resets
                        // fin_contas.
                        this.gerarLancamentosReembolso(this.trasacao, venda.idVenda, idItem, fin_contas.chave,idUsuarioSession, venda.idEmpresa, dataReembolso, false, strOperacaoConta, idReembolsoReceptivo, vlLocalMoeda, idtiposCreDev, venda.idEmpresa.ToString(), tipoCategoria);
                        // Clearing all three objects gives the next item an empty field set and
                        // fresh filters. Without this, addWhere calls would accumulate.
                        fin_contas.AllClean();
                        tp_categ.AllClean();
                        conta.AllClean();
                    }
                }
            }

            return nrParcela;
        }

		#endregion


        #region CONTAS COMISSÃO EMISSOR
        public int gerarContasComissaoEmissor(cVendasEmissivo venda, int nrParcela, DataTable listaItens,int idUsuarioSession, int idseqitens,string dsTipoOperacao, bool desaprovarReemReceptivo = false, int idReembolsoReceptivo = 0)
        {
            
            
            var iSeqitem = 0;
            var idItem = 0;
            #region Variaveis
            cContas fin_contas = new cContas(this.trasacao);
            cTipoCategoria tp_categ = new cTipoCategoria(this.trasacao);
            cContas conta = new cContas(this.trasacao); //classe contas para buscar as parcelas no DB
            #endregion

            string idtiposCreDev = "";
            decimal vlLocalMoeda = 0;
            decimal VlMoedaEstr = 0;
            decimal vlComissaoLocalMoeda = 0;
            decimal vlComissaoMoedaEstrangeira = 0;
            cPessoas cPessoa = new cPessoas(this.trasacao);
            cUsuario cUsuario = new cUsuario(this.trasacao);



            cPaxReceptivo cPax = new cPaxReceptivo(this.trasacao);
            cPax.addWhere("idvenda", venda.idVenda);
            cPax.addWhere("flprincipal", "SIM");
            cPax.CarregarObj();
            var nmOperacao2 = cPax.nmPax;

            
            foreach (DataRow itens in listaItens.Rows)
            {
                

                // These are reset on every row so a row whose operation type matches no branch
                // keeps zero commission.
                vlComissaoLocalMoeda = 0;
                vlComissaoMoedaEstrangeira = 0;
                string strOperacaoConta = "";

                if (dsTipoOperacao == "PROMOTOR")
                {
                    strOperacaoConta = "FATPAGARPROMOTOR";
                    idtiposCreDev = itens["IDPROMOTORITEM"].ToString();
                    vlComissaoLocalMoeda = Convert.ToDecimal(itens["NCOMISSAOPROMOTOR"]);
                    vlComissaoMoedaEstrangeira = Convert.ToDecimal(itens["NCOMISSAOPROMOTORMO"]);


                }
                if (dsTipoOperacao == "EMISSOR")
                {
                    strOperacaoConta = "FATPAGAREMISSOR";
                    idtiposCreDev = itens["IDEMISSORITEM"].ToString();
                    vlComissaoLocalMoeda = Convert.ToDecimal(itens["NCOMISSAOEMISSOR"]);
                    vlComissaoMoedaEstrangeira = Convert.ToDecimal(itens["NCOMISSAOEMISSORMO"]);
                }
                if (dsTipoOperacao == "COMERCIAL")
                {
                    strOperacaoConta = "FATPAGARCOMERCIAL";
                    idtiposCreDev = itens["IDCOMERCIALITEM"].ToString();
                    vlComissaoLocalMoeda = Convert.ToDecimal(itens["NCOMISSAOCOMERCIAL"]);
                    vlComissaoMoedaEstrangeira = Convert.ToDecimal(itens["NCOMISSAOCOMERCIALMO"]);
                }

                
               
                iSeqitem = (int)itens["IDSEQITENS"];
                idItem = (int)itens["IDITEM"];



                var pagamento = this.GetPagamentoPessoaReembolso(venda.idVenda, iSeqitem, strOperacaoConta);


                // Only items with no payment are regenerated: the unpaid conta is deleted and then
                // rebuilt. Items that already have a payment are left untouched, and the amounts
                // below are computed only on this path.
                if (pagamento == 0)
                {
                    vlLocalMoeda = vlComissaoLocalMoeda * Convert.ToDecimal(itens["NQUANTIDADE"]);
                    VlMoedaEstr = vlComissaoMoedaEstrangeira * Convert.ToDecimal(itens["NQUANTIDADE"]);                 

                    //remove a conta lançada para este item
                    removeContasComissaoPessoaReembolso(venda.idVenda, iSeqitem, strOperacaoConta);
                    // Lancamentos are removed only when a reembolso is given. They are matched by
                    // reembolso, not by item.
                    if (idReembolsoReceptivo > 0)
                    {
                        removeLanctosContasComissaoPessoaReembolso(venda.idVenda, idReembolsoReceptivo, strOperacaoConta);
                    }
                    
                        
                // An empty IDSTATUSSERVICO counts as 0. Items with status 4 still lose their
                // unpaid conta above, but no replacement is inserted.
                if (((string.IsNullOrEmpty(itens["IDSTATUSSERVICO"].ToString()) ? 0 : Convert.ToInt32(itens["IDSTATUSSERVICO"])) != 4))
                {

                    if (vlLocalMoeda != 0)
                    {
                        fin_contas.addCampo("idtitulo", venda.idVenda, true);
                        fin_contas.addCampo("idvenda", venda.idVenda, true);
                        fin_contas.addCampo("idseqitens", iSeqitem, true);
                        fin_contas.addCampo("dsnfautorizacao", venda.nNotaFiscal, true);
                        fin_contas.addCampo("idmoeda", 1, true);
                        fin_contas.addCampo("vlfaturamo", vlLocalMoeda, true);
                        fin_contas.addCampo("vltitulomo", vlLocalMoeda, true);
                        fin_contas.addCampo("vlfatura", vlLocalMoeda, true);
                        fin_contas.addCampo("vltitulo", vlLocalMoeda, true); 
                        fin_contas.addCampo("dsobservacao", nmOperacao2, true);
                        fin_contas.addCampo("idbanco", venda.idbanco, true);
                        fin_contas.addCampo("idunidade", itens["IDUNIDADE"], true);
                        fin_contas.addCampo("idempresa", itens["IDUNIDADE"], true);
                        fin_contas.addCampo("idcreddev", idtiposCreDev, true);
                        
                        fin_contas.addCampo("idservico", itens["IDSERVICO"], true);
                        fin_contas.addCampo("dsnfautorizacao", itens["dslocalizadorhotel"], true);

                        //busca a recategoria do fornecedor.
                        cPessoa.AllClean();
                        cPessoa.addWhere("idpessoa", idtiposCreDev);
                        cPessoa.Carregar();


                        var tipoCategoria = "USUVI";


                        String[] strlist = cPessoa.getValorAsString("idCategoria").Split('-');
                        foreach (string Cat in strlist)
                        {
                            if (Cat == "USUVE")
                            {
                                tipoCategoria = "USUVE";
                            }
                        }


                        string dtEmissao = "";
                        // The date source depends on the category. USUVE uses DATAAPRESENTACAO,
                        // USUVI uses DDATARESERVA, and otherwise the sale's emission date is used.
                        // dtEmissao is kept as a string because it also dates the lancamentos
                        // below.
                        if (!string.IsNullOrEmpty(itens["DATAAPRESENTACAO"].ToString()) && tipoCategoria == "USUVE")
                        {
                            dtEmissao = Convert.ToDateTime(itens["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd");
                            fin_contas.addCampo("dtemissao", Convert.ToDateTime(itens["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                            fin_contas.addCampo("dtvencimento", Convert.ToDateTime(itens["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"), true);
                        }
                        else if (!string.IsNullOrEmpty(itens["DDATARESERVA"].ToString()) && tipoCategoria == "USUVI")
                        {
                            dtEmissao = Convert.ToDateTime(itens["DDATARESERVA"]).ToString("yyyy-MM-dd");
                            fin_contas.addCampo("dtemissao", Convert.ToDateTime(itens["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                            fin_contas.addCampo("dtvencimento", Convert.ToDateTime(itens["DDATARESERVA"]).ToString("yyyy-MM-dd"), true);
                        }
                        else
                        {
                            dtEmissao = Convert.ToDateTime(venda.dDataEmissao).ToString("yyyy-MM-dd");
                            fin_contas.addCampo("dtemissao", venda.dDataEmissao, true);
                            fin_contas.addCampo("dtvencimento", venda.dDataEmissao, true);
                        }
                        
                        
                        fin_contas.addCampo("naberfech", 0, true);                        
                        fin_contas.addCampo("dsoperacao", strOperacaoConta, true);

                        // desaprovarReemReceptivo takes precedence, so a disapproval always yields
                        // type 2 even when a reembolso id is given.
                        if (desaprovarReemReceptivo || idReembolsoReceptivo == 0)
                        {
                            fin_contas.addCampo("tpconta", 2, true); //Precisa pagar o fornecedor
                        }
                        else
                        {
                            fin_contas.addCampo("tpconta", 1, true); //Emite recibo de repasse
                        }


                        

                        tp_categ.AllClean();
                        tp_categ.addWhere("siglatpcategoria", tipoCategoria, "like", "AND", "", "");
                        tp_categ.Carregar();
                        if (!tp_categ.temregistro)
                            throw new Exception("Não foi possível encontrar a conta contabil para a categoria " + tipoCategoria);

                        fin_contas.addCampo("idPartida", tp_categ.getValor("idcontacontabil"), true);
                        

                        fin_contas.addCampo("idcentrocusto", venda.idCentroCusto, true);

                        fin_contas.addCampo("idcategoria", tp_categ.getValorAsInt("idtpcategoria"), true);
                        fin_contas.addCampo("idtptitulo", tp_categ.getValor("idtipotitulo"), true);

                        //incrementar nrparcelas
                        conta.addWhere("idtitulo", venda.idVenda);
                        conta.addWhere("nrparcelas", nrParcela);
                        conta.Carregar();
                        // This uses the same free-parcel probe as the promoter method: it starts
                        // at nrParcela and steps up while the title already has that parcel
                        // number. It relies on conta having been cleaned at the end of the
                        // previous inserted item.
                        while (conta.temregistro)
                        {
                            conta.WhereClean();
                            conta.addWhere("idtitulo", venda.idVenda);
                            conta.addWhere("nrparcelas", nrParcela += 1);
                            conta.Carregar();

                        }
                        fin_contas.addCampo("idparcela", nrParcela, true);
                        fin_contas.addCampo("nrparcelas", nrParcela, true);



                        fin_contas.Insert(idUsuarioSession);
                        nrParcela++;

                        // Lancamentos are generated only for reembolso-linked contas, matching the
                        // removal done at the top of this item.
                        if (idReembolsoReceptivo > 0)
	                    {
		                    this.gerarLancamentosReembolso(this.trasacao, venda.idVenda, idItem, fin_contas.chave,idUsuarioSession, venda.idEmpresa, dtEmissao, true, strOperacaoConta, idReembolsoReceptivo, vlLocalMoeda, idtiposCreDev, venda.idEmpresa.ToString(), tipoCategoria);
	                    }
                        fin_contas.AllClean();
                        tp_categ.AllClean();
                        conta.AllClean();
                    }
                }
                }
            }


            return nrParcela;
        }

		#endregion

		/// <summary>
		/// The NOT EXISTS clause keeps any conta that has at least one Pagamentos row. Either the
		/// category and title pair or the PREPAGAMENTO operation qualifies a conta for deletion.
		/// </summary>
		public void removeContasPrePagamento(int idVenda,int idSeqItens)
        {
            //varre no servico para cada item se algum fornecedor que tenha esta categoria e este tipo de conta e remove sem que haja pagamentos
            string sql = @"
DELETE FROM contas
WHERE (NOT EXISTS (SELECT idconta FROM Pagamentos AS p WHERE (idconta = contas.idconta)))
AND ((idcategoria = 5 AND idtptitulo = 7) OR (contas.dsoperacao = 'PREPAGAMENTO'))
AND (contas.idvenda = {0})
AND (contas.idseqitens = {1})";

            sql = string.Format(sql, idVenda,idSeqItens);
            executaNaoQuery(sql);
        }

		#region Deletar Contas Comissão Promotor
        /// <summary>
        /// Only contas of category 11 for this sale item that have no Pagamentos row are deleted.
        /// </summary>
        public void removeContasComissaoPromotor(int idVenda, int idseqitens, int idPromotor)
        {
            string sql = @"DELETE FROM contas
WHERE   idcategoria = 11 and  (idvenda = {0}) and(idseqitens = {1})  AND (NOT EXISTS
							 (SELECT        idconta
							   FROM            Pagamentos AS p
							   WHERE        (idconta = contas.idconta)))";

            sql = string.Format(sql, idVenda, idseqitens);
            executaNaoQuery(sql);
        }
        #endregion

        #region Deletar Contas  Financeiro dos itens do receptivo - Contas a pagar dos fornecedores

        public void removeContasItensReceptivoFornecedor(int idVenda, int idseqitens)
        {
            string sql = @"DELETE FROM contas
                              WHERE  
                              dsoperacao = 'FATPAGARITEM'  and
                             (idvenda = {0}) and(idseqitens = {1})  AND (NOT EXISTS
							 (SELECT        idconta   FROM            Pagamentos AS p   WHERE        (idconta = contas.idconta)))";

            sql = string.Format(sql, idVenda, idseqitens);
            executaNaoQuery(sql);
        }


        #endregion

        #region Deletar contas comissão emissor
        public void removeContasComissaoEmissor(int idVenda, int idseqitens)
        {
            string sql = string.Format(@"
                    DELETE FROM contas
                    WHERE   
                            dsoperacao = 'FATPAGAREMISSOR' and
                            idvenda     = {0}     and
                            idseqitens  = {1}  AND 
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p	 WHERE  idconta = contas.idconta)", idVenda,idseqitens);
            executaNaoQuery(sql);
        }

		#endregion

		#region Deletar contas pagar Pessoas
		public void removeContasComissaoPessoaReembolso(int idVenda, int idseqitens, string dsTipoOperacao)
        {
            string sql = string.Format(@"
                    DELETE FROM contas
                    WHERE   
                            dsoperacao = '{0}' and
                            idvenda     = {1}     and
                            idseqitens  = {2}  AND 
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p	 WHERE  idconta = contas.idconta)", dsTipoOperacao,idVenda,idseqitens);
            executaNaoQuery(sql);
        }

        /// <summary>
        /// Unlike the contas deletions, this deletes every matching lancamento without checking
        /// Pagamentos.
        /// </summary>
        public void removeLanctosContasComissaoPessoaReembolso(int idVenda, int idReembolsoPago , string dsTipoOperacao)
        {
            string sql = string.Format(@"
                    DELETE FROM lancamentos
                    WHERE   
                            dsoperacaocontas = '{0}' and
                            idvenda     = {1}     and                          
                            idreembolsopago  = {2} ", dsTipoOperacao, idVenda, idReembolsoPago);
            executaNaoQuery(sql);
        }

        /// <summary>
        /// idItem is placed unquoted in the SQL, so it must be numeric text.
        /// </summary>
        public void removeLanctosContasItemReembolso(int idVenda, string idItem, string dsTipoOperacao)
        {
            string sql = string.Format(@"
                    DELETE FROM lancamentos
                    WHERE   
                            dsoperacaocontas = '{0}' 
                            and idvenda     = {1}                                 
                            and idItem  = {2} ", dsTipoOperacao, idVenda, idItem);
            executaNaoQuery(sql);
        }

		#endregion

		#region Deletar contas vendedor

		public void removeContasVendedorExtra(int idVenda, int idseqitens)
        {
            string sql = string.Format(@"
                    DELETE FROM contas
                    WHERE  
                            dsoperacao = 'RECEBEREXTRA' and
                            idvenda     = {0}     and
                            idseqitens  = {1}  and
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p
							             WHERE  idconta = contas.idconta)", idVenda,idseqitens);
            executaNaoQuery(sql);
        }


		#endregion

		#region Deletar Recebar fat itens
		public void removeContasItensFaturado(int idVenda, int idseqitens)
        {
            string sql = string.Format(@"
                    DELETE FROM contas
                    WHERE  
                            dsoperacao = 'RECEBERFATURADO' and
                            idvenda     = {0}     and
                            idseqitens  = {1}  and
                            NOT EXISTS  (SELECT idconta
							             FROM   Pagamentos AS p
							             WHERE  idconta = contas.idconta)", idVenda, idseqitens);
            executaNaoQuery(sql);
        }
        #endregion

        #region Deletar Contas a pagar de imposto e fornecedor

        /// <summary>
        /// verificar no pagamento de contas fornecedor o boleto "Pagar fornecedor"
        /// verificar no pagamento de contas do imposto o boleto "Pagar Imposto"
        /// </summary>
        /// <param name="idVenda"></param>
        /// <param name="nForIRRF"></param>
        /// <param name="idSeqItens"></param>
        /// <param name="dsOperacao"></param>
        public void removeContasPagamentoImposto(int idVenda, int nForIRRF, object idSeqItens, string dsOperacao)
        {
            // A SUM over no rows is NULL, so only contas without any payment row are deleted.
            // idSeqItens is formatted as-is and must render as a number.
            string sql = @"DELETE FROM contas
WHERE        (idvenda = {0}) AND (idcreddev = {1}) AND
							 ((SELECT        SUM(nvalor) AS Expr1
							   FROM            Pagamentos AS p
							   WHERE        (idconta = contas.idconta)) IS NULL) AND 
										contas.idseqitens = {2} 
                                        AND dsoperacao = '{3}'";

            sql = string.Format(sql, idVenda, nForIRRF, idSeqItens, dsOperacao);
            executaNaoQuery(sql);
        }

        /// <summary>
        /// When idSeqItens is 0 or less, every unpaid bonus conta of the sale is removed whatever
        /// its operation. When it is positive, removal is limited to that item's FATPAGARBONUS
        /// contas.
        /// </summary>
        public void removeContasBonus(int idVenda, int idSeqItens)
        {
            string sql = @"DELETE FROM contas WHERE (idtptitulo = 3) and (idvenda = {0}) ";

            if (idSeqItens > 0)
            {
                sql += " and (idseqitens = {1} and dsoperacao = 'FATPAGARBONUS') ";
            }

            // The supplier must match the nForBonus of the sale's unit. The subquery has to yield
            // at most one row, or SQL Server raises an error. string.Format ignores argument {1}
            // when the item filter was not appended.
            sql += @" AND--filtra a venda
	((SELECT SUM(nvalor) FROM --filtra que não tem pagamento para essas contas
		Pagamentos AS p
		WHERE
			(idconta = contas.idconta)) IS NULL) AND
	(idcreddev = (SELECT pc.nForBonus --filtra as contas do fornecedor da venda
					FROM VendaMes AS vm INNER JOIN
						parametroscontabeis AS pc ON vm.idEmpresa = pc.IdUnidade
					WHERE (vm.idVenda = {0})))";
            sql = string.Format(sql, idVenda, idSeqItens);
            executaNaoQuery(sql);
        }

		#endregion

		#region Deletar Contas Parcela
		/// <summary>
		/// Only the sale's own parcels are deleted: category 1, unpaid, and not tied to an item, a
		/// card or an emissive reembolso.
		/// </summary>
		public void removeContasParcelas(int idVenda)
        {
            string sql = @"DELETE FROM contas
WHERE        (idvenda = " + idVenda + @") AND (idcategoria = 1) AND
							 ((SELECT        SUM(nvalor) AS Expr1
							   FROM            Pagamentos AS p
							   WHERE        (idconta = contas.idconta)) IS NULL) AND IDSEQITENS IS NULL and idcartoesdavenda is null and idReembolsoEmissivo is null "; ;
            executaNaoQuery(sql);
        }
        #endregion
        #endregion

		#region contas a receber/pagar

        /// <summary>
        /// Single quotes are doubled so a value stays inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil. Null becomes an empty string. This has effect only where the
        /// placeholder is inside quotes.
        /// </summary>
        private static string escaparTextoSql(object valor)
        {
            return valor == null ? "" : valor.ToString().Replace("'", "''");
        }

		#region Títulos por período
		/// <summary>
		/// The inner join gives one row per payment, so contas without payments never appear.
		/// Payments grouped into a fatura (idfatagrupada set) are excluded. BETWEEN includes both
		/// dates.
		/// </summary>
		public DataTable TituloPoPeriodo(string dtinicial, string dtfinal, bool fechaconexao = false)
        {
            var contas = new cContas();
            string sql = @"
			SELECT  c.*, 
                    p.*,
                    pag.*,
                    contrapartida.nmcontacontabil AS nmcontacontabilcontrapartida,
				    contrapartida.dscodcontabil AS dscodcontabildescontrapartida,
				    contrapartida.idcontacontabil AS idcontabildescontrapartida,
                    partida.dscodcontabil AS dscodcontabilpartida
			FROM contas c
                 join pagamentos pag on pag.idconta = c.idconta
                 left join contascontabeis AS contrapartida ON contrapartida.idcontacontabil = c.idcontrapartida
                 left join contascontabeis AS partida ON partida.idcontacontabil = c.idpartida
                 left join pessoas p on p.idpessoa = c.idcreddev

			WHERE 				pag.ddata BETWEEN '" + escaparTextoSql(dtinicial) + "' and '" + escaparTextoSql(dtfinal) + "' and pag.idfatagrupada is null";
            return executaQuerySql(sql, fechaconexao);
        }

        #endregion

        #region Fechar Movimento Contabil
        public DataTable gridFechar_Movimento_Contabil(string DataInicial, string DataFinal, object Unidade, object Conta)
        {
            string sql = @" DECLARE @return_value int

                            EXEC @return_value = [dbo].[fechar_movimento_contabil]
                            @PeriodoInicial = '{0}',
                            @PeriodoFinal = '{1}',
                            @idUnidade = '{2}',
                            @idContaContabil = '{3}',
                            @idExterno = '0' ";

            sql = string.Format(sql, escaparTextoSql(DataInicial), escaparTextoSql(DataFinal), escaparTextoSql(Unidade), escaparTextoSql(Conta));

            return executaQuerySql(sql, false);
        }
        

        #endregion
      
        public DataTable getConta(String term, String dstipo, String idioma)
        {
            string sql = "";

            // Only the label language changes with idioma. Any value other than "es" gets the
            // Portuguese labels.
            if (idioma == "es")
            {
                sql = @"select cast(idcontacontabil as varchar(10))+ ' | '+ nmcontacontabil+' | '+CASE  DSTIPO when 'A' then ' EFECTIVO ' WHEN 'R' then 'DESPESA/INGRESOS' else 'OTROS' END  as label,
                            idcontacontabil as idexterno, idmoeda, dstipo, 0 as idpessoa, '' as idcategoria 
                            from contascontabeis  where idnivel = 5 and nmcontacontabil like '%{0}%' ";
            }
            else
            {
                sql = @"select cast(idcontacontabil as varchar(10))+ ' | '+ nmcontacontabil+' | '+CASE  DSTIPO when 'A' then ' EFETIVO ' WHEN 'R' then 'DESPESAS/RECEITAS' else 'OUTROS' END  as label,
                            idcontacontabil as idexterno, idmoeda, dstipo, 0 as idpessoa, '' as idcategoria 
                            from contascontabeis  where idnivel = 5 and nmcontacontabil like '%{0}%' ";
            }


            // dstipo is compared with the text 'A' including its quotes. Any other value lists the
            // accounts whose type is not A.
            if (dstipo == "'A'")
            {
                sql += " and dstipo = 'A'";
            }
            else
            {
                sql += " and dstipo != 'A'";
            }
            // term sits inside LIKE '%...%', so a % or _ typed by the user still acts as a
            // wildcard.
            sql = string.Format(sql, escaparTextoSql(term));
            return executaQuerySql(sql, false);

        }

        public DataTable getBonus(String dtinicial, String dtfinal, Int32 idempresa, Int32 ordem,Int32 idpessoa, Int32 idemissor,Int32 idfornecedor,String dssolicitante)
        {
            // Placeholders do not follow parameter order. {2} idempresa feeds @Filial, {3} ordem
            // feeds @Ordem, {4} idpessoa feeds @Cliente, {5} idemissor feeds @Emissor and {6}
            // idfornecedor feeds @Fornecedor. These integers are unquoted.
            String sql = @"DECLARE	@return_value int

                            EXEC	@return_value = [dbo].[Consulta_Bonus]
		                            @DataInicial = '{0}',
		                            @DataFinal = '{1}',
		                            @Emissor = {5},
		                            @Cliente = {4},
		                            @Fornecedor = {6},
		                            @Filial = {2},
		                            @Solicitante = N'{7}',
		                            @Ordem = {3},
		                            @Pacote = 0";

            sql = string.Format(sql, escaparTextoSql(dtinicial), escaparTextoSql(dtfinal), idempresa, ordem, idpessoa,idemissor,idfornecedor,escaparTextoSql(dssolicitante));
            return executaQuerySql(sql, false);
        }

        public DataTable getPesquisarFatura(String dtinicial, String dtfinal, Int32 idempresa, Int32 ordem,Int32 qualFatura,Int32 idcliente,String dssolicitante)
        {
            // ordem is passed as @Situacao, and every argument is sent as a quoted string.
            String sql = @"DECLARE	@return_value int

                            EXEC	@return_value = [dbo].[Consulta_Bonus_Faturas]
		                            @DataInicial = '{0}',
		                            @DataFinal = '{1}',
		                            @Filial = '{2}',
		                            @Situacao = '{3}',
		                            @QualFatura = '{4}',
                                    @Cliente = '{5}',
                                    @Solicitante = '{6}'";

            sql = string.Format(sql, escaparTextoSql(dtinicial), escaparTextoSql(dtfinal), idempresa, ordem,qualFatura,idcliente,escaparTextoSql(dssolicitante));
            return executaQuerySql(sql, false);
        }

        public DataTable gerarFaturaBonus(String dtinicial, String dtfinal, String nrfatura, String unidadesselecionados, String clientesselecionados, String agentesselecionados)
        {
            // Only sales that have no bonus invoice yet (null or 0), situation 0, an emission date
            // inside the inclusive range and a positive total of nadicbonus are marked. The
            // "selecionados" arguments are compared by equality, so each must hold one value.
            // agentesselecionados is matched against dssolicitante.
            String sql = @"update vendames set nrfaturabonus = '{2}' where (nrfaturabonus is null or nrfaturabonus = 0) and nSituacao = 0 and  ddataemissao >= '{0}'  and ddataemissao <= '{1}' 
                        and idempresa = '{3}' and idcliente = '{4}' and dssolicitante = '{5}' and ((select sum(nadicbonus) from vendaitens where vendaitens.idvenda = vendames.idvenda) > 0) ";

            sql = string.Format(sql, escaparTextoSql(dtinicial), escaparTextoSql(dtfinal), escaparTextoSql(nrfatura),escaparTextoSql(unidadesselecionados),escaparTextoSql(clientesselecionados),escaparTextoSql(agentesselecionados));
            return executaQuerySql(sql, false);
        }

        public DataTable updateContasBonus(String dtinicial, String dtfinal, String nrfatura, String forbonus, String unidadesselecionados, String clientesselecionados, String agentesselecionados,String dtDataVencimento)
        {
            // The sale filter repeats the one in gerarFaturaBonus but ignores nrfaturabonus, so
            // the order of the two calls does not change which sales match. Only open (naberfech
            // 0), uninvoiced title-type-3 contas of the given creditor are stamped.
            String sql = @"UPDATE contas 
                           SET nrfatura = '{2}',
	                           dtvencimento = '{7}' 
                           WHERE (nrfatura is null or nrfatura = 0) 
                           AND naberfech = 0 
                           AND idcreddev = '{3}' 
                           AND idtptitulo = 3 
                           AND idvenda in (SELECT vendames.idvenda 
                                           FROM vendaitens i 
                                            LEFT OUTER JOIN vendames ON vendames.idvenda = i.idvenda
                                            WHERE vendames.ddataemissao >= '{0}'  
                                            AND vendames.ddataemissao <= '{1}' 
                                            AND vendames.idempresa = '{4}' 
                                            AND vendames.idcliente = '{5}' 
                                            AND vendames.dssolicitante = '{6}' 
                                            AND vendames.nsituacao = 0 
                                            AND ((SELECT sum(nadicbonus) 
                                                  FROM vendaitens 
                                                  WHERE vendaitens.idvenda = vendames.idvenda) > 0)) ";

            sql = string.Format(sql, escaparTextoSql(dtinicial), escaparTextoSql(dtfinal), escaparTextoSql(nrfatura), escaparTextoSql(forbonus),escaparTextoSql(unidadesselecionados),escaparTextoSql(clientesselecionados),escaparTextoSql(agentesselecionados),escaparTextoSql(dtDataVencimento));
            return executaQuerySql(sql, false);
        }

        public DataTable cancelarFatura(String nrfatura)
        {
            // Both statements run in one batch. Clearing the number on sales and contas lets the
            // two bonus invoicing updates select them again, since both filter on an empty number.
            String sql = @"update vendames set nrfaturabonus = null where nrfaturabonus = '{0}'
                            update contas set nrfatura  = null where nrfatura = '{0}'";

            sql = string.Format(sql, escaparTextoSql(nrfatura));
            return executaQuerySql(sql, false);
        }

        public void UpdateFaturaContas(object Chave, object idCliente, string Selecao, string dtvencimento)
        {
            
            //Essa atualizacao de contas vai considerar apenas a conta que tenha seu credito cliente apontando para a conta a receber de Cliente da empresa. Utilizado em situacao onde existe um servico
            //de natureza de servico nao tributavel. Exemplos (Experiencia Gelo) na venda 38422-1
            String sql = @"UPDATE contas SET idbanco = 2, nrfatura = '{0}', dtvencimento = '{3}' 
                           WHERE idtptitulo <> 6 and nrfatura is null  and  idpartida = (select top(1) ncliente from parametroscontabeis) AND idcreddev = '{1}'  
                           AND idvenda IN ( SELECT idvenda FROM vendames WHERE idcliente = '{1}' AND faturatemporaria LIKE '{2}')";
            sql = String.Format(sql, escaparTextoSql(Chave), escaparTextoSql(idCliente), escaparTextoSql(Selecao), escaparTextoSql(dtvencimento));
            this.executaQuerySql(sql, false);
            
        }
        public void UpdateFaturaContasPorParcelamento(object Chave, object idCliente, string Selecao, string dtvencimento, object idmoeda)
        {
            //Essa atualizacao de contas vai considerar apenas a conta que tenha seu credito cliente apontando para a conta a receber de Cliente da empresa. Utilizado em situacao onde existe um servico
            //de natureza de servico nao tributavel. Exemplos (Experiencia Gelo) na venda 38422-1
            String sql = @" UPDATE contas SET idbanco = 2, nrfatura = '{0}', dtvencimento = '{3}' 
                           WHERE nrfatura is null and  idpartida = (select top(1) ncliente from parametroscontabeis) AND idcreddev = '{1}'
                           AND faturatemporaria LIKE '{2}' and idmoeda = {4} ";

            sql = String.Format(sql, escaparTextoSql(Chave), escaparTextoSql(idCliente), escaparTextoSql(Selecao), escaparTextoSql(dtvencimento), idmoeda);
            this.executaQuerySql(sql, false);

        }

        #endregion
    }
}
