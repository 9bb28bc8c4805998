namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// How a connection to the database server authenticates. The setup names the two kinds
    /// <see cref="IntegratedSecurity"/> and <see cref="SqlServer"/>, the portal
    /// <see cref="WindowsSecurity"/> and <see cref="EvdaDorSql"/>; both names of a kind are the
    /// same value.
    /// </summary>
    public enum DatabaseAuthenticationType
    {
        /// <summary>
        /// With the Windows account of the process.
        /// </summary>
        WindowsSecurity,

        /// <summary>
        /// With a SQL Server login; the credentials are those of the <see cref="DatabaseAuthentication"/>.
        /// </summary>
        EvdaDorSql,

        /// <summary>
        /// With the Windows account the calling thread impersonates.
        /// </summary>
        ImpersonatedUserContext,

        IntegratedSecurity = WindowsSecurity,

        SqlServer = EvdaDorSql
    }
}
