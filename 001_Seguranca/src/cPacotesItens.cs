/*
 * Accesses Pacotes_Itens, the items of a package. It has properties mirroring the table's columns,
 * with Atributo marking the key and foreign keys. Its queries list a package's items, fetch a
 * single item, list localizers and search suppliers. Every id received as Object goes through
 * converteId first, so the value placed into the SQL is a long rendered as plain digits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public class cPacotesItens : cGeradorSql
    {
        #region Atributos
        /// <summary>
        /// idChave carries IsPk; the eight id properties below carry IsFk.
        /// </summary>
        [Atributo(IsPk = true)]
        public Int32 idChave { get; set; }

        [Atributo(IsFk = true)]
        public Int32 idBaseTarifaria { get; set; }

        [Atributo(IsFk = true)]
        public Int32 idDestino { get; set; }

        [Atributo(IsFk = true)]
        public Int32 idFornecedor { get; set; }

        [Atributo(IsFk = true)]
        public Int32 idMoeda { get; set; }

        [Atributo(IsFk = true)]
        public Int32 idPacote { get; set; }

        [Atributo(IsFk = true)]
        public Int32 idRegime { get; set; }

        [Atributo(IsFk = true)]
        public Int32 idServico { get; set; }

        [Atributo(IsFk = true)]
        public Int32 idTipoQuarto { get; set; }

        public DateTime dDataIn { get; set; }

        public DateTime dDataOut { get; set; }

        public String dsDescricao1 { get; set; }

        public String dsDescricao2 { get; set; }

        public String dsDescricao3 { get; set; }

        public String dsDescricao4 { get; set; }

        public String dsDestinos { get; set; }

        public String dsLocalizador { get; set; }

        public String dsOrigem { get; set; }

        public Int32 nEmitirNaInclusao { get; set; }

        public Int32 nNoites { get; set; }

        public Decimal nOutrasTaxas { get; set; }

        public Decimal nTarifa { get; set; }

        public Decimal nTarifaNet { get; set; }

        public Decimal nTaxaDU { get; set; }

        public Decimal nTaxaEmbarque { get; set; }

        public Int32 nTaxasBRL { get; set; }
        #endregion

        public cPacotesItens() : base("Pacotes_Itens", null, "") { }

        public cPacotesItens(SqlTransaction ttransacao) : base("Pacotes_Itens")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Convert.ToInt64 with InvariantCulture turns 42, 42L or "42" into 42. "abc" throws
        /// FormatException, a value outside the Int64 range throws OverflowException, and null
        /// gives 0.
        /// </summary>
        private static Int64 converteId(Object valor)
        {
            return Convert.ToInt64(valor, CultureInfo.InvariantCulture);
        }

        public DataTable encheGridEventos()
        {
            string sql = "select * from pacotes where nSistema = 2  ";

            // String.Format with no arguments and no braces returns the text unchanged.
            sql = String.Format(sql);

            return executaQuerySql(sql);
        }

        public DataTable listaItensPorPacotes(Object idpacote)
        {
            // LEFT JOINs keep items whose service, supplier, currency or provider is missing, with
            // NULL in those columns. destino depends on the service category: 'A' uses the item's
            // dsDestinos text, 'H' or 'S' looks up the city name in cepcidades by idDestino, and
            // anything else, including no service, gives ''.
            string sql = @"SELECT nEmitirNaInclusao, dsLocalizador, nTarifa, idChave, Servicos.dsNome, pessoas.dsRazao, Moedas.dsNome as dsmoeda, nperComissaoRepasse, nperEmissor, nperPromotor, p.dsRazao as Prestador,
                            Pacotes_Itens.dDataIn, Pacotes_Itens.dDataOut,	
	                        case when Servicos.dsCateg = 'A' then Pacotes_Itens.dsDestinos
		                         when Servicos.dsCateg = 'H' or Servicos.dsCateg = 'S' 
		 	                        then (select dscidade from cepcidades c where c.idcepcidade = Pacotes_Itens.idDestino) 
		                        else ''
	                        end as destino
                            FROM Pacotes_Itens 
                            LEFT OUTER JOIN Servicos ON Servicos.idServico = Pacotes_Itens.idServico 
                            LEFT OUTER JOIN pessoas ON Pacotes_Itens.idFornecedor = pessoas.idPessoa 
							LEFT OUTER JOIN Moedas on Moedas.IdMoeda = Pacotes_Itens.idMoeda
                            LEFT OUTER JOIN pessoas as P ON Pacotes_Itens.idPrestador = p.idPessoa
                            WHERE idPacote = {0}
                          ";

            sql = String.Format(sql, converteId(idpacote));

            return executaQuerySql(sql);
        }

        public DataTable listaEventosServico(Object idpacote)
        {
            // Lists the newest items first by idChave; service and supplier names are NULL when
            // not found.
            string sql = string.Format(@"
                    select	i.idChave, 
							i.nTarifaNet,
                            i.dsOpcao,
							i.nTarifa,  
							s.dsNome as DescServicos, 
							p.dsRazao fornecedor
                    from    pacotes_itens i
							LEFT JOIN servicos	s ON	s.idservico = i.idservico
							LEFT JOIN	pessoas		p	ON	p.idPessoa	= i.idFornecedor
                    WHERE 	idpacote = {0}
                    order by i.idChave desc", converteId(idpacote));


            return executaQuerySql(sql);
        }



        public DataTable getItem(Object idchave)
        {
            // The INNER JOIN with Pacotes means an item whose idPacote matches no package returns
            // no row. pessoas is joined twice, as supplier (forn) and as provider (prest).
            string sql = @"SELECT pi.*, p.DsNome, p.IdPacote, s.dsCateg, s.dsnome as dsServico, forn.dsRazao as dsFornecedor, prest.dsRazao as dsPrestador
                                        FROM Pacotes_Itens AS pi
                                        INNER JOIN Pacotes AS p ON p.IdPacote = pi.idPacote
                                        left join Servicos AS s on s.IdServico = pi.IdServico
                                        left join pessoas as forn on forn.idPessoa = pi.idFornecedor
                                        left join pessoas as prest on prest.idPessoa = pi.idPrestador
                                        WHERE idChave = {0}
                            ";
            sql = String.Format(sql, converteId(idchave));
            return executaQuerySql(sql);
        }

        public DataTable getItensPacote(Object idpacote)
        {
            // Unlike listaItensPorPacotes, Servicos is inner-joined here, so items without a
            // matching service are left out.
            string sql = @"
SELECT pi.*, p.DsNome, p.IdPacote, s.dsCateg
                            FROM Pacotes_Itens AS pi
                            INNER JOIN Pacotes AS p ON p.IdPacote = pi.idPacote
                            INNER JOIN Servicos AS s on s.IdServico = pi.IdServico
                            WHERE p.IdPacote = {0}";
            sql = String.Format(sql, converteId(idpacote));
            return executaQuerySql(sql, false);
        }

        public DataTable ListaLocalizador(Object idpacote, Object idservico, Object idfornecedor)
        {
            // All three ids must match. Each returned row is one item's dslocalizador, so the same
            // localizer can appear more than once.
            string sql = string.Format(@"
                    SELECT  dslocalizador
                    FROM    Pacotes_Itens
                    WHERE   idpacote = {0} AND idservico = {1} AND idfornecedor = {2}
                    ", converteId(idpacote), converteId(idservico), converteId(idfornecedor));

            return executaQuerySql(sql, false);
        }

        public List<Dictionary<string, string>> ListaFornecedores(string fornecedor, int idpacote)
        {
            // Null becomes "" and single quotes are doubled before the term is inserted three
            // times.
            fornecedor = (fornecedor ?? "").Replace("'", "''");
            // Matches the term against the id, dsRazao or nmfantasia, case- and accent-insensitive
            // for the names, among people whose idCategoria contains one of the listed codes. The
            // pi.idpacote condition in WHERE keeps only suppliers with an item in this package.
            // For example, dsRazao "Alfa" with nmfantasia NULL and id 15 gives the label "Alfa |
            // Alfa - ID: 15". A supplier with several items in the package yields one row per item
            // within the TOP 10.
            string sql = String.Format(@"
                SELECT 	TOP (10)
		                p.idPessoa AS idpessoa,
		                RTRIM(LTRIM(p.dsRazao)) + ' | '+  (CASE   when p.nmfantasia is null then p.dsRazao else p.nmfantasia end)  + ' - ID: ' + CAST(p.idPessoa AS varchar) + '' AS label
                FROM	pessoas AS                  p 
		                LEFT JOIN   Pacotes_Itens	pi	ON	pi.idfornecedor	=	p.idpessoa		
                WHERE		
		                (p.idPessoa LIKE UPPER('%{0}%') OR
		                 UPPER(RTRIM(LTRIM(p.dsRazao)))     LIKE UPPER('%{1}%') COLLATE Latin1_General_CI_AI or
		                 UPPER(RTRIM(LTRIM(p.nmfantasia)))	LIKE UPPER('%{2}%') COLLATE Latin1_General_CI_AI) AND 
		                (UPPER(p.idCategoria) LIKE '%FAB%' OR
		                 UPPER(p.idCategoria) LIKE '%FAC%' OR
		                 UPPER(p.idCategoria) LIKE '%FHO%' OR
		                 UPPER(p.idCategoria) LIKE '%FRE%' OR
		                 UPPER(p.idCategoria) LIKE '%FRO%' OR
		                 UPPER(p.idCategoria) LIKE '%HOT%')	AND
		                 pi.idpacote	= {3}
                ORDER BY dsRazao", fornecedor, fornecedor, fornecedor, idpacote);


            // Only the idpessoa and label columns are selected for executaQuerySqlList to return.
            return executaQuerySqlList(sql);
        }
    }
}
