/*
 * Maps the PagarMeLog table, where each row keeps a Reference, a DataInclusão timestamp, raw Json
 * text and an Operacao name. It can be used on its own or inside an open transaction.
 */
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cPagarMeLog : cGeradorSql
    {
        public cPagarMeLog() : base("PagarMeLog", null, "") { }
        public cPagarMeLog(SqlTransaction ttransacao) : base("PagarMeLog")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        [Atributo(IsFk = true)]
        public int id{ get; set; }
        public string Reference { get; set; }
        public DateTime DataInclusão { get; set; }
        public string Json { get; set; }
        public string Operacao { get; set; }
    }
}
