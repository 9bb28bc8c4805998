namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// The configured database of a role.
    /// </summary>
    public interface IDatabaseConfiguration
    {
        string DatabaseName { get; }

        string ServerName { get; }
    }
}
