/*
 * Reads the RegimeHotel table; listaCadastroRegimeHotel returns every board type's id and name,
 * unfiltered and in no set order.
 */
using System.Data;

namespace Seguranca
{
    public class cRegimeHotel : cGeradorSql
    {
        public cRegimeHotel() : base("RegimeHotel") { }
        /// <summary>
        /// Adopts a non-null transaction and its connection.
        /// </summary>
        public cRegimeHotel(System.Data.SqlClient.SqlTransaction ttransacao) : base("RegimeHotel")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable listaCadastroRegimeHotel()
        {
            var SQL = @"
                         SELECT     IdRegimeHotel, dsNome
                         FROM       RegimeHotel
                         ";
            return executaQuerySql(SQL, true);
        }
    }
}
