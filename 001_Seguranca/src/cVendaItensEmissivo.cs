using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Seguranca
{
    /// <summary>
    /// The items of a sale (table vendaitens), as the emissive sales use them: one row per service
    /// sold (IDSEQITENS is its sequence in the sale), with its values in the supplier's currency
    /// (the MO columns) and in local currency.
    /// </summary>
    public class cVendaItensEmissivo : cGeradorSql
    {
        public cVendaItensEmissivo() : base("vendaitens") { }
        public cVendaItensEmissivo(SqlTransaction ttransacao) : base("vendaitens")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #region Atributos

        [Atributo(IsPk = true)]
        public int IDITEM { get; set; }
        public decimal COLCHAO { get; set; }
        public decimal COLCHAOMO { get; set; }
        public DateTime DDATAEMISSAOITEM { get; set; }
        public DateTime DDATAIN { get; set; }
        public DateTime DDATAOUT { get; set; }
        public DateTime DDATARESERVA { get; set; }
        public string DSCIDADEPRESTADOR { get; set; }
        public string DSDESCRICAO1 { get; set; }
        public string DSDESTINOHOTEL { get; set; }
        public string DSDESTINOS { get; set; }
        public string DSLOCALIZADORHOTEL { get; set; }
        public string DSNOMEPRESTADOR { get; set; }
        public string DSOBSINTERNA { get; set; }
        public string DSORDEMCOMPRA { get; set; }
        public string DSORIGEM { get; set; }
        public string DSREGIME { get; set; }
        public string DSTAXABRL { get; set; }
        public string DSTIPOAPARTAMENTO { get; set; }
        public DateTime DVENCIMENTOFORNECEDOR { get; set; }
        public DateTime DVENCIMENTOPROMOTOR { get; set; }
        public int FREE { get; set; }
        [Atributo(IsFk = true)]
        public int IDCATEGORIACOMISSAO { get; set; }
        [Atributo(IsFk = true)]
        public int idEmissorItem { get; set; }
        [Atributo(IsFk = true)]
        public int IDFATCOMISSAO { get; set; }
        [Atributo(IsFk = true)]
        public int IDFORNECEDOR { get; set; }
        public string IDINFOTRAVEL { get; set; }
        public int IDMOEDA { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDACOB { get; set; }
        [Atributo(IsFk = true)]
        public int IDPRESTADOR { get; set; }
        public int IDSEQITENS { get; set; }
        [Atributo(IsFk = true)]
        public int IDSERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int IDSTATUSSERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int IDTARIFASERVICO { get; set; }
        public int IDVENDA { get; set; }
        public decimal NADICBONUS { get; set; }
        public decimal NADICBONUSMO { get; set; }
        public decimal NADICDESPESA { get; set; }
        public decimal NADICDESPESAMO { get; set; }
        public decimal NADICEXTRAS { get; set; }
        public decimal NADICEXTRASLUCRO { get; set; }
        public decimal NADICEXTRASLUCROMO { get; set; }
        public decimal NADICEXTRASMO { get; set; }
        public decimal NADICLUCRO { get; set; }
        public decimal NADICLUCROMO { get; set; }
        public int NADT { get; set; }
        public decimal NBASECOMISSAO { get; set; }
        public decimal NBASECOMISSAOMO { get; set; }
        public decimal NBASEREPASSE { get; set; }
        public decimal NBASEREPASSEMO { get; set; }
        public decimal NCAMBIOCLIENTE { get; set; }
        public decimal NCAMBIOFORNECEDOR { get; set; }
        public int NCHD { get; set; }
        public int NCOLO { get; set; }
        public decimal NCOMISSAOEMISSOR { get; set; }
        public decimal NCOMISSAOEMISSORMO { get; set; }
        public decimal NCOMISSAOEMPRESA { get; set; }
        public decimal NCOMISSAOEMPRESAMO { get; set; }
        public decimal NCOMISSAONORMAL { get; set; }
        public decimal NCOMISSAONORMALCOB { get; set; }
        public decimal NCOMISSAONORMALMO { get; set; }
        public decimal NCOMISSAONORMALREPASSE { get; set; }
        public decimal NCOMISSAONORMALREPASSEMO { get; set; }
        public decimal NCOMISSAOOVER { get; set; }
        public decimal NCOMISSAOOVERCOB { get; set; }
        public decimal NCOMISSAOOVERMO { get; set; }
        public decimal NCOMISSAOOVERREPASSE { get; set; }
        public decimal NCOMISSAOOVERREPASSEMO { get; set; }
        public decimal NCOMISSAOPROMOTOR { get; set; }
        public decimal NCOMISSAOPROMOTORMO { get; set; }
        public decimal NCOMISSAOREMARCREPASSE { get; set; }
        public decimal NCOMISSAOREMARCREPASSEMO { get; set; }
        public decimal NCOMISSAOREPASSE { get; set; }
        public decimal NCOMISSAOREPASSEMO { get; set; }
        public decimal NDIFERENCACAMBIOMO { get; set; }
        public decimal NETCLIENTE { get; set; }
        public decimal NETCLIENTEMO { get; set; }
        public int NFORMALANCAMENTO { get; set; }
        public int NFORMAPAGAMENTO { get; set; }
        public string NIMPORTADORVENDA { get; set; }
        public decimal NLUCROVENDA { get; set; }
        public decimal NLUCROVENDAMO { get; set; }
        public decimal NMARKUP { get; set; }
        public int NMIDADE { get; set; }
        public int NNOITES { get; set; }
        public decimal NOUTRASTAXAS { get; set; }
        public decimal NOUTRASTAXASCOB { get; set; }
        public decimal NOUTRASTAXASMO { get; set; }
        public decimal NPAGODIRETO { get; set; }
        public decimal NPAGODIRETOMO { get; set; }
        public decimal NPAGOOUTROS { get; set; }
        public decimal NPAGOOUTROSMO { get; set; }
        public int NPAX { get; set; }
        public decimal NPERCOMISSAO { get; set; }
        public decimal NPERCOMISSAOREPASSE { get; set; }
        public decimal NPERDESCONTO { get; set; }
        public decimal NPEREMISSOR { get; set; }
        public decimal NPERIOF { get; set; }
        public decimal NPERIRRF { get; set; }
        public decimal NPEROVER { get; set; }
        public decimal NPEROVERREPASSE { get; set; }
        public decimal NPERPROMOTOR { get; set; }
        public int NQUANTIDADE { get; set; }
        public decimal NRAV { get; set; }
        public decimal NRAVMO { get; set; }
        public decimal NSEGUROS { get; set; }
        public decimal NSEGUROSCOB { get; set; }
        public decimal NSEGUROSMO { get; set; }
        public decimal NTARIFA { get; set; }
        public decimal NTARIFACOB { get; set; }
        public decimal NTARIFAMO { get; set; }
        public decimal NTARIFANET { get; set; }
        public decimal NTARIFANETADTBASE { get; set; }
        public decimal NTARIFANETCHDBASE { get; set; }
        public decimal NTARIFANETCOB { get; set; }
        public decimal NTARIFANETCOLOBASE { get; set; }
        public decimal NTARIFANETMIBASE { get; set; }
        public decimal NTARIFANETMO { get; set; }
        public decimal NTARIFANETREDBASE { get; set; }
        public decimal NTAXAANTECCCEMPRESA { get; set; }
        public decimal NTAXAANTECCCEMPRESAMO { get; set; }
        public decimal NTAXACCCF { get; set; }
        public decimal NTAXACCCFCOB { get; set; }
        public decimal NTAXACCCFMO { get; set; }
        public decimal NTAXACCEMPRESA { get; set; }
        public decimal NTAXACCEMPRESAMO { get; set; }
        public decimal NTAXACREDITOSMO { get; set; }
        public decimal NTAXADU { get; set; }
        public decimal NTAXADUCOB { get; set; }
        public decimal NTAXADUMO { get; set; }
        public decimal NTAXAEMBARQUE { get; set; }
        public decimal NTAXAEMBARQUECOB { get; set; }
        public decimal NTAXAEMBARQUEMO { get; set; }
        public decimal NTAXAPROVISAO { get; set; }
        public decimal NTAXAPROVISAOMO { get; set; }
        public decimal NTOTALDESCONTO { get; set; }
        public decimal NTOTALDESCONTOMO { get; set; }
        public decimal NTOTALITEM { get; set; }
        public decimal NTOTALITEMMO { get; set; }
        public decimal NTOTALNET { get; set; }
        public decimal NTOTALNETCOB { get; set; }
        public decimal NTOTALNETMO { get; set; }
        public decimal NVALORDESCONTO { get; set; }
        public decimal NVALORDESCONTOMO { get; set; }
        public decimal NVALORIOF { get; set; }
        public decimal NVALORIOFMO { get; set; }
        public decimal NVALORIRRF { get; set; }
        public decimal NVALORIRRFMO { get; set; }
        public string ondegravouitem { get; set; }
        public int RED { get; set; }
        public decimal TAXAMARKUP { get; set; }
        public string TIPOVENDA { get; set; }
        public decimal VLESTACIONAMENTO { get; set; }
        public decimal VLESTACIONAMENTOMO { get; set; }
        public decimal VLGUIA { get; set; }
        public decimal VLGUIAMO { get; set; }
        public decimal VLPARADA { get; set; }
        public decimal VLRESGATE { get; set; }
        public string WOOBAID { get; set; }
        public decimal NVALORDESCONTOAUTORIZADO { get; set; }
        #endregion

        #region Itens da venda

        /// <summary>The sale's items in sequence order.</summary>
        public DataTable getItensDaVendas(int idVenda)
        {
            return executaQuerySql("SELECT * FROM vendaitens WHERE IDVENDA = @venda ORDER BY IDSEQITENS", false, new SqlParameter("@venda", idVenda));
        }

        /// <summary>
        /// The sale's items with every column (names in any case), as the API maps them onto its
        /// typed fields: a NULL comes as its column type's default (0, 0001-01-01) or, for text, null.
        /// </summary>
        public List<Dictionary<string, dynamic>> getVendaItensAPI(object idVenda, bool fechaConexao = false)
        {
            return executaQuerySql("SELECT * FROM vendaitens WHERE IDVENDA = @venda ORDER BY IDSEQITENS", fechaConexao, new SqlParameter("@venda", Convert.ToInt32(idVenda)))
                .Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName,
                    c => (dynamic)(r[c] != DBNull.Value ? r[c] : c.DataType.IsValueType ? Activator.CreateInstance(c.DataType) : null), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>The IDITEM of the sale's item with this sequence; 0 when there is none.</summary>
        public int BuscarIdItem(int idVenda, int idSeqItens)
        {
            object id = executaEscalar("SELECT IDITEM FROM vendaitens WHERE IDVENDA = @venda AND IDSEQITENS = @seq", false,
                new SqlParameter("@venda", idVenda), new SqlParameter("@seq", idSeqItens));
            return id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
        }

        /// <summary>The highest item sequence of the sale (0 when it has no items).</summary>
        public int BuscarSequenciaDeItens(int idVenda)
        {
            return Convert.ToInt32(executaEscalar("SELECT ISNULL(MAX(IDSEQITENS), 0) FROM vendaitens WHERE IDVENDA = @venda", false, new SqlParameter("@venda", idVenda)));
        }

        /// <summary>The item's currency, loaded (rates and conversion operators).</summary>
        public cMoeda getMoedaItem()
        {
            cMoeda moeda = new cMoeda(trasacao);
            moeda.addWhere("IdMoeda", IDMOEDA);
            moeda.CarregarObj();
            return moeda;
        }

        #endregion

        #region Provisões

        /// <summary>
        /// Provision of an emissive item: nTaxaProvisaoEmiss percent of the item's discounted fare
        /// times quantity, for sales issued on or after inicioimposto (a date); none before it.
        /// </summary>
        public decimal calcularReservaProvisaoEmissivo(decimal totalVenda, decimal nTaxaProvisaoEmiss, DateTime dtEmissao, string inicioimposto)
        {
            DateTime inicio;
            if (!string.IsNullOrEmpty(inicioimposto) && DateTime.TryParse(inicioimposto, out inicio) && dtEmissao.Date < inicio.Date)
                return 0;
            return Math.Round(totalVenda * nTaxaProvisaoEmiss / 100, 2);
        }

        /// <summary>
        /// Provision of a receptive item, a percentage of its total: nTaxaProvisaoRecepTodas (any
        /// sale) when set, else the unit's nTaxaProvisaoRecep; affiliate bookings (importer "AF...")
        /// use nTaxaProvisaoRecepAfiliadosII and other imported ones nTaxaProvisaoRecepTodasII when
        /// set; invoiced items (TIPOVENDA "FATURADO") use nTaxaProvisaoRecepFaturadasII when set,
        /// plus the unit's anticipation rate of invoiced sales (nAntecVendasFaturadas).
        /// </summary>
        public decimal calcularReservaProvisaoReceptivo(string nimportadorvenda, decimal totalItem, DateTime dataReserva, decimal nTaxaProvisaoRecep,
            decimal nAntecVendasFaturadas, string tipoVenda, decimal nTaxaProvisaoRecepAfiliadosII, decimal nTaxaProvisaoRecepTodas,
            decimal nTaxaProvisaoRecepTodasII, decimal nTaxaProvisaoRecepFaturadasII)
        {
            decimal taxa = nTaxaProvisaoRecepTodas > 0 ? nTaxaProvisaoRecepTodas : nTaxaProvisaoRecep;
            string importador = nimportadorvenda ?? "";
            if (importador.StartsWith("AF", StringComparison.OrdinalIgnoreCase) && nTaxaProvisaoRecepAfiliadosII > 0)
                taxa = nTaxaProvisaoRecepAfiliadosII;
            else if (importador != "" && nTaxaProvisaoRecepTodasII > 0)
                taxa = nTaxaProvisaoRecepTodasII;
            if (string.Equals(tipoVenda, "FATURADO", StringComparison.OrdinalIgnoreCase))
                taxa = (nTaxaProvisaoRecepFaturadasII > 0 ? nTaxaProvisaoRecepFaturadasII : taxa) + nAntecVendasFaturadas;
            return Math.Round(totalItem * taxa / 100, 2);
        }

        #endregion

        #region Reservas importadas

        /// <summary>Items of active sales (not cancelled) that hold this portal locator (IDVENDA, IDITEM, IDSEQITENS).</summary>
        public List<Dictionary<string, object>> ValidarLocazador(string localizador)
        {
            return lista(@"SELECT vi.IDVENDA, vi.IDITEM, vi.IDSEQITENS, vi.NIMPORTADORVENDA FROM vendaitens vi JOIN vendames vm ON vm.idVenda = vi.IDVENDA
                           WHERE vm.nSituacao <> 3 AND vi.NIMPORTADORVENDA = @loc", false, new SqlParameter("@loc", localizador ?? ""));
        }

        /// <summary>True when an active sale already holds this portal locator.</summary>
        public bool ValidarLocalizadorPortal(object localizador, bool fechaConexao = false)
        {
            object n = executaEscalar(@"SELECT COUNT(1) FROM vendaitens vi JOIN vendames vm ON vm.idVenda = vi.IDVENDA
                                        WHERE vm.nSituacao <> 3 AND vi.NIMPORTADORVENDA = @loc", fechaConexao, new SqlParameter("@loc", Convert.ToString(localizador)));
            return Convert.ToInt32(n) > 0;
        }

        /// <summary>
        /// The supplier of the hotel items already sold under this hotel locator (the part after
        /// the "-" of an OMNIBEES locator): Id and Nome; empty when there is none.
        /// </summary>
        public Dictionary<string, dynamic> BuscarFornecedorHotelPorLoc(string identificador, bool fechaConexao = false)
        {
            DataTable dt = executaQuerySql(@"SELECT TOP 1 p.idPessoa AS Id, p.dsRazao AS Nome FROM vendaitens vi JOIN pessoas p ON p.idPessoa = vi.IDFORNECEDOR
                                             WHERE vi.DSLOCALIZADORHOTEL = @loc OR vi.DSLOCALIZADORHOTEL LIKE '%-' + @loc ORDER BY vi.IDITEM DESC", fechaConexao,
                new SqlParameter("@loc", identificador ?? ""));
            var resultado = new Dictionary<string, dynamic>(StringComparer.OrdinalIgnoreCase);
            if (dt.Rows.Count > 0)
                foreach (DataColumn c in dt.Columns)
                    resultado[c.ColumnName] = dt.Rows[0][c] == DBNull.Value ? null : dt.Rows[0][c];
            return resultado;
        }

        /// <summary>
        /// Bookings not imported yet. reservas is either the INSERTs of the caller's list into a
        /// temporary table (#temp_reservas...) or one locator: a list gives the bookings (reserva)
        /// that no active sale holds (venda and situacao empty); one locator gives it with the sale
        /// (venda) and situation (situacao) that hold it, if any. Locators match with or without
        /// their two-letter portal prefix. The connection is closed afterwards (its callers keep
        /// no transaction open on it).
        /// </summary>
        public List<Dictionary<string, string>> SelecionarReservasNaoImportadas(string reservas, string tipoImportacao)
        {
            return SelecionarReservasNaoImportadas(reservas, tipoImportacao, true)
                .Select(d => d.ToDictionary(k => k.Key, k => Convert.ToString(k.Value), StringComparer.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>SelecionarReservasNaoImportadas with the values as they come from the database.</summary>
        public List<Dictionary<string, object>> SelecionarReservasNaoImportadas(string reservas, string tipoImportacao, bool fechaConexao)
        {
            const string importada = @"SELECT TOP 1 {0} FROM vendaitens vi JOIN vendames vm ON vm.idVenda = vi.IDVENDA
                                       WHERE vm.nSituacao <> 3 AND (vi.NIMPORTADORVENDA = {1} OR SUBSTRING(vi.NIMPORTADORVENDA, 3, 50) = {1}) ORDER BY vi.IDVENDA DESC";
            Match tabela = Regex.Match(reservas ?? "", @"insert\s+into\s+(#\w+)", RegexOptions.IgnoreCase);
            if (!tabela.Success)
            {
                string sqlUma = "SELECT @reserva AS reserva, (" + string.Format(importada, "vi.IDVENDA", "@reserva") + ") AS venda, ("
                    + string.Format(importada, "vm.nSituacao", "@reserva") + ") AS situacao";
                return lista(sqlUma, fechaConexao, new SqlParameter("@reserva", (reservas ?? "").Trim()));
            }
            string temporaria = tabela.Groups[1].Value;
            executaNaoQuery("CREATE TABLE " + temporaria + " (reserva VARCHAR(50) NOT NULL)", false);
            executaNaoQuery(reservas, false);
            string sql = "SELECT DISTINCT t.reserva, NULL AS venda, NULL AS situacao FROM " + temporaria + " t WHERE NOT EXISTS (" + string.Format(importada, "1", "t.reserva") + ") ORDER BY t.reserva";
            var resultado = lista(sql, false);
            executaNaoQuery("DROP TABLE " + temporaria, fechaConexao);
            return resultado;
        }

        /// <summary>
        /// Wooba bookings not imported yet: localizadores is the INSERTs of the list into
        /// #temp_localizadores (localizador as the sale's importer, "WB-" and the locator, woobaid,
        /// emissao); the locators that no active sale holds, once each (a locator's transactions
        /// make one sale), as Wooba gives them.
        /// </summary>
        public List<Dictionary<string, object>> SelecionarReservasNãoImportadas(string localizadores)
        {
            executaNaoQuery("CREATE TABLE #temp_localizadores (localizador VARCHAR(50), woobaid VARCHAR(50), emissao DATETIME)", false);
            if (!string.IsNullOrWhiteSpace(localizadores))
                executaNaoQuery(localizadores, false);
            var resultado = lista(@"SELECT SUBSTRING(t.localizador, 4, 50) AS localizador, MIN(t.woobaid) AS woobaid, MIN(t.emissao) AS emissao FROM #temp_localizadores t
                                    WHERE NOT EXISTS (SELECT 1 FROM vendaitens vi JOIN vendames vm ON vm.idVenda = vi.IDVENDA
                                                      WHERE vm.nSituacao <> 3 AND vi.NIMPORTADORVENDA = t.localizador)
                                    GROUP BY t.localizador ORDER BY MIN(t.emissao), t.localizador", false);
            executaNaoQuery("DROP TABLE #temp_localizadores", false);
            return resultado;
        }

        /// <summary>The Wooba locator as a booking to import (localizador) when no active sale holds it (as "WB-" and the locator); empty when one does.</summary>
        public List<Dictionary<string, object>> ValidarLocalizadorImportado(string localizador)
        {
            return lista(@"SELECT @loc AS localizador WHERE NOT EXISTS (SELECT 1 FROM vendaitens vi JOIN vendames vm ON vm.idVenda = vi.IDVENDA
                                                                        WHERE vm.nSituacao <> 3 AND vi.NIMPORTADORVENDA = 'WB-' + @loc)", false,
                new SqlParameter("@loc", localizador ?? ""));
        }

        /// <summary>
        /// The sales that imported these locators (localizador, venda, situacao, emissao), issued on
        /// or after dataEmissao (any day when it is not given); insertTemp may add more locators
        /// through INSERTs into #temp_ReservasWooba (localizador).
        /// </summary>
        public List<Dictionary<string, object>> MontarVendaImportada(List<string> localizador, string dataEmissao, string insertTemp = "")
        {
            executaNaoQuery("CREATE TABLE #temp_ReservasWooba (localizador VARCHAR(50))", false);
            if (!string.IsNullOrWhiteSpace(insertTemp))
                executaNaoQuery(insertTemp, false);
            var parametros = new List<SqlParameter> { new SqlParameter("@emissao", string.IsNullOrEmpty(dataEmissao) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : Convert.ToDateTime(dataEmissao)) };
            var nomes = new List<string>();
            foreach (string loc in localizador ?? new List<string>())
            {
                nomes.Add("@l" + nomes.Count);
                parametros.Add(new SqlParameter(nomes[nomes.Count - 1], loc ?? ""));
            }
            string filtro = "vi.NIMPORTADORVENDA IN (SELECT localizador FROM #temp_ReservasWooba)" + (nomes.Count > 0 ? " OR vi.NIMPORTADORVENDA IN (" + string.Join(", ", nomes) + ")" : "");
            var resultado = lista(@"SELECT DISTINCT vi.NIMPORTADORVENDA AS localizador, vi.IDVENDA AS venda, vm.nSituacao AS situacao, vm.dDataEmissao AS emissao
                                    FROM vendaitens vi JOIN vendames vm ON vm.idVenda = vi.IDVENDA
                                    WHERE vm.dDataEmissao >= @emissao AND (" + filtro + ") ORDER BY vi.IDVENDA", false, parametros.ToArray());
            executaNaoQuery("DROP TABLE #temp_ReservasWooba", true);   // its callers keep no hold of the connection
            return resultado;
        }

        #endregion

        private List<Dictionary<string, object>> lista(string sql, bool fechaConexao, params SqlParameter[] parametros)
        {
            return executaQuerySql(sql, fechaConexao, parametros).Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? null : r[c], StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
