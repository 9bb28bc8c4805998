/*
 * Checks that a configuration file in the old directory synchronization layout is carried over to
 * the new one. The XML below is written to a temporary file and opened through the .NET
 * configuration API. That configuration goes to the legacy manager's Open, and Migrate then fills
 * a fresh intranet services section and a fresh connection strings section. The test calls Open
 * before Migrate. The asserts run after the file is deleted, so they depend only on what the two
 * sections and the manager's static connection string hold in memory.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Brarebex.EvdaDor.IntranetServices;
using Brarebex.EvdaDor.IntranetServices.Legacy;
using Xunit;
using LegacyConfigurationManager = Brarebex.EvdaDor.IntranetServices.Legacy.ConfigurationManager;

namespace Security.Tests.IntranetServicesLegacy
{
    public class LegacyConfigurationMigrationTests
    {
        /// <summary>
        /// The section group is declared under configSections so the configuration API can map the
        /// custom element to its section type when the file is opened. The connection element's
        /// clear text password attribute is the value the migrated Password must equal.
        /// </summary>
        private const string OldConfiguration = @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""brarebex.evdador.directorysynchronization"">
      <section name=""synchronizationSchedules"" type=""Brarebex.EvdaDor.IntranetServices.Legacy.SynchronizationSchedulesSection, Brarebex.EvdaDor"" />
    </sectionGroup>
  </configSections>
  <connectionStrings>
    <add name=""Database"" connectionString=""Data Source=sql1;Initial Catalog=EvdaDor;Integrated Security=True"" />
    <add name=""EvdaDor"" connectionString=""Server=mgmt.example.org;Port=8081"" />
  </connectionStrings>
  <brarebex.evdador.directorysynchronization>
    <synchronizationSchedules>
      <activeDirectory id=""7f1c2a3e-0b4d-4e6f-8a9b-1c2d3e4f5a6b"" displayNameFilter=""(department=IT)"" importOnlyPrimaryMailAddresses=""true"" queryMode=""paged"">
        <connection server=""dc1.example.org"" username=""EXAMPLE\sync"" clearTextPassword=""secret"" protocol=""Ldap"" useIntegratedAuthentication=""false"" />
      </activeDirectory>
      <textFile id=""0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4d"" />
    </synchronizationSchedules>
  </brarebex.evdador.directorysynchronization>
</configuration>
";

        // The old directory synchronizer's file is opened, then migrated into a new intranet services section.
        [Fact]
        public void MigrateMovesTheOldSynchronizationsAndTheDatabaseConnectionString()
        {
            // A new Guid for each run keeps repeated or parallel runs from sharing one file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(path, OldConfiguration);
            var section = new IntranetServicesConfigurationSection();
            var connectionStrings = new ConnectionStringsSection();
            try
            {
                // OpenMappedExeConfiguration reads the file at the mapped path instead of the test
                // host's own configuration file.
                LegacyConfigurationManager.Open(System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None));
                LegacyConfigurationManager.Migrate(section, connectionStrings);
            }
            finally
            {
                // The delete sits in finally so that a failing Open or Migrate still leaves no
                // file behind in the temp folder.
                File.Delete(path);
            }

            // The list keeps the file's order: the activeDirectory element comes first and the
            // textFile element second.
            var synchronizations = section.AddressSynchronizations.ToList();
            Assert.Equal(2, synchronizations.Count);
            var directory = Assert.IsType<ActiveDirectorySynchronizationConfigurationElement>(synchronizations[0]);
            Assert.Equal(new Guid("7f1c2a3e-0b4d-4e6f-8a9b-1c2d3e4f5a6b"), directory.Id);
            Assert.Equal("(department=IT)", directory.DisplayNameFilter);
            Assert.True(directory.ImportOnlyPrimaryMailAddresses);
            Assert.Equal("dc1.example.org", directory.Connection.Server);
            Assert.Equal(@"EXAMPLE\sync", directory.Connection.UserName);
            Assert.Equal("secret", directory.Connection.Password);
            Assert.Equal(ActiveDirectoryConnectionProtocol.Ldap, directory.Connection.Protocol);
            Assert.False(directory.Connection.UseIntegratedAuthentication);
            var textFile = Assert.IsType<TextFileSynchronizationConfigurationElement>(synchronizations[1]);
            Assert.Equal(new Guid("0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c4d"), textFile.Id);

            // The Database entry ends up in the new connection strings section under
            // ConnectionStringNames.Database. The second entry is read back from the manager's
            // static property and parsed: "Server=mgmt.example.org;Port=8081" gives server
            // mgmt.example.org and port 8081.
            Assert.Equal("Data Source=sql1;Initial Catalog=EvdaDor;Integrated Security=True", connectionStrings.ConnectionStrings[ConnectionStringNames.Database].ConnectionString);
            var management = new EvdaDorConnectionStringBuilder(LegacyConfigurationManager.EvdaDorConnectionString);
            Assert.Equal("mgmt.example.org", management.Server);
            Assert.Equal(8081, management.Port);
        }
    }
}
