namespace API.Model
{
    /// <summary>
    /// A note of a batch: the unit that issues it (idempresanota; setting NFSe{idempresanota}
    /// chooses the municipal or the national NFS-e), where it comes from (origem PAGAMENTOS: an
    /// entry, idlancamento; otherwise a passenger, idvendapax), the provider, the client
    /// (tom_…), the service and its values, as the back office sends them (text).
    /// </summary>
    public class NFSe_API
    {
        public int idempresanota { get; set; }
        public string siglaunidadenota { get; set; }
        public string origem { get; set; }
        public string idlancamento { get; set; }
        public string idvendapax { get; set; }
        public string idvenda { get; set; }
        public string lotenfe { get; set; }
        public string data_emissao { get; set; }
        public string valordanota { get; set; }
        public string prestador_cnpj { get; set; }
        public string prestador_inscricao_municipal { get; set; }
        public string prestador_codigo_municipio { get; set; }
        public string tom_cnpj { get; set; }
        public string tom_razao_social { get; set; }
        public string tomador_email { get; set; }
        public string tom_logradouro { get; set; }
        public string tom_numero { get; set; }
        public string tom_complemento { get; set; }
        public string tom_bairro { get; set; }
        public string tom_codigo_municipio { get; set; }
        public string tom_cep { get; set; }
        public string tom_uf { get; set; }
        public string servico_aliquota { get; set; }
        public string valor_servicos { get; set; }
        public string discriminacao { get; set; }
        public string item_lista_servico { get; set; }
        public string codigo_tributario_municipio { get; set; }
        public string tributos_federais_nfsen { get; set; }
        public string tributos_estaduais_nfsen { get; set; }
        public string tributos_municipais_nfsen { get; set; }
    }
}
