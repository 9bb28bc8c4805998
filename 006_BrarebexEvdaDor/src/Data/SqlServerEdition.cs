namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// The edition of a SQL server. Express and Core limit the size of a database.
    /// </summary>
    public enum SqlServerEdition
    {
        Unknown,

        Express,

        Core,

        Web,

        Standard,

        Enterprise,

        Developer
    }
}
