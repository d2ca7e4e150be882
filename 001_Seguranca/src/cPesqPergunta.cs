/*
 * Reads survey questions, categories and answer options from the pesq tables by sector, category
 * or question. Questions are split by respostas_fixas. getPerguntasRespostasFixasCategorias lists
 * a sector's categories holding active fixed-answer questions, and their idcategoria values can be
 * passed to getPerguntasRespostasFixas. getPerguntas returns a sector's active questions without
 * fixed answers, and their idpergunta values can be passed to getPerguntasRespostas. Ids are ints
 * formatted straight into the SQL text, so only digits and an optional minus reach it.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;


namespace Seguranca
{
    public class cPesqPergunta : cGeradorSql
    {
        public cPesqPergunta()
            : base("pesqperguntas", null, "")
        {
        }

        public cPesqPergunta(SqlTransaction ttransacao)
            : base("pesqperguntas")
        {
            // When a transaction is given, it and its connection are copied into the inherited
            // fields; with null, nothing changes.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// DISTINCT collapses the many questions of one category to a single idcategoria and
        /// dscategoria pair. The inner joins drop questions whose category or sector row is
        /// missing.
        /// </summary>
        public DataTable getPerguntasRespostasFixasCategorias(int idsetor)
        {
            DataTable dt = new DataTable();

            string SQL = @"SELECT DISTINCT
                        dbo.pesqperguntas.idcategoria,
                         dbo.pesqcategorias.dscategoria
                        FROM
	                        dbo.pesqperguntas
                        INNER JOIN dbo.pesqcategorias ON dbo.pesqcategorias.idcategoria = dbo.pesqperguntas.idcategoria
                        INNER JOIN dbo.pesqsetores ON dbo.pesqsetores.idsetor = dbo.pesqperguntas.idsetor
                        WHERE
	                        dbo.pesqperguntas.flativa = 1
                        AND dbo.pesqperguntas.respostas_fixas = 1
                        AND pesqperguntas.idsetor = {0}
                        ";

            SQL = string.Format(SQL, idsetor);

            dt = executaQuerySql(SQL, true);

            return dt;
        }

        /// <summary>
        /// Returns the active fixed-answer questions of one category across every sector, ordered
        /// by nrordem; the sector name and category text come from the joins.
        /// </summary>
        public DataTable getPerguntasRespostasFixas(int idcategoria)
        {
            DataTable dt = new DataTable();

            string SQL = @"SELECT
                        dbo.pesqperguntas.idpergunta,
                        dbo.pesqperguntas.idsetor,
                        dbo.pesqsetores.nmsetor,
                        dbo.pesqperguntas.idcategoria,
                        dbo.pesqcategorias.dscategoria,
                        dbo.pesqperguntas.dspergunta,
                        dbo.pesqperguntas.nrordem,
                        dbo.pesqperguntas.flativa
                        FROM
                        dbo.pesqperguntas
                        INNER JOIN dbo.pesqcategorias ON dbo.pesqcategorias.idcategoria = dbo.pesqperguntas.idcategoria
                        INNER JOIN dbo.pesqsetores ON dbo.pesqsetores.idsetor = dbo.pesqperguntas.idsetor
                        WHERE
                        dbo.pesqperguntas.flativa = 1 AND
                        dbo.pesqperguntas.respostas_fixas = 1
                        AND dbo.pesqperguntas.idcategoria = {0}
                        ORDER BY
                        dbo.pesqperguntas.nrordem ASC
                        ";

            SQL = string.Format(SQL, idcategoria);

            dt = executaQuerySql(SQL, true);

            return dt;
        }

        /// <summary>
        /// The respostas_fixas = 0 filter makes this the counterpart, for the same sector, of the
        /// fixed-answer queries above; results are ordered by nrordem.
        /// </summary>
        public DataTable getPerguntas(int idsetor)
        {
            DataTable dt = new DataTable();

            string SQL = @"SELECT
                        dbo.pesqperguntas.idpergunta,
                        dbo.pesqperguntas.idsetor,
                        dbo.pesqsetores.nmsetor,
                        dbo.pesqperguntas.idcategoria,
                        dbo.pesqcategorias.dscategoria,
                        dbo.pesqperguntas.dspergunta,
                        dbo.pesqperguntas.nrordem,
                        dbo.pesqperguntas.flativa
                        FROM
                        dbo.pesqperguntas
                        INNER JOIN dbo.pesqcategorias ON dbo.pesqcategorias.idcategoria = dbo.pesqperguntas.idcategoria
                        INNER JOIN dbo.pesqsetores ON dbo.pesqsetores.idsetor = dbo.pesqperguntas.idsetor
                        WHERE flativa = 1
                        AND respostas_fixas = 0
                        AND pesqperguntas.idsetor = {0}
                        ORDER BY nrordem ASC
                        ";

            SQL = string.Format(SQL, idsetor);

            dt = executaQuerySql(SQL, true);

            return dt;
        }

        /// <summary>
        /// Lists a question's answer options in nrordem order, including each option's
        /// flrespostaaberta. No active flag is applied here, and an unknown id yields an empty
        /// table.
        /// </summary>
        public DataTable getPerguntasRespostas(int idpergunta)
        {
            DataTable dt = new DataTable();

            string SQL = @"SELECT
                        dbo.pesqperguntasrespostas.idpergunta_resposta,
                        dbo.pesqperguntasrespostas.idpergunta,
                        dbo.pesqperguntasrespostas.dsresposta,
                        dbo.pesqperguntasrespostas.flrespostaaberta,
                        dbo.pesqperguntasrespostas.nrordem
                        FROM
                        dbo.pesqperguntasrespostas
                        WHERE
                        dbo.pesqperguntasrespostas.idpergunta = {0}
                        ORDER BY nrordem ASC
                        ";

            SQL = string.Format(SQL, idpergunta);

            dt = executaQuerySql(SQL, true);

            return dt;
        }
    }
}
