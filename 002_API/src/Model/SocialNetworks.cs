using System.Data.SqlClient;
using System.Web;
using Seguranca;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        /// <summary>
        /// Plain URL strings; nothing here checks that they are well-formed.
        /// </summary>
        public class SocialNetworks
        {
            public string facebookUrl { get; set; }
            public string youtubeUrl { get; set; }
            public string instagramUrl { get; set; }
        }
    }
}
