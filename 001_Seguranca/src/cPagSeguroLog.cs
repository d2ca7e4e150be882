using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// A log row for each call to the PagSeguro (PagBank) and Cielo gateways and each of their
    /// notifications: the order or sale reference, the operation and the raw JSON.
    /// </summary>
    public class cPagSeguroLog : cGeradorSql
    {
        public cPagSeguroLog() : base("PagSeguroLog", null, "") { }
        public cPagSeguroLog(SqlTransaction ttransacao) : base("PagSeguroLog")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        [Atributo(IsPk = true)]
        public int id { get; set; }
        public string idPagSeguro { get; set; }
        public DateTime DataInclsão { get; set; }
        public string Json { get; set; }
        public string Operacao { get; set; }
    }
}
