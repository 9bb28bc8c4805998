/*
 * Round-trips each configuration section through a temporary .config file that declares only that
 * section. One delegate changes the values read from the file, the file is saved, and a second
 * delegate reopens it to check both the original and the changed values. Sections supplies one
 * case per section type through Case, and the theory runs the same write, change, save and check
 * sequence for each. Each check opens its own manager, so it sees only what reached the file.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Brarebex.Configuration;
using Brarebex.EvdaDor.AntiSpam;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.IntranetServices;
using Brarebex.EvdaDor.IntranetServices.Reporting;
using Brarebex.EvdaDor.Security.PublicKeyLookup;
using Brarebex.EvdaDor.WebPortal;
using Brarebex.Net;
using Xunit;

namespace Security.Tests.ConfigurationSections
{
    public class ConfigurationSectionTests
    {
        /// <summary>
        /// Each call reads the file afresh, so change and check never share loaded objects.
        /// </summary>
        private static MappedConfigurationManager Open(string path) => new MappedConfigurationManager
        {
            Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None)
        };

        /// <summary>
        /// Id of the Active Directory synchronization in the intranet services case; the check
        /// looks the synchronization up by it.
        /// </summary>
        private static readonly Guid Source = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

        // Each case: the section's name and type, its XML in the file, a change made to the values read, and a check of the file opened again.
        public static IEnumerable<object[]> Sections()
        {
            yield return Case<AntiSpamServiceConfiguration>("brarebex.evdador.antispamservice",
                "<mailNotifications><notifications><notification id=\"quarantine\" isEnabled=\"false\" /></notifications>" +
                "<globalAdministrativeAddress address=\"postmaster@example.org\" /></mailNotifications>",
                m =>
                {
                    MailNotificationConfigurationElement n = AntiSpamServiceConfiguration.Open(m).MailNotifications;
                    Assert.Equal("postmaster@example.org", n.GlobalAdministrativeAddress.Address.Address);
                    // Added with the domain Example.com. The check finds it under EXAMPLE.COM, so
                    // domain lookup is expected to ignore case.
                    n.DomainAdministrativeAddresses.Add(new DomainAdministrativeAddressConfigurationElement { Domain = "Example.com", Address = EmailAddress.Parse("admin@example.com") });
                },
                m =>
                {
                    MailNotificationConfigurationElement n = AntiSpamServiceConfiguration.Open(m).MailNotifications;
                    // isEnabled="false" from the original XML must still read as false after the
                    // full save.
                    Assert.False(n.Notifications.Single().IsEnabled);
                    Assert.True(n.DomainAdministrativeAddresses.TryGet("EXAMPLE.COM", out var domain));
                    Assert.Equal("admin@example.com", domain.Address.Address);
                });
            yield return Case<CryptographicKeyLookupServiceConfigurationSection>("brarebex.evdador.cryptography.cryptographickeylookup",
                "<publicLdapDirectoryConnections><connection id=\"d1\" server=\"ldap.example.org\" port=\"636\" /></publicLdapDirectoryConnections>",
                m =>
                {
                    var s = CryptographicKeyLookupServiceConfigurationSection.Open(m);
                    Assert.Equal(636, s.PublicLdapDirectoryConnections.Single().Port);
                    // The password set here is expected to read back as s3cret from the saved
                    // file.
                    s.PublicLdapDirectoryConnections.Add(new PublicLdapDirectoryConnectionConfigurationElement { Id = "d2", Server = "x500.example.net", Password = "s3cret" });
                    // OpenKeys is not in the original XML, yet it can be set here and is expected
                    // to persist.
                    s.OpenKeys.UseOpenKeysLookup = true;
                },
                m =>
                {
                    var s = CryptographicKeyLookupServiceConfigurationSection.Open(m);
                    Assert.True(s.PublicLdapDirectoryConnections.TryGet("d2", out var added));
                    Assert.Equal("s3cret", added.Password);
                    Assert.True(s.OpenKeys.UseOpenKeysLookup);
                });
            // A directory-level automatic De-Mail address generation is moved down to the groups when read.
            yield return Case<IntranetServicesConfigurationSection>("brarebex.evdador.intranetservices",
                "<addressSynchronizations><activeDirectory id=\"" + Source + "\"><connection server=\"dc.example.org\" />" +
                "<groups><group groupId=\"" + Guid.Empty + "\" /></groups>" +
                "<deMailAddressRewriting addressGeneration=\"Automatic\" deMailAddressPattern=\"{0}@example.de-mail.de\" /></activeDirectory></addressSynchronizations>",
                m => IntranetServicesConfigurationSection.Open(m).RoleConnections.Add(new WebRoleConnectionConfigurationElement { Key = "web1", Address = "portal.example.org" }),
                m =>
                {
                    IntranetServicesConfigurationSection s = IntranetServicesConfigurationSection.Open(m);
                    Assert.True(s.AddressSynchronizations.TryGet(Source, out var source));
                    var directory = Assert.IsType<ActiveDirectorySynchronizationConfigurationElement>(source);
                    Assert.Equal("dc.example.org", directory.Connection.Server);
                    // Worked case: the file sets addressGeneration="Automatic" on the directory.
                    // The directory still reads back None, while its single group, with id
                    // Guid.Empty, reads Automatic with the directory's pattern.
                    Assert.Equal(DeMailAddressGenerationOption.None, directory.DeMailAddressRewriting.AddressGeneration);
                    DeMailAddressRewritingConfigurationElement group = directory.Groups.Single().DeMailAddressRewriting;
                    Assert.Equal(DeMailAddressGenerationOption.Automatic, group.AddressGeneration);
                    Assert.Equal("{0}@example.de-mail.de", group.DeMailAddressPattern);
                    // The role connection added by change comes back as a
                    // WebRoleConnectionConfigurationElement with its address intact.
                    Assert.Equal("portal.example.org", Assert.IsType<WebRoleConnectionConfigurationElement>(s.RoleConnections.Single()).Address);
                });
            yield return Case<ReplicationServiceConfigurationSection>("brarebex.evdador.configurationreplication",
                "<textMessageProviders><anySms name=\"sms\" hostname=\"sms.example.org\" relativePathTemplate=\"/send\" gateway=\"2\" /></textMessageProviders>",
                m =>
                {
                    var s = ReplicationServiceConfigurationSection.Open(m);
                    // The anySms element maps to
                    // AnySmsHttpTextMessageProviderConfigurationElement, and gateway="2" reads as
                    // the number 2.
                    Assert.Equal(2, Assert.IsType<AnySmsHttpTextMessageProviderConfigurationElement>(s.TextMessageProviders.Single()).Gateway);
                    s.HasGatewayRoleDataBeenCollected = true;
                    // Renames the provider read from the file; the check finds it under the new
                    // name sms2 with the same concrete type.
                    s.TextMessageProviders.Single().Name = "sms2";
                },
                m =>
                {
                    var s = ReplicationServiceConfigurationSection.Open(m);
                    Assert.True(s.HasGatewayRoleDataBeenCollected);
                    Assert.Equal("sms2", Assert.IsType<AnySmsHttpTextMessageProviderConfigurationElement>(s.TextMessageProviders.Single()).Name);
                });
            // The section element is empty, yet UpgradeSettings is expected to be there to set,
            // and the flag to survive the save.
            yield return Case<ClientReplicationServiceConfigurationSection>("brarebex.evdador.clientreplicationservice", "",
                m => ClientReplicationServiceConfigurationSection.Open(m).UpgradeSettings.HasFullSynchronizationAfterUpgradeBeenExecuted = true,
                m => Assert.True(ClientReplicationServiceConfigurationSection.Open(m).UpgradeSettings.HasFullSynchronizationAfterUpgradeBeenExecuted));
            yield return Case<ReportingConfigurationSection>("brarebex.evdador.reporting",
                "<databaseCleanupSettings cleanupTime=\"22:30:00\" />",
                m =>
                {
                    DatabaseCleanupConfigurationElement c = ReportingConfigurationSection.Open(m).DatabaseCleanupSettings;
                    // cleanupTime "22:30:00" parses to 22 hours 30 minutes. The retention duration
                    // is absent from the file and reads as null.
                    Assert.Equal(new TimeSpan(22, 30, 0), c.CleanupTime);
                    Assert.Null(c.RewrittenUrlsRetentionDuration);
                    c.RewrittenUrlsRetentionDuration = TimeSpan.FromDays(7);
                },
                m => Assert.Equal(TimeSpan.FromDays(7), ReportingConfigurationSection.Open(m).DatabaseCleanupSettings.RewrittenUrlsRetentionDuration));
            yield return Case<DomainTrustMaintenanceSettingsSection>("brarebex.EvdaDor.DomainTrustMaintenance", "",
                m =>
                {
                    var s = DomainTrustMaintenanceSettingsSection.Open(m);
                    // RefreshInterval is absent from the empty section and reads as one day.
                    Assert.Equal(TimeSpan.FromDays(1), s.RefreshInterval);
                    s.PauseBetweenRuns = TimeSpan.FromMinutes(45);
                },
                m => Assert.Equal(TimeSpan.FromMinutes(45), DomainTrustMaintenanceSettingsSection.Open(m).PauseBetweenRuns));
            yield return Case<IntranetRoleWebPortalConfigurationSection>("brarebex.evdador.intranetservices.webportal",
                "<server externalUrl=\"https://portal.example.org/\" />" +
                "<largeFileStorage><localDirectory roleId=\"w1\" path=\"/srv/files\" /></largeFileStorage>",
                m =>
                {
                    var s = IntranetRoleWebPortalConfigurationSection.Open(m);
                    Assert.Equal(new Uri("https://portal.example.org/"), s.Server.ExternalUrl);
                    // Adds a network share entry next to the local directory already in the file.
                    // The check tells them apart by RoleId and by concrete type.
                    s.LargeFileStorage.Add(new NetworkShareFileStorageConfigurationElement { RoleId = "w2", UncPath = @"\\files\share", Password = "pa55" });
                },
                m =>
                {
                    LargeFileStorageConfigurationElementCollection storages = IntranetRoleWebPortalConfigurationSection.Open(m).LargeFileStorage;
                    Assert.Equal("/srv/files", Assert.IsType<LocalDirectoryFileStorageConfigurationElement>(storages.Single(x => x.RoleId == "w1")).Path);
                    Assert.Equal("pa55", Assert.IsType<NetworkShareFileStorageConfigurationElement>(storages.Single(x => x.RoleId == "w2")).Password);
                    // Opened once more to show that the server element survives alongside the
                    // changed storage list.
                    Assert.Equal(new Uri("https://portal.example.org/"), IntranetRoleWebPortalConfigurationSection.Open(m).Server.ExternalUrl);
                });
        }

        /// <summary>
        /// Passes the type as its full name. The theory appends the assembly name Brarebex.EvdaDor,
        /// so T must come from that assembly.
        /// </summary>
        private static object[] Case<T>(string name, string content, Action<IConfigurationManager> change, Action<IConfigurationManager> check) =>
            new object[] { name, typeof(T).FullName, content, change, check };

        [Theory]
        [MemberData(nameof(Sections))]
        public void SectionValuesAreReadChangedSavedAndReadBack(string name, string type, string content, Action<IConfigurationManager> change, Action<IConfigurationManager> check)
        {
            // A fresh file name for each case keeps cases from reading each other's files.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            // The declared section type is the type name plus ", Brarebex.EvdaDor", and the
            // section element wraps the content unchanged, so an empty content gives an empty
            // section element.
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
                $"    <section name=\"{name}\" type=\"{type}, Brarebex.EvdaDor\" />\n" +
                $"  </configSections>\n  <{name}>{content}</{name}>\n</configuration>\n");
            try
            {
                MappedConfigurationManager manager = Open(path);
                change(manager);
                // Full: Mono's Modified and Minimal modes drop the child elements that were not changed.
                manager.Configuration.Save(ConfigurationSaveMode.Full);
                // Reopened with a new manager, so the check reads what Save wrote, not the objects
                // that change modified.
                check(Open(path));
            }
            finally
            {
                // Deleted in finally so that a failing change or check does not leave the
                // temporary file behind.
                File.Delete(path);
            }
        }
    }
}
