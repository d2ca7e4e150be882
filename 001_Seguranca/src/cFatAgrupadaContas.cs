using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Seguranca
{
    /// <summary>
    /// Accounting and query helpers bound to FatAgrupadaContas through the base class: posting
    /// entries for grouped invoice payments, linking reembolsos and calling the related stored
    /// procedures.
    /// </summary>
    public class cFatAgrupadaContas : cGeradorSql
    {
        #region Construtor
        public cFatAgrupadaContas() : base("FatAgrupadaContas", null, "")
        {
        }
        /// <summary>
        /// A non-null transaction supplies both the transaction and its connection, so the queries
        /// of this instance run inside it. With null, the base defaults stay in place.
        /// </summary>
        public cFatAgrupadaContas(SqlTransaction ttransacao) : base("FatAgrupadaContas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        #endregion

        /// <summary>
        /// Prepares a value for use inside a T-SQL string literal: null becomes empty text and each
        /// single quote is doubled, so O'Brien becomes O''Brien. The caller adds the surrounding
        /// quotes.
        /// </summary>
        private static string textoSql(object valor)
        {
            return valor == null ? "" : valor.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Accepts only text that parses as a 64-bit integer, allowing surrounding blanks and a
        /// sign, and returns it in invariant form: " +007" becomes "7". Anything else throws
        /// FormatException.
        /// </summary>
        private static string numeroSql(string valor)
        {
            long numero;
            if (!long.TryParse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture, out numero))
            {
                throw new FormatException("Valor numérico inválido: " + valor);
            }
            return numero.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds a batch of INSERT statements into lancamentos for one account row (dtr) being
        /// settled, and returns it as text without running anything. When flprovisao is "1", it
        /// first writes the provisão reversal as opposite-side pairs: one pair per rateio row,
        /// otherwise one per vehicle row, otherwise a single pair against the category account. It
        /// then always writes the settlement entry, followed by exchange-difference and
        /// late-interest entries when they apply. The last column is idfatagrupada when
        /// idFatAgrupada &gt; 0, otherwise idPagamento with IdPagamento. dtPagamento must convert
        /// to a date under the current culture.
        /// </summary>
        public System.Text.StringBuilder reContabilizaContasAgrupada(int idFatAgrupada, System.Data.DataRow dtr, int idusuario, int IdPagamento, string dtPagamento, decimal vlcambio, string idreduzido, string idcontacontabil, string idcontrapartida)
        {
            string cmdSql = "";
            string dsComplemento = "";
            System.Text.StringBuilder lstArray = new System.Text.StringBuilder();

            cContaContabeis cta = new cContaContabeis();

            cParametros p = new cParametros();
            // An empty or missing parameter counts as "0". The parameter is read twice, once for
            // the test and once for the value.
            string provisionarcontasdespesasdavenda = !string.IsNullOrEmpty(p.getParametroPorChaveString(p,
                "provisionarcontasdespesasdavenda")) ? p.getParametroPorChaveString(p,
                "provisionarcontasdespesasdavenda") : "0";
            p.AllClean();

            decimal resto = 0;
            string dsoperacao = "";
            string idccustoaux = "0";
            string idreduzidoDiferenca = "0";
            string dsobservacao = "";
            string dscodcontabilDiferenca = "";
            string dtvencimento = "";
            string dtCompetenciaCompraSaida = null;

            string dtCompetenciaSaida = null;
            string dtMovimento = null;

            // With a sale, provisionarcontasdespesasdavenda at "1" and the row flagged as
            // provisão, dtCompetenciaSaida stays null. Every entry below then gets null
            // dtmovimento and dtcompetencia, and only dtvencimento and dtpagamento are filled.
            if (!string.IsNullOrEmpty(dtr["idvenda"].ToString()) && provisionarcontasdespesasdavenda.Equals("1") && dtr["flprovisao"].ToString().Equals("1"))
            {
                dtMovimento = Convert.ToDateTime(dtPagamento).ToString("yyyy-MM-dd");
                dtvencimento = string.IsNullOrEmpty(dtr["dtvencimento"].ToString()) ? "" : Convert.ToDateTime(dtr["dtvencimento"]).ToString("yyyy-MM-dd");
            }
            else
            {
                // Competência falls back to the due date when dtcompetencia is empty. If both
                // columns are DBNull, Convert.ToDateTime throws InvalidCastException.
                dtCompetenciaCompraSaida = string.IsNullOrEmpty(dtr["dtcompetencia"].ToString()) ? Convert.ToDateTime(dtr["dtvencimento"]).ToString("yyyy-MM-dd") : Convert.ToDateTime(dtr["dtcompetencia"]).ToString("yyyy-MM-dd");
                dtvencimento = string.IsNullOrEmpty(dtr["dtvencimento"].ToString()) ? "" : Convert.ToDateTime(dtr["dtvencimento"]).ToString("yyyy-MM-dd");

                dtMovimento = Convert.ToDateTime(dtPagamento).ToString("yyyy-MM-dd");
                // In the statements below, dtmovimento is written from dtCompetenciaSaida and
                // dtpagamento from dtMovimento, and both hold the payment date here. dtcompetencia
                // takes dtCompetenciaCompraSaida.
                dtCompetenciaSaida = Convert.ToDateTime(dtPagamento).ToString("yyyy-MM-dd");
            }

            if (dtr["flprovisao"].ToString().Equals("1"))
            {
                cRateio oRateio = new cRateio();
                oRateio.addWhere("idconta", dtr["idconta"]);
                DataTable dtu = new DataTable();
                dtu = oRateio.getTodosRegistros(true);

                cContasVeiculos oV = new cContasVeiculos();
                oV.addWhere("idconta", dtr["idconta"]);
                DataTable dtV = new DataTable();
                dtV = oV.getTodosRegistros(true);

                // Only one split kind is used. Rateio rows take priority, vehicle rows are used
                // only when there are none, and the single pair only when both tables are empty.
                // Both tables are read before the test.
                if (dtu.Rows.Count > 0)
                {
                    foreach (DataRow dtp in dtu.Rows)
                    {
                        // This is the share of the balance for this rateio row: saldo 1000 with
                        // vlPercentual 25 gives 250. A negative saldo gives a negative share,
                        // which resto turns positive.
                        decimal rateio = Convert.ToDecimal(dtr["saldo"]) * (Convert.ToDecimal(dtp["vlPercentual"]) / 100);
                        int flexibilidadediferenca = 0;
                        dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "C" : "D";
                        dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + " " + dtr["dsrazao"];
                        // resto is the absolute share, and the side comes from tpconta, not from
                        // the sign. flexibilidadediferenca is 0 here, so resto keeps the share and
                        // vloutrosrateios is written as 0.
                        resto = Convert.ToDecimal(dtr["saldo"]) < 0 ? rateio * -1 : rateio;
                        int fdiferenca = Convert.ToDecimal(dtr["saldo"]) < 0 ? flexibilidadediferenca * -1 : flexibilidadediferenca;
                        resto = resto + fdiferenca;
                        dsobservacao = dtr["dsobservacao"].ToString();
                        // These assignments overwrite the idreduzido and idcontacontabil
                        // arguments. The settlement entry further down reads whatever the last
                        // entry left in them.
                        idreduzido = dtr["idcontrapartida"].ToString();
                        idcontacontabil = dtr["dscontrapartida"].ToString();
                        idccustoaux = "0";
                        // First entry of the pair: the contrapartida account on the tpconta side
                        // ("C" when tpconta is "1"). Unit and company come from the rateio row,
                        // idexterno is 0 and idreduzidocpartida is idpartida.
                        cmdSql = "insert into lancamentos \r\n" +
                                          "(idvenda,vloutrosrateios,flrateio,idunidade,idempresa,dtmovimento,dtcompetencia,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                                          "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                                          "idservico,idtitulo,nrparcela,idconta, idreduzidocpartida, ";
                        if (idFatAgrupada > 0)
                        {
                            cmdSql += "idfatagrupada)";
                        }
                        else
                        {
                            cmdSql += "idPagamento)";
                        }
                        cmdSql += string.Format("values('{0}',{1},1,{2},{3}, ", dtr["idvenda"], fdiferenca.ToString().Replace(".", "").Replace(",", "."),
                                                                      dtp["idunidade"], dtp["idunidade"]
                                                                      );


                        if (dtCompetenciaSaida == null)
                        {
                            cmdSql += " null,null,";
                        }
                        else
                        {
                            cmdSql = cmdSql + "'" + dtCompetenciaSaida + "','" + dtCompetenciaCompraSaida + "'" + ",";
                        }
                        // The amounts go through ToString() in the current culture, and the
                        // Replace chain then removes dots and turns commas into dots. It relies on
                        // that culture writing decimals with a comma and no group separator:
                        // 1234,50 becomes 1234.50 for SQL. The ids in {9}, {10}, {11} and those
                        // after 'S' go in without quotes, so they must hold numeric text.
                        cmdSql += string.Format("'{0}','{1}','{2}','{3}',\r\n" +
                                              "{4},\r\n" +
                                              "{5},\r\n" +
                                              "'{6}','{7}','{8}',{9},{10},{11},\r\n" +
                                              "'S','{12}',{13},{14},{15}, {16},"
                                              , dtvencimento, dtMovimento, textoSql(dsComplemento), textoSql(dsobservacao), resto.ToString().Replace(".", "").Replace(",", "."), resto.ToString().Replace(".", "").Replace(",", "."), dsoperacao,
                                              dtr["idcentrocusto"].ToString(), idcontacontabil, idreduzido, idccustoaux, dtr["idmoeda"], dtr["idservico"].ToString(), dtr["idtitulo"], dtr["idparcela"],
                                              dtr["idconta"], dtr["idpartida"]
                         );
                        if (idFatAgrupada > 0)
                        {
                            cmdSql += string.Format("{0})", idFatAgrupada);
                        }
                        else
                        {
                            cmdSql += string.Format("{0})", IdPagamento);
                        }
                        // Each statement carries its own ";", so the batch text holds one complete
                        // statement after another.
                        lstArray.Append(cmdSql + ";");

                        // Second entry of the pair: the partida account on the opposite side, with
                        // its dscodcontabil looked up by idpartida. idexterno is idcreddev and
                        // idreduzidocpartida is idcontrapartida.
                        idreduzido = dtr["idpartida"].ToString();
                        dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "D" : "C";

                        // cta is shared by every iteration, so it is cleared before each lookup.
                        cta.AllClean();
                        cta.addWhere("idcontacontabil", idreduzido);
                        cta.Carregar();
                        idcontacontabil = cta.getValor("dscodcontabil").ToString();
                        idccustoaux = dtr["idcreddev"].ToString();
                        cmdSql = "insert into lancamentos \r\n" +
                                             "(idvenda,flrateio,idunidade,idempresa,dtmovimento,dtcompetencia,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                                             "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                                             "idservico,idtitulo,nrparcela,idconta, idreduzidocpartida, ";


                        if (idFatAgrupada > 0)
                        {
                            cmdSql += "idfatagrupada)";
                        }
                        else
                        {
                            cmdSql += "idPagamento)";
                        }
                        cmdSql += string.Format("values('{0}',1,{1},{2}, ", dtr["idvenda"], dtp["idunidade"], dtp["idunidade"]);
                        if (dtCompetenciaSaida == null)
                        {
                            cmdSql += " null,null,";
                        }
                        else
                        {
                            cmdSql = cmdSql + "'" + dtCompetenciaSaida + "','" + dtCompetenciaCompraSaida + "'" + ",";
                        }

                        cmdSql += string.Format("'{0}','{1}','{2}','{3}',\r\n" +
                                              "{4},\r\n" +
                                              "{5},\r\n" +
                                              "'{6}','{7}','{8}',{9},{10},{11},\r\n" +
                                              "'S','{12}',{13},{14},{15},{16},",
                                              dtvencimento, dtMovimento, textoSql(dsComplemento), textoSql(dsobservacao), resto.ToString().Replace(".", "").Replace(",", "."), resto.ToString().Replace(".", "").Replace(",", "."), dsoperacao,
                                              dtr["idcentrocusto"].ToString(), idcontacontabil, idreduzido, idccustoaux, dtr["idmoeda"], dtr["idservico"].ToString(), dtr["idtitulo"], dtr["idparcela"],
                                              dtr["idconta"], dtr["idcontrapartida"]
                                              );
                        if (idFatAgrupada > 0)
                        {
                            cmdSql += string.Format("{0})", idFatAgrupada);
                        }
                        else
                        {
                            cmdSql += string.Format("{0})", IdPagamento);
                        }
                        lstArray.Append(cmdSql + ";");
                    }
                }
                else if (dtV.Rows.Count > 0)
                {
                    foreach (DataRow dtuVeiculos in dtV.Rows)
                    {
                        decimal dblValorCotaVeiculo = 0;
                        // A zero vlfaturamo leaves the ratio at 0 instead of dividing by zero, so
                        // every vehicle entry then gets amount 0.
                        if (Convert.ToDecimal(dtr["vlfaturamo"]) != 0)
                            dblValorCotaVeiculo = (Convert.ToDecimal(dtr["saldomo"]) / Convert.ToDecimal(dtr["vlfaturamo"]));

                        // The vehicle value is scaled by the open fraction of the invoice. For
                        // example, saldomo 500 of vlfaturamo 1000 gives 0.5, and a vehicle valor
                        // of 300 gives 150.
                        decimal rateio = Convert.ToDecimal(dtuVeiculos["valor"]) * dblValorCotaVeiculo;
                        dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "C" : "D";
                        dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + " " + dtr["dsrazao"];
                        resto = Convert.ToDecimal(dtr["saldo"]) < 0 ? rateio * -1 : rateio;
                        dsobservacao = dtr["dsobservacao"].ToString();
                        idreduzido = dtr["idcontrapartida"].ToString();
                        idcontacontabil = dtr["dscontrapartida"].ToString();
                        // In the vehicle split, the first entry carries idVeiculoPessoa in
                        // idexterno. Unit and company come from dtr idempresa rather than from the
                        // split row, and no flrateio or vloutrosrateios columns are written.
                        idccustoaux = dtuVeiculos["idVeiculoPessoa"].ToString();

                        cmdSql = "insert into lancamentos \r\n" +
                                          "(idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dtvencimento, dtpagamento, dscomplemento,dscomplementoII,\r\n" +
                                          "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                                          "idservico,idtitulo,nrparcela,idconta, idreduzidocpartida, ";
                        if (idFatAgrupada > 0)
                        {
                            cmdSql += "idfatagrupada)";
                        }
                        else
                        {
                            cmdSql += "idPagamento)";
                        }
                        cmdSql += string.Format("values('{0}',{1},{2},", dtr["idvenda"], dtr["idempresa"], dtr["idempresa"]);

                        if (dtCompetenciaSaida == null)
                        {
                            cmdSql += " null,null,";
                        }
                        else
                        {
                            cmdSql = cmdSql + "'" + dtCompetenciaSaida + "','" + dtCompetenciaCompraSaida + "'" + ",";
                        }

                        cmdSql += string.Format("'{0}','{1}','{2}','{3}',\r\n" +
                                              "{4},\r\n" +
                                              "{5},\r\n" +
                                              "'{6}','{7}','{8}',{9},{10},{11},\r\n" +
                                              "'S','{12}',{13},{14},{15}, {16},"
                                              , dtvencimento, dtMovimento, textoSql(dsComplemento), textoSql(dsobservacao), resto.ToString().Replace(".", "").Replace(",", "."), resto.ToString().Replace(".", "").Replace(",", "."), dsoperacao,
                                              dtr["idcentrocusto"].ToString(), idcontacontabil, idreduzido, idccustoaux, dtr["idmoeda"], dtr["idservico"].ToString(), dtr["idtitulo"], dtr["idparcela"],
                                              dtr["idconta"], dtr["idpartida"]
                         );
                        if (idFatAgrupada > 0)
                        {
                            cmdSql += string.Format("{0})", idFatAgrupada);
                        }
                        else
                        {
                            cmdSql += string.Format("{0})", IdPagamento);
                        }
                        lstArray.Append(cmdSql + ";");

                        // Opposite-side entry for the vehicle, using the same partida lookup as
                        // the rateio loop.
                        idreduzido = dtr["idpartida"].ToString();
                        dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "D" : "C";

                        cta.AllClean();
                        cta.addWhere("idcontacontabil", idreduzido);
                        cta.Carregar();
                        idcontacontabil = cta.getValor("dscodcontabil").ToString();

                        idccustoaux = dtr["idcreddev"].ToString();
                        cmdSql = "insert into lancamentos \r\n" +
                                             "(idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                                             "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                                             "idservico,idtitulo,nrparcela,idconta, idreduzidocpartida, ";


                        if (idFatAgrupada > 0)
                        {
                            cmdSql += "idfatagrupada)";
                        }
                        else
                        {
                            cmdSql += "idPagamento)";
                        }
                        cmdSql += string.Format("values('{0}',{1},{2}, ", dtr["idvenda"], dtr["idempresa"], dtr["idempresa"]);
                        if (dtCompetenciaSaida == null)
                        {
                            cmdSql += " null,null,";
                        }
                        else
                        {
                            cmdSql = cmdSql + "'" + dtCompetenciaSaida + "','" + dtCompetenciaCompraSaida + "'" + ",";
                        }

                        cmdSql += string.Format("'{0}','{1}','{2}','{3}',\r\n" +
                                              "{4},\r\n" +
                                              "{5},\r\n" +
                                              "'{6}','{7}','{8}',{9},{10},{11},\r\n" +
                                              "'S','{12}',{13},{14},{15},{16},"
                                              , dtvencimento, dtMovimento, textoSql(dsComplemento), textoSql(dsobservacao), resto.ToString().Replace(".", "").Replace(",", "."), resto.ToString().Replace(".", "").Replace(",", "."), dsoperacao,
                                              dtr["idcentrocusto"].ToString(), idcontacontabil, idreduzido, idccustoaux, dtr["idmoeda"], dtr["idservico"].ToString(), dtr["idtitulo"], dtr["idparcela"],
                                              dtr["idconta"], dtr["idcontrapartida"]
                                              );
                        if (idFatAgrupada > 0)
                        {
                            cmdSql += string.Format("{0})", idFatAgrupada);
                        }
                        else
                        {
                            cmdSql += string.Format("{0})", IdPagamento);
                        }
                        lstArray.Append(cmdSql + ";");
                    }

                }
                else
                {
                    // With no split rows, a single pair is written over the whole balance: first
                    // the contrapartida account, then the category account.
                    cContaContabeis cIc = new cContaContabeis();
                    cIc.AllClean();
                    cIc.addWhere("idcontacontabil", dtr["idcontrapartida"].ToString());
                    cIc.Carregar();
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + " " + dtr["dsrazao"];
                    idcontacontabil = cIc.getValor("dscodcontabil").ToString();
                    idreduzido = dtr["idcontrapartida"].ToString();
                    // idexterno carries idcreddev only when the contrapartida account has
                    // flexterno other than "0".
                    idccustoaux = cIc.getValor("flexterno").ToString().Equals("0") ? "0" : dtr["idcreddev"].ToString();

                    // This is the absolute balance, so saldo -350 gives 350; the side comes from
                    // tpconta.
                    resto = Convert.ToDecimal(dtr["saldo"]) < 0 ? Convert.ToDecimal(dtr["saldo"]) * -1 : Convert.ToDecimal(dtr["saldo"]);
                    dsobservacao = dtr["dsobservacao"].ToString();
                    dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "C" : "D";

                    cmdSql = "insert into lancamentos \r\n" +
                         "(idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                         "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                         "idservico,idtitulo,nrparcela,idconta, ";

                    if (idFatAgrupada > 0)
                    {
                        cmdSql += "idfatagrupada)";
                    }
                    else
                    {
                        cmdSql += "idPagamento)";
                    }
                    cmdSql += string.Format("values('{0}',{1},{2}, ", dtr["idvenda"], dtr["idempresa"].ToString(), dtr["idempresa"].ToString());
                    if (dtCompetenciaSaida == null)
                    {
                        cmdSql += " null,null,";
                    }
                    else
                    {
                        cmdSql = cmdSql + "'" + dtCompetenciaSaida + "','" + dtCompetenciaCompraSaida + "'" + ",";
                    }
                    cmdSql += string.Format("'{0}','{1}','{2}','{3}',\r\n" +
                                          "{4},\r\n" +
                                          "{5},\r\n" +
                                          "'{6}','{7}','{8}',{9},{10},{11},\r\n" +
                                          "'S','{12}',{13},{14},{15},",
                                          dtvencimento, dtMovimento, textoSql(dsComplemento), textoSql(dsobservacao), resto.ToString().Replace(".", "").Replace(",", "."), resto.ToString().Replace(".", "").Replace(",", "."), dsoperacao,
                                          dtr["idcentrocusto"].ToString(), idcontacontabil, idreduzido, idccustoaux, dtr["idmoeda"], dtr["idservico"].ToString(), dtr["idtitulo"], dtr["idparcela"],
                                          dtr["idconta"]
                                          );
                    if (idFatAgrupada > 0)
                    {
                        cmdSql += string.Format("{0})", idFatAgrupada);
                    }
                    else
                    {
                        cmdSql += string.Format("{0})", IdPagamento);
                    }
                    lstArray.Append(cmdSql + ";");

                    // The opposite side comes from the category: idcategoria selects the
                    // categoria, whose idcontacontabil then gives the dscodcontabil to load.
                    cTipoCategoria cate = new cTipoCategoria();
                    cate.AllClean();
                    cate.addWhere("idtpcategoria", dtr["idcategoria"].ToString());
                    cate.Carregar();

                    cContaContabeis cIc2 = new cContaContabeis();
                    cIc2.WhereClean();
                    cIc2.valoresClean();
                    cIc2.camposClean();
                    cIc2.addWhere("idcontacontabil", cate.getValor("idcontacontabil").ToString());
                    cIc2.Carregar();
                    idcontacontabil = cIc2.getValor("dscodcontabil").ToString();
                    idreduzido = cate.getValor("idcontacontabil").ToString();

                    // This check runs after the first INSERT of the pair was appended. The
                    // exception leaves the method, so the partial batch is never returned.
                    if (string.IsNullOrEmpty(idreduzido))
                    {
                        throw new Exception("Reduzido ou categoria está null");
                    }

                    idccustoaux = dtr["idcreddev"].ToString();
                    idcontacontabil = cIc2.getValor("dscodcontabil").ToString();
                    // Unlike the contrapartida entry, this description leaves out dsrazao.
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"];
                    resto = Convert.ToDecimal(dtr["saldo"]) < 0 ? Convert.ToDecimal(dtr["saldo"]) * -1 : Convert.ToDecimal(dtr["saldo"]);
                    dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "D" : "C";

                    cmdSql = "insert into lancamentos \r\n" +
                         "(idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                         "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                         "idservico,idtitulo,nrparcela,idconta, ";
                    if (idFatAgrupada > 0)
                    {
                        cmdSql += "idfatagrupada)";
                    }
                    else
                    {
                        cmdSql += "idPagamento)";
                    }
                    cmdSql += string.Format("values('{0}',{1},{2}, ", dtr["idvenda"], dtr["idempresa"].ToString(), dtr["idempresa"].ToString());
                    if (dtCompetenciaSaida == null)
                    {
                        cmdSql += " null,null,";
                    }
                    else
                    {
                        cmdSql = cmdSql + "'" + dtCompetenciaSaida + "','" + dtCompetenciaCompraSaida + "'" + ",";
                    }

                    cmdSql += string.Format("'{0}','{1}','{2}','{3}',\r\n" +
                                          "{4},\r\n" +
                                          "{5},\r\n" +
                                          "'{6}','{7}','{8}',{9},{10},{11},\r\n" +
                                          "'S','{12}',{13},{14},{15},",
                                          dtvencimento, dtMovimento, textoSql(dsComplemento), textoSql(dsobservacao), resto.ToString().Replace(".", "").Replace(",", "."), resto.ToString().Replace(".", "").Replace(",", "."), dsoperacao,
                                          dtr["idcentrocusto"].ToString(), idcontacontabil, idreduzido, idccustoaux, dtr["idmoeda"], dtr["idservico"].ToString(), dtr["idtitulo"], dtr["idparcela"],
                                          dtr["idconta"]
                                          );
                    if (idFatAgrupada > 0)
                    {
                        cmdSql += string.Format("{0})", idFatAgrupada);
                    }
                    else
                    {
                        cmdSql += string.Format("{0})", IdPagamento);
                    }
                    lstArray.Append(cmdSql + ";");
                }
            }

            // This is the settlement entry, and it is written whether or not a provisão was
            // reversed above. Without a provisão, idcontacontabil and idreduzido are still the
            // caller's arguments. After a provisão branch they hold what its last entry set: the
            // partida account after a rateio or vehicle split, and the category account after the
            // single pair.
            idccustoaux = dtr["idcreddev"].ToString();
            dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"];
            dsobservacao = null;
            if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
            {
                // dscomplementoII is cut to 60 characters here and in the exchange and interest
                // entries.
                dsobservacao = dtr["dsobservacao"].ToString().Length > 60 ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString();
            }

            resto = Convert.ToDecimal(dtr["saldo"]) < 0 ? Convert.ToDecimal(dtr["saldo"]) * -1 : Convert.ToDecimal(dtr["saldo"]);
            // The settlement entry takes the same side as the first entry of each provisão pair.
            dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "C" : "D";

            cmdSql = "insert into lancamentos \r\n" +
                 "(idreduzidocpartida,idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                 "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                 "idservico,idtitulo,nrparcela,idconta, ";
            if (idFatAgrupada > 0)
            {
                cmdSql += "idfatagrupada)";
            }
            else
            {
                cmdSql += "idPagamento)";
            }

            // Every value in this statement is quoted except idreduzido. That value goes through
            // numeroSql and must be integer text: " 42" becomes 42, while empty or non-numeric
            // text throws FormatException before anything is appended. The idcontrapartida
            // argument fills idreduzidocpartida.
            cmdSql = cmdSql + "values('" + textoSql(idcontrapartida) + "','" + textoSql(dtr["idvenda"]) + "','"
                            + textoSql(dtr["idempresa"]) + "','" + textoSql(dtr["idempresa"]) + "', ";

            if (dtCompetenciaSaida == null)
            {
                cmdSql += " null,null,";
            }
            else
            {
                cmdSql = cmdSql + "'" + dtCompetenciaSaida + "','" + dtCompetenciaCompraSaida + "'" + ",";
            }

            cmdSql += string.Format("'{0}','{1}','{2}','{3}',\r\n" +
                  "'{4}',\r\n" +
                  "'{5}',\r\n" +
                  "'{6}','{7}','{8}',{9},'{10}','{11}',\r\n" +
                  "'S','{12}','{13}','{14}','{15}',",
                  dtvencimento, dtMovimento, textoSql(dsComplemento), textoSql(dsobservacao), resto.ToString().Replace(".", "").Replace(",", "."), resto.ToString().Replace(".", "").Replace(",", "."), dsoperacao,
                  textoSql(dtr["idcentrocusto"]), textoSql(idcontacontabil), numeroSql(idreduzido), textoSql(idccustoaux), textoSql(dtr["idmoeda"]), textoSql(dtr["idservico"]), textoSql(dtr["idtitulo"]), textoSql(dtr["idparcela"]),
                  textoSql(dtr["idconta"])
                  );

            if (idFatAgrupada > 0)
            {
                cmdSql += string.Format("{0})", idFatAgrupada);
            }
            else
            {
                cmdSql += string.Format("{0})", IdPagamento);
            }
            lstArray.Append(cmdSql + ";");

            // This is the exchange difference in local currency: the balance minus the foreign
            // balance at vlcambio. For example, saldo 5200, saldomo 1000 and vlcambio 5.10 give
            // 5200 - 5100 = 100. With vlcambio 0 the whole saldo counts as difference.
            decimal valorRestanteConta = Convert.ToDecimal(dtr["saldo"]) - Convert.ToDecimal(dtr["saldomo"]) * vlcambio;
            // The value is unboxed with a direct cast, so vltaxacobranca must be a decimal column,
            // otherwise InvalidCastException. DBNull counts as 0.
            decimal valorJuroMora = dtr["vltaxacobranca"] == DBNull.Value ? 0 : (decimal)dtr["vltaxacobranca"];
            // The block is entered for an exchange difference on a currency other than "1", or for
            // positive interest. Negative interest is written only when an exchange difference
            // exists as well.
            if ((valorRestanteConta != 0 && dtr["idmoeda"].ToString() != "1") || valorJuroMora > 0)
            {
                bool temDiferencaCambio = valorRestanteConta != 0 && dtr["idmoeda"].ToString() != "1";
                idreduzidoDiferenca = dtr["nDifeCambio"].ToString();
                // With interest and no exchange difference, the single entry goes to the njurosrec
                // account instead of nDifeCambio.
                if (valorJuroMora != 0 && !temDiferencaCambio)
                    idreduzidoDiferenca = dtr["njurosrec"].ToString();

                cContaContabeis cIc = new cContaContabeis();
                cIc.addWhere("idcontacontabil", idreduzidoDiferenca);
                cIc.Carregar();

                idccustoaux = "0";
                // Only an account with flexterno "1" carries idcreddev as idexterno; any other
                // value writes 0.
                if (cIc.getValor("flexterno").ToString().Equals("1"))
                {
                    idccustoaux = dtr["idcreddev"].ToString();
                }

                dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + ",DIFERENCA CAMBIO";
                dscodcontabilDiferenca = cIc.getValor("dscodcontabil").ToString();
                dsobservacao = null;

                if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                {
                    dsobservacao = dtr["dsobservacao"].ToString().Length > 60 ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString();
                }
                // A positive difference takes the same side as the settlement entry and a negative
                // one the opposite side. When it is zero, positive interest must be present, and
                // that overwrites amount and side below.
                if (valorRestanteConta > 0)
                {
                    resto = valorRestanteConta;
                    dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "C" : "D";
                }
                else if (valorRestanteConta < 0)
                {
                    resto = valorRestanteConta * -1;
                    dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "D" : "C";
                }

                // When there is both an exchange difference and interest, the exchange entry is
                // written first with the values set above. The account, its code and idexterno
                // then switch to njurosrec before the interest entry.
                if (valorJuroMora != 0 && temDiferencaCambio)
                {
                    // gravarLancamento reads the enclosing locals when it is called, not when it
                    // is declared. This call must therefore come before the lines below reassign
                    // idreduzidoDiferenca, idccustoaux and dscodcontabilDiferenca for the interest
                    // entry.
                    gravarLancamento();

                    idreduzidoDiferenca = dtr["njurosrec"].ToString();
                    cIc.AllClean();
                    cIc.addWhere("idcontacontabil", idreduzidoDiferenca);
                    cIc.Carregar();
                    idccustoaux = cIc.getValor("flexterno").ToString().Equals("1") ? dtr["idcreddev"].ToString() : "0";
                    dscodcontabilDiferenca = cIc.getValor("dscodcontabil").ToString();
                }

                // Interest overrides the description, amount and side. When valorJuroMora is 0,
                // the exchange values set above are what the final write uses.
                if (valorJuroMora > 0)
                {
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + ",JUROS DE MORA";
                    resto = valorJuroMora;
                    dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "C" : "D";
                }
                else if (valorJuroMora < 0)
                {
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + ",JUROS DE MORA";
                    resto = valorJuroMora * -1;
                    dsoperacao = dtr["tpconta"].ToString().Equals("1") ? "D" : "C";
                }

                // With no interest this writes the exchange entry; otherwise it writes the
                // interest entry, as the second of two when an exchange difference exists.
                gravarLancamento();

                // Writes the entry that the variables above describe (account, amount, side, text).
                void gravarLancamento()
                {
                    // All four date columns take the payment date, whatever the competência.
                    // idreduzidocpartida goes through numeroSql and idreduzido is
                    // idreduzidoDiferenca unquoted, so both must be integer text. idpartida fills
                    // idreduzidocpartidaAuxiliar.
                    cmdSql = "insert into lancamentos \r\n" +
                         "(idreduzidocpartida,idreduzidocpartidaAuxiliar,idvenda,idunidade,idempresa,dtmovimento,dtcompetencia,dtvencimento,dtpagamento,dscomplemento,dscomplementoII,\r\n" +
                         "vlvalor,vlvalormo,dsoperacao,idcentrocusto,idcontacontabil, idreduzido,idexterno,idmoeda,dssistemagerou,\r\n" +
                         "idservico,idtitulo,nrparcela,idconta, ";
                    if (idFatAgrupada > 0)
                    {
                        cmdSql += "idfatagrupada)";
                    }
                    else
                    {
                        cmdSql += "idPagamento)";
                    }
                    cmdSql += string.Format("values({0},{1},'{2}','{3}','{4}',\r\n" +
                                          "'{5}','{6}','{7}','{8}','{9}','{10}',\r\n" +
                                          "{11},\r\n" +
                                          "{12},\r\n" +
                                          "'{13}','{14}','{15}',{16},{17},{18},\r\n" +
                                          "'S','{19}',{20},{21},{22},",
                                          numeroSql(idcontrapartida), dtr["idpartida"].ToString(), textoSql(dtr["idvenda"]), textoSql(dtr["idempresa"]), textoSql(dtr["idempresa"]), dtMovimento, dtMovimento, dtMovimento, dtMovimento,
                                          textoSql(dsComplemento), textoSql(dsobservacao), resto.ToString().Replace(".", "").Replace(",", "."), resto.ToString().Replace(".", "").Replace(",", "."), dsoperacao, textoSql(dtr["idcentrocusto"]), textoSql(dscodcontabilDiferenca), idreduzidoDiferenca,
                                          idccustoaux, dtr["idmoeda"], dtr["idservico"].ToString(), dtr["idtitulo"], dtr["idparcela"], dtr["idconta"]
                                          );
                    if (idFatAgrupada > 0)
                    {
                        cmdSql += string.Format("{0})", idFatAgrupada);
                    }
                    else
                    {
                        cmdSql += string.Format("{0})", IdPagamento);
                    }
                    lstArray.Append(cmdSql + ";");
                }
            }
            return lstArray;
        }

        /// <summary>
        /// Both kinds of reembolso are linked only for a positive id and a number that
        /// cFaturaCliente accepts; otherwise nothing is touched. Both updates use the caller's
        /// transaction.
        /// </summary>
        public void AtualizaReembolsosComFatAgrupadaContas(SqlTransaction transaction, int IdFatAgrupadaContas,
                                                           int nrfatura)
        {
            if (IdFatAgrupadaContas > 0 &&
                new cFaturaCliente(transaction).isFaturaCliente(nrfatura))
            {
                cReembolsosEmissivo reemb = new cReembolsosEmissivo(transaction);
                cReembolsosOutros reOut = new cReembolsosOutros(transaction);
                reemb.AtualizaReembolsoComFatAgrupadaContas(reemb, IdFatAgrupadaContas, nrfatura);
                reOut.AtualizaReembolsoComFatAgrupadaContas(reOut, IdFatAgrupadaContas, nrfatura);
            }
        }
        /// <summary>
        /// Returns 0 unless nrfatura is a client invoice. Otherwise it returns the sum of the
        /// emissivo and other reembolso totals for the date range, cliente and nrfatura.
        /// </summary>
        public decimal getTotalReembolsos(SqlTransaction transaction, string dtInicial, string dtFinal, string cliente,
                                                          int emissor, int filial, int situacao, int porPrestador, int nrfatura)
        {
            decimal retorno = 0;
            cFaturaCliente faturaCliente = new cFaturaCliente(transaction);
            if (faturaCliente.isFaturaCliente(nrfatura))
            {
                cReembolsosEmissivo reemb = new cReembolsosEmissivo(transaction);
                cReembolsosOutros reOut = new cReembolsosOutros(transaction);
                decimal reembEmissivo = reemb.getTotal_SP_ReembEmissivo(dtInicial, dtFinal, cliente, 0, 0, 0, 0, nrfatura);
                decimal reembOut = reOut.getTotal_SP_ReembOutros(dtInicial, dtFinal, cliente, 0, 0, 0, 0, nrfatura);

                retorno = reembEmissivo + reembOut;
            }

            return retorno;
        }
        /// <summary>
        /// Both kinds of reembolso are unlinked without the invoice check used by the update above.
        /// </summary>
        public void RemoveReembolsos(SqlTransaction transaction, int idFatAgrupadaContas)
        {
            cReembolsosEmissivo reemb = new cReembolsosEmissivo(transaction);
            cReembolsosOutros reOut = new cReembolsosOutros(transaction);
            reemb.RemoveFaturaAgrupadaContas(reemb, idFatAgrupadaContas);
            reOut.RemoveFaturaAgrupadaContas(reOut, idFatAgrupadaContas);
        }
        /// <summary>
        /// Inserts entries directly through olancamentos instead of building statement text. It
        /// writes the provisão reversal per rateio row or as a single pair, then the settlement
        /// entry, then an exchange-difference entry. dtmovimento and dtCompetencia both take the
        /// payment date, which comes from dtPagamento or, when that is empty, from dtr
        /// DataPagamento.
        /// </summary>
        public void reContabiliza_bkp21112021(cLancamentos olancamentos, int idFatAgrupada, System.Data.DataRow dtr, int idusuario, int IdPagamento, string dtPagamento = "", decimal vlcambio = 0)
        {
            string dsComplemento = "";
            string dtMovimento = string.IsNullOrEmpty(dtPagamento) ? Convert.ToDateTime(dtr["DataPagamento"]).ToString("yyyy-MM-dd") : Convert.ToDateTime(dtPagamento).ToString("yyyy-MM-dd");

            cContaContabeis cIc;
            cTipoCategoria cIcT;

            decimal rateio;

            if (dtr["flprovisao"].ToString().Equals("1"))
            {
                cRateio oRateio = new cRateio();
                oRateio.addWhere("idconta", dtr["idconta"]);
                DataTable dtu = new DataTable();
                dtu = oRateio.getTodosRegistros(true);

                if (dtu.Rows.Count > 0)
                {
                    foreach (DataRow dtp in dtu.Rows)
                    {
                        rateio = Convert.ToDecimal(dtr["saldo"]) * (Convert.ToDecimal(dtp["vlPercentual"]) / 100);

                        dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + " " + dtr["dsrazao"];
                        // dscomplemento is capped at 60 characters, the same limit used for
                        // dscomplementoII.
                        dsComplemento = dsComplemento.Length > 60 ? dsComplemento.Substring(0, 60) : dsComplemento;

                        olancamentos.AllClean();
                        olancamentos.addCampo("idunidade", dtp["idunidade"]);
                        olancamentos.addCampo("idempresa", dtp["idunidade"]);
                        olancamentos.addCampo("dtmovimento", dtMovimento);
                        olancamentos.addCampo("dtCompetencia", dtMovimento);
                        olancamentos.addCampo("dscomplemento", dsComplemento.Length > 60 ? dsComplemento.Substring(0, 60) : dsComplemento);

                        if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                        {
                            olancamentos.addCampo("dscomplementoII", dtr["dsobservacao"].ToString().Length > 60 ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString());
                        }
                        // vlvalor is the absolute share. The Replace chain expects comma decimals,
                        // as in reContabilizaContasAgrupada.
                        if (Convert.ToDecimal(dtr["saldo"]) < 0)
                        {
                            olancamentos.addCampo("vlvalor", (rateio * -1).ToString().Replace(".", "").Replace(",", "."));
                        }
                        else
                        {
                            olancamentos.addCampo("vlvalor", rateio.ToString().Replace(".", "").Replace(",", "."));
                        }
                        olancamentos.addCampo("dsoperacao", dtr["tpconta"].ToString().Equals("1") ? "C" : "D");
                        olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"]);
                        olancamentos.addCampo("idcontacontabil", dtr["dscontrapartida"]);
                        olancamentos.addCampo("idreduzido", dtr["idcontrapartida"]);
                        olancamentos.addCampo("idexterno", 0);
                        olancamentos.addCampo("idmoeda", dtr["idmoeda"]);
                        olancamentos.addCampo("dssistemagerou", "S");
                        olancamentos.addCampo("idservico", dtr["idservico"]);
                        olancamentos.addCampo("vlvalormo", rateio.ToString().Replace(".", "").Replace(",", "."));
                        olancamentos.addCampo("idtitulo", dtr["idtitulo"]);
                        olancamentos.addCampo("nrparcela", dtr["idparcela"]);
                        olancamentos.addCampo("idconta", dtr["idconta"]);
                        olancamentos.addCampo("idfatagrupada", idFatAgrupada);
                        olancamentos.Insert(idusuario);

                        olancamentos.WhereClean();
                        olancamentos.valoresClean();
                        olancamentos.camposClean();
                        olancamentos.addCampo("idunidade", dtp["idunidade"]);
                        olancamentos.addCampo("idempresa", dtp["idunidade"]);
                        olancamentos.addCampo("dtmovimento", dtMovimento);
                        olancamentos.addCampo("dtCompetencia", dtMovimento);
                        dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"];
                        olancamentos.addCampo("dscomplemento", dsComplemento.Length > 60 ? dsComplemento.Substring(0, 60) : dsComplemento);
                        if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                        {
                            olancamentos.addCampo("dscomplementoII", dtr["dsobservacao"].ToString().Length > 60 ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString());
                        }
                        if (Convert.ToDecimal(dtr["saldo"]) < 0)
                        {
                            olancamentos.addCampo("vlvalor", (rateio * -1).ToString().Replace(".", "").Replace(",", "."));
                        }
                        else
                        {
                            olancamentos.addCampo("vlvalor", rateio.ToString().Replace(".", "").Replace(",", "."));
                        }
                        olancamentos.addCampo("dsoperacao", dtr["tpconta"].ToString().Equals("1") ? "D" : "C");
                        olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"]);
                        // The opposite side goes to the categoria's idcontacontabil and the
                        // dscodcontabil of that account.
                        cIcT = new cTipoCategoria();
                        cIcT.AllClean();
                        cIcT.valoresClean();
                        cIcT.camposClean();
                        cIcT.addWhere("idtpcategoria", dtr["idcategoria"].ToString());
                        cIcT.Carregar();
                        olancamentos.addCampo("idreduzido", cIcT.getValor("idcontacontabil").ToString());
                        cIc = new cContaContabeis();
                        cIc.AllClean();
                        cIc.addWhere("idcontacontabil", cIcT.getValor("idcontacontabil").ToString());
                        cIc.Carregar();
                        olancamentos.addCampo("idcontacontabil", cIc.getValor("dscodcontabil").ToString());
                        olancamentos.addCampo("idreduzido", cIcT.getValor("idcontacontabil").ToString());
                        olancamentos.addCampo("idexterno", dtr["idcreddev"]);
                        olancamentos.addCampo("idmoeda", dtr["idmoeda"]);
                        olancamentos.addCampo("dssistemagerou", "S");
                        olancamentos.addCampo("idservico", dtr["idservico"]);
                        olancamentos.addCampo("vlvalormo", Convert.ToDecimal(dtr["saldo"]) < 0 ? (rateio * -1).ToString().Replace(".", "").Replace(",", ".") : rateio.ToString().Replace(".", "").Replace(",", "."));
                        olancamentos.addCampo("idtitulo", dtr["idtitulo"]);
                        olancamentos.addCampo("nrparcela", dtr["idparcela"]);
                        olancamentos.addCampo("idconta", dtr["idconta"]);
                        olancamentos.addCampo("idfatagrupada", idFatAgrupada);
                        olancamentos.Insert(idusuario);
                    }

                }
                else
                {
                    cContaContabeis cIcContrapartida = new cContaContabeis();
                    cIcContrapartida.AllClean();
                    cIcContrapartida.addWhere("idcontacontabil", dtr["idcontrapartida"].ToString());
                    cIcContrapartida.Carregar();

                    olancamentos.AllClean();
                    olancamentos.addCampo("idunidade", dtr["idempresa"]);
                    olancamentos.addCampo("idempresa", dtr["idempresa"]);
                    olancamentos.addCampo("idcontacontabil", cIcContrapartida.getValor("dscodcontabil").ToString());
                    olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"]);
                    olancamentos.addCampo("idreduzido", dtr["idcontrapartida"]);
                    olancamentos.addCampo("idexterno", cIcContrapartida.getValor("flexterno").ToString().Equals("0") ? 0 : dtr["idcreddev"]);
                    olancamentos.addCampo("idmoeda", dtr["idmoeda"]);
                    olancamentos.addCampo("dtmovimento", dtMovimento);
                    olancamentos.addCampo("dtCompetencia", dtMovimento);

                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + " " + dtr["dsrazao"];
                    olancamentos.addCampo("dscomplemento", dsComplemento.Length > 60 ? dsComplemento.Substring(0, 60) : dsComplemento);

                    if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                    {
                        olancamentos.addCampo("dscomplementoII", dtr["dsobservacao"].ToString().Length > 60 ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString());
                    }
                    if (Convert.ToDecimal(dtr["saldo"]) < 0)
                    {
                        olancamentos.addCampo("vlvalor", (Convert.ToDecimal(dtr["saldo"]) * -1).ToString().Replace(".", "").Replace(",", "."));
                    }
                    else
                    {
                        olancamentos.addCampo("vlvalor", Convert.ToDecimal(dtr["saldo"]).ToString().Replace(".", "").Replace(",", "."));
                    }

                    olancamentos.addCampo("dsoperacao", dtr["tpconta"].ToString().Equals("1") ? "C" : "D");
                    olancamentos.addCampo("dssistemagerou", "S");
                    olancamentos.addCampo("idservico", dtr["idservico"]);
                    olancamentos.addCampo("vlvalormo", dtr["saldo"].ToString().Replace(".", "").Replace(",", "."));
                    olancamentos.addCampo("idtitulo", dtr["idtitulo"]);
                    olancamentos.addCampo("nrparcela", dtr["idparcela"]);
                    olancamentos.addCampo("idconta", dtr["idconta"]);
                    olancamentos.addCampo("idfatagrupada", idFatAgrupada);
                    olancamentos.Insert(idusuario);

                    olancamentos.WhereClean();
                    olancamentos.valoresClean();
                    olancamentos.camposClean();
                    cTipoCategoria cIcTCategoria = new cTipoCategoria();
                    cIcTCategoria.AllClean();
                    cIcTCategoria.addWhere("idtpcategoria", dtr["idcategoria"].ToString());
                    cIcTCategoria.Carregar();
                    olancamentos.addCampo("idreduzido", cIcTCategoria.getValor("idcontacontabil").ToString());

                    cContaContabeis cIc2 = new cContaContabeis();
                    cIc2.WhereClean();
                    cIc2.valoresClean();
                    cIc2.camposClean();
                    cIc2.addWhere("idcontacontabil", cIcTCategoria.getValor("idcontacontabil").ToString());
                    cIc2.Carregar();
                    olancamentos.addCampo("idcontacontabil", cIc2.getValor("dscodcontabil").ToString());
                    olancamentos.addCampo("idreduzido", cIcTCategoria.getValor("idcontacontabil").ToString());
                    olancamentos.addCampo("idexterno", dtr["idcreddev"]);
                    olancamentos.addCampo("idmoeda", dtr["idmoeda"]);
                    olancamentos.addCampo("idunidade", dtr["idempresa"]);
                    olancamentos.addCampo("idempresa", dtr["idempresa"]);
                    olancamentos.addCampo("idcontacontabil", cIc2.getValor("dscodcontabil").ToString());

                    olancamentos.addCampo("dtmovimento", dtMovimento);
                    olancamentos.addCampo("dtCompetencia", dtMovimento);
                    dsComplemento = "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"];
                    olancamentos.addCampo("dscomplemento", dsComplemento.Length > 60 ? dsComplemento.Substring(0, 60) : dsComplemento);

                    if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                    {
                        olancamentos.addCampo("dscomplementoII", dtr["dsobservacao"].ToString().Length > 60 ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString());
                    }
                    if (Convert.ToDecimal(dtr["saldo"]) < 0)
                    {
                        olancamentos.addCampo("vlvalor", (Convert.ToDecimal(dtr["saldo"]) * -1).ToString().Replace(".", "").Replace(",", "."));
                    }
                    else
                    {
                        olancamentos.addCampo("vlvalor", Convert.ToDecimal(dtr["saldo"]).ToString().Replace(".", "").Replace(",", "."));
                    }

                    olancamentos.addCampo("dsoperacao", dtr["tpconta"].ToString().Equals("1") ? "D" : "C");
                    olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"]);
                    olancamentos.addCampo("dssistemagerou", "S");
                    olancamentos.addCampo("idservico", dtr["idservico"]);
                    olancamentos.addCampo("vlvalormo", Convert.ToDecimal(dtr["saldo"]) < 0 ? (Convert.ToDecimal(dtr["saldo"]) * -1).ToString().Replace(".", "").Replace(",", ".") : Convert.ToDecimal(dtr["saldo"]).ToString().Replace(".", "").Replace(",", "."));
                    olancamentos.addCampo("idtitulo", dtr["idtitulo"]);
                    olancamentos.addCampo("nrparcela", dtr["idparcela"]);
                    olancamentos.addCampo("idconta", dtr["idconta"]);
                    olancamentos.addCampo("idfatagrupada", idFatAgrupada);
                    olancamentos.Insert(idusuario);
                }
            }

            // Settlement entry on the category account, with the side from tpconta and the amount
            // as the absolute saldo. The last column is idfatagrupada when idFatAgrupada > 0,
            // otherwise IdPagamento.
            olancamentos.AllClean();
            cIcT = new cTipoCategoria();
            cIcT.WhereClean();
            cIcT.valoresClean();
            cIcT.camposClean();
            cIcT.addWhere("idtpcategoria", dtr["idcategoria"].ToString());
            cIcT.Carregar();
            olancamentos.addCampo("idreduzido", cIcT.getValor("idcontacontabil").ToString());
            olancamentos.addCampo("idexterno", dtr["idcreddev"]);
            olancamentos.addCampo("idmoeda", dtr["idmoeda"]);
            cIc = new cContaContabeis();
            cIc.WhereClean();
            cIc.valoresClean();
            cIc.camposClean();
            cIc.addWhere("idcontacontabil", cIcT.getValor("idcontacontabil").ToString());
            cIc.Carregar();
            olancamentos.addCampo("idcontacontabil", cIc.getValor("dscodcontabil").ToString());
            olancamentos.addCampo("idunidade", dtr["idempresa"]);
            olancamentos.addCampo("idempresa", dtr["idempresa"]);
            olancamentos.addCampo("dtmovimento", dtMovimento);
            olancamentos.addCampo("dtCompetencia", dtMovimento);
            olancamentos.addCampo("dscomplemento", "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"]);

            if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
            {
                olancamentos.addCampo("dscomplementoII", dtr["dsobservacao"].ToString().Length > 60 ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString());
            }
            olancamentos.addCampo("vlvalor", Convert.ToDecimal(dtr["saldo"]) < 0 ? (Convert.ToDecimal(dtr["saldo"]) * -1).ToString().Replace(".", "").Replace(",", ".") : Convert.ToDecimal(dtr["saldo"]).ToString().Replace(".", "").Replace(",", "."));
            olancamentos.addCampo("dsoperacao", dtr["tpconta"].ToString().Equals("1") ? "C" : "D");
            olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"]);
            olancamentos.addCampo("dssistemagerou", "S");
            olancamentos.addCampo("idservico", dtr["idservico"]);
            olancamentos.addCampo("vlvalormo", dtr["saldo"].ToString().Replace(".", "").Replace(",", "."));
            olancamentos.addCampo("idtitulo", dtr["idtitulo"]);
            olancamentos.addCampo("nrparcela", dtr["idparcela"]);
            olancamentos.addCampo("idconta", dtr["idconta"]);
            olancamentos.addCampo("idvenda", dtr["idvenda"]);
            if (idFatAgrupada > 0)
            {
                olancamentos.addCampo("idfatagrupada", idFatAgrupada);
            }
            else
            {
                olancamentos.addCampo("IdPagamento", IdPagamento);
            }
            olancamentos.Insert(idusuario);

            // This is the same difference as in reContabilizaContasAgrupada: saldo 5200, saldomo
            // 1000 and vlcambio 5.10 give 100, and with the default vlcambio 0 the whole saldo
            // counts. Here a positive difference goes on "D" when tpconta is "1".
            decimal valorRestanteConta = Convert.ToDecimal(dtr["saldo"]) - Convert.ToDecimal(dtr["saldomo"]) * vlcambio;
            if (valorRestanteConta != 0 && dtr["idmoeda"].ToString() != "1")
            {
                cIc.WhereClean();
                cIc.valoresClean();
                cIc.camposClean();
                cIc.addWhere("idcontacontabil", dtr["nDifeCambio"]);
                cIc.Carregar();
                olancamentos.addCampo("idreduzido", dtr["nDifeCambio"]);
                // idexterno is set only when flexternodifecambio is "1", and the account code
                // comes from dtr dsDifeCambio.
                if (dtr["flexternodifecambio"].ToString().Equals("1"))
                {
                    olancamentos.addCampo("idexterno", dtr["idcreddev"]);
                }
                olancamentos.addCampo("idmoeda", dtr["idmoeda"]);
                olancamentos.addCampo("idcontacontabil", dtr["dsDifeCambio"]);
                olancamentos.addCampo("idunidade", dtr["idempresa"]);
                olancamentos.addCampo("idempresa", dtr["idempresa"]);
                olancamentos.addCampo("dtmovimento", dtMovimento);
                olancamentos.addCampo("dtCompetencia", dtMovimento);
                olancamentos.addCampo("dscomplemento", "TITULO Nº " + dtr["idtitulo"] + "." + dtr["idparcela"] + ",DIFERENCA CAMBIO");
                if (!string.IsNullOrEmpty(dtr["dsobservacao"].ToString()))
                {
                    olancamentos.addCampo("dscomplementoII", dtr["dsobservacao"].ToString().Length > 60 ? dtr["dsobservacao"].ToString().Substring(0, 60) : dtr["dsobservacao"].ToString());
                }
                if (valorRestanteConta > 0)
                {
                    olancamentos.addCampo("vlvalor", valorRestanteConta);
                    olancamentos.addCampo("vlvalormo", valorRestanteConta);
                    olancamentos.addCampo("dsoperacao", dtr["tpconta"].ToString().Equals("1") ? "D" : "C");
                }
                else
                {
                    olancamentos.addCampo("vlvalor", valorRestanteConta * -1);
                    olancamentos.addCampo("vlvalormo", valorRestanteConta * -1);
                    olancamentos.addCampo("dsoperacao", dtr["tpconta"].ToString().Equals("1") ? "C" : "D");
                }
                olancamentos.addCampo("idcentrocusto", dtr["idcentrocusto"]);
                olancamentos.addCampo("dssistemagerou", "S");
                olancamentos.addCampo("idservico", dtr["idservico"]);
                olancamentos.addCampo("idtitulo", dtr["idtitulo"]);
                olancamentos.addCampo("nrparcela", dtr["idparcela"]);
                olancamentos.addCampo("idconta", dtr["idconta"]);
                olancamentos.addCampo("idvenda", dtr["idvenda"]);
                if (idFatAgrupada > 0)
                {
                    olancamentos.addCampo("idfatagrupada", idFatAgrupada);
                }
                else
                {
                    olancamentos.addCampo("IdPagamento", IdPagamento);
                }
                olancamentos.Insert(idusuario);
            }
        }

        public DataTable getBaixas(string fatura, string pessoa, string dtinicial, string dtfinal)
        {
            string sqlProcedure = "BX_AGRUPADA_CONTAS 0,0,'1999-01-01','2015-12-31'";
            return executaQuerySql(sqlProcedure, true);
        }

        /// <summary>
        /// idcontas goes in an N'' literal with its quotes doubled, and the two integers are
        /// written as plain digits.
        /// </summary>
        public DataTable getTitulosMarcadosFatAgrupadaPax(string idcontas, int flComissaoDepois, bool fechaconexao, int idContaFatura)
        {
            string sqlProcedure = "[dbo].[TITULOS_MARCADOS_FATAGRUPADA_PAX]" + "    @Param1 = N'" + textoSql(idcontas) + "'," +
                                  "   @ComissaoDepois = " + flComissaoDepois + "," +
                                  "  @idContaFatura = " + idContaFatura;
            return executaQuerySql(sqlProcedure, fechaconexao);
        }
        public DataTable getTitulosMarcadosConferenciaPax(string dsFaturaConferencia)
        {
            string sqlProcedure = "[dbo].[TITULOS_MARCADOS_CONFERENCIA_PAX]" + "    @dsFaturaConferencia = '" +
                                  textoSql(dsFaturaConferencia) + "'";
            return executaQuerySql(sqlProcedure, false);
        }

        public DataTable getSaldoContaPax(string idcontas, int flComissaoDepois, int idMoeda, bool fechaconexao)
        {
            string sqlProcedure = "[dbo].[TOTAL_MARCADO_FATAGRUPADA_PAX]" + "    @Param1 = N'" + textoSql(idcontas) + "'," +
                      "   @ComissaoDepois = " + flComissaoDepois + "," +
                      "  @IdMoeda = " + idMoeda;
            return executaQuerySql(sqlProcedure, fechaconexao);
        }

        public DataTable getSaldoPorConta(string idcontas, bool fechaconexao)
        {
            string sqlProcedure = "TITULOS_MARCADOS_FATAGRUPADA '" + textoSql(idcontas) + "' ";
            return executaQuerySql(sqlProcedure, fechaconexao);
        }

        public DataTable getSaldoContasContas(string idcontas)
        {
            string sqlProcedure = "dbo.total_marcado_Fatagrupada '" + textoSql(idcontas) + "' ";
            return executaQuerySql(sqlProcedure, false);
        }

        /// <summary>
        /// Only packages with nativo = 1, ordered by name.
        /// </summary>
        public DataTable carregaPacotes()
        {
            string sqlComando = @"
                            SELECT  IdPacote, DsNome    
                            FROM    Pacotes  where  nativo = 1 order by DsNome
                           ";
            return executaQuerySql(sqlComando, true);
        }

        public DataTable carregaBancos()
        {
            string sqlComando = @"
                            SELECT  idbanco, dsbanco    
                            FROM    bancos
                           ";
            return executaQuerySql(sqlComando, true);
        }

        /// <summary>
        /// SP_Contas takes positional arguments, so the order must follow the procedure's parameter
        /// list, not this method's. The third is always empty and the sixteenth always 0, tpTitulo
        /// goes sixth and idfiltro seventeenth.
        /// </summary>
        public DataTable pesqAbertosResumidos(object dtinicial, object dtfinal, object idpessoa, object idban_por,
            object idemissor, object idempresa, object idpac_eve, object idnum_tit, object nrnum_aut, object idMoeda,
            object FFperiodo, object Situacao, object bsp, object tipoconta, object atualizarvalores,
            object datacambio, object tpTitulo, object idcliente, object idfiltro)
        {
            string sqlProcedure = string.Format(@"SP_Contas '{0}', '{1}', '', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', 
                                     '{9}', '{10}', '{11}', '{12}', '{13}', 0, '{14}', '{15}', '{16}', '{17}', '{18}'",
                                   textoSql(dtinicial), textoSql(dtfinal), textoSql(idpessoa), textoSql(idban_por),
                                   textoSql(tpTitulo), textoSql(idemissor), textoSql(idempresa), textoSql(idpac_eve), textoSql(idnum_tit), textoSql(nrnum_aut),
                                   textoSql(idMoeda), textoSql(FFperiodo), textoSql(Situacao), textoSql(bsp), textoSql(tipoconta), textoSql(idfiltro),
                                   textoSql(atualizarvalores), textoSql(datacambio), textoSql(idcliente));
            return executaQuerySql(sqlProcedure, false);
        }

        public DataTable contasBaixadasExcel(object dtinicial, object dtfinal, object categoria,
                                                       object cliente, object portador, object tipotitulo,
                                                       object emissor, object filial, object pacote, object numtitulo,
                                                       object autorizacao, object moeda, object periodo,
                                                       object situacao, object bsp, object centrocusto, object
                                                           tipoconta, object filtro, object clientevenda)
        {
            // Nineteen positional arguments, passed in this method's own parameter order.
            string sqlProcedure = string.Format(@"ContasBaixadas '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', 
                                    '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}', '{17}', '{18}' ",
                                    textoSql(dtinicial), textoSql(dtfinal), textoSql(categoria), textoSql(cliente), textoSql(portador), textoSql(tipotitulo),
                                    textoSql(emissor), textoSql(filial), textoSql(pacote), textoSql(numtitulo), textoSql(autorizacao),
                                    textoSql(moeda), textoSql(periodo), textoSql(situacao), textoSql(bsp), textoSql(centrocusto), textoSql(tipoconta), textoSql(filtro), textoSql(clientevenda));
            return executaQuerySql(sqlProcedure, false);
        }
        public DataTable pesqContasBaixadas(object dtinicial, object dtfinal, object idpessoa, object idban_por,
            object idemissor, object idempresa, object idpac_eve, object idnum_tit,
            object idMoeda, object FFperiodo, object Situacao, object bsp, object tipoconta, object tpTitulo,
            object idclienteDaVenda, string nrnum_aut = "", string idfiltro = "0")
        {
            // This uses the same procedure and positions as contasBaixadasExcel, with categoria
            // empty and centrocusto 0. tpTitulo takes the tipotitulo slot and nrnum_aut the
            // autorizacao slot.
            string sqlProcedure = string.Format(@"ContasBaixadas '{0}', '{1}', '', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', 
                                          '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', 0, '{14}', '{15}', '{16}'",
                                         textoSql(dtinicial), textoSql(dtfinal), textoSql(idpessoa),
                                         textoSql(idban_por), textoSql(tpTitulo), textoSql(idemissor),
                                         textoSql(idempresa), textoSql(idpac_eve), textoSql(idnum_tit), textoSql(nrnum_aut), textoSql(idMoeda),
                                         textoSql(FFperiodo), textoSql(Situacao), textoSql(bsp), textoSql(tipoconta), textoSql(idfiltro), textoSql(idclienteDaVenda));
            return executaQuerySql(sqlProcedure, false);
        }

        public DataTable RecontabilFatAgrupadaContas(string dtInicial, string dtFinal)
        {
            string sqlProcedure = "dbo.RECONTABIL_FATAGRUPADA_CONTAS '" + textoSql(dtInicial) + "', '" + textoSql(dtFinal) + "'";
            return executaQuerySql(sqlProcedure, false);
        }

        /// <summary>
        /// Joins the IdConta values of the result with commas and drops the trailing one, so rows
        /// 10 and 12 give "10,12". With no rows the result is empty.
        /// </summary>
        public string ListaTitulo(int idfatura)
        {
            DataTable dtt =
                executaQuerySql(string.Format("[dbo].[BX_AGRUPADA_CONTAS_TITULOS_RES] {0}", idfatura), true);
            string lstSql = "";
            for (int i = 0; i < dtt.Rows.Count; i++)
            {
                lstSql += dtt.Rows[i]["IdConta"] + ",";
            }
            return lstSql.Length > 0 ? lstSql.Substring(0, lstSql.Length - 1) : lstSql;
        }

        /// <summary>
        /// Only the first matching row is returned.
        /// </summary>
        public List<Dictionary<string, string>> SelecionaFornecedorFatura(int idfatura)
        {
            // idmoedacob packs id, symbol, conversion factor and culture as
            // "id|symbol|factor|culture". With + concatenation, a missing moeda from the LEFT JOIN
            // makes the whole value NULL.
            string sqlComando =
                string.Format(@"select	top(1) dsfaturaconferencia, 
                                    i.idfornecedor, 
                                    f.dsrazao as dsfornecedor, 
                                    isnull(f.nformareccomissao,0) as ddlcomissaodepois, 
                                    (CONVERT(varchar(5), i.idmoedacob) + '|' + m.dsSimbolo + '|' + m.dsfatorconversao + '|' + m.cultureinfo) as idmoedacob
                            from    vendapax p  
								    left outer join vendaitens i on i.idvenda=p.idvenda and i.idseqitens = p.idseqitens
								    left outer join pessoas f on f.idpessoa = i.idfornecedor  
								    LEFT JOIN moedas m on m.idmoeda = i.idmoedacob
                            where 	p.dsfaturaconferencia = {0}", idfatura);
            return executaQuerySqlList(sqlComando, true);
        }

        public List<Dictionary<string, string>> SelecionaPessoaFaturaContas(int idfatura)
        {
            // FaturaCliente is joined on the fatura number itself rather than on a contas column,
            // so every row pairs with that fatura. Style 103 returns the dates as dd/mm/yyyy text.
            string sqlComando =
                string.Format(@"select	top(1) c.nrfatura, 
                                    c.idcreddev idpessoa, 
                                    f.dsrazao as dsnomepessoa, c.dtconferencia,
                                    (CONVERT(varchar(5), c.idmoeda ) + '|' + m.dsSimbolo + '|' + m.dsFatorConversao + '|' + m.cultureinfo) as idmoeda 	                                    
				                    , convert(varchar(10), fc.dtinicial, 103) as dtinicial , 
                                    convert(varchar(10), fc.dtfinal, 103) as dtfinal, 
                                    fc.idservico , fc.idescala , fc.vltotaldevidomo,
                                    fc.idtptitulo , fc.idunidadereceptivo , fc.idTipotitulo,
                                    fc.qualPeriodoGerar , 
                                    fc.idpacote , fc.vltotaldevido, fc.situacaoreceptivo,
				                    s.dsNome as servico , p.DsNome as pacote, 
                                    convert(varchar(10),fc.dtvencimento, 103) as       dtvencimento, fc.opcaoFatura 
                            from    contas c
								    left outer join pessoas f on f.idpessoa = c.idcreddev	 
								    LEFT JOIN moedas m on m.idmoeda = c.idmoeda
                                    left join FaturaCliente fc on fc.nrfatura  = {0}
                                    left join Servicos s on s.IdServico = fc.idservico
                                    left join Pacotes p on p.IdPacote = fc.idpacote
                            where 	c.nrfatura = {1}", idfatura, idfatura);
            return executaQuerySqlList(sqlComando, true);
        }

        /// <summary>
        /// Returns 1 when no vendapax row has both idContaFaturaComissao and idcontafatura equal to
        /// idContaFatura, and 0 otherwise. The result is used as flComissaoDepois.
        /// </summary>
        public int buscarfaturacomissaoPagamentoFatura(SqlTransaction transacao, int idContaFatura)
        {
            cPagamentos pag = new cPagamentos(transacao);

            string sqlMarcarVenda = string.Format(" select isnull(count(idvendapax),0) from vendapax where idContaFaturaComissao = {0} and idcontafatura = {1} ",
                                                                            idContaFatura, idContaFatura);
            int flComissaoDepois = 0;
            if (Convert.ToInt32(pag.executaEscalar(sqlMarcarVenda)) == 0)
            {
                flComissaoDepois = 1;
            }

            return flComissaoDepois;
        }
        /// <summary>
        /// For each title marked under the conference fatura, this updates the vendapax row and
        /// inserts a pagamentospax row, both immediately. It also collects the accounting
        /// statements from ContabilizaPax_pi, which run as one batch after the loop.
        /// </summary>
        public void incluiPagamentoPaxPagamentoFatura(SqlTransaction transacao, string ids, int flComissaoDepois, string idFatura,
                                                      int utilcambiocomprado, decimal valorCambio, int fatAgrupada,
                                                      int idusuarioSession, string dtPagamento, int idContaFatura, int idpagamento)
        {
            cVendaPax ovpax = new cVendaPax(transacao);
            cPagamentosPax opax = new cPagamentosPax(transacao);
            cLancamentos olanc = new cLancamentos(transacao);
            cPlanoContabil opc = new cPlanoContabil(transacao);
            cParametrosContabeis pc = new cParametrosContabeis(transacao);
            System.Text.StringBuilder lstArray = new System.Text.StringBuilder();

            DataTable dtT = this.getTitulosMarcadosConferenciaPax(idFatura);

            decimal valOriginal = 0;
            decimal pagamento = 0;
            string idfatCaption = "";
            decimal cambio = 0;
            // Suffix passed to the accounting text, for example "/123" for idFatura "123"; it
            // stays empty when no fatura is given.
            if (idFatura != "")
                idfatCaption = "/" + idFatura;

            foreach (DataRow dtp in dtT.Rows)
            {
                ovpax.WhereClean();
                ovpax.camposClean();
                ovpax.valoresClean();
                ovpax.addWhere("idVendaPax", dtp["idVendaPax"]);
                ovpax.addCampo("nStatusFornecedor", "1");
                // With utilcambiocomprado 0 the typed rate is stored, and with any other value the
                // row's CambioCompra.
                ovpax.addCampo("nCambioBaixado", utilcambiocomprado.Equals(0) ? valorCambio : dtp["CambioCompra"]);
                // An existing grouping is kept, and only 0 or empty takes fatAgrupada.
                if (dtp["idfatagrupada"].ToString() == "0" || string.IsNullOrEmpty(dtp["idfatagrupada"].ToString()))
                {
                    ovpax.addCampo("idFatAgrupada", fatAgrupada);
                }
                // The commission status and grouping are marked only when flComissaoDepois is 0.
                if (flComissaoDepois == 0)
                {
                    ovpax.addCampo("nStatusFornecedorComissao", "1");
                    ovpax.addCampo("idFatAgrupadaComissao", fatAgrupada);
                }
                ovpax.Update(idusuarioSession);

                valOriginal = Convert.ToDecimal(dtp["ApagarOriginal"]);

                // MoedaCobranca above 1 means conversion. The typed valorCambio is used when
                // utilcambiocomprado is 0 and the rate is positive, and CambioCompra when
                // utilcambiocomprado is 1 and that rate is positive. Otherwise valorCambio is used
                // whatever its value. For example, Apagar 100 at 5.20 gives 520.
                if ((Convert.ToInt32(dtp["MoedaCobranca"]) > 1))
                {
                    
                    if ((utilcambiocomprado.Equals(0)) && (valorCambio > 0))
                    {
                        pagamento = Convert.ToDecimal(dtp["Apagar"]) * valorCambio;
                        cambio = valorCambio;
                    }
                    else
                    {
                        if ((utilcambiocomprado.Equals(1)) && Convert.ToDecimal(dtp["CambioCompra"]) > 0)
                        {
                            pagamento = Convert.ToDecimal(dtp["Apagar"]) * Convert.ToDecimal(dtp["CambioCompra"]);
                            cambio = Convert.ToDecimal(dtp["CambioCompra"]);
                        }
                        else
                        {
                            pagamento = Convert.ToDecimal(dtp["Apagar"]) * valorCambio;
                            cambio = valorCambio;
                        }
                    }
                }
                else
                {
                    // Without conversion the payment is Apagar itself, nCambio is 0 and
                    // valOriginal follows Apagar.
                    pagamento = Convert.ToDecimal(dtp["Apagar"]);
                    cambio = 0;
                    valOriginal = Convert.ToDecimal(dtp["Apagar"]);
                }
                // This is the difference against ApagarOriginal, not against valOriginal: 520 -
                // 500 gives 20.
                decimal cambioNqPago = pagamento - Convert.ToDecimal(dtp["ApagarOriginal"]);

                opax.camposClean();
                opax.addCampo("idFatAgrupada", fatAgrupada);
                if (flComissaoDepois.Equals(0))
                {
                    opax.addCampo("IdFatAgrupadaComissao", fatAgrupada);
                }
                opax.addCampo("IdVenda", dtp["idVenda"]);
                opax.addCampo("IdSeqItens", dtp["idSeqItens"]);
                opax.addCampo("IdSeqPax", dtp["idSeqPax"]);
                opax.addCampo("dDataPagamento", dtPagamento);
                // Text amounts expect comma decimals from the current culture, which the Replace
                // chain turns into dots.
                opax.addCampo("nValor", dtp["Apagar"].ToString().Replace(".", "").Replace(",", "."));
                opax.addCampo("nValorMo", dtp["Apagar"].ToString().Replace(".", "").Replace(",", "."));
                opax.addCampo("Apagar", dtp["Apagar"].ToString().Replace(".", "").Replace(",", "."));
                opax.addCampo("ApagarOriginal", dtp["ApagarOriginal"].ToString().Replace(".", "").Replace(",", "."));
                opax.addCampo("MoedaCobranca", dtp["MoedaCobranca"].ToString());
                opax.addCampo("utilcambiocomprado", utilcambiocomprado.ToString());
                opax.addCampo("nCambio", cambio);
                opax.addCampo("ValorNetCambeado", pagamento); //valor cambeado da moeda estrangeira
                opax.addCampo("dsFaturaConferencia", idFatura);
                opax.addCampo("idVendaPax", dtp["idVendaPax"]);
                opax.addCampo("nDiferencaCambio", cambioNqPago);
                if (idpagamento > 0)
                {
                    opax.addCampo("idPagamento", idpagamento);
                }
                if (idContaFatura > 0)
                {
                    opax.addCampo("idContaFatura", idContaFatura);
                }
                opax.Insert(idusuarioSession);

                // The accounting text is built from the same dtp row and the converted payment, so
                // it reflects this iteration's values.
                lstArray.Append(olanc.ContabilizaPax_pi(olanc, dtp, Convert.ToDateTime(dtPagamento), valOriginal, 0,
                                              pagamento, pc, opc, idusuarioSession, idfatCaption, idpagamento, 0, "0"));
            }

            // Nothing runs when no titles were marked.
            if (lstArray.Length > 0)
                ovpax.executaNaoQuery(lstArray.ToString(), false);
        }

        public DataTable abertosNadata(string data, string idUnidade)
        {
            string sqlProcedure = "dbo.SP_Contas_ABERTOSNADATA '" + textoSql(data) + "', '" + textoSql(idUnidade) + "' ";
            return executaQuerySql(sqlProcedure, true);
        }


        public DataTable FechamentoFonecedorAbertosNaData(string data, string idUnidade)
        {
            string sqlProcedure = "dbo.FECHAMENTOFORNECEDOR_ABERTOSNADATA '" + textoSql(data) + "', '" + textoSql(idUnidade) + "' ";
            return executaQuerySql(sqlProcedure, true);
        }

        public DataTable FechamentoFonecedorNaData(string dataInicial, string dataFinal, int idFornecedor)
        {
            // idFornecedor goes in quoted, while the dates are escaped text.
            string sqlProcedure = string.Format("dbo.FECHAMENTOFORNECEDOR_SALDORETROATIVO '{0}','{1}', '{2}' ", textoSql(dataInicial),
                                                textoSql(dataFinal), idFornecedor);
            return executaQuerySql(sqlProcedure, true);
        }

        public DataTable FechamentoPessoaNaData(string dataInicial, string dataFinal, string idpartida, int idPessoa)
        {
            // idPessoa goes in unquoted as digits, after three quoted text arguments.
            string sqlProcedure = string.Format("dbo.SP_CONTAS_SALDORETROATIVO '{0}','{1}','{2}', {3} ", textoSql(dataInicial),
                                                textoSql(dataFinal), textoSql(idpartida), idPessoa);
            return executaQuerySql(sqlProcedure, true);
        }


        public DataTable SP_Contas_SaldoRetroativoPorTitulo(string dataFinal, string idtptitulo, int FFperiodoSR)
        {
            string sqlProcedure = string.Format("dbo.SP_Contas_SaldoRetroativoPorTitulo '{0}', '{1}', {2}", textoSql(dataFinal),
                                                textoSql(idtptitulo), FFperiodoSR);
            return executaQuerySql(sqlProcedure, true);
        }


        public DataTable FechamentoFornecedor_SaldoRetroativoPorVenda(string dataFinal, int idFornecedor, int idVenda,
                                                                      int QualPeriodo)
        {
            string sqlProcedure = string.Format("dbo.FechamentoFornecedor_SaldoRetroativoPorVenda '{0}', {1},{2},{3}",
                                                textoSql(dataFinal), idFornecedor, idVenda, QualPeriodo);
            return executaQuerySql(sqlProcedure, true);
        }

        public DataTable DiferencaCambio(string dataInicial, string dataFinal)
        {
            string sqlProcedure = "dbo.DiferencaCambio '" + textoSql(dataInicial) + "','" + textoSql(dataFinal) + "'";
            return executaQuerySql(sqlProcedure, true);
        }


        public DataTable FechamentoFonecedorAbertosNaDataPorVenda(string data, string idPessoa)
        {
            string sqlProcedure = "dbo.FECHAMENTOFORNECEDOR_ABERTOSNADATA_PORVENDA '" + textoSql(data) + "', '" + textoSql(idPessoa) + "' ";
            return executaQuerySql(sqlProcedure, true);
        }

        public DataTable abertosNadataPorVenda(string data, string idCliente, string idPartida)
        {
            string sqlProcedure = "dbo.SP_Contas_ABERTOSNADATA_PORVENDA '" + textoSql(data) + "', '" + textoSql(idCliente) + "', '" + textoSql(idPartida) + "' ";
            return executaQuerySql(sqlProcedure, true);
        }

        public DataTable getFatAgrupadaContasPax(string idFatAgrupada)
        {
            // NFORNECE comes from the first parametroscontabeis row. VALORCAMBIO comes from one
            // pagamentospax row of this fatura and is NULL when there is none. The id is compared
            // as quoted text.
            string sqlComando = @" select fat.*,  ct.dscodcontabil DSCODCONTABILFORNECE, (select top(1) nfornece from parametroscontabeis) NFORNECE,
            (select top(1) valorcambio from pagamentospax where pagamentospax.IdFatAgrupada = '" + textoSql(idFatAgrupada) + @"')
			as VALORCAMBIO
			from FatAgrupadaContas fat
			left outer join contascontabeis ct on ct.idcontacontabil = 	(select top(1) nfornece from parametroscontabeis)
            where fat.IDFATAGRUPADA = '" + textoSql(idFatAgrupada) + "'";

            return executaQuerySql(sqlComando, false);
        }
    }
}
