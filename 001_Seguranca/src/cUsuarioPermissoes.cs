using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>What each user may do (table usuariopermissoes, one row per user).</summary>
    public class cUsuarioPermissoes : cGeradorSql
    {
        public cUsuarioPermissoes() : base("usuariopermissoes") { }
        public cUsuarioPermissoes(SqlTransaction ttransacao) : base("usuariopermissoes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idusuariopermissao { get; set; }
        public int idusuario { get; set; }
        /// <summary>1: the user may give discounts above the authorised amount.</summary>
        public int concededescontos { get; set; }
        /// <summary>1: the user may post the sale's accounting even when a payment type is not set to.</summary>
        public int contabilizavenda { get; set; }

        /// <summary>Loads the user's permissions; a user with no row has none (every flag 0).</summary>
        public void carregarPermissoes(int idusuario)
        {
            AllClean();
            addWhere("idusuario", idusuario);
            CarregarObj();
        }
    }
}
