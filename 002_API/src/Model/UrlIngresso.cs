namespace API.Model
{
    /// <summary>The ticket (PDF link) of a locator of a voucher's service.</summary>
    public class UrlIngresso
    {
        public string Localizador { get; set; }
        public string URLIngressos { get; set; }
    }
}
