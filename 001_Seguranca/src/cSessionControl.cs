namespace Seguranca
{
    /// <summary>
    /// Base of the API's import classes (ImportacaoReceptivo). Its users reach the Seguranca
    /// helpers they call (funcoes, cSequenciaControle) as static classes of this namespace and
    /// keep their state in static members, so it holds no members of its own.
    /// </summary>
    public class cSessionControl
    {
    }
}
