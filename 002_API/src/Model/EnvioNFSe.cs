using System;

namespace API.Model
{
    /// <summary>A municipal NFS-e as the provider takes it (POST nfse).</summary>
    public class EnvioNFSe
    {
        public DateTime data_emissao { get; set; }
        public Prestador prestador { get; set; }
        public Tomador tomador { get; set; }
        public Servico servico { get; set; }
    }
}
