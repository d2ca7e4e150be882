using System;

namespace API.Model
{
    /// <summary>
    /// The sale header that the affiliates import builds from one portal booking
    /// (ImportacaoReceptivo.ReservaAfiliados) before it is saved as a receptive sale.
    /// </summary>
    public class VendaAfiliados
    {
        public int idReserva { get; set; }
        public int idAfiliado { get; set; }
        public int idUsuario { get; set; }
        public int Status { get; set; }
        public string NomeTitular { get; set; }
        public string DocTitular { get; set; }
        public string TipoDocumento { get; set; }
        public string Telefone { get; set; }
        public string Email { get; set; }
        public string Hotel { get; set; }
        public string Consideracoes { get; set; }
        public int OS { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string dsIncluiu { get; set; }
        public int idCliente { get; set; }
        public int idTipoTurismo { get; set; }
        public int idIdioma { get; set; }
        public int idPacote { get; set; }
    }
}
