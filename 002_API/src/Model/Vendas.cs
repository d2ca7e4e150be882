using System.Collections.Generic;
using Newtonsoft.Json;

namespace API.Model
{
    /// <summary>The items that Vendas/CadastrarVendasReceptivo registers on the receptive sale Venda.</summary>
    public class Vendas
    {
        public int Venda { get; set; }
        public List<VendaItens> Itens { get; set; }

        /// <summary>The request as JSON (the route reads it back from this text).</summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
