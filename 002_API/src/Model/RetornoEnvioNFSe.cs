namespace API.Model
{
    /// <summary>The NFS-e provider's answer to a note sent: the note's reference, provider, status and RPS.</summary>
    public class RetornoEnvioNFSe
    {
        public string cnpj_prestador { get; set; }
        public string @ref { get; set; }
        public string status { get; set; }
        public string numero_rps { get; set; }
        public string serie_rps { get; set; }
    }
}
