using System;
using System.Web;

namespace API.Model
{
    public class IntegracaoCartoes
    {
        public int Id { get; set; }
        public string Autorizacao { get; set; }
        public string Bandeira { get; set; }
        public DateTime Emissao { get; set; }
        public string Moeda { get; set; }
        public string NumeroCartao { get; set; }
        public int PagamentoId { get; set; }
        public int Parcelas { get; set; }
        public string Titular { get; set; }
        public string Validade { get; set; }
        /// <summary>
        /// Valor is decimal while CartaoCredito.CARTAO_VALOR is double, so copying between them
        /// needs an explicit cast.
        /// </summary>
        public decimal Valor { get; set; }
        public int Venda { get; set; }

    }
}
