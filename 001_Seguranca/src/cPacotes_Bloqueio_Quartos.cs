/*
 * Maps Pacotes_Bloqueio_Quartos, the per-day room counts of one hotel block, and lists the days of
 * a block. Each row holds a day, the rooms blocked and the rooms still available. The transaction
 * constructor binds the object to an open transaction's connection.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Seguranca;

namespace Seguranca
{
    public class cPacotes_Bloqueio_Quartos : cGeradorSql
    {

        [Atributo(IsPk = true)]
        public int idbloqueioquarto { get; set; }
        [Atributo(IsFk = true)]
        public int idPacoteBloqHotel { get; set; }
        public DateTime dia { get; set; }
        public string guid { get; set; }
        public int qtdQuartos { get; set; }
        public int quartosDisponiveis { get; set; }

        public cPacotes_Bloqueio_Quartos() : base("Pacotes_Bloqueio_Quartos", null, "") { }
        public cPacotes_Bloqueio_Quartos(SqlTransaction ttransacao) : base("Pacotes_Bloqueio_Quartos")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Gives one dictionary per blocked day of the block. The query has no ORDER BY, so callers
        /// cannot rely on the days coming back sorted.
        /// </summary>
        public List<Dictionary<string, string>> ListaBloquioDeQuartos(int idPacoteBloqHotel)
        {

            string sql = string.Format(@"
			    SELECT	idbloqueioquarto,
			        quartosDisponiveis,
					qtdQuartos,
			        idPacoteBloqHotel,
			        dia
                FROM	Pacotes_Bloqueio_Quartos
                WHERE	idPacoteBloqHotel	= {0}
			", idPacoteBloqHotel);
            return this.executaQuerySqlList(sql, false);
        }
    }
}
