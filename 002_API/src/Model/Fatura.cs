using System.Collections.Generic;

namespace API.Model
{
    /// <summary>The invoice lookup of the partners' systems (Fatura/buscaFatura): the invoice's sales, passenger by passenger.</summary>
    public class Fatura
    {
        public class Retorno
        {
            public int StatusCode { get; set; }
            public List<Fechamento> Venda { get; set; }
        }

        /// <summary>A passenger of an item of the invoice's sales, with what the client owes for it.</summary>
        public class Fechamento
        {
            public int idVenda { get; set; }
            public string Pax { get; set; }
            public string Bilhete { get; set; }
            public string LocalizadorPortal { get; set; }
            public int idEmissor { get; set; }
            public string Emissor { get; set; }
            public string Descricao { get; set; }
            public string DataIn { get; set; }
            public string DataOut { get; set; }
            public decimal Tarifa { get; set; }
            public decimal Taxas { get; set; }
            public decimal TaxaDU { get; set; }
            public decimal Repassado { get; set; }
            public decimal PagoCartao { get; set; }
            public decimal ValorDevido { get; set; }
        }
    }
}
