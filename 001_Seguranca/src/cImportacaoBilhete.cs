using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace Seguranca
{
    public class cImportacaoBilhete : cGeradorSql
    {

        #region Contrutores

        /// <summary>
        /// Opens with the base defaults; use the other constructor to run inside an existing
        /// transaction.
        /// </summary>
        public cImportacaoBilhete() : base("importacaobilhetes", null, "")
        {
        }

        public cImportacaoBilhete(SqlTransaction ttransacao)
            : base("importacaobilhetes")
        {
            // A null transaction keeps the base connection, so statements run outside any
            // transaction.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                // The connection is taken from the transaction, because commands enlisted in it
                // must use the same connection.
                this.conexao = ttransacao.Connection;
            }
        }

        #endregion


        #region parametros

        [Atributo(IsPk = true)]
        public int idimportacao { get; set; }

        [Atributo(IsFk = true)]
        public int idusuario { get; set; }

        public string basecomissao { get; set; }

        public decimal comissoes { get; set; }

        public DateTime data { get; set; }

        public string documento { get; set; }

        public string dsbilhete { get; set; }

        public string dsFatura { get; set; }

        public string dssigla { get; set; }

        public DateTime? dtemissao { get; set; }

        public string dtfinal { get; set; }

        public string dtinicial { get; set; }

        public DateTime? dtocorrencia { get; set; }

        public decimal incentivos { get; set; }

        public string loc { get; set; }

        public string observacoes { get; set; }

        public string dsfaturaconferencia { get; set; }

        public decimal outrastaxas { get; set; }

        public decimal repasseterceiros { get; set; }

        public decimal tarifacc { get; set; }

        public decimal tarifainv { get; set; }

        public decimal taxaadm { get; set; }

        public decimal taxadu { get; set; }

        public decimal taxasembarque { get; set; }

        public decimal valornet { get; set; }

        public int nrFatura { get; set; }

        public int idVenda { get; set; }

        public string Pax { get; set; }

        public int idEmissor { get; set; }

        public string Emissor { get; set; }

        public decimal PagoCartao { get; set; }

        public decimal Repasse { get; set; }

        public decimal CCFinanciado { get; set; }

        public decimal ValorDevido { get; set; }

        #endregion

        #region GOL

        public DataTable listaGol()
        {
            // The '{0}'-style placeholders are part of this query text.
            string _query = "reembolsos_selecionar '{0}', '{1}', '{2}'";

            _query = string.Format(_query);

            return this.executaQuerySql(_query);

        }

        #endregion


        #region darupdata

        public void darUpdate(object idvenda)
        {
            string _query = string.Format(@"
                UPDATE	VendaMes 
                set			nSituacao	=   3
                WHERE		idvenda		=   {0}

            ", valorNumeroSql(idvenda));

            this.executaNaoQuery(_query);
        }

        #endregion

        #region SubstituirFornecedornaVenda 

        public void SubstituirFornecedornaVenda(object TrocarFornecedorInter, object NomeFornecedorTroca, object iditem)
        {

            // inserir uma hora que muda o fornecedor no item da venda

            string _query = string.Format(@"
                UPDATE	vendaitens set idfornecedor = {0} , idprestador = {1} , dsnomeprestador = '{2}' 
                 where iditem = {3} ", valorNumeroSql(TrocarFornecedorInter), valorNumeroSql(TrocarFornecedorInter), valorTextoSql(NomeFornecedorTroca), valorNumeroSql(iditem));

            this.executaNaoQuery(_query);

        }

        #endregion



        #region SubstituirFornecedornoContabil 

        public void SubstituirFornecedornoContabil(object TrocarFornecedorInter, object idvenda, object idfornecedor)
        {

            string _query = string.Format(@"
                UPDATE	lancamentos set idexterno = {0}  
                 where idlancamentodavenda = {1} and idexterno = {2}   ", valorNumeroSql(TrocarFornecedorInter), valorNumeroSql(idvenda), valorNumeroSql(idfornecedor));

            this.executaNaoQuery(_query);

        }


        #endregion

        #region Busca Duplicados

        public DataTable buscalocalizadores()
        {

            // Finds locator and initial ticket pairs seen on more than one passenger row, then
            // joins back to VendaPax to list every sale holding each pair. The date window and
            // client are fixed in the text.
            var _query = @"
                select  cnt_loc, tb.dslocalizador,  cnt_bil, tb.dsbilhetelocinicial, idVenda
                from (
	                select  count (dslocalizador) cnt_loc, dslocalizador dslocalizador, count(dsbilhetelocinicial) cnt_bil, 
                            dsbilhetelocinicial dsbilhetelocinicial
	                from 	vendapax p 
					        left outer join vendames m on m.idvenda = p.idvenda
					        left outer join vendaitens i on i.idvenda = p.idvenda and i.idseqitens = p.idseqitens
	                where 	ddataemissao between '2019-01-24' and '2019-02-28'
					        and m.idcliente = 10977
					        and m.nsituacao = 1 
					        and m.nsituacaoprocessada is null 
					        and p.dsbilhetelocinicial is not null
	                GROUP BY dsLocalizador, dsbilhetelocinicial
                ) tb
                left JOIN VendaPax vp on vp.dsLocalizador = tb.dslocalizador and vp.dsBilheteLocInicial = tb.dsBilheteLocInicial
                where   cnt_loc > 1
			            and cnt_bil > 1
                GROUP BY tb.dslocalizador, tb.dsbilhetelocinicial, idVenda, cnt_loc, cnt_bil
                ORDER BY tb.dslocalizador, tb.dsBilheteLocInicial, idVenda
                ";

            return this.executaQuerySql(_query, false);
        }

        #endregion




        #region busca importacao 


        public DataTable carregarImportacao(int idusuarioSession, string operador, int idFornecedor, string Arquivo, string dtArquivoApoio, string nrfatura)
        {

            var _query = @"SELECT
	idimportacao,
	loc,
	data,
	tarifacc,
	(tarifainv+tarifacc) as tarifainv,
	taxasembarque,
	taxadu,
	taxaadm,
	comissoes,
	incentivos,
	valornet,
	observacoes,
	idusuario,
	dsbilhete,
	dtemissao,
	dtinicial,
	dtfinal,
	dtocorrencia,
	documento,
	repasseterceiros,
	basecomissao,
	importacaobilhetes.dsFatura,
	outrastaxas,
    dssigla,
utilizado,
TrocarFornecedorInter,
p.dsrazao as NomeFornecedorTroca,
idvenda, idseqitens, nomepax,npax,locportal
FROM
	importacaobilhetes 
left outer join pessoas p on p.idpessoa = importacaobilhetes.TrocarFornecedorInter
WHERE utilizado is null and 
	((dssigla = {1}) and importacaobilhetes.idFornecedor = {2}) and (arquivo = '{3}')  ";

            // Appended before Format, so the clause sits outside the placeholders.
            _query += " order by dsbilhete";

            // The operator is escaped and quoted here because {1} stands in the text without
            // quotes, unlike {3} for the file name.
            operador = "'" + valorTextoSql(operador) + "'";

            _query = string.Format(_query, idusuarioSession, operador, idFornecedor, valorTextoSql(Arquivo), dtArquivoApoio, nrfatura);

            return this.executaQuerySql(_query);
        }
        #endregion

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal. A null value
        /// becomes an empty string.
        /// </summary>
        private static string valorTextoSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Keeps only digits and dots, with a minus in front when the text starts with one. For
        /// example, " -12a3.5 " gives "-123.5" and "1,5" gives "15".
        /// </summary>
        private static string valorNumeroSql(object valor)
        {
            var texto = (Convert.ToString(valor) ?? "").Trim();
            var negativo = texto.StartsWith("-");
            var numero = new string(texto.Where(c => char.IsDigit(c) || c == '.').ToArray());
            return negativo ? "-" + numero : numero;
        }

    }
}
