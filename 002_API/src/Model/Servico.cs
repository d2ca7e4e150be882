namespace API.Model
{
    /// <summary>The service of a municipal NFS-e: values, ISS rate and amount, and its codes.</summary>
    public class Servico
    {
        public decimal aliquota { get; set; }
        public decimal valor_servicos { get; set; }
        public decimal base_calculo { get; set; }
        public decimal valor_iss { get; set; }
        public bool iss_retido { get; set; }
        public string discriminacao { get; set; }
        public string item_lista_servico { get; set; }
        public string codigo_tributario_municipio { get; set; }
        public string codigo_nbs { get; set; }
        public string codigo_cnae { get; set; }
    }
}
