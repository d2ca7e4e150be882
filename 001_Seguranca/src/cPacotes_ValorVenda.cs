/*
 * Reads package sale prices from Pacotes_ValorVenda. Outer joins add the currency name and the
 * room type name, so prices without either still appear. Every query takes its id as an object and
 * converts it to a 64-bit number before formatting it into the SQL.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace Seguranca
{
    public class cPacotes_ValorVenda : cGeradorSql
    {

        public cPacotes_ValorVenda() : base("Pacotes_ValorVenda", null, "") { }
        public cPacotes_ValorVenda(SqlTransaction ttrasacao) : base("Pacotes_ValorVenda")
        {
            if (ttrasacao != null)
            {
                this.trasacao = ttrasacao;
                this.conexao = ttrasacao.Connection;
            }
        }

        /// <summary>
        /// The value is matched against idPacotes_ValorVenda, the price row's own key, not against
        /// idpacote.
        /// </summary>
        public DataTable getPacotePreco(object idpacote)
        {
            string sql = @"SELECT  mo.dsNome, *   from Pacotes_ValorVenda as pac
                                        LEFT OUTER JOIN moedas as mo 
                                        ON pac.idMoeda = mo.IdMoeda WHERE idPacotes_ValorVenda = {0}";
            sql = string.Format(sql, Convert.ToInt64(idpacote));

            return this.executaQuerySql(sql, true);
        }
        public DataTable listaPrecosPorPacotes(object idpacote)
        {

            // Lists all price rows of one package; a null argument becomes 0.
            string sql = string.Format(@"SELECT  pac.*, q.dsnome as dsTipoQuarto, mo.dsNome as dsmoeda , qtdeVagas
   from Pacotes_ValorVenda as pac
  LEFT OUTER JOIN moedas as mo  ON pac.idMoeda = mo.IdMoeda
  LEFT OUTER JOIN TipoQuartos q on q.idtipoquarto = pac.idtipoquarto
                                        WHERE idpacote = {0}     ", Convert.ToInt64(idpacote));

            return this.executaQuerySql(sql, true);
        }

        public DataTable selectOpcaoValorVenda(object idpacote)
        {
            string sql = "";

            //Opções
            sql += @" SELECT dsOpcao dsOpcao
                        FROM Pacotes_ValorVenda ";
            // These compare string values, so any "" or "0" string skips the filter; a numeric 0
            // still gets the filter.
            if (!"".Equals(idpacote) && !"0".Equals(idpacote))
            {
                sql += string.Format(@"  WHERE idpacote = {0}  ", Convert.ToInt64(idpacote));
            }
            // Grouping by dsOpcao yields each option name once, in alphabetical order. A null
            // argument passes both string checks, so the filter is applied with
            // Convert.ToInt64(null), which is 0.
            sql += @" group by dsOpcao   ORDER BY dsOpcao ";


            return executaQuerySql(sql, false);
        }


    }
}
