using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web;
using System.Data.SqlClient;
using RestSharp;
using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Seguranca
{
    public partial class cLancamentos : cGeradorSql
    {
        /// <summary>
        /// Doubles each single quote so the value stays inside the N'...' literal it is placed in.
        /// A null input returns null, which string interpolation writes as nothing.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Writes one supplier-account entry for a scheduled item, using the passed instance rather
        /// than this one. A zero or negative value writes nothing.
        /// </summary>
        public void GerarLancamentosEscala
         (
            cLancamentos lancamentos,
            Dictionary<string, dynamic> item,
            string tipoServico,
            decimal valorLancamento,
            Dictionary<string, dynamic> contasReceptivo,
            int fornecedor,
            string operacao,
            int usuario
         )
        {
            // Não gerar lançamento 0:
            if (valorLancamento <= 0)
                return;

            // With Venda 120, Sequencia 3 and tipoServico "TRASLADO", this gives "VENDA Nº 120 -
            // 3, TRASLADO".
            string strComplemento =
            $"VENDA Nº {item["Venda"]} - {item["Sequencia"]}, {tipoServico}";
            
            // Only positive values get past the guard above, so this is always "C".
            string dsoperacaoEmpresa = valorLancamento >= 0 ? "C" : "D";

            // Lançamento Conta Contábil do Fornecedor , conta crédito.
            lancamentos.addCampo("idvenda", item["Venda"]);
            lancamentos.addCampo("idlancamentodavenda", item["Venda"]);
            lancamentos.addCampo("iditem", item["Item"]);
            lancamentos.addCampo("idunidade", item["Unidade"]);
            lancamentos.addCampo("idempresa", item["Unidade"]);
            lancamentos.addCampo("dtmovimento", item["DataReserva"]);
            lancamentos.addCampo("dtcompetencia", item["DataApresentacao"]);
            lancamentos.addCampo("dscomplemento", strComplemento);
            lancamentos.addCampo("vlvalor", valorLancamento);
            lancamentos.addCampo("vlvalormo", valorLancamento);
            lancamentos.addCampo("dsoperacao", dsoperacaoEmpresa);
            lancamentos.addCampo("idcontacontabil", contasReceptivo["contaFornecedor"]);
            lancamentos.addCampo(" idreduzido", contasReceptivo["idContaFornecedor"]);
            lancamentos.addCampo("idexterno", fornecedor);
            lancamentos.addCampo("idmoeda", 1);
            lancamentos.addCampo("dssistemagerou", "S");
            lancamentos.addCampo("dsoperacaocontas", operacao);
            lancamentos.addCampo("idusuario", usuario);
            lancamentos.addCampo("idescala", item["Escala"]);
            // AllClean after Insert empties the field list, so the next call on the same instance
            // does not carry these fields over.
            lancamentos.Insert(usuario);
            lancamentos.AllClean();


        }
        /// <summary>
        /// Writes the company commission entry to the receptive revenue account. The sign picks the
        /// operation and the stored value is always the magnitude. For example, -50 is stored as 50
        /// with "D".
        /// </summary>
        public void GerarComissaoEmpresaEscala
        (
           cLancamentos lancamentos,
           Dictionary<string, dynamic> item,
           string operacao,
           decimal comissaoEmpresa,
           Dictionary<string, dynamic> contasReceptivo,
           int usuario
        )
        {
            // The sign must be read before the value is negated below, or every entry would become
            // "C".
            string dsoperacaoEmpresa = comissaoEmpresa >= 0 ? "C" : "D";

            if (comissaoEmpresa < decimal.Zero)
            {
                comissaoEmpresa *= -1;
            }
            // Zero writes nothing and returns before AllClean, so the instance keeps whatever
            // state it already had.
            if(comissaoEmpresa == decimal.Zero ) { return; }
            // Clearing first keeps fields left over from an earlier use of the instance out of
            // this insert.
            lancamentos.AllClean();
            lancamentos.idvenda = item["Venda"];
            lancamentos.idItem = item["Item"];
            lancamentos.idunidade = item["Unidade"];
            lancamentos.idempresa = item["Unidade"];
            lancamentos.dtmovimento = item["DataReserva"];
            lancamentos.dtCompetencia = item["DataApresentacao"];
            // With Venda 120 and Sequencia 3, this gives "VENDA Nº 120-3-FATCOMISSAOITEM".
            lancamentos.dscomplemento = $"VENDA Nº {item["Venda"]}-{item["Sequencia"]}-FATCOMISSAOITEM";
            lancamentos.vlvalor = comissaoEmpresa;
            lancamentos.vlvalormo = comissaoEmpresa;
            lancamentos.dsoperacao = dsoperacaoEmpresa;
            lancamentos.idcontacontabil = contasReceptivo["receitaReceptivo"];
            lancamentos.idreduzido = contasReceptivo["idReceitaReceptivo"];
            lancamentos.idexterno = 0;
            lancamentos.idmoeda = 1;
            lancamentos.dssistemagerou = "S";
            lancamentos.dsoperacaocontas = "FATCOMISSAOITEM";
            lancamentos.idusuario = usuario;
            lancamentos.idlancamentodavenda = item["Venda"];
            lancamentos.idescala = item["Escala"];
            lancamentos.InsertObj(usuario, true);
            lancamentos.AllClean();

        }


        /// <summary>
        /// The report methods below all build EXEC text. String arguments go through EscaparSql,
        /// and int arguments are written as plain digits.
        /// </summary>
        public List<Dictionary<string, object>> apiLancamentosContabeis(string periodoInicial, string periodoFinal)
        {
            string sql = $@"EXEC [dbo].[api_LancamentosContabeis] 
                                    @periodoinicial = N'{EscaparSql(periodoInicial)}',
                                    @periodofinal = N'{EscaparSql(periodoFinal)}' ";
            return executaQuerySqlListDynamic(sql);
        }
        public List<Dictionary<string, object>> apiLancamentosContabeisResultado(string periodoInicial, string periodoFinal)
        {
            string sql = $@"EXEC [dbo].[api_LancamentosContabeis_resultado] @periodoinicial = N'{EscaparSql(periodoInicial)}', @periodofinal = N'{EscaparSql(periodoFinal)}' ";
            return executaQuerySqlListDynamic(sql);
        }
        
         public List<Dictionary<string, object>> apiContasAbertas(string periodoInicial, string periodoFinal, int qualPeriodo)
        {
            // Arguments here are positional, so their order must match the procedure's parameter
            // order. qualPeriodo is sent as a quoted literal.
            string sql = $@"EXEC [dbo].[NK_apiContasAbertas]  N'{EscaparSql(periodoInicial)}', N'{EscaparSql(periodoFinal)}', '{qualPeriodo}' ";
            return executaQuerySqlListDynamic(sql);
            }
        public List<Dictionary<string, object>> apiContasBaixadas(string periodoInicial, string periodoFinal)
        {
            string sql = $@"EXEC	[dbo].[api_ContasBaixadas] @DataInicial = N'{EscaparSql(periodoInicial)}', @DataFinal = N'{EscaparSql(periodoFinal)}' ";
            return executaQuerySqlListDynamic(sql);
        }
        public List<Dictionary<string, object>> api_VendasRentabilidade_itens(string periodoInicial, string periodoFinal, int qualPeriodo, int nSistema)
        {
            // nLote is always sent as 0.
            string sql = $@" EXEC [dbo].[api_VendasRentabilidade_itens]
		@DataInicial = N'{EscaparSql(periodoInicial)}',
		@DataFinal = N'{EscaparSql(periodoFinal)}',
		@QualPeriodo = {qualPeriodo},
		@nSistema = {nSistema},
	    @nLote = 0";
            return executaQuerySqlListDynamic(sql);
        }
        public List<Dictionary<string, object>> api_ContasAbertas_Produtos(string periodoInicial, string periodoFinal, int qualPeriodo)
        {
            string sql = $@" EXEC	[dbo].[api_ContasAbertas_Produtos] @DataInicial = N'{EscaparSql(periodoInicial)}',@DataFinal = N'{EscaparSql(periodoFinal)}', @QualPeriodo = {qualPeriodo}";
            return executaQuerySqlListDynamic(sql);
        }
        public List<Dictionary<string, object>> api_ContasBaixadas_produtos(string periodoInicial, string periodoFinal)
        {
            string sql = " EXEC [dbo].[api_ContasBaixadas_produtos]	@DataInicial = N'" + EscaparSql(periodoInicial) + "', @DataFinal = N'" + EscaparSql(periodoFinal) + "' ";
            return executaQuerySqlListDynamic(sql);
        }
        public List<Dictionary<string, object>> api_LancamentosContabeisTodos(string periodoInicial, string periodoFinal, string tipoConta, string anoBase)
        {
            string sql = $" EXEC [dbo].[api_LancamentosContabeisTodos]\t\t@periodoinicial = N'{EscaparSql(periodoInicial)}',\t\t@periodofinal = N'{EscaparSql(periodoFinal)}',\t\t@tipoconta = N'{EscaparSql(tipoConta)}', @anobase = N'{EscaparSql(anoBase)}' ";
            return executaQuerySqlListDynamic(sql);
        }
        public List<Dictionary<string, object>> buscaReceitasDespesas(string dtInicial, string dtFinal, int idPacote,int idReduzido, int idFilial, int qualPeriodo)
        {
            string sql = $@" EXEC	[dbo].[sp_receitasDespesas]
		                            @dtInicial = N'{EscaparSql(dtInicial)}',
		                            @dtFinal = N'{EscaparSql(dtFinal)}',
		                            @idFilial = {idFilial},		                            
		                            @idPacote = {idPacote},
		                            @idReduzido = {idReduzido},
                                    @qualPeriodo = {qualPeriodo}";
            return executaQuerySqlListDynamic(sql);
            
        }


        /// <summary>
        /// Returns an empty string when the cash period of every given account is open on the
        /// payment date. Otherwise it returns a message naming the first account, in order 1 to 6,
        /// whose check returned 1.
        /// </summary>
        public string getFechamentoContaContabil(SqlTransaction transaction,
            string txtdatapagamento,
            string pIDContacontabil1,
            string pIDContacontabil2,
            string pIDContacontabil3,
            string pIDContacontabil4,
            string pIDContacontabil5,
            string pIDContacontabil6
        )
        {
            cCaixa caixa = new cCaixa(transaction);
           
            // Convert.ToDateTime parses with the current culture and throws FormatException on
            // text it cannot read. A null input gives DateTime.MinValue.
            DateTime Datapagamento =Convert.ToDateTime(txtdatapagamento);
            // A null or empty id becomes 0. Non-numeric text throws FormatException.
            int IDContacontabil1 = (!(string.IsNullOrEmpty(pIDContacontabil1))) ? Convert.ToInt32(pIDContacontabil1) : 0;
            int IDContacontabil2 = (!(string.IsNullOrEmpty(pIDContacontabil2))) ? Convert.ToInt32(pIDContacontabil2) : 0;
            int IDContacontabil3 = (!(string.IsNullOrEmpty(pIDContacontabil3))) ? Convert.ToInt32(pIDContacontabil3) : 0;
            int IDContacontabil4 = (!(string.IsNullOrEmpty(pIDContacontabil4))) ? Convert.ToInt32(pIDContacontabil4) : 0;
            int IDContacontabil5 = (!(string.IsNullOrEmpty(pIDContacontabil5))) ? Convert.ToInt32(pIDContacontabil5) : 0;
            int IDContacontabil6 = (!(string.IsNullOrEmpty(pIDContacontabil6))) ? Convert.ToInt32(pIDContacontabil6) : 0;

            // All six accounts are checked, including those whose id is 0.
            int MovimentoFechado1 = caixa.fncfechaMovimentoContabil(Datapagamento, IDContacontabil1, 0);
            int MovimentoFechado2 = caixa.fncfechaMovimentoContabil(Datapagamento, IDContacontabil2, 0);
            int MovimentoFechado3 = caixa.fncfechaMovimentoContabil(Datapagamento, IDContacontabil3, 0);
            int MovimentoFechado4 = caixa.fncfechaMovimentoContabil(Datapagamento, IDContacontabil4, 0);
            int MovimentoFechado5 = caixa.fncfechaMovimentoContabil(Datapagamento, IDContacontabil5, 0);
            int MovimentoFechado6 = caixa.fncfechaMovimentoContabil(Datapagamento, IDContacontabil6, 0);

            if (MovimentoFechado1 == 0 && MovimentoFechado2 == 0 && MovimentoFechado3 == 0 && MovimentoFechado4 == 0 && MovimentoFechado5 == 0 && MovimentoFechado6 == 0)
            {
                return ""; // Dados OK
            }
            else if (MovimentoFechado1 == 1)
            {
                return $"Caixa da conta ({IDContacontabil1}) não está aberto.";
            }
            else if (MovimentoFechado2 == 1)
            {
                return $"Caixa da conta ({IDContacontabil2}) não está aberto.";
            }
            else if (MovimentoFechado3 == 1)
            {
                return $"Caixa da conta ({IDContacontabil3}) não está aberto.";
            }
            else if (MovimentoFechado4 == 1)
            {
                return $"Caixa da conta ({IDContacontabil4}) não está aberto.";
            }
            else if (MovimentoFechado5 == 1)
            {
                return $"Caixa da conta ({IDContacontabil5}) não está aberto.";
            }
            else if (MovimentoFechado6 == 1)
            {
                return $"Caixa da conta ({IDContacontabil6}) não está aberto.";
            }
            return "";
        }


    }
}
