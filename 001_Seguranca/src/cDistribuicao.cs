namespace Seguranca
{
    /// <summary>A distribution of a schedule's costs into accounts: the observation each generated account carries.</summary>
    public class cDistribuicao
    {
        public string Observacao { get; set; }
    }
}
