namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// The server, database and login a role uses to reach its database. A <see langword="null" />
    /// or empty <see cref="UserName"/> means Windows authentication.
    /// </summary>
    public interface IDatabaseSettings
    {
        string ServerName { get; set; }

        string DatabaseName { get; set; }

        string UserName { get; set; }

        string Password { get; set; }
    }
}
