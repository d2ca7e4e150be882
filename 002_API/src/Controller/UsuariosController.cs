using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Security.Cryptography;
using Seguranca;

namespace API.Controller
{
    public class UsuariosController : ApiController
    {
        [Authorize]
        [HttpGet]
        public List<Dictionary<string, string>> DadosDoUsuario()
        {
            // The lookup key is the authenticated identity name, never a request parameter.
            return (new cUsuario()).ListaDadosDoUsuario(User.Identity.Name);
        }

    }
}
