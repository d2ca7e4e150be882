namespace API.Model
{
    /// <summary>
    /// Cnpj is implicitly 0, so it is the default; reordering changes serialized numbers.
    /// </summary>
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf,
    }
}
