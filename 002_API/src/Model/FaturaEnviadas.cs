/*
 * Maps one row of the faturasenviadas table through cGeradorSql, whose table name both
 * constructors pass to the base; the second constructor can make the object work inside a caller's
 * open transaction.
 */
using System;
using System.Data.SqlClient;
using Seguranca;

namespace API.Model
{
    /// <summary>An invoice or collection notice mailed (table faturasenviadas), with the client's document and whether it was an overdue notice.</summary>
    public class FaturaEnviadas : cGeradorSql
    {
        public FaturaEnviadas() : base("faturasenviadas") { }
        public FaturaEnviadas(SqlTransaction ttransacao) : base("faturasenviadas")
        {
            // A null transaction leaves whatever connection and transaction the base set up.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                // The connection is taken from the transaction so that statements run on the
                // connection that owns it.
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
        public string documento { get; set; }
        public int flvencida { get; set; }
    }
}
