using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The card that paid an imported sale, as the integrator sent it (table integracaocartoes).
    /// </summary>
    public class cIntegracaoCartoes : cGeradorSql
    {
        public cIntegracaoCartoes() : base("integracaocartoes") { }
        /// <summary>
        /// A non-null transaction also supplies its connection, so this object's commands join that
        /// transaction; with null, the defaults that cGeradorSql sets stay in place.
        /// </summary>
        public cIntegracaoCartoes(SqlTransaction ttransacao) : base("integracaocartoes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Id is the key that the generated SQL uses to address a row.
        /// </summary>
        [Atributo(IsPk = true)]
        public int Id { get; set; }
        /// <summary>The sale (idVenda).</summary>
        public int Venda { get; set; }
        public string Titular { get; set; }
        public string Bandeira { get; set; }
        public string NumeroCartao { get; set; }
        public string Validade { get; set; }
        public DateTime Emissao { get; set; }
        public int Parcelas { get; set; }
        public decimal Valor { get; set; }
        public string Autorizacao { get; set; }
        public string Moeda { get; set; }
        public int PagamentoId { get; set; }
    }
}
