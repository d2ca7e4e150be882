using System.Collections.Generic;

namespace API.Model
{
    /// <summary>The error answer of PagSeguro's card fees lookup.</summary>
    public class erro_retorno
    {
        public List<ErrorMessage> error_messages { get; set; }
    }
}
