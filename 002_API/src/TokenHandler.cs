using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.IdentityModel.Tokens;

namespace API
{
    /// <summary>
    /// Bearer tokens: issues the HS256 JWT of a user (its name claim holds the user's id) and,
    /// for each request, validates "Authorization: Bearer" and sets the principal that
    /// [Authorize] and User.Identity.Name read. A request without a valid token goes on
    /// anonymous. The key is the appSetting "JwtKey" (at least 32 bytes).
    /// </summary>
    public class TokenHandler : DelegatingHandler
    {
        public const int ExpiraSegundos = 86400;

        private static SymmetricSecurityKey Chave()
        {
            return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["JwtKey"]));
        }

        public static string GerarToken(int idusuario)
        {
            var token = new JwtSecurityToken(
                claims: new[] { new Claim("unique_name", idusuario.ToString()) },
                expires: DateTime.UtcNow.AddSeconds(ExpiraSegundos),
                signingCredentials: new SigningCredentials(Chave(), SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var auth = request.Headers.Authorization;
            if (auth != null && auth.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(auth.Parameter))
            {
                var handler = new JwtSecurityTokenHandler();
                handler.InboundClaimTypeMap.Clear();
                var parametros = new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    IssuerSigningKey = Chave(),
                    NameClaimType = "unique_name",
                    ClockSkew = TimeSpan.Zero
                };
                try
                {
                    SecurityToken validado;
                    ClaimsPrincipal principal = handler.ValidateToken(auth.Parameter, parametros, out validado);
                    Thread.CurrentPrincipal = principal;
                    if (HttpContext.Current != null)
                        HttpContext.Current.User = principal;
                    request.GetRequestContext().Principal = principal;
                }
                catch (Exception)
                {
                    // an invalid or expired token leaves the request anonymous
                }
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
