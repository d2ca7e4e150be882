using System;
using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// A passenger of a sale's item (vendapax) as the API returns it and the integrations build it.
    /// </summary>
    public class VendaPax
    {
        public DateTime dNascimento { get; set; }
        public string dsBilheteLocFinal { get; set; }
        public string dsBilheteLocInicial { get; set; }
        public string dsLocalizador { get; set; }
        public string dsNome { get; set; }
        public string dsSobrenome { get; set; }
        public string dsTipoPassagem { get; set; }
        public string dsTipoPax { get; set; }
        public int idCentroCustoPessoa { get; set; }
        public int idFatAgrupada { get; set; }
        public int IdFatAgrupadaComissao { get; set; }
        public int IDITEM { get; set; }
        public int idSeqItens { get; set; }
        public int idSeqPax { get; set; }
        public int idVenda { get; set; }
        public string nimportadorvenda { get; set; }
    }
}
