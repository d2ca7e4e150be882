/*
 * Works out what has been paid to suppliers on a sale or an item from PagamentosPax, together with
 * prepayments and checked amounts kept in VendaItens and conferenciapax. Each method returns a
 * single figure or one grouped row.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cPagamentosPax : cGeradorSql
    {
        public cPagamentosPax() : base("PagamentosPax", null, "") { }
        public cPagamentosPax(SqlTransaction ttransacao) : base("PagamentosPax")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public Decimal getPagamentosAoFornecedor(int idVenda, int idSeqItens)
        {
            string sql = "";
            // An idSeqItens of 0 means the whole sale: payments of all its items plus the sum of
            // every item's prepayment. Otherwise only that item counts; e.g. payments of 300 and
            // 200 plus a prepayment of 100 give 600. The ISNULLs turn missing rows into 0.
            if (idSeqItens != 0)
            {
                sql = " SELECT 	ISNULL(SUM(ISNULL(nValor, 0)), 0) + isnull((select coalesce(NVALORPREPAGTO,0) from vendaitens    where  vendaitens.idvenda = {0} and vendaitens.idseqitens = {1} ),0) AS totalPgto FROM PagamentosPax WHERE (IdVenda = {0}) AND (IdSeqItens = {1})";
                sql = string.Format(sql, idVenda, idSeqItens);
            }
            else
            {
                sql = @" SELECT ISNULL(SUM(ISNULL(nValor, 0)), 0)+isnull((select sum(coalesce(NVALORPREPAGTO,0))
                                                                     from   vendaitens    
                                                                     where  vendaitens.idvenda = {0}),0) AS totalPgto 
                         FROM   PagamentosPax WHERE (IdVenda = {0}) ";
                sql = string.Format(sql,idVenda);
            }
            return Convert.ToDecimal(this.executaEscalar(sql, false));

        }

        public DataTable getPagamentoParcialFornecedor(int idvenda,int idseqitens)
        {
            // Only payments with no passenger (idseqpax null) count. valordividido splits their
            // sum over the item's passengers with nstatusfornecedor 0, using 1 when there are
            // none, so 900 over 3 passengers gives 300. saldoabaixar is the net total minus that
            // sum: 1200 - 900 = 300. With no such payment the table has no row.
            string sql = string.Format(@"
                       select sum(nvalormo) / (select case when 
                        count(idvendapax) =0 then 1 else count(idvendapax) end from vendapax where nstatusfornecedor= 0
                        and vendapax.idvenda= {0} and vendapax.idseqitens = {1})  as valordividido, isnull(vi.NTOTALNETCOB-sum(nvalormo),0) as saldoabaixar,vi.ntotalnetcob
                        from pagamentospax p
                        join vendaitens vi on vi.idvenda = p.idvenda and vi.IDSEQITENS = p.IdSeqItens
                        where idseqpax is null and p.idvenda = {2} and p.IdSeqItens = {3} group by vi.NTOTALNETCOB
                         ", idvenda, idseqitens, idvenda, idseqitens);
            return this.executaQuerySql(sql, false);

        }

        /// <summary>
        /// Example: a net of 1000, a prepayment of 100 and checked amounts of 300 give 600. Only
        /// checks with a non-empty fatura text and no grouped fatura are subtracted.
        /// </summary>
        public decimal getSaldoComConferido(int idvenda, int idseqitens)
        {
            // The net owed minus prepayment minus checked amounts; when nothing has been checked
            // the subquery counts as 0.
            string sql = string.Format(@" select ntotalnetCOB-isnull(NVALORPREPAGTOCOB,0)-isnull((select sum(nvalor) from conferenciapax where (dsfaturaconferencia is not null and dsfaturaconferencia <> '')
	and idfatagrupada is null and idvenda = i.idvenda and idseqitens = i.idseqitens ),0) as ApagarComConferidos  
  from vendaitens i where i.idvenda = {0} and i.idseqitens = {1} ", idvenda, idseqitens);

            return Convert.ToDecimal(this.executaEscalar(sql, false));
        }
    }
}
