using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// The passengers of each item of a sale (table vendapax): idVenda, the item (IDITEM and its
    /// sequence idSeqItens) and the passenger's sequence in the item (idSeqPax).
    /// </summary>
    public class cVendaPax : cGeradorSql
    {
        public cVendaPax() : base("vendapax") { }
        public cVendaPax(SqlTransaction ttransacao) : base("vendapax")
        {
            // With a transaction, the object uses that transaction's connection and takes part in
            // it. A null transaction keeps the default connection.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #region Atributos

        [Atributo(IsPk = true)]
        public int idVendaPax { get; set; }
        public int idVenda { get; set; }
        public int IDITEM { get; set; }
        public int idSeqItens { get; set; }
        public int idSeqPax { get; set; }
        public string dsNome { get; set; }
        public string dsSobrenome { get; set; }
        public string dsTelefone { get; set; }
        public string dsTipoPax { get; set; }
        public string dsTipoPassagem { get; set; }
        public string dsLocalizador { get; set; }
        public string dsBilheteLocInicial { get; set; }
        public string dsBilheteLocFinal { get; set; }
        public string nimportadorvenda { get; set; }
        [Atributo(IsFk = true)]
        public int idFatAgrupada { get; set; }
        [Atributo(IsFk = true)]
        public int IdFatAgrupadaComissao { get; set; }
        [Atributo(IsFk = true)]
        public int idCentroCustoPessoa { get; set; }
        [Atributo(IsFk = true)]
        public int idPaxReceptivo { get; set; }
        /// <summary>Ticket of an event: "INTEIRA", "MEIA" or "FREE".</summary>
        public string EntradaEvento { get; set; }
        /// <summary>Why a half-price ticket applies (e.g. "CHD").</summary>
        public string tipoMeiaEntrada { get; set; }
        public string tipoPaxAnterior { get; set; }

        #endregion

        /// <summary>The next passenger sequence of the item (1 for the first).</summary>
        public int geraSeqPax(int idVenda, int idSeqItens, bool fechaConexao = false)
        {
            // Nothing reserves the number: two calls before an insert return the same value.
            // Numbering is per item sequence within the sale.
            object seq = executaEscalar("SELECT ISNULL(MAX(idSeqPax), 0) + 1 FROM vendapax WHERE idVenda = @venda AND idSeqItens = @item", fechaConexao,
                new SqlParameter("@venda", idVenda), new SqlParameter("@item", idSeqItens));
            return Convert.ToInt32(seq);
        }

        /// <summary>The passengers of the item with their supplier and commission settlement status (nStatusFornecedor: 2 settled).</summary>
        public DataTable verificaSituacaoFornecedor(int idVenda, int idSeqItens)
        {
            // Passing @item = 0 returns the passengers of every item. A null status comes back as
            // 0.
            return executaQuerySql(@"SELECT idVendaPax, idSeqItens, idSeqPax, ISNULL(nStatusFornecedor, 0) AS nStatusFornecedor,
                                            ISNULL(nStatusFornecedorComissao, 0) AS nStatusFornecedorComissao, idFatAgrupada, IdFatAgrupadaComissao
                                     FROM vendapax WHERE idVenda = @venda AND (idSeqItens = @item OR @item = 0)", false,
                new SqlParameter("@venda", idVenda), new SqlParameter("@item", idSeqItens));
        }

        /// <summary>The sale's passengers as the API lists them (item, sequence, name, surname, ticket).</summary>
        public List<Dictionary<string, dynamic>> listaPaxAPI(object idVenda, bool fechaConexao = false)
        {
            // A null idVenda becomes 0 through Convert.ToInt32.
            return executaQuerySql(@"SELECT idseqitens, idseqpax, dsnome, dssobrenome, dsBilheteLocInicial, dsTipoPax
                                     FROM vendapax WHERE idvenda = @venda ORDER BY idseqitens, idseqpax", fechaConexao,
                    new SqlParameter("@venda", Convert.ToInt32(idVenda)))
                .Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => (dynamic)(r[c] == DBNull.Value ? null : r[c])))
                .ToList();
        }

        /// <summary>
        /// The passengers of a receptive sale with their registration data (paxReceptivo); one item
        /// when idSeqItens is above 0, every item otherwise.
        /// </summary>
        public List<Dictionary<string, string>> CarregarDadosDoPaxReceptivo(object idVenda, int idSeqItens)
        {
            // The registered name wins. Otherwise the name is dsNome plus a space and dsSobrenome.
            // The space sits inside ISNULL because ' ' + NULL yields NULL, so a missing surname
            // leaves no trailing space; "Ana" with no surname stays "Ana".
            string sql = @"SELECT vp.idVenda, vp.IDITEM AS idItem, vp.idSeqItens, vp.idSeqPax,
                                  ISNULL(pr.nmPax, ISNULL(vp.dsNome, '') + ISNULL(' ' + vp.dsSobrenome, '')) AS nmPax,
                                  pr.dsDocumento, CONVERT(VARCHAR(10), pr.dNascimento, 103) AS dNascimento,
                                  ISNULL(pr.dsTelefone, vp.dsTelefone) AS dsTelefone, ISNULL(pr.tpPax, vp.dsTipoPax) AS tpPax,
                                  pr.flPrincipal, pr.flNecessidadeEspecial, pr.dsNecessidadeEspecial, pr.Nacionalidade, vp.EntradaEvento
                           FROM vendapax vp LEFT JOIN paxReceptivo pr ON pr.idPaxReceptivo = vp.idPaxReceptivo
                           WHERE vp.idVenda = @venda AND (vp.idSeqItens = @item OR @item = 0)
                           ORDER BY vp.idSeqItens, vp.idSeqPax";
            return executaQuerySqlList(sql, false, new SqlParameter("@venda", Convert.ToInt32(idVenda)), new SqlParameter("@item", idSeqItens));
        }

        /// <summary>The passengers of the receptive services of a date (yyyy-MM-dd) that the guide attends.</summary>
        public List<Dictionary<string, string>> BuscaListaPax(string dataServico, int idGuia)
        {
            // The inner join on vendapax leaves out items without passengers, and sales with
            // nSituacao 3 are excluded.
            string sql = @"SELECT vi.idvenda, vi.iditem, vi.idseqitens, vp.idSeqPax, ISNULL(pr.nmPax, vp.dsNome) AS nmPax, ISNULL(pr.tpPax, vp.dsTipoPax) AS tpPax,
                                  ISNULL(pr.dsTelefone, vp.dsTelefone) AS dsTelefone, s.dsNome AS servico, vi.HORAAPRESENTACAO, vi.DSHORAIN
                           FROM vendaitens vi
                                JOIN vendames vm ON vm.idVenda = vi.idvenda
                                JOIN vendapax vp ON vp.IDITEM = vi.iditem
                                LEFT JOIN paxReceptivo pr ON pr.idPaxReceptivo = vp.idPaxReceptivo
                                LEFT JOIN servicos s ON s.IdServico = vi.idservico
                           WHERE vm.nSituacao <> 3 AND vi.IDGUIA = @guia AND CONVERT(VARCHAR(10), ISNULL(vi.DATAAPRESENTACAO, vi.DDATAIN), 120) = @data
                           ORDER BY vi.HORAAPRESENTACAO, vi.idvenda, vp.idSeqPax";
            return executaQuerySqlList(sql, false, new SqlParameter("@guia", idGuia), new SqlParameter("@data", dataServico ?? ""));
        }
    }
}
