using System;

namespace Seguranca
{
    public class cDispositivoVinculado : cGeradorSql
    {
        public cDispositivoVinculado() : base("DispositivoVinculado") { }
        /// <summary>
        /// A non-null transaction shares its connection, so writes commit or roll back with the
        /// caller's work.
        /// </summary>
        public cDispositivoVinculado(System.Data.SqlClient.SqlTransaction ttransacao) : base("DispositivoVinculado")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsFk = true)]
        public int Id { set; get; }
        public int IdVenda { set; get; }
        public DateTime DataEmissao { get; set; }
        public string Json { get; set; }
        public string plataforma { get; set; }
    }
}
