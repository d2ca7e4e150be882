/*
 * Reads guide rates from TarifarioGuia, each tied to a language id. buscarTarifarioGuia lists
 * every rate with its language name. BuscarTarifarioGuia takes a comma-separated list of sale item
 * ids and cleans it with somenteIds. It then finds the languages of the sales those items belong
 * to, falling back to the language flagged flidioma = 1, and returns the single highest rate among
 * them with an item count and an item list.
 */
using System;

using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;


namespace Seguranca
{
    public class cTarifarioGuia : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idTarifarioGuia { get; set; }

        public int idIdioma { get; set; }

        public decimal valor { get; set; }


        public cTarifarioGuia() : base("TarifarioGuia") { }

        /// <summary>
        /// A non-null transaction is stored with its connection in the inherited fields; with null,
        /// those fields are left untouched.
        /// </summary>
        public cTarifarioGuia(SqlTransaction ttransacao) : base("TarifarioGuia")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            };
        }

        /// <summary>
        /// Each dictionary holds idTarifarioGuia, idIdioma, the language name as Idioma, and valor;
        /// the inner join leaves out rates whose idIdioma has no row in Idiomas.
        /// </summary>
        public List<Dictionary<string, dynamic>> buscarTarifarioGuia()
        {
            var SQL = @"select tg.idTarifarioGuia, 
                        tg.idIdioma, 
                        i.dsNome as Idioma, 
                        tg.valor  
                        from TarifarioGuia tg 
                        join Idiomas i on i.idIdioma = tg.idIdioma  ;";

            var dtEnvio = executaQuerySqlListObj(SQL);

            return dtEnvio;
        }

        /// <summary>
        /// Example: items "10,11" whose sales have languages 2 and 5 give idiomas "2,5", and the
        /// returned row is the rate with the larger valor of those two languages.
        /// </summary>
        public Dictionary<string, dynamic> BuscarTarifarioGuia(string _itens, string _idiomas, bool fechaConexao = true)
        {
            var SQL = "";
            var dtRetono = new Dictionary<string, dynamic>();
            string idIdioma = "";

            _itens = somenteIds(_itens);

            if (string.IsNullOrEmpty(_itens))
            {
                return dtRetono;
            }

            // STUFF with FOR XML PATH('') joins the language id of each matching sale into one
            // string and drops the leading comma; only items with idguia > 0 count.
            SQL = @"
                
                SELECT  STUFF((
					            SELECT  ',' + CONVERT(varchar(10),  vms.ididioma)
					            FROM	vendames vms
                                        JOIN  VendaItens vis ON vis.idvenda = vms.idvenda
					            WHERE	vis.iditem  IN	(" + _itens + @") AND
								        vis.idguia > 0
                        FOR XML PATH('')), 1, 1, '') idiomas
            ";

            var Resultset = executaQuerySqlListDynamic(SQL, fechaConexao);


            if (Resultset.Any() && !string.IsNullOrEmpty((string)Resultset[0]["idiomas"]))
            {
                idIdioma = Resultset[0]["idiomas"];
            }
            else
            {
                SQL = @"SELECT ididioma from idiomas where flidioma = 1";
                idIdioma = Convert.ToString(executaEscalar(SQL, fechaConexao));
            }

            // An empty item list has already returned before the first query.
            if (string.IsNullOrEmpty(_itens))
            {
                return dtRetono;
            }



            // Quantidade counts non-null idguia over all given items, Itens lists only items with
            // idguia > 0, and TOP(1) after ORDER BY valor DESC keeps the highest rate.
            SQL = string.Format(@"
                SELECT  TOP(1)
				        tg.ididioma, 
				        tg.valor, 
				        (SELECT COUNT(idguia) FROM vendaitens WHERE	iditem IN	({0})) Quantidade,
				        STUFF((
						        SELECT  ',' + CONVERT(varchar(10), vii.IDITEM)
						        FROM	VendaItens	vii
						        WHERE	vii.iditem  IN	({0}) AND
										vii.idguia > 0
				        FOR XML PATH('')), 1, 1, '') Itens
                FROM	VendaItens vi
				        JOIN	vendames 		vm	ON	vm.idvenda 	= vi.IDVENDA
				        JOIN	TarifarioGuia	tg	ON	tg.idIdioma	IN ({1})
                WHERE	vi.iditem	IN ({0})
                ORDER BY tg.valor DESC

            ", _itens, idIdioma);

        

            Resultset = executaQuerySqlListDynamic(SQL, fechaConexao);

            if (Resultset.Any())
            {
                dtRetono = Resultset[0];
            }

            return dtRetono;
        }

        /// <summary>
        /// Digits and commas pass, a minus only at the start or right after a comma. Example: "12,
        /// 3a-4" gives "12,34", "-5,-6" stays as is, and null gives an empty string.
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
