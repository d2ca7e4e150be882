using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>Refunds received from suppliers for the passengers of a sale (table reembolsos_recebidos).</summary>
    public class cReembolsoRec : cGeradorSql
    {
        public cReembolsoRec() : base("reembolsos_recebidos") { }
        public cReembolsoRec(SqlTransaction ttransacao) : base("reembolsos_recebidos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Posts the refunds settled together with a supplier's grouped invoice (dsoperacaocontas
        /// FATREEMBOLSOS): for each refund received (idsReembolsos, ids of reembolsos_recebidos) a
        /// debit on the settlement account (idcontabaixa, else nfornece) against the supplier and a
        /// credit on the client account idcontacliente against the sale's client; for each other
        /// refund (idsReembolsosOutros, ids of reembolsos_outros) the same debit against the credit
        /// on the refund's own account. The entries carry idfatagrupada when it is above 0,
        /// otherwise idpagamento. fechaConexao commits and closes at the end.
        /// </summary>
        public void contabilizacaodosReembolsos(string idsReembolsos, string idsReembolsosOutros, cLancamentos lancamento, cReembolsoRec reembolso,
                                                string dtPagamento, string idfatagrupada, string textofaturaconfere, string nfornece,
                                                string dscodcontabilfornece, string idfornecedor, int idusuario, string valorcambio, int idpagamento,
                                                string dsfaturaconferencia, string idcontabaixa, bool fechaConexao, int idcontacliente)
        {
            // An unparsable or non-positive idcontabaixa falls back to nfornece. If that fails
            // too, the account is 0.
            int contaBaixa;
            if (!int.TryParse(idcontabaixa, out contaBaixa) || contaBaixa <= 0)
                int.TryParse(nfornece, out contaBaixa);
            // When the settlement account is the supplier's own and its code was given, no lookup
            // is needed. Otherwise the code is read from contascontabeis, "" if absent.
            string codigoBaixa = contaBaixa.ToString() == nfornece && !string.IsNullOrEmpty(dscodcontabilfornece)
                ? dscodcontabilfornece : codigoContabil(reembolso, contaBaixa);
            string codigoCliente = codigoContabil(reembolso, idcontacliente);
            decimal cambio;
            // A rate that does not parse under the current culture is stored as 0.
            if (!decimal.TryParse(valorcambio, out cambio))
                cambio = 0;
            int fatagrupada;
            // An unparsable idfatagrupada leaves 0, so the entries carry idpagamento instead.
            int.TryParse(idfatagrupada, out fatagrupada);
            // An unparsable payment date throws before any entry is written.
            DateTime data = Convert.ToDateTime(dtPagamento);

            // Each received refund yields a debit and a credit of equal value. The pair balances
            // only if both inserts succeed.
            foreach (int id in ids(idsReembolsos))
            {
                DataTable dt = reembolso.executaQuerySql(@"SELECT rr.idreembolso, rr.idVenda, rr.valorrecebido, rr.valorrecebidomo, vm.idcliente, vm.idempresa
                                                           FROM reembolsos_recebidos rr LEFT JOIN vendames vm ON vm.idvenda = rr.idVenda
                                                           WHERE rr.idreembolso = @id", false, new SqlParameter("@id", id));
                // Ids with no row are skipped silently.
                if (dt.Rows.Count == 0)
                    continue;
                DataRow r = dt.Rows[0];
                decimal valor = numero(r["valorrecebido"]);
                // Without a foreign-currency amount, the local amount is used for both.
                decimal valormo = r["valorrecebidomo"] == DBNull.Value ? valor : numero(r["valorrecebidomo"]);
                string complemento = "REEMBOLSO VENDA Nº " + r["idVenda"] + textofaturaconfere;
                // A sale without company posts to unit and company 1.
                int empresa = r["idempresa"] == DBNull.Value ? 1 : Convert.ToInt32(r["idempresa"]);
                lanca(lancamento, "D", contaBaixa, codigoBaixa, idfornecedor, valor, valormo, cambio, data, complemento, empresa, r["idVenda"], fatagrupada, idpagamento, id, idusuario);
                lanca(lancamento, "C", idcontacliente, codigoCliente, Convert.ToString(r["idcliente"]), valor, valormo, cambio, data, complemento, empresa, r["idVenda"], fatagrupada, idpagamento, id, idusuario);
            }

            foreach (int id in ids(idsReembolsosOutros))
            {
                DataTable dt = reembolso.executaQuerySql(@"SELECT r.idoutrosreembolsos, r.nvalor, r.nvalormo, r.idcontacontabil, r.idcliente, r.idempresa, c.dscodcontabil
                                                           FROM reembolsos_outros r LEFT JOIN contascontabeis c ON c.idcontacontabil = r.idcontacontabil
                                                           WHERE r.idoutrosreembolsos = @id", false, new SqlParameter("@id", id));
                if (dt.Rows.Count == 0)
                    continue;
                DataRow r = dt.Rows[0];
                decimal valor = numero(r["nvalor"]);
                decimal valormo = r["nvalormo"] == DBNull.Value ? valor : numero(r["nvalormo"]);
                string complemento = "REEMBOLSO Nº " + id + textofaturaconfere;
                int empresa = r["idempresa"] == DBNull.Value ? 1 : Convert.ToInt32(r["idempresa"]);
                // A refund without account posts its credit to account 0, and its code becomes "".
                int conta = r["idcontacontabil"] == DBNull.Value ? 0 : Convert.ToInt32(r["idcontacontabil"]);
                // These refunds have no sale, so idvenda is passed as null and idreembolso as 0.
                // Neither column is then written.
                lanca(lancamento, "D", contaBaixa, codigoBaixa, idfornecedor, valor, valormo, cambio, data, complemento, empresa, null, fatagrupada, idpagamento, 0, idusuario);
                lanca(lancamento, "C", conta, Convert.ToString(r["dscodcontabil"]), Convert.ToString(r["idcliente"]), valor, valormo, cambio, data, complemento, empresa, null, fatagrupada, idpagamento, 0, idusuario);
            }

            // Committing only at the end keeps all pairs in one transaction. With false the caller
            // commits.
            if (fechaConexao)
                lancamento.fechaTransacao();
        }

        /// <summary>
        /// Writes one FATREEMBOLSOS entry. Dates keep only the day part, and the complement is cut
        /// to 60 characters.
        /// </summary>
        private static void lanca(cLancamentos l, string operacao, int conta, string codigo, string idexterno, decimal valor, decimal valormo, decimal cambio,
                                  DateTime data, string complemento, int empresa, object idvenda, int fatagrupada, int idpagamento, int idreembolso, int idusuario)
        {
            // The same cLancamentos instance is reused for every insert, so it is reset before
            // each entry.
            l.AllClean();
            l.addCampo("idunidade", empresa);
            l.addCampo("idempresa", empresa);
            l.addCampo("dtmovimento", data.Date);
            l.addCampo("dtCompetencia", data.Date);
            l.addCampo("dscomplemento", complemento.Length > 60 ? complemento.Substring(0, 60) : complemento);
            l.addCampo("vlvalor", valor);
            l.addCampo("vlvalormo", valormo);
            l.addCampo("vlcambio", cambio);
            l.addCampo("dsoperacao", operacao);
            l.addCampo("idcontacontabil", codigo);
            l.addCampo("idreduzido", conta);
            // A missing external party is stored as "0".
            l.addCampo("idexterno", string.IsNullOrEmpty(idexterno) ? "0" : idexterno);
            l.addCampo("dssistemagerou", "S");
            l.addCampo("dsoperacaocontas", "FATREEMBOLSOS");
            if (idvenda != null && idvenda != DBNull.Value)
                l.addCampo("idvenda", idvenda);
            if (idreembolso > 0)
                l.addCampo("idreembolsorecebido", idreembolso);
            // An entry gets either idfatagrupada or idpagamento, never both.
            if (fatagrupada > 0)
                l.addCampo("idfatagrupada", fatagrupada);
            else
                l.addCampo("idpagamento", idpagamento);
            l.Insert(idusuario);
        }

        private static string codigoContabil(cGeradorSql banco, int idcontacontabil)
        {
            object codigo = banco.executaEscalar("SELECT dscodcontabil FROM contascontabeis WHERE idcontacontabil = @id", false,
                new SqlParameter("@id", idcontacontabil));
            return codigo == null || codigo == DBNull.Value ? "" : codigo.ToString();
        }

        private static decimal numero(object valor)
        {
            return valor == DBNull.Value || valor == null ? 0 : Convert.ToDecimal(valor);
        }

        /// <summary>
        /// "3, 5,,7" gives [3, 5, 7] and null gives an empty array. Any non-numeric item throws
        /// FormatException.
        /// </summary>
        private static int[] ids(string lista)
        {
            return (lista ?? "").Split(',').Select(i => i.Trim()).Where(i => i.Length > 0).Select(int.Parse).ToArray();
        }
    }
}
