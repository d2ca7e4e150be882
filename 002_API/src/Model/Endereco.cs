namespace API.Model
{
    /// <summary>The address of an NFS-e's client.</summary>
    public class Endereco
    {
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        /// <summary>
        /// Kept as text, like cep, so leading zeros stay.
        /// </summary>
        public string codigo_municipio { get; set; }
        public string cep { get; set; }
        public string uf { get; set; }
    }
}
