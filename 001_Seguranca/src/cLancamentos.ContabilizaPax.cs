using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;

namespace Seguranca
{
    public partial class cLancamentos : cGeradorSql
    {
        /// <summary>
        /// This builds the INSERT statements without running them; the caller executes the returned
        /// text. Each entry is tagged with either idFatAgrupada or idPagamento, never both,
        /// depending on whether idFatAgrupada is positive.
        /// </summary>
        public StringBuilder ContabilizaPax_pi(cLancamentos lancamento, DataRow dtr, DateTime dtpagametno, decimal ValorNetReais, int idFatAgrupada, decimal ValorNetCambeado, cParametrosContabeis param, cPlanoContabil contabil, int idusuario, string textofaturaconfere, int idPagamento, int idcontrapartida, string provisionarcontasdespesasdavenda)
        {
            StringBuilder sql = new StringBuilder();
            decimal valor = 0;
            string operacao = "";
            string complemento = "PAGTO VENDA Nº " + dtr["idVenda"] + "." + dtr["idSeqItens"] + "." + dtr["idSeqPax"] + "/";
            // The grouped-invoice number is appended only when it is positive. Otherwise the text
            // ends with "/" followed by textofaturaconfere.
            if (idFatAgrupada > 0)
            {
                complemento += idFatAgrupada;
            }
            complemento += textofaturaconfere + " " + dtr["NomePax"];
            // Quotes are doubled because complemento is placed inside a quoted SQL literal.
            complemento = complemento.Replace("'", "''");

            string baixaProvisao = provisionarcontasdespesasdavenda;
            // The provision branch runs only when the flag is "1" and either idVenda is empty or
            // ValorNetReais is negative. Any flag other than "0" or "1" writes no supplier entry
            // at all.
            if (!string.IsNullOrEmpty(dtr["idVenda"].ToString()) && provisionarcontasdespesasdavenda == "1" && ValorNetReais >= 0)
            {
                baixaProvisao = "0";
            }

            // A negative amount becomes a positive credit and anything else a debit, so vlvalor is
            // never negative.
            if (ValorNetReais < 0)
            {
                valor = ValorNetReais * -1;
                operacao = "C";
            }
            else
            {
                valor = ValorNetReais;
                operacao = "D";
            }
            string oplanocustos = "";

            if (baixaProvisao == "0") // contabiliza a saida normal do fornecedor
            {
                oplanocustos = "insert into lancamentos \r\n" +
                               "(idunidade,idempresa,dtmovimento,dtcompetencia,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                               "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                               "idservico,idvenda,";
                // This column choice and the matching value choice below test the same condition,
                // so the column and value lists stay the same length. Change both together.
                if (idFatAgrupada > 0)
                {
                    oplanocustos += " idFatAgrupada, idreduzidocpartida,dsoperacaocontas ) ";
                }
                else
                {
                    oplanocustos += " idPagamento, idreduzidocpartida ,dsoperacaocontas) ";
                }

                oplanocustos += string.Format("values({0},{1},'{2}','{3}','{4}','{5}','{6}','',\r\n" +
                                              "{7},\r\n" +
                                              "{8},\r\n" +
                                              "'{9}','{10}','{11}',{12},{13},{14},\r\n" +
                                              "'S','{15}',{16}, ", dtr["idempresa"], dtr["idempresa"], dtpagametno.ToString("yyyy-MM-dd"), dtpagametno.ToString("yyyy-MM-dd"),
                                                  Convert.ToDateTime(dtr["dtvencimento"]).ToString("yyyy-MM-dd"), dtpagametno.ToString("yyyy-MM-dd"), complemento, valor.ToString().Replace(".", "").Replace(",", "."),
                                                  valor.ToString().Replace(".", "").Replace(",", "."), operacao, dtr["idcentrocusto"].ToString(), dtr["dsPartida"], dtr["idcontacontabil"], dtr["idfornecedor"], dtr["MoedaCobranca"],
                                                  dtr["idpacote"].ToString(), dtr["idVenda"]);
                if (idFatAgrupada > 0)
                {
                    oplanocustos += string.Format("{0}, {1},'BAIXAAGRUPADAPAXSALDO'); ", idFatAgrupada, idcontrapartida);
                }
                else
                {
                    oplanocustos += string.Format("{0}, {1},'BAIXAAGRUPADAPAXSALDO'); ", idPagamento, idcontrapartida);
                }

                sql.Append(oplanocustos);

            }
            if (baixaProvisao == "1") // contabiliza a baixa do fornecedor na provisão
            {
                oplanocustos = "insert into lancamentos \r\n" +
                               "(idunidade,idempresa,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                               "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                               "idservico,idvenda,";
                if (idFatAgrupada > 0)
                {
                    oplanocustos += " idFatAgrupada, idreduzidocpartida,dsoperacaocontas ) ";
                }
                else
                {
                    oplanocustos += " idPagamento, idreduzidocpartida ,dsoperacaocontas) ";
                }
                oplanocustos += string.Format("values({0},{1},'{2}','{3}','{4}','',\r\n" +
                                              "{5},\r\n" +
                                              "{6},\r\n" +
                                              "'{7}','{8}','{9}',{10},{11},{12},\r\n" +
                                              "'S','{13}',{14}, ", dtr["idempresa"], dtr["idempresa"], Convert.ToDateTime(dtr["dtvencimento"]).ToString("yyyy-MM-dd"), dtpagametno.ToString("yyyy-MM-dd"),
                                                  complemento, valor.ToString().Replace(".", "").Replace(",", "."), valor.ToString().Replace(".", "").Replace(",", "."), operacao, dtr["idcentrocusto"].ToString(), dtr["dsPartida"],
                                                  dtr["idcontacontabil"], dtr["idfornecedor"], dtr["MoedaCobranca"], dtr["idpacote"].ToString(), dtr["idVenda"]);
                if (idFatAgrupada > 0)
                {
                    oplanocustos += string.Format("{0},{1},'BAIXAAGRUPADAPAXSALDO') ;", idFatAgrupada, idcontrapartida);
                }
                else
                {
                    oplanocustos += string.Format("{0},{1},'BAIXAAGRUPADAPAXSALDO'); ", idPagamento, idcontrapartida);
                }
                sql.Append(oplanocustos);

                //Lança o valor da Comissao na Despesa
                decimal fator = (Convert.ToDecimal(dtr["ApagarOriginal"]) / Convert.ToDecimal(dtr["ValorNetOrigem"]) ) * 100;
                decimal comissaoParcial = Convert.ToDecimal(dtr["TotalComissaoOrigem"]) * fator/100;
                oplanocustos = "insert into lancamentos \r\n" +
                               "(idunidade,idempresa,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                               "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                               "idservico,idvenda,";
                if (idFatAgrupada > 0)
                {
                    oplanocustos += " idFatAgrupada, idreduzidocpartida,dsoperacaocontas ) ";
                }
                else
                {
                    oplanocustos += " idPagamento, idreduzidocpartida ,dsoperacaocontas) ";
                }
                // The commission entry writes the fixed values 0 and 1 into idexterno and idmoeda.
                // It reuses operacao from the main value, so its debit or credit side follows the
                // sign of ValorNetReais.
                oplanocustos += string.Format("values({0},{1},'{2}','{3}','{4}','',\r\n" +
                                              "{5},\r\n" +
                                              "{6},\r\n" +
                                              "'{7}','{8}','{9}',{10},0,1,\r\n" +
                                              "'S','{11}',{12}, ", dtr["idempresa"], dtr["idempresa"], Convert.ToDateTime(dtr["dtvencimento"]).ToString("yyyy-MM-dd"), dtpagametno.ToString("yyyy-MM-dd"),
                                                  complemento, comissaoParcial.ToString().Replace(".", "").Replace(",", "."), comissaoParcial.ToString().Replace(".", "").Replace(",", "."), operacao, dtr["idcentrocusto"].ToString(), dtr["dscodcontabilcomissao"],
                                                  dtr["ncontacon"],  dtr["idpacote"].ToString(), dtr["idVenda"]);
                if (idFatAgrupada > 0)
                {
                    oplanocustos += string.Format("{0},{1},'COMISSAOVENDACARTAO') ;", idFatAgrupada, idcontrapartida);
                }
                else
                {
                    oplanocustos += string.Format("{0},{1},'COMISSAOVENDACARTAO'); ", idPagamento, idcontrapartida);
                }
                sql.Append(oplanocustos);
               
            }



            //Lança na receita de cambio a variação cambial
            decimal valorDifCambio = ValorNetCambeado - ValorNetReais;
            if (valorDifCambio != 0)
            {
                if (valorDifCambio < 0)
                {
                    valor = valorDifCambio * -1;
                    operacao = "C";
                }
                else
                {
                    valor = valorDifCambio;
                    operacao = "D";
                }

                // Earlier fields, filters and values are cleared so that only this company's
                // parameters are loaded.
                param.camposClean();
                param.WhereClean();
                param.valoresClean();
                param.addWhere("idempresa", dtr["idempresa"]);
                param.Carregar();

                contabil.addWhere("idcontacontabil", param.nDifeCambio);
                contabil.Carregar();

                oplanocustos = "insert into lancamentos \r\n" +
                               "(idunidade,idempresa,dtmovimento,dtcompetencia,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                               "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                               "idservico,idvenda, ";
                if (idFatAgrupada > 0)
                {
                    oplanocustos += " idFatAgrupada, idreduzidocpartida,dsoperacaocontas) ";
                }
                else
                {
                    oplanocustos += " idpagamento, idreduzidocpartida,dsoperacaocontas) ";
                }
                oplanocustos += string.Format("values({0},{1}, \r\n" +
                                              "'{2}','{3}','{4}','{5}','{6}','',\r\n" +
                                              "{7},\r\n" +
                                              "{8},\r\n" +
                                              "'{9}','{10}','{11}',{12},0,{13},\r\n" +
                                              "'S','{14}',{15},", dtr["idempresa"], dtr["idempresa"], dtpagametno.ToString("yyyy-MM-dd"), dtpagametno.ToString("yyyy-MM-dd"),
                                                  Convert.ToDateTime(dtr["dtvencimento"]).ToString("yyyy-MM-dd"), dtpagametno.ToString("yyyy-MM-dd"), complemento, valor.ToString().Replace(".", "").Replace(",", "."),
                                                  valor.ToString().Replace(".", "").Replace(",", "."), operacao, dtr["idcentrocusto"].ToString(), contabil.getValor("dscodcontabil"), param.getValor("nDifeCambio"), dtr["MoedaCobranca"],
                                                  dtr["idpacote"].ToString(), dtr["idVenda"]);
                if (idFatAgrupada > 0)
                {
                    oplanocustos += string.Format("{0},{1},'BAIXAAGRUPADAPAXDIFCAMBIO') ;", idFatAgrupada, idcontrapartida);
                }
                else
                {
                    oplanocustos += string.Format("{0},{1},'BAIXAAGRUPADAPAXDIFCAMBIO'); ", idPagamento, idcontrapartida);
                }
                sql.Append(oplanocustos);

            }
            return sql;
        }


        /// <summary>
        /// Unlike ContabilizaPax_pi, this inserts the entries at once through lancamento. The field
        /// lists are reset before each entry, so nothing from an earlier use of the object carries
        /// into it.
        /// </summary>
        public void ContabilizaPax(cLancamentos lancamento, DataRow dtr, DateTime dtpagametno, decimal ValorNetReais, object idFatAgrupada, decimal ValorNetCambeado, cParametrosContabeis param, cPlanoContabil contabil, int idusuario, string textofaturaconfere, int idPagamento)
        {
            lancamento.camposClean();
            lancamento.WhereClean();
            lancamento.valoresClean();
            lancamento.addCampo("idunidade", dtr["idempresa"], true);
            lancamento.addCampo("idempresa", dtr["idempresa"], true);
            lancamento.addCampo("dtmovimento", dtpagametno, true);
            lancamento.addCampo("dtCompetencia", dtpagametno, true);

            // idFatAgrupada is appended even when it is null or zero; a null adds nothing to the
            // text.
            string complemento = "PAGTO VENDA Nº " + dtr["idVenda"] + "." + dtr["idSeqItens"] + "." + dtr["idSeqPax"] + "/" + idFatAgrupada + textofaturaconfere + " " + dtr["NomePax"];

            lancamento.addCampo("dscomplemento", complemento, true);
            lancamento.addCampo("idvenda", dtr["idvenda"], true);
            if (ValorNetReais < 0)
            {
                lancamento.addCampo("vlvalor", ValorNetReais * -1, true);
                lancamento.addCampo("dsoperacao", "C", true);
            }
            else
            {
                lancamento.addCampo("vlvalor", ValorNetReais, true);
                lancamento.addCampo("dsoperacao", "D", true);
            }
            lancamento.addCampo("idcentrocusto", dtr["idCentroCusto"], true);
            lancamento.addCampo("idcontacontabil", dtr["dsPartida"], true);
            lancamento.addCampo("idreduzido", dtr["idcontacontabil"], true);
            lancamento.addCampo("idexterno", dtr["idfornecedor"], true);

            lancamento.addCampo("dssistemagerou", "S", true);
            lancamento.addCampo("idservico", dtr["idpacote"], true);
            // vlvalormo holds the unsigned amount, matching vlvalor in both branches.
            lancamento.addCampo("vlvalormo", Math.Abs(ValorNetReais), true);
            lancamento.addCampo("idvenda", dtr["idVenda"], true);
            lancamento.addCampo("idfatagrupada", idFatAgrupada, true);
            // idPagamento is recorded only when it is positive.
            if (idPagamento > 0)
            {
                lancamento.addCampo("idPagamento", idPagamento, true);
            }
            lancamento.addCampo("idmoeda", dtr["MoedaCobranca"], true);

            lancamento.Insert(idusuario);


            //Lança na receita de cambio a variação cambial
            decimal valorDifCambio = ValorNetCambeado - ValorNetReais;

            // The exchange-difference entry takes its account from the company's nDifeCambio
            // parameter and records idexterno as 0.
            if (valorDifCambio != 0)
            {
                lancamento.WhereClean();
                lancamento.camposClean();
                lancamento.valoresClean();
                lancamento.addCampo("idunidade", dtr["idempresa"], true);
                lancamento.addCampo("idempresa", dtr["idempresa"], true);
                lancamento.addCampo("dtmovimento", dtpagametno, true);
                lancamento.addCampo("dtCompetencia", dtpagametno, true);
                lancamento.addCampo("dscomplemento", complemento, true);
                if (valorDifCambio < 0)
                {
                    lancamento.addCampo("vlvalor", valorDifCambio * -1, true);
                    lancamento.addCampo("dsoperacao", "C", true);
                    lancamento.addCampo("vlvalormo", valorDifCambio * -1, true);
                }
                else
                {
                    lancamento.addCampo("vlvalor", valorDifCambio, true);
                    lancamento.addCampo("dsoperacao", "D", true);
                    lancamento.addCampo("vlvalormo", valorDifCambio, true);
                }

                param.camposClean();
                param.WhereClean();
                param.valoresClean();
                param.addWhere("idempresa", dtr["idempresa"]);
                param.Carregar();

                contabil.addWhere("idcontacontabil", param.nDifeCambio);
                contabil.Carregar();

                lancamento.addCampo("idcontacontabil", contabil.getValor("dscodcontabil"), true);
                lancamento.addCampo("idreduzido", param.getValor("nDifeCambio"), true);
                lancamento.addCampo("idexterno", 0, true);

                lancamento.addCampo("dssistemagerou", "S", true);
                lancamento.addCampo("vlcambio", 0, true);
                lancamento.addCampo("idvenda", dtr["idVenda"], true);
                lancamento.addCampo("idfatagrupada", idFatAgrupada, true);
                if (idPagamento > 0)
                {
                    lancamento.addCampo("idPagamento", idPagamento, true);
                }
                lancamento.addCampo("idmoeda", dtr["MoedaCobranca"], true);
                lancamento.Insert(idusuario);
            }
        }

        /// <summary>
        /// Quotes in the dates are doubled before they go into the N'' literals. A null date is
        /// formatted as an empty string.
        /// </summary>
        public DataTable getLancamentos(string dataInicial, string dataFinal)
        {
            string sql = @"EXEC	Lancamentos_ListaCaixa @DataInicial = N'{0}', @DataFinal = N'{1}'";

            sql = string.Format(sql, dataInicial?.Replace("'", "''"), dataFinal?.Replace("'", "''"));


            return this.executaQuerySql(sql, true);
        }

        /// <summary>
        /// id is an int, so the formatted WHERE clause can only hold a number. When the account has
        /// no currency, Moeda falls back to 'R$'. When there is no account name, the person's razão
        /// is used.
        /// </summary>
        public DataTable getLancamentoById(int id)
        {
            string sql = @"select l.idexterno, l.idexternocpartida,l.idlancamento, l.dsoperacao, l.idunidade,u.nmunidade, 
                            l.dtmovimento, l.dtvencimento, l.idreduzido, l.idreduzidocpartida,
                            CASE WHEN ct.idmoeda IS NULL THEN 'R$'
                                 ELSE mo.dsSimbolo
                             END Moeda ,
                            CASE WHEN ct.idmoeda IS NULL THEN  1
                                 ELSE ct.idmoeda
                            END idmoeda,
                            l.vlvalormo, 
                            l.vlvalor, 
                            l.dscomplemento, 
                            l.vlcambio,
                            l.dscomplementoII,
                            l.flstatusconfirmacao,
                            CASE WHEN ct.nmcontacontabil IS NULL THEN 
                             p.dsrazao 
                            ELSE 
                             ct.nmcontacontabil 
                            END Conta,
                             CASE WHEN ctc.nmcontacontabil IS NULL THEN   
                              pc.dsrazao  
                             ELSE 
                             ctc.nmcontacontabil 
                             END ContacPartida,
                             l.idpacote,
							 pct.DsNome as pacote
                             from lancamentos l
                            left outer join unidades u on u.idunidade = l.idunidade
                            left outer join contascontabeis ct on ct.idcontacontabil = l.idreduzido
                            left outer join contascontabeis ctc on ctc.idcontacontabil = l.idreduzidocpartida
                            left outer join pessoas p on p.idpessoa = l.idexterno
                            left outer join pessoas pc on pc.idpessoa = l.idexternocpartida
                            left outer join moedas mo on mo.idmoeda = ct.idmoeda
                            left outer join Pacotes pct on pct.IdPacote = l.idpacote
                            where l.idlancamento = {0}";

            sql = string.Format(sql, id);

            return this.executaQuerySql(sql, true);
        }

        public void contabilizaReembolsoPagamentoFatura(SqlTransaction transacao, string idsReembolsosOutros, string idsReembolsosFornecedor,
                                                        string dtPagamento, string idfatagrupada, string textofaturaconfere, decimal valorcambio,
                                                        int nfornece, string idfornecedor, int utilcambiocomprado, int idusuarioSession, int idpagamento,
                                                        string dsfaturaconferencia, string dscodcontabilfornece, string idcontabaixa)
        {

            cReembolsoRec reembolso = new cReembolsoRec(transacao);
            cLancamentos lancamento = new cLancamentos(transacao);
            cFatAgrupadaContas faturaAgrupadaContas = new cFatAgrupadaContas(transacao);
            cParametrosContabeis _param = new cParametrosContabeis(transacao);
            // The parameters are loaded inside the same transaction. nCliente is passed on as
            // gerarRestRec.
            _param.carregarParametros(1);
            int gerarRestRec = _param.nCliente;
            reembolso.contabilizacaodosReembolsos(idsReembolsosFornecedor,
                                                     idsReembolsosOutros,
                                                     lancamento,
                                                     reembolso,
                                                     dtPagamento,
                                                     idfatagrupada.ToString(),
                                                     textofaturaconfere,
                                                     nfornece.ToString(),
                                                     dscodcontabilfornece,
                                                     idfornecedor,
                                                     idusuarioSession,
                                                     valorcambio.ToString(),
                                                     idpagamento,
                                                     dsfaturaconferencia,
                                                     idcontabaixa, false,
                                                     gerarRestRec);

        }

        /// <summary>
        /// This lists only debits that were not system-generated. The balance is vlvalormo minus
        /// the amount already used; for example, 1000 with 300 used leaves 700. Both balance
        /// columns carry the same value.
        /// </summary>
        public DataTable getLancamentosSaldoCambio(int idContaReduzido)
        {
            string sql = @"select 
                            l.idreduzido, 
                            l.idlancamento,
                            l.dtmovimento,	
                            l.vlvalor, 
                            l.vlcambio, 
                            l.vlvalormo as vlValorMoeda,
	                        case when isnull(sum(pm.vlvalorutilizado),0) > 0 then
		                        (l.vlvalormo - sum(pm.vlvalorutilizado))
	                        else
		                        l.vlvalormo end as vlSaldoMoeda,
	                        case when isnull(sum(pm.vlvalorutilizado),0) > 0 then
		                        (l.vlvalormo - sum(pm.vlvalorutilizado)) 
	                        else
		                        l.vlvalormo end as vlSaldoMoedaEditavel,
	                        isnull(sum(pm.vlvalorutilizado),0) as vlvalorutilizado,
	                        l.dscomplemento
                        from lancamentos l
                        left join PagamentosComMoeda pm on pm.idlancamentocontabil = l.idlancamento
                        where idreduzido = {0}
                        and dssistemagerou <> 'S' and dsoperacao ='D'                    
                        group by  l.idreduzido, 
	                        l.idlancamento,
	                        l.dtmovimento,
                            l.vlvalor, 
	                        l.vlcambio, 
	                        l.vlvalormo,
	                        l.dscomplemento";

            sql = string.Format(sql, idContaReduzido);

            return this.executaQuerySql(sql, true);
        }

        /// <summary>
        /// FATCOMISSAOITEM entries for the items are always deleted. When criarEscala is false,
        /// FATPAGARITEM entries are kept and moved to fornecedor with no escala instead of being
        /// deleted.
        /// </summary>
        public void DeletarLancamentosMapa(string Itens, int fornecedor, bool criarEscala, bool fechaConexao = true)
        {
            // The item list is normalised to plain integers before it is concatenated into the IN
            // clauses.
            Itens = ListaIdsNumericos(Itens);
            string tipoPagtosMapa = criarEscala ? "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO', 'FATPAGARITEM'" : @"'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO'";

            string query = @"
                DELETE
                FROM    lancamentos
                WHERE	iditem in (" + Itens + @") AND
								        dsoperacaocontas in (" + tipoPagtosMapa + @");


                
                DELETE  l   
                FROM    lancamentos l
                WHERE   l.dsoperacaocontas  = 'FATCOMISSAOITEM' AND
								        l.iditem			IN (" + Itens + @");      


            ";

            if (!criarEscala)
            {
                query += string.Format(@"

                    UPDATE  lancamentos 
                    SET     idescala    = null,
                            idexterno   = {0}
                    WHERE	iditem 		IN ({1}) AND	
							            dsoperacaocontas   = 'FATPAGARITEM';

                ", fornecedor, Itens);
            }

            executaNaoQuery(query, fechaConexao);


        }

        /// <summary>
        /// Every comma-separated entry must parse as a long. For example, " 12, 7" becomes "12,7".
        /// An empty entry or text throws FormatException, and a value outside the long range throws
        /// OverflowException.
        /// </summary>
        private static string ListaIdsNumericos(string ids)
        {
            return string.Join(",", ids.Split(',').Select(i => long.Parse(i.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
