namespace API.Model
{
    /// <summary>The token that FunPay answers.</summary>
    public class Tokens
    {
        public string token { get; set; }
    }
}
