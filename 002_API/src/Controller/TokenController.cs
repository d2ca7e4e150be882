using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using Seguranca;

namespace API.Controller
{
    public class TokenController : ApiController
    {
        /// <summary>
        /// POST /Token with grant_type=password, username and password: the user's bearer token,
        /// or 400 invalid_grant.
        /// </summary>
        [HttpPost]
        [Route("Token")]
        public HttpResponseMessage Token(FormDataCollection form)
        {
            int idusuario = 0;
            // Only a grant_type of exactly "password" (case-sensitive) tries a login. A missing
            // form or any other grant type keeps the id at 0.
            if (form != null && form.Get("grant_type") == "password")
                idusuario = new cUsuario().ValidaLogin(form.Get("username"), form.Get("password"));
            // An id of 0 means the login failed, so the response is always invalid_grant.
            if (idusuario == 0)
                return Request.CreateResponse(HttpStatusCode.BadRequest, new { error = "invalid_grant", error_description = "O nome de usuário ou a senha está incorreto." });
            return Request.CreateResponse(HttpStatusCode.OK, new { access_token = TokenHandler.GerarToken(idusuario), token_type = "bearer", expires_in = TokenHandler.ExpiraSegundos });
        }
    }
}
