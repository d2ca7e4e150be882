using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        public int countContas(object dsfiltro, object dtvenclista, object flbaixaparcela, object idunidadeM)
        {

            var sql = @"
				   SELECT C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,
						  C.vltitulo, C.dsobservacao, C.idparcela,
						  CASE C.flbaixaparcela
						  WHEN 0 THEN 'Não'
						  ELSE 'Sim'
						  END AS flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil AS Despesas, C.idunidade,
						  ROW_NUMBER() OVER (order by  C.idconta) as RowNumber
						  FROM contas AS C
						  LEFT OUTER JOIN	usuarios AS U ON C.idcreddev = U.idusuario
						  LEFT OUTER JOIN contascontabeis AS CC ON C.idcontrapartida = CC.idcontacontabil
						  WHERE 1=1
						  {0} {1} {2}
						  ";

            // A null dsfiltro throws here. An empty string skips the text filter entirely.
            if (dsfiltro.ToString() != "")
            {
                // The filter text is appended before the string.Format call below, so braces are
                // doubled to stay literal instead of being read as placeholders or throwing
                // FormatException. Quotes are doubled so the text stays inside the LIKE string
                // literal.
                var filtro = dsfiltro.ToString().Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
                sql = sql + " AND (C.idconta LIKE '%" + filtro + "%'";
                sql = sql + " OR C.idtitulo LIKE '%" + filtro + "%'";
                sql = sql + " OR C.dtemissao LIKE '%" + filtro + "%'";
                sql = sql + " OR C.dtvencimento LIKE '%" + filtro + "%'";
                sql = sql + " OR C.vlfatura LIKE '%" + filtro + "%'";
                sql = sql + " OR C.vltitulo LIKE '%" + filtro + "%'";
                sql = sql + " OR C.dsobservacao LIKE '%" + filtro + "%' COLLATE Latin1_General_CI_AI";
                sql = sql + " OR C.idparcela LIKE '%" + filtro + "%'";
                sql = sql + " OR C.flbaixaparcela LIKE '%" + filtro + "%' COLLATE Latin1_General_CI_AI";
                sql = sql + " OR U.nmusuario LIKE '%" + filtro + "%' COLLATE Latin1_General_CI_AI";
                sql = sql + " OR C.dtpagamento LIKE '%" + filtro + "%'";
                sql = sql + " OR CC.nmcontacontabil LIKE '%" + filtro + "%' COLLATE Latin1_General_CI_AI )";
            }


            sql = sql + @"GROUP BY C.idconta, C.idtitulo, C.dtemissao, C.dtvencimento, C.vlfatura,
						  C.vltitulo, C.dsobservacao, C.idparcela, flbaixaparcela, U.nmusuario, C.dtpagamento, CC.nmcontacontabil, C.idunidade";

            // The three values are inserted verbatim after "WHERE 1=1" as SQL fragments. Callers
            // must pass either a complete clause starting with AND or an empty value. They also
            // land before the text filter and the GROUP BY, which were appended to the end of the
            // template.
            sql = string.Format(sql, dtvenclista, flbaixaparcela, idunidadeM);

            // The whole grouped result is loaded only to count its rows.
            return this.executaQuerySql(sql, true).Rows.Count;
        }

        public DataTable carregarContasCartoes(string layoutEmpresa, int idOperadora, string nrFatura, string textopesquisar)
        {
            string strSQL = @" select 
                            contas.idconta,
	                        dtemissao, ";

            if (layoutEmpresa == "CIELO")
            {
                // CIELO codes are left-padded with zeros to six characters, e.g. "1234" becomes
                // "001234". LEN ignores trailing spaces, which is why RTrim is paired with it. A
                // code longer than six gives REPLICATE a negative count, which yields NULL for the
                // whole column.
                strSQL += @"REPLICATE('0', 6 - LEN(dsnfautorizacao)) + RTrim(dsnfautorizacao) dsnfautorizacao, ";
                strSQL += @"REPLICATE('0', 6 - LEN(CartoesDaVenda.dsAutorizacao)) + RTrim(CartoesDaVenda.dsAutorizacao) dsAutorizacao, ";
            }
            else
            {
                strSQL += @"  RTrim(dsnfautorizacao) dsnfautorizacao , RTrim(CartoesDaVenda.dsAutorizacao) dsAutorizacao, ";
            }
            strSQL += @"     cvv.nValorParcela as vlBruto,
                            vltitulo, 
                            contas.idsequenciaparcela,
                            CartoesDaVenda.nTaxaCC,
                            cartoesdavenda.nNumeroCartao,
							contas.dtvencimento,
							contas.idparcela,
case when contas.vlliquidoArq is null then 0
when contas.vlliquidoArq = 0 then 0
else
 contas.vlliquidoArq - contas.vltitulo
end as vlDiferenca,
contas.vlLiquidoArq,
contas.idvenda,
contas.idcreddev as idOperadora,
p.dsRazao as dsNomeOperadora, contas.nrFatura, contas.idcartoesdavenda, CartoesDaVenda.localizador as nimportadorvenda, CartoesDaVenda.dsnome,CartoesDaVenda.contrato, CartoesDaVenda.dscpfcnpj as documento,CartoesDaVenda.pagamentoId, SeuNumero, NossoNumero
                      FROM            contas 
					  INNER JOIN Pessoas p on p.idpessoa = contas.idcreddev
INNER JOIN CartoesDaVenda ON contas.idcartoesdavenda = CartoesDaVenda.IdLancamento
INNER JOIN CartoesDaVendaVencimento cvv on cvv.idVencimentoCartao = contas.idVencimentoParcela
INNER JOIN VendaMes vm on vm.idvenda = contas.idvenda   ";
            // This query has no WHERE. Every condition appended from here on extends the ON clause
            // of the VendaMes inner join, which filters rows the same way a WHERE would. Each
            // added fragment must start with "and", and no join may be appended after this point.
            if (idOperadora > 0)
            {
                strSQL += @"  and (idcreddev = 0 or idcreddev = {0}) ";
                // Formatting only runs on this branch. It is safe only because nothing earlier in
                // strSQL contains braces; adding any literal brace above this line would break the
                // call.
                strSQL = String.Format(strSQL, idOperadora);
            }
            if (layoutEmpresa != "SICOOB" && layoutEmpresa != "FUNPAY" && layoutEmpresa != "OUTROS")
            {
                strSQL = strSQL + " and p.dsrazao like '%" + (layoutEmpresa ?? "").Replace("'", "''") + "%' ";

            }

            // Keeps only open accounts (naberfech = 0) whose sale situation is 0 or null, or is 3
            // with a cancellation date on the sale.
            strSQL += @" and contas.naberfech = 0  and ((contas.nsituacaovenda = 0 or contas.nsituacaovenda is null or (contas.nsituacaovenda = 3 and vm.dDataCancelamento is not null))) and  ((vm.nsituacao <> 3 or vm.nsituacao is null or vm.dDataCancelamento is not null )) ";


            // A null nrFatura is not equal to "", so it takes this branch and matches nrfatura =
            // ''. Only an empty string selects the accounts that are not yet on any invoice.
            if (nrFatura != "")
            {
                strSQL = strSQL + " and contas.nrfatura = '" + (nrFatura ?? "").Replace("'", "''") + "' ";
            }

            else
            {
                strSQL += " and contas.nrfatura is null  ";
            }
            // A null textopesquisar also enters this branch. The resulting LIKE '%%' matches every
            // non-null value.
            if (textopesquisar != "")
            {
                var pesquisa = (textopesquisar ?? "").Replace("'", "''");
                strSQL = strSQL + " and (CartoesDaVenda.dsnome like '%" + pesquisa + "%' or CartoesDaVenda.localizador like '%" + pesquisa + "%' or CartoesDaVenda.dsautorizacao like '%" + pesquisa + "%'  or CartoesDaVenda.dscpfcnpj like '%" + pesquisa + "%') ";

            }
            // SICOOB rows are grouped by card sale; every other layout is ordered by authorization
            // code. Both orderings then sort by installment sequence.
            if (layoutEmpresa != "SICOOB")
            {
                strSQL += " ORDER BY dsnfautorizacao,idsequenciaparcela ";

            }
            else
            {
                strSQL += " ORDER BY idcartoesdavenda,idsequenciaparcela ";

            }

            return this.executaQuerySql(strSQL, true);
        }


        /// <summary>
        /// Carrega o saldo do cliente
        /// </summary>
        /// <param name="idCliente">Código do cliente</param>
        /// <returns>Retorna o saldo</returns>
        public double carregaSaldoCliente(string idCliente,
                bool fechaconexao = true)
        {
            // The branch is fixed at 1 for the client balance.
            string sql = "[dbo].[saldo_antecipado_cliente] " +
                    "@cliente = '{0}', @filial = 1";

            sql = string.Format(sql, (idCliente ?? "").Replace("'", "''"));

            return Convert.ToDouble(this.executaEscalar(sql,
                    fechaconexao).ToString());
        }

        /// <summary>
        /// Carrega o saldo do Fornecedor
        /// </summary>
        /// <param name="idFornecedor">Código do Fornecedor</param>
        /// <param name="idFilial">Filial</param>
        /// <returns>Retorna o saldo</returns>
        public double carregaSaldoFornecedor(string idFornecedor,
                string idFilial = "1", bool fechaconexao = true)
        {
            string sql = "[dbo].[saldo_antecipado_fornecedor] " +
                "@fornecedor = '{0}', @filial = '{1}'";

            sql = string.Format(sql, (idFornecedor ?? "").Replace("'", "''"),
                    (idFilial ?? "").Replace("'", "''"));

            return Convert.ToDouble(this.executaEscalar(sql,
                    fechaconexao).ToString());
        }

        public decimal getPagamentoPrePagamento(int idVenda, int idSeqItem)
        {
            // The LEFT JOIN behaves as an inner join because the WHERE tests columns of contas.
            string sql = @"SELECT ISNULL(SUM(ISNULL(p.nvalor, 0)), 0) AS vlPago
FROM Pagamentos AS p LEFT OUTER JOIN
contas AS c ON c.idconta = p.idconta
WHERE (c.idcategoria = 5)
AND (c.idtptitulo = 7)
AND (c.idvenda = {0})
AND (c.idseqitens = {1})";

            sql = string.Format(sql, idVenda, idSeqItem);

            object retorno = this.executaEscalar(sql, false);
            // ISNULL keeps the sum non-null, but unboxing still requires the scalar to come back
            // as decimal.
            return (decimal)retorno;
        }
        public string paxPrincipalReceptivo(int idVenda)
        {
            string sql = @"select top(1) nmpax from paxreceptivo WHERE flprincipal = 'SIM' and idvenda = {0}";

            sql = string.Format(sql, idVenda);

            object retorno = this.executaEscalar(sql, false);
            // The (string) cast passes null through when there is no result; a DBNull value would
            // throw.
            return (string)retorno;
        }


        public decimal getPagamentoItemReceptivoFornecedor_duplicidade(int idVenda, int idSeqItem)
        {
            decimal vlPagamentoItemReceptivoFornecedor = 0;
            DataTable dt = new DataTable();
            string sql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'FATPAGARITEM'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
            sql = string.Format(sql, idVenda, idSeqItem);
            DataTable retorno = this.executaQuerySql(sql, false);
            foreach (DataRow dr in retorno.Rows)
            {
                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    vlPagamentoItemReceptivoFornecedor = Convert.ToDecimal(dr["vlPago"].ToString());
                }

                if (dr["nrfatura"].ToString().Length > 0)
                {
                    // 1 acts as a marker meaning "already invoiced", and it overrides the paid
                    // amount. Callers only test the result against zero. Each row overwrites the
                    // previous one, so the last row decides.
                    vlPagamentoItemReceptivoFornecedor = 1;
                }

            }
            return vlPagamentoItemReceptivoFornecedor;
        }
        public decimal getPagamentoItemReceptivoFornecedor(int idVenda, int idSeqItem)
        {
            decimal vlPagamentoItemReceptivoFornecedor = 0;
            DataTable dt = new DataTable();
            string sql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago,
case when s.dscateg='H' or  s.dscateg='A' then
 (select top(1) dsfaturaconferencia from vendapax where  (vendapax.idvenda = {0})AND (vendapax.idseqitens = {1}))
else 
 null
end as dsfaturaconferencia,
case when s.dscateg='H' or  s.dscateg='A'  then  isnull((select sum(nValor) from PagamentosPax where  (PagamentosPax.idvenda = {0})AND (PagamentosPax.idseqitens = {1})),0)
else 
 0
end as vlPagoPorPax
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'FATPAGARITEM'
left outer join Servicos s on s.IdServico = vi.IDSERVICO
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
            sql = string.Format(sql, idVenda, idSeqItem);
            DataTable retorno = this.executaQuerySql(sql, false);
            foreach (DataRow dr in retorno.Rows)
            {
                if (!string.IsNullOrEmpty(dr["vlPagoPorPax"].ToString()))
                {
                    vlPagamentoItemReceptivoFornecedor += Convert.ToDecimal(dr["vlPagoPorPax"].ToString());
                }
                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    vlPagamentoItemReceptivoFornecedor += Convert.ToDecimal(dr["vlPago"].ToString());
                }

                // An invoice number or a conference invoice forces the result to 1, replacing the
                // sums added above for this row. Later rows keep adding onto that value, so the
                // result is meaningful only as zero or non-zero.
                if (!string.IsNullOrEmpty(dr["dsfaturaconferencia"].ToString()))
                {
                    vlPagamentoItemReceptivoFornecedor = 1;
                }
                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    vlPagamentoItemReceptivoFornecedor = 1;
                }

            }
            return vlPagamentoItemReceptivoFornecedor;
        }
        public decimal GetPagamentoRepasse(int idVenda, int idSeqitens = 0)
        {
            decimal vlPagamentoRepassse = 0;
            DataTable dt = new DataTable();
            string sql = @"SELECT c.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from contas c where c.idvenda = {0} and c.dsoperacao = 'FATPAGARREPASSE'
and  (c.idvenda = {0}) ";
            // An idSeqitens of 0 covers every item of the sale. string.Format ignores the unused
            // argument when {1} is absent.
            if (idSeqitens != 0)
            {
                sql += " and (c.idseqitens = {1}) ";
            }
            sql = string.Format(sql, idVenda, idSeqitens);
            DataTable retorno = this.executaQuerySql(sql, false);
            foreach (DataRow dr in retorno.Rows)
            {
                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    // nrfatura must hold numeric text, or Convert.ToDecimal throws
                    // FormatException. The value is reset to the invoice number and the paid sum
                    // is added on top, so the result is meaningful only as zero or non-zero.
                    vlPagamentoRepassse = Convert.ToDecimal(dr["nrfatura"].ToString());
                }
                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    vlPagamentoRepassse += Convert.ToDecimal(dr["vlPago"].ToString());
                }

            }
            return vlPagamentoRepassse;
        }

        public decimal GetPagamentoVendedorExtra(int idVenda, int idSeqItem)
        {
            decimal valor = 0;
            DataTable dt = new DataTable();
            string sql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'RECEBEREXTRA'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
            sql = string.Format(sql, idVenda, idSeqItem);
            DataTable retorno = this.executaQuerySql(sql, false);
            foreach (DataRow dr in retorno.Rows)
            {
                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    valor = Convert.ToDecimal(dr["nrfatura"].ToString());
                }
                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    valor += Convert.ToDecimal(dr["vlPago"].ToString());
                }

            }
            return valor;
        }
        public decimal GetPagamentoItensFaturado(int idVenda, int idSeqItem)
        {
            decimal valor = 0;
            DataTable dt = new DataTable();
            string sql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'RECEBERFATURADO'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
            sql = string.Format(sql, idVenda, idSeqItem);
            DataTable retorno = this.executaQuerySql(sql, false);
            foreach (DataRow dr in retorno.Rows)
            {
                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    valor = Convert.ToDecimal(dr["nrfatura"].ToString());
                }
                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    valor += Convert.ToDecimal(dr["vlPago"].ToString());
                }

            }
            return valor;
        }
        public decimal GetPagamentoContasReeembolso(int idVenda, int idReembolsoEmissivo, int idContaEditada, string dsOperacao)
        {
            decimal valor = 0;
            DataTable dt = new DataTable();
            string sql = @" SELECT c.nrfatura,
isnull((select sum(p.nvalor) from pagamentos p where p.idconta = c.idconta),0) AS vlPago
from contas  c
where  c.idvenda = {0} ";
            if (idReembolsoEmissivo > 0)
            {
                sql += " and c.idReembolsoEmissivo = {1} ";
            }
            if (idContaEditada > 0)
            {
                sql += " and c.idconta = {2} ";
            }
            if (!string.IsNullOrEmpty(dsOperacao))
            {
                sql = sql + " and c.dsoperacao = '{3}' ";
            }

            // Unused placeholders are allowed; string.Format ignores the extra arguments.
            sql = string.Format(sql, idVenda, idReembolsoEmissivo, idContaEditada, (dsOperacao ?? "").Replace("'", "''"));
            // With neither a reimbursement nor an edited account given, the query is skipped and 0
            // is returned. Running it would match every account of the sale.
            if (idReembolsoEmissivo == 0 && idContaEditada == 0)
            {
                valor = 0;
            }
            else
            {
                DataTable retorno = this.executaQuerySql(sql, false);
                foreach (DataRow dr in retorno.Rows)
                {
                    if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                    {
                        valor = Convert.ToDecimal(dr["nrfatura"].ToString());
                    }
                    if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                    {
                        valor += Convert.ToDecimal(dr["vlPago"].ToString());
                    }

                }
            }

            return valor;
        }

        public int getValidaComissaoEmissor(string idemissor, string tipovenda)
        {
            int valor = 0;

            string sql2 = this.executaEscalar("select tipovenda from usuariospermissoes u1  join usuarios u on u.idusuario = u1.idusuario where u.idpessoa = '" + (idemissor ?? "").Replace("'", "''") + "' ", false) as string;
            // Returns 1 when the emitter's user has no tipovenda configured, or when the
            // configured text contains tipovenda. Only the first row returned is read. A null
            // tipovenda makes Contains throw ArgumentNullException.
            if (String.IsNullOrEmpty(sql2) || sql2.Contains(tipovenda) != false)
            {
                valor = 1;
            }
            else
            {
                valor = 0;
            }


            return valor;
        }

        public decimal GetPagamentoEmissor(int idVenda, int idSeqItem)
        {
            decimal valor = 0;
            DataTable dt = new DataTable();
            string sql = @"SELECT vi.idescala idEscala, c.nrfatura,
isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
from vendaitens vi
LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
c.dsoperacao = 'FATPAGAREMISSOR'
where  (vi.idvenda = {0})
AND (vi.idseqitens = {1}) ";
            sql = string.Format(sql, idVenda, idSeqItem);
            DataTable retorno = this.executaQuerySql(sql, false);
            foreach (DataRow dr in retorno.Rows)
            {
                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    valor = Convert.ToDecimal(dr["nrfatura"].ToString());
                }
                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    valor += Convert.ToDecimal(dr["vlPago"].ToString());
                }

            }
            return valor;
        }

        public decimal GetPagamentoPessoaReembolso(int idVenda, int idSeqItem, string dsTipoOperacao)
        {
            decimal valor = 0;
            DataTable dt = new DataTable();
            string sql = @"SELECT vi.idescala idEscala, c.nrfatura,
                            isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
                            from vendaitens vi
                            LEFT OUTER JOIN contas AS c ON c.idvenda= vi.idvenda and c.idseqitens = vi.idseqitens and
                            c.dsoperacao = '{2}'
                            where  (vi.idvenda = {0})
                            AND (vi.idseqitens = {1}) ";
            sql = string.Format(sql, idVenda, idSeqItem, (dsTipoOperacao ?? "").Replace("'", "''"));
            DataTable retorno = this.executaQuerySql(sql, false);
            foreach (DataRow dr in retorno.Rows)
            {
                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    valor = Convert.ToDecimal(dr["nrfatura"].ToString());
                }
                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    valor += Convert.ToDecimal(dr["vlPago"].ToString());
                }

            }
            return valor;
        }

        public decimal GetPagamentoReembolsoReceptivo(int idReembolsoReceptivo)
        {
            decimal valor = 0;
            DataTable dt = new DataTable();
            // The outer aggregate always returns exactly one row. With no matching accounts, both
            // sums are NULL, their text is empty, and the result stays 0.
            string sql = @"select sum(nrfatura) nrfatura, sum(vlPago) vlPago
                        from (
	                        select c.nrfatura,
	                        isnull((select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0) AS vlPago
	                        from contas c
	                        where c.idreembolsosreceptivos = {0}
                        ) as t
                         ";

            sql = string.Format(sql, idReembolsoReceptivo);
            DataTable retorno = this.executaQuerySql(sql, false);
            foreach (DataRow dr in retorno.Rows)
            {

                if (!string.IsNullOrEmpty(dr["nrfatura"].ToString()))
                {
                    valor = Convert.ToDecimal(dr["nrfatura"].ToString());
                }
                if (!string.IsNullOrEmpty(dr["vlPago"].ToString()))
                {
                    valor += Convert.ToDecimal(dr["vlPago"].ToString());
                }

            }
            return valor;
        }
        public decimal getPagamentos(string idConta)
        {
            var qry = @"SELECT        ISNULL(SUM(ISNULL(nvalor, 0)), 0) AS vlPago
FROM            Pagamentos AS p
WHERE        (idconta = '{0}')";

            qry = String.Format(qry, (idConta ?? "").Replace("'", "''"));
            object retorno = this.executaEscalar(qry, false);
            return (decimal)retorno;
        }
        public decimal getPagamentosdoTitulo(string idtitulo)
        {
            var qry = @"SELECT        ISNULL(SUM(ISNULL(nvalor, 0)), 0) AS vlPago
FROM            Pagamentos AS p
left outer join contas c on c.idconta = p.idconta
WHERE        (c.idtitulo = '{0}')";

            qry = String.Format(qry, (idtitulo ?? "").Replace("'", "''"));
            object retorno = this.executaEscalar(qry, false);
            return (decimal)retorno;
        }
        public decimal getPagamentosComissaoPromotor(int idVenda)
        {
            // Always returns 0; no query is run.
            decimal vlPagamentoComissaoPromotor = 0;
            return vlPagamentoComissaoPromotor;
        }

        public PagamentoItem verificaPagamentosItem(int idVenda,
                int idSeqItens, int idUnidade, int idusuarioSession, int idPromotor, string tpvenda = "Emissivo")
        {
            cPagamentosPax cPgtoPax = new cPagamentosPax(trasacao);
            cVendaPax cVendaPax = new cVendaPax(trasacao);

            PagamentoItem pgtItem = new PagamentoItem();

            // A null tpvenda throws here. Any value other than "Emissivo" takes the receptive
            // path.
            if (tpvenda.Equals("Emissivo"))
            {
                pgtItem.vlPagamentoFornecedor = (cPgtoPax.getPagamentosAoFornecedor(idVenda,
                        idSeqItens));
                pgtItem.pagamentoFornecedor = (pgtItem.vlPagamentoFornecedor !=
                        decimal.Zero);

                // Cliente
                pgtItem.vlPagamentoCliente = this.getPagamentosCliente(idVenda, 0, 1);
                pgtItem.pagamentoCliente = (pgtItem.vlPagamentoCliente !=
                        decimal.Zero);
                pgtItem.pagamentoClienteGeral = (pgtItem.vlPagamentoCliente !=
                 decimal.Zero);

            }
            else
            {
                // geral
                pgtItem.vlPagamentoCliente = this.getPagamentosCliente(idVenda, 0, 1);
                pgtItem.pagamentoClienteGeral = (pgtItem.vlPagamentoCliente !=
                 decimal.Zero);

                pgtItem.vlPagamentoFornecedor =
                   this.getPagamentoItemReceptivoFornecedor(idVenda, idSeqItens);
                pgtItem.pagamentoFornecedor = (pgtItem.vlPagamentoFornecedor !=
                        decimal.Zero);

                pgtItem.vlPagamentoCliente = this.getPagamentosCliente(idVenda, idSeqItens, 1);
                pgtItem.pagamentoCliente = (pgtItem.vlPagamentoCliente !=
                        decimal.Zero);



                pgtItem.vlPagamentoComissaoEmissor = (this.GetPagamentoEmissor(idVenda, idSeqItens));
                pgtItem.pagamentoComissaoEmissor = (pgtItem.vlPagamentoComissaoEmissor !=
                        decimal.Zero);
            }


            pgtItem.vlPagamentoImposto = this.getPagamentosImposto(idVenda, idSeqItens,
                    "FATPAGARIRRF");
            pgtItem.pagamentoImposto = (pgtItem.vlPagamentoImposto !=
                    decimal.Zero);

            pgtItem.vlPagamentoIOF = this.getPagamentosImposto(idVenda, idSeqItens,
                    "FATPAGARIOF");
            pgtItem.pagamentoIOF = (pgtItem.vlPagamentoIOF !=
                    decimal.Zero);
            pgtItem.vlPagamentoPromotor = this.getPagamentosPromotor(idVenda,
                    idSeqItens, idPromotor);

            pgtItem.pagamentoPromotor = (pgtItem.vlPagamentoPromotor !=
                    decimal.Zero);

            pgtItem.vlPagamentoPrePagamento = this.getPagamentoPrePagamento(idVenda,
                    idSeqItens);

            pgtItem.pagamentoPrePagamento = (pgtItem.vlPagamentoPrePagamento !=
                    decimal.Zero);
            //Repasse Receptivo
            pgtItem.vlPagamentoRepasse = this.GetPagamentoRepasse(idVenda,
                   idSeqItens);

            pgtItem.pagamentoRepasse = (pgtItem.vlPagamentoRepasse !=
                    decimal.Zero);
            pgtItem.vlPagamentoVendedor = (this.GetPagamentoVendedorExtra(idVenda,
                    idSeqItens));
            pgtItem.pagamentoVendedor = (pgtItem.vlPagamentoVendedor !=
                    decimal.Zero);

            // The reimbursement is sale-wide; the item is not considered.
            pgtItem.vlPagamentoReembolso = (decimal)(this.getPagamentosReembolsoCartoesVenda(idVenda));

            pgtItem.pagamentoReembolso = (decimal)(pgtItem.vlPagamentoReembolso) != decimal.Zero;

            DataTable dt = cVendaPax.verificaSituacaoFornecedor(idVenda, idSeqItens);

            cParametrosContabeis paramContab = new cParametrosContabeis(trasacao);
            paramContab.carregarParametros(idUnidade);
            pgtItem.geraContaDinheiro =
                   paramContab.dsGerarContasPagoDinheiro == 1;


            bool temFornecedorConferido = false;
            bool temFornecedorNaoConferido = false;


            // Status "2" marks a conferred supplier and "1" one not yet conferred, checked on both
            // the supplier and the commission status. The loop stops once both have been seen.
            // Only the conferred flag is stored on the result.
            foreach (DataRow row in dt.Rows)
            {
                //2 fornecedor conferido, com nStatusFornecedor

                if (!temFornecedorConferido)
                {
                    // DataRow indexers return DBNull rather than null, and its ToString gives "",
                    // so missing statuses never match.
                    temFornecedorConferido =
                       (row["nStatusFornecedor"]?.ToString() ?? "") == "2" ||
                        (row["nStatusFornecedorComissao"]?.ToString() ?? "") == "2"
                        ;
                }

                //verifica se existe algum fornecedor que não foi conferido
                if (!temFornecedorNaoConferido)
                {
                    temFornecedorNaoConferido =
                       (row["nStatusFornecedor"]?.ToString() ?? "") == "1" ||
                        (row["nStatusFornecedorComissao"]?.ToString() ?? "") == "1"
                        ;
                }

                if (temFornecedorConferido && temFornecedorNaoConferido)
                {
                    break; // vai sair do loop e não vai mais ver os proximos fornecedores
                }
            }

            pgtItem.fornecedorConferido = temFornecedorConferido;

            return pgtItem;
        }

        public void deletacontas(Object idvenda, int deletartodos = 0)
        {
            string _where = "";
            if (deletartodos == 1)
            {
                _where = " delete from contas  where idvenda = {0} ";
            }
            else
            {
                // When not deleting everything, only uninvoiced card accounts are removed, and
                // only when no account of the same card sale has a payment or an invoice. A card's
                // installments are therefore kept together once any of them has been touched.
                _where = @" delete from contas  where idvenda = {0}  AND nrfatura is null AND(idcartoesdavenda > 0)
                    and not exists(select nvalor from pagamentos p left outer join contas x
                    on x.idconta = p.idconta where x.idcartoesdavenda = contas.idcartoesdavenda)
                    and not exists(select nrfatura from contas x where x.idcartoesdavenda = contas.idcartoesdavenda and nrfatura is not null)
                   ";
            }

            _where = string.Format(_where, idvenda);
            this.executaQuerySql(_where, false);
        }

        public void removeContasCartoesDaVenda(int idVenda, int idCartoesDaVenda)
        {
            // SUM IS NULL means no payment rows exist. A recorded payment of 0 still blocks
            // deletion.
            var _where = @"DELETE FROM contas
WHERE        (idvenda = {0}) AND nrfatura is null AND (idCartoesDaVenda = {1}) AND
							 ((SELECT        SUM(nvalor) AS Expr1
								 FROM            Pagamentos AS p
								 WHERE        (idconta = contas.idconta)) IS NULL)";

            _where = string.Format(_where, idVenda, idCartoesDaVenda);
            this.executaNaoQuery(_where, false);
        }

        public void gerarContasVenda(cVendasMes venda, int idUsuarioSession)
        {
        }

        public decimal getPagamentosCartaoDaVenda(int idVenda,
                int idCartoesDaVenda, bool fecharConexao = true)
        {
            decimal value = 0.0m;

            try
            {
                // "0 = {1}" makes an idCartoesDaVenda of 0 cover every card of the sale.
                var query = @"
				SELECT
					ISNULL(SUM(Pg.nvalor), 0) AS Pgto
				FROM
					Pagamentos AS Pg LEFT OUTER JOIN
					contas AS c ON c.idconta = Pg.idconta
				WHERE
					(c.idvenda = {0}) AND (c.idCartoesDaVenda = {1} or 0 = {1})";

                query = string.Format(query, idVenda, idCartoesDaVenda);

                value = (decimal)executaEscalar(query, fecharConexao);

                // With no payments recorded, the total of invoiced titles is used instead, so an
                // invoiced card counts as paid.
                if (value == decimal.Zero)
                {
                    query = @" SELECT COALESCE(sum(vltitulo), 0) FROM CONTAS as c WHERE c.nrfatura is not null and 
                    (c.idvenda = {0}) AND(c.idCartoesDaVenda = {1} or 0 = {1})";
                    query = string.Format(query, idVenda, idCartoesDaVenda);
                    value = (decimal)executaEscalar(query, fecharConexao);
                }
                return value;
            }
            catch
            {
                return value;
            }
        }
    }
}
