namespace Seguranca
{
    /// <summary>
    /// Postal codes (CEP): the address that the OpenCEP service gives for a code.
    /// </summary>
    public class cCEP
    {
        /// <summary>
        /// An address as OpenCEP answers it (JSON keys cep, logradouro, complemento, bairro,
        /// localidade, uf, ibge); ibge is the city's IBGE code.
        /// </summary>
        public class OpenCEP
        {
            public string cep { get; set; }
            public string logradouro { get; set; }
            public string complemento { get; set; }
            public string bairro { get; set; }
            public string localidade { get; set; }
            public string uf { get; set; }
            public string ibge { get; set; }
        }
    }
}
