/*
 * Reads pass-through percentages ("repasse") from the PerRepasse table, along with the id-and-name
 * lists and the joined detail rows that go with that table. Percentage lookup runs as a cascade.
 * getSugestaoPercentualComissaoRepasse tries the exact company row, then company 0, then the
 * client's own percentage in pessoas, then the general value in parametro. BuscarRepasseCadastrado
 * instead walks four key combinations through LocalizaDado, which itself prefers the given company
 * over company 0. Numeric ids reach the SQL text through numeroSql, which throws on anything that
 * is not a whole number.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public class cPerRepasse : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idparamcliente { get; set; }

        /// <summary>
        /// In the lookups below, a 0 in idcliente, idempresa, idprestador or IdEstado marks a row
        /// that applies to any value of that key, since the fallback queries filter on = 0.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idcliente { get; set; }

        [Atributo(IsFk = true)]
        public int idempresa { get; set; }

        [Atributo(IsFk = true)]
        public int idfornecedor { get; set; }

        [Atributo(IsFk = true)]
        public int idservico { get; set; }

        public decimal indice_repasse { get; set; }

        public decimal over_repasse { get; set; }

        public decimal perrepasse { get; set; }

        public decimal pertaxadu { get; set; }
        
        public decimal taxaduate { get; set; }
        
        public string temtaxadu { get; set; }

        /// <summary>
        /// Held as a string, although BuscarRepasseCadastrado compares idestado with an int.
        /// </summary>
        public string IdEstado { get; set; }

        public int idprestador { get; set; }

        /// <summary>
        /// Gives the base the PerRepasse table name with null and empty extra arguments; no
        /// transaction is attached.
        /// </summary>
        public cPerRepasse() : base("PerRepasse", null, "")
        {

        }

        public cPerRepasse(SqlTransaction ttransacao) : base("PerRepasse")
        {
            // When a transaction is given, it and its connection are copied into the inherited
            // trasacao and conexao fields; with null, both stay as the base constructor set them.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns every service as idservico and dsNome, unfiltered.
        /// </summary>
        public DataTable carregaServicos()
        {
            string sql = @"
                            SELECT  idservico, dsNome
                            FROM    Servicos
                           ";

            return executaQuerySql(sql, true);
        }

        public DataTable carregaEmpresas()
        {
            string sql = @"
                            SELECT  idempresa, dsRazao
                            FROM    Empresas
                           ";

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Same query as carregaEmpresas: suppliers are listed from the Empresas table by idempresa
        /// and dsRazao.
        /// </summary>
        public DataTable carregaFornecedor()
        {
            string sql = @"
                            SELECT  idempresa, dsRazao
                            FROM    Empresas
                           ";

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Also returns the Empresas list, exactly like carregaEmpresas and carregaFornecedor.
        /// </summary>
        public DataTable carregaPrestador()
        {
            string sql = @"
                            SELECT  idempresa, dsRazao
                            FROM    Empresas
                           ";

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Lists every PerRepasse row with display names. All joins are LEFT, so a row whose
        /// company, person, service or state is missing still appears with null names. idempresa is
        /// resolved against unidades.idunidade, and supplier, client and provider are all resolved
        /// against pessoas under separate aliases.
        /// </summary>
        public DataTable listaCadastroParametrosClientes()
        {
            string sql = " " +
                            @"
                            SELECT  
                                PR.idparamcliente, 
                                u.nmunidade AS nomeempresa, 
                                P.dsRazao AS nomefornecedor, 
                                PE.dsRazao AS nomecliente, 
                                SE.dsNome AS nomeservico, 
                                PR.perrepasse, 
                                PR.over_repasse, 
                                PR.indice_repasse, 
                                PR.temtaxadu, 
                                PR.taxaduate, 
                                PR.pertaxadu, 
                                PR.IdEstado, 
                                E.dsestado,
                                PR.idprestador,
                                Ps.dsRazao as nomeprestador
                            FROM  PerRepasse AS PR
                            LEFT JOIN  unidades AS u ON PR.idempresa = u.idunidade
                            LEFT JOIN  pessoas  AS P  ON PR.idfornecedor = P.idpessoa
                            LEFT JOIN  pessoas  AS PE  ON PR.idcliente = PE.idpessoa
                            LEFT JOIN  Servicos  AS SE  ON PR.idservico = SE.idservico
                            LEFT JOIN  Estados  AS E ON E.IdEstado = PR.idEstado 
                            LEFT JOIN  pessoas  AS Ps  ON PR.idprestador = Ps.idpessoa
                           ";

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Loads one row by idparamcliente, returning the ids beside the names. The supplier's id
        /// is aliased aidipessoa so it stays apart from the client's idpessoa column.
        /// </summary>
        public DataTable getCadastroParametrosClientes(string idparamcliente)
        {
            string sql = @"
                            SELECT  
                                PR.idparamcliente , 
                                u.idunidade, 
                                P.idpessoa AS aidipessoa, 
                                P.dsRazao AS nomefornecedor, 
                                PE.idpessoa, 
                                PE.dsRazao AS nomecliente, 
                                SE.idservico, 
                                PR.perrepasse, 
                                PR.over_repasse, 
                                PR.indice_repasse, 
                                PR.temtaxadu, 
                                PR.taxaduate, 
                                PR.pertaxadu, 
                                PR.IdEstado, 
                                E.dsestado,
                                PR.idprestador,
                                Ps.dsRazao as nomeprestador
                            FROM    PerRepasse AS PR                            
                            LEFT JOIN  unidades AS u ON PR.idempresa = u.idunidade
                            LEFT OUTER JOIN    pessoas  AS P  ON PR.idfornecedor = P.idpessoa
                            LEFT OUTER JOIN    pessoas  AS PE  ON PR.idcliente = PE.idpessoa
                            LEFT OUTER JOIN    Servicos  AS SE  ON PR.idservico = SE.idservico
                            LEFT JOIN  Estados  AS E ON E.IdEstado = PR.idEstado 
                            LEFT JOIN  pessoas  AS Ps  ON PR.idprestador = Ps.idpessoa
                            WHERE   PR.idparamcliente = '{0}'
                           ";

            // The id goes inside quotes with each single quote doubled, so the text stays one SQL
            // string literal; null is treated as an empty string.
            sql = string.Format(sql, (idparamcliente ?? "").Replace("'", "''"));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Reads the client's own percentage from pessoas. isnull turns a missing value into 0,
        /// which getSugestaoPercentualComissaoRepasse treats as unset; an unknown id gives an empty
        /// table.
        /// </summary>
        public DataTable getPerRepassePessoa(string idcliente)
        {
            string sql = "select isnull(nPerRepasse,0) PerRepasse, isnull(flDesconsiderarRepasseAdicionais,0) flDesconsiderarRepasseAdicionais from pessoas where idpessoa = " + numeroSql(idcliente);
            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Always yields one row: the subquery gives null when no vlpercentualrepasse parameter
        /// exists, and isnull turns that into 0.
        /// </summary>
        public DataTable getPerRepasseParametroGeral()
        {
            string sql = " select isnull((select vlparametro  from parametro where nmparametro = 'vlpercentualrepasse'), 0) PerRepasse";

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Suggests a percentage through a cascade that stops at the first step returning rows.
        /// Example with supplier 3, service 7, company 2, client 9: look for 9/3/7/2, then 9/3/7/0.
        /// If neither exists, read pessoas.nPerRepasse of 9, and if that is 0 or absent, read the
        /// general parameter. The table's columns differ by step; PerRepasse is the only column
        /// present in all three shapes.
        /// </summary>
        public DataTable getSugestaoPercentualComissaoRepasse(SqlTransaction transacao, string idFornecedor, string idServico, string idEmpresa = "0", string idCliente = "0")
        {
            DataTable dt = new DataTable();

            // Queries run through a second instance built on the caller's transaction, and it is
            // this instance that is closed or cancelled below.
            var existe = new cPerRepasse(transacao);
            try
            {
                // Each id goes through numeroSql; a non-numeric or empty id throws there and
                // control jumps to the catch.
                string sql = @"select top(1) perrepasse PerRepasse,over_repasse,indice_repasse from perrepasse where  
                idcliente = " + numeroSql(idCliente) + " and idfornecedor = " + numeroSql(idFornecedor) + " and idservico = " + numeroSql(idServico) + "  and idempresa = " + numeroSql(idEmpresa) + " ";

                dt = existe.executaQuerySql(sql, false);

                //se nao encontrar, faz um select da unidade 0
                if (dt.Rows.Count == 0)
                {
                    sql = @"select top(1) perrepasse PerRepasse,over_repasse,indice_repasse from perrepasse where  
                            idcliente = " + numeroSql(idCliente) + " and idfornecedor = " + numeroSql(idFornecedor) + " and idservico = " + numeroSql(idServico) + "  and idempresa = 0 ";

                    dt = existe.executaQuerySql(sql, false);
                }

                //se nao encontrar, busca o repasse do cliente ou o parametro geral
                if (dt.Rows.Count == 0 && !string.IsNullOrEmpty(idCliente))
                {
                    // The client's percentage replaces the empty result.
                    dt = existe.getPerRepassePessoa(idCliente);

                    // A zero percentage counts as unset, so the general parameter is used instead,
                    // itself 0 when absent.
                    if (dt.Rows.Count == 0 || System.Convert.ToDecimal(dt.Rows[0]["PerRepasse"]) == 0)
                    {
                        dt = existe.getPerRepasseParametroGeral();
                    }
                }

                // Closes the helper instance's connection on the success path.
                existe.fechaConexao();
            }
            catch (System.Exception ex)
            {
                // On any exception the helper's transaction is cancelled, and dt is returned as it
                // stood before the failing call.
                existe.cancelaTransacao();
            }

            return dt;
        }

        /// <summary>
        /// Busca o repasse salvo na Tabela PerRepasse
        /// </summary>
        public Dictionary<string, object> BuscarRepasseCadastrado(int Empresa, int Servico, int Fornecedor, int Prestador, int Cliente, int estado)
        {
            // Tries four key combinations from most to least specific and returns the first match.
            // The order is: client with no state; state with no client; client with no provider;
            // then service, supplier and provider alone. Inside each try, LocalizaDado prefers the
            // given company over company 0. An empty dictionary means nothing matched.
            Dictionary<string, object> dictRetorno = new Dictionary<string, object>();

            string where = "";

            #region Procura por Cliente, servico, fornecedor e prestador
            if (dictRetorno.Any())
                return dictRetorno;

            where = string.Format(@"                            
                            idcliente       = {0}     AND
                            idestado        = 0             AND
                            idservico       = {1}     AND
                            idfornecedor    = {2}  AND
                            idprestador     = {3}      
                        ", Cliente, Servico, Fornecedor, Prestador);

            // Example: with Empresa 4 and Cliente 9, where a matching row exists only for company
            // 0, this first try returns that company-0 row before any state-based row is
            // considered.
            dictRetorno = LocalizaDado(where, Empresa);

            if (dictRetorno.Any())
                return dictRetorno;

            #endregion

            #region Procura por estado, servico, fornecedor e prestador
            where = string.Format(@"
                            idcliente       = 0             AND
                            idestado        = {0}      AND
                            idservico       = {1}     AND
                            idfornecedor    = {2}  AND
                            idprestador     = {3}   
                        ", estado, Servico, Fornecedor, Prestador);

            // Reached only when no client-specific row matched; this matches rows tied to the
            // state with idcliente 0.
            dictRetorno = LocalizaDado(where, Empresa);

            if (dictRetorno.Any())
                return dictRetorno;

            #endregion


            #region Procura por Cliente, servico e fornecedor
            where = string.Format(@"                            
                            idcliente       = {0}     AND
                            idestado        = 0             AND
                            idservico       = {1}     AND
                            idfornecedor    = {2}  AND   
                            idprestador     = 0             
                        ", Cliente, Servico, Fornecedor);

            // Drops the provider: matches client rows whose idprestador is 0.
            dictRetorno = LocalizaDado(where, Empresa);

            if (dictRetorno.Any())
                return dictRetorno;

            #endregion

            #region Procura por servico, fornecedor e prestador
            where = string.Format(@" 
                            idcliente       = 0             AND
                            idestado        = 0             AND
                            idservico       = {0}     AND
                            idfornecedor    = {1}  AND
                            idprestador     = {2}        
                        ", Servico, Fornecedor, Prestador);

            // Last try; its result is returned whether or not it found a row.
            dictRetorno = LocalizaDado(where, Empresa);

            #endregion

            return dictRetorno;
        }

        /// <summary>
        /// Retorna o repasse da tabela se existir.
        /// </summary>
        /// <summary>The first PerRepasse row that matches, of the company or else of the generic company 0.</summary>
        private Dictionary<string, object> LocalizaDado(string where, int Empresa)
        {
            // The where text is inserted as is and the company filter is appended with AND; the
            // callers shown build where only from ints. Ordering by idempresa DESC puts the given
            // company's row ahead of the company-0 row when Empresa is positive.
            string sql = @"
                                SELECT  taxaduate,
                                        pertaxadu,
                                        indice_repasse,
                                        over_repasse,
                                        perrepasse,
                                        temtaxadu
                                FROM    PerRepasse
                                WHERE   " + where + @"
                                        AND idempresa IN (0, " + Empresa + @") ORDER BY idempresa DESC
                            ";

            // Only the first row is used; an empty list gives a new empty dictionary rather than
            // null.
            List<Dictionary<string, object>> list = executaQuerySqlListDynamic(sql, false, false);
            if (list.Any())
                return list[0];

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Parses into a long with the invariant culture and writes it back, so the SQL receives
        /// plain digits with an optional minus. NumberStyles.Integer accepts surrounding spaces and
        /// a sign, so " +42 " becomes "42". Null, empty or other text throws ArgumentException.
        /// </summary>
        private static string numeroSql(string valor)
        {
            long numero;
            if (!long.TryParse(valor, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out numero))
                throw new System.ArgumentException("Identificador inválido.");

            return numero.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
