using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// The sales' headers (table vendames) read for reports, vouchers and the API: the lookups
    /// that list sales by period, locator, passenger or driver.
    /// </summary>
    public class cVendasMes : cGeradorSql
    {
        public cVendasMes() : base("vendames") { }
        /// <summary>
        /// With a transaction, the queries run on its connection and see its uncommitted changes.
        /// Null keeps the default connection.
        /// </summary>
        public cVendasMes(SqlTransaction ttransacao) : base("vendames")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>Situation of a sale still being written.</summary>
        public static int RASCUNHO = 1;
        /// <summary>nSistema of the receptive sales (0 emissive).</summary>
        public static int RECEPTIVO = 1;

        [Atributo(IsPk = true)]
        public int codVenda { get; set; }
        public int idVenda { get; set; }
        [Atributo(IsFk = true)]
        public int idEmpresa { get; set; }
        [Atributo(IsFk = true)]
        public int idCentroCusto { get; set; }
        [Atributo(IsFk = true)]
        public int IdPacote { get; set; }

        /// <summary>
        /// The sale's header with the client's and issuer's names, as the API maps it onto its
        /// typed fields: dDataEmissao and dDataContabil as text (yyyy-MM-dd HH:mm:ss, empty when
        /// none), any other NULL as its column type's default (0, 0001-01-01) or, for text, null.
        /// </summary>
        public List<Dictionary<string, dynamic>> buscaCabecaVenda(object idVenda, bool fechaConexao = false)
        {
            // idVenda goes through Convert.ToInt32, so a non-numeric value throws before the query
            // runs.
            DataTable dt = executaQuerySql(@"SELECT vm.*, cli.dsRazao AS dsCliente, emi.dsRazao AS dsEmissor
                           FROM vendames vm LEFT JOIN pessoas cli ON cli.idPessoa = vm.idCliente LEFT JOIN pessoas emi ON emi.idPessoa = vm.idEmissor
                           WHERE vm.idVenda = @venda", fechaConexao, new SqlParameter("@venda", Convert.ToInt32(idVenda)));
            var datasComoTexto = new HashSet<string>(new[] { "dDataEmissao", "dDataContabil" }, StringComparer.OrdinalIgnoreCase);
            // Column names must be distinct ignoring case, or ToDictionary throws, and vm.* shares
            // that key space with dsCliente and dsEmissor. Activator.CreateInstance gives the
            // column type's default, for example 0 for int and decimal.
            return dt.Rows.Cast<DataRow>()
                .Select(r => dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => (dynamic)(datasComoTexto.Contains(c.ColumnName)
                        ? (r[c] == DBNull.Value ? "" : Convert.ToDateTime(r[c]).ToString("yyyy-MM-dd HH:mm:ss"))
                        : r[c] != DBNull.Value ? r[c] : c.DataType.IsValueType ? Activator.CreateInstance(c.DataType) : null),
                    StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// Sales (idVenda, issue date, client) whose items hold this portal locator, or this sale,
        /// or, with neither, those issued on dataEmissao; cancelled sales are left out.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarVendasOnasys(string localizador, string dataEmissao, int idVenda, bool fechaConexao = false)
        {
            DateTime data;
            // An unparsable dataEmissao only turns off the date branch and does not throw. Parsing
            // uses the current culture.
            bool temData = DateTime.TryParse(dataEmissao, out data);
            // DISTINCT is needed because the left join repeats a sale once per item. The date
            // branch applies only with an empty locator and idVenda 0. It compares the date as
            // yyyy-mm-dd text (style 120), so the time is ignored. A null locator is sent as "".
            return lista(@"SELECT DISTINCT vm.idVenda, vm.dDataEmissao, vm.idCliente, vm.nSituacao
                           FROM vendames vm LEFT JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
                           WHERE vm.nSituacao <> 3 AND vm.nSistema = 0
                             AND (vi.NIMPORTADORVENDA = @loc OR vm.idVenda = @venda
                                  OR (@loc = '' AND @venda = 0 AND @temData = 1 AND CONVERT(VARCHAR(10), vm.dDataEmissao, 120) = @data))
                           ORDER BY vm.idVenda", fechaConexao,
                new SqlParameter("@loc", localizador ?? ""), new SqlParameter("@venda", idVenda), new SqlParameter("@temData", temData ? 1 : 0),
                new SqlParameter("@data", temData ? data.ToString("yyyy-MM-dd") : ""));
        }

        /// <summary>The client's sales issued on dataEmissao (every client when idCliente is 0) with their totals; cancelled ones left out.</summary>
        public List<Dictionary<string, object>> BuscarVendasPorPeriodo(string dataEmissao, int idCliente, bool fechaConexao = false)
        {
            // Convert.ToDateTime throws on an unparsable dataEmissao. Sales of both nSistema
            // values are included. The Select copies each row into an object dictionary and keeps
            // the keys case-insensitive.
            return lista(@"SELECT vm.idVenda, vm.dDataEmissao, vm.idCliente, cli.dsRazao AS cliente, vm.nTotaldaVenda, vm.nSituacao, vm.nSistema
                           FROM vendames vm LEFT JOIN pessoas cli ON cli.idPessoa = vm.idCliente
                           WHERE vm.nSituacao <> 3 AND CONVERT(VARCHAR(10), vm.dDataEmissao, 120) = @data AND (vm.idCliente = @cliente OR @cliente = 0)
                           ORDER BY vm.idVenda", fechaConexao,
                    new SqlParameter("@data", Convert.ToDateTime(dataEmissao).ToString("yyyy-MM-dd")), new SqlParameter("@cliente", idCliente))
                .Select(d => d.ToDictionary(k => k.Key, k => (object)k.Value, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>Active sales whose passenger (dsNomePax) has this name, newest first.</summary>
        public List<Dictionary<string, dynamic>> buscaVendaPorNomePaxMMCPortal(string nomePax)
        {
            // The stored name must match exactly, and null is sent as "".
            return lista("SELECT idVenda, dDataEmissao, dsNomePax FROM vendames WHERE nSituacao <> 3 AND dsNomePax = @nome ORDER BY idVenda DESC", false,
                new SqlParameter("@nome", nomePax ?? ""));
        }

        /// <summary>The receptive services from today on that the user's person drives or guides.</summary>
        public List<Dictionary<string, string>> buscaVendasMotorista(int idUsuario)
        {
            // A user matches through the item's driver or its guide. DateTime.Today is the
            // application server's date at midnight, so all of today's services stay in whatever
            // the hour.
            return executaQuerySqlList(@"SELECT vi.IDVENDA AS idVenda, vi.IDITEM AS idItem, vi.IDSEQITENS AS idSeqItens, s.dsNome AS servico,
                                                CONVERT(VARCHAR(10), vi.DATAAPRESENTACAO, 103) AS dataApresentacao, vi.HORAAPRESENTACAO AS horaApresentacao,
                                                vm.dsNomePax, ISNULL(vi.NPAX, 0) AS nPax
                                         FROM vendaitens vi
                                              JOIN vendames vm ON vm.idVenda = vi.IDVENDA
                                              JOIN usuarios u ON u.idpessoa = vi.idMotorista OR u.idpessoa = vi.IDGUIA
                                              LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
                                         WHERE u.idusuario = @usuario AND vm.nSituacao <> 3 AND vm.nSistema = 1 AND vi.DATAAPRESENTACAO >= @hoje
                                         ORDER BY vi.DATAAPRESENTACAO, vi.HORAAPRESENTACAO", true,
                new SqlParameter("@usuario", idUsuario), new SqlParameter("@hoje", DateTime.Today));
        }

        /// <summary>The head of a receptive sale's voucher: hotel, main guest, client, passengers per type, language and tourism type.</summary>
        public List<Dictionary<string, dynamic>> voucherReceptivoCabeca(int idVenda, bool fechaConexao = false)
        {
            // The main guest comes from the paxReceptivo row flagged 'SIM'. When there is none,
            // the sale's own name and email are used. More than one flagged row repeats the
            // header.
            return lista(@"SELECT vm.idVenda AS idvenda, vm.idHotel, ISNULL(hot.nmfantasia, hot.dsRazao) AS NomeHotel,
                                  ISNULL(pr.nmPax, vm.dsNomePax) AS HospedePrincipal, ISNULL(pr.email, vm.dsemail) AS Email, pr.dsTelefone AS Telefone,
                                  pr.dsDocumento AS Documento, cli.dsRazao AS NomeCliente, vm.nAdt, vm.nChd, vm.nColo, vm.nMidade, vm.FREE,
                                  vm.idIdioma, idi.dsNome AS Idioma, vm.dsObservacoes1 AS Observacao, vm.idTipoTurismo, tt.dsNome AS TipoTurismo
                           FROM vendames vm
                                LEFT JOIN pessoas hot ON hot.idPessoa = vm.idHotel
                                LEFT JOIN pessoas cli ON cli.idPessoa = vm.idCliente
                                LEFT JOIN paxReceptivo pr ON pr.idVenda = vm.idVenda AND pr.flPrincipal = 'SIM'
                                LEFT JOIN idiomas idi ON idi.idIdioma = vm.idIdioma
                                LEFT JOIN TipoTurismo tt ON tt.idTipoTurismo = vm.idTipoTurismo
                           WHERE vm.idVenda = @venda AND vm.nSistema = 1", fechaConexao, new SqlParameter("@venda", idVenda));
        }

        /// <summary>The items of a receptive sale's voucher: service, supplier, status, locators, presentation and passengers per type.</summary>
        public List<Dictionary<string, dynamic>> voucherReceptivoItens(int idVenda, bool fechaConexao = false)
        {
            // Counts default to 0 and Reserva to "". There is no nSistema filter, so the items of
            // any sale come back, in sequence order.
            return lista(@"SELECT CAST(vi.IDITEM AS VARCHAR(10)) AS Voucher, vi.IDSEQITENS AS idSeqItens, vi.IDSERVICO AS IdServico, s.dsNome AS NomeServico,
                                  vi.IDFORNECEDOR, forn.dsRazao AS NomeFornecedor, vi.DSDESCRICAO1 AS descricaoservico, vi.idTipoTransfer AS TipoTransfer,
                                  vi.DSCIAIN AS Cia, vi.DSLOCALIZADORHOTEL AS LocFornecedor, ISNULL(vi.DSRESERVA, '') AS Reserva,
                                  CONVERT(VARCHAR(10), vi.DATAAPRESENTACAO, 103) AS dataapresentacao, vi.HORAAPRESENTACAO AS horaapresentacao,
                                  ISNULL(vi.NPAX, 0) AS NPAX, vi.DSOBSINTERNA AS obsPax, vi.NIMPORTADORVENDA AS LocPortal, vi.DSFILECLIENTE AS FileCliente,
                                  vi.IDSTATUSSERVICO, st.dsNome AS StatusServico,
                                  ISNULL(vi.NADT, 0) AS ADT, ISNULL(vi.NCHD, 0) AS CHD, ISNULL(vi.RED, 0) AS RED, ISNULL(vi.NMIDADE, 0) AS MI, ISNULL(vi.FREE, 0) AS FREE
                           FROM vendaitens vi
                                LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
                                LEFT JOIN pessoas forn ON forn.idPessoa = vi.IDFORNECEDOR
                                LEFT JOIN statusservicos st ON st.idstatusservico = vi.IDSTATUSSERVICO
                           WHERE vi.IDVENDA = @venda ORDER BY vi.IDSEQITENS", fechaConexao, new SqlParameter("@venda", idVenda));
        }

        /// <summary>
        /// DBNull becomes null, and keys are case-insensitive, so callers can read columns in any
        /// casing.
        /// </summary>
        private List<Dictionary<string, dynamic>> lista(string sql, bool fechaConexao, params SqlParameter[] parametros)
        {
            return executaQuerySql(sql, fechaConexao, parametros).Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => (dynamic)(r[c] == DBNull.Value ? null : r[c]), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
