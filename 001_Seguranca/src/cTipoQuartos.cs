using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>Room types of the hotel tariffs (table TipoQuartos).</summary>
    public class cTipoQuartos : cGeradorSql
    {
        public cTipoQuartos() : base("TipoQuartos") { }
        public cTipoQuartos(SqlTransaction ttransacao) : base("TipoQuartos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>Every room type, id and name, in id order; the connection stays open.</summary>
        public DataTable listaCadastroTipoQuarto()
        {
            var SQL = @"
                         SELECT     IdTipoQuarto, dsNome
                         FROM       TipoQuartos
                         ORDER BY   IdTipoQuarto
                         ";
            return executaQuerySql(SQL, false);
        }
    }
}
