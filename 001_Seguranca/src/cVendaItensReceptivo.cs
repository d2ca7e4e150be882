using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// The items of a sale (table vendaitens) as the receptive sales use them: a service with its
    /// tariff per passenger type (ADT adult, CHD child, COLO infant, MIDADE senior, RED reduced,
    /// FREE), the discounts per type and the presentation date and time.
    /// </summary>
    public class cVendaItensReceptivo : cGeradorSql
    {
        public cVendaItensReceptivo() : base("vendaitens") { }
        public cVendaItensReceptivo(SqlTransaction ttransacao) : base("vendaitens")
        {
            // With a transaction, the object uses that transaction's connection, so it sees
            // uncommitted changes made earlier in the same transaction. A null transaction keeps
            // the default connection.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #region Atributos

        [Atributo(IsPk = true)]
        public int IDITEM { get; set; }
        public DateTime DATAAPRESENTACAO { get; set; }
        public DateTime DDATAEMISSAOITEM { get; set; }
        public DateTime DDATAIN { get; set; }
        public DateTime DDATAOUT { get; set; }
        public DateTime DDATARESERVA { get; set; }
        public string DSCIDADEPRESTADOR { get; set; }
        public string DSDESCRICAO1 { get; set; }
        public string DSDESCRICAO2 { get; set; }
        public string DSDESTINOHOTEL { get; set; }
        public string DSDESTINOS { get; set; }
        public string DSHORAIN { get; set; }
        public string DSLOCALIZADORHOTEL { get; set; }
        public string DSNOMEPRESTADOR { get; set; }
        public string DSORIGEM { get; set; }
        public string DSREGIME { get; set; }
        public string DSRESERVA { get; set; }
        public string DSSERVICO { get; set; }
        public string DSTAXABRL { get; set; }
        public string DSTIPOAPARTAMENTO { get; set; }
        public DateTime DVENCIMENTOFORNECEDOR { get; set; }
        public int flaplicativo { get; set; }
        public int FREE { get; set; }
        public string HORAAPRESENTACAO { get; set; }
        [Atributo(IsFk = true)]
        public int IDCATEGORIACOMISSAO { get; set; }
        [Atributo(IsFk = true)]
        public int idEmissorItem { get; set; }
        [Atributo(IsFk = true)]
        public int IDFORNECEDOR { get; set; }
        [Atributo(IsFk = true)]
        public int IDGUIA { get; set; }
        [Atributo(IsFk = true)]
        public int IDHOTELITEM { get; set; }
        [Atributo(IsFk = true)]
        public int IDLEADSPDV { get; set; }
        public int IDMOEDA { get; set; }
        [Atributo(IsFk = true)]
        public int IDMOEDACOB { get; set; }
        public int IDMOEDANET { get; set; }
        [Atributo(IsFk = true)]
        public int idMotorista { get; set; }
        [Atributo(IsFk = true)]
        public int idPacoteItem { get; set; }
        [Atributo(IsFk = true)]
        public int IDPRESTADOR { get; set; }
        [Atributo(IsFk = true)]
        public int idProdutoAfiliados { get; set; }
        [Atributo(IsFk = true)]
        public int IDPROMOTORITEM { get; set; }
        [Atributo(IsFk = true)]
        public int idReserva { get; set; }
        [Atributo(IsFk = true)]
        public int idReservaAfiliados { get; set; }
        public int IDSEQITENS { get; set; }
        [Atributo(IsFk = true)]
        public int IDSERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int IDSTATUSSERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int IDTARIFASERVICO { get; set; }
        [Atributo(IsFk = true)]
        public int IDTIPOTARIFARIO { get; set; }
        [Atributo(IsFk = true)]
        public int idTipoTransfer { get; set; }
        [Atributo(IsFk = true)]
        public int IDUNIDADE { get; set; }
        public int IDVENDA { get; set; }
        public decimal NADICBONUS { get; set; }
        public decimal NADICBONUSMO { get; set; }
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
        public decimal NCOMISSAOEMPRESACOB { get; set; }
        public decimal NCOMISSAOEMPRESAMO { get; set; }
        public decimal NCOMISSAONORMAL { get; set; }
        public decimal NCOMISSAONORMALCOB { get; set; }
        public decimal NCOMISSAONORMALMO { get; set; }
        public decimal NCOMISSAONORMALREPASSE { get; set; }
        public decimal NCOMISSAONORMALREPASSEMO { get; set; }
        public decimal NCOMISSAOOVER { get; set; }
        public decimal NCOMISSAOOVERCOB { get; set; }
        public decimal NCOMISSAOOVERMO { get; set; }
        public decimal NCOMISSAOPROMOTOR { get; set; }
        public decimal NCOMISSAOREMARCREPASSE { get; set; }
        public decimal NCOMISSAOREMARCREPASSEMO { get; set; }
        public decimal NCOMISSAOREPASSE { get; set; }
        public decimal NCOMISSAOREPASSEMO { get; set; }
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
        public decimal NOUTRASTAXASCOB { get; set; }
        public decimal NPAGOOUTROS { get; set; }
        public decimal NPAGOOUTROSMO { get; set; }
        public int NPAX { get; set; }
        public decimal NPERCOMISSAO { get; set; }
        public decimal NPERCOMISSAOREPASSE { get; set; }
        public decimal NPERDESCONTO { get; set; }
        public decimal NPEREMISSOR { get; set; }
        public decimal NPERIRRF { get; set; }
        public decimal NPERORIGINAL { get; set; }
        public int NQUANTIDADE { get; set; }
        public decimal NRAV { get; set; }
        public decimal NRAVMO { get; set; }
        public decimal NSEGUROSCOB { get; set; }
        public decimal NTARIFA { get; set; }
        public decimal NTARIFAADT { get; set; }
        public decimal NTARIFAADTMO { get; set; }
        public decimal NTARIFACHD { get; set; }
        public decimal NTARIFACHDMO { get; set; }
        public decimal NTARIFACOB { get; set; }
        public decimal NTARIFACOLO { get; set; }
        public decimal NTARIFACOLOMO { get; set; }
        public decimal NTARIFAMIDADE { get; set; }
        public decimal NTARIFAMIDADEMO { get; set; }
        public decimal NTARIFAMO { get; set; }
        public decimal NTARIFANET { get; set; }
        public decimal NTARIFANETADT { get; set; }
        public decimal NTARIFANETADTBASE { get; set; }
        public decimal NTARIFANETADTBASEMO { get; set; }
        public decimal NTARIFANETADTMO { get; set; }
        public decimal NTARIFANETCHD { get; set; }
        public decimal NTARIFANETCHDBASE { get; set; }
        public decimal NTARIFANETCHDBASEMO { get; set; }
        public decimal NTARIFANETCHDMO { get; set; }
        public decimal NTARIFANETCOB { get; set; }
        public decimal NTARIFANETCOLO { get; set; }
        public decimal NTARIFANETCOLOBASE { get; set; }
        public decimal NTARIFANETCOLOBASEMO { get; set; }
        public decimal NTARIFANETCOLOMO { get; set; }
        public decimal NTARIFANETFREE { get; set; }
        public decimal NTARIFANETFREEMO { get; set; }
        public decimal NTARIFANETMIBASE { get; set; }
        public decimal NTARIFANETMIBASEMO { get; set; }
        public decimal NTARIFANETMIDADE { get; set; }
        public decimal NTARIFANETMIDADEMO { get; set; }
        public decimal NTARIFANETMO { get; set; }
        public decimal NTARIFANETRED { get; set; }
        public decimal NTARIFANETREDBASE { get; set; }
        public decimal NTARIFANETREDBASEMO { get; set; }
        public decimal NTARIFANETREDMO { get; set; }
        public decimal NTARIFARED { get; set; }
        public decimal NTARIFAREDMO { get; set; }
        public decimal NTAXAANTECCCEMPRESA { get; set; }
        public decimal NTAXACCCFCOB { get; set; }
        public decimal NTAXACCEMPRESA { get; set; }
        public decimal NTAXADUCOB { get; set; }
        public decimal NTAXAEMBARQUE { get; set; }
        public decimal NTAXAEMBARQUECOB { get; set; }
        public decimal NTAXAEMBARQUEMO { get; set; }
        public decimal NTOTALDESCONTO { get; set; }
        public decimal NTOTALDESCONTOMO { get; set; }
        public decimal NTOTALITEM { get; set; }
        public decimal NTOTALITEMMO { get; set; }
        public decimal NTOTALNET { get; set; }
        public decimal NTOTALNETCOB { get; set; }
        public decimal NTOTALNETMO { get; set; }
        public decimal NTOTALREPASSE { get; set; }
        public decimal NTOTALREPASSEMO { get; set; }
        public decimal NVALORDESCONTO { get; set; }
        public decimal NVALORDESCONTOMO { get; set; }
        public decimal NVALORIRRF { get; set; }
        public decimal NVALORIRRFMO { get; set; }
        public string ondegravou { get; set; }
        public string ORIGEM { get; set; }
        public int RED { get; set; }
        public string tipoEntradaADT { get; set; }
        public string tipoEntradaCHD { get; set; }
        public string tipoEntradaFREE { get; set; }
        public string tipoEntradaINF { get; set; }
        public string tipoEntradaRED { get; set; }
        public string tipoEntradaSNR { get; set; }
        public string TIPOVENDA { get; set; }
        public decimal VLADTDESCONTO { get; set; }
        public decimal VLADTDESCONTOMO { get; set; }
        public decimal VLADULTOVENDABASEMO { get; set; }
        public decimal VLCHDDESCONTO { get; set; }
        public decimal VLCHDDESCONTOMO { get; set; }
        public decimal VLCHDVENDABASEMO { get; set; }
        public decimal VLCOLODESCONTO { get; set; }
        public decimal VLCOLODESCONTOMO { get; set; }
        public decimal VLESTACIONAMENTO { get; set; }
        public decimal VLGUIA { get; set; }
        public decimal VLINFVENDABASEMO { get; set; }
        public decimal VLMIDESCONTO { get; set; }
        public decimal VLMIDESCONTOMO { get; set; }
        public decimal VLREDVENDABASEMO { get; set; }
        public decimal VLSENIORVENDABASEMO { get; set; }
        public decimal NVALORDESCONTOAUTORIZADO { get; set; }
        #endregion

        /// <summary>The IDITEM of the sale's item with this sequence; 0 when there is none.</summary>
        public int BuscarIdItem(int idVenda, int idSeqItens)
        {
            object id = executaEscalar("SELECT IDITEM FROM vendaitens WHERE IDVENDA = @venda AND IDSEQITENS = @seq", false,
                new SqlParameter("@venda", idVenda), new SqlParameter("@seq", idSeqItens));
            // The result is null when no item has this sequence and DBNull when IDITEM is null.
            // Both give 0, so 0 never stands for a real item.
            return id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
        }

        /// <summary>The highest item sequence of the sale (0 when it has no items).</summary>
        public int BuscarSequenciaDeItens(int idVenda)
        {
            // Without ISNULL, a sale with no items would return DBNull, and Convert.ToInt32 throws
            // on DBNull. The next free sequence is this value plus 1.
            return Convert.ToInt32(executaEscalar("SELECT ISNULL(MAX(IDSEQITENS), 0) FROM vendaitens WHERE IDVENDA = @venda", false, new SqlParameter("@venda", idVenda)));
        }

        /// <summary>How many of the sale's items are already in a schedule (IDESCALA set); such a sale cannot be cancelled.</summary>
        public int VerificarEscalaNaVenda(int idVenda, bool fechaConexao)
        {
            // COUNT(column) counts only non-null values, so the result is the number of scheduled
            // items and 0 when there are none.
            return Convert.ToInt32(executaEscalar("SELECT COUNT(IDESCALA) FROM vendaitens WHERE IDVENDA = @venda AND IDESCALA IS NOT NULL", fechaConexao,
                new SqlParameter("@venda", idVenda)));
        }

        /// <summary>The total of the sale's payments already distributed to its items (PagamentosDistribuidos).</summary>
        public decimal TotalPagamentoCCCCredito(int idVenda)
        {
            // ISNULL turns the SUM of a sale with no distributed payments into 0 instead of
            // DBNull, which Convert.ToDecimal would reject.
            return Convert.ToDecimal(executaEscalar("SELECT ISNULL(SUM(Valor), 0) FROM PagamentosDistribuidos WHERE Venda = @venda", false,
                new SqlParameter("@venda", idVenda)));
        }

        /// <summary>
        /// Recomputes an item's totals from its tariffs per passenger type: total = Σ (tariff −
        /// discount) × passengers of the type, net = Σ net tariff × passengers (FREE included), the
        /// unit tariff = total / quantity; the MO columns likewise from the MO tariffs.
        /// </summary>
        public void CalcularTotaisItem(SqlTransaction transacao, int idItem)
        {
            // This is a fresh object on the caller's transaction, so this instance's fields and
            // filters are left untouched.
            cVendaItensReceptivo item = new cVendaItensReceptivo(transacao);
            item.addWhere("IDITEM", idItem);
            item.CarregarObj();
            // A missing item writes nothing.
            if (!item.temregistro)
                return;
            // Only ADT, CHD, COLO and MIDADE have per-passenger discounts; RED and FREE passengers
            // are never discounted. Example: 2 ADT with a 10 discount gives a discount of 20.
            decimal desconto = item.VLADTDESCONTO * item.NADT + item.VLCHDDESCONTO * item.NCHD + item.VLCOLODESCONTO * item.NCOLO + item.VLMIDESCONTO * item.NMIDADE;
            decimal descontoMO = item.VLADTDESCONTOMO * item.NADT + item.VLCHDDESCONTOMO * item.NCHD + item.VLCOLODESCONTOMO * item.NCOLO + item.VLMIDESCONTOMO * item.NMIDADE;
            // FREE passengers add nothing to the gross but do add their net tariff below. Example:
            // 2 ADT at 100 and 1 CHD at 50 give a gross of 250, and with a discount of 20 a total
            // of 230.
            decimal bruto = item.NTARIFAADT * item.NADT + item.NTARIFACHD * item.NCHD + item.NTARIFACOLO * item.NCOLO + item.NTARIFAMIDADE * item.NMIDADE + item.NTARIFARED * item.RED;
            decimal brutoMO = item.NTARIFAADTMO * item.NADT + item.NTARIFACHDMO * item.NCHD + item.NTARIFACOLOMO * item.NCOLO + item.NTARIFAMIDADEMO * item.NMIDADE + item.NTARIFAREDMO * item.RED;
            decimal net = item.NTARIFANETADT * item.NADT + item.NTARIFANETCHD * item.NCHD + item.NTARIFANETCOLO * item.NCOLO + item.NTARIFANETMIDADE * item.NMIDADE
                + item.NTARIFANETRED * item.RED + item.NTARIFANETFREE * item.FREE;
            decimal netMO = item.NTARIFANETADTMO * item.NADT + item.NTARIFANETCHDMO * item.NCHD + item.NTARIFANETCOLOMO * item.NCOLO + item.NTARIFANETMIDADEMO * item.NMIDADE
                + item.NTARIFANETREDMO * item.RED + item.NTARIFANETFREEMO * item.FREE;
            // A zero or negative quantity counts as 1, so the unit tariffs below never divide by
            // zero.
            int quantidade = item.NQUANTIDADE > 0 ? item.NQUANTIDADE : 1;

            // Cleared before the fields are added, so the update writes only the columns listed
            // here. The filter is cleared too, which is why IDITEM is added again.
            item.AllClean();
            item.addCampo("NVALORDESCONTO", desconto);
            item.addCampo("NVALORDESCONTOMO", descontoMO);
            // The item's discount and the total discount always get the same value.
            item.addCampo("NTOTALDESCONTO", desconto);
            item.addCampo("NTOTALDESCONTOMO", descontoMO);
            item.addCampo("NTOTALITEM", bruto - desconto);
            item.addCampo("NTOTALITEMMO", brutoMO - descontoMO);
            item.addCampo("NTOTALNET", net);
            item.addCampo("NTOTALNETMO", netMO);
            // Example: a total of 230 with quantity 3 gives 76.67. Because of rounding, the unit
            // tariff times the quantity may differ from NTOTALITEM by cents. Math.Round without a
            // mode rounds midpoints to even, so 0.125 becomes 0.12.
            item.addCampo("NTARIFA", Math.Round((bruto - desconto) / quantidade, 2));
            item.addCampo("NTARIFAMO", Math.Round((brutoMO - descontoMO) / quantidade, 2));
            item.addCampo("NTARIFANET", Math.Round(net / quantidade, 2));
            item.addCampo("NTARIFANETMO", Math.Round(netMO / quantidade, 2));
            // NPAGOOUTROS always mirrors the item total after discount.
            item.addCampo("NPAGOOUTROS", bruto - desconto);
            item.addCampo("NPAGOOUTROSMO", brutoMO - descontoMO);
            item.addWhere("IDITEM", idItem);
            item.Update();
        }

        /// <summary>
        /// Authorises the discounts of the sale's items (one item when idSeqItens is above 0): the
        /// authorised discount becomes valorDesconto, or each item's own discount when it is 0, with
        /// the reason and who authorised it; recalcular: the items' totals are recomputed first.
        /// </summary>
        public void SalvarDescontosVenda(SqlTransaction transacao, int idUsuario, int idVenda, int idSeqItens, decimal valorDesconto, string motivo, string autorizou, bool recalcular)
        {
            cVendaItensReceptivo itens = new cVendaItensReceptivo(transacao);
            // Passing @seq = 0 selects every item of the sale. The ids are read once, before any
            // item is changed.
            DataTable dt = itens.executaQuerySql("SELECT IDITEM FROM vendaitens WHERE IDVENDA = @venda AND (IDSEQITENS = @seq OR @seq = 0)", false,
                new SqlParameter("@venda", idVenda), new SqlParameter("@seq", idSeqItens));
            foreach (DataRow dr in dt.Rows)
            {
                int idItem = Convert.ToInt32(dr["IDITEM"]);
                // Recalculation must come before the load below, so the NVALORDESCONTO read
                // afterwards is the newly computed discount and not the stored one.
                if (recalcular)
                    CalcularTotaisItem(transacao, idItem);
                itens.AllClean();
                itens.addWhere("IDITEM", idItem);
                itens.Carregar();
                itens.AllClean();
                // A nonzero valorDesconto is written whole to every selected item, so with
                // idSeqItens 0 each item gets the full amount, not a share. Zero keeps each item's
                // own computed discount.
                itens.addCampo("NVALORDESCONTOAUTORIZADO", valorDesconto != 0 ? valorDesconto : itens.getValorAsDecimal("NVALORDESCONTO"));
                itens.addCampo("DSMOTIVODESCONTO", motivo);
                // When no name is given, the authorising user's id is recorded as text.
                itens.addCampo("dsusuautorizoudesconto", string.IsNullOrEmpty(autorizou) ? idUsuario.ToString() : autorizou);
                itens.addWhere("IDITEM", idItem);
                itens.Update(idUsuario);
            }
        }

        /// <summary>Bookings not imported yet (reserva), as cVendaItensEmissivo.SelecionarReservasNaoImportadas.</summary>
        public List<Dictionary<string, string>> SelecionaReservasNaoImportadas(string reservas, string tipoImportacao)
        {
            // The emissive class runs on this object's transaction, which is null when the object
            // was built without one.
            return new cVendaItensEmissivo(trasacao).SelecionarReservasNaoImportadas(reservas, tipoImportacao);
        }

        private const string filtroReceptivo = @" FROM vendames vm
                LEFT JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
                LEFT JOIN pessoas cli ON cli.idPessoa = vm.idCliente
                LEFT JOIN pessoas emi ON emi.idPessoa = vm.idEmissor
                LEFT JOIN pessoas forn ON forn.idPessoa = vi.IDFORNECEDOR
                LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
                LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
                LEFT JOIN unidades u ON u.idunidade = vm.idEmpresa
                LEFT JOIN pacotes pac ON pac.IdPacote = vm.IdPacote
                LEFT JOIN TipoTurismo tt ON tt.idTipoTurismo = vm.idTipoTurismo
            WHERE vm.nSistema = 1 AND vm.nSituacao <> 3
              AND (vm.idVenda = @venda OR (@venda = 0 AND vm.dDataEmissao BETWEEN @inicio AND @fim)) ";

        /// <summary>The sale and the issue period (whole days; a date not given leaves that end open).</summary>
        private static SqlParameter[] parametrosPeriodo(int idVenda, DateTime dataInicial, DateTime dataFinal)
        {
            // DateTime.MinValue lies outside SQL Server datetime's range, which starts in 1753, so
            // an unset start is replaced by an early bound.
            DateTime inicio = dataInicial == DateTime.MinValue ? new DateTime(1900, 1, 1) : dataInicial.Date;
            // The upper bound stops one day short of DateTime's maximum, so AddDays(1) below
            // cannot throw ArgumentOutOfRangeException.
            DateTime fim = dataFinal == DateTime.MinValue ? new DateTime(9999, 12, 30) : dataFinal.Date;
            // The end covers the whole final day: its date plus one day minus one second gives
            // 23:59:59 of that day, and BETWEEN includes both ends.
            return new[] { new SqlParameter("@venda", idVenda), new SqlParameter("@inicio", inicio), new SqlParameter("@fim", fim.AddDays(1).AddSeconds(-1)) };
        }

        /// <summary>
        /// The receptive sales (one sale, or those issued in the period) with each item's service,
        /// supplier and passengers; the issue and presentation dates as yyyy-MM-dd.
        /// </summary>
        public List<Dictionary<string, string>> CarregarVendasReceptivo(int idVenda, DateTime dataInicial, DateTime dataFinal)
        {
            // Style 120 gives yyyy-MM-dd and style 103 gives dd/mm/yyyy, so the issue and
            // accounting dates come back in different formats. Null passenger counts, including
            // those of a sale with no items, are returned as 0. The alias nINF holds NCOLO and nMI
            // holds NMIDADE.
            string sql = @"SELECT vm.idVenda, vi.IDITEM AS idItem, CONVERT(VARCHAR(10), vm.dDataEmissao, 120) AS dataEmissao,
                                  CONVERT(VARCHAR(10), vm.dDataContabil, 103) AS dataContabil, vm.dsIncluiu AS dataInclusao,
                                  cli.dsRazao AS cliente, emi.dsRazao AS emissor, u.nmunidade AS unidade, pac.dsNome AS pacote, tt.dsNome AS tipoTurismo,
                                  vm.dsObservacoes1 AS observacoes, hot.dsRazao AS hotel, s.dsNome AS servico, forn.dsRazao AS fornecedor,
                                  CONVERT(VARCHAR(10), vi.DATAAPRESENTACAO, 120) AS dataApreserntacao, vi.HORAAPRESENTACAO AS horaApresentacao,
                                  ISNULL(vi.NADT, 0) AS nADT, ISNULL(vi.NCHD, 0) AS nCHD, ISNULL(vi.NCOLO, 0) AS nINF, ISNULL(vi.NMIDADE, 0) AS nMI, ISNULL(vi.FREE, 0) AS nFREE"
                + filtroReceptivo + " ORDER BY vm.idVenda, vi.IDSEQITENS";
            return executaQuerySqlList(sql, true, parametrosPeriodo(idVenda, dataInicial, dataFinal));
        }

        /// <summary>The receptive sales' general data (one row a sale).</summary>
        public List<Dictionary<string, string>> CarregarDadosGeraisDaVenda(int idVenda, DateTime dataInicial, DateTime dataFinal)
        {
            // The joins repeat a sale once per item. DISTINCT collapses those rows because no item
            // column is selected; adding one would bring back a row per item.
            string sql = @"SELECT DISTINCT vm.idVenda, CONVERT(VARCHAR(10), vm.dDataEmissao, 103) AS dataEmissao, CONVERT(VARCHAR(10), vm.dDataContabil, 103) AS dataContabil,
                                  vm.dsIncluiu AS dataInclusao, cli.dsRazao AS cliente, emi.dsRazao AS emissor, u.nmunidade AS unidade, pac.dsNome AS pacote,
                                  tt.dsNome AS tipoTurismo, vm.dsObservacoes1 AS observacoes, hot.dsRazao AS hotel, vm.dsNomePax"
                + filtroReceptivo + " ORDER BY vm.idVenda";
            return executaQuerySqlList(sql, true, parametrosPeriodo(idVenda, dataInicial, dataFinal));
        }

        /// <summary>The items of a receptive sale with service, supplier, hotel, flights, times, guide, driver, vehicle and passengers per type.</summary>
        public List<Dictionary<string, string>> CarregarDadosItensReceptivo(object idVenda)
        {
            // The hotel here is the item's own (IDHOTELITEM), while the sale queries join the
            // sale's hotel.
            string sql = @"SELECT vi.IDVENDA AS idVenda, vi.IDITEM AS idItem, vi.IDSEQITENS AS idSeqItens, s.dsNome AS servico, forn.dsRazao AS fornecedor,
                                  hot.dsRazao AS hotel, CONVERT(VARCHAR(10), vi.DDATAIN, 103) AS dataIn, vi.DSVOOIN AS vooIN, vi.DSHORAIN AS horaIn,
                                  CONVERT(VARCHAR(10), vi.DDATAOUT, 103) AS dataOut, vi.DSVOOOUT AS vooOut, vi.DSHORAOUT AS horaOut,
                                  CONVERT(VARCHAR(10), vi.DATAAPRESENTACAO, 103) AS dataApreserntacao, vi.HORAAPRESENTACAO AS horaApresentacao,
                                  guia.dsRazao AS guia, mot.dsRazao AS motorista, vi.dsveiculo, vi.idTipoTransfer AS tipoTransfer,
                                  ISNULL(vi.NADT, 0) AS nADT, ISNULL(vi.NCHD, 0) AS nCHD, ISNULL(vi.NCOLO, 0) AS nINF, ISNULL(vi.NMIDADE, 0) AS nMI, ISNULL(vi.FREE, 0) AS nFREE
                           FROM vendaitens vi
                                LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
                                LEFT JOIN pessoas forn ON forn.idPessoa = vi.IDFORNECEDOR
                                LEFT JOIN pessoas hot ON hot.idPessoa = vi.IDHOTELITEM
                                LEFT JOIN pessoas guia ON guia.idPessoa = vi.IDGUIA
                                LEFT JOIN pessoas mot ON mot.idPessoa = vi.idMotorista
                           WHERE vi.IDVENDA = @venda ORDER BY vi.IDSEQITENS";
            // Convert.ToInt32 returns 0 for a null idVenda and throws for text that is not a
            // number.
            return executaQuerySqlList(sql, true, new SqlParameter("@venda", Convert.ToInt32(idVenda)));
        }
    }
}
