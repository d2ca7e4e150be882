using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// The tariffs of the receptive's services (table tarifaservicos): for a service, the date, the
    /// kind of transfer and the size of the group, the sale and net value per passenger type.
    /// </summary>
    public class cTarifarios : cGeradorSql
    {
        public cTarifarios() : base("tarifaservicos") { }
        public cTarifarios(SqlTransaction ttransacao) : base("tarifaservicos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>Sale value (Tarifa) and net value (NetBase) of one passenger type.</summary>
        public class TarifaPax
        {
            public decimal Tarifa { get; set; }
            public decimal NetBase { get; set; }
        }

        /// <summary>A chosen tariff: its id, service name, supplier and the values per passenger type.</summary>
        public class TarifaItem
        {
            public int Id { get; set; }
            public string Servico { get; set; }
            public int Fornecedor { get; set; }
            public TarifaPax ADT { get; set; } = new TarifaPax();
            public TarifaPax CHD { get; set; } = new TarifaPax();
            public TarifaPax INF { get; set; } = new TarifaPax();
            public TarifaPax SNR { get; set; } = new TarifaPax();
            public TarifaPax RED { get; set; } = new TarifaPax();
        }

        /// <summary>
        /// The tariffs of the service valid on the service date for the kind of transfer
        /// (1 regular, 2 private; a tariff without one serves both), the currency and the group
        /// (the sum of the passenger counts within nPaxMin..nPaxMax; an open bound does not limit),
        /// of a service of category dsCateg (empty: any) and of the supplier (0: any). The most
        /// specific first (a group range before an open one). Each row holds Id, Servico,
        /// Fornecedor, dsCateg and per type (ADT, CHD, INF, SNR, RED) the sale value and the
        /// net value (NetADT, ...).
        /// </summary>
        public List<Dictionary<string, object>> BuscarTarifario(int ADT, int CHD, int COLO, int MI, int RED, int FREE,
            string DataServico, int idFornecedor, int idTipoTransfer, int idMoeda, int idServico, string dsCateg)
        {
            string sql = "SELECT t.idtarifaservicos AS Id, s.dsNome AS Servico, ISNULL(t.idfornecedor, 0) AS Fornecedor, s.dsCateg, " +
                "ISNULL(t.nValorADT, 0) AS ADT, ISNULL(t.nValorCHD, 0) AS CHD, ISNULL(t.nValorINF, 0) AS INF, " +
                "ISNULL(t.nValorMelhorIdade, 0) AS SNR, ISNULL(t.nValorReduzida, 0) AS RED, " +
                "ISNULL(t.nNetADT, 0) AS NetADT, ISNULL(t.nNetCHD, 0) AS NetCHD, ISNULL(t.nNetINF, 0) AS NetINF, " +
                "ISNULL(t.nNetMelhorIdade, 0) AS NetSNR, ISNULL(t.nNetReduzida, 0) AS NetRED " +
                "FROM tarifaservicos t INNER JOIN Servicos s ON s.IdServico = t.idservico " +
                "WHERE t.idservico = @servico " + FiltroTarifa("t") +
                " AND (@fornecedor = 0 OR t.idfornecedor = @fornecedor) AND (@categ = '' OR s.dsCateg = @categ) " +
                "ORDER BY " + OrdemTarifa("t") + ", t.idtarifaservicos DESC";
            return Linhas(executaQuerySql(sql, false, ParametrosTarifa(ADT + CHD + COLO + MI + RED + FREE, DataServico, idTipoTransfer, idMoeda,
                new SqlParameter("@servico", idServico), new SqlParameter("@fornecedor", idFornecedor),
                new SqlParameter("@categ", dsCateg ?? ""))));
        }

        /// <summary>As BuscarTarifario; fechaConexao closes the connection after the query.</summary>
        public List<Dictionary<string, object>> BuscarTarifario(int ADT, int CHD, int COLO, int MI, int RED, int FREE,
            string DataServico, int idFornecedor, int idTipoTransfer, int idMoeda, int idServico, string dsCateg, bool fechaConexao)
        {
            var tarifas = BuscarTarifario(ADT, CHD, COLO, MI, RED, FREE, DataServico, idFornecedor, idTipoTransfer, idMoeda, idServico, dsCateg);
            if (fechaConexao)
                this.fechaConexao();
            return tarifas;
        }

        /// <summary>The first (most specific) of the tariffs that BuscarTarifario found.</summary>
        public TarifaItem MontarTarifa(List<Dictionary<string, object>> tarifas)
        {
            Dictionary<string, object> t = tarifas.First();
            Func<string, decimal> dec = c => t.ContainsKey(c) && t[c] != null ? Convert.ToDecimal(t[c]) : 0;
            return new TarifaItem
            {
                Id = Convert.ToInt32(t["Id"]),
                Servico = Convert.ToString(t["Servico"]),
                Fornecedor = t["Fornecedor"] == null ? 0 : Convert.ToInt32(t["Fornecedor"]),
                ADT = new TarifaPax { Tarifa = dec("ADT"), NetBase = dec("NetADT") },
                CHD = new TarifaPax { Tarifa = dec("CHD"), NetBase = dec("NetCHD") },
                INF = new TarifaPax { Tarifa = dec("INF"), NetBase = dec("NetINF") },
                SNR = new TarifaPax { Tarifa = dec("SNR"), NetBase = dec("NetSNR") },
                RED = new TarifaPax { Tarifa = dec("RED"), NetBase = dec("NetRED") },
            };
        }

        /// <summary>The filter of date, kind of transfer, currency and group size of a tariff table (alias a).</summary>
        internal static string FiltroTarifa(string a)
        {
            return " AND (" + a + ".dtInicial IS NULL OR " + a + ".dtInicial <= @data) AND (" + a + ".dtFinal IS NULL OR " + a + ".dtFinal >= @data)" +
                " AND (" + a + ".idTipoTransfer IS NULL OR " + a + ".idTipoTransfer = @tipotransfer)" +
                " AND (" + a + ".idMoeda IS NULL OR " + a + ".idMoeda = @moeda)" +
                " AND (" + a + ".nPaxMin IS NULL OR " + a + ".nPaxMin <= @pax) AND (" + a + ".nPaxMax IS NULL OR " + a + ".nPaxMax >= @pax)";
        }

        /// <summary>Most specific first: a kind of transfer, then a group range, before an open one.</summary>
        internal static string OrdemTarifa(string a)
        {
            return "ISNULL(" + a + ".idTipoTransfer, 0) DESC, ISNULL(" + a + ".nPaxMin, 0) DESC";
        }

        internal static SqlParameter[] ParametrosTarifa(int pax, string DataServico, int idTipoTransfer, int idMoeda, params SqlParameter[] outros)
        {
            var p = new List<SqlParameter>
            {
                new SqlParameter("@data", SqlDbType.DateTime) { Value = Convert.ToDateTime(DataServico).Date },
                new SqlParameter("@tipotransfer", idTipoTransfer),
                new SqlParameter("@moeda", idMoeda),
                new SqlParameter("@pax", pax),
            };
            p.AddRange(outros);
            return p.ToArray();
        }

        /// <summary>Each row as column name → value (null for SQL NULL).</summary>
        internal static List<Dictionary<string, object>> Linhas(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>()
                .Select(r => dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c] == DBNull.Value ? null : r[c]))
                .ToList();
        }
    }
}
