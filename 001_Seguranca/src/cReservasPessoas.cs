/*
 * Maps the people on a hotel reservation (name, surname, type, age) and lists them for one
 * reservation through dtPessoasReservaHotel.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public class cReservasPessoas : cGeradorSql
    {
        public int idreservapessoa { get; set; }
        public string dsnomepessoa { get; set; }
        public string dssobrenome { get; set; }
        public string dstipo { get; set; }
        public int idreservahotel { get; set; }
        public int nridade { get; set; }

        public cReservasPessoas() : base("reservaspessoas") { }
        public cReservasPessoas(System.Data.SqlClient.SqlTransaction ttransacao) : base("reservaspessoas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns each person's full name, the type wrapped in parentheses so a type X shows as
        /// (X), and the age, with the highest idreservapessoa first.
        /// </summary>
        public DataTable dtPessoasReservaHotel(int idreservahotel)
        {
            // First and last name are joined with a space, and a null in either gives a null
            // name.
            var SQL = @" select dsnomepessoa + ' ' + dssobrenome  as nome,
                            '(' + dstipo +')' as tipo, 
                            nridade from reservaspessoas  
                            where idreservahotel  = {0}
                            order by idreservapessoa desc";

            // The int id is the only placeholder, so no quoting is needed.
            SQL = String.Format(SQL, idreservahotel);

            return executaQuerySql(SQL, true);
        }
    }
}
