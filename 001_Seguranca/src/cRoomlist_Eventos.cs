/*
 * Binds the cGeradorSql base to roomlist_eventos, optionally on a caller's transaction and its
 * connection; no columns or queries are declared here.
 */
using System.Web;

namespace Seguranca
{
    public class cRoomlist_Eventos : cGeradorSql
    {
        public cRoomlist_Eventos() : base("roomlist_eventos") { }
        public cRoomlist_Eventos(System.Data.SqlClient.SqlTransaction ttransacao) : base("roomlist_eventos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
