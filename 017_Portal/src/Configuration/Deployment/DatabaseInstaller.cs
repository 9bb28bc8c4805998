using System.Collections;
using System.Configuration.Install;
using System.Data.SqlClient;

using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Data.Installer;

namespace Brarebex.EvdaDor.Configuration.Deployment
{
    /// <summary>
    /// Creates the database named by a connection string, or upgrades it if it exists, with the
    /// scripts of a <see cref="DatabaseManager"/>. A connection string with a user id logs on
    /// as that SQL Server login; otherwise with Windows security.
    /// </summary>
    public class DatabaseInstaller : Installer
    {
        private readonly DatabaseManager _DatabaseManager;
        private readonly string _ConnectionString;
        private readonly string _ParameterName;

        /// <param name="databaseManager">The manager with the role's update scripts.</param>
        /// <param name="connectionString">The connection string of the database, as given in the parameter.</param>
        /// <param name="parameterName">The name of the parameter, for the error when it is missing.</param>
        public DatabaseInstaller(DatabaseManager databaseManager, string connectionString, string parameterName)
        {
            _DatabaseManager = databaseManager;
            _ConnectionString = connectionString;
            _ParameterName = parameterName;
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                throw new InstallException($"The parameter {_ParameterName} is missing.");
            }

            var builder = new SqlConnectionStringBuilder(_ConnectionString);
            _DatabaseManager.NewSettings = new DatabaseSettings
            {
                ServerName = builder.DataSource,
                DatabaseName = builder.InitialCatalog,
                UserName = builder.UserID,
                Password = builder.Password,
            };

            var authentication = new DatabaseAuthentication(builder.IntegratedSecurity ? DatabaseAuthenticationType.WindowsSecurity : DatabaseAuthenticationType.EvdaDorSql)
            {
                Username = builder.UserID,
                Password = builder.Password,
            };

            _DatabaseManager.CreateDatabase(authentication, false);
        }
    }
}
