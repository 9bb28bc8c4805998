using System;
using System.Data.Entity;
using System.Data.SqlClient;

using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Provides methods to access the current Sql Server database.
    /// </summary>
    /// <seealso cref="IDatabaseService" />
    [UsedImplicitly]
    public sealed class DatabaseService : IDatabaseService
    {
        private readonly IConfigurationManager _ConfigurationManager;
        private readonly Trace _Trace = new Trace("Brarebex.EvdaDor.Portal.DatabaseService");

        /// <summary>
        /// Creates a new instance of the <see cref="DatabaseService" /> class.
        /// </summary>
        /// <param name="configurationManager"><see cref="IConfigurationManager" /> instance to read configuration with.</param>
        /// <param name="diagnosticsService">An instance of the <see cref="IDiagnosticsService"/> interface.</param>
        public DatabaseService([NotNull] IConfigurationManager configurationManager, IDiagnosticsService diagnosticsService)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            _ConfigurationManager = configurationManager;

            // This sets the Entity Framework configuration for the whole application domain, so it
            // has to happen before any context is created.
            DbConfiguration.SetConfiguration(new EvdaDorDbConfiguration());

            diagnosticsService.RegisterTraceCategory("Database service", _Trace);
        }
        
        /// <summary>
        /// Returns the connection string for the configured database.
        /// </summary>
        /// <param name="authentication">Authentication info for database access. When null the configured authentication will be used.</param>
        /// <returns>An SQL server connection string.</returns>
        private string GetConnectionString(DatabaseAuthentication authentication = null)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(_ConfigurationManager.GetConnectionString("Database"));

            builder.MultipleActiveResultSets = true;
            builder.AsynchronousProcessing = true;

            if (authentication != null)
            {
                switch (authentication.AuthenticationType)
                {
                    case DatabaseAuthenticationType.EvdaDorSql:
                    {
                        builder.IntegratedSecurity = false;
                        builder.Password = authentication.Password;
                        builder.UserID = authentication.Username;
                        break;
                    }

                    case DatabaseAuthenticationType.WindowsSecurity:
                    {
                        builder.IntegratedSecurity = true;
                        builder.Remove("Password");
                        builder.Remove("User ID");
                        break;
                    }
                }
            }

            return builder.ConnectionString;
        }

        /// <summary>
        /// Creates an object to work with ADO.NET and the database.
        /// </summary>
        /// <param name="authentication">optional. If null the configured authentication will be use for database access.</param>
        /// <returns>A SqlConnection to work with ADO.NET and the database.</returns>
        public SqlConnection CreateConnection(DatabaseAuthentication authentication = null)
        {
            var connection = new SqlConnection(GetConnectionString(authentication));
            // The connection is returned open; the caller owns it and must dispose it.
            connection.Open();

            return connection;
        }

        /// <summary>
        /// Creates an object to work with the database.
        /// </summary>
        /// <typeparam name="TContext">The type of context.</typeparam>
        /// <returns>The <see cref="DbContext" /> object for used for the database operations.</returns>
        public TContext CreateDbContext<TContext>()
            where TContext : DbContext
        {
            // Turning off the initializer stops Entity Framework from creating or checking the
            // schema when the context is first used.
            Database.SetInitializer<TContext>(null);

            // TContext must have a public constructor that takes a single connection string;
            // otherwise Activator throws at runtime.
            return (TContext)Activator.CreateInstance(typeof(TContext), GetConnectionString());
        }
    }
}
