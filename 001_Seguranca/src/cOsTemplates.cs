/*
 * Generates service orders from recurring templates. geraOsPeriodicas loads the template rows with
 * flativo = 1. For each one due today under its periodicity code, it inserts an order through cOs,
 * then a movement through cOsMovimentacoes that points at the order's chave, then one attachment
 * row through cOsAnexos for each file found for the template, pointing at the movement's chave.
 * The helper objects are chained through trasacao, so when the first one holds a transaction every
 * write goes through that same SqlTransaction and connection. Every timestamp joins the machine's
 * current date to the template's dshora text. After the last template fechaTransacao is called;
 * any exception calls cancelaTransacao and is rethrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class cOsTemplates : cGeradorSql
    {

        /// <summary>
        /// The parameterless form supplies null and "" to the base and adopts no caller
        /// transaction; geraOsPeriodicas creates its template reader this way.
        /// </summary>
        public cOsTemplates() : base("ostemplates", null, "") { }

        /// <summary>
        /// Joins a caller's transaction: a non-null ttransacao and its Connection are stored so
        /// later statements run inside it; with null, only base("ostemplates") applies.
        /// </summary>
        public cOsTemplates(SqlTransaction ttransacao) : base("ostemplates")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Produces rows only for templates due on the current day: "D" on every call, "S" when
        /// today's weekday number is listed, "M" when today's two-digit day is listed, and "A" when
        /// today's day/month text is listed. Nothing here checks for orders already created, so
        /// calling it twice in one day inserts the same orders twice.
        /// </summary>
        public void geraOsPeriodicas()
        {
            var ostemplates = new cOsTemplates();
            // Each helper is built from the previous one's trasacao, so the transaction held by
            // ostemplates, if any, reaches the order, movement and attachment writers.
            var ostemplateanexos = new cOsTemplateAnexos(ostemplates.trasacao);
            var os = new cOs(ostemplateanexos.trasacao);
            var osmovimentacoes = new cOsMovimentacoes(os.trasacao);
            var osanexo = new cOsAnexos(osmovimentacoes.trasacao);
            DataTable dtTemplate = new DataTable();
            // The flativo = 1 filter must be added before getTodosRegistros, which reads the
            // matching template rows.
            ostemplates.addWhere("flativo", "1");
            dtTemplate = ostemplates.getTodosRegistros(false);
            try
            {                foreach (DataRow i in dtTemplate.Rows)
                {
                    // Clears the filter the attachment reader kept from the previous template row.
                    ostemplateanexos.WhereClean();
                    // dsfrequencia is split on commas. Its entries are weekday numbers for "S",
                    // two-digit days for "M" and day/month texts for "A"; it is ignored for "D".
                    string[] diasemana = i["dsfrequencia"].ToString().Split(',');

                    // Trim and ToUpper let " d" match "D"; any other code matches no case and the
                    // template creates nothing.
                    switch (i["dsperiodicidade"].ToString().Trim().ToUpper())
                    {
                        // Diario
                        case "D":
                            try
                            {
                                // camposClean empties the field list so the order carries only
                                // this template's values.
                                os.camposClean();
                                os.addCampo("dstitulo", i["dstitulo"].ToString());
                                os.addCampo("dsos", i["dsos"].ToString());
                                os.addCampo("idusuarioabertura", i["idusuariocriacao"].ToString());
                                // With dshora "08:30" the value is today's date as yyyy-MM-dd, a
                                // space and "08:30". The text is sent as is, so dshora must be a
                                // time the database accepts after the date.
                                os.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                os.addCampo("idnivel", i["idnivel"].ToString());
                                // The creator id is passed as Int16: a value above 32767 or a
                                // non-numeric one throws, ending the whole run through the outer
                                // catch.
                                os.Insert(Convert.ToInt16(i["idusuariocriacao"]));

                                // grava a movimentacao
                                osmovimentacoes.camposClean();
                                osmovimentacoes.addCampo("dsmovimentacao", i["dsmovimentacao"]);
                                osmovimentacoes.addCampo("idusuariomovimentacao", i["idusuariocriacao"]);
                                // os.chave is read after os.Insert, so this movement is linked to
                                // the order just written and must stay after that insert.
                                osmovimentacoes.addCampo("idos", os.chave);
                                // The template's idetapadadestino column feeds the movement's
                                // idetapadestino.
                                osmovimentacoes.addCampo("idetapadestino", i["idetapadadestino"]);
                                osmovimentacoes.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                osmovimentacoes.addCampo("idusuariodestino", i["idusuariodestino"]);
                                osmovimentacoes.Insert(Convert.ToInt16(i["idusuariocriacao"]));

                                DataTable dtT = new DataTable();
                                // Resets the filter and then matches attachment rows whose idos
                                // equals this template's idtemplate.
                                ostemplateanexos.WhereClean();
                                ostemplateanexos.addWhere("idos", i["idtemplate"].ToString());
                                dtT = ostemplateanexos.getTodosRegistros(false);
                                foreach (DataRow k in dtT.Rows)
                                {
                                    osanexo.camposClean();
                                    osanexo.addCampo("dsarquivo", k["dsarquivo"]);
                                    // osmovimentacoes.chave links every attachment to the movement
                                    // inserted above, so attachments are written only after it.
                                    osanexo.addCampo("idmovimentacao", osmovimentacoes.chave);
                                    osanexo.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                    osanexo.Insert(Convert.ToInt16(i["idusuariocriacao"]));
                                }

                            }
                            catch { throw; }
                            break;

                        // Semanal
                        case "S":
                            var os1 = new cOs(ostemplateanexos.trasacao);
                            var osmovimentacoes1 = new cOsMovimentacoes(os1.trasacao);
                            var osanexo1 = new cOsAnexos(osmovimentacoes1.trasacao);
                            // DayOfWeek as an int runs from Sunday 0 to Saturday 6; with
                            // dsfrequencia "1,3,5" orders are made on Monday, Wednesday and
                            // Friday.
                            var dia = (int)DateTime.Now.DayOfWeek;
                            foreach (string j in diasemana)
                            {
                                // Each matching entry inserts one order, so a number listed twice,
                                // as in "1,1", inserts two; an empty or non-numeric entry throws
                                // here.
                                if (Convert.ToInt16(j) == dia)
                                {
                                    os1.addCampo("dstitulo", i["dstitulo"].ToString());
                                    os1.addCampo("dsos", i["dsos"].ToString());
                                    os1.addCampo("idusuarioabertura", i["idusuariocriacao"].ToString());
                                    os1.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                    os1.addCampo("idnivel", i["idnivel"].ToString());
                                    os1.Insert(Convert.ToInt16(i["idusuariocriacao"]));

                                    // grava a movimentacao
                                    osmovimentacoes1.addCampo("dsmovimentacao", i["dsmovimentacao"]);
                                    osmovimentacoes1.addCampo("idusuariomovimentacao", i["idusuariocriacao"]);
                                    osmovimentacoes1.addCampo("idos", os1.chave);
                                    osmovimentacoes1.addCampo("idetapadestino", i["idetapadadestino"]);
					                osmovimentacoes1.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                    osmovimentacoes1.addCampo("idusuariodestino", i["idusuariodestino"]);
                                    osmovimentacoes1.Insert(Convert.ToInt16(i["idusuariocriacao"]));

                                    DataTable dtT = new DataTable();
                                    ostemplateanexos.addWhere("idos", i["idtemplate"].ToString());
                                    dtT = ostemplateanexos.getTodosRegistros(false);
                                    foreach (DataRow k in dtT.Rows)
                                    {
                                        osanexo1.addCampo("dsarquivo", k["dsarquivo"]);
                                        osanexo1.addCampo("idmovimentacao", osmovimentacoes1.chave);
                                        osanexo1.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                        osanexo1.Insert(Convert.ToInt16(i["idusuariocriacao"]));
                                    }
                                }
                            }
                            break;

                        // Mensal
                        case "M":
                            var os2 = new cOs(ostemplateanexos.trasacao);
                            var osmovimentacoes2 = new cOsMovimentacoes(os2.trasacao);
                            var osanexo2 = new cOsAnexos(osmovimentacoes2.trasacao);
                            // "dd" always has two digits. On the 7th mes is "07", so the entry
                            // "07" matches but "7" or " 07" does not, since the test is exact
                            // string equality.
                            var mes = DateTime.Now.ToString("dd");
                            foreach (string j in diasemana)
                            {
                                if (j == mes)
                                {
                                    os2.addCampo("dstitulo", i["dstitulo"].ToString());
                                    os2.addCampo("dsos", i["dsos"].ToString());
                                    os2.addCampo("idusuarioabertura", i["idusuariocriacao"].ToString());
                                    os2.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                    os2.addCampo("idnivel", i["idnivel"].ToString());
                                    os2.Insert(Convert.ToInt16(i["idusuariocriacao"]));

                                    // grava a movimentacao
                                    osmovimentacoes2.addCampo("dsmovimentacao", i["dsmovimentacao"]);
                                    osmovimentacoes2.addCampo("idusuariomovimentacao", i["idusuariocriacao"]);
                                    osmovimentacoes2.addCampo("idos", os2.chave);
                                    osmovimentacoes2.addCampo("idetapadestino", i["idetapadadestino"]);
					                osmovimentacoes2.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                    osmovimentacoes2.addCampo("idusuariodestino", i["idusuariodestino"]);
                                    osmovimentacoes2.Insert(Convert.ToInt16(i["idusuariocriacao"]));

                                    DataTable dtT = new DataTable();
                                    ostemplateanexos.addWhere("idos", i["idtemplate"].ToString());
                                    dtT = ostemplateanexos.getTodosRegistros(false);
                                    foreach (DataRow k in dtT.Rows)
                                    {
                                        osanexo2.addCampo("dsarquivo", k["dsarquivo"]);
                                        osanexo2.addCampo("idmovimentacao", osmovimentacoes2.chave);
                                        osanexo2.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                        osanexo2.Insert(Convert.ToInt16(i["idusuariocriacao"]));
                                    }
                                }
                            }
                            break;

                        // Anual
                        case "A":
                            var os3 = new cOs(ostemplateanexos.trasacao);
                            var osmovimentacoes3 = new cOsMovimentacoes(os3.trasacao);
                            var osanexo3 = new cOsAnexos(osmovimentacoes3.trasacao);
                            // In "dd/MM" the slash becomes the current culture's date separator.
                            // Entries therefore need a two-digit day and month joined by that same
                            // separator, and they are compared as exact strings.
                            var anual = DateTime.Now.ToString("dd/MM");
                            foreach (string j in diasemana)
                            {
                                if (j == anual)
                                {
                                    os3.addCampo("dstitulo", i["dstitulo"].ToString());
                                    os3.addCampo("dsos", i["dsos"].ToString());
                                    os3.addCampo("idusuarioabertura", i["idusuariocriacao"].ToString());
                                    os3.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                    os3.addCampo("idnivel", i["idnivel"].ToString());
                                    os3.Insert(Convert.ToInt16(i["idusuariocriacao"]));

                                    // grava a movimentacao
                                    osmovimentacoes3.addCampo("dsmovimentacao", i["dsmovimentacao"]);
                                    osmovimentacoes3.addCampo("idusuariomovimentacao", i["idusuariocriacao"]);
                                    osmovimentacoes3.addCampo("idos", os3.chave);
                                    osmovimentacoes3.addCampo("idetapadestino", i["idetapadadestino"]);
					                osmovimentacoes3.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                    osmovimentacoes3.addCampo("idusuariodestino", i["idusuariodestino"]);
                                    osmovimentacoes3.Insert(Convert.ToInt16(i["idusuariocriacao"]));

                                    DataTable dtT = new DataTable();
                                    ostemplateanexos.addWhere("idos", i["idtemplate"].ToString());
                                    dtT = ostemplateanexos.getTodosRegistros(false);
                                    foreach (DataRow k in dtT.Rows)
                                    {
                                        osanexo3.addCampo("dsarquivo", k["dsarquivo"]);
                                        osanexo3.addCampo("idmovimentacao", osmovimentacoes3.chave);
                                        osanexo3.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd") + " " + i["dshora"].ToString());
                                        osanexo3.Insert(Convert.ToInt16(i["idusuariocriacao"]));
                                    }
                                }
                            }
                            break;
                    }

                }
                // Reached only when every template row went through without an exception.
                ostemplates.fechaTransacao();
            }
            catch { ostemplateanexos.cancelaTransacao(); throw; }
        }

    }
}
