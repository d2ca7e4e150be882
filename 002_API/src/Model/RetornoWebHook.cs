namespace API.Model
{
    /// <summary>The NFS-e provider's callback about a note: its reference, status and, when authorised, number and links.</summary>
    public class RetornoWebHook
    {
        public string @ref { get; set; }
        public string status { get; set; }
        public string numero { get; set; }
        public string url { get; set; }
        public string url_danfse { get; set; }
        public string caminho_xml_nota_fiscal { get; set; }
    }
}
