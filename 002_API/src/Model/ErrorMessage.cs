namespace API.Model
{
    /// <summary>One message of a gateway's error answer.</summary>
    public class ErrorMessage
    {
        public string code { get; set; }
        public string error { get; set; }
        public string description { get; set; }
        public string parameter_name { get; set; }
    }
}
