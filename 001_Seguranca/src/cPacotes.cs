/*
 * Reads package (Pacotes) data on top of the cGeradorSql row mapping, and nothing here writes.
 * Each method builds its SQL text with String.Format, doubles single quotes in string or object
 * arguments, and returns the DataTable from executaQuerySql. Properties mirror Pacotes columns,
 * with IdPacote flagged as key. The transaction constructor lets these reads use a caller's
 * transaction and connection.
 */
using System;
using System.Data;

namespace Seguranca
{
    public class cPacotes : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int IdPacote { get; set; }
        public string aditivoHotel { get; set; }
        public string aditivoPacote { get; set; }
        public string descricaoCompleta { get; set; }
        public string DsNome { get; set; }
        public DateTime dtfim { get; set; }
        public DateTime dtinicio { get; set; }
        public int nativo { get; set; }
        public int nNacInt { get; set; }
        public int nSistema { get; set; }
        public int qtdias { get; set; }


        public cPacotes() : base("Pacotes") { }
        /// <summary>
        /// Adopts a non-null transaction and its connection into the inherited fields; null leaves
        /// them untouched.
        /// </summary>
        public cPacotes(System.Data.SqlClient.SqlTransaction ttransacao) : base("Pacotes")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Lists the accounting entries (lancamentos) posted to one package, each with its ledger
        /// account name when idreduzido matches one; the left join keeps entries without a matching
        /// account, with a null name.
        /// </summary>
        public DataTable gridFecha(int idPacote)
        {

            string sql = string.Format(@"select lan.idvenda,idpacote, idlancamento, con.idcontacontabil, dtmovimento, lan.idunidade,
                                        idreduzido , con.nmcontacontabil, dscomplemento,vlvalor, dsoperacao from lancamentos lan
                                        left outer join contascontabeis con on lan.idreduzido = con.idcontacontabil
                                        where idpacote = {0}
                                        ", idPacote);

            sql = String.Format(sql, idPacote);

            return executaQuerySql(sql, true);

        }

        /// <summary>
        /// Runs the Grupo_Fechamento procedure with the package id and closing type, both sent as
        /// quoted literals, e.g. 12 and 1 give [dbo].[Grupo_Fechamento] '12', '1'.
        /// </summary>
        public DataTable gridFechamento(int idPacote, int tpFechamento)
        {
            String sql = string.Format(" [dbo].[Grupo_Fechamento] '{0}', '{1}'  ", idPacote, tpFechamento);
            sql = String.Format(sql, idPacote, tpFechamento);

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Active packages are those whose nativo is 1, with null counted as 0, and whose name
        /// contains the term anywhere; the name is returned as label and rows sort by it.
        /// </summary>
        public DataTable listaPacotesAtivos(string term)
        {
            String SQL = @"SELECT    IdPacote, DsNome AS label, nSistema, dtfim,dtinicio
                            FROM            Pacotes
                            WHERE        (ISNULL(nativo, 0) = 1) AND (DsNome LIKE '%{0}%')
                            ORDER BY label
                          ";
            // Doubling quotes keeps a term such as d'Ouro inside the LIKE literal as '%d''Ouro%'.
            SQL = String.Format(SQL, term?.Replace("'", "''"));
            return executaQuerySql(SQL, false);
        }

        /// <summary>
        /// Returns every column of one package; the id is turned into text and quoted, so SQL
        /// Server converts it when comparing with IdPacote.
        /// </summary>
        public DataTable getPacote(object idpacote)
        {
            string SQL = "SELECT * FROM Pacotes WHERE IdPacote = '{0}'";
            SQL = String.Format(SQL, Convert.ToString(idpacote).Replace("'", "''"));

            return executaQuerySql(SQL, true);
        }

        /// <summary>
        /// Hotel rates for one hotel block of a package, in nOrdemPrecos order.
        /// </summary>
        public DataTable getTarifasItens(object idPacoteBloqHotel)
        {
            String sql = @"SELECT * FROM Pacotes_TarifaHotel 
                         WHERE idPacoteBloqHotel = '{0}' order by nOrdemPrecos ";
            sql = String.Format(sql, Convert.ToString(idPacoteBloqHotel).Replace("'", "''"));

            return executaQuerySql(sql, true);

        }

        /// <summary>
        /// Loads the item of an active package whose locator matches, compared without case through
        /// UPPER on both sides, with its supplier, service, provider, board, room type and
        /// destination data.
        /// </summary>
        public DataTable getDadosPacoteItem(int idPacote, string dsLocalizador,int idPromotor)
        {
            // Service and supplier are inner joins, so an item lacking either gives no row;
            // provider, board, room and city may be null. percomissao is the margin over the gross
            // fare, e.g. nTarifa 200 and nTarifaNet 150 give 50 * 100 / 200 = 25.00, and a zero
            // fare yields 0 instead of dividing. nperPromotorConsiderar is the first percomissao
            // row found for the promoter, or 0 when there is none.
            String sql = string.Format(@"
                    SELECT	Forn.tpimposto,
				            Forn.nPerImposto,
				            Forn.idmoedacobranca,  
				            p.IdPacote, 
				            p.DsNome, 
				            p.nNacInt, 
				            p.nativo, 
				            s.IdServico, 
				            s.dsNome AS nmServico, 
				            s.dsCateg, 
				            Forn.idPessoa, 
				            Forn.dsRazao, 
				            Forn.dsfatura AS dsTipoBilhete,
				            pres.idpessoa idprestador,
				            pres.dsRazao prestador, 
				            s.nNacInt as nNacIntItem,
				            ISNULL(pi.nEmitirNaInclusao, 0) AS nEmitirNaInclusao, 
				            pi.dsLocalizador, 
				            pi.idMoeda, 
				            pi.nTarifaNet, 
				            ISNULL(pi.nTaxasBRL, 0) AS nTaxasBRL, 
				            pi.nTaxaDU,
				            pi.nTaxaEmbarque, 
				            pi.nOutrasTaxas, 
				            pi.dDataIn, 
				            pi.dDataOut, 
				            pi.dsDescricao1, 
				            pi.dsDescricao2, 
				            pi.dsDescricao3, 
				            pi.dsDescricao4, 
				            pi.dsOrigem, 
				            pi.dsDestinos,
				            pi.idBaseTarifaria, 
				            pi.nNoites, 
				            cc.idcepcidade, 
				            cc.dscidade, 
				            rh.IdRegimeHotel, 
				            rh.dsNome AS regimeHotel, 
				            tq.IdTipoQuarto, 
				            tq.dsNome AS tipoQuarto, 
				            pi.nTarifa,
				            (pi.nTarifa - pi.nTarifaNet) as vlcomissao,	
				            pi.nTaxasBRL,
				            cast( case  pi.nTarifa  when 0  then 0						 
					                  else
						                (pi.nTarifa - pi.nTarifaNet) * 100 / pi.nTarifa 
				            end  as numeric(8,2) )as percomissao, 
				            isnull(nperComissaoRepasse,0) nperComissaoRepasse, 
				            isnull(nperPromotor,0) nperPromotor,
				            isnull(nperEmissor,0) nperEmissor, 
				            isnull((select top(1) percomissao from perpromotor where idpromotor = {0}),0) as nperPromotorConsiderar
                    FROM	Pacotes AS 	p 
				            JOIN	    Pacotes_Itens	AS pi 	ON p.IdPacote 		=	 pi.idPacote 
                            JOIN	    Servicos 		AS s 	ON pi.idServico 	= s.IdServico 
                            JOIN	    pessoas 		AS Forn ON pi.idFornecedor 	= Forn.idPessoa 
                            LEFT JOIN	    pessoas 		AS pres ON pi.idPrestador 	= pres.idPessoa 
                            LEFT JOIN 	RegimeHotel 	AS rh 	ON pi.idRegime 		= rh.IdRegimeHotel 
                            LEFT JOIN 	TipoQuartos 	AS tq 	ON pi.idTipoQuarto 	= tq.IdTipoQuarto 
                            LEFT JOIN 	cepcidades 		AS cc 	ON pi.idDestino 	= cc.idcepcidade
                    WHERE   (ISNULL(p.nativo, 0) = 1) AND 
				                    (p.IdPacote = {1}) 			AND 
				                    UPPER(pi.dsLocalizador) = UPPER('{2}')
                ", idPromotor, idPacote, dsLocalizador?.Replace("'", "''"));

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Returns the descriptive texts of one package: full description and the package and hotel
        /// addenda.
        /// </summary>
        public DataTable listaDescritivosPorPacotes(object idpacote)
        {
            String SQL = @"SELECT IdPacote, descricaoCompleta, aditivoPacote, aditivoHotel
                            FROM Pacotes 
                            WHERE idPacote = '{0}'
                          ";
            SQL = String.Format(SQL, Convert.ToString(idpacote).Replace("'", "''"));

            return executaQuerySql(SQL, true);
        }

        /// <summary>
        /// Lists all packages by name, turning flags into words: nNacInt 0 shows Nacional and
        /// nativo 0 shows Não, while any other value, null included since a simple CASE with null
        /// matches no WHEN, shows Internacional or Sim.
        /// </summary>
        public DataTable encheGridEventosDadosGerais()
        {
            string SQL = @"select   IdPacote,
                                    DsNome,
                                    case nNacInt
										when 0	then 'Nacional'	else 'Internacional'
									end nNacInt,                                    
                                    case nativo
										when 0	then 'Não'	else 'Sim'
									end nativo,
                                    dtinicio,
                                    dtfim 
                            from    pacotes order by dsNome";
            SQL = String.Format(SQL);

            return executaQuerySql(SQL, true);
        }
    }
}
