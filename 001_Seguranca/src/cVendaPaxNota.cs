/*
 * Reads invoice data for the passengers of one sale, on top of the cGeradorSql base bound to the
 * VendaPax_NotaFiscal table. The constructors decide whether queries run on their own connection
 * or inside a caller's transaction. The query method builds its SQL with the sale id and returns
 * each row as a dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cVendaPaxNota : cGeradorSql
    {
        public cVendaPaxNota() : base("VendaPax_NotaFiscal", null, "") { }
        public cVendaPaxNota(SqlTransaction ttransacao) : base("VendaPax_NotaFiscal")
        {
            // A null transaction leaves the base class's connection in place, so queries then run
            // outside any caller transaction.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, object>> getVendaPaxNotaPorIDVenda(int idVenda)
        {
            string sql = @"select 
                                vp.idVendaPax,
	                            (vp.dsSobrenome + '/' + vp.dsNome) as nomepax,
	                            vi.IDFORNECEDOR,
	                            p.dsRazao as Fornecedor,
	                            vi.IDSERVICO,
	                            s.dsNome as Servico,
	                            vpf.id,
	                            vpf.valorpagamento,
	                            vpf.cep, 
	                            vpf.estado, vpf.cidade,
	                            vpf.bairro, vpf.endereco, vpf.numero, vpf.idibge, vpf.complemento
                            from VendaPax vp  
                            left join VendaPax_NotaFiscal vpf on vpf.idvendapax = vp.idVendaPax
                            left join VendaItens vi on vi.IDVENDA = vp.idVenda and vi.IDSEQITENS = vp.idSeqItens
                            join pessoas p on p.idPessoa = vi.IDFORNECEDOR
                            join Servicos s on s.idservico = vi.IDSERVICO
                            where vp.idVenda = {0}
                        ";

            // The integer replaces {0}, so 57 gives "where vp.idVenda = 57".
            sql = string.Format(sql, idVenda);
            return executaQuerySqlListDynamic(sql, false, false);
        }
    }
        
}
