using System.Collections.Generic;

namespace API.Model
{
    /// <summary>A gateway's error answer (PagSeguro's format): its list of messages.</summary>
    public class Erro
    {
        public List<ErrorMessage> error_messages { get; set; }
    }
}
