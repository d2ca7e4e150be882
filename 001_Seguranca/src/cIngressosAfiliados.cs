namespace Seguranca
{
    public class cIngressosAfiliados : cGeradorSql
    {
        public cIngressosAfiliados()
            : base("IngressosAfiliados")
        {
        }

        /// <summary>
        /// With a non-null transaction, this object runs on that transaction's connection.
        /// </summary>
        public cIngressosAfiliados(System.Data.SqlClient.SqlTransaction ttransacao) : base("IngressosAfiliados")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
