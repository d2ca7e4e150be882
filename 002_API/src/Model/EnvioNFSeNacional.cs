using System;

namespace API.Model
{
    /// <summary>A national NFS-e as the provider takes it (POST nfsen).</summary>
    public class EnvioNFSeNacional
    {
        /// <summary>
        /// Text, unlike data_emissao, so the caller decides its format.
        /// </summary>
        public string data_competencia { get; set; }
        public DateTime data_emissao { get; set; }
        /// <summary>
        /// An int here, while Endereco keeps codigo_municipio as a string, so copying an address's
        /// municipality needs a parse.
        /// </summary>
        public int codigo_municipio_emissora { get; set; }
        public string cnpj_prestador { get; set; }
        public string inscricao_municipal_prestador { get; set; }
        public int codigo_opcao_simples_nacional { get; set; }
        public int regime_especial_tributacao { get; set; }
        public string cpf_tomador { get; set; }
        public string cnpj_tomador { get; set; }
        public string razao_social_tomador { get; set; }
        public int codigo_municipio_tomador { get; set; }
        public string cep_tomador { get; set; }
        public string logradouro_tomador { get; set; }
        public string numero_tomador { get; set; }
        public string complemento_tomador { get; set; }
        public string bairro_tomador { get; set; }
        public string email_tomador { get; set; }
        public int codigo_municipio_prestacao { get; set; }
        public string codigo_tributacao_nacional_iss { get; set; }
        public string codigo_nbs { get; set; }
        public string descricao_servico { get; set; }
        /// <summary>
        /// A decimal, so the amount keeps exact cents.
        /// </summary>
        public decimal valor_servico { get; set; }
        public int tributacao_iss { get; set; }
        public int tipo_retencao_iss { get; set; }
        public decimal percentual_total_tributos_federais { get; set; }
        public decimal percentual_total_tributos_estaduais { get; set; }
        public decimal percentual_total_tributos_municipais { get; set; }
    }
}
