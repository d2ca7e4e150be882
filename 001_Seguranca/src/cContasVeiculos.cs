using System.Data;

namespace Seguranca
{
    public class cContasVeiculos : cGeradorSql
    {
        public cContasVeiculos() : base("contasVeiculos")
        { }

        public cContasVeiculos(System.Data.SqlClient.SqlTransaction ttransacao) : base("contasVeiculos")
        {
            // A given transaction's connection is reused so this object's commands run inside it;
            // with null the base connection stays.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getContasVeiculosByIDTitulo(string idTitulo, bool fechaconexao = true)
        {
            // Quotes are doubled so idTitulo stays inside the literal. The left join keeps titles
            // with no payment (idpagamento null) and repeats a row for each payment of the same
            // conta.
            var query = @" select 
	                        cv.idContaVeiculo,
	                        cv.idConta,
	                        cv.idVeiculoPessoa,
                            p.dsRazao,
	                        cv.qtdeLitros,
	                        cv.quilometragem,
	                        cv.valor,
	                        cv.idtitulo, pg.idpagamento
                        from contasVeiculos cv
                       -- join contas c on c.idconta = cv.idConta
                        join pessoas p on p.idPessoa = cv.idVeiculoPessoa
                        left join pagamentos pg on pg.idconta = cv.idConta
                        where cv.idtitulo = '" + idTitulo?.Replace("'", "''") + "'";

            return executaQuerySql(query, fechaconexao);
        }
    }
}
