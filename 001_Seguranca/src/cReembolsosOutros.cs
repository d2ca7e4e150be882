/*
 * Maps reembolsos_outros rows, refunds tied to a supplier, client, ledger account and company, and
 * handles their billing into client invoices. A closing run filters rows with the
 * fechamento_cliente_reembolsos_outros procedure and stamps the matches with a temporary invoice
 * label, then AtualizaFatCliente turns that label into an invoice number; other methods link or
 * unlink invoice groups and clear invoices. SQL is built as text, string values get their single
 * quotes doubled, and ValorSql decides whether a value goes in bare, as NULL or quoted. Several
 * writes run through an object passed in rather than this instance.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Seguranca
{
    public class cReembolsosOutros : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idoutrosreembolsos { get; set; }

        [Atributo(IsFk = true)]
        public int idcontacontabil { get; set; }

        [Atributo(IsFk = true)]
        public int idempresa { get; set; }

        [Atributo(IsFk = true)]
        public int idfatagrupada { get; set; }

        [Atributo(IsFk = true)]
        public int idfornecedor { get; set; }

        public DateTime ddata { get; set; }

        public string dsfaturafornecedor { get; set; }

        public string dsfaturaconferencia { get; set; }

        public string dsobservacao { get; set; }

        public string dsoperacao { get; set; }

        public decimal nvalor { get; set; }

        public decimal nvalormo { get; set; }

        public int idmoedacob { get; set; }

        public int idpacote { get; set; }

        public int idconta { get; set; }

        public int idcliente { get; set; }

        public cReembolsosOutros() : base("reembolsos_outros") { }
        /// <summary>
        /// A non-null transaction and its connection replace the inherited fields; null keeps them.
        /// </summary>
        public cReembolsosOutros(System.Data.SqlClient.SqlTransaction ttransacao) : base("reembolsos_outros")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }


        /// <summary>
        /// Sets invoice number fatura on every row carrying the temporary label; rows are found
        /// only by FaturaTemporaria, so it reaches rows only after AtualizaFaturaTemporaria has
        /// tagged them, and the update runs through obj.
        /// </summary>
        public void AtualizaFatCliente(Seguranca.cFaturaCliente obj, int fatura,string FaturaTemporaria)
        {
            var SQL = new System.Text.StringBuilder(); ;
            SQL.Append(String.Format(" update reembolsos_outros set idfatcliente = {0} where FaturaTemporaria = '{1}'; ", fatura, FaturaTemporaria?.Replace("'", "''")));

            if (SQL.Length > 0)
            {
                obj.executaNaoQuery(SQL.ToString(),false);
            }
        }

        /// <summary>
        /// Tags the refunds of one closing with a temporary label. The procedure gets dtInicial and
        /// dtFinal, through ValorSql, as both the issue and due ranges, with situation,
        /// per-provider and invoice number fixed at 0; the first column of each returned row is
        /// taken as an idoutrosreembolsos.
        /// </summary>
        public void AtualizaFaturaTemporaria(Seguranca.cFaturaCliente obj, string FaturaTemporaria, string dtInicial, string dtFinal, int cliente, int emissor, int filial)
        {
            var query = string.Format(@"EXEC	[dbo].[fechamento_cliente_reembolsos_outros]
                                               @EmissaoInicial = {0},
                                               @EmissaoFinal = {1},
                                               @VctoInicial = {2},
                                               @VctoFinal = {3},
                                               @Cliente = {4},
                                               @Emissor = {5},
                                               @Filial = {6},
                                               @Situacao = {7},
                                               @PorPrestador = 0,
                                               @bsp = 2,
                                               @nrfatura = 0", ValorSql(dtInicial), ValorSql(dtFinal), ValorSql(dtInicial), ValorSql(dtFinal), cliente, emissor, filial, 0);

            DataTable DT = obj.executaQuerySql(query.ToString(), false);

            if (DT != null && DT.Rows.Count > 0)
            {
                // Ids form an IN list, e.g. rows 7, 9 and 12 give in (7,9,12); with no rows the
                // update is skipped, so no empty IN list is sent.
                string ids = string.Join(",", DT.Rows.OfType<DataRow>().Select(r => r[0].ToString()));

                var SQL = new System.Text.StringBuilder(); ;
                SQL.Append("UPDATE reembolsos_outros SET FaturaTemporaria = '" + FaturaTemporaria?.Replace("'", "''") + "' WHERE idoutrosreembolsos in (" + ids + "); ");

                if (SQL.Length > 0)
                {
                    obj.executaNaoQuery(SQL.ToString(), false);
                }

            }
        }

        /// <summary>
        /// Runs the closing procedure, always wrapping both dates in quotes after doubling their
        /// quotes, while the client goes through ValorSql and the integer filters go in as numbers.
        /// </summary>
        public DataTable getSP_ReembolsosOutros(string dtInicial, string dtFinal, string cliente, int emissor, int filial, int situacao, int porPrestador, int nrfatura)
        {
            var query = string.Format(@"EXEC	[dbo].[fechamento_cliente_reembolsos_outros]
                                               @EmissaoInicial = '{0}',
                                               @EmissaoFinal = '{1}',
                                               @VctoInicial = '{2}',
                                               @VctoFinal = '{3}',
                                               @Cliente = {4},
                                               @Emissor = {5},
                                               @Filial = {6},
                                               @Situacao = {7},
                                               @PorPrestador = {8},
                                               @bsp = 2,
                                               @nrfatura = {9}", dtInicial?.Replace("'", "''"), dtFinal?.Replace("'", "''"), dtInicial?.Replace("'", "''"), dtFinal?.Replace("'", "''"), ValorSql(cliente), emissor, filial, situacao, porPrestador, nrfatura);

            return executaQuerySql(query.ToString(), false);
        }

        /// <summary>
        /// Sums the saldo column over the rows getSP_ReembolsosOutros returns for the dates, client
        /// and invoice number; a null or empty table gives 0.
        /// </summary>
        public decimal getTotal_SP_ReembOutros(string dtInicial, string dtFinal, string cliente, int emissor, int filial, int situacao, int porPrestador, int nrfatura)
        {
            var DT = getSP_ReembolsosOutros(dtInicial, dtFinal, cliente, 0, 0, 0, 0, nrfatura);

            if (DT == null || DT.Rows.Count == 0)
                return 0;

            return DT.AsEnumerable().Distinct().Sum(s => Convert.ToDecimal(s["saldo"]));
        }

        /// <summary>
        /// Links the rows of client invoice nrfatura to an invoice group, e.g. (5, 41) gives SET
        /// idFatAgrupadaContas = '5' WHERE idfatcliente in (41).
        /// </summary>
        public void AtualizaReembolsoComFatAgrupadaContas(cReembolsosOutros objReembOutros, int idFatAgrupadaContas, int nrfatura)
        {
            var SQL = new System.Text.StringBuilder(); ;
            SQL.Append(String.Format("UPDATE reembolsos_outros SET idFatAgrupadaContas = '{0}' WHERE idfatcliente in ({1}); ", idFatAgrupadaContas, nrfatura));

            if (SQL.Length > 0)
            {
                objReembOutros.executaNaoQuery(SQL.ToString(), false);
            }
        }

        /// <summary>
        /// Undoes both billing steps for one invoice: its rows lose their invoice number and their
        /// temporary label. The update goes through obj's executaQuerySql and its result is not
        /// used.
        /// </summary>
        public void RemoveFaturaCliente(cReembolsosOutros obj, object nrFatura)
        {
            string sql = @"UPDATE reembolsos_outros SET idfatcliente = NULL, FaturaTemporaria = NULL WHERE idfatcliente = '{0}'";
            sql = String.Format(sql, Convert.ToString(nrFatura).Replace("'", "''"));
            obj.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Detaches every row from the given invoice group, reversing
        /// AtualizaReembolsoComFatAgrupadaContas.
        /// </summary>
        public void RemoveFaturaAgrupadaContas(cReembolsosOutros obj, object idFatAgrupadaContas)
        {
            string sql = @"UPDATE reembolsos_outros SET idFatAgrupadaContas = NULL WHERE idFatAgrupadaContas = '{0}'";
            sql = String.Format(sql, Convert.ToString(idFatAgrupadaContas).Replace("'", "''"));
            obj.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Same procedure call as getSP_ReembolsosOutros, but the dates and client pass through
        /// ValorSql, so a null date is sent as NULL and a numeric client id goes in bare.
        /// </summary>
        public DataTable getSP_ReembolsoOutros(string dtInicial, string dtFinal, string cliente, int emissor, int filial, int situacao, int porPrestador, int nrfatura)
        {
            var query = string.Format(@"EXEC	[dbo].[fechamento_cliente_reembolsos_outros]
                                               @EmissaoInicial = {0},
                                               @EmissaoFinal = {1},
                                               @VctoInicial = {2},
                                               @VctoFinal = {3},
                                               @Cliente = {4},
                                               @Emissor = {5},
                                               @Filial = {6},
                                               @Situacao = {7},
                                               @PorPrestador = {8},
                                               @bsp = 2,
                                               @nrfatura = {9}", ValorSql(dtInicial), ValorSql(dtFinal), ValorSql(dtInicial), ValorSql(dtFinal), ValorSql(cliente), emissor, filial, situacao, porPrestador, nrfatura);

            return executaQuerySql(query.ToString(), false);
        }

        /// <summary>
        /// Renders a value as a SQL literal. Null, or the word NULL in any case, gives NULL; text
        /// parsing as a plain invariant-culture number such as -3 or 12.5 goes in trimmed and bare;
        /// text already in quotes whose inner quotes are all doubled, such as 'x', is kept.
        /// Anything else is quoted from the untrimmed original with quotes doubled, so a'b becomes
        /// 'a''b' and 1,5, whose comma the parse rejects, becomes '1,5'.
        /// </summary>
        private static string ValorSql(string valor)
        {
            if (valor == null)
                return "NULL";
            var v = valor.Trim();
            if (v.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                return "NULL";
            decimal numero;
            if (decimal.TryParse(v, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out numero))
                return v;
            if (v.Length >= 2 && v[0] == '\'' && v[v.Length - 1] == '\'' && !v.Substring(1, v.Length - 2).Replace("''", "").Contains("'"))
                return v;
            return "'" + valor.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Lists refunds with display columns: supplier, client and account shown as (id) name,
        /// date as dd/mm/yyyy, operation D or C as Pagar or Receber, line breaks in observations
        /// turned into spaces, and origem fixed at 0. Zero ids, an empty invoice text and null
        /// dates add no filter.
        /// </summary>
        public DataTable getListaReembolsos(int idUnidade, int idFornecedor, int idContaContabil, string dsFaturaConferencia, object dtInicio, object dtFim, int idcliente)
        {
            var SQL = new StringBuilder();
            SQL.Append(@"SELECT
	                        r.idoutrosreembolsos,
	                        '(' + CAST(p.idPessoa AS VARCHAR) + ') ' + p.dsRazao dsRazao,
	                        CONVERT(VARCHAR, r.ddata, 103) ddata,
	                        r.dsfaturafornecedor,
                            r.dsfaturaconferencia,
	                        r.nvalor,
                            r.idcontacontabil,
                            r.idfatagrupada,
	                        CASE r.dsoperacao WHEN 'D' THEN 'Pagar' WHEN 'C' THEN 'Receber' END dsoperacao,
	                        '(' + CAST(cc.idcontacontabil AS VARCHAR) + ') ' + nmcontacontabil nmcontacontabil,
	                        REPLACE(r.dsobservacao, CHAR(13) + CHAR(10), ' ') dsobservacao,
	                        r.idfatagrupada,
                            uni.nmunidade, 0 origem,
                            r.idmoedacob,
                            r.nvalormo,
                            mo.dssimbolo as dsmoedacob,
                            r.idcliente , cli.dsRazao as cliente,
                            r.idconta, c.idtitulo
                        FROM
	                        reembolsos_outros AS r 
                            LEFT OUTER JOIN contas c on c.idconta  = r.idconta 
                            LEFT OUTER JOIN pessoas AS p ON r.idfornecedor = p.idPessoa 
                            LEFT OUTER JOIN pessoas AS cli ON cli.idPessoa = r.idcliente 
                            LEFT OUTER JOIN contascontabeis AS cc ON r.idcontacontabil = cc.idcontacontabil
                            LEFT OUTER JOIN unidades uni on uni.idunidade = r.idempresa
                            LEFT OUTER JOIN moedas mo on mo.idmoeda = r.idmoedacob
                        WHERE (1 = 1)");

            // Each filter starts with AND because the base query ends in WHERE (1 = 1).
            if (idUnidade != 0)
                SQL.Append(" AND (r.idempresa = " + idUnidade.ToString() + ")");

            if (idFornecedor != 0)
                SQL.Append(" AND (p.idPessoa = " + idFornecedor.ToString() + ")");

            if (idContaContabil != 0)
                SQL.Append(" AND (cc.idcontacontabil = " + idContaContabil.ToString() + ")");

            if (idcliente != 0)
                SQL.Append(" AND (r.idcliente = " + idcliente.ToString() + ")");

            // The invoice text is matched anywhere within dsfaturaconferencia.
            if (!String.IsNullOrEmpty(dsFaturaConferencia))
                SQL.Append(" AND (r.dsfaturaconferencia LIKE '%" + dsFaturaConferencia.Replace("'", "''") + "%')");

            // When not null, dtInicio and dtFim must hold a DateTime or the cast throws; only the
            // date part is sent, as yyyy-MM-dd.
            if (dtInicio != null)
                SQL.Append(" AND (r.ddata >= '" + ((DateTime)dtInicio).ToString("yyyy-MM-dd") + "')");

            if (dtFim != null)
                SQL.Append(" AND (r.ddata <= '" + ((DateTime)dtFim).ToString("yyyy-MM-dd") + "')");

            SQL.Append(" ORDER BY r.ddata, p.dsRazao, cc.nmcontacontabil");

            return executaQuerySql(SQL.ToString(), true);
        }
    }
}
