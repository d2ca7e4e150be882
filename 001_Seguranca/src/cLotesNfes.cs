namespace Seguranca
{
    public class cLotesNfes : cGeradorSql
    {
        public cLotesNfes(  ) : base ( "LotesNfes", null, "" ) { }
        public cLotesNfes(  System.Data.SqlClient.SqlTransaction ttransacao ) : base ( "LotesNfes" )
        {
            // A null transaction leaves the connection and transaction as the base constructor set
            // them, so the instance runs outside any transaction.
            if ( ttransacao != null )
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> SelecionaNotasFiscais(  )
        {
            // The company filter is fixed in the text, so only DALTELIX batches are ever returned.
            string sql = "select * from LotesNfes where Empresa = 'DALTELIX'";
            return base.executaQuerySqlList(  sql, false );
        }
    }
}
