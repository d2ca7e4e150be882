using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// The invoices and collection notices sent by mail (table faturasenviadas): to whom, which
    /// invoice (or financed sale), its kind and the due date it was about; and the financings
    /// whose collection notice is due.
    /// </summary>
    public class cFaturasEnviadas : cGeradorSql
    {
        public cFaturasEnviadas() : base("faturasenviadas") { }
        public cFaturasEnviadas(SqlTransaction ttransacao) : base("faturasenviadas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idfaturaenviada { get; set; }
        public int idCliente { get; set; }
        public int fatura { get; set; }
        public string tipoFatura { get; set; }
        public DateTime vencimento { get; set; }
        public DateTime dataEnvio { get; set; }
        public string email { get; set; }

        /// <summary>
        /// The financings (sale payments of type FINANCIAMENTO) with open instalments, one row per
        /// financed sale and debtor: Venda, idcreddev, Pagamento (the payment), Cliente, CPF and
        /// Email of the financed person, Agencia (the sale's client), VencimentoReal (the earliest
        /// open due date) and Parcela (that instalment's number).
        /// </summary>
        private const string sqlFinanciamentos = @"
            SELECT * FROM (
                SELECT c.idvenda AS Venda, c.idcreddev, cv.IdLancamento AS Pagamento, cv.dsnome AS Cliente, cv.dscpfcnpj AS CPF,
                       cv.dsemail AS Email, ag.dsRazao AS Agencia, MIN(c.dtvencimento) AS VencimentoReal,
                       (SELECT MIN(c2.idparcela) FROM contas c2 WHERE c2.idcartoesdavenda = cv.IdLancamento AND c2.tpconta = 1 AND c2.naberfech = 0) AS Parcela
                FROM contas c
                     JOIN cartoesdavenda cv ON cv.IdLancamento = c.idcartoesdavenda
                     LEFT JOIN vendames vm ON vm.idvenda = c.idvenda
                     LEFT JOIN pessoas ag ON ag.idPessoa = vm.idCliente
                WHERE cv.dsTipo = 'FINANCIAMENTO' AND c.tpconta = 1 AND c.naberfech = 0
                GROUP BY c.idvenda, c.idcreddev, cv.IdLancamento, cv.dsnome, cv.dscpfcnpj, cv.dsemail, ag.dsRazao
            ) f
            WHERE f.VencimentoReal < @hoje ";

        /// <summary>
        /// The financings whose earliest open instalment is overdue and that never had a collection
        /// notice; primeiraParcela: only those whose overdue instalment is the first one.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscarPrimeiroVencimento(bool primeiraParcela)
        {
            return lista(sqlFinanciamentos + @"
                AND (@primeiraParcela = 0 OR f.Parcela = 1)
                AND NOT EXISTS (SELECT 1 FROM faturasenviadas fe WHERE fe.tipoFatura = 'Financiamento' AND fe.fatura = f.Venda)
                ORDER BY f.Venda",
                new SqlParameter("@hoje", DateTime.Today), new SqlParameter("@primeiraParcela", primeiraParcela ? 1 : 0));
        }

        /// <summary>The financings whose earliest open instalment is overdue and had no notice for that due date yet.</summary>
        public List<Dictionary<string, dynamic>> BuscarVencidos()
        {
            return lista(sqlFinanciamentos + @"
                AND NOT EXISTS (SELECT 1 FROM faturasenviadas fe WHERE fe.tipoFatura = 'Financiamento' AND fe.fatura = f.Venda AND fe.vencimento = f.VencimentoReal)
                ORDER BY f.Venda",
                new SqlParameter("@hoje", DateTime.Today));
        }

        private List<Dictionary<string, dynamic>> lista(string sql, params SqlParameter[] parametros)
        {
            return executaQuerySql(sql, true, parametros).Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => (dynamic)(r[c] == DBNull.Value ? null : r[c]), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
