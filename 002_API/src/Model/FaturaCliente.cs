using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Seguranca;

namespace API.Model
{
    /// <summary>
    /// The client invoices (table faturacliente) as the API mails and shows them: the invoices
    /// still to be mailed and the overdue ones with their mail templates, a sale's legal document
    /// data, and the shapes that the invoice routes answer with.
    /// </summary>
    public class FaturaCliente : cGeradorSql
    {
        public FaturaCliente() : base("faturacliente") { }
        public FaturaCliente(SqlTransaction ttransacao) : base("faturacliente")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The invoices not mailed yet (flenviado 0), one row each: idfatura and fatura (its
        /// number), idcliente, email (the client's), tipotitulo (the title type, FATURA when
        /// none), vencimento (dd/MM/yyyy) and dtvencimento (yyyy-MM-dd), and the mail's subject
        /// and body templates (settings EmailFaturaAssunto and EmailFaturaCorpo).
        /// </summary>
        public List<Dictionary<string, string>> ListaFaturasDisponiveis()
        {
            return executaQuerySqlList(@"SELECT f.nrfatura AS idfatura, f.nrfatura AS fatura, f.idcliente, ISNULL(cli.dsEmail, '') AS email,
                                                ISNULL(UPPER(t.dstipotitulo), 'FATURA') AS tipotitulo,
                                                CONVERT(VARCHAR(10), f.dtvencimento, 103) AS vencimento, CONVERT(VARCHAR(10), f.dtvencimento, 120) AS dtvencimento,
                                                ISNULL((SELECT TOP 1 vlparametro FROM parametros WHERE nmparametro = 'EmailFaturaAssunto'), '') AS subject,
                                                ISNULL((SELECT TOP 1 vlparametro FROM parametros WHERE nmparametro = 'EmailFaturaCorpo'), '') AS body
                                         FROM faturacliente f
                                              LEFT JOIN pessoas cli ON cli.idPessoa = f.idcliente
                                              LEFT JOIN tipotitulo t ON t.idtipotitulo = f.idtptitulo
                                         WHERE f.flenviado = 0
                                         ORDER BY f.nrfatura", true);
        }

        /// <summary>
        /// The overdue invoices with a balance that had no overdue notice yet, ordered by client:
        /// cliente, email, documento (the client's CPF/CNPJ), fatura, vencimentoReal (yyyy-MM-dd),
        /// vlfatura, and the notice's subject and body (settings EmailFaturaVencidaAssunto and
        /// EmailFaturaVencidaCorpo).
        /// </summary>
        public List<Dictionary<string, string>> BuscarFaturasVencidas()
        {
            return executaQuerySqlList(@"SELECT f.idcliente AS cliente, ISNULL(cli.dsEmail, '') AS email, ISNULL(cli.dsCnpjCpf, '') AS documento, f.nrfatura AS fatura,
                                                CONVERT(VARCHAR(10), f.dtvencimento, 120) AS vencimentoReal, f.vlfatura,
                                                ISNULL((SELECT TOP 1 vlparametro FROM parametros WHERE nmparametro = 'EmailFaturaVencidaAssunto'), '') AS assunto,
                                                ISNULL((SELECT TOP 1 vlparametro FROM parametros WHERE nmparametro = 'EmailFaturaVencidaCorpo'), '') AS corpo
                                         FROM faturacliente f
                                              LEFT JOIN pessoas cli ON cli.idPessoa = f.idcliente
                                         WHERE f.dtvencimento < @hoje
                                           AND ISNULL(f.vlfatura, 0) - ISNULL((SELECT SUM(pg.nvalor) FROM contas c JOIN pagamentos pg ON pg.idconta = c.idconta
                                                                               WHERE c.nrfatura = f.nrfatura AND c.tpconta = 1), 0) > 0
                                           AND NOT EXISTS (SELECT 1 FROM faturasenviadas fe WHERE fe.fatura = f.nrfatura AND fe.tipoFatura = 'FATURA' AND fe.flvencida = 1)
                                         ORDER BY f.idcliente, f.dtvencimento, f.nrfatura", true, new SqlParameter("@hoje", DateTime.Today));
        }

        /// <summary>
        /// The data of a sale's legal document (factura): one row per item of a sale not cancelled,
        /// with the service, the fare (unitario), the taxes (taxa), the part exempt from VAT (fare
        /// and taxes: isentas), the part taxed at 10% (the agency's fees: iva10) and its VAT
        /// included (per10), each also in the sale's currency (…MO), the exchange rate, the
        /// passengers, and the client's name, RUC (tax id), address, phone and the sale's total.
        /// </summary>
        public List<Dictionary<string, dynamic>> BuscaDocumentosLegales(int venda)
        {
            DataTable dt = executaQuerySql(@"SELECT ISNULL(s.dsNome, vi.DSDESCRICAO1) AS Servico, ISNULL(vi.NPAX, 1) AS nPax, ISNULL(vi.NCAMBIOCLIENTE, 1) AS Cambio,
                                                    ISNULL(vi.NTARIFA, 0) AS unitario, ISNULL(vi.NTARIFAMO, 0) AS unitarioMO,
                                                    ISNULL(vi.NTAXAEMBARQUE, 0) + ISNULL(vi.NOUTRASTAXAS, 0) + ISNULL(vi.NSEGUROS, 0) AS taxa,
                                                    ISNULL(vi.NTAXAEMBARQUEMO, 0) + ISNULL(vi.NOUTRASTAXASMO, 0) + ISNULL(vi.NSEGUROSMO, 0) AS taxaMO,
                                                    ISNULL(vi.NTAXADU, 0) + ISNULL(vi.NRAV, 0) AS iva10, ISNULL(vi.NTAXADUMO, 0) + ISNULL(vi.NRAVMO, 0) AS iva10MO,
                                                    cli.dsRazao AS Nome, cli.dsCnpjCpf AS RUC, cli.dsEndereco AS Endereco, cli.dstelefones AS Telefone,
                                                    ISNULL(vm.nTotaldaVenda, 0) AS totalVenda
                                             FROM vendames vm
                                                  JOIN VendaItens vi ON vi.idvenda = vm.idvenda
                                                  LEFT JOIN Servicos s ON s.IdServico = vi.IDSERVICO
                                                  LEFT JOIN pessoas cli ON cli.idPessoa = vm.idCliente
                                             WHERE vm.idvenda = @venda AND ISNULL(vm.nSituacao, 0) <> 3
                                             ORDER BY vi.IDSEQITENS, vi.iditem", true, new SqlParameter("@venda", venda));
            var linhas = new List<Dictionary<string, dynamic>>();
            foreach (DataRow r in dt.Rows)
            {
                var linha = dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => (dynamic)(r[c] == DBNull.Value ? null : r[c]), StringComparer.OrdinalIgnoreCase);
                foreach (string valor in new[] { "Cambio", "unitario", "unitarioMO", "taxa", "taxaMO", "iva10", "iva10MO", "totalVenda" })
                    linha[valor] = Convert.ToDecimal(linha[valor]);
                linha["nPax"] = Convert.ToInt32(linha["nPax"]);
                linha["isentas"] = linha["unitario"] + linha["taxa"];
                linha["isentasMO"] = linha["unitarioMO"] + linha["taxaMO"];
                linha["per10"] = Math.Round((decimal)linha["iva10"] / 11, 2);
                linha["per10MO"] = Math.Round((decimal)linha["iva10MO"] / 11, 2);
                linhas.Add(linha);
            }
            return linhas;
        }

        /// <summary>The answer of FaturaCliente/ListaFaturasAPI.</summary>
        public class RetornoFatura
        {
            public int StatusCode { get; set; }
            public List<FaturaAPI> Fatura { get; set; }
        }

        /// <summary>An invoice with its totals (Situacao 1: settled).</summary>
        public class FaturaAPI
        {
            public int FaturaNumero { get; set; }
            public decimal FaturaValor { get; set; }
            public int ClienteId { get; set; }
            public string Cliente { get; set; }
            public string Emissor { get; set; }
            public string DataInicial { get; set; }
            public string DataFinal { get; set; }
            public string DataVencimento { get; set; }
            public string DataEmissao { get; set; }
            public int Situacao { get; set; }
            public decimal Pago { get; set; }
            public decimal Saldo { get; set; }
            public decimal Tarifas { get; set; }
            public decimal Taxas { get; set; }
            public decimal TaxasDU { get; set; }
            public decimal Repassado { get; set; }
            public decimal CCFinanciado { get; set; }
            public decimal Entrada { get; set; }
            public decimal Impostos { get; set; }
            public decimal Reembolso { get; set; }
        }

        /// <summary>The answer of FaturaCliente/ListaItensFatura: the invoice and its items.</summary>
        public class ItensFaturaAPI
        {
            public int Fatura { get; set; }
            public List<ItensFatura> Itens { get; set; }
        }

        /// <summary>A passenger of an item of an invoice's sale, with what the client owes for it.</summary>
        public class ItensFatura
        {
            public int VendaId { get; set; }
            public string Pax { get; set; }
            public string Bilhete { get; set; }
            public string LocalizadorPortal { get; set; }
            public string Emissor { get; set; }
            public string Descricao { get; set; }
            public string DataIn { get; set; }
            public string DataOut { get; set; }
            public decimal Taxas { get; set; }
            public decimal TaxaDU { get; set; }
            public decimal Repassado { get; set; }
            public decimal CCFinanciado { get; set; }
            public decimal ValorDevido { get; set; }
        }

        /// <summary>The detailed invoice (Fatura/FaturasDetalhadas): client, issuing unit, totals, sales and titles.</summary>
        public class Clientes
        {
            public string Cliente { get; set; }
            public string Endereco { get; set; }
            public string Numero { get; set; }
            public string Bairro { get; set; }
            public string Cidade { get; set; }
            public string CEP { get; set; }
            public string UF { get; set; }
            public string Telefones { get; set; }
            public string Email { get; set; }
            public string CNPJ { get; set; }
            public string Empresa { get; set; }
            public string Unidade { get; set; }
            public string EnderecoEmpresa { get; set; }
            public string NumeroEmpresa { get; set; }
            public string BairroEmpresa { get; set; }
            public string CNPJEmpresa { get; set; }
            public string EmailEmpresa { get; set; }
            public string TelefoneEmpresa { get; set; }
            public string CidadeEmpresa { get; set; }
            public string UFEmpresa { get; set; }
            public string DadosBancarios { get; set; }
            public string LogoEmpresa { get; set; }
            public int Situacao { get; set; }
            public decimal Pago { get; set; }
            public decimal Saldo { get; set; }
            public decimal Tarifas { get; set; }
            public decimal Taxas { get; set; }
            public decimal TaxasDU { get; set; }
            public decimal Repassado { get; set; }
            public decimal CCFinanciado { get; set; }
            public decimal Entrada { get; set; }
            public decimal Impostos { get; set; }
            public decimal Reembolso { get; set; }
            public List<VendasFatura> ListaVendasFatura { get; set; }
            public List<VencimentoFatura> ListaVencimentosFatura { get; set; }
        }

        /// <summary>A passenger of an item of the invoice's sales.</summary>
        public class VendasFatura
        {
            public int Venda { get; set; }
            public string Pax { get; set; }
            public string Bilhete { get; set; }
            public string Localizador { get; set; }
            public string Emissor { get; set; }
            public string Descricao { get; set; }
            public DateTime? In { get; set; }
            public DateTime? Out { get; set; }
            public decimal Tarifa { get; set; }
            public decimal TaxasDu { get; set; }
            public decimal Taxas { get; set; }
            public decimal CCFinanciado { get; set; }
            public decimal Repassado { get; set; }
            public decimal TotalDevido { get; set; }
        }

        /// <summary>A title (instalment) of the invoice; Conta R: receivable, P: payable (values negative).</summary>
        public class VencimentoFatura
        {
            public int? Venda { get; set; }
            public string Localizador { get; set; }
            public DateTime? Emissao { get; set; }
            public string Pax { get; set; }
            public int? Titulo { get; set; }
            public string TipoTitulo { get; set; }
            public int? Parcela { get; set; }
            public DateTime? Vencimento { get; set; }
            public decimal ValorTitulo { get; set; }
            public decimal Pago { get; set; }
            public decimal Saldo { get; set; }
            public string Conta { get; set; }
        }

        /// <summary>The answer of Fatura/ImportarDocumentosLegales: the client and the sale's items.</summary>
        public class DadosDaVenda
        {
            public string Nome { get; set; }
            public string RUC { get; set; }
            public string Endereco { get; set; }
            public string Telefone { get; set; }
            public decimal TotalVenda { get; set; }
            public List<ListaItens> Itens { get; set; }
        }

        /// <summary>An item of a sale's legal document (values in local currency and, …MO, in the sale's).</summary>
        public class ListaItens
        {
            public string Servico { get; set; }
            public decimal unitario { get; set; }
            public decimal unitarioMO { get; set; }
            public decimal taxa { get; set; }
            public decimal taxaMO { get; set; }
            public decimal isentas { get; set; }
            public decimal isentasMO { get; set; }
            public decimal iva10 { get; set; }
            public decimal iva10MO { get; set; }
            public decimal per10 { get; set; }
            public decimal per10MO { get; set; }
            public decimal Cambio { get; set; }
            public int nPax { get; set; }
        }
    }
}
