namespace API.Model
{
    /// <summary>A passenger of a voucher's service.</summary>
    public class PaxItemDetalhe
    {
        public int idSeqPax { get; set; }
        public string NomePax { get; set; }
        public string Documento { get; set; }
        /// <summary>
        /// Kept as text; nothing here checks its format.
        /// </summary>
        public string Nascimento { get; set; }
        public string Telefone { get; set; }
        public string TipoPax { get; set; }
        public string EntradaEvento { get; set; }
        public string Nacionalidade { get; set; }
    }
}
