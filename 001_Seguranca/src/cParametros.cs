using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>System settings (table parametros): one value, vlparametro, for each name, nmparametro.</summary>
    public class cParametros : cGeradorSql
    {
        public cParametros() : base("parametros") { }
        public cParametros(SqlTransaction ttransacao) : base("parametros")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idparametro { get; set; }
        public string nmparametro { get; set; }
        public string vlparametro { get; set; }

        /// <summary>The setting's value read through parametro (its connection and transaction), or padrao when it is not set.</summary>
        public string getParametroPorChaveString(cParametros parametro, string chave, string padrao = "")
        {
            parametro.AllClean();
            parametro.addWhere("nmparametro", chave);
            parametro.Carregar();
            string valor = parametro.getValorAsString("vlparametro");
            return parametro.temregistro && valor != "" ? valor : padrao;
        }

        /// <summary>The setting as a number, or padrao when it is not set or not a number.</summary>
        public int getParametroPorChaveInt(cParametros parametro, string chave, int padrao = 0)
        {
            int valor;
            return int.TryParse(getParametroPorChaveString(parametro, chave), out valor) ? valor : padrao;
        }

        /// <summary>The sales commission percentage of the system (setting "percomissao"); 0 when not set.</summary>
        public decimal BuscarPercentualComissao(bool fechaConexao = false)
        {
            decimal percentual = valorDecimal("percomissao");
            if (fechaConexao)
                this.fechaConexao();
            return percentual;
        }

        /// <summary>The percentage of the extras kept as profit (setting "perextralucro"); 0 when not set.</summary>
        public decimal BuscarPercentualComissionamentoExtra()
        {
            return valorDecimal("perextralucro");
        }

        private decimal valorDecimal(string chave)
        {
            decimal valor;
            return decimal.TryParse(getParametroPorChaveString(this, chave).Replace(",", "."), System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out valor) ? valor : 0;
        }
    }
}
