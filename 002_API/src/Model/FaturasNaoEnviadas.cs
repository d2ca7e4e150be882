using System;
using System.Data.SqlClient;
using Seguranca;

namespace API.Model
{
    /// <summary>An invoice whose mail could not be sent (table faturasnaoenviadas).</summary>
    public class FaturasNaoEnviadas : cGeradorSql
    {
        public FaturasNaoEnviadas() : base("faturasnaoenviadas") { }
        /// <summary>
        /// With a transaction the record uses its connection, so its statements run inside it; null
        /// leaves the connection as the base set it.
        /// </summary>
        public FaturasNaoEnviadas(SqlTransaction ttransacao) : base("faturasnaoenviadas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The key of faturasnaoenviadas, marked through the attribute for cGeradorSql.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idfaturanaoenviada { get; set; }
        public int idCliente { get; set; }
        public int fatura { get; set; }
        public string tipoFatura { get; set; }
        public DateTime vencimento { get; set; }
        public DateTime dataEnvio { get; set; }
        public string email { get; set; }
        public string documento { get; set; }
    }
}
