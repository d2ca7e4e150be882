/*
 * Reads and writes refund records for emissive sales in the reembolsos_emissivo table, and queries
 * the sale, passenger, account, payment and card tables around them. The class passes its table
 * name to the cGeradorSql base, and all database work goes through that base's
 * addCampo/addWhere/Insert/Update and query helpers, either on this object or on one passed in.
 * The invoice flow works in steps: AtualizaFaturaTemporaria tags refund rows with a temporary
 * invoice key, AtualizaFatCliente stamps the real invoice number onto rows carrying that key, and
 * AtualizaReembolsoComFatAgrupadaContas links a grouped invoice through that number;
 * RemoveFaturaCliente and RemoveFaturaAgrupadaContas clear those links. Text values placed into
 * SQL pass through EscapaSql, id lists through ListaInteiros, and integers are formatted straight
 * in, while the stored-procedure calls bind SqlParameter values.
 */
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
    /// Bound to the reembolsos_emissivo table through the base constructor, so Insert and Update
    /// built from addCampo calls target that table.
    /// </summary>
    public class cReembolsosEmissivo : cGeradorSql
    {
        /// <summary>
        /// Marks the primary key for the base class's attribute handling; salvarReembolso uses the
        /// same column name in addWhere when updating.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idReembolsosEmissivo
        {
            get;
            set;
        }

        public int idItem
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the other id properties this one is a string.
        /// </summary>
        public string idConta
        {
            get;
            set;
        }

        public int idContaRepasse
        {
            get;
            set;
        }

        public int idContaBonus
        {
            get;
            set;
        }

        public int idContaPromotor
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the base class's default connection handling, with no transaction attached.
        /// </summary>
        public cReembolsosEmissivo()
            : base("reembolsos_emissivo")
        {
        }

        /// <summary>
        /// Sharing both the transaction and its connection lets work done through this object
        /// commit or roll back with the caller's work; a null transaction leaves the base defaults
        /// in place.
        /// </summary>
        public cReembolsosEmissivo(SqlTransaction ttransacao)
            : base("reembolsos_emissivo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Makes a value usable inside a single-quoted SQL literal by doubling each quote, e.g.
        /// O'Neil becomes O''Neil; Convert.ToString turns a null object into an empty string, so a
        /// null argument ends up as ''.
        /// </summary>
        private static string EscapaSql(object valor)
        {
            string texto = Convert.ToString(valor);
            return texto == null ? null : texto.Replace("'", "''");
        }

        /// <summary>
        /// Checks and rewrites a comma-separated list of whole numbers before it is pasted into
        /// SQL, e.g. " 12, 7" becomes "12,7" and "+5" becomes "5"; null throws
        /// ArgumentNullException, and an empty string or any part that is not an integer throws
        /// ArgumentException.
        /// </summary>
        private static string ListaInteiros(string valor)
        {
            if (valor == null)
            {
                throw new ArgumentNullException("valor");
            }

            string[] partes = valor.Split(',');
            for (int i = 0; i < partes.Length; i++)
            {
                long numero;
                // NumberStyles.Integer accepts surrounding spaces and a leading sign, and
                // InvariantCulture keeps parsing independent of the server's locale.
                if (!long.TryParse(partes[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out numero))
                {
                    throw new ArgumentException("Valor numérico inválido.", "valor");
                }
                // Each part is replaced by its parsed form, so only digits and an optional minus
                // sign reach the SQL text.
                partes[i] = numero.ToString(CultureInfo.InvariantCulture);
            }
            return string.Join(",", partes);
        }

        /// <summary>
        /// Completes the invoice step begun by AtualizaFaturaTemporaria: every refund row tagged
        /// with the temporary key gets idfatcliente set to the invoice number; FaturaTemporaria
        /// itself is left as it is.
        /// </summary>
        public void AtualizaFatCliente(cFaturaCliente obj, int fatura, string FaturaTemporaria)
        {

            StringBuilder cn = new StringBuilder();
            cn.Append(string.Format(" update reembolsos_emissivo set idfatcliente = {0} where FaturaTemporaria = '{1}'; ", fatura, EscapaSql(FaturaTemporaria)));
            if(cn.Length > 0) {
                // Runs on the invoice object's connection and transaction, so the change is kept
                // or undone with that invoice's own save.
                obj.executaNaoQuery(cn.ToString(), false);
            }
        }

        /// <summary>
        /// Tags with a temporary invoice key every refund the summary procedure returns for the
        /// client, issuer and branch in the period, ready for AtualizaFatCliente to attach the real
        /// invoice number.
        /// </summary>
        public void AtualizaFaturaTemporaria(cFaturaCliente obj, string FaturaTemporaria, string dtInicial, string dtFinal, int cliente, int emissor, int filial)
        {

            // The same date pair bounds both the issue-date and the due-date range; Situacao 0,
            // PorPrestador 0, bsp 2 and nrfatura 0 are fixed here, unlike
            // getSP_ReembolsosEmissivo, where most of them are arguments.
            string sql = @"EXEC	[dbo].[fechamento_cliente_reembolsos_resumido]
                                               @EmissaoInicial = @dtInicial,
                                               @EmissaoFinal = @dtFinal,
                                               @VctoInicial = @dtInicial,
                                               @VctoFinal = @dtFinal,
                                               @Cliente = @cliente,
                                               @Emissor = @emissor,
                                               @Filial = @filial,
                                               @Situacao = 0,
                                               @PorPrestador = 0,
                                               @bsp = 2,
                                               @nrfatura = 0";

            
            DataTable dt = obj.executaQuerySql(sql, false, new SqlParameter("@dtInicial", dtInicial), new SqlParameter("@dtFinal", dtFinal),
                new SqlParameter("@cliente", cliente), new SqlParameter("@emissor", emissor), new SqlParameter("@filial", filial));

            // With no rows nothing is updated, which also keeps an empty IN () list out of the
            // SQL.
            if (dt != null && dt.Rows.Count > 0)
            {
                // Takes the first column of each returned row as a refund id, e.g. rows starting
                // with 15 and 22 give "15,22", which becomes IN (15,22).
                string IdReembolsosEmissivo = string.Join(",", dt.Rows.OfType<DataRow>().Select(r => r[0].ToString()));

                StringBuilder cn = new StringBuilder();
                cn.Append("UPDATE reembolsos_emissivo SET FaturaTemporaria = '" + EscapaSql(FaturaTemporaria) + "' WHERE idReembolsosEmissivo in (" + IdReembolsosEmissivo + "); ");

                if (cn.Length > 0)
                {
                    obj.executaNaoQuery(cn.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Undoes the invoice link: refund rows billed on the given invoice lose both their invoice
        /// number and their temporary key, so they can be tagged again by AtualizaFaturaTemporaria.
        /// </summary>
        public void RemoveFaturaCliente(cReembolsosEmissivo obj, object nrFatura)
        {
            string sql = @"UPDATE reembolsos_emissivo SET idfatcliente = NULL, FaturaTemporaria = NULL WHERE idfatcliente = '{0}'";

            // The invoice number is escaped and compared as a quoted literal.
            sql = string.Format(sql, EscapaSql(nrFatura));

            obj.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Detaches refund rows from a grouped invoice by clearing idFatAgrupadaContas wherever it
        /// equals the given value.
        /// </summary>
        public void RemoveFaturaAgrupadaContas(cReembolsosEmissivo obj, object idFatAgrupadaContas)
        {
            string sql = @"UPDATE reembolsos_emissivo SET idFatAgrupadaContas = NULL WHERE idFatAgrupadaContas = '{0}'";

            sql = string.Format(sql, EscapaSql(idFatAgrupadaContas));

            obj.executaQuerySql(sql, false);
        }

        /// <summary>
        /// Returns the refund summary from the fechamento_cliente_reembolsos_resumido procedure for
        /// the given filters, with every value bound as a parameter and bsp fixed at 2; the query
        /// runs on this object's own connection.
        /// </summary>
        public DataTable getSP_ReembolsosEmissivo(string dtInicial, string dtFinal, string cliente, int emissor, int filial, int situacao, int porPrestador, int nrfatura)
        {
            string sql = @"EXEC	[dbo].[fechamento_cliente_reembolsos_resumido]
                                               @EmissaoInicial = @dtInicial,
                                               @EmissaoFinal = @dtFinal,
                                               @VctoInicial = @dtInicial,
                                               @VctoFinal = @dtFinal,
                                               @Cliente = @cliente,
                                               @Emissor = @emissor,
                                               @Filial = @filial,
                                               @Situacao = @situacao,
                                               @PorPrestador = @porPrestador,
                                               @bsp = 2,
                                               @nrfatura = @nrfatura";

            return executaQuerySql(sql, false, new SqlParameter("@dtInicial", dtInicial), new SqlParameter("@dtFinal", dtFinal),
                new SqlParameter("@cliente", cliente), new SqlParameter("@emissor", emissor), new SqlParameter("@filial", filial),
                new SqlParameter("@situacao", situacao), new SqlParameter("@porPrestador", porPrestador), new SqlParameter("@nrfatura", nrfatura));
        }

        /// <summary>
        /// Totals the valorcliente column of the summary from getSP_ReembolsosEmissivo, called with
        /// the same arguments; e.g. rows of 100.50 and 49.50 give 150.00.
        /// </summary>
        public decimal getTotal_SP_ReembEmissivo(string dtInicial, string dtFinal, string cliente, int emissor, int filial, int situacao,int porPrestador, int nrfatura)
        {
            DataTable dt = getSP_ReembolsosEmissivo(dtInicial, dtFinal, cliente, emissor, filial, situacao, porPrestador, nrfatura);

            // A null table or one with no rows yields zero rather than an empty sum.
            if (dt == null ||  dt.Rows.Count == 0)
            {
                return 0M;
            }

            // Convert.ToDecimal throws on a DBNull value, so a row with a null valorcliente makes
            // the whole call fail.
            return dt.AsEnumerable().Distinct().Sum(s => Convert.ToDecimal(s["valorcliente"]));
        }

        /// <summary>
        /// Links to the grouped invoice every refund row whose idfatcliente equals nrfatura; the IN
        /// list holds just that one number.
        /// </summary>
        public void AtualizaReembolsoComFatAgrupadaContas(cReembolsosEmissivo objReembEmissivo, int idFatAgrupadaContas, int nrfatura)
        {

            StringBuilder cn = new StringBuilder();
            cn.Append(string.Format("UPDATE reembolsos_emissivo SET idFatAgrupadaContas = '{0}' WHERE idfatcliente in ({1}); ", idFatAgrupadaContas, nrfatura));
            if (cn.Length > 0)
            {
                // Runs through the object passed in, so the update follows that object's
                // connection and transaction.
                objReembEmissivo.executaNaoQuery(cn.ToString(), false);
            }
        }

        /// <summary>
        /// Saves one refund record and returns its id: the given id when updating, or the new key
        /// from the base class after an insert.
        /// </summary>
        public int salvarReembolso(   
            cVendaPax _cVendaPax,
            int idVenda,
            string registros,
            string dtCancelamento,
            string dtVencimento,
            decimal totalBonus,
            decimal totalRepasse,
            decimal totalPromotor,
            decimal totalTaxasRCC,
            decimal totalTaxasRCCAntec,
            decimal totalResultado,
            decimal valorMulta,
            decimal valorDevolver,
            string motivo,
            decimal totalRav,
            int idReembolsosEmissivo,
            int idusuarioSession
            )

        {
            // A fresh object bound to the passenger object's transaction keeps the field list of
            // this save separate and lets it commit or roll back with the caller's passenger work.
            cReembolsosEmissivo objReembolsoEmissivo = new cReembolsosEmissivo(_cVendaPax.trasacao);

            objReembolsoEmissivo.addCampo("idVenda", idVenda);
            // The registros string is stored as given in the idVendaPax column.
            objReembolsoEmissivo.addCampo("idVendaPax", registros);
            // Convert.ToDateTime reads the text with the current culture and throws
            // FormatException on text it cannot parse; a null string gives DateTime.MinValue,
            // saved as 0001-01-01; the yyyy-MM-dd output keeps the stored value independent of
            // culture.
            objReembolsoEmissivo.addCampo("dtCancelamento", Convert.ToDateTime(dtCancelamento).ToString("yyyy-MM-dd"));
            objReembolsoEmissivo.addCampo("dtVencimento", Convert.ToDateTime(dtVencimento).ToString("yyyy-MM-dd"));

            objReembolsoEmissivo.addCampo("totalBonus", totalBonus);
            objReembolsoEmissivo.addCampo("totalRepasse", totalRepasse);
            objReembolsoEmissivo.addCampo("totalPromotor", totalPromotor);
            // The RCC tax totals go into the totalTaxas and totalTaxasAntec columns.
            objReembolsoEmissivo.addCampo("totalTaxas", totalTaxasRCC);
            objReembolsoEmissivo.addCampo("totalTaxasAntec", totalTaxasRCCAntec);
            objReembolsoEmissivo.addCampo("totalResultado", totalResultado);
            objReembolsoEmissivo.addCampo("totalRav", totalRav);
            objReembolsoEmissivo.addCampo("totalMulta", valorMulta);
            objReembolsoEmissivo.addCampo("valorDevolver", valorDevolver);

            objReembolsoEmissivo.addCampo("motivo", motivo);
            // Every saved refund gets idPessoa "0".
            objReembolsoEmissivo.addCampo("idPessoa", "0");

            // An id above zero means the record exists: the update is limited to that row by the
            // where clause and the same id is returned; zero or a negative id falls through to an
            // insert.
            if (idReembolsosEmissivo > 0)
            {
                objReembolsoEmissivo.addWhere("idReembolsosEmissivo", idReembolsosEmissivo);
                objReembolsoEmissivo.Update(idusuarioSession);
                return idReembolsosEmissivo;
            }

            objReembolsoEmissivo.Insert(idusuarioSession);
            // chave is read after Insert, where the base class provides the new row's key.
            return objReembolsoEmissivo.chave;

        }


        /// <summary>
        /// Lists open payable accounts of one creditor/debtor, optionally filtered by passenger
        /// name and title types, each with its balance after payments.
        /// </summary>
        public List<Dictionary<string, object>> ConsultaContasPorPax(string nomePax, string idcliente, string idTpTituloCreditos)
        {
            // Open means naberFech 0, no invoice number and a sale status of null or 0; tpconta 2
            // picks one account type. The balance is vltitulo minus the account's payments, with
            // no payments counted as 0, e.g. 500 with payments of 120 and 80 gives 300; vltitulo2
            // repeats the same value. Date style 103 renders dd/mm/yyyy.
            string sql = @"
                            SELECT
                             (row_number() over (order by c.idvenda desc)) as IdTemporario,
                              c.idvenda,
                              c.idconta,
                              c.idtitulo ,
                              c.idparcela ,
                              c.vltitulo-isnull(
                                (select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) as vltitulo,
                              c.vltitulo-isnull(
                                (select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0)as vltitulo2,
                                convert(varchar(10), c.dtemissao, 103) as dtemissao,
                                dsnfautorizacao as nomePax , 
                                c.dsoperacao, 
                                t.dstipotitulo ,
                                isnull(cre.nTaxaCC,0) as nTaxaCC
                            FROM
                                contas c
                            JOIN tipotitulo t on t.idtipotitulo = c.idtptitulo
                            LEFT OUTER JOIN creditos cre on cre.idTitulo = c.idtitulo 
                            WHERE
                               c.naberFech = 0 and c.nrfatura is null and (c.nsituacaovenda is null or c.nsituacaovenda = 0)
                                AND c.tpconta = 2
		                        AND c.idcreddev = " + ListaInteiros(idcliente) + " ";

            if (!string.IsNullOrEmpty(nomePax))
            {
                // The name matches anywhere in dsnfautorizacao; quotes are escaped, but percent
                // signs or underscores in the name still act as LIKE wildcards.
                sql += " and c.dsnfautorizacao like '%" + EscapaSql(nomePax) + "%' ";
            }

            if (!string.IsNullOrEmpty(idTpTituloCreditos))
            {
                // Accepts a comma-separated list of title type ids, e.g. "3, 5" becomes IN (3,5).
                sql += " and c.idtptitulo IN (" + ListaInteiros(idTpTituloCreditos) + ") ";
            }

            // Orders by the same numbering that builds IdTemporario, so results run from the
            // highest sale id down, matching IdTemporario 1, 2, 3 and so on.
            sql += " order by  (row_number() over (order by c.idvenda desc)) ";

            return executaQuerySqlListDynamic(sql, false, false);
        }

        /// <summary>
        /// Lists the passengers of a sale with their emissive refund data, received refunds and
        /// supplier, optionally narrowed to one emissive refund or one received refund, plus counts
        /// and totals per refund.
        /// </summary>
        public List<Dictionary<string, object>> BuscarReembolsosSolictados(int idVenda, int idReembolsoEmissivo, int idReembolsosRecebidos)
        {
            // The inner derived table is built first and closed later with ") AS t", so the
            // optional filters must be appended before that closing text. In the outer select,
            // qtdeEmissivo counts the sale's passengers tied to the same emissive refund,
            // qtdeRecebidos counts received refunds sharing the group key agrupaReembRecebidos,
            // and sumVlDevolvido sums vldevolver over that refund's payments, NULL when there are
            // none.
            string sql = string.Format(@"
                    SELECT t.*,
                        (select count(vp.idReembolsosEmissivo)
                            from VendaPax vp where vp.idvenda = t.idvenda and vp.idReembolsosEmissivo = t.idReembolsosEmissivo) as qtdeEmissivo,
                        (select count(rr.idreembolso) as qtdeRecebidos
                            from reembolsos_recebidos rr
                            where rr.idvenda = t.idvenda and rr.agrupaReembRecebidos = t.agrupaReembRecebidos) as qtdeRecebidos,
                        (select sum(rep2.vldevolver) 
                            from reembolsos_emissivo_pagamentos rep2 where rep2.idReembolsosEmissivo = t.idReembolsosEmissivo) as sumVlDevolvido
                        FROM
                            ( select 	                           	
                            pax.idVenda, 
                                re.idItem,
                            pax.idVendaPax,	
                            vi.IDSEQITENS as idSeqItens,
                            pax.idSeqPax,      
                            --emissivo
                            re.idReembolsosEmissivo,
                            re.idconta as idcontaReembolso,
                            vm.idCliente, cli.dsRazao as nomeCliente,
                            convert(varchar, re.dtCancelamento, 103) as dtCancelamentoRE,
                            convert(varchar, re.dtVencimento, 103) as dtVencimento,
                            re.motivo,	
                            isnull(re.totalBonus,0) as totalBonus, 
                            isnull(re.totalMulta,0) as totalMulta,
                            isnull(re.totalPromotor,0) as totalPromotor,
                            isnull(re.totalRepasse,0) as totalRepasse,
                            isnull(re.totalResultado,0) as totalResultado,                     
                            isnull(re.totalRav,0) as totalRav,
                            -- isnull(re.valorDevolver,0) as valorDevolver,
                            --re.nFormaPagamento, 
                            REPLACE(REPLACE(ISNULL(pax.dsSobrenome, '') + '/ ' + ISNULL(pax.dsNome, ''), ' MR', ''), ' MRS', '') AS NomePax,       
                            re.idContaBonus,
                            re.idContaPromotor,
                            re.idContaRepasse,        
                            -- recebidos
                                forn.idPessoa as idfornecedor,
                                forn.dsRazao as Fornecedor,
                                rr.idreembolso as idReembolsosRecebidos,                 		
                                convert(varchar, rr.datapagamento, 103) as dtCancelamentoRR,                         
                                isnull(rr.valorrecebido,0) as valorrecebido,
                                isnull(rr.valorrecebidomo,0) as valorrecebidomo,
                                rr.observacao,
                                rr.considerafatura,
                                rr.nfatura,
                                rr.taxacambio,
                                rr.valormulta,
                                rr.idfatagrupada,
                                rr.dsfaturaconferencia,
                                rr.contarecebimento,
                                rr.diferencacambio,
                                rr.idpagamento,
                                rr.idlancamento,
                                rr.idlancamentocpartida,                
                                rr.valorcliente,
                                ct.nmcontacontabil as nomecontarecebimento,
                                ct.dscodcontabil dscodcontabilrecebimento,
                                mo.dssigla as moedacob,
                                pax.agrupaReembRecebidos,
                                --c.idcreddev,
                               -- c.dsnfautorizacao,
                                vm.nsituacao                     
                        from VendaPax pax
                        join VendaMes vm on vm.idVenda = pax.idVenda
                        join VendaItens vi on vi.IDVENDA = vm.idVenda and vi.IDITEM = pax.idItem
                        join pessoas cli on cli.idPessoa = vm.idCliente
                        join pessoas forn on forn.idPessoa = vi.IDFORNECEDOR
                        LEFT OUTER JOIN moedas mo on mo.idmoeda = vi.idmoedacob  
                        LEFT OUTER JOIN reembolsos_emissivo re on re.idVenda = pax.idVenda  and re.idReembolsosEmissivo = pax.idReembolsosEmissivo
                        LEFT OUTER JOIN reembolsos_recebidos rr on rr.idVenda = pax.idVenda  and rr.idVendaPax = pax.idVendaPax
                        left outer join contascontabeis ct on ct.idcontacontabil = rr.contarecebimento    
                       -- left outer join contas c on c.idReembolsoEmissivo = pax.idReembolsosEmissivo
                        where pax.idVenda = {0}", idVenda);

            // Filtering on a column from a left-joined table drops passengers with no matching
            // emissive refund row; zero or less leaves all passengers of the sale.
            if (idReembolsoEmissivo > 0)
            {
                sql += string.Format(" and re.idReembolsosEmissivo = {0} ", idReembolsoEmissivo);
            }

            if (idReembolsosRecebidos > 0)
            {
                // Same effect for received refunds: only passengers with that received refund
                // remain.
                sql += string.Format("  and rr.idreembolso = {0} ", idReembolsosRecebidos);
            }

            sql += ") AS t;";

            return executaQuerySqlListDynamic(sql, false, false);

        }

        /// <summary>
        /// Counts refunded passengers per item sequence for a refund id, which ListaInteiros checks
        /// is numeric; e.g. three passengers on sequence 1 and one on sequence 2 give rows (1, 3)
        /// and (2, 1).
        /// </summary>
        public DataTable getIdSeqItensPorIDReembolso(string idReembolsoEmissivo)
        {
            #region consulta

            string sql = @"select vp.idSeqItens, count(vp.idSeqItens) qtdePaxReembolsados
                            from VendaPax vp 
                            where vp.idReembolsosEmissivo = " + ListaInteiros(idReembolsoEmissivo) + @"
                            group by vp.idSeqItens;";

            #endregion

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Lists the payers of a sale: one set of rows per card with an operator (type CV, ID from
        /// the card entry) and one row for the client (type PS, category CLI, ID from the person),
        /// each with the amounts already paid on REEMBOLSOEMISSIVO accounts.
        /// </summary>
        public DataTable getPaxPagantesPorOperadora(int idvenda)
        {
            #region consulta
            // vlpago and vlpagomo sum payments on the sale's REEMBOLSOEMISSIVO accounts whose
            // creditor/debtor is that operator or the client, 0 when there are none; T-SQL
            // SUBSTRING starting at 0 with length 30 returns at most the first 29 characters. The
            // client row has TaxaAdm 0, TaxaAntec from percTaxaAntecCC (or 0) and nValorCartao
            // from nPagoCreditoLoja; grouping on every column merges identical rows before RowNum
            // numbers them by ID. The sale id fills both placeholders.
            string sql = string.Format(@"
             select *, ROW_NUMBER() OVER (ORDER BY ID) as RowNum from (
                                select ap.tpCategoria, cdv.IdLancamento as ID, 'CV' tipo,
	                                 cdv.IdOperadora as idPessoa , 
	                                 cdv.dscpfcnpj as dscnpjcpf , 
	                                 substring(cdv.dsnome,0,30) as pessoa,
		                             substring(ope.dsRazao,0,30) as Operadora,
 		                             cdv.nTaxaCC TaxaAdm, 
		                             cdv.nTaxaAntecip TaxaAntec,cdv.nValorCartao as nValorCartao,
                                    isnull((select sum(p.nvalor)
			                                    from contas c
			                                    join pagamentos p on p.idconta = c.idconta
			                                    where idvenda = cdv.IdVenda
			                                    and c.idcreddev = ope.idPessoa
			                                    and dsoperacao = 'REEMBOLSOEMISSIVO'),0) as vlpago,
				                    isnull((select sum(p.nvalormo)
			                                    from contas c
			                                    join pagamentos p on p.idconta = c.idconta
			                                    where idvenda = cdv.IdVenda
			                                    and c.idcreddev = ope.idPessoa
			                                    and dsoperacao = 'REEMBOLSOEMISSIVO'),0) as vlpagomo
		                         from CartoesDaVenda cdv 
                                 left outer join AgrupamentoPagamento ap on ap.idagrupamentopagamento=cdv.idagrupamentopagamento
                                 left outer join pessoas ope on ope.idPessoa = cdv.IdOperadora                                       
                                where cdv.idoperadora is not null and cdv.IdVenda = {0}

                        union all

                        select 'CLI' as tpCategoria, p.idPessoa  as ID, 'PS' tipo, 	                         
	                          vm.idcliente as idPessoa, p.dscnpjcpf as dscnpjcpf , 
	                          substring(p.dsRazao,0, 30) as pessoa ,
	                          substring(p.dsRazao,0, 30) as Operadora,
			                  0 as TaxaAdm, 
		                      isnull(vm.percTaxaAntecCC,0) as TaxaAntec,
                              vm.nPagoCreditoLoja as nValorCartao,
                              isnull((select sum(p.nvalor)
			                                    from contas c
			                                    join pagamentos p on p.idconta = c.idconta
			                                    where idvenda = vm.IdVenda
			                                    and c.idcreddev = vm.idCliente
			                                    and dsoperacao = 'REEMBOLSOEMISSIVO'),0) as vlpago,
		                        isnull((select sum(p.nvalormo)
			                                    from contas c
			                                    join pagamentos p on p.idconta = c.idconta
			                                    where idvenda = vm.IdVenda
			                                    and c.idcreddev = vm.idCliente
			                                    and dsoperacao = 'REEMBOLSOEMISSIVO'),0) as vlpagomo
                         from pessoas p 
                         join VendaMes vm on vm.idCliente = p.idPessoa                                          
                        where vm.IdVenda = {1}
                ) as t
                group by tpCategoria, ID, tipo,idPessoa,dscnpjcpf,pessoa,
	            Operadora,taxaAdm,TaxaAntec,nValorCartao,vlpago, vlpagomo; ", idvenda, idvenda);
            #endregion

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Lists the accounts of a sale held by one person that are tied to no card entry, no sale
        /// item and no emissive refund, together with the sale's cancellation and refund fields and
        /// the unit's accounting codes.
        /// </summary>
        public DataTable getContasPessoa(int idVendaReG, int idPessoa)
        {

            #region Consulta
            // Amounts are signed by account type: tpconta 1 is shown as Receber with positive
            // values, any other type as Pagar with values negated, e.g. a 200.00 title of type 2
            // shows -200.00, and TotalPago follows the same sign.
            string sql = string.Format(@" select
	                            co.idvenda,
	                            cli.dsrazao as Operadora,
	                            case co.tpconta when 1 then 'Receber' else 'Pagar' end as TpConta,
	                            co.idParcela,
	                            case co.tpconta when 1 then isnull(CO.VLTITULO, 0) else isnull(CO.VLTITULO *-1,0) end as vlTitulo,
	                            convert(varchar(10),	CO.DTVENCIMENTO,	103) as dtVencimento,
	                            case co.tpconta when 1 then isnull(CO.VLTITULOMO, 0) else isnull(co.vltitulomo *-1, 0) end  AS vlTituloMo,
	                            co.idMoeda,
	                            MO.DSNOME as NomeMoeda,
	                            B.DSBANCO AS Cobranca,
	                            case  co.tpconta when 1 then isnull((SELECT SUM(ISNULL(pg.nvalor, 0)) from Pagamentos Pg where Pg.idconta = co.idconta), 0) 
	                            else isnull(( SELECT SUM(ISNULL(pg.nvalor *-1, 0)) from Pagamentos Pg where Pg.idconta = co.idconta), 0) 
	                            end as TotalPago,
	                            m.idcliente,
	                            cli.dsrazao as NomeCliente,
	                            pa.dsnome as NomeGrupo,
	                            dDataCancelamento,
	                            dsMotivoCancelamento,
	                            isnull(vlMultaFaturado,0) as vlMultaFaturado,
	                            isnull(vlMultaCartao,0) as vlMultaCartao,
	                            isnull(vlDevolverCC,0) as vlDevolverCC,
	                            isnull(vlDevolverLoja,0) as vlDevolverLoja,
	                            m.nSituacao,
	                            m.nFormaPgtoReembolso,
	                            co.idconta,
	                            m.idempresa,
	                            ct.nReembolsoGrupos,
	                            m.dtVectoDevolucao,
	                            m.nParcDevolucao,
	                            m.idPacote,
	                            co.idpartida,
	                            ctb.dsCodContabil,
	                            ctbp.dsCodContabil dsCodContabilReeb,
	                            m.nTotaldaVenda,
	                            ct.nCliente,
	                            ctc.dscodContabil dsCodContabilCliente,
	                            co.idcreddev,
	                            ct.nClienteAntec,
	                            ctante.dscodContabil dscodContabilAntecipado,
                                cv.dsAutorizacao,
	                            cv.dsnome as pagante
                            from contas co
                            left outer join vendames m on m.idvenda = co.idvenda
                            LEFT OUTER JOIN MOEDAS MO ON MO.IDMOEDA = CO.IDMOEDA
                            LEFT OUTER JOIN BANCOS B ON B.IDBANCO = CO.idbanco
                            LEFT OUTER join cartoesdavenda cv on cv.IdLancamento = co.idcartoesdavenda and cv.idoperadora is null
                            left outer join pessoas cli on cli.idpessoa = m.idcliente
                            left outer join pacotes pa on pa.idpacote = m.idpacote
                            left outer join parametroscontabeis ct on ct.idunidade = m.idempresa
                            left outer join contascontabeis ctb on ctb.idcontacontabil = co.idpartida 
                            left outer join contascontabeis ctbp on ctbp.idcontacontabil = ct.nReembolsoGrupos
                            left outer join contascontabeis ctc on ctc.idcontacontabil = ct.nCliente
                            left outer join contascontabeis ctante on ctante.idcontacontabil = ct.nClienteAntec
                            where
	                            co.idcartoesdavenda is null
	                            and co.idseqitens is null
	                            and co.idReembolsoEmissivo is null
	                            and m.idvenda = {0} and co.idcreddev = {1}", idVendaReG, idPessoa);
            #endregion

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Lists the card entries of a sale for one operator with their accounts, using the same
        /// columns and sign rules as getContasPessoa but with the card operator's name as
        /// Operadora.
        /// </summary>
        public DataTable getContasOperadora(int idVendaReG, int idPessoa)
        {

            #region Consulta
            // The query starts from the card entries and left-joins contas, so a card entry
            // without any account still appears with null account columns, because the null test
            // on idReembolsoEmissivo also passes for those rows.
            string sql = string.Format(@" select
	                            cv.idvenda,
	                            case when cv.idoperadora is null then 'LOJA' else o.dsrazao END as Operadora,
	                            case co.tpconta when 1 then 'Receber' else 'Pagar' end as TpConta,
	                            co.idParcela,
	                            case co.tpconta when 1 then isnull(CO.VLTITULO, 0) else isnull(CO.VLTITULO *-1, 0) end as vlTitulo,
	                            convert(varchar(10),	CO.DTVENCIMENTO,	103) as dtVencimento,
	                            case co.tpconta when 1 then isnull(CO.VLTITULOMO, 0) else isnull(co.vltitulomo *-1, 0) end AS vlTituloMo,
	                            co.idMoeda,
	                            MO.DSNOME as NomeMoeda,
	                            B.DSBANCO AS Cobranca,
	                            case co.tpconta when 1 then isnull((SELECT SUM(ISNULL(pg.nvalor, 0)) from Pagamentos Pg where Pg.idconta = co.idconta), 0)
	                            else isnull(( 	SELECT SUM(ISNULL(pg.nvalor *-1, 0)) from Pagamentos Pg  where Pg.idconta = co.idconta), 0)	
	                            end as TotalPago,
	                            m.idcliente,
	                            cli.dsrazao as NomePessoa,
	                            pa.dsnome as NomeGrupo,
	                            dDataCancelamento,
	                            dsMotivoCancelamento,
	                            isnull(vlMultaFaturado,0) as vlMultaFaturado,
	                            isnull(vlMultaCartao,0) as vlMultaCartao,
	                            isnull(vlDevolverCC,0) as vlDevolverCC,
	                            isnull(vlDevolverLoja,0) as vlDevolverLoja,
	                            m.nSituacao,
	                            m.nFormaPgtoReembolso,
	                            co.idconta,
	                            m.idempresa,
	                            ct.nReembolsoGrupos,
	                            m.dtVectoDevolucao,
	                            m.nParcDevolucao,
	                            m.idPacote,
	                            co.idpartida,
	                            ctb.dsCodContabil,
	                            ctbp.dsCodContabil dsCodContabilReeb,
	                            m.nTotaldaVenda,
	                            ct.nCliente,
	                            ctc.dscodContabil dsCodContabilCliente,
	                            co.idcreddev,
	                            ct.nClienteAntec,
	                            ctante.dscodContabil dscodContabilAntecipado,
                                cv.dsAutorizacao,
	                            cv.dsnome as pagante
                            from cartoesdavenda cv
                            left outer join contas co on cv.IdLancamento = co.idcartoesdavenda
                            LEFT OUTER JOIN MOEDAS MO ON MO.IDMOEDA = CO.IDMOEDA
                            LEFT OUTER JOIN BANCOS B ON B.IDBANCO = CO.idbanco
                            left outer join pessoas o on o.idpessoa = cv.idoperadora
                            left outer join vendames m on m.idvenda = cv.idvenda
                            left outer join pessoas cli on cli.idpessoa = m.idcliente
                            left outer join pacotes pa on pa.idpacote = m.idpacote
                            left outer join parametroscontabeis ct on ct.idunidade = m.idempresa
                            left outer join contascontabeis ctb on ctb.idcontacontabil = co.idpartida
                            left outer join contascontabeis ctc on ctc.idcontacontabil = ct.nCliente
                            left outer join contascontabeis ctbp on ctbp.idcontacontabil = ct.nReembolsoGrupos
                            left outer join contascontabeis ctante on ctante.idcontacontabil = ct.nClienteAntec
                            where
                             co.idReembolsoEmissivo is null
                            and	m.idvenda = {0}
                            and cv.idoperadora = {1}", idVendaReG, idPessoa);
            #endregion

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Returns the passengers of one sale and item sequence that already carry an emissive
        /// refund id, so an empty table means none of them has one; both ids must be single
        /// integers, which ListaInteiros checks.
        /// </summary>
        public DataTable verificaSeIdItemTemReembolso(string idvenda, string idSeqItens)
        {
            // isnull(..., 0) > 0 treats a missing refund id as none. The refund joins only widen
            // each row, so a passenger with several matching received-refund rows appears once per
            // match.
            string sql = @"select
	                            pax.idVenda,
	                            pax.idVendaPax,
	                            pax.idSeqItens,
	                            pax.idSeqPax	
                            FROM VendaPax AS pax
                            LEFT OUTER JOIN VendaItens AS item ON pax.IDITEM = item.IDITEM
                            LEFT OUTER JOIN reembolsos_emissivo re on re.idVenda = pax.idVenda  and re.idReembolsosEmissivo = pax.idReembolsosEmissivo
                            LEFT OUTER JOIN reembolsos_recebidos rr on rr.idVenda = pax.idVenda  and rr.idVendaPax = pax.idVendaPax                         
                            WHERE pax.idVenda = " + ListaInteiros(idvenda) + " and pax.idSeqItens = " + ListaInteiros(idSeqItens) + " and isnull(pax.idReembolsosEmissivo,0) > 0";

            return executaQuerySql(sql, false);
        }
    }
}
