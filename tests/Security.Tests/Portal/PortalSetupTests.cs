using System.Data.SqlClient;
using System.Linq;
using System.Web.Mvc;
using Microsoft.Deployment.WindowsInstaller;
using ActionResult = Microsoft.Deployment.WindowsInstaller.ActionResult;
using SolbeNex.Configuration.Install;
using Portal.Code;
using Portal.Controllers;
using Security.Tests.SqlServer;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// The portal's install through PortalInstaller and the administrator-only Cyren page.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class PortalSetupTests
    {
        private readonly SqlServerFixture _Fixture;

        public PortalSetupTests(SqlServerFixture server)
        {
            _Fixture = server;
        }

        [Fact]
        public void InstallCreatesThePortalDatabaseAndASecondInstallUpgradesIt()
        {
            var connection = new SqlConnectionStringBuilder(_Fixture.ConnectionString) { InitialCatalog = "PortalInstalled" };
            // As Windows Installer runs the deferred custom action, ";;" standing for a ';' in the value.
            var session = new Session { ["CustomActionData"] = "_Assembly=" + typeof(PortalInstaller).Assembly.Location + ";Database=" + connection.ConnectionString.Replace(";", ";;") };
            Assert.Equal(ActionResult.Success, ManagedInstallerCustomActions.Install(session));
            Assert.Equal(ActionResult.Success, ManagedInstallerCustomActions.Install(session));

            using (var sql = new SqlConnection(connection.ConnectionString))
            using (var command = new SqlCommand("SELECT COUNT(*) FROM DataReplication.Artefact", sql))
            {
                sql.Open();
                Assert.Equal(0, (int)command.ExecuteScalar());
            }
        }

        [Fact]
        public void CyrenConfigurationIsForAdministratorsOnly()
        {
            var authorize = typeof(AdminController).GetCustomAttributes(typeof(AuthorizeAttribute), true).Cast<AuthorizeAttribute>().Single();
            var roles = new EnqsigRoleProvider();

            Assert.Contains(authorize.Roles, roles.GetRolesForUser("admin"));
            Assert.DoesNotContain(authorize.Roles, roles.GetRolesForUser("anna@example.org"));
        }
    }
}
