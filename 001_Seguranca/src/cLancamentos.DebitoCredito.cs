using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
   public partial class cLancamentos : cGeradorSql
    {
        public DataTable pesquisaLancamentoLog(string dsfiltro, int iDisplayStart, int iDisplayLength, object conta, object dscomp, object dtmovimento2, string operacao)
        {
            // Placeholders {0} and {1} are the row bounds. {2} to {5} take conta, dscomp,
            // dtmovimento2 and operacao verbatim as SQL text appended to the WHERE, so each must
            // be empty or a complete " AND ..." fragment. For EXCLUSAO rows the CASE columns show
            // the _ant values, the state before the change.
            string sql = @"
                select *
                from (
                    SELECT  idlancamento,   idempresa,    dscomplementoII,
                            idcentrocusto, idcontacontabil, idhistorico, 
                            case operacao when 'EXCLUSAO' then idreduzidocpartida_ant else idreduzidocpartida end idreduzidocpartida,
							case operacao when 'EXCLUSAO' then idexternocpartida_ant else idexternocpartida end idexternocpartida,
							case operacao when 'EXCLUSAO' then idunidadecpartida_ant else idunidadecpartida end idunidadecpartida,
							case operacao when 'EXCLUSAO' then dtmovimento_ant else dtmovimento end dtmovimento,
							case operacao when 'EXCLUSAO' then dtcompetencia_ant else dtcompetencia end dtcompetencia,
							case operacao when 'EXCLUSAO' then idreduzido_ant else idreduzido end idreduzido,
							case operacao when 'EXCLUSAO' then idexterno_ant else idexterno end idexterno,
							case operacao when 'EXCLUSAO' then vlvalor_ant else vlvalor end vlvalor,
							case operacao when 'EXCLUSAO' then l.idunidade_ant else l.idunidade end idunidade,
case operacao when 'EXCLUSAO' then ipinterno_ant else ipinterno end ipinterno,
case operacao when 'EXCLUSAO' then ipexterno_ant else ipexterno end ipexterno,
case operacao when 'EXCLUSAO' then ua.nmusuario else u.nmusuario end idusuario,
case operacao when 'EXCLUSAO' then l.dscomplemento_ant else l.dscomplemento end dscomplemento,
case operacao when 'EXCLUSAO' then dtinclusao_ant else dtinclusao end dtinclusao,
						    dsoperacao, idlancamentocpartida, idcontacontabilcpartida, idservico,
                            dssistemagerou, idunidade_ant, dtmovimento_ant, dtcompetencia_ant,  dscomplementoII_ant,
                            vlvalor_ant, idcentrocusto_ant,  idreduzido_ant, idexterno_ant,
                            idreduzidocpartida_ant, idexternocpartida_ant, idunidadecpartida_ant, 
                            operacao,                           
                            ROW_NUMBER() OVER (order by  l.idlancamento) as RowNumber
                    FROM    lancamentohistorico l
                    LEFT OUTER JOIN USUARIOS U ON U.IDUSUARIO = l.idusuario
                    LEFT OUTER JOIN USUARIOS UA ON UA.IDUSUARIO = idusuario_ant
                    WHERE   1=1 {2} {3} {4} {5}
                ";

            if (dsfiltro != "" )
            {
                // Quotes are doubled for the SQL literal. Braces are doubled because the whole
                // text later goes through String.Format, which would otherwise read them as
                // placeholders or throw. A null filter passes the check above, skips this step and
                // concatenates as empty, giving LIKE '%%'.
                if (dsfiltro != null)
                    dsfiltro = dsfiltro.Replace("'", "''").Replace("{", "{{").Replace("}", "}}");

                sql += " AND (l.dtmovimento LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idunidade LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idempresa LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dscomplemento LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dscomplementoII LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idcentrocusto LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idreduzido LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idexterno LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dsoperacao LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idservico LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql += " OR l.ipinterno LIKE '%" + dsfiltro + "%'";
                sql += " OR l.ipexterno LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idusuario LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dtinclusao LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idunidade_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idunidadecpartida_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dtmovimento_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.vlvalor_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dscomplemento_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dscomplementoII_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idcentrocusto_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idreduzido_ant LIKE '%" + dsfiltro + "%'";                
                sql += " OR l.idexterno_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idexternocpartida_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.ipinterno_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.ipexterno_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idusuario_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dtinclusao_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.operacao LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idreduzidocpartida_ant LIKE '%" + dsfiltro + "%')";
            }
            // Closes the derived table, so the text filter must be appended before this. RowNumber
            // is computed after that filter, so the page bounds count filtered rows only.
            sql += ") Derived where RowNumber between {0} and {1}";
            sql += " order by  idlancamento,operacao,dtmovimento asc";
            // The bounds are 1-based and inclusive. iDisplayStart 20 with iDisplayLength 10
            // selects RowNumber 21 to 30.
            sql = String.Format(sql, iDisplayStart + 1, iDisplayStart + iDisplayLength, conta, dscomp, dtmovimento2, operacao);

            return this.executaQuerySql(sql, true);
        }
        public int countPesquisaLancamentoLog(object dsfiltro, object conta, object dscomp, object dtmovimento2, string operacao)
        {
            // Returns the matching row count by fetching every matching row without paging. It
            // takes the same {0} to {3} SQL fragments as the search's {2} to {5}.
            string sql = @"
                      SELECT    idlancamento, 
                                ROW_NUMBER() OVER (order by  l.idlancamentohistorico) as RowNumber
                      FROM     lancamentohistorico l
                      WHERE    1=1  {0} {1} {2} {3}
";
      
            // dsfiltro must not be null, since ToString on null throws. As in the search, braces
            // are doubled for the later String.Format.
            if (dsfiltro.ToString() != "")
            {
                dsfiltro = dsfiltro.ToString().Replace("'", "''").Replace("{", "{{").Replace("}", "}}");

                sql += " AND (l.dtmovimento LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idunidade LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idempresa LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dscomplemento LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dscomplementoII LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idcentrocusto LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idreduzido LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idexterno LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dsoperacao LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idlancamentocpartida LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idreduzidocpartida LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idservico LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idcontacontabil LIKE '%" + dsfiltro + "%'";
                sql += " OR l.ipinterno LIKE '%" + dsfiltro + "%'";
                sql += " OR l.ipexterno LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idusuario LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dtinclusao LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idunidade_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idunidadecpartida_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dscomplemento_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.dscomplementoII_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idcentrocusto_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idreduzido_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idexterno_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idexternocpartida_ant LIKE '%" + dsfiltro + "%'";
                sql += " OR l.operacao LIKE '%" + dsfiltro + "%'";
                sql += " OR l.idreduzidocpartida_ant LIKE '%" + dsfiltro + "%')";
            }        
            
            sql = String.Format(sql, conta, dscomp, dtmovimento2, operacao);

            // The count is taken from rows loaded into memory, so its cost grows with the full
            // match.
            return this.executaQuerySql(sql, true).Rows.Count;
        }
        public void LancamentoDebito(cLancamentos objL, object idreduzido, object idcontacontabil, object idreduzidocpartida,object idempresa,object idcontacontabilcpartida,object idpessoa,object idunidade,object complemento,object valorTotal,object idusuario, object idlancorigem = null,object  idconta = null, object nrparcela = null, object idvenda = null, object idpacote = null, object complementoII = null, object idpagamento = null )
        {
            objL.addCampo("idexterno", idpessoa, true);
            objL.addCampo("idreduzido", idreduzido, true);
            objL.addCampo("idcontacontabil", idcontacontabil, true);
            objL.addCampo("idreduzidocpartida", idreduzidocpartida, true);

            objL.addCampo("idcontacontabilcpartida", idcontacontabilcpartida, true);
            objL.addCampo("idunidade", idunidade, true);
            objL.addCampo("idempresa", idempresa, true);
            // Movement and competence dates are the current server time, not a caller-supplied
            // date.
            objL.addCampo("dtmovimento", DateTime.Now, true);
            objL.addCampo("dtcompetencia", DateTime.Now, true);
            objL.addCampo("dscomplemento", complemento, true);
            objL.addCampo("dscomplementoII", complementoII, true);
            // The decimal separator is turned into a dot for a culture that writes commas, so
            // "150,75" becomes "150.75".
            objL.addCampo("vlvalor", valorTotal.ToString().Replace(",", "."), true);
            objL.addCampo("dsoperacao", "D", true);
            objL.addCampo("idunidadecpartida", idunidade, true);
            objL.addCampo("dssistemagerou", "S", true);
            objL.addCampo("idlancorigem", idlancorigem, true);
            objL.addCampo("idconta", idconta, true);
            objL.addCampo("nrparcela", nrparcela, true);
            objL.addCampo("idvenda", idvenda, true);
            objL.addCampo("idpacote", idpacote, true);
            objL.addCampo("idpagamento", idpagamento, true);

            objL.Insert(Convert.ToInt32(idusuario));
        }
        /// <summary>
        /// Mirrors LancamentoDebito. Account and counter-account are swapped, so the credit row
        /// sits on the debit's counter-account. idlancamento must not be null, since ToString is
        /// called on it. An empty value skips the link to the debit row.
        /// </summary>
        public void LancamentoCredito(cLancamentos objL2, object idreduzido, object idcontacontabil, object idreduzidocpartida, object idempresa, object idcontacontabilcpartida, object idpessoa, object idunidade, object complemento, object valorTotal,object idlancamento,object idusuario, object idlancorigem = null, object idconta = null, object nrparcela = null, object idvenda = null, object idpacote = null, object complementoII =null, object idpagamento = null)
        {
            objL2.addCampo("idexternocpartida", idpessoa, true);
            objL2.addCampo("idreduzido", idreduzidocpartida,true);
            objL2.addCampo("idcontacontabil", idcontacontabilcpartida, true);
            objL2.addCampo("idreduzidocpartida", idreduzido, true);
            objL2.addCampo("idcontacontabilcpartida", idcontacontabil, true);
            objL2.addCampo("idempresa", idempresa, true);
            objL2.addCampo("idunidade", idunidade, true);
            objL2.addCampo("dtmovimento", DateTime.Now, true);
            objL2.addCampo("dtcompetencia", DateTime.Now, true);
            objL2.addCampo("dscomplemento", complemento, true);
            objL2.addCampo("dscomplementoII", complementoII, true);
            objL2.addCampo("vlvalor", valorTotal.ToString().Replace(",", "."), true);
            objL2.addCampo("dsoperacao", "C", true);
            if (!string.IsNullOrEmpty(idlancamento.ToString()))
            {
                objL2.addCampo("idlancamentocpartida", idlancamento, true);
            }
                
            objL2.addCampo("idunidadecpartida", idunidade,true);
            objL2.addCampo("dssistemagerou", "S", true);
            objL2.addCampo("idlancorigem", idlancorigem, true);
            objL2.addCampo("idconta", idconta, true);
            objL2.addCampo("nrparcela", nrparcela, true);
            objL2.addCampo("idvenda", idvenda, true);
            objL2.addCampo("idpacote", idpacote, true);
            objL2.addCampo("idpagamento", idpagamento, true);

            objL2.Insert(Convert.ToInt32(idusuario));
        }
        /// <summary>
        /// Sets idlancamentocpartida on an existing row. Callers clear objL3's fields and where
        /// list afterwards before reusing it.
        /// </summary>
        public void LancamentoContraPartida(cLancamentos objL3, object idLancamentoCParctida, object idLancamento, object idusuario)
        {
            objL3.addCampo("idlancamentocpartida", idLancamentoCParctida, true);
            objL3.addWhere("idlancamento", idLancamento);
            objL3.Update(Convert.ToInt32(idusuario));
        }//fim do public void LancamentoContraPartida


        /// <summary>
        /// Posts one debit/credit pair per idlancorigem group of dt, summing vlparcela in each
        /// group. dt must have at least one row, and the unit's parameters must return a row,
        /// because row 0 of both is read without checks. Rows without idlancorigem post nothing.
        /// </summary>
        public void CancelaLancamentos(cLancamentos objL, cLancamentos objL2, cLancamentos objL3, DataTable dt, object idusuario, object idempresa)
        {
            cParametrosContabeis param = new cParametrosContabeis(objL.trasacao);
            cContaContabeis c = new cContaContabeis(objL.trasacao);

			cBancos b = new cBancos(objL.trasacao);

			string iddebito = "";
            string idcredito = "";

            param.addWhere("idunidade", dt.Rows[0]["idunidade"]);
            DataTable dtParams = param.getTodosRegistros(false);

            param.WhereClean();
            param.camposClean();

            b.addWhere("idunidade", dt.Rows[0]["idunidade"]);
            DataTable dtbanco = b.getTodosRegistros(false);

            c.addWhere("idcontacontabil", dtParams.Rows[0]["idcancelamento"]);
            c.Carregar();
            idcredito = c.getValor("dscodcontabil").ToString();
            c.camposClean();
            c.WhereClean();

            // Only rows with an idlancorigem are kept, sorted by it so equal origins sit together;
            // the grouping below depends on that order. The int cast in orderby runs only on the
            // rows the where clause keeps.
            var lancamentoEmbarque = (from dtr in dt.AsEnumerable()
                                 where dtr.Field<int?>("idlancorigem") != null

                                 orderby dtr.Field<int>("idlancorigem") ascending
                                 select dtr);

            // CopyToDataTable throws on an empty sequence, so Any is checked first and an empty
            // table is used instead.
            DataTable lancamentosEmbarque = lancamentoEmbarque.Any() ? lancamentoEmbarque.CopyToDataTable() : new DataTable();

            DataRow[] drbanco;  
            decimal vltotal = 0;
            if (lancamentosEmbarque.Rows.Count > 0)
            {
                string idlancorigem = lancamentosEmbarque.Rows[0]["idlancorigem"].ToString();
                foreach (DataRow dtr in lancamentosEmbarque.Rows)
                {
                    if (!string.IsNullOrEmpty(dtr["idlancorigem"].ToString()))
                    {
                        if (idlancorigem.Equals(dtr["idlancorigem"].ToString()))
                        {
                            vltotal += Convert.ToDecimal(dtr["vlparcela"]);
                        }
                        else if (!idlancorigem.Equals(dtr["idlancorigem"].ToString()))
                        {
                            // The bank comes from the first row of the group just closed. Its
                            // idbanco is spliced into a DataTable filter expression, so it must be
                            // a plain number.
                            drbanco = dtbanco.Select("idbanco = " + lancamentosEmbarque.Select("idlancorigem = " + idlancorigem)[0]["idbanco"]);
                            c.addWhere("idcontacontabil", drbanco[0]["idcontacontabil"]);
                            c.Carregar();
                            iddebito = c.getValor("dscodcontabil").ToString();
                            c.camposClean();
                            c.WhereClean();

                            // idpessoa and idunidade come from the first row of the whole table
                            // for every group, not from the group's own rows. Here the debit row
                            // takes idcancelamento as idreduzido and the bank account as
                            // counter-account. LancamentoCredito swaps the two, so the credit row
                            // lands on the bank account.
                            LancamentoDebito(objL, dtParams.Rows[0]["idcancelamento"], idcredito, drbanco[0]["idcontacontabil"], idempresa, iddebito, lancamentosEmbarque.Rows[0]["idpessoa"], lancamentosEmbarque.Rows[0]["idunidade"],
                                            "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vltotal, idusuario, idlancorigem);
                            // objL.chave is read after the debit Insert, so the credit row stores
                            // it as idlancamentocpartida.
                            LancamentoCredito(objL2, dtParams.Rows[0]["idcancelamento"], idcredito, drbanco[0]["idcontacontabil"], idempresa, iddebito, lancamentosEmbarque.Rows[0]["idpessoa"], lancamentosEmbarque.Rows[0]["idunidade"],
                                            "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vltotal, objL.chave, idusuario, idlancorigem);
                            // Points the debit row back at the credit row, closing the two-way
                            // link between the pair.
                            LancamentoContraPartida(objL3, objL2.chave, objL.chave, idusuario);

                            idlancorigem = dtr["idlancorigem"].ToString();
                            vltotal = Convert.ToDecimal(dtr["vlparcela"]);

                            // Field and where lists are cleared so the next group's calls start
                            // empty on the same objects.
                            objL.camposClean();
                            objL2.camposClean();
                            objL3.camposClean();
                            objL3.WhereClean();
                        }
                    }
                }

                //Logica para que o último grupo caia no último grid
                drbanco = dtbanco.Select("idbanco = " + lancamentosEmbarque.Rows[lancamentosEmbarque.Rows.Count - 1]["idbanco"]);
                c.addWhere("idcontacontabil", drbanco[0]["idcontacontabil"]);
                c.Carregar();
                iddebito = c.getValor("dscodcontabil").ToString();
                c.camposClean();
                c.WhereClean();

                LancamentoDebito(objL, dtParams.Rows[0]["idcancelamento"], idcredito, drbanco[0]["idcontacontabil"], idempresa, iddebito, lancamentosEmbarque.Rows[0]["idpessoa"], lancamentosEmbarque.Rows[0]["idunidade"],
                                    "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vltotal, idusuario, idlancorigem);
                LancamentoCredito(objL2, dtParams.Rows[0]["idcancelamento"], idcredito, drbanco[0]["idcontacontabil"], idempresa, iddebito, lancamentosEmbarque.Rows[0]["idpessoa"], lancamentosEmbarque.Rows[0]["idunidade"],
                                    "CANCELAMENTO DE LANCAMENTO - MANUTENÇÃO DE PARCELA", vltotal, objL.chave, idusuario, idlancorigem);

                // Called through objL3, but the method only acts on its objL3 argument, so this
                // does the same as the call inside the loop.
                objL3.LancamentoContraPartida(objL3, objL2.chave, objL.chave, idusuario);

                objL.camposClean();
                objL2.camposClean();
                objL3.camposClean();
                objL3.WhereClean();
            }
        }//fim do public void CancelaLancamentos

        /// <summary>
        /// Quallancar selects the pair: "cambio", "baixa" or "comissaoempresa". Any other value
        /// leaves every account at 0, so nothing is inserted, but the final link update still runs.
        /// A negative vlvalor swaps the debit and credit sides and flips the sign, so stored
        /// amounts are never negative. Zero takes the else branch.
        /// </summary>
        public void LancamentoPagamentoParcial(SqlTransaction transacao,cVendasMes vendas, cVendaItensEmissivo itens, cParametrosContabeis param, int idPagamento, string dscomplemento, string dscomplementoII, DateTime dtmovimento
                                                , decimal vlvalor, decimal vlvalormo, decimal vlcambio, int idusuario, int idconta, string Quallancar, decimal vldiferencacambio, int idcontrapartida, decimal valornetcambeado, string provisionarcontasdespesasdavenda, string dsoperacaocontas)
        {
            int idContaDebitar = 0;
            int idExternoDebitar = 0;
            int idContaCredito = 0;
            int idExternoCredito = 0;
            int idContaDebitarCPartida = 0;
            int idContaCreditoCPartida = 0;

            //Não deixa os valores zerados chegarem ao lançamento
            if (vlcambio == 0)
                vlcambio = 1;

            // For "cambio" only one side gets an account, so a single entry is posted.
            // idcontrapartida reaches the books only as idreduzidocpartida.
            if (Quallancar == "cambio")
            {
                if (vlvalor > 0)
                { 
                    idContaDebitar = param.nDifeCambio;
                    idContaCreditoCPartida = idcontrapartida;
                    idContaDebitarCPartida = idcontrapartida;
                }
                else
                {
                    idContaCredito = param.nDifeCambio;
                    idContaCreditoCPartida = idcontrapartida;
                    idContaDebitarCPartida = idcontrapartida;
                    vlvalor = vlvalor * -1;
                }
            }
            else if (Quallancar == "baixa")
            {
                if (vlvalor > 0)
                { 
                    idContaDebitar = param.nFornece;
                    idExternoDebitar = itens.IDFORNECEDOR;
                    idContaCredito = idconta;
                    idContaDebitarCPartida = idContaCredito;
                    idContaCreditoCPartida = idContaDebitar;
                }
                else
                {
                    idContaDebitar = idconta;
                    idContaCredito = param.nFornece;
                    idExternoCredito = itens.IDFORNECEDOR;
                    vlvalor = vlvalor * -1;
                    idContaCreditoCPartida = idContaDebitar;
                    idContaDebitarCPartida = idContaCredito;

                }
            }
            else if (Quallancar == "comissaoempresa")
            {
                if (vlvalor > 0)
                { 
                    idContaDebitar = param.nFornece;
                    idExternoDebitar = itens.IDFORNECEDOR;
                    idContaCredito = idconta;
                    idContaDebitarCPartida = idContaCredito;
                    idContaCreditoCPartida = idContaDebitar;
                }
                else
                {
                    idContaDebitar = idconta;
                    idContaCredito = param.nFornece;
                    idExternoCredito = itens.IDFORNECEDOR;
                    vlvalor = vlvalor * -1;

                    idContaCreditoCPartida = idContaDebitar;
                    idContaDebitarCPartida = idContaCredito;
                }
            }
        


            // The debit account is loaded even when idContaDebitar is 0. dscodcontabil is then
            // whatever CarregarObj leaves for no match.
            cContaContabeis c = new cContaContabeis(transacao);
            c.addWhere("idcontacontabil",idContaDebitar);
            c.CarregarObj();

            cLancamentos objL = new cLancamentos(transacao);

            int idLancamentoCredito = 0;
            int idLancamentoDebito = 0;

            //Caso preenchido a conta=Debitar
            if (idContaDebitar > 0)
            {
                decimal vlv = vlvalor, vlmo = vlvalormo;

                // In "baixa" only the supplier side (nFornece) posts the net converted amount. Its
                // foreign value is derived from it: 500 at rate 5 gives vlmo 100.
                if (idContaDebitar == param.nFornece && Quallancar == "baixa")
                {
                    vlv = valornetcambeado;
                    vlmo = valornetcambeado/vlcambio;

                }
                //Lanca Debitar
                Lancamentos(objL, idPagamento, itens.IDVENDA, vendas.idEmpresa, dtmovimento, "S", vendas.idCentroCusto, dscomplemento, dscomplementoII, vlv, c.dscodcontabil, idContaDebitar, idExternoDebitar, vendas.IdPacote, vlmo, vlcambio, "D", idusuario, idContaDebitarCPartida.ToString(),provisionarcontasdespesasdavenda,dsoperacaocontas);
                idLancamentoDebito = objL.chave;

            }
            // Clears the debit lookup so its where clause does not combine with the credit
            // account's.
            c.AllClean();

            c.addWhere("idcontacontabil", idContaCredito);
            c.CarregarObj();

            cLancamentos objL2 = new cLancamentos(transacao);
                       
            //Caso preenchido a Creditar
            if (idContaCredito > 0)
            {
                decimal vlv = vlvalor, vlmo = vlvalormo;

                if (idContaCredito == param.nFornece && Quallancar == "baixa")
                {
                    vlv = valornetcambeado;
                    vlmo = valornetcambeado / vlcambio;
               
                }

                //Lanca Creditar
                Lancamentos(objL2, idPagamento, itens.IDVENDA, vendas.idEmpresa, dtmovimento, "S", vendas.idCentroCusto, dscomplemento, dscomplementoII, vlv, c.dscodcontabil, idContaCredito, idExternoCredito, vendas.IdPacote, vlmo, vlcambio, "C", idusuario, idContaCreditoCPartida.ToString(), provisionarcontasdespesasdavenda, dsoperacaocontas);
                idLancamentoCredito = objL2.chave;


                // Links the credit row to the debit row. This is 0 when no debit was posted.
                objL2.addCampo("idlancamentocpartida", idLancamentoDebito, true);
                objL2.addWhere("idlancamento", idLancamentoCredito);
                objL2.Update(idusuario);


            }

            //Gera o vinculo da contrapartida no lancamento a debito
            cLancamentos objL3 = new cLancamentos(transacao);
            // Runs whether or not a debit was posted. With no debit, the where matches
            // idlancamento 0.
            objL3.addCampo("idlancamentocpartida", idLancamentoCredito, true);
            objL3.addWhere("idlancamento", idLancamentoDebito);
            objL3.Update(idusuario);

            // AllClean empties the caller's objects. Setting the parameters to null only drops
            // local references, so callers get back cleared vendas, itens and param.
            vendas.AllClean();
            vendas = null;
            itens.AllClean();
            itens = null;
            param.AllClean();
            param = null;
            c.AllClean();
            c = null;
        
        }
        /// <summary>
        /// Dates are sent as yyyy-MM-dd text. idunidade always equals idempresa, and servico is
        /// stored in idservico.
        /// </summary>
        private void Lancamentos(cLancamentos lanc, int idPagamento, int idvenda, int idempresa, DateTime dtPagamento, string sistema, int centrocusto, string complemento, string complementoII, decimal valor, object contacontabil, object idreduzido, int externo, int servico, decimal valormo, decimal vlcambio, string operacao, int idusuario, string idcontrapartida, string provisionarcontasdespesasdavenda, string dsoperacaocontas)
        {

            // loca lancamento
            lanc.addCampo("idvenda", idvenda, true);
            lanc.addCampo("idpagamentopax", idPagamento, true);
            lanc.addCampo("idunidade", idempresa, true);
            lanc.addCampo("idempresa", idempresa, true);
            // With provisioning ("1"), dtmovimento and dtCompetencia are left unset and only due
            // and payment dates are written.
            if (provisionarcontasdespesasdavenda == "1")
            {
                lanc.addCampo("dtvencimento", dtPagamento.ToString("yyyy-MM-dd"), true);
                lanc.addCampo("dtpagamento", dtPagamento.ToString("yyyy-MM-dd"), true);
            }

            else
            {
                lanc.addCampo("dtmovimento", dtPagamento.ToString("yyyy-MM-dd"), true);
                lanc.addCampo("dtCompetencia", dtPagamento.ToString("yyyy-MM-dd"), true);
                lanc.addCampo("dtvencimento", dtPagamento.ToString("yyyy-MM-dd"), true);
                lanc.addCampo("dtpagamento", dtPagamento.ToString("yyyy-MM-dd"), true);
            }
            lanc.addCampo("dsoperacaocontas", dsoperacaocontas, true);
            lanc.addCampo("dssistemagerou", sistema, true);
            lanc.addCampo("idcentrocusto", centrocusto, true);
            lanc.addCampo("dscomplemento", complemento, true);
            lanc.addCampo("dscomplementoII", complementoII, true);
            lanc.addCampo("vlvalor", valor, true);
            lanc.addCampo("idcontacontabil", contacontabil, true);
            lanc.addCampo("idreduzido", idreduzido, true);
            lanc.addCampo("idexterno", externo, true);
            lanc.addCampo("idservico", servico, true);
            lanc.addCampo("vlvalormo", valormo, true);
            lanc.addCampo("vlcambio", vlcambio, true);
            lanc.addCampo("dsoperacao", operacao, true);
            lanc.addCampo("idreduzidocpartida", idcontrapartida, true);

            lanc.Insert(idusuario);

        }//Fim de private void Lancamentos(cLancamentos lanc, int idempresa, DateTime dtPagamento, string sistema, int centrocusto, string complemento,

        public void LancamentosImpostos(cLancamentos lanc, int idempresa, DateTime dtData, string complemento, string complementoII, double valor, object contacontabil, object idreduzido, int externo, int pacote,
                                        double valormo, decimal vlcambio, string operacao, int idusuario, int idtitulo, int flrateio, double vloutrosrateios, string idcontrapartida, DateTime dtCompetencia, DateTime dtVencimento)
        {

            lanc.addCampo("idunidade", idempresa, true);
            lanc.addCampo("idempresa", idempresa, true);
            lanc.addCampo("dtmovimento", dtData.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dtCompetencia", dtCompetencia.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dtVencimento", dtVencimento.ToString("yyyy-MM-dd"), true);
            // Payment date takes dtCompetencia, not dtVencimento or dtData.
            lanc.addCampo("dtpagamento", dtCompetencia.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dscomplemento", complemento, true);
            lanc.addCampo("dscomplementoII", complementoII, true);
            lanc.addCampo("vlvalor", valor, true);
            lanc.addCampo("idcontacontabil", contacontabil, true);
            lanc.addCampo("idreduzido", idreduzido, true);
            lanc.addCampo("idexterno", externo, true);
            lanc.addCampo("idpacote", pacote, true);
            lanc.addCampo("vlvalormo", valormo, true);
            lanc.addCampo("vlcambio", vlcambio, true);
            lanc.addCampo("dsoperacao", operacao, true);
            lanc.addCampo("dssistemagerou", "S", true);
            lanc.addCampo("idtitulo", idtitulo, true);
            lanc.addCampo("flrateio", flrateio, true);
            lanc.addCampo("vloutrosrateios", vloutrosrateios, true);
            lanc.addCampo("idreduzidocpartida", idcontrapartida, true);
            lanc.Insert(idusuario);
        }//Fim de public void LancamentosImpostos

        /// <summary>
        /// Same layout as LancamentosImpostos, but the amounts arrive as text. Only commas become
        /// dots, so valor and valormo must carry no thousands separator: "1234,56" becomes
        /// "1234.56".
        /// </summary>
        public void LancamentosVeiculos(cLancamentos lanc, int idempresa, DateTime dtData, string complemento, string complementoII, string valor, object contacontabil, object idreduzido, int externo, int pacote,
                                        string valormo, decimal vlcambio, string operacao, int idusuario, int idtitulo, int flrateio, string vloutrosrateios, string idcontrapartida, DateTime dtCompetencia, DateTime dtVencimento)
        {

            lanc.addCampo("idunidade", idempresa, true);
            lanc.addCampo("idempresa", idempresa, true);
            lanc.addCampo("dtmovimento", dtData.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dtCompetencia", dtCompetencia.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dtvencimento", dtVencimento.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dtpagamento", dtCompetencia.ToString("yyyy-MM-dd"), true);
            lanc.addCampo("dscomplemento", complemento, true);
            lanc.addCampo("dscomplementoII", complementoII, true);
            lanc.addCampo("vlvalor", valor.Replace(",", "."), true);
            lanc.addCampo("idcontacontabil", contacontabil, true);
            lanc.addCampo("idreduzido", idreduzido, true);
            lanc.addCampo("idexterno", externo, true);
            lanc.addCampo("idpacote", pacote, true);
            lanc.addCampo("vlvalormo", valormo.Replace(",", "."), true);
            lanc.addCampo("vlcambio", vlcambio, true);
            lanc.addCampo("dsoperacao", operacao, true);
            lanc.addCampo("dssistemagerou", "S", true);
            lanc.addCampo("idtitulo", idtitulo, true);
            lanc.addCampo("flrateio", flrateio, true);
            lanc.addCampo("vloutrosrateios", vloutrosrateios, true);
            lanc.addCampo("idreduzidocpartida", idcontrapartida, true);
            lanc.Insert(idusuario);
        }//Fim de public void LancamentosVeiculos



    }//fim do public class cLancamentos : cGeradorSql
}//fim do mespace Seguranca
