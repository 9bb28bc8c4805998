/*
 * Runs the portal's managed install custom action twice against a new database on the shared SQL
 * Server fixture, then queries a replication table. The same session is reused for both calls, so
 * the second call runs over a database the first call already created.
 */
using System.Data.SqlClient;
using Microsoft.Deployment.WindowsInstaller;
using ActionResult = Microsoft.Deployment.WindowsInstaller.ActionResult;
using SolbeNex.Configuration.Install;
using Portal.Code;
using Security.Tests.SqlServer;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// The portal's install through PortalInstaller, as Windows Installer runs its custom actions.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class PortalSetupTests
    {
        private readonly SqlServerFixture _Fixture;

        public PortalSetupTests(SqlServerFixture server)
        {
            _Fixture = server;
            // Clears ambient transactions left by other tests in the same collection so the
            // installer's SQL work does not join a stale transaction.
            SqlServerFixture.ClearAmbientTransactions();
        }

        [Fact]
        public void InstallCreatesThePortalDatabaseAndASecondInstallUpgradesIt()
        {
            // Only the catalog changes, so the install targets its own database on the fixture's
            // server and leaves the fixture's database alone.
            var connection = new SqlConnectionStringBuilder(_Fixture.ConnectionString) { InitialCatalog = "PortalInstalled" };
            // As Windows Installer runs the deferred custom action, ";;" standing for a ';' in the value.
            var session = new Session { ["CustomActionData"] = "_Assembly=" + typeof(PortalInstaller).Assembly.Location + ";Database=" + connection.ConnectionString.Replace(";", ";;") };
            Assert.Equal(ActionResult.Success, ManagedInstallerCustomActions.Install(session));
            Assert.Equal(ActionResult.Success, ManagedInstallerCustomActions.Install(session));

            using (var sql = new SqlConnection(connection.ConnectionString))
            using (var command = new SqlCommand("SELECT COUNT(*) FROM DataReplication.Artefact", sql))
            {
                sql.Open();
                // A count of zero shows the table exists after two installs and that neither run
                // left any artefacts in it.
                Assert.Equal(0, (int)command.ExecuteScalar());
            }
        }
    }
}
