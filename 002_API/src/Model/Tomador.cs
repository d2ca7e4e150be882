namespace API.Model
{
    /// <summary>The client of a municipal NFS-e (cpf or cnpj).</summary>
    public class Tomador
    {
        public string cpf { get; set; }
        public string cnpj { get; set; }
        public string razao_social { get; set; }
        public string email { get; set; }
        public Endereco endereco { get; set; }
    }
}
