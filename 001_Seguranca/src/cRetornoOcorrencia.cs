/*
 * Reads bank return occurrences stored in retornoocorrencia. One method builds an HTML option list
 * of the days with occurrences for a bank and period; the other lists one day's occurrences with
 * contract, customer, installment and reason. Option values are written as yyyy-MM-dd text.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public class cRetornoOcorrencia : cGeradorSql
    {
        [Atributo(IsPk = true)] public int idretornoerro { get; set; }

        [Atributo(IsFk = true)] public int idbanco { get; set; }

        public string dsmotivo { get; set; }

        public string dsocorrencia { get; set; }

        public DateTime dtocorrencia { get; set; }

        public string nmarquivo { get; set; }

        public cRetornoOcorrencia() : base("retornoocorrencia") { }
        public cRetornoOcorrencia(System.Data.SqlClient.SqlTransaction ttransacao) : base("retornoocorrencia")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The period bounds are inclusive through BETWEEN and sent as quoted text for the server
        /// to convert. The list starts with a Selecione option of empty value and adds one option
        /// per row, newest first; a row on day 5 of month 3 gives value yyyy-03-05 and label
        /// 05/03/yyyy, style 103.
        /// </summary>
        public string ListaDataOcorrencias(string idbanco, string dtInicio, string dtFim)
        {
            String SQL = "select  distinct dtocorrencia, CONVERT(varchar(10), dtocorrencia, 103) data\r\n" +
                    " FROM\tretornoocorrencia\r\n" +
                    " where \tidbanco = '" + idbanco?.Replace("'", "''") + "' AND dtocorrencia BETWEEN '" + dtInicio?.Replace("'", "''") + "' AND '" + dtFim?.Replace("'", "''") + "'\r\n" +
                    " ORDER BY dtocorrencia DESC";

            DataTable dt = executaQuerySql(SQL, true);

            string options = "<option value=''>Selecione</option>";

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                options += String.Format("<option value='{0}'>{1}</option>", Convert.ToDateTime(dt.Rows[i]["dtocorrencia"]).ToString("yyyy-MM-dd"),
                    dt.Rows[i]["data"]);
            }

            return options;
        }

        /// <summary>
        /// Lists, for one occurrence date and bank, the contract, customer, description, reason,
        /// postal code and due date of each installment, skipping reason id 0 and installment 1,
        /// ordered by contract then due date.
        /// </summary>
        public DataTable ListaOcorrencias(string dtocorrencia, object idbanco)
        {
            String SQL = String.Format(@"
                select  distinct c.nrcontrato, p.dsRazao, o.dsdescricao ,om.dsmotivo, P.nrcep, 
                        CONVERT(VARCHAR(10), ar.dtvencimento, 103) vencimento, ar.nrparcela, ar.dtvencimento
                from    retornoocorrencia r
                        join contratos c on c.idcontrato = r.idcontrato
                        join pessoas p on p.idpessoa = c.idpessoa
                        join arquivoremessa ar on ar.nrnsnumero = r.nrnsnumero and ar.idbanco = r.idbanco
                        join ocorrencias o on o.idocorrencia = r.ocorrencia
                        join ocorrenciasmotivo om on om.idocorrenciamotivo = r.idmotivo
                where   dtocorrencia = '{0}' AND om.idmotivo != '0' 
                        and r.idbanco = '{1}' and nrparcela != 1
                ORDER BY nrcontrato, dtvencimento
                ", dtocorrencia?.Replace("'", "''"), Convert.ToString(idbanco).Replace("'", "''"));

            return executaQuerySql(SQL, true);
        }
    }
}
