using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// Client invoices (table faturacliente): the sales of a client in a period, billed together
    /// under one number (vendames.nrfatura) with one due date.
    /// </summary>
    public class cFaturaCliente : cGeradorSql
    {
        public cFaturaCliente() : base("faturacliente") { }
        public cFaturaCliente(SqlTransaction ttransacao) : base("faturacliente")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>Filters of the invoice list of the API: client, issue period and invoice number (0: any).</summary>
        public class ParametrosManuaisAPI
        {
            public int Cliente { get; set; }
            public string DataInicial { get; set; }
            public string DataFinal { get; set; }
            public int Fatura { get; set; }
        }

        /// <summary>Whether an invoice with this number exists.</summary>
        public bool isFaturaCliente(object nrfatura)
        {
            // Convert.ToInt32 throws for a non-numeric nrfatura and turns null into 0.
            object n = executaEscalar("SELECT COUNT(1) FROM faturacliente WHERE nrfatura = @fatura", false, new SqlParameter("@fatura", Convert.ToInt32(nrfatura)));
            return Convert.ToInt32(n) > 0;
        }

        /// <summary>One row per passenger of each item of the invoice's sales, with what the client owes for it.</summary>
        private const string sqlVendasFatura = @"SELECT vm.idVenda AS idvenda, vm.idEmissor AS idemissor, emi.dsRazao AS NomeEmissor,
                   ISNULL(vp.dsSobrenome, '') + ISNULL('/' + vp.dsNome, '') AS Pax, vp.dsBilheteLocInicial AS Bilhete, vi.NIMPORTADORVENDA AS LocPortal,
                   ISNULL(s.dsNome, '') + ISNULL(' - ' + vi.DSDESCRICAO1, '') AS Descricao, vi.DDATAIN AS DataIn, vi.DDATAOUT AS DataOut,
                   ISNULL(vi.NTARIFA, 0) AS Tarifa, ISNULL(vi.NTAXAEMBARQUE, 0) + ISNULL(vi.NSEGUROS, 0) + ISNULL(vi.NOUTRASTAXAS, 0) AS Taxas,
                   ISNULL(vi.NTAXADU, 0) AS TaxasDu, ISNULL(vi.NCOMISSAOREPASSE, 0) AS TotalRepasse, ISNULL(vi.NCOMISSAOREPASSE, 0) AS Comissao,
                   CASE WHEN ISNULL(vi.NPAX, 0) = 0 THEN ISNULL(vi.NPAGODIRETO, 0) ELSE ISNULL(vi.NPAGODIRETO, 0) / vi.NPAX END AS PagoCartao,
                   CASE WHEN ISNULL(vi.NPAX, 0) = 0 THEN ISNULL(vi.NTOTALITEM, 0) - ISNULL(vi.NPAGODIRETO, 0)
                        ELSE (ISNULL(vi.NTOTALITEM, 0) - ISNULL(vi.NPAGODIRETO, 0)) / vi.NPAX END - ISNULL(vi.NCOMISSAOREPASSE, 0) AS TotalDevido
            FROM vendames vm
                 JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
                 LEFT JOIN vendapax vp ON vp.IDITEM = vi.IDITEM
                 LEFT JOIN servicos s ON s.IdServico = vi.IDSERVICO
                 LEFT JOIN pessoas emi ON emi.idPessoa = vm.idEmissor
            WHERE vm.nrfatura = @fatura AND vm.nSituacao <> 3
            ORDER BY vm.idVenda, vi.IDSEQITENS, vp.idSeqPax";

        /// <summary>The invoice's sales, passenger by passenger (sistema: the system asking, for the record).</summary>
        public DataTable BuscaFatura(int fatura, string sistema)
        {
            // Returns one row per passenger. PagoCartao and TotalDevido split the item by NPAX,
            // then TotalDevido subtracts the whole passed-on commission. An item of 1000 with 400
            // by card, 2 passengers and commission 50 gives 250. An NPAX of 0 or null keeps the
            // whole item. Sales with nSituacao 3 are left out. An item with no passenger still
            // gives one row, with an empty Pax. ListaItensFaturasAPI and listaVendasFatura run the
            // same query.
            return executaQuerySql(sqlVendasFatura, true, new SqlParameter("@fatura", fatura));
        }

        /// <summary>The invoice's sales as the API lists its items.</summary>
        public DataTable ListaItensFaturasAPI(int fatura)
        {
            return executaQuerySql(sqlVendasFatura, true, new SqlParameter("@fatura", fatura));
        }

        /// <summary>The invoice's sales as records.</summary>
        public List<Dictionary<string, dynamic>> listaVendasFatura(int fatura, bool fechaConexao)
        {
            return lista(sqlVendasFatura, fechaConexao, new SqlParameter("@fatura", fatura));
        }

        /// <summary>
        /// The invoice's header: number, period, due date and value (vltotaldevido: what the client
        /// owes, negative when the agency owes the client), the client's and the issuing unit's
        /// registration data, and the invoice's totals as ListaFaturasAPI computes them.
        /// </summary>
        public List<Dictionary<string, dynamic>> CabecaFatura(int fatura, bool fechaConexao)
        {
            var cabeca = lista(@"SELECT f.nrfatura, f.idcliente, f.dtinicial, f.dtfinal, f.dtvencimento, f.dtemissao, f.vlfatura, ISNULL(f.vlfatura, 0) AS vltotaldevido,
                                        cli.dsRazao AS dsCliente, cli.dsEndereco AS EnderecoCliente, cli.dsNumero AS NrCliente, cli.dsBairro AS BairroCliente,
                                        cid.dscidade AS CidadeCliente, cli.nrcep AS CepCliente, est.dsestado AS UFCliente, cli.dstelefones AS dsTelefones,
                                        cli.dsEmail AS dsEmail, cli.dsCnpjCpf AS CnpjCliente,
                                        u.dsrazao AS empresa, u.nmunidade AS unidade, u.dsendereco AS enderecounidade, u.dsnumero AS numpredialunidade,
                                        u.dsbairro AS bairrounidade, u.dscnpj AS cnpjunidade, u.dsemail AS emailunidade, u.dstelefone AS telefoneunidade,
                                        u.dscidade AS cidadeUnidade, u.dsuf AS UFunidade, u.dsdadosbancarios, u.dslogo AS logounidade
                                 FROM faturacliente f
                                      LEFT JOIN pessoas cli ON cli.idPessoa = f.idcliente
                                      LEFT JOIN cidades cid ON cid.idcidade = cli.IdCidade
                                      LEFT JOIN estados est ON est.idestado = cid.idestado
                                      LEFT JOIN unidades u ON u.idunidade = f.idunidade
                                 WHERE f.nrfatura = @fatura", false, new SqlParameter("@fatura", fatura));
            // The totals come from ListaFaturasAPI, filtered on this number alone, so the header
            // and the invoice list agree. With no row, every total is 0.
            DataTable totais = ListaFaturasAPI(new ParametrosManuaisAPI { Fatura = fatura });
            foreach (Dictionary<string, dynamic> linha in cabeca)
            {
                // ISNULL keeps vltotaldevido from being null, and it is converted to decimal for
                // dynamic readers.
                linha["vltotaldevido"] = Convert.ToDecimal(linha["vltotaldevido"]);
                // These names must match ListaFaturasAPI's columns; a missing one makes
                // Rows[0][total] throw.
                foreach (string total in new[] { "valorpago", "saldo", "vltarifas", "vltaxas", "vltaxasdu", "vlrepassado", "vlccfinanciado", "vlentrada", "vlimpostos", "vlreembolsos" })
                    linha[total] = totais.Rows.Count > 0 ? Convert.ToDecimal(totais.Rows[0][total]) : 0m;
            }
            if (fechaConexao)
                this.fechaConexao();
            return cabeca;
        }

        /// <summary>
        /// The invoice's receivables and payables (TC "R" or "P") with what was paid and the balance
        /// of each instalment.
        /// </summary>
        public List<Dictionary<string, dynamic>> listaVencimentoFatura(int fatura, bool fechaConexao)
        {
            // TC is R only for tpconta 1; any other value, null included, gives P. Saldo is
            // vltitulo less its payments, so 500 with 200 paid gives 300.
            return lista(@"SELECT c.idvenda, (SELECT TOP 1 vi.NIMPORTADORVENDA FROM vendaitens vi WHERE vi.IDVENDA = c.idvenda) AS LocalizadorPortal,
                                  c.dtemissao, vm.dsNomePax AS PaxPrincipal, c.idtitulo, t.dstipotitulo AS TipoTitulo, c.idparcela, c.dtvencimento,
                                  c.vltitulo, ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS VlPago,
                                  c.vltitulo - ISNULL((SELECT SUM(pg.nvalor) FROM pagamentos pg WHERE pg.idconta = c.idconta), 0) AS Saldo,
                                  CASE WHEN c.tpconta = 1 THEN 'R' ELSE 'P' END AS TC
                           FROM contas c LEFT JOIN vendames vm ON vm.idVenda = c.idvenda LEFT JOIN tipotitulo t ON t.idtipotitulo = c.idtptitulo
                           WHERE c.nrfatura = @fatura ORDER BY c.dtvencimento, c.idvenda, c.idparcela", fechaConexao, new SqlParameter("@fatura", fatura));
        }

        /// <summary>
        /// The client invoices that match the filters, with their totals: what the client owes
        /// (vlfatura), paid and balance, fares, taxes, passed-on commission, card payments, down
        /// payments, taxes on the sale and refunds.
        /// </summary>
        public DataTable ListaFaturasAPI(ParametrosManuaisAPI parametros)
        {
            // Null parameters list every invoice, since Cliente and Fatura of 0 match any.
            parametros = parametros ?? new ParametrosManuaisAPI();
            DateTime inicio, fim;
            // TryParse uses the current culture, and a rejected date switches its bound off.
            // @inicio and @fim still receive a value, which the @tem flags make the query ignore.
            bool temInicio = DateTime.TryParse(parametros.DataInicial, out inicio), temFim = DateTime.TryParse(parametros.DataFinal, out fim);
            // The joins repeat each invoice once per sale item, so the invoice-level sums
            // (payments, down payments, taxes, refunds) are computed in subqueries instead.
            // valorpago counts receivables only: vlfatura 1000 with 600 paid gives saldo 400.
            // Fares, taxes and commission are multiplied by quantity; card payments are not.
            string sql = @"SELECT f.nrfatura, f.vlfatura, f.idcliente, cli.dsRazao AS dscliente, u.nmusuario AS dsusuario, f.dtinicial, f.dtfinal, f.dtvencimento, f.dtemissao,
                                  ISNULL((SELECT SUM(pg.nvalor) FROM contas c JOIN pagamentos pg ON pg.idconta = c.idconta WHERE c.nrfatura = f.nrfatura AND c.tpconta = 1), 0) AS valorpago,
                                  f.vlfatura - ISNULL((SELECT SUM(pg.nvalor) FROM contas c JOIN pagamentos pg ON pg.idconta = c.idconta WHERE c.nrfatura = f.nrfatura AND c.tpconta = 1), 0) AS saldo,
                                  ISNULL(SUM(vi.NTARIFA * vi.NQUANTIDADE), 0) AS vltarifas,
                                  ISNULL(SUM((vi.NTAXAEMBARQUE + vi.NSEGUROS + vi.NOUTRASTAXAS) * vi.NQUANTIDADE), 0) AS vltaxas,
                                  ISNULL(SUM(vi.NTAXADU * vi.NQUANTIDADE), 0) AS vltaxasdu,
                                  ISNULL(SUM(vi.NCOMISSAOREPASSE * vi.NQUANTIDADE), 0) AS vlrepassado,
                                  ISNULL(SUM(vi.NPAGODIRETO), 0) AS vlccfinanciado,
                                  ISNULL((SELECT SUM(vm2.nPagoDinheiro) FROM vendames vm2 WHERE vm2.nrfatura = f.nrfatura), 0) AS vlentrada,
                                  ISNULL((SELECT SUM(vm2.nValorImposto) FROM vendames vm2 WHERE vm2.nrfatura = f.nrfatura), 0) AS vlimpostos,
                                  ISNULL((SELECT SUM(re.valorDevolver) FROM reembolsos_emissivo re WHERE re.idfatcliente = f.nrfatura), 0) AS vlreembolsos
                           FROM faturacliente f
                                LEFT JOIN pessoas cli ON cli.idPessoa = f.idcliente
                                LEFT JOIN usuarios u ON u.idusuario = f.idusuario
                                LEFT JOIN vendames vm ON vm.nrfatura = f.nrfatura AND vm.nSituacao <> 3
                                LEFT JOIN vendaitens vi ON vi.IDVENDA = vm.idVenda
                           WHERE (f.idcliente = @cliente OR @cliente = 0) AND (f.nrfatura = @fatura OR @fatura = 0)
                             AND (@temInicio = 0 OR f.dtemissao >= @inicio) AND (@temFim = 0 OR f.dtemissao < @fim)
                           GROUP BY f.nrfatura, f.vlfatura, f.idcliente, cli.dsRazao, u.nmusuario, f.dtinicial, f.dtfinal, f.dtvencimento, f.dtemissao
                           ORDER BY f.nrfatura";
            // The end bound is the day after DataFinal with <, so the whole final day is kept.
            return executaQuerySql(sql, true, new SqlParameter("@cliente", parametros.Cliente), new SqlParameter("@fatura", parametros.Fatura),
                new SqlParameter("@temInicio", temInicio ? 1 : 0), new SqlParameter("@inicio", temInicio ? inicio.Date : DateTime.Today),
                new SqlParameter("@temFim", temFim ? 1 : 0), new SqlParameter("@fim", temFim ? fim.Date.AddDays(1) : DateTime.Today));
        }

        /// <summary>
        /// DBNull becomes null, and keys ignore case, so "VlPago" and "vlpago" reach the same
        /// value.
        /// </summary>
        private List<Dictionary<string, dynamic>> lista(string sql, bool fechaConexao, params SqlParameter[] parametros)
        {
            return executaQuerySql(sql, fechaConexao, parametros).Rows.Cast<DataRow>()
                .Select(r => r.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => (dynamic)(r[c] == DBNull.Value ? null : r[c]), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
