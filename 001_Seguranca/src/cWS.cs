using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// The outside services (table ws), one row for each by its sigla (dssigla): base URLs
    /// (dsurl, dsurl2), the notification URL given to it, credentials (dsuser, dssenha, Token,
    /// ChavePublica, client_id, CodigoAcesso) and the integrator's sale settings.
    /// </summary>
    public class cWS : cGeradorSql
    {
        public cWS() : base("ws") { }
        public cWS(SqlTransaction ttransacao) : base("ws")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        [Atributo(IsPk = true)]
        public int idws { get; set; }
        public string dssigla { get; set; }
        public int flativo { get; set; }
        public string dsurl { get; set; }
        public string dsurl2 { get; set; }
        public string dsUrlNotificacao { get; set; }
        public string dsuser { get; set; }
        public string dssenha { get; set; }
        public string Token { get; set; }
        public string ChavePublica { get; set; }
        public string client_id { get; set; }
        public string CodigoAcesso { get; set; }
        public string codintegrador { get; set; }
        public string tourcode { get; set; }
        public int floperadora { get; set; }
        public int emailconsultor { get; set; }
        public int idCategoriaComissao { get; set; }
        public int idCategoriaComissaoExterno { get; set; }
        public decimal perRepasse { get; set; }
        public decimal vlRav { get; set; }
    }
}
