namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// How a connection to the database server authenticates.
    /// </summary>
    public enum DatabaseAuthenticationType
    {
        /// <summary>
        /// With the Windows account of the process.
        /// </summary>
        IntegratedSecurity,

        /// <summary>
        /// With the Windows account the calling thread impersonates.
        /// </summary>
        ImpersonatedUserContext,

        /// <summary>
        /// With a SQL Server login; the credentials are those of an <see cref="Authentication"/>.
        /// </summary>
        SqlServer
    }
}
