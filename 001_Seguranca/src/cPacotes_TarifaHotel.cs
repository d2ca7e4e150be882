/*
 * Binds the Pacotes_TarifaHotel table to the base SQL generator, either on its own or on an
 * existing transaction's connection; it has no queries of its own.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cPacotes_TarifaHotel : cGeradorSql
    {

        public cPacotes_TarifaHotel() : base("Pacotes_TarifaHotel", null, "") { }
        public cPacotes_TarifaHotel(SqlTransaction ttransacao) : base("Pacotes_TarifaHotel")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
