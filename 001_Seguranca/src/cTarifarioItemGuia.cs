/*
 * Reads per-language guide prices tied to a tariff item from TarifarioItemGuia. The listing
 * methods each filter on one integer id and return rows as dictionaries. BuscarTarifarioItemGuia
 * cleans three comma-separated id lists with somenteIds and returns only the highest-priced
 * matching row. A transaction passed to the constructor is kept with its connection in the
 * inherited fields.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Seguranca
{
    public class cTarifarioItemGuia : cGeradorSql
    {
        public cTarifarioItemGuia() : base("TarifarioItemGuia") { }

        public cTarifarioItemGuia(SqlTransaction ttransacao) : base("TarifarioItemGuia")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            };
        }

        [Atributo(IsPk = true)]
        public int Id { get; set; }

        [Atributo(IsFk = true)]
        public int IdTarifarioItem { get; set; }

        /// <summary>
        /// Holds the language id; ListarItemGuia joins it to Idiomas.idIdioma.
        /// </summary>
        [Atributo(IsFk = true)]
        public int Idioma { get; set; }

        public decimal Valor { get; set; }

        /// <summary>
        /// Returns Id, the language name under the column name Idioma, and Valor; prices whose
        /// language has no row in Idiomas are dropped by the inner join.
        /// </summary>
        public List<Dictionary<string, dynamic>> ListarItemGuia(int idTarifarioItem, bool fechaConexao = true)
        {
            var SQL = $@"
                SELECT  Id,
                        i.dsNome Idioma,
                        Valor
                FROM    TarifarioItemGuia tig
                        JOIN  Idiomas     i ON  i.idIdioma = tig.Idioma
                WHERE   IdTarifarioItem = {idTarifarioItem}        
      
            ";

            return executaQuerySqlListDynamic(SQL, fechaConexao);
        }

        /// <summary>
        /// Unlike ListarItemGuia, returns the raw language id; the list is empty when no row has
        /// that Id.
        /// </summary>
        public List<Dictionary<string, dynamic>> MostrarItemGuia(int id, bool fechaConexao = true)
        {
            var SQL = $@"
                SELECT  Id,
                        Idioma,
                        Valor
                FROM    TarifarioItemGuia
                WHERE   Id = {id}        
      
            ";

            return executaQuerySqlListDynamic(SQL, fechaConexao); ;
        }
        /// <summary>
        /// Example: tarifarioItem "4,5" with idiomas "2" returns the language-2 row of item 4 or 5
        /// with the largest Valor. Alongside it comes Itens, the comma-joined items from _itens
        /// whose idguia &gt; 0. An empty dictionary comes back when nothing matches.
        /// </summary>
        public Dictionary<string, dynamic> BuscarTarifarioItemGuia(string tarifarioItem, string _itens, string idiomas, bool fechaConexao = true)
        {
            tarifarioItem = somenteIds(tarifarioItem);
            _itens = somenteIds(_itens);
            idiomas = somenteIds(idiomas);

            var SQL = @"
                SELECT  top(1) *,
                        STUFF((
                                SELECT  ',' + CONVERT(varchar(10), vii.IDITEM)
                                FROM	VendaItens	vii
                                WHERE	vii.iditem  IN	(" + _itens + @") AND
										vii.idguia > 0
                        FOR XML PATH('')), 1, 1, '') Itens
                FROM    TarifarioItemGuia tig
                WHERE   tig.IdTarifarioItem IN (" + tarifarioItem + @")  AND
                        tig.Idioma IN (" + idiomas + @")
                ORDER BY tig.Valor desc        


            ";
            var dtRetono = new Dictionary<string, dynamic>();


            var Resultset = executaQuerySqlListDynamic(SQL, fechaConexao);
            if (Resultset.Any())
            {
                dtRetono = Resultset[0];
            }

            return dtRetono;
        }

        /// <summary>
        /// Same filter as ListarItemGuia but without the Idiomas join, so rows whose language is
        /// missing from Idiomas are still returned, with IdTarifarioItem and the raw language id.
        /// </summary>
        public List<Dictionary<string, dynamic>> CarregarTarifarioGuia(int _idTarifarioItem, bool fechaConexao = true)
        {
            var SQL = $@"
                SELECT  Id,
                        IdTarifarioItem,
                        Idioma,
                        Valor
                FROM    TarifarioItemGuia
                WHERE   IdTarifarioItem = {_idTarifarioItem}
      
            ";

            return executaQuerySqlListDynamic(SQL, fechaConexao); ;
        }

        /// <summary>
        /// Keeps digits and commas, and a minus only at the start or right after a comma; "4, 5x"
        /// becomes "4,5".
        /// </summary>
        private static string somenteIds(object valor)
        {
            var texto = Convert.ToString(valor, CultureInfo.InvariantCulture) ?? "";
            var resultado = new StringBuilder();

            foreach (var c in texto)
            {
                if (char.IsDigit(c) || c == ',')
                    resultado.Append(c);
                else if (c == '-' && (resultado.Length == 0 || resultado[resultado.Length - 1] == ','))
                    resultado.Append(c);
            }

            return resultado.ToString();
        }
    }
}
