using System.Web.Http;

namespace API.Controller
{
    /// <summary>
    /// Attribute routes on this controller's actions all start with the Vendas segment.
    /// </summary>
    public partial class VendasController : ApiController
    {
    }
}
