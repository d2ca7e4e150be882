namespace Seguranca
{
    /// <summary>Statuses of a sale item's service (column IDSTATUSSERVICO of vendaitens).</summary>
    public enum tpsServicoEmissivo
    {
        SERVICO_CANCELADO = 4
    }
}
