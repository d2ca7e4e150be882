using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>The title type that the accounts of each service take (table tipotituloservico).</summary>
    public class cTipoTituloServico : cGeradorSql
    {
        public cTipoTituloServico() : base("tipotituloservico") { }
        public cTipoTituloServico(SqlTransaction ttransacao) : base("tipotituloservico")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>The title type set for the service, or 0 when the service has none.</summary>
        public int buscaTipoTituloServico(string idservico)
        {
            int id;
            int.TryParse(idservico, out id);
            object tipo = executaEscalar("SELECT TOP 1 idtipotitulo FROM tipotituloservico WHERE idservico = @idservico", false,
                new SqlParameter("@idservico", id));
            return tipo == null || tipo == DBNull.Value ? 0 : Convert.ToInt32(tipo);
        }
    }
}
