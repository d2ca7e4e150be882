using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Seguranca
{
    /// <summary>
    /// The accounting parameters of each unit (table parametroscontabeis, one row per unit): the
    /// ledger accounts that postings use, due-date days and the flags that decide what is posted.
    /// </summary>
    public class cParametrosContabeis : cGeradorSql
    {
        public cParametrosContabeis() : base("parametroscontabeis") { }
        public cParametrosContabeis(SqlTransaction ttransacao) : base("parametroscontabeis")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #region Atributos

        [Atributo(IsPk = true)]
        public int idparametrocontabil { get; set; }
        public int idunidade { get; set; }
        public int idempresa { get; set; }
        /// <summary>Ledger account of the clients.</summary>
        public int nCliente { get; set; }
        /// <summary>Ledger account of the suppliers.</summary>
        public int nFornece { get; set; }
        /// <summary>The supplier that stands for "not defined yet": a sale cannot be processed with it.</summary>
        public int nForneceNaoDefinido { get; set; }
        public int nForBonus { get; set; }
        public int nForIRRF { get; set; }
        public int nDifeCambio { get; set; }
        public int nComRepasse { get; set; }
        public int nImportaNetCF { get; set; }
        public int nMoedaCartaoCredito { get; set; }
        public int nDiasRepasse { get; set; }
        public int nComissaoPorLiberacao { get; set; }
        public decimal nTaxaProvisaoEmiss { get; set; }
        /// <summary>Due day numbers of the client calendar (issue on day 1–10, 11–20, 21 on).</summary>
        public int nVcto1Cliente { get; set; }
        public int nVcto2Cliente { get; set; }
        public int nVcto3Cliente { get; set; }
        /// <summary>Due day numbers of the supplier calendar.</summary>
        public int nVcto1Fornec { get; set; }
        public int nVcto2Fornec { get; set; }
        public int nVcto3Fornec { get; set; }
        /// <summary>1: post sales paid in cash / on credit / by store card / directly to the supplier.</summary>
        public int dscontabilizapagovista { get; set; }
        public int dscontabilizapagoprazo { get; set; }
        public int dscontabilizapagocartaoloja { get; set; }
        public int dscontabilizapagodireto { get; set; }
        public int dsGerarContasPagoDinheiro { get; set; }

        #endregion

        /// <summary>Loads the parameters of the unit (all zero when the unit has none).</summary>
        public void carregarParametros(int idUnidade)
        {
            AllClean();
            addWhere("idunidade", idUnidade);
            CarregarObj();
        }

        /// <summary>The unit's parameters as column name → value text (empty when the unit has none).</summary>
        public Dictionary<string, string> CarregarParametrosUnidade(object idUnidade, bool fechaConexao = false)
        {
            DataTable dt = executaQuerySql("SELECT * FROM parametroscontabeis WHERE idunidade = @idunidade", fechaConexao,
                new SqlParameter("@idunidade", Convert.ToInt32(idUnidade)));
            var resultado = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (dt.Rows.Count > 0)
                foreach (DataColumn c in dt.Columns)
                    resultado[c.ColumnName] = Convert.ToString(dt.Rows[0][c]);
            return resultado;
        }

        /// <summary>
        /// The due date that the static calculaDataVencimento of tipoVenda (e.g. cVendasEmissivo)
        /// works out for a client or supplier of the unit, with that method's defaults for the rest.
        /// </summary>
        public DateTime calculaDataVencimento(Type tipoVenda, SqlTransaction transacao, int idUnidade, DateTime dtEmissao, int idFornecedor, int idCliente)
        {
            MethodInfo metodo = tipoVenda.GetMethod("calculaDataVencimento", BindingFlags.Public | BindingFlags.Static);
            if (metodo == null)
                throw new ArgumentException(tipoVenda.Name + " não calcula vencimentos.", "tipoVenda");
            object[] valores = { transacao, idUnidade, dtEmissao, idFornecedor, idCliente };
            object[] argumentos = metodo.GetParameters()
                .Select((p, i) => i < valores.Length ? valores[i] : p.DefaultValue)
                .ToArray();
            return (DateTime)metodo.Invoke(null, argumentos);
        }
    }
}
