using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// Runs the sale checks in order and throws an Exception whose message starts with "#" at
        /// the first failure. It returns nothing on success and leaves the sale totals in the
        /// instance fields.
        /// </summary>
        public void validarPagamentosVendaEmissivo(int idUsuarioSession, string diretorio)
        {
            cUsuarioPermissoes up = new cUsuarioPermissoes(trasacao);
            up.carregarPermissoes(idUsuarioSession);
            cParametrosContabeis parcontabeis = new cParametrosContabeis(trasacao);
            cCartoesDaVenda cardDaVen = new cCartoesDaVenda(trasacao);

            cParametros param = new cParametros(trasacao);

            // Each default holds only when no parameter row with that name exists.
            string tipovalores = "2";
            param.addWhere("nmparametro", "tipovalores");
            param.Carregar();
            if (param.temregistro)
                tipovalores = param.getValorAsString("vlparametro").ToString();

            string promotorfixo = "0";
            param.AllClean();
            param.addWhere("nmparametro", "promotorfixo");
            param.Carregar();
            if (param.temregistro)
                promotorfixo = param.getValorAsString("vlparametro").ToString();

            string faturadotabelacv = "0";
            cParametros param1 = new cParametros();
            param1.addWhere("nmparametro", "faturadotabelacv");
            param1.Carregar();
            if (param1.temregistro)
                faturadotabelacv = param1.getValorAsString("vlparametro");

            string solicitarcambio = "1";
            cParametros param2 = new cParametros();
            param2.addWhere("nmparametro", "solicitarcambio");
            param2.Carregar();
            if (param2.temregistro)
                solicitarcambio = param2.getValorAsString("vlparametro");

            parcontabeis.carregarParametros(idEmpresa);

            int vendaslite = 0;
            cParametros param3 = new cParametros();
            param3.addWhere("nmparametro", "vendaslite");
            param3.Carregar();
            if (param3.temregistro)
                vendaslite = param3.getValorAsInt("vlparametro");

            // This runs before any check, so the reports are already removed even when validation
            // later fails.
            removerRelatoriosDaVenda(diretorio);

            DataTable pagtos = cardDaVen.ValorTotalPgto(idVenda);

            // This must run before the total checks below, so that store credit counts as zero in
            // their sums for these parameter values.
            if (tipovalores == "0" || faturadotabelacv == "1")
            {
                nparcelasCredLoja = 1;
                nPagoCreditoLoja = 0;
            }
            if (solicitarcambio == "1")
            {
                DataTable vendaResul = calcularRentabilidadeVenda(idVenda, false);
                // Only the first row of the profitability result is read.
                nTotaldaVenda = Convert.ToDecimal(vendaResul.Rows[0]["totalvenda"]);
                nValorRepasse = Convert.ToDecimal(vendaResul.Rows[0]["totalrepasse"]);
                nPagoCartaoCccf = Convert.ToDecimal(vendaResul.Rows[0]["totalpagodireto"]);
                nPagoCartaoCccfLoja = Convert.ToDecimal(vendaResul.Rows[0]["totalpagodiretoloja"]);
                if ((dVencimentoRepasse.ToString("yyyy-MM-dd") == "0001-01-01") || (string.IsNullOrEmpty(dVencimentoRepasse.ToString())))
                    throw new System.Exception("#Informar a data de vencimento do repasse.");
                if (Convert.ToInt32(vendaResul.Rows[0]["itens"]) == 0)
                    throw new System.Exception("#Não foi informado item para a venda.");
                // With interest above 1 it is subtracted before comparing, and below 1 the next
                // check compares without it, so an interest of exactly 1 skips both checks.
                // Example: sale 1000, store credit 200, direct to supplier 300, receivable 530,
                // interest 30 gives 200 + 300 + 530 - 30 = 1000, which passes.
                if ((nTotaldaVenda != (nPagoCreditoLoja + Convert.ToDecimal(pagtos.Rows[0]["diretoFornecedor"]) +
                       Convert.ToDecimal(pagtos.Rows[0]["TotalReceber"]) - Convert.ToDecimal(pagtos.Rows[0]["TotalJuros"]))) && Convert.ToDecimal(pagtos.Rows[0]["TotalJuros"]) > 1)
                    throw new System.Exception(string.Format("#A soma dos valores de pagamento não condizem com o valor total da venda: {0}.  ", nTotaldaVenda) +
                                               string.Format("Total pago: {0}", nPagoCreditoLoja + Convert.ToDecimal(pagtos.Rows[0]["diretoFornecedor"]) +
                                                              Convert.ToDecimal(pagtos.Rows[0]["TotalReceber"]) - Convert.ToDecimal(pagtos.Rows[0]["TotalJuros"])));

                if ((nTotaldaVenda != (nPagoCreditoLoja + Convert.ToDecimal(pagtos.Rows[0]["diretoFornecedor"]) +
                        Convert.ToDecimal(pagtos.Rows[0]["TotalReceber"]))) && Convert.ToDecimal(pagtos.Rows[0]["TotalJuros"]) < 1)
                    throw new System.Exception(string.Format("#A soma dos valores de pagamento não condizem com o valor total da venda: {0}.  ", nTotaldaVenda) +
                                               string.Format("Total pago: {0}", nPagoCreditoLoja + Convert.ToDecimal(pagtos.Rows[0]["diretoFornecedor"]) +
                                                              Convert.ToDecimal(pagtos.Rows[0]["TotalReceber"])));
                // The "0" prefix turns a DBNull or empty value into "0" and leaves a number's
                // value unchanged, as "0150" reads as 150.
                nPagoCartaoLoja = Convert.ToDecimal("0" + pagtos.Rows[0]["totalPgtos"]?.ToString());
                if (nPagoCartaoCccfLoja != Convert.ToDecimal(pagtos.Rows[0]["operFornecedorLoja"]))
                {
                    throw new System.Exception(string.Format("#Total informado nos itens com cartão loja não conferem com a distribuição dos cartões a pagar. CCCF Loja: {0}. Total Distribuido: {1}", nPagoCartaoCccfLoja, Convert.ToDecimal(pagtos.Rows[0]["operFornecedorLoja"])));
                }
                // Store-card and direct supplier payments together must equal the item direct
                // total. Example: item direct 900 with store-card 400 needs 500 paid directly to
                // the supplier.
                if (!(Convert.ToDecimal(pagtos.Rows[0]["operFornecedorLoja"]) + Convert.ToDecimal(pagtos.Rows[0]["diretoFornecedor"])).Equals(nPagoCartaoCccf))
                    throw new System.Exception(string.Format("#A soma dos valores do pagamento Direto não condizem com a soma dos pagamentos ao fornecedor. CCCF: {0}. - Pgto Fornecedor: {1}",
                                                              nPagoCartaoCccf, Convert.ToDecimal(pagtos.Rows[0]["operFornecedorLoja"]) + Convert.ToDecimal(pagtos.Rows[0]["diretoFornecedor"])));
            }


            string erromo = "";
            // Mismatches for every currency are collected so one message lists them all. A
            // currency with no items still throws at once.
            if ((tipovalores == "0") && (solicitarcambio != "1"))
            {

                List<Dictionary<string, string>> calculos = this.CalcularRentabilidadePorMoeda(idVenda, vendaslite, false);
                for (int i = 0; i < calculos.Count; i++)
                {
                    // Each currency's totals stay in locals, so the sale's totals are not replaced
                    // by the last currency's.
                    decimal totalVendaMoeda = Convert.ToDecimal(calculos[i]["totalvendaMO"]);
                    decimal valorRepasseMoeda = Convert.ToDecimal(calculos[i]["totalrepasseMO"]);
                    decimal pagoCartaoCccfMoeda = Convert.ToDecimal(calculos[i]["totalpagodiretoMO"]);
                    decimal pagoCartaoCccfLojaMoeda = Convert.ToDecimal(calculos[i]["totalpagodiretolojaMO"]);
                    if (Convert.ToInt32(calculos[i]["itens"]) == 0)
                        throw new System.Exception("#Não foi informado item para a venda.");
                    if (Convert.ToDecimal(calculos[i]["faltadistribuirMO"]) != 0)
                    {
                        erromo = erromo + " Total informado na Moeda " + calculos[i]["moeda"] + " não confere, A Informar: " + calculos[i]["faltadistribuirMO"] + " /p ";
                    }
                }
                if (erromo != "")
                    throw new System.Exception("#" + erromo);
            }

            cVendaPax vendapax = new cVendaPax(trasacao);
            vendapax.addWhere("idVenda", idVenda);
            var vendapaxDatatable = vendapax.getTodosRegistros(false);

            // Pax rows are required only for the EMISSIVO system. For other systems, an item with
            // NPAX above zero still fails the per-item count.
            if (nSistema == EMISSIVO && vendapaxDatatable.Rows.Count == 0)
            {
                throw new System.Exception("#É necessário informar os pax dos itens da venda.");
            }

            cPessoas pessoas = new cPessoas();
            pessoas.AllClean();
            pessoas.addWhere("idPessoa", idCliente);
            pessoas.Carregar();
            if (pessoas.getValorAsString("flativo").ToString() == "0")
            {
                throw new Exception("# Cliente está inativo, processamento não permitido !");
            }

            cVendaItensEmissivo it = new cVendaItensEmissivo(trasacao);

            DataTable dtct = it.executaQuerySql(string.Format(@"select isnull(i.idcidadedestino,0) idcidadedestinoC,i.*, s.dscateg, s.nNacInt  
                from vendaitens i left outer join servicos s on s.idservico = i.idservico
                where i.idvenda = {0} ", idVenda), false);

            foreach (DataRow dr in dtct.Rows)
            {
                // The item must no longer point at the supplier that the accounting parameters
                // mark as undefined.
                if (parcontabeis.nForneceNaoDefinido.Equals(dr["IDFORNECEDOR"]))
                    throw new Exception(string.Format("#Defina o fornecedor para o Item {0}.", dr["IDSEQITENS"]));

                if (Convert.ToDecimal(dr["ncomissaopromotor"]) > 0)
                {
                    // A promoter is required only when an item carries promoter commission and
                    // promotorfixo is "0".
                    if (string.IsNullOrEmpty(idPromotor.ToString()) || idPromotor.Equals(0))
                    {
                        if (promotorfixo == "0")
                        {
                            throw new Exception("#Escolha um promotor para a venda.");
                        }        
                                                                      
                    }
                }
                // For the company commission and for the transfer commission, the percentage and
                // the amount must be both zero or both above zero.
                if (Convert.ToDecimal(dr["NPERCOMISSAO"]) > 0)
                {
                    if (Convert.ToDecimal(dr["NCOMISSAONORMALMO"]).Equals(0) || Convert.ToString(dr["NCOMISSAONORMALMO"]).Equals(""))
                        throw new Exception(string.Format("#O valor da comissão empresa não pode ser zero para o item: {0}", dr["IDSEQITENS"]));
                }

                if (Convert.ToDecimal(dr["NPERCOMISSAO"]).Equals(0) || Convert.ToString(dr["NPERCOMISSAO"]).Equals(""))
                {
                    if (Convert.ToDecimal(dr["NCOMISSAONORMALMO"]) > 0)
                        throw new Exception(string.Format("#O valor da porcentagem do comissão empresa não pode ser zero para o item: {0}", dr["IDSEQITENS"]));
                }

                if (Convert.ToDecimal(dr["NPERCOMISSAOREPASSE"]) > 0)
                {
                    if (Convert.ToDecimal(dr["NCOMISSAONORMALREPASSEMO"]).Equals(0) || Convert.ToString(dr["NCOMISSAONORMALREPASSEMO"]).Equals(""))
                        throw new Exception(string.Format("#O valor da comissão do repasse não pode ser zero para o item: {0}", dr["IDSEQITENS"]));
                }

                if (Convert.ToDecimal(dr["NPERCOMISSAOREPASSE"]).Equals(0) || Convert.ToString(dr["NPERCOMISSAOREPASSE"]).Equals(""))
                {
                    if (Convert.ToDecimal(dr["NCOMISSAONORMALREPASSEMO"]) > 0)
                        throw new Exception(string.Format("#O valor da porcentagem do repasse não pode ser zero para o item: {0}", dr["IDSEQITENS"]));
                }

                // This changes only the in-memory row, and this method never writes the table
                // back.
                if (dr["NPERCOMISSAO"].Equals(""))
                    dr["NPERCOMISSAO"] = 0;

                if (dr["NCOMISSAONORMALMO"].Equals(""))
                    dr["NCOMISSAONORMALMO"] = 0;

                //Validando a quantidade de PAX vinculados na tabela idSeqItens
                int qtdItensSequenciais = 0;
                int qtdPaxEsperados = Convert.ToInt32("0" + dr["NPAX"]?.ToString());

                // The number of pax rows linked to the item must equal NPAX exactly. Example: NPAX
                // 3 with 2 linked pax throws.
                foreach (DataRow paxD in vendapaxDatatable.Rows)
                {
                    if (Convert.ToInt32("0" + paxD["idSeqItens"]?.ToString()).Equals(Convert.ToInt32("0" + dr["IDSEQITENS"]?.ToString())))
                    {
                        qtdItensSequenciais += 1;
                    }
                }

                if (qtdPaxEsperados != qtdItensSequenciais)
                    throw new System.Exception("#Foram vinculados [" + qtdItensSequenciais.ToString() + "] PAX ao item [" + dr["IDSEQITENS"]?.ToString() + "], porém o esperado eram [" + qtdPaxEsperados.ToString() + "] PAX.");
            }

            decimal valorparcelas = 0;

            if (tipovalores != "0")
            {
                if (faturadotabelacv == "0")
                {
                    cParcelasDaVenda parc = new cParcelasDaVenda(trasacao);
                    parc.addWhere("idVenda", idVenda);
                    DataTable dtparc = parc.getTodosRegistros(false);
                    if (dtparc.Rows.Count > 0)
                    {
                        // The dot in the sum's text becomes a comma before conversion, so the
                        // parse expects a culture whose decimal separator is a comma.
                        valorparcelas = Convert.ToDecimal(dtparc.Compute("Sum(nValor)", "").ToString().Replace(".", ","));
                    }
                    else if (nPagoCreditoLoja != 0)
                    {
                        throw new Exception("#Não há distribuição das parcelas, Clique em Pagamentos[Distribuir Parcelas] ");
                    }

                    // Instalments must cover the store credit minus the supplier transfer.
                    // Example: store credit 1000 and transfer 200 need instalments summing to 800.
                    // The transfer value is the profitability total when solicitarcambio is "1",
                    // and the sale's stored value otherwise.
                    if (((nPagoCreditoLoja - nValorRepasse) != valorparcelas) && (tipovalores != "0"))
                        throw new Exception(string.Format("#A soma dos valores das distribuições das parcelas do valor faturado - Repasses não condizem com o valor do campo Faturado loja. VALOR FATURADO: {0} " +
                                                                        "\r\n                                         VALOR TOTAL PARCELAS: {1}", (nPagoCreditoLoja - nValorRepasse), valorparcelas));

                    // Any instalment row returned for the emission date blocks processing, but
                    // only when there is store credit.
                    if (nPagoCreditoLoja > 0)
                    {
                        if (parc.getListaParcelasVencimento(idVenda, dDataEmissao).Rows.Count > 0)
                            throw new Exception("#Existem parcelas com data de vencimento menor que o vencimento único da venda");
                    }
                }
            }
        }

        /// <summary>
        /// Returns 1 only for the listed pairs of 0 to 6 values and 0 otherwise. From 4 upward the
        /// accepted set wraps past 6 back to 0. Example: emission 5 with processing 1 gives 1, and
        /// emission 2 with processing 5 gives 0.
        /// </summary>
        private int getValidarComissao(int DiaEmissao, int DiaProcessou)
        {
            int Troca = 0;
            if (DiaEmissao == 0 && DiaProcessou <= 3)
                Troca = 1;
            else if (DiaEmissao == 1 && DiaProcessou <= 3)
                Troca = 1;
            else if (DiaEmissao == 2 && DiaProcessou <= 4)
                Troca = 1;
            else if (DiaEmissao == 3 && DiaProcessou <= 5)
                Troca = 1;
            else if (DiaEmissao == 4 && (DiaProcessou == 4 || DiaProcessou == 5 || DiaProcessou == 6 || DiaProcessou == 0 || DiaProcessou == 1))
                Troca = 1;
            else if (DiaEmissao == 5 && (DiaProcessou == 5 || DiaProcessou == 6 || DiaProcessou == 0 || DiaProcessou == 1 || DiaProcessou == 2))
                Troca = 1;
            else if (DiaEmissao == 6 && (DiaProcessou == 6 || DiaProcessou == 0 || DiaProcessou == 1 || DiaProcessou == 2 || DiaProcessou == 3))
                Troca = 1;
            return Troca;
        }
    }
}
