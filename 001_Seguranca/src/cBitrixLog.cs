using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Log of the calls to the CRM (Bitrix) that create a sale's card: the request and the reply, with the deal and contact ids.</summary>
    public class cBitrixLog : cGeradorSql
    {
        public cBitrixLog() : base("BitrixLog") { }
        public cBitrixLog(SqlTransaction ttransacao) : base("BitrixLog")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
