namespace API.Model
{
    /// <summary>The provider (issuer) of a municipal NFS-e.</summary>
    public class Prestador
    {
        public string cnpj { get; set; }
        public string inscricao_municipal { get; set; }
        public string codigo_municipio { get; set; }
    }
}
