/*
 * Reads flight fare suggestions with their origin and destination airports. It returns one per
 * suggestion group in OtaCidadeAereoSugestao that still has a fare starting in the future.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class cOtaSugestaoAereo : cGeradorSql
    {
        public cOtaSugestaoAereo() : base("OtaSugestaoAereo", null, "") { }

        public cOtaSugestaoAereo(SqlTransaction ttransacao) : base("OtaSugestaoAereo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getSugestaoAereoHome()
        {
            // For each OtaCidadeAereoSugestao row b, the correlated subquery picks the highest
            // idsugestaoaereo among OtaSugestaoAereo rows of the same idaereosugestao whose
            // dtinicial is after now. For example, with 39 already started and 40 and 41 still
            // ahead, 41 is chosen. A group with no future row yields NULL, and the inner join
            // drops it. aeroportos is joined twice: aeroportos_1 gives the origin and aeroportos
            // gives the destination, which is also where idcidade comes from.
            string sql = @"
                            SELECT
                                idaereosugestao,
	                            tmp.idsugestaoaereo,
	                            OtaSugestaoAereo.vltarifa,
	                            OtaSugestaoAereo.dtinicial,
	                            OtaSugestaoAereo.dtfinal,
	                            aeroportos_1.dsaeroporto AS aereroporto_origem,
	                            aeroportos.dsaeroporto AS aeroporto_destino,
	                            aeroportos_1.dsiata AS iata_origem,
	                            aeroportos.idcidade,
	                            aeroportos.dsiata AS iata_destino
                            FROM
	                            (
		                            SELECT
			                            TOP (100) PERCENT (
			                            SELECT
					                            TOP (1) idsugestaoaereo
				                            FROM
					                            OtaSugestaoAereo AS a
				                            WHERE
					                            (
						                            idaereosugestao = b.idaereosugestao
					                            )
				                            AND (dtinicial > GETDATE())
				                            ORDER BY
					                            idsugestaoaereo DESC
			                            ) AS idsugestaoaereo
		                            FROM
			                            OtaCidadeAereoSugestao AS b
		                            ORDER BY
			                            NEWID()
	                            ) AS tmp
                            INNER JOIN OtaSugestaoAereo ON tmp.idsugestaoaereo = OtaSugestaoAereo.idsugestaoaereo
                            INNER JOIN aeroportos AS aeroportos_1 ON OtaSugestaoAereo.idaeroportoorigem = aeroportos_1.idaeroporto
                            INNER JOIN aeroportos ON OtaSugestaoAereo.idaeroportodestino = aeroportos.idaeroporto
             ";

            return executaQuerySql(sql, true);
        }

    }
}
