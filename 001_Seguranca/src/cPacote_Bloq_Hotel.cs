/*
 * Maps rows of Pacotes_Bloq_Hotel, which tie a hotel, regime, service and supplier to a package,
 * and reads them with SQL text built in each method. The ids are formatted into the SQL and passed
 * to the base class's query helpers. The transaction constructor hands the base that transaction
 * and its connection. getBloqueio and encheGridBloqueio left join the per-day room blocks of
 * Pacotes_Bloqueio_Quartos, so they return one row per blocked day, or a single row with null day
 * columns when a block has no days.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using Seguranca;

namespace Seguranca
{
    public class cPacote_Bloq_Hotel : cGeradorSql
    {

        [Atributo(IsPk = true)]
        public int idPacoteBloqHotel { get; set; }
        [Atributo(IsFk = true)]
        public int idHotel { get; set; }
        [Atributo(IsFk = true)]
        public int idPacote { get; set; }
        [Atributo(IsFk = true)]
        public int idRegime { get; set; }
        [Atributo(IsFk = true)]
        public int idServico { get; set; }
        public int idFornecedor { get; set; }
        public int qtdias { get; set; }

        /// <summary>
        /// Used outside a transaction; the base receives null and an empty string for its other two
        /// arguments.
        /// </summary>
        public cPacote_Bloq_Hotel() : base("Pacotes_Bloq_Hotel", null, "") { }
        public cPacote_Bloq_Hotel(SqlTransaction ttransaction) : base("Pacotes_Bloq_Hotel")
        {
            // A null transaction is allowed and leaves trasacao and conexao as the base set them.
            // Otherwise both come from the transaction, so the object's statements join that open
            // transaction.
            if (ttransaction != null)
            {
                this.trasacao = ttransaction;
                this.conexao = ttransaction.Connection;
            }
        }

        public DataTable getBloqueio(object idPacoteBloqHotel)
        {
            // Convert.ToInt64 turns the object id into a number first: a non-numeric string throws
            // before the query runs, and a null id becomes 0. The hotel and the supplier both come
            // from pessoas under separate aliases.
            string sql = string.Format(@"   SELECT	pbh.idPacoteBloqHotel,
				                    pbh.idPacote,
				                    pbh.idhotel,		
				                    pbh.qtdias,
				                    p.dsrazao dsHotelE,
				                    pbq.dia,
				                    pbq.qtdQuartos,
				                    pbq.idbloqueioquarto,
				                    pbh.idRegime,
				                    pbh.idServico,
				                    s.dsNome servico,
                                    f.dsrazao dsFornecedorB,
                                    pbh.idfornecedor idfornecedorB
                            FROM    Pacotes_Bloq_Hotel pbh
			                    left join Pacotes_Bloqueio_Quartos  pbq ON 	pbq.idPacoteBloqHotel   = pbh.idPacoteBloqHotel
			                    left join pessoas 					p 	ON	p.idpessoa              = pbh.idHotel
			                    LEFT JOIN Servicos					s   ON	s.IdServico				= pbh.idservico
                                LEFT JOIN pessoas                   f   on  f.idpessoa              = pbh.idfornecedor
                            WHERE	pbh.idPacoteBloqHotel	= {0}", Convert.ToInt64(idPacoteBloqHotel));

            return executaQuerySql(sql, true);
        }
        public DataTable getListaBloqueioHotel(object idPacote)
        {
            // Runs the stored procedure for the package, then selects its integer return value as
            // a further result set in the same batch.
            string sql = string.Format(@"DECLARE	@return_value int
                            EXEC	@return_value = [dbo].[Pacotes_ListaBloqueioHotel]
                            @idPacote = '{0}'
                            SELECT	'Return Value' = @return_value", Convert.ToInt64(idPacote));
            return executaQuerySql(sql, true);
        }

        public DataTable encheGridBloqueio(object idpacote)
        {

            // reservados is the number of booked rooms per day: qtdQuartos 10 with
            // quartosDisponiveis 4 gives 6. The inner join to Pacotes drops blocks whose package
            // row is missing, while blocks with no day rows still appear with null day columns.
            string sql = @"SELECT	pbh.idPacoteBloqHotel,                                      
									pct.DsNome pacote,		
									p.dsrazao hotel,
									pbq.dia,
									pbq.qtdQuartos,
									pbq.quartosDisponiveis,
                                    pbq.qtdQuartos - pbq.quartosDisponiveis reservados,
				(select top(1) Pacotes_TarifaHotel.dsOpcao from Pacotes_TarifaHotel where Pacotes_TarifaHotel.idpacote = pbh.idpacote
									and Pacotes_TarifaHotel.idPacoteBloqHotel = pbh.idPacoteBloqHotel) as dsOpcao					
							FROM    Pacotes_Bloq_Hotel pbh
									join Pacotes	pct on pct.IdPacote = pbh.idPacote
									left join Pacotes_Bloqueio_Quartos  pbq on pbq.idPacoteBloqHotel = pbh.idPacoteBloqHotel
									left join pessoas p on p.idpessoa = pbh.idHotel

							WHERE	pbh.idpacote = {0} ";
            sql = string.Format(sql, Convert.ToInt64(idpacote));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Returns every block row that already links this hotel to this package. An empty list
        /// means the pair is not registered, and duplicates show up as several entries.
        /// </summary>
        public List<Dictionary<string, string>> VerificaHotelCadastro(int idpacote, int idhotel)
        {
            string sql = string.Format(@"
                SELECT  * 
                FROM	Pacotes_Bloq_Hotel
                WHERE	idPacote 	= {0}    AND
				        idHotel		= {1}
            ", idpacote, idhotel);

            return executaQuerySqlList(sql, false);

        }

    }
}
