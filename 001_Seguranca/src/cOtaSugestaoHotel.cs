/*
 * Reads hotel suggestions by city from OtaCidadeHotelariaSugestao and OtaSugestaoHotel. It
 * provides random city lists with a rate, the hotels of one city, the latest suggestion for a city
 * or a hotel, and a three-city sample. Ids arrive as int and are placed with String.Format, so
 * only their digits enter the SQL text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    public class cOtaSugestaoHotel : cGeradorSql
    {
        public cOtaSugestaoHotel() : base("OtaSugestaoHotel", null, "") { }

        public cOtaSugestaoHotel(SqlTransaction ttransacao) : base("OtaSugestaoHotel")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getListaSugestaoHotel()
        {
            DataTable dtRetorno = new DataTable();
            // Joins each active suggested city to its state and country and takes vldiaria from
            // dbo.fnVlTarifaCidade. Cities where that yields NULL are removed by the outer query,
            // then up to six rows come back in random order.
            string sqlComando = @"SELECT TOP 6 * FROM (SELECT cidades.idcidade, cidades.dscidade, estados.idestado, estados.dsestado, paises.idpais,paises.dspais,cidades.dsimagem, OtaCidadeHotelariaSugestao.flativo, OtaCidadeHotelariaSugestao.nradt,
                            dbo.fnVlTarifaCidade(OtaCidadeHotelariaSugestao.idcidade) vldiaria
                            FROM OtaCidadeHotelariaSugestao 
                            INNER JOIN cidades ON OtaCidadeHotelariaSugestao.idcidade = cidades.idcidade 
                            INNER JOIN estados ON cidades.idestado = estados.idestado 
                            INNER JOIN paises ON estados.idpais = paises.idpais
                            WHERE OtaCidadeHotelariaSugestao.flativo = 1
                            ) AS segestoes
                            WHERE NOT vldiaria IS NULL
                                 ORDER BY NEWID()
                        ";
            dtRetorno = executaQuerySql(sqlComando);
            return dtRetorno;
        }

        public DataTable getCidadeSugestao()
        {
            DataTable dtRetorno = new DataTable();
            // Picks one random city from OtaCidadeHotelariaSugestao with no flativo filter, so
            // rows with any flativo value can be chosen.
            string sqlComando = @"SELECT TOP (1) cidades.dscidade,OtaCidadeHotelariaSugestao.idcidade
                            FROM OtaCidadeHotelariaSugestao 
                            INNER JOIN cidades ON OtaCidadeHotelariaSugestao.idcidade = cidades.idcidade
                            ORDER BY NEWID()
                        ";
            dtRetorno = executaQuerySql(sqlComando);
            return dtRetorno;
        }

        /// <summary>
        /// An idcidade with no suggestions returns an empty table.
        /// </summary>
        public DataTable getListaHoteisSugestao(int idcidade)
        {
            DataTable dtRetorno = new DataTable();
            // The inner query takes the city's ten newest rows by idhsugestaohotel, skipping
            // vldiaria '0,00'. The outer query keeps six of those in ascending order, which are
            // the six oldest of the ten. For example, with ids 1 to 20 the inner query gives 11 to
            // 20 and the result is 11 to 16.
            string sqlComando = @"SELECT TOP 6 * FROM (SELECT TOP (10) OtaSugestaoHotel.idcidadehotelariasugestao, OtaSugestaoHotel.idcidade,OtaSugestaoHotel.idhotel, OtaSugestaoHotel.dshotel, OtaSugestaoHotel.vldiaria, 
                            OtaSugestaoHotel.idhsugestaohotel
                            FROM         OtaSugestaoHotel 
                            INNER JOIN cidades ON OtaSugestaoHotel.idcidade = cidades.idcidade
                            WHERE (OtaSugestaoHotel.idcidade = {0})
                            AND OtaSugestaoHotel.vldiaria <> '0,00'
                            ORDER BY OtaSugestaoHotel.idhsugestaohotel DESC
                            ) AS sugestao
                            ORDER BY idhsugestaohotel ASC
                        ";
            sqlComando = String.Format(sqlComando, idcidade);
            dtRetorno = executaQuerySql(sqlComando);
            return dtRetorno;
        }

        public DataTable sugestaoCidade(int idcidade)
        {
            DataTable dtRetorno = new DataTable();
            // Returns the most recent suggestion, the one with the highest idhsugestaohotel, for
            // the city, or an empty table when there is none.
            string sqlComando = @"SELECT TOP (1) nradt, idcidade, idhotel, dtinicial, dtfinal
                            FROM OtaSugestaoHotel
                            WHERE idcidade = {0}
                            ORDER BY idhsugestaohotel DESC
                        ";
            sqlComando = String.Format(sqlComando, idcidade);
            dtRetorno = executaQuerySql(sqlComando);
            return dtRetorno;
        }

        public DataTable sugestaoHotel(int idhotelhoteisnet)
        {
            DataTable dtRetorno = new DataTable();
            // Same lookup keyed by idhotel instead of the city.
            string sqlComando = @"SELECT TOP (1) nradt, idcidade, idhotel, dtinicial, dtfinal
                            FROM OtaSugestaoHotel
                            WHERE idhotel = {0}
                            ORDER BY idhsugestaohotel DESC
                        ";
            sqlComando = String.Format(sqlComando, idhotelhoteisnet);
            dtRetorno = executaQuerySql(sqlComando);
            return dtRetorno;
        }

        public DataTable getSugestaoHotelHome()
        {
            // Picks three random rows of OtaCidadeHotelariaSugestao. For each, the subquery takes
            // the suggestion with the lowest vldiaria whose dtfinal is after now. A group with
            // none gives NULL and is dropped by the join, so up to three rows come back, cheapest
            // first.
            string sql = @"     SELECT        OtaSugestaoHotel.vldiaria, OtaSugestaoHotel.idcidade, cidades.dscidade, OtaSugestaoHotel.nradt, OtaSugestaoHotel.dtinicial, OtaSugestaoHotel.dtfinal, 
                                                         OtaSugestaoHotel.idhotel
                                FROM            (SELECT        TOP (3)
                                                                                        (SELECT        TOP (1) idhsugestaohotel
                                                                                          FROM            OtaSugestaoHotel AS b
                                                                                          WHERE        (idcidadehotelariasugestao = a.idcidadehotelariasugestao) AND (dtfinal > GETDATE())
                                                                                          ORDER BY vldiaria) AS vl
                                                          FROM            OtaCidadeHotelariaSugestao AS a
                                                          ORDER BY NEWID()) AS tmp INNER JOIN
                                                         OtaSugestaoHotel ON OtaSugestaoHotel.idhsugestaohotel = tmp.vl INNER JOIN
                                                         cidades ON OtaSugestaoHotel.idcidade = cidades.idcidade
                                ORDER BY OtaSugestaoHotel.vldiaria asc";

            return executaQuerySql(sql, true);
        }
    }
}
