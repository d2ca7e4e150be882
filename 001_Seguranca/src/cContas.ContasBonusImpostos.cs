using System;
using System.Data;

namespace Seguranca
{
    /// <summary>
    /// Builds payable entries for one sale. Each instance works both as the record being inserted
    /// (addCampo/Insert) and as a query (addWhere/Carregar). Every generator takes a starting
    /// installment number and returns the next candidate, so a caller can chain the generators and
    /// give each entry a distinct number. All helper objects are built on trasacao, so lookups and
    /// inserts share it.
    /// </summary>
    public partial class cContas : cGeradorSql
    {
        /// <summary>
        /// Creates agent bonus entries (FATPAGARBONUS). When faturadotabelacv is "1", each
        /// non-refund item gets its own entry. Otherwise the sale gets one entry holding the summed
        /// bonus. Returns the installment number after the last one used, or the input unchanged if
        /// nothing was inserted.
        /// </summary>
        public int gerarContasBonusVenda(cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis param, int idUsuarioSession, string gerarcontasnamoeda, string faturadotabelacv)
        {
            decimal pago = 0;

            decimal nadicbonus = 0;
            decimal nadicbonusmo = 0;

            cPessoas pessoa = new cPessoas(trasacao);
            pessoa.addWhere("idPessoa", venda.idCliente);
            pessoa.Carregar();

            cDependentePessoa dependente = new cDependentePessoa(trasacao);
            dependente.addWhere("iddependente", venda.idAgente);
            dependente.Carregar();

            cTipoCategoria tpCategoriaCredDev = new cTipoCategoria(trasacao);
            tpCategoriaCredDev.addWhere("idtpcategoria", 6);
            tpCategoriaCredDev.Carregar();

            // The category 6 lookup throws before any item is touched, so a missing category
            // leaves existing entries as they were.
            if (!tpCategoriaCredDev.temregistro)
            {
                throw new System.Exception("Não foi possível encontrar a conta contabil para a categoria 6 ");
            }

            #region Inclusão do titulo

            cContas conta = new cContas(trasacao);
            int nSeqItens = 0;
            string obs;
            if (faturadotabelacv == "1")
            {
                foreach (DataRow itens in listaItens.Rows)
                {
                    // Refund rows never produce or clear a bonus entry.
                    if (itens["TIPOVENDA"].ToString() == "REEMBOLSO") continue;

                    nSeqItens = (int)itens["idSeqItens"];

                    nadicbonus = Convert.ToDecimal(itens["NADICBONUS"]);
                    nadicbonusmo = Convert.ToDecimal(itens["NADICBONUSMO"]);

                    pago = getPagamentosBonus(venda.idVenda, nSeqItens);

                    // An item with any recorded bonus payment is left alone: its entries are
                    // neither cleared nor recreated. Only a zero bonus is skipped here, so a
                    // negative item bonus still creates an entry.
                    if (pago > 0 || nadicbonus == 0) continue;

                    removeContasBonus(venda.idVenda, nSeqItens);

                    // conta is reused across items, so its fields must be reset before each new
                    // record.
                    conta.AllClean();

                    conta.addCampo("idtitulo", venda.idVenda);
                    conta.addCampo("idvenda", venda.idVenda);
                    conta.addCampo("dsoperacao", "FATPAGARBONUS");
                    // Item sequence 0 or less leaves idseqitens unset.
                    if (nSeqItens > 0) conta.addCampo("idseqitens", nSeqItens);

                    // Cut to 50 characters. For example, a 60-character requester keeps its first
                    // 50. A null or empty requester stores null.
                    conta.addCampo("dsnfautorizacao", !String.IsNullOrEmpty(venda.dsSolicitante) ? venda.dsSolicitante.Length <= 50 ? venda.dsSolicitante : venda.dsSolicitante.Substring(0, 50) : null);
                    conta.addCampo("dtemissao", Convert.ToDateTime(itens["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));
                    conta.addCampo("dtvencimento", Convert.ToDateTime(itens["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));

                    // With "1", the local-currency fields hold NADICBONUS and the *mo fields hold
                    // NADICBONUSMO in the item's currency. Otherwise the entry is in currency 1
                    // and all four amounts are equal.
                    if (gerarcontasnamoeda == "1")
                    {
                        conta.addCampo("idmoeda", itens["idmoeda"].ToString());
                        conta.addCampo("vltitulo", nadicbonus);
                        conta.addCampo("vlfatura", nadicbonus);
                        conta.addCampo("vltitulomo", nadicbonusmo);
                        conta.addCampo("vlfaturamo", nadicbonusmo);
                    }
                    else
                    {// Default o sistema cria em moeda corrente
                        conta.addCampo("idmoeda", 1);
                        conta.addCampo("vltitulo", nadicbonus);
                        conta.addCampo("vlfatura", nadicbonus);
                        conta.addCampo("vltitulomo", nadicbonus);
                        conta.addCampo("vlfaturamo", nadicbonus);
                    }

                    // Observation reads "(client id) company name,requester". For example, client
                    // 42 gives "(42) " followed by dsRazao, a comma and dsSolicitante.
                    obs = "(" + venda.idCliente + ") " + pessoa.getValor("dsRazao");

                    obs += "," + venda.dsSolicitante;

                    conta.addCampo("dsobservacao", obs);
                    conta.addCampo("idbanco", venda.idbanco);
                    conta.addCampo("idcreddev", param.nForBonus); ;
                    conta.addCampo("idservico", venda.IdPacote);
                    conta.addCampo("idunidade", venda.idEmpresa);
                    conta.addCampo("idempresa", venda.idEmpresa);
                    conta.addCampo("naberfech", 0);
                    conta.addCampo("tpconta", 2);
                    conta.addCampo("idtptitulo", 3);
                    conta.addCampo("idcategoria", 6);
                    conta.addCampo("idPartida", tpCategoriaCredDev.getValor("idcontacontabil"));
                    conta.addCampo("idcentrocusto", venda.idCentroCusto);

                    // Verificando o numero das parcelas
                    cContas verificaContas = new cContas(trasacao);
                    verificaContas.addWhere("idtitulo", venda.idVenda);
                    verificaContas.addWhere("nrparcelas", nrParcela);
                    verificaContas.Carregar();

                    while (verificaContas.temregistro)
                    {
                        verificaContas.WhereClean();
                        verificaContas.addWhere("idtitulo", venda.idVenda);
                        verificaContas.addWhere("nrparcelas", ++nrParcela);
                        verificaContas.Carregar();
                    }

                    // idparcela and nrparcelas always carry the same number.
                    conta.addCampo("idparcela", nrParcela);
                    conta.addCampo("nrparcelas", nrParcela);

                    conta.Insert(idUsuarioSession);

                    // Move past the number just used so the next item does not probe it again.
                    nrParcela++;
                }
            }
            else
            {
                foreach (DataRow itens in listaItens.Rows)
                {
                    if (itens["TIPOVENDA"].ToString() == "REEMBOLSO") continue;

                    // Sums the bonus of every non-refund item, whatever its value. For example,
                    // items of 100 and 50 plus a refund of 30 give 150.
                    nadicbonus = nadicbonus + Convert.ToDecimal(itens["NADICBONUS"]);
                }

                // Payments are looked up at sale level with item 0, matching the single aggregated
                // entry.
                pago = getPagamentosBonus(venda.idVenda, 0);

                if (pago == 0)
                {
                    // nSeqItens is still 0 in this branch, so the clearing call is also at sale
                    // level. It runs whenever nothing was paid, even if the new total is zero, and
                    // then no entry replaces the old ones.
                    removeContasBonus(venda.idVenda, nSeqItens);
                }

                // Only a positive total with no payments creates the aggregated entry.
                if (nadicbonus > 0 && pago == 0)
                {
                    conta.AllClean();

                    conta.addCampo("idtitulo", venda.idVenda);
                    conta.addCampo("idvenda", venda.idVenda);
                    conta.addCampo("dsoperacao", "FATPAGARBONUS");
                    // This entry cuts the requester to 30 characters, not 50.
                    conta.addCampo("dsnfautorizacao", !String.IsNullOrEmpty(venda.dsSolicitante) ? venda.dsSolicitante.Length <= 30 ? venda.dsSolicitante : venda.dsSolicitante.Substring(0, 30) : null);
                    // Both dates come from the sale, not from any item.
                    conta.addCampo("dtemissao", venda.dDataEmissao);
                    conta.addCampo("dtvencimento", venda.dDataEmissao);

                    conta.addCampo("idmoeda", 1);
                    conta.addCampo("vltitulo", nadicbonus);
                    conta.addCampo("vltitulomo", nadicbonus);
                    conta.addCampo("vlfatura", nadicbonus);
                    conta.addCampo("vlfaturamo", nadicbonus);

                    obs = "(" + venda.idCliente + ") " + pessoa.getValor("dsRazao");

                    obs += "," + venda.dsSolicitante;

                    conta.addCampo("dsobservacao", obs);
                    conta.addCampo("idbanco", venda.idbanco);
                    conta.addCampo("idcreddev", param.nForBonus); ;
                    conta.addCampo("idservico", venda.IdPacote);
                    conta.addCampo("idunidade", venda.idEmpresa);
                    conta.addCampo("idempresa", venda.idEmpresa);
                    conta.addCampo("naberfech", 0);
                    conta.addCampo("tpconta", 2);
                    conta.addCampo("idtptitulo", 3);
                    conta.addCampo("idcategoria", 6);
                    conta.addCampo("idPartida", tpCategoriaCredDev.getValor("idcontacontabil"));
                    conta.addCampo("idcentrocusto", venda.idCentroCusto);

                    // Verificando o numero das parcelas
                    cContas verificaContas = new cContas(trasacao);
                    verificaContas.addWhere("idtitulo", venda.idVenda);
                    verificaContas.addWhere("nrparcelas", nrParcela);
                    verificaContas.Carregar();

                    while (verificaContas.temregistro)
                    {
                        verificaContas.WhereClean();
                        verificaContas.addWhere("idtitulo", venda.idVenda);
                        verificaContas.addWhere("nrparcelas", ++nrParcela);
                        verificaContas.Carregar();
                    }

                    conta.addCampo("idparcela", nrParcela);
                    conta.addCampo("nrparcelas", nrParcela);

                    conta.Insert(idUsuarioSession);

                    nrParcela++;
                }
            }

            #endregion

            return nrParcela;
        }

        /// <summary>
        /// Creates one withheld income tax entry (FATPAGARIRRF) per non-refund item, owed to
        /// param.nForIRRF. Nothing happens when that id is not positive, and nrParcela comes back
        /// unchanged.
        /// </summary>
        public int gerarContasIRRFVenda(cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis param, int idUsuarioSession, string gerarcontasnamoeda)
        {
            int cred_dev_governo = param.nForIRRF;
            int nSeqItens = 0;
            decimal nValorIrrf = new decimal();
            string obs = "";

            if (cred_dev_governo > 0)
            {
                #region Inclusão do titulo

                cContas conta = new cContas(trasacao);

                cTipoCategoria tpc = new cTipoCategoria(trasacao);

                cContas verificaContas = new cContas(trasacao);

                tpc.addWhere("idtpcategoria", 6);
                tpc.Carregar();
                if (!tpc.temregistro)
                {
                    throw new System.Exception("Não foi possível encontrar a conta contabil para a categoria 6");
                }

                // Read once before the loop. tpc is not queried again inside it.
                string idcontacontabil = tpc.getValorAsString("idcontacontabil");

                foreach (DataRow itens in listaItens.Rows)
                {
                    if (itens["TIPOVENDA"].ToString() == "REEMBOLSO") continue;

                    nSeqItens = (int)itens["IDSEQITENS"];
                    nValorIrrf = (decimal)itens["NVALORIRRF"];

                    // Items with a recorded tax payment keep their current entries.
                    if (getPagamentosImposto(venda.idVenda, nSeqItens, "FATPAGARIRRF") != 0) continue;

                    // Clearing comes before the zero check, so an item whose tax dropped to zero
                    // loses its unpaid entries and gets no replacement.
                    removeContasPagamentoImposto(venda.idVenda, cred_dev_governo, nSeqItens, "FATPAGARIRRF");

                    if (nValorIrrf == 0) continue;

                    // conta and verificaContas are cleaned at the end of each inserted item. Every
                    // skip above happens before any addCampo/addWhere, so a skipped item leaves
                    // both empty for the next one.
                    conta.addCampo("idtitulo", venda.idVenda);
                    conta.addCampo("idvenda", venda.idVenda);
                    conta.addCampo("dsnfautorizacao", venda.nNotaFiscal);
                    conta.addCampo("dtemissao", Convert.ToDateTime(itens["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));
                    conta.addCampo("dtvencimento", Convert.ToDateTime(itens["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));

                    if (gerarcontasnamoeda == "1")
                    {
                        conta.addCampo("idmoeda", itens["idMoeda"]);
                        conta.addCampo("vltitulo", nValorIrrf);
                        conta.addCampo("vlfatura", nValorIrrf);
                        // In item currency, the *mo amounts come from NVALORIRRFMO, and the local
                        // ones from NVALORIRRF.
                        conta.addCampo("vlfaturamo", (decimal)itens["NVALORIRRFMO"]);
                        conta.addCampo("vltitulomo", (decimal)itens["NVALORIRRFMO"]);
                    }
                    else
                    {// Default o sistema cria em moeda corrente
                        conta.addCampo("vltitulo", nValorIrrf);
                        conta.addCampo("vlfatura", nValorIrrf);
                        conta.addCampo("vlfaturamo", nValorIrrf);
                        conta.addCampo("vltitulomo", nValorIrrf);
                        conta.addCampo("idmoeda", 1);
                    }

                    obs = "Venda: " + venda.idVenda.ToString() + ", Item: " + nSeqItens.ToString();
                    conta.addCampo("dsobservacao", obs);
                    conta.addCampo("idbanco", venda.idbanco);
                    conta.addCampo("dsoperacao", "FATPAGARIRRF");
                    if (cred_dev_governo != 0) conta.addCampo("idcreddev", cred_dev_governo); ;
                    conta.addCampo("idservico", venda.IdPacote);
                    conta.addCampo("idunidade", venda.idEmpresa);
                    conta.addCampo("idempresa", venda.idEmpresa);
                    conta.addCampo("naberfech", 0);
                    conta.addCampo("tpconta", 2);
                    // Title type is fixed at 4 for this tax. The IOF generator reads its type from
                    // a parameter instead.
                    conta.addCampo("idtptitulo", 4);
                    conta.addCampo("idcategoria", 6);
                    conta.addCampo("idPartida", idcontacontabil);
                    conta.addCampo("idcentrocusto", venda.idCentroCusto);

                    // Verificando o numero das parcelas
                    verificaContas.addWhere("idtitulo", venda.idVenda);
                    verificaContas.addWhere("nrparcelas", nrParcela);
                    verificaContas.Carregar();

                    while (verificaContas.temregistro)
                    {
                        verificaContas.WhereClean();
                        verificaContas.addWhere("idtitulo", venda.idVenda);
                        verificaContas.addWhere("nrparcelas", ++nrParcela);
                        verificaContas.Carregar();
                    }

                    conta.addCampo("idparcela", nrParcela);
                    conta.addCampo("nrparcelas", nrParcela);
                    conta.addCampo("idSeqItens", nSeqItens);
                    conta.addCampo("DataIn", Convert.ToDateTime(itens["DDATAIN"]).ToString("yyyy-MM-dd"));
                    conta.addCampo("DataOut", Convert.ToDateTime(itens["DDATAOUT"]).ToString("yyyy-MM-dd"));
                    conta.addCampo("PaxPrincipal", itens["PaxPrincipal"]);
                    conta.Insert(idUsuarioSession);

                    nrParcela++;

                    // Reset so the next item's fields and installment query do not stack on this
                    // one's.
                    conta.AllClean();
                    tpc.AllClean();
                    verificaContas.AllClean();

                }

                #endregion

            }

            return nrParcela;
        }

        /// <summary>
        /// Creates one IOF entry (FATPAGARIOF) per non-refund item. It runs only when
        /// param.nForIRRF is positive, and uses it as the creditor.
        /// </summary>
        public int gerarContasIOFVenda(cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis param, int idUsuarioSession, string gerarcontasnamoeda)
        {
            int cred_dev_governo = param.nForIRRF;

            int nSeqItens = 0;

            decimal nValorIof = new decimal();

            string obs = "";

            if (cred_dev_governo > 0)
            {

                #region Inclusão do titulo

                cContas conta = new cContas(trasacao);

                cTipoCategoria tpc = new cTipoCategoria(trasacao);

                cContas verificaContas = new cContas(trasacao);

                cParametros parametro = new cParametros(trasacao);

                tpc.addWhere("idtpcategoria", 6);
                tpc.Carregar();

                if (!tpc.temregistro)
                {
                    throw new System.Exception("Não foi possível encontrar a conta contabil para a categoria 6");
                }

                string idtplencamento = tpc.getValorAsString("idcontacontabil");

                // The IOF title type comes from the tptituloIOF parameter. Without it the method
                // throws before any item is processed.
                parametro.addWhere("nmparametro", "tptituloIOF");
                parametro.Carregar();

                if (!parametro.temregistro)
                {
                    throw new System.Exception("Não foi possível encontrar o parametro do tipo de titulo IOF");
                }

                foreach (DataRow itens in listaItens.Rows)
                {
                    if (itens["TIPOVENDA"].ToString() == "REEMBOLSO") continue;
                    // Reset for every item: a null NVALORIOF leaves the value untouched, and
                    // without this it would keep the previous item's tax.
                    nValorIof = 0;

                    nSeqItens = (int)itens["IDSEQITENS"];

                    // DBNull.ToString() is empty, so a null IOF counts as zero.
                    if (!String.IsNullOrEmpty(itens["NVALORIOF"].ToString())) nValorIof = (decimal)itens["NVALORIOF"];

                    if (getPagamentosImposto(venda.idVenda, nSeqItens, "FATPAGARIOF") != 0) continue;

                    removeContasPagamentoImposto(venda.idVenda, cred_dev_governo, nSeqItens, "FATPAGARIOF");

                    // Same order as IRRF: unpaid entries are cleared even when the new IOF is
                    // zero.
                    if (nValorIof == 0) continue;

                    conta.addCampo("idtitulo", venda.idVenda);
                    conta.addCampo("idvenda", venda.idVenda);
                    conta.addCampo("dsnfautorizacao", venda.nNotaFiscal);
                    conta.addCampo("dtemissao", Convert.ToDateTime(itens["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));
                    conta.addCampo("dtvencimento", Convert.ToDateTime(itens["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));

                    if (gerarcontasnamoeda == "1")
                    {
                        conta.addCampo("idmoeda", itens["idMoeda"]);
                        conta.addCampo("vltitulo", nValorIof);
                        conta.addCampo("vlfatura", nValorIof);
                        conta.addCampo("vlfaturamo", (decimal)itens["NVALORIOFMO"]);
                        conta.addCampo("vltitulomo", (decimal)itens["NVALORIOFMO"]);
                    }
                    else
                    {// Default o sistema cria em moeda corrente
                        conta.addCampo("vltitulo", nValorIof);
                        conta.addCampo("vlfatura", nValorIof);
                        conta.addCampo("vlfaturamo", nValorIof);
                        conta.addCampo("vltitulomo", nValorIof);
                        conta.addCampo("idmoeda", 1);
                    }

                    obs = "Venda: " + venda.idVenda.ToString() + ", Item: " + nSeqItens.ToString();
                    conta.addCampo("dsobservacao", obs);
                    conta.addCampo("idbanco", venda.idbanco);
                    conta.addCampo("dsoperacao", "FATPAGARIOF");
                    if (cred_dev_governo != 0) conta.addCampo("idcreddev", cred_dev_governo); ;
                    conta.addCampo("idservico", venda.IdPacote);
                    conta.addCampo("idunidade", venda.idEmpresa);
                    conta.addCampo("idempresa", venda.idEmpresa);
                    conta.addCampo("naberfech", 0);
                    conta.addCampo("tpconta", 2);
                    conta.addCampo("idtptitulo", parametro.getValorAsInt("vlparametro"));
                    conta.addCampo("idcategoria", 6);
                    conta.addCampo("idPartida", idtplencamento);
                    conta.addCampo("idcentrocusto", venda.idCentroCusto);

                    // Verificando o numero das parcelas
                    verificaContas.addWhere("idtitulo", venda.idVenda);
                    verificaContas.addWhere("nrparcelas", nrParcela);
                    verificaContas.Carregar();

                    while (verificaContas.temregistro)
                    {
                        verificaContas.WhereClean();
                        verificaContas.addWhere("idtitulo", venda.idVenda);
                        verificaContas.addWhere("nrparcelas", ++nrParcela);
                        verificaContas.Carregar();
                    }

                    conta.addCampo("idparcela", nrParcela);
                    conta.addCampo("nrparcelas", nrParcela);
                    conta.addCampo("idSeqItens", nSeqItens);
                    conta.addCampo("DataIn", Convert.ToDateTime(itens["DDATAIN"]).ToString("yyyy-MM-dd"));
                    conta.addCampo("DataOut", Convert.ToDateTime(itens["DDATAOUT"]).ToString("yyyy-MM-dd"));
                    conta.addCampo("PaxPrincipal", itens["PaxPrincipal"]);
                    conta.Insert(idUsuarioSession);

                    nrParcela++;

                    conta.AllClean();
                    tpc.AllClean();
                    verificaContas.AllClean();

                }

                #endregion

            }

            return nrParcela;
        }

        /// <summary>
        /// Creates promoter commission entries per non-refund item. The promoter comes from the
        /// sale, is replaced by the item's IDPROMOTORITEM when nSistema is 1, and is replaced by
        /// vpromotorfixo whenever that is not "0".
        /// </summary>
        public int gerarContasComissaoPromotor(cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis parametrosContabeis, int idUsuarioSession, string gerarcontasnamoeda, string vpromotorfixo = "0")
        {
            int nSeqItens = 0;

            decimal pago = 0;

            decimal vlcomissaopromotor = 0;
            string obs = "";

            #region Inclusão do titulo

            cContas conta = new cContas(trasacao);
            cTipoCategoria tpc = new cTipoCategoria(trasacao);
            cContas verificaContas = new cContas(trasacao);

            tpc.addWhere("idtpcategoria", 11);
            tpc.Carregar();
            if (!tpc.temregistro)
            {
                throw new System.Exception("Não foi possível encontrar a conta contabil para a categoria 11");
            }

            string idcontacontabil = tpc.getValorAsString("idcontacontabil");

            foreach (DataRow itens in listaItens.Rows)
            {
                if (itens["TIPOVENDA"].ToString() == "REEMBOLSO") continue;

                string IdPromotor = venda.idPromotor.ToString();

                if (venda.nSistema == 1)
                {
                    IdPromotor = itens["IDPROMOTORITEM"].ToString();
                }
                if(vpromotorfixo !="0"){
                    IdPromotor = vpromotorfixo.ToString();
                }

                // An empty promoter becomes "0" so the Convert.ToInt32 calls below get a number. A
                // non-numeric id would still throw there.
                if (String.IsNullOrEmpty(IdPromotor)) IdPromotor = "0";
                 

                nSeqItens = (int)itens["IDSEQITENS"];

                // Commission is quantity times the per-unit commission. For example, 3 × 25.00
                // gives 75.00.
                vlcomissaopromotor = Convert.ToDecimal(itens["NQUANTIDADE"]) * Convert.ToDecimal(itens["NCOMISSAOPROMOTOR"]);

                pago = getPagamentosPromotor(venda.idVenda, nSeqItens, Convert.ToInt32(IdPromotor));

                // Unpaid entries are cleared before the cancel/zero checks, so a cancelled or
                // zero-commission item ends with none.
                if (pago == 0) removeContasComissaoPromotor(venda.idVenda, nSeqItens, Convert.ToInt32(IdPromotor));

                // A null status counts as 0, which is not treated as cancelled.
                if ((!String.IsNullOrEmpty(itens["IDSTATUSSERVICO"].ToString()) ? Convert.ToInt32(itens["IDSTATUSSERVICO"]) : 0) == (int)tpsServicoEmissivo.SERVICO_CANCELADO ||
                    vlcomissaopromotor == 0 || pago != 0) continue;


                obs = "Venda: " + venda.idVenda.ToString() + ", Item: " + nSeqItens.ToString();
                conta.addCampo("idtitulo", venda.idVenda);
                conta.addCampo("idvenda", venda.idVenda);
                conta.addCampo("dsnfautorizacao", venda.nNotaFiscal);
                // With nSistema 1, unit and company come from the item, and each date is set only
                // when its column is filled. Otherwise the due date falls back to the item's
                // emission date when DVENCIMENTOPROMOTOR is empty.
                if (venda.nSistema == 1)
                {
                    conta.addCampo("idunidade", itens["IDUNIDADE"]);
                    conta.addCampo("idempresa", itens["IDUNIDADE"]);
                    if (!String.IsNullOrEmpty(itens["DATAAPRESENTACAO"].ToString())) conta.addCampo("dtvencimento", Convert.ToDateTime(itens["DATAAPRESENTACAO"]).ToString("yyyy-MM-dd"));
                    if (!String.IsNullOrEmpty(itens["DDATARESERVA"].ToString())) conta.addCampo("dtemissao", Convert.ToDateTime(itens["DDATARESERVA"]).ToString("yyyy-MM-dd"));
                }
                else
                {
                    conta.addCampo("dtemissao", Convert.ToDateTime(itens["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));
                    conta.addCampo("dtvencimento", !String.IsNullOrEmpty(itens["DVENCIMENTOPROMOTOR"].ToString()) ? Convert.ToDateTime(itens["DVENCIMENTOPROMOTOR"]).ToString("yyyy-MM-dd")
                        : Convert.ToDateTime(itens["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));
                    conta.addCampo("idunidade", venda.idEmpresa);
                    conta.addCampo("idempresa", venda.idEmpresa);
                }
                conta.addCampo("idcreddev", IdPromotor);
                conta.addCampo("dsoperacao", "FATPROMOTOR");
                if (gerarcontasnamoeda == "1")
                {
                    conta.addCampo("idmoeda", itens["idMoeda"]);
                    conta.addCampo("vltitulo", vlcomissaopromotor);
                    conta.addCampo("vlfatura", vlcomissaopromotor);
                    // The *mo amounts use the same quantity with the per-unit commission in the
                    // item's currency.
                    conta.addCampo("vlfaturamo", Convert.ToDecimal(itens["NQUANTIDADE"]) * Convert.ToDecimal(itens["NCOMISSAOPROMOTORMO"]));
                    conta.addCampo("vltitulomo", Convert.ToDecimal(itens["NQUANTIDADE"]) * Convert.ToDecimal(itens["NCOMISSAOPROMOTORMO"]));
                }
                else
                {// Default o sistema cria em moeda corrente
                    conta.addCampo("idmoeda", 1);
                    conta.addCampo("vltitulo", vlcomissaopromotor);
                    conta.addCampo("vltitulomo", vlcomissaopromotor);
                    conta.addCampo("vlfatura", vlcomissaopromotor);
                    conta.addCampo("vlfaturamo", vlcomissaopromotor);
                }
                conta.addCampo("dsobservacao", obs);
                // Bank is fixed at 1 here, not taken from the sale as in the other generators.
                conta.addCampo("idbanco", 1);
                conta.addCampo("idservico", venda.IdPacote);
                conta.addCampo("naberfech", 0);
                conta.addCampo("tpconta", 2);
                conta.addCampo("idtptitulo", 9);
                conta.addCampo("idcategoria", 11);
                conta.addCampo("idPartida", idcontacontabil.ToString());
                conta.addCampo("idcentrocusto", venda.idCentroCusto);

                // Verificando o numero das parcelas
                verificaContas.addWhere("idtitulo", venda.idVenda);
                verificaContas.addWhere("nrparcelas", nrParcela);
                verificaContas.Carregar();

                while (verificaContas.temregistro)
                {
                    verificaContas.WhereClean();
                    verificaContas.addWhere("idtitulo", venda.idVenda);
                    verificaContas.addWhere("nrparcelas", ++nrParcela);
                    verificaContas.Carregar();
                }

                conta.addCampo("idparcela", nrParcela);
                conta.addCampo("nrparcelas", nrParcela);
                conta.addCampo("idSeqItens", nSeqItens);
                conta.addCampo("dsoperacao", "FATPAGARPROMOTOR");
                // Stay dates are optional for promoter entries. The tax generators require both.
                if (!String.IsNullOrEmpty(itens["DDATAIN"].ToString())) conta.addCampo("DataIn", Convert.ToDateTime(itens["DDATAIN"]).ToString("yyyy-MM-dd"));
                if (!String.IsNullOrEmpty(itens["DDATAOUT"].ToString())) conta.addCampo("DataOut", Convert.ToDateTime(itens["DDATAOUT"]).ToString("yyyy-MM-dd"));
                conta.addCampo("PaxPrincipal", itens["PaxPrincipal"]);
                conta.Insert(idUsuarioSession);

                nrParcela++;

                conta.AllClean();
                tpc.AllClean();
                verificaContas.AllClean();

            }

            #endregion

            return nrParcela;
        }

        /// <summary>
        /// Creates supplier prepayment entries (PREPAGAMENTO) per non-refund item, owed to the
        /// item's IDFORNECEDOR under category 5.
        /// </summary>
        public int gerarContasPrePagamento(cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis parametrosContabeis, int idUsuarioSession, string gerarcontasnamoeda)
        {
            int nSeqItens = 0;
            decimal pago = 0;
            decimal vlprepagamento = 0;

            #region Inclusão do titulo

            cContas conta = new cContas(trasacao);
            cTipoCategoria tpc = new cTipoCategoria(trasacao);
            cContas verificaContas = new cContas(trasacao);

            tpc.addWhere("idtpcategoria", 5);
            tpc.Carregar();
            if (!tpc.temregistro)
            {
                throw new System.Exception("Não foi possível encontrar a conta contabil para a categoria 5");
            }

            string idcontacontabil = tpc.getValorAsString("idcontacontabil");

            foreach (DataRow itens in listaItens.Rows)
            {
                if (itens["TIPOVENDA"].ToString() == "REEMBOLSO") continue;

                nSeqItens = (int)itens["IDSEQITENS"];

                // Items with a recorded prepayment payment keep their entries.
                if (getPagamentoPrePagamento(venda.idVenda, nSeqItens) != 0) continue;

                removeContasPrePagamento(venda.idVenda, nSeqItens);

                // Clearing runs before these checks, so an item whose prepayment became null or
                // zero loses its unpaid entries.
                if (itens["NVALORPREPAGTO"] == DBNull.Value) continue;

                vlprepagamento = (decimal)itens["NVALORPREPAGTO"];

                if (vlprepagamento == 0) continue;

                cMoeda moeda = new cMoeda(trasacao);
                moeda.addWhere("IdMoeda", itens["IDMOEDAPREPAGTO"]);

                moeda.Carregar();

                // pago is reused here to hold the prepayment converted with the currency's
                // conversion factor ("*" when none is stored) and the supplier exchange rate. The
                // raw value stays in vlprepagamento.
                pago = funcoes.calculacambio(moeda.getValorAsString("dsFatorConversao", "*"), vlprepagamento, (decimal)itens["NCAMBIOFORNECEDOR"], 3);


                conta.addCampo("idtitulo", venda.idVenda);
                conta.addCampo("idvenda", venda.idVenda);
                conta.addCampo("idseqitens", nSeqItens);
                conta.addCampo("dsnfautorizacao", venda.nNotaFiscal);
                // Without a prepayment date, both dates fall back to the sale's emission date.
                conta.addCampo("dtemissao", itens["DDATAPREPAGTO"].Equals(DBNull.Value) ? venda.dDataEmissao : itens["DDATAPREPAGTO"]);
                conta.addCampo("dtvencimento", itens["DDATAPREPAGTO"].Equals(DBNull.Value) ? venda.dDataEmissao : itens["DDATAPREPAGTO"]);
                conta.addCampo("idmoeda", itens["IDMOEDAPREPAGTO"]);
                // For currency 1, all four amounts carry the converted value. For any other
                // currency, the *mo amounts keep the original prepayment and the local amounts
                // take the converted one.
                if (itens["IDMOEDAPREPAGTO"].ToString() == "1")
                {
                    conta.addCampo("vlfaturamo", pago);
                    conta.addCampo("vltitulomo", pago);
                    conta.addCampo("vlfatura", pago);
                    conta.addCampo("vltitulo", pago);
                }
                else
                {
                    conta.addCampo("vlfaturamo", vlprepagamento);
                    conta.addCampo("vltitulomo", vlprepagamento);
                    conta.addCampo("vlfatura", pago);
                    conta.addCampo("vltitulo", pago);
                }

                conta.addCampo("dsobservacao", "Prépagamento");
                conta.addCampo("idbanco", venda.idbanco);
                conta.addCampo("idcreddev", itens["IDFORNECEDOR"]);
                conta.addCampo("idservico", venda.IdPacote);
                conta.addCampo("idunidade", venda.idEmpresa);
                conta.addCampo("idempresa", venda.idEmpresa);
                conta.addCampo("naberfech", 0);
                conta.addCampo("tpconta", 2);
                conta.addCampo("idtptitulo", 7);
                conta.addCampo("idcategoria", 5);
                conta.addCampo("dsoperacao", "PREPAGAMENTO");
                conta.addCampo("PrestadorServico", itens["DSNOMEPRESTADOR"]);
                conta.addCampo("DataIn", Convert.ToDateTime(itens["DDATAIN"]).ToString("yyyy-MM-dd"));
                conta.addCampo("DataOut", Convert.ToDateTime(itens["DDATAOUT"]).ToString("yyyy-MM-dd"));
                conta.addCampo("PaxPrincipal", itens["PaxPrincipal"]);
                conta.addCampo("idPartida", idcontacontabil);
                conta.addCampo("idcentrocusto", venda.idCentroCusto);

                // Verificando o numero das parcelas
                verificaContas.addWhere("idtitulo", venda.idVenda);
                verificaContas.addWhere("nrparcelas", nrParcela);
                verificaContas.Carregar();

                while (verificaContas.temregistro)
                {
                    verificaContas.WhereClean();
                    verificaContas.addWhere("idtitulo", venda.idVenda);
                    verificaContas.addWhere("nrparcelas", ++nrParcela);
                    verificaContas.Carregar();
                }

                conta.addCampo("idparcela", nrParcela);
                conta.addCampo("nrparcelas", nrParcela);

                conta.Insert(idUsuarioSession);

                nrParcela++;

                // Reset so the next item starts with an empty record and a fresh installment
                // query.
                conta.AllClean();
                tpc.AllClean();
                verificaContas.AllClean();

            }

            #endregion

            return nrParcela;
        }

    }

}
