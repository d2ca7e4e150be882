namespace API.Model
{
    /// <summary>A user of an affiliates booking (the import keeps a list of them).</summary>
    public class Usuario
    {
    }
}
