using System;
using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// One booked product of an affiliates booking, with its passenger groups (Pax) and the
    /// back-office service or combo it maps to (InfoProduto).
    /// </summary>
    public class Produtos
    {
        public int idProduto { get; set; }
        public int? Produto { get; set; }
        public int Reserva { get; set; }
        public string DataAtividade { get; set; }
        public int Status { get; set; }
        public string CodigoVoucher { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string Descricao { get; set; }
        public int idHotel { get; set; }
        public List<Pax> Pax { get; set; }
        /// <summary>The integrators' locators of the product, each followed by ";".</summary>
        public string nReserva { get; set; }
        public List<InfoProduto> InfoProduto { get; set; }
    }
}
