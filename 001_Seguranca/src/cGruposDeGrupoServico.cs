using System;
using System.Collections.Generic;
using System.Data;

namespace Seguranca
{
    public class cGruposDeGrupoServico : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idGrupo { set; get; }
        public string nomeGrupo { set; get; }
        public int qtdeLinhas { get; set; }


        public cGruposDeGrupoServico() : base("GruposDeGrupoServico")
        { }

        /// <summary>
        /// Reusing the transaction's connection keeps these commands inside the caller's
        /// transaction.
        /// </summary>
        public cGruposDeGrupoServico(System.Data.SqlClient.SqlTransaction ttransacao) : base("GruposDeGrupoServico")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, Object>> consultarGrupos()
        {
            string query = @"select 
	                        idGrupo,
	                        nomeGrupo,
                            qtdeLinhas
                         from GruposDeGrupoServico ";
            return executaQuerySqlListObj(query, false);
        }

        public DataTable sugestGrupos(string term)
        {
            // Quotes are doubled, but % and _ in term still act as LIKE wildcards; a null term
            // gives '%%' and matches every non-null name.
            string query = "SELECT nomeGrupo as label, idGrupo as idgrupo FROM GruposDeGrupoServico where nomeGrupo like '%" + term?.Replace("'", "''") + "%'";
            //utilizando a função executaQuerySql da gerador apenas para trasformar a consulta em um DataTable.
            return executaQuerySql(query, true);
        }

        /// <summary>
        /// Consulta os grupos de Serviços com seus respectivos ids
        /// </summary>
        /// <returns>
        ///     uma lista com todos os registros de GruposDeGrupoServico
        /// </returns>
        public List<Dictionary<string, Object>> SelectGrupos()
        {
            // Columns are aliased grupo and idGrupo, so callers must read those keys.
            string query = @"
                SELECT  nomeGrupo grupo, 
                        idGrupo idGrupo
                FROM    GruposDeGrupoServico
            ";

            return executaQuerySqlListDynamic(query, true, false);
        }

        /// <summary>
        /// Executa o comando de atualização da ordenação dos grupos
        /// </summary>
        public void AtualizarOrdenacao(string query, bool fechaConexao = true)
        {
            // The query runs exactly as given; the caller must build and escape it.
            executaNaoQuery(query, fechaConexao);
        }
    }
}
