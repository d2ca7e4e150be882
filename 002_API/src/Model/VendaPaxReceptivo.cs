namespace API.Model
{
    /// <summary>A passenger of a receptive sale with the registration data of paxReceptivo.</summary>
    public class VendaPaxReceptivo
    {
        public int idVenda { get; set; }
        public int idItem { get; set; }
        public int idSeqItem { get; set; }
        public int idSeqPax { get; set; }
        public string pax { get; set; }
        public string documento { get; set; }
        /// <summary>
        /// Birth date and the principal flag are strings, kept as given; nothing here parses or
        /// checks them.
        /// </summary>
        public string nascimento { get; set; }
        public string telefone { get; set; }
        public string tipoPax { get; set; }
        public string principal { get; set; }
        public string necessidadeEspecial { get; set; }
        public string observacoes { get; set; }
        public string ingresso { get; set; }
    }
}
