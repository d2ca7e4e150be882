using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>A log row for each exchange with the NFS-e provider: reference, operation and the raw JSON.</summary>
    public class cNotasFiscais_Log : cGeradorSql
    {
        public cNotasFiscais_Log() : base("NotasFiscais_Log") { }
        public cNotasFiscais_Log(SqlTransaction ttransacao) : base("NotasFiscais_Log")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int id { get; set; }
        public string reference { get; set; }
        public DateTime DataInclusão { get; set; }
        public string Json { get; set; }
        public string Operacao { get; set; }
    }
}
