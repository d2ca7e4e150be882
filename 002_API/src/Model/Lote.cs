using System.Collections.Generic;

namespace API.Model
{
    /// <summary>A batch of NFS-e to send (NotaFiscal/EnviaNFSeAsync): its number, the user sending it and the notes.</summary>
    public class Lote
    {
        public string nLote { get; set; }
        public int idUsuario { get; set; }
        public List<NFSe_API> notas { get; set; }
    }
}
