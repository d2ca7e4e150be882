using System;

namespace API.Model
{
    /// <summary>What Vendas/ImportarVendas imports: one sale (idVenda), or, with idVenda 0, those issued from dataInicial to dataFinal.</summary>
    public class importador
    {
        public int idVenda { get; set; }
        public DateTime dataInicial { get; set; }
        public DateTime dataFinal { get; set; }
    }
}
