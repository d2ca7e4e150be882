using System;
using System.Collections.Generic;
using System.Data;
namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
    /// <summary>
    /// This runs the checks on settings, totals, items, parcels and cards, then sets status and
    /// dates, saves the sale and builds accounts. Each failed check throws an Exception whose
    /// message starts with "#". Report removal and auto-conference already write before some
    /// checks, so a later throw leaves them unless the transaction is rolled back.
    /// </summary>
    public void processarPagamentosVendaEmissivo(int idUsuarioSession, string diretorio)
        {
            cUsuarioPermissoes permissoes = new cUsuarioPermissoes(this.trasacao);
            permissoes.carregarPermissoes(idUsuarioSession);

            cParametrosContabeis parametrosContabeis = new cParametrosContabeis(this.trasacao);
            cCartoesDaVenda cv = new cCartoesDaVenda(this.trasacao);
            cParametros par = new cParametros(this.trasacao);


            string tipoValores      = "2";
            string promotorfixo     = "0";

            par.addWhere("nmparametro", "tipovalores");
            par.Carregar();

            if (par.temregistro)
            {
                tipoValores = par.getValorAsString("vlparametro").ToString();
            }
            par.AllClean();
            par.addWhere("nmparametro", "promotorfixo");
            par.Carregar();

            if (par.temregistro)
            {
                promotorfixo = par.getValorAsString("vlparametro").ToString();
            }

            int gerarNotaVendasEmissivo = par.getParametroPorChaveInt(par, "gerarnota_vendasemissivopagamento", 0);
            string dataInicioGerarNotaFiscalEletronica = par.getParametroPorChaveString(par, "iniciogerarnfeetronica", "");

            string faturadotabelacv = "0";
            cParametros par1 = new cParametros(this.trasacao);
            par1.addWhere("nmparametro", "faturadotabelacv");
            par1.Carregar();

            if (par1.temregistro)
            {
                faturadotabelacv = par1.getValorAsString("vlparametro");
            }

            string solicitarcambio = "1";
            cParametros par2 = new cParametros(this.trasacao);
            par2.addWhere("nmparametro", "solicitarcambio");
            par2.Carregar();

            if (par2.temregistro)
            {
                solicitarcambio = par2.getValorAsString("vlparametro");
            }



            parametrosContabeis.carregarParametros(this.idEmpresa);

            int conferirPagtoMoeda = 0;
            cParametros par3 = new cParametros(this.trasacao);
            par3.addWhere("nmparametro", "conferirpagtomoeda");
            par3.Carregar();

            if (par3.temregistro)
            {
                conferirPagtoMoeda = par3.getValorAsInt("vlparametro");
            }

            decimal vlConsiderarDiferencaVenda = 0;
            cParametros par4 = new cParametros(this.trasacao);
            par4.addWhere("nmparametro", "vlConsiderarDiferencaVenda");
            par4.Carregar();

            if (par4.temregistro)
            {
                // The parameter is stored as hundredths of the currency unit. A stored 50 becomes
                // a tolerance of 0.50.
                vlConsiderarDiferencaVenda = par4.getValorAsDecimal("vlparametro") / 100;
            }


            if (gerarNotaVendasEmissivo > 0) // Se a configuração para gerar nota de fatura na venda emissivo é SIM acontece as validações qnd é na baixa do pagamento 
            {
                if (string.IsNullOrEmpty(dataInicioGerarNotaFiscalEletronica))
                {
                    throw new Exception("# informe nos parametros do sistema a data de inicio para a validação dos valores para as notas fiscais !");
                }
                else
                {
                    // The check applies only from the configured start date on. That parameter
                    // must parse as a date, or Convert.ToDateTime throws.
                    if (
                        PagamentoNota.valorTotalPagtoNota != this.nPagoCreditoLoja
                        &&
                        this.dDataContabil >= Convert.ToDateTime(dataInicioGerarNotaFiscalEletronica)
                        )
                    {
                        throw new Exception($@"<b>A soma dos pagamentos das NFSe do valor Faturado por Passageiro: {PagamentoNota.valorTotalPagtoNota} (NFSe Pagamento Faturado) não bate com o total faturado {this.nPagoCreditoLoja}. </b> <br/> <b><p style='color: #ff143f'>Verifique na aba Pagamentos, seção NFSe Pagamento Faturado, os valores lançados.</p></b>");
                    }
                }
            }

            this.removerRelatoriosDaVenda(diretorio);
            // Row 0 of this table is read directly below, so it must return at least one row.
            DataTable dt = cv.ValorTotalPgto(this.idVenda);

            // With these settings the store credit is zeroed before the totals checks. When
            // faturadotabelacv is "1", it is reloaded from the card table just before saving.
            if (tipoValores == "0" || faturadotabelacv == "1")
            {
              this.nparcelasCredLoja = 1;
              this.nPagoCreditoLoja = 0;
            }
            
            int DifAutoriz = 0;

            if (solicitarcambio == "1")
            {
                this.nTotaldaVenda = 0;
                this.nValorRepasse = 0;
                this.nPagoCartaoCccf = 0;
                nPagoCartaoCccfLoja = 0;
                DiferencaVenda = 0;

                // With no profitability rows, a zero row is added. The totals stay at the zero
                // values set just above.
                DataTable dtCalc = calcularRentabilidadeVenda(this.idVenda,false);
                if (dtCalc.Rows.Count == 0)
                {
                    DataRow row = dtCalc.NewRow();
                    row["totalvenda"] = 0;
                    row["totalrepasse"] = 0;
                    row["totalpagodireto"] = 0;
                    row["totalpagodiretoloja"] = 0;
                    row["DiferencaVenda"] = 0;
                    row["itens"] = 0;
                    dtCalc.Rows.Add(row);
                }
                else
                {
                    this.nTotaldaVenda = Convert.ToDecimal(dtCalc.Rows[0]["totalvenda"]);
                    this.nValorRepasse = Convert.ToDecimal(dtCalc.Rows[0]["totalrepasse"]);
                    this.nPagoCartaoCccf = Convert.ToDecimal(dtCalc.Rows[0]["totalpagodireto"]);
                    nPagoCartaoCccfLoja = Convert.ToDecimal(dtCalc.Rows[0]["totalpagodiretoloja"]);
                    DiferencaVenda = Convert.ToDecimal(dtCalc.Rows[0]["DiferencaVenda"]);
                }
                // This is the absolute profitability difference. The tolerance below is granted
                // only when it is nonzero.
                decimal DifMenorPermit = DiferencaVenda;
                if (DifMenorPermit < 0) { DifMenorPermit *= -1; }



                // DateTime.MinValue, formatted as 0001-01-01, means the date was never set.
                if (this.dVencimentoRepasse.ToString("yyyy-MM-dd") == "0001-01-01" || string.IsNullOrEmpty(this.dVencimentoRepasse.ToString()))
                {
                    throw new Exception("#Informar a data de vencimento do repasse.");
                }
                
                // The interest total decides how the paid amount is compared. Above 1 it is
                // subtracted from the paid sum, and below 1 it is ignored. At exactly 1 neither
                // check runs. Example: total 1000, credit 300, direct 200, receivable 520 and
                // interest 20 gives 1000, so the sale passes.
                if ((this.nTotaldaVenda != (this.nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]) - Convert.ToDecimal(dt.Rows[0]["TotalJuros"])))
                    && Convert.ToDecimal(dt.Rows[0]["TotalJuros"]) > 1
                    ) 
                {
                    decimal DiferencaFatura = this.nTotaldaVenda - (this.nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]) - Convert.ToDecimal(dt.Rows[0]["TotalJuros"]));
                    decimal DiferencaFaturaMenorPermit = DiferencaFatura;
                    if (DiferencaFaturaMenorPermit < 0) { DiferencaFaturaMenorPermit *= -1; }
                    DiferencaVenda = DiferencaFatura;

                    // A mismatch is accepted only when the profitability difference is nonzero and
                    // the absolute mismatch is within the tolerance. With a tolerance of 0.50, a
                    // mismatch of -0.30 passes and DiferencaVenda keeps -0.30.
                    if (DifMenorPermit != 0 && DiferencaFaturaMenorPermit <= vlConsiderarDiferencaVenda) { DifAutoriz = 1; }

                    if (DifAutoriz == 0) { throw new Exception($"#A soma dos valores de pagamento não condizem com o valor total da venda: {this.nTotaldaVenda}.  " +
                    $"Total pago: {(this.nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]) - Convert.ToDecimal(dt.Rows[0]["TotalJuros"]))}  " +
                    $"Diferença: {DiferencaFatura} "); }

                } else if ((this.nTotaldaVenda != (this.nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"])))
                    && Convert.ToDecimal(dt.Rows[0]["TotalJuros"]) < 1
                    )
                {
                    decimal DiferencaFatura = this.nTotaldaVenda - (this.nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]));
                    decimal DiferencaFaturaMenorPermit = DiferencaFatura;
                    if (DiferencaFaturaMenorPermit < 0) { DiferencaFaturaMenorPermit *= -1; }
                    DiferencaVenda = DiferencaFatura;

                    if (DifMenorPermit != 0 && DiferencaFaturaMenorPermit <= vlConsiderarDiferencaVenda) { DifAutoriz = 1; }

                    if (DifAutoriz == 0) { throw new Exception($"#A soma dos valores de pagamento não condizem com o valor total da venda: {this.nTotaldaVenda}.  " +
                    $"Total pago: {(this.nPagoCreditoLoja + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]) + Convert.ToDecimal(dt.Rows[0]["TotalReceber"]))}  " +
                    $"Diferença: {DiferencaFatura} "); }
                }
                else
                {
                    // Prefixing "0" turns a null or DBNull value into "0", so it parses as zero.
                    this.nPagoCartaoLoja = Convert.ToDecimal("0" + dt.Rows[0]["totalPgtos"]?.ToString());
                }

                // The store-card items must match the card distribution exactly, with no
                // tolerance.
                if (nPagoCartaoCccfLoja != Convert.ToDecimal(dt.Rows[0]["operFornecedorLoja"]))
                {
                    throw new Exception($"#Total informado nos itens com cartão loja não conferem com a distribuição dos cartões a pagar. CCCF Loja: {nPagoCartaoCccfLoja}. Total Distribuido: {Convert.ToDecimal(dt.Rows[0]["operFornecedorLoja"])}");
                }

                // Supplier payments are the store-card operator amount plus direct payments. They
                // must equal the direct total exactly.
                decimal totalFornecedor = Convert.ToDecimal(dt.Rows[0]["operFornecedorLoja"]) + Convert.ToDecimal(dt.Rows[0]["diretoFornecedor"]);
                if (!totalFornecedor.Equals(this.nPagoCartaoCccf))
                {
                    throw new Exception($"#A soma dos valores do pagamento Direto não condizem com a soma dos pagamentos ao fornecedor. CCCF: {this.nPagoCartaoCccf}. - Pgto Fornecedor: {totalFornecedor}");
                }
            }
            // DiferencaVenda survives only when a tolerance was granted above. It is also reset to
            // zero when solicitarcambio is not "1".
            if (DifAutoriz == 0) { DiferencaVenda = 0; }


            // sSQL collects a message for every currency whose distribution is off, so one
            // exception reports them all.
            String sSQL;
            sSQL = "";

            if (conferirPagtoMoeda == 1)
            {
                List<Dictionary<string, string>> rentabilidadePorMoeda = CalcularRentabilidadePorMoeda(this.idVenda, 0, false);
                for (int i = 0; i < rentabilidadePorMoeda.Count; i++)
                {
                    // Each currency's totals stay in locals, so the sale's fields keep the local
                    // totals that the parcel, anticipation and accounting checks below and the
                    // save use.
                    decimal totalVendaMoeda = Convert.ToDecimal(rentabilidadePorMoeda[i]["totalvendaMO"]);
                    decimal valorRepasseMoeda = Convert.ToDecimal(rentabilidadePorMoeda[i]["totalrepasseMO"]);
                    decimal pagoCartaoCccfMoeda = Convert.ToDecimal(rentabilidadePorMoeda[i]["totalpagodiretoMO"]);
                    decimal pagoCartaoCccfLojaMoeda = Convert.ToDecimal(rentabilidadePorMoeda[i]["totalpagodiretolojaMO"]);
                    if (Convert.ToInt32(rentabilidadePorMoeda[i]["itens"]) == 0)
                    {
                        throw new System.Exception("#Não foi informado item para a venda.");
                    }
                    if (Convert.ToDecimal(rentabilidadePorMoeda[i]["faltadistribuirMO"]) != 0)
                    {
                        sSQL = sSQL + " Total informado na Moeda " + rentabilidadePorMoeda[i]["moeda"] + " não confere, A Informar: " + rentabilidadePorMoeda[i]["faltadistribuirMO"] + "   ";
                    }
                }

                if (sSQL != "")
                {
                    throw new System.Exception("#" + sSQL);
                }
            }

            cVendaPax vendaPax = new cVendaPax(this.trasacao);
            vendaPax.addWhere("idVenda", this.idVenda);
            DataTable dtVendaPax = vendaPax.getTodosRegistros(false);

            // Passengers are required only for the EMISSIVO system.
            if (this.nSistema == cVendasEmissivo.EMISSIVO && dtVendaPax.Rows.Count == 0)
            {
                throw new System.Exception("#É necessário informar os pax dos itens da venda.");
            }

            cPessoas CliFor = new cPessoas();
            CliFor.AllClean();
            CliFor.addWhere("idPessoa", this.idCliente);
            CliFor.Carregar();

            if (CliFor.getValorAsString("flativo").ToString() == "0")
            {
                throw new Exception("# Cliente está inativo, processamento não permitido !");
            }

            cVendaItensEmissivo vendaitens = new cVendaItensEmissivo(this.trasacao);
            vendaitens.AllClean();
            DataTable dtVendaItens = vendaitens.executaQuerySql(String.Format(@"select isnull(i.idcidadedestino,0) idcidadedestinoC,i.*, s.dscateg, s.nNacInt , vm.nSituacaoProcessada 
                from vendaitens i join VendaMes vm on vm.idvenda = i.IDVENDA left outer join servicos s on s.idservico = i.idservico
                where i.idvenda = {0} ", this.idVenda), false);
            decimal maiorDesc = 0;
            bool itenstaxa = true;
            string sitprocessada = "";
            foreach (DataRow row in dtVendaItens.Rows)
            {
                // After the loop this holds the last item's processed situation, or "" when there
                // are no items. It decides below whether card operators are checked for being
                // active.
                sitprocessada = row["nSituacaoProcessada"].ToString();

                // Supplier activity is checked only for sales not yet processed and suppliers with
                // a positive id.
                if (row["nSituacaoProcessada"].ToString() == "" && Convert.ToInt32(row["IDFORNECEDOR"]) > 0 && CliFor.IsAtivo(Convert.ToInt32(row["IDFORNECEDOR"])) == 0)
                {
                    throw new Exception("#O Fornecedor informado está inativo no cadastro de pessoas.");
                }
                if (parametrosContabeis.nForneceNaoDefinido.Equals(row["IDFORNECEDOR"]))
                {
                    throw new System.Exception("#Defina o fornecedor para o Item " + row["IDSEQITENS"] + ".");
                }
                if (!CliFor.getPermiteVenderCredenciadoFornecedor(row["IDFORNECEDOR"].ToString()))
                {
                    throw new Exception("#O fornecedor do item " + row["IDSEQITENS"] + " é credenciado a uma rede. Verifique o cadastro do fornecedor.");
                }
                // Only currencies with an id above 1 are checked. A latest rate of 0 means no
                // daily rate exists, and the check is skipped.
                if (Convert.ToInt16(row["IDMOEDA"].ToString()) > 1)
                {
                    decimal ultimo_cambio = (CliFor.getUltimoCambioPorMoeda(row["IDMOEDA"].ToString(), dDataEmissao));

                    decimal cambio_venda = Convert.ToDecimal(row["NCAMBIOCLIENTE"].ToString());
                    decimal cambio_forncecedor = Convert.ToDecimal(row["NCAMBIOFORNECEDOR"].ToString());

                    if (ultimo_cambio != 0)
                    {
                        if (ultimo_cambio > cambio_venda || ultimo_cambio > cambio_forncecedor)
                        {
                            throw new System.Exception("#O valor do cambio do cliente e/ou fornecedor deve ser maior ou igual ao último valor de cambio diário cadastrado." + "iem: " + row["IDSEQITENS"].ToString());
                        }
                    }
                }
                // An item with promoter commission needs a promoter unless promotorfixo is set to
                // something other than "0".
                if (Convert.ToDecimal(row["ncomissaopromotor"]) > 0)
                {
                    if (String.IsNullOrEmpty(idPromotor.ToString()) || idPromotor.Equals(0))
                    {
                        if (promotorfixo == "0")
                        {
                            throw new Exception("#Escolha um promotor para a venda.");
                        }
                    }
                }

                // Percentage and value must both be set or both be zero. LITE items skip the
                // missing-percentage check for the company commission.
                if (Convert.ToDecimal(row["NPERCOMISSAO"]) > 0)
                {
                    if (Convert.ToDecimal(row["NCOMISSAONORMALMO"]).Equals(0) ||
                      String.IsNullOrEmpty(Convert.ToString(row["NCOMISSAONORMALMO"])))
                    {
                        throw new Exception($"#O valor da comissão empresa não pode ser zero para o item: {row["IDSEQITENS"]}");
                    }
                }

                if (row["Origem"].ToString() != "LITE")
                {
                    if (Convert.ToDecimal(row["NPERCOMISSAO"]).Equals(0) ||
                        String.IsNullOrEmpty(Convert.ToString(row["NPERCOMISSAO"])))
                    {
                        if (Convert.ToDecimal(row["NCOMISSAONORMALMO"]) > 0)
                        {
                            throw new Exception($"#O valor da porcentagem do comissão empresa não pode ser zero para o item: {row["IDSEQITENS"]}");
                        }
                    }
                }

                if (Convert.ToDecimal(row["NPERCOMISSAOREPASSE"]) > 0)
                {
                    if (Convert.ToDecimal(row["NCOMISSAONORMALREPASSEMO"]).Equals(0) ||
                      String.IsNullOrEmpty(Convert.ToString(row["NCOMISSAONORMALREPASSEMO"])))
                    {
                        throw new Exception($"#O valor da comissão do repasse não pode ser zero para o item: {row["IDSEQITENS"]}");
                    }
                }
                if (Convert.ToDecimal(row["NPERCOMISSAOREPASSE"]).Equals(0) ||
                    String.IsNullOrEmpty(Convert.ToString(row["NPERCOMISSAOREPASSE"])))
                {
                    if (Convert.ToDecimal(row["NCOMISSAONORMALREPASSEMO"]) > 0)
                    {
                        throw new Exception($"#O valor da porcentagem do repasse não pode ser zero para o item: {row["IDSEQITENS"]}");
                    }
                }

                // This normalisation changes only the in-memory row.
                if (row["NPERCOMISSAO"].Equals(""))
                {
                    row["NPERCOMISSAO"] = 0;
                }
                if (row["NCOMISSAONORMALMO"].Equals(""))
                {
                    row["NCOMISSAONORMALMO"] = 0;
                }

                int itensVincularPAX = 0;
                // The number of passengers linked to the item must equal NPAX exactly. An empty
                // NPAX counts as 0.
                int itensPermitir = Convert.ToInt32("0" + row["NPAX"]?.ToString());

                foreach (DataRow rowPax in dtVendaPax.Rows)
                {
                    if (Convert.ToInt32("0" + rowPax["idSeqItens"]?.ToString()) == Convert.ToInt32("0" + row["IDSEQITENS"]?.ToString()))
                    {
                        itensVincularPAX = itensVincularPAX + 1;
                    }
                }

                if (itensPermitir != itensVincularPAX)
                {
                    throw new System.Exception("#Foram vinculados [" + itensVincularPAX.ToString() + "] PAX ao item [" + row["IDSEQITENS"]?.ToString() + "], porém o esperado eram [" + itensPermitir.ToString() + "] PAX.");
                }

                decimal vlrDescontoIte = Convert.ToDecimal(row["NVALORDESCONTO"]);
                decimal vlrDescontoAutorizadoIte = Convert.ToDecimal(row["NVALORDESCONTOAUTORIZADO"]);
                // maiorDesc adds the whole discount of every item over its authorised amount. Two
                // such items with discounts of 100 and 50 give 150.
                if (vlrDescontoIte > vlrDescontoAutorizadoIte)
                {
                    itenstaxa = false;
                    maiorDesc += vlrDescontoIte;
                }
            }



            string totPermit = "";
            // Payments that qualify for automatic conference are stamped with today's date.
            totPermit = cv.ListaPagamentoConferenciaAuto(this.idVenda);
            if (!String.IsNullOrWhiteSpace(totPermit))
            {
                cv.addCampo("dDataConferencia", DateTime.Now.ToString("yyyy-MM-dd"), true);
                cv.addCampo("dsUsuarioConferiu", "BRIVERIX", true);
                cv.addWhere("idvenda", this.idVenda);
                cv.addWhere("idlancamento", totPermit, "IN");
                cv.Update(idUsuarioSession);
            }

            decimal nPagoCreditoLojaParcelas = 0;
            // The parcels are checked only when the credit was not zeroed earlier.
            if (tipoValores != "0" && faturadotabelacv == "0")
            {
                cParcelasDaVenda pc = new cParcelasDaVenda(this.trasacao);
                pc.addWhere("idVenda", this.idVenda);
                DataTable dtParcelas = pc.getTodosRegistros(false);

                if (dtParcelas.Rows.Count > 0)
                {
                    // The sum is turned into text with every dot replaced by a comma before
                    // parsing. The parse therefore expects a culture whose decimal separator is a
                    // comma.
                    nPagoCreditoLojaParcelas = Convert.ToDecimal(dtParcelas.Compute("Sum(nValor)", "").ToString().Replace(".", ","));
                }
                else
                {
                    // Having no parcels is allowed only when there is no store credit.
                    if (this.nPagoCreditoLoja != 0)
                    {
                        throw new System.Exception("#Não há distribuição das parcelas, Clique em Pagamentos[Distribuir Parcelas] ");
                    }
                }
                // The parcels must add up to the credit amount minus repasse, unless the gap
                // equals DifFaturamento exactly. Example: credit 1000, repasse 200 and parcels 790
                // leave a gap of 10, which passes only when DifFaturamento is 10.
                if (this.nPagoCreditoLoja - this.nValorRepasse != nPagoCreditoLojaParcelas && tipoValores != "0")
                {
                    decimal DiferencaParcelas = this.nPagoCreditoLoja - this.nValorRepasse - nPagoCreditoLojaParcelas;
                    if (DifFaturamento != DiferencaParcelas) { throw new System.Exception($"#A soma dos valores das distribuições das parcelas do valor faturado - Repasses não condizem com o valor do campo Faturado loja. VALOR FATURADO: {this.nPagoCreditoLoja - this.nValorRepasse} \r\n" +
                        $"                                         VALOR TOTAL PARCELAS: {nPagoCreditoLojaParcelas}      DIFERENÇA: {DiferencaParcelas}"); }
                }
                if (this.nPagoCreditoLoja > 0)
                {
                    DataTable dtVencimentos = pc.getListaParcelasVencimento(this.idVenda, this.dDataEmissao);
                    if (dtVencimentos.Rows.Count > 0)
                    {
                        throw new System.Exception("#Existem parcelas com data de vencimento menor que o vencimento único da venda");
                    }
                }
            }

            int nqtParcelasCC = 1;
            cCartoesDaVenda cc = new cCartoesDaVenda(this.trasacao);
            // Card values are recalculated as one instalment before they are read for the fee
            // totals.
            cc.recalcularValores(idVenda, nqtParcelasCC, nCambioCartao, idUsuarioSession);
            DataTable dtCartoes = cc.getDadosCartoesVenda(this.idVenda, false);

            this.nTotalTaxasCCEmpresa = 0; this.nTotalAntecCCEmpresa = 0;
            decimal valorCC;
            decimal percentualTaxaCC;
            decimal percentualTaxaAntecip;
            decimal TaxaCCValueSent;

            cTaxasJurosOperCC taxaJuros = new cTaxasJurosOperCC(this.trasacao);
 
            bool TodasTaxasContabilizadas = true;


            DateTime inicioTaxasJurosOperCC = Convert.ToDateTime("2023-02-21");

            DateTime inicioTaxasPorParcela = Convert.ToDateTime("2023-03-21");
        
            foreach (DataRow row in dtCartoes.Rows)
            {
                if (sitprocessada == "" && !string.IsNullOrEmpty(row["IdOperadora"].ToString()) && CliFor.IsAtivo(Convert.ToInt32(row["IdOperadora"])) == 0)
                {
                    throw new Exception("#A operadora informada está inativo no cadastro de pessoas.");
                }
                if (row["idParametro"] == System.DBNull.Value || row["idadmcc"] == System.DBNull.Value)
                    if (row["tpRelacionamento"].Equals("pessoas") && row["tpCategoria"] != System.DBNull.Value && row["tpCategoria"].ToString() != "CLI")
                    {
                        throw new System.Exception("#Não foram encontrados os parametros financeiros para a operadora " + row["dsRazao"]?.ToString());

                    }
                valorCC = Convert.ToDecimal(row["nValorCartao"]);
                percentualTaxaCC = Convert.ToDecimal(row["nTaxaCC"]);
                percentualTaxaAntecip = Convert.ToDecimal(row["nTaxaAntecip"]);
                // Example: a card of 1000 at 3% gives a fee of 30.
                TaxaCCValueSent = valorCC * percentualTaxaCC / 100;


                inicioTaxasJurosOperCC = Convert.ToDateTime("2023-02-21");

                inicioTaxasPorParcela = Convert.ToDateTime("2023-03-21");

               

                // Card fees are counted only when juros is filled. With juros of 1 or less,
                // anticipation is charged on the card value net of its fee: (1000 - 30) * 2 / 100
                // = 19.40. With juros above 1, nothing is counted for sales emitted before
                // inicioTaxasJurosOperCC.
                if (!string.IsNullOrEmpty(row["juros"].ToString()))
                {
                    if (Convert.ToDecimal(row["juros"]) <= 1)
                    {
                        this.nTotalTaxasCCEmpresa += TaxaCCValueSent;
                        this.nTotalAntecCCEmpresa += (valorCC - TaxaCCValueSent) * percentualTaxaAntecip / 100;
                    }
                    else if (Convert.ToDecimal(row["juros"]) > 1 && this.dDataEmissao >= inicioTaxasJurosOperCC)
                    {
                        this.nTotalTaxasCCEmpresa += TaxaCCValueSent;

                        // From inicioTaxasPorParcela onward, the anticipation base is the card
                        // value minus juros. Between the two dates it is the full card value.
                        if (this.dDataEmissao >= inicioTaxasPorParcela)
                        {
                            this.nTotalAntecCCEmpresa += (valorCC - Convert.ToDecimal(row["juros"])) * percentualTaxaAntecip / 100;
                        }
                        else
                        {
                            this.nTotalAntecCCEmpresa += (valorCC) * percentualTaxaAntecip / 100;
                        }
                    }
                }

                if (TodasTaxasContabilizadas)
                {
                    if (row["flcontabiliza"].Equals(0))
                    {
                        TodasTaxasContabilizadas = false;
                    }
                }
            }

            DateTime dataInicioNVPesc = Convert.ToDateTime("2017-01-01");
            // From dataInicioNVPesc onward, anticipation on store credit excludes repasse and is
            // zero when credit does not exceed repasse. Earlier sales use the whole credit.
            // Example: credit 1000, repasse 300 and a 2% rate give 700 * 2 / 100 = 14.
            decimal vlrPagoVendaSemRepasse = this.dDataEmissao >= dataInicioNVPesc ? (this.nPagoCreditoLoja > 0 && this.nPagoCreditoLoja > this.nValorRepasse ? this.nPagoCreditoLoja - this.nValorRepasse : 0) : this.nPagoCreditoLoja;
            this.nTotalAntecCCEmpresa += vlrPagoVendaSemRepasse * nPerAntecVenda / 100;


            this.nSituacao = PROCESSADA;
            bool autorizado = true;
            // The sale is held for approval only when credit net of repasse exceeds the authorised
            // credit by more than 1 and the customer's balance is also below it. Example:
            // authorised 500 against net 502 triggers the balance check, while net 501 does not.
            if ((this.nCreditoAutorizado + 1) < (this.nPagoCreditoLoja - this.nValorRepasse) && (new cPessoas(this.trasacao)).getValorSaldo(this.idCliente, idEmpresa) < (this.nPagoCreditoLoja - this.nValorRepasse))
            {
                autorizado = false;
                this.nSituacao = AGUARDANDO_APROVACAO;
            }


            this.nDescontoAutorizado = 0;
            // Discounts over the authorised amount need approval unless the user can grant
            // discounts. maiorDesc is recorded as the authorised discount.
            if (!itenstaxa && permissoes.concededescontos == 0)
            {
                this.nSituacao = AGUARDANDO_APROVACAO;
                this.nDescontoAutorizado = maiorDesc;
            }


            totPermit = "";
            totPermit = cv.ListaPagamentoSemConferencia(this.idVenda);
            // The conference date is filled only when no payment lacks conference and the status
            // is 0.
            if (String.IsNullOrWhiteSpace(totPermit) && this.nSituacao==0)
            {
                if (String.IsNullOrEmpty(this.dDataConferenciaFP.ToString()) && String.IsNullOrEmpty(this.dDataPagamentoEmissor.ToString()))
                {
                    // A stored conference date is preferred. Failing that, the emission date is
                    // used when an invoice number exists.
                    object dataConferenciaGravada = BuscadDataConferenciaGravada();
                    if (dataConferenciaGravada != System.DBNull.Value)
                    {
                        this.dDataConferenciaFP =  Convert.ToDateTime(dataConferenciaGravada);
                        this.dsUsuarioConferioFP = "BRIVERIX";
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(this.nrfatura.ToString()))
                        {
                            this.dDataConferenciaFP = dDataEmissao;
                            this.dsUsuarioConferioFP = "BRIVERIX";
                        }
                    }
                }
            }

            decimal totValorAVista = cc.PagamentoAvista(this.idVenda); 
            decimal totValorAPrazo = cc.PagamentoParcelado(this.idVenda); 

            bool  contabilizaPagtoAVista = parametrosContabeis.dscontabilizapagovista == 1;
            bool contabilizaPagtoAPrazo = parametrosContabeis.dscontabilizapagoprazo == 1;
            bool contabilizacartaolojacf = parametrosContabeis.dscontabilizapagocartaoloja == 1;
            bool contabilizapagodireto = parametrosContabeis.dscontabilizapagodireto == 1;
            bool bloqueiaContabiliza = permissoes.contabilizavenda == 0;

            // The accounting date defaults to the emission date.
            if (String.IsNullOrEmpty(this.dDataContabil.ToString()))
            {
                this.dDataContabil = this.dDataEmissao;
            }

            // && binds tighter than ||, so each payment type pairs with its own flag. The
            // accounting date is cleared only when some such pair holds and the user cannot
            // account sales.
            if (
                    (
                        !contabilizaPagtoAVista && (totValorAVista > 0) ||
                        !contabilizaPagtoAPrazo && (this.nPagoCreditoLoja > 0) ||
                        !contabilizacartaolojacf && (totValorAPrazo > 0) ||
                        !contabilizapagodireto && (this.nPagoCartaoCccf > 0)
                    )
                    &&
                    bloqueiaContabiliza
                )
            {
                this.dDataContabil = null;
            }

            this.camposClean();
            this.WhereClean();

            this.dtHora = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"));
            this.idUsuario = idUsuarioSession;

            // The first processing date is set once, only for authorised sales, without the time
            // of day.
            if (String.IsNullOrEmpty(this.dPrimeiroProcessamento.ToString()) & autorizado)
            {
                this.dPrimeiroProcessamento = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"));
            }

            if (!String.IsNullOrEmpty(this.dPrimeiroProcessamento.ToString()))
            {
                if (String.IsNullOrEmpty(this.dDataPagamentoEmissor.ToString()) && parametrosContabeis.nComissaoPorLiberacao == 1)
                {
                    // A sale emitted on the 19th or 20th and first processed on the 21st gets its
                    // first processing date moved back to the 20th of the emission month.
                    if (Convert.ToInt16(this.dDataEmissao.Day) == 19 || Convert.ToInt16(this.dDataEmissao.Day) == 20)
                    {
                        if (Convert.ToInt16(Convert.ToDateTime(this.dPrimeiroProcessamento).Day) == 21)
                        {
                            this.dPrimeiroProcessamento = Convert.ToDateTime(string.Format($"{this.dDataEmissao.Year}-{this.dDataEmissao.Month}-20"));
                        };
                    }
                    // The release flag is recomputed only when first processing is less than 6
                    // days after emission. It uses both weekdays, numbered from Sunday = 0.
                    if (Convert.ToDateTime(this.dPrimeiroProcessamento).Subtract(this.dDataEmissao).Days < 6)
                    {
                        this.flLiberarComissao = getValidarComissao(Convert.ToInt16(this.dDataEmissao.DayOfWeek), Convert.ToInt16(Convert.ToDateTime(this.dPrimeiroProcessamento).DayOfWeek));
                    };
                }
            }

            // The payment totals are recomputed from the database and replace the in-memory values
            // just before the save.
            DataTable dtParametros = getCamposTotalizadosAuxiliares(idVenda, faturadotabelacv);

            if (dtParametros.Rows.Count > 0)
            {
                this.nPagoCartaoCccf = Convert.ToDecimal(dtParametros.Rows[0]["nPagoCartaoCccf"]);
                this.nPagoDinheiro = Convert.ToDecimal(dtParametros.Rows[0]["nPagoDinheiro"]);
                this.nPagoFinanceira = Convert.ToDecimal(dtParametros.Rows[0]["nPagoFinanceira"]);
                this.nPagoChequesPre = Convert.ToDecimal(dtParametros.Rows[0]["nPagoChequesPre"]);
                this.nPagoCartaoLoja = Convert.ToDecimal(dtParametros.Rows[0]["nPagoCartaoLoja"]);

                // When faturadotabelacv is "1", credit is rebuilt from cards whose operator is the
                // sale's own customer.
                if (faturadotabelacv == "1") { this.nPagoCreditoLoja = Convert.ToDecimal(dtParametros.Rows[0]["nPagoCreditoLoja"]); }
            }

            // The sale is saved even when it awaits approval. Accounts and ledger entries are
            // created only for authorised sales.
            this.UpdateObj(idUsuarioSession, true);

            if (autorizado)
            {
                cContas contas = new cContas(this.trasacao);
                // Card fees and the emitter are updated before the accounts are generated from
                // this object.
                this.atualizarTaxaCartaoeEmissor(idUsuarioSession, 0, this.idEmissor, this.IdPacote, this.dsOpcaoPacote, this.dDataEmissao);

                contas.gerarContasVenda(this, idUsuarioSession, false, 0, promotorfixo);
                gerarLancamentos(idUsuarioSession);
            }
        }

        /// <summary>
        /// This returns one row per sale with payment totals by category. Rows linked to a
        /// reimbursement account are left out. FIN without CC counts as financing and CC without
        /// FIN as card, so an operator in both or neither falls in neither total. nPagoCartaoLoja
        /// also includes the item direct payments.
        /// </summary>
        public DataTable getCamposTotalizadosAuxiliares(int idvenda,string faturadotabelacv)
        {
            string sql = $@"select 
isnull((Select sum(nvalorcartao) from CartoesDaVenda where idvenda = m.idvenda and idcontacontabil is not null and idcontareembolsos is null ) ,0) as nPagoDinheiro,  
  
 isnull((Select sum(nvalorcartao) from CartoesDaVenda cv
join pessoas pe on pe.idpessoa = cv.IdOperadora where idvenda = m.idvenda and idcontacontabil is null and idcontareembolsos is null and (pe.idCategoria like '%FIN%' and pe.idcategoria not like '%CC%')
) ,0) as nPagoFinanceira ,

isnull((Select sum(nvalorcartao) from CartoesDaVenda cv
join pessoas pe on pe.idpessoa = cv.IdOperadora where idvenda = m.idvenda and idcontacontabil is null and idcontareembolsos is null  and pe.idCategoria = '%CHE%'
) ,0) as nPagoChequesPre,  

  isnull((select sum(npagodireto) from vendaitens where idvenda = m.idvenda ),0)   AS nPagoCartaoCccf,
  

 isnull((select sum(npagodireto) from vendaitens where idvenda = m.idvenda ),0)+
isnull((Select sum(nvalorcartao) from CartoesDaVenda cv join pessoas pe on pe.idpessoa = cv.IdOperadora
where idvenda = m.idvenda and idcontacontabil is null and idcontareembolsos is null and (pe.idCategoria like '%CC%' and pe.idcategoria not like '%FIN%')) ,0)  as nPagoCartaoLoja ";

            // This column is added only for faturadotabelacv "1". Here a reimbursement account of
            // 0 also counts as none.
            if (faturadotabelacv == "1") { sql += @" ,  isnull((Select sum(nvalorcartao) from CartoesDaVenda where idvenda = m.idvenda and idcontacontabil is null and (idcontareembolsos is null or idcontareembolsos = 0) and idoperadora = m.idcliente) ,0)  as nPagoCreditoLoja "; }

            sql += $@"from vendames m where m.idvenda = {idvenda} ";
         
            
            return this.executaQuerySql(sql, false);
        }
    }
}
