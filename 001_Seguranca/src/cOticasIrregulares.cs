/*
 * Reads the oticasirregulares table in three ways: one row by key, all rows sorted by nmfantasia,
 * or the rows linked to one oficio through oficiootica.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class cOticasIrregulares : cGeradorSql
    {

        public cOticasIrregulares() : base("oticasirregulares", null, "") { }

        public cOticasIrregulares(SqlTransaction ttransacao) : base("oticasirregulares")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Busca a otica na tabela oticasirregulares
        /// </summary>
        /// <param name="idoticasirregulares">Chave oticasirregulares</param>
        public DataTable buscaOticairregular(int idoticasirregulares)
        {
            // The int key is formatted inside quotes, so 7 becomes '7'. When the column is
            // numeric, SQL Server converts that literal for the comparison. A key with no row
            // returns an empty table.
            string sqlComando = @"SELECT  OI.idoticasirregulares,OI.nmfantasia,OI.dsTelefones,OI.dsendereco
                          FROM   oticasirregulares AS OI                    
                          WHERE  OI.idoticasirregulares = '{0}'                   
                        ";
            sqlComando = String.Format(sqlComando, idoticasirregulares);
            return executaQuerySql(sqlComando);
        }

        public DataTable ListaOticas()
        {
            // No filter is applied, so every row is returned, ordered alphabetically by
            // nmfantasia.
            string sqlComando = @"SELECT idoticasirregulares, nmfantasia,dsTelefones,dsendereco
							FROM oticasirregulares	                            
                            order by nmfantasia asc		
							";

            return executaQuerySql(sqlComando);
        }


        public DataTable ListaOticasOficio(Int32 idoficio)
        {
            // Returns one row per oficiootica link, so a store linked twice to the same oficio
            // appears twice with different idoficiootica values. Stores without a link are
            // excluded by the inner join.
            string sqlComando = @"SELECT oticasirregulares.idoticasirregulares, oticasirregulares.nmfantasia,oticasirregulares.dsendereco,oticasirregulares.dsTelefones,oo.idoficiootica
							FROM oticasirregulares	
                            INNER JOIN oficiootica oo ON oo.idoticasirregulares = oticasirregulares.idoticasirregulares
                            WHERE oo.idoficio = '{0}'
                            order by nmfantasia asc								
							";

            sqlComando = String.Format(sqlComando, idoficio);

            return executaQuerySql(sqlComando);
        }
    }
}
