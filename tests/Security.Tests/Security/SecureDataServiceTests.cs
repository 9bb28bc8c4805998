/*
 * Exercises the secure data service as the portal's Unity container builds it: setting a master
 * password, sealing and opening data with a salt through a session or through the service,
 * protecting strings and buffers, and reporting a password issue. Changing the password raises
 * ServiceEncryptionKeyChanged with arguments that can still open old data, and a throwing handler
 * makes the change fail and keeps the previous password. A last test checks that advanced
 * algorithms are offered only once the cryptographic section enables them.
 */
using System;
using System.Linq;
using System.Text;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.Cryptography;
using Brarebex.Security.Cryptography.Keys;
using Security.Tests.Diagnostics;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Security.Tests.Security
{
    public class SecureDataServiceTests
    {
        /// <summary>
        /// A fixed 32-byte ASCII salt, so data sealed in one step can be opened with the same salt
        /// in another.
        /// </summary>
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");

        /// <summary>
        /// Joins the service as the portal does (MvcApplication): Unity, no replication service registered.
        /// </summary>
        private static SecureDataService Resolve(IConfigurationManager configurationManager, IIssueService issues)
        {
            // Each call builds a new container with the diagnostics and secure data services as
            // singletons, so every Resolve returns a separate service bound to the configuration
            // manager passed in.
            var container = new UnityContainer();
            container.RegisterInstance(configurationManager);
            container.RegisterInstance(issues);
            container.RegisterType<IDiagnosticsService, DiagnosticsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISecureDataService, SecureDataService>(new ContainerControlledLifetimeManager());
            return (SecureDataService)container.Resolve<ISecureDataService>();
        }

        private static string Message(IssueEntry entry)
        {
            // Format hands a format string and its arguments to the callback. The result of the
            // last callback is returned, or null if Format never calls it.
            string text = null;
            entry.Issue.Format((format, args) => text = string.Format(format, args));
            return text;
        }

        [Fact]
        public void MasterSecretFromPasswordProtectsDataAndAWrongPasswordIsReported()
        {
            using (var portal = new DiagnosticsTestEnvironment(string.Empty))
            using (var other = new DiagnosticsTestEnvironment(string.Empty))
            {
                // Both installations share one issue service, so a report made while the second
                // one is in use appears in the same list.
                var issues = new IssueService(portal.ConfigurationManager);
                SecureDataService service = Resolve(portal.ConfigurationManager, issues);

                // First start: the section is created without a password.
                Assert.True(string.IsNullOrEmpty(service.GetEncryptionPassword()));

                service.ChangeEncryptionPassword("master secret");
                byte[] data = Encoding.UTF8.GetBytes("correlation token");
                byte[] sealedData;
                // The session is created for one salt and disposed after use, and sealing then
                // opening within it must give back the original bytes.
                using (var session = (SecureDataSession)service.CreateSecureDataSession(Salt))
                {
                    sealedData = session.EncryptAndSecure(data);
                    Assert.Equal(data, session.DecryptAndAuthenticate(sealedData));
                }

                // The key comes from password and salt alone: the service opens what a session sealed.
                Assert.Equal(data, service.DecryptAndAuthenticate(sealedData, Salt));
                // String protection takes no salt and still gives back the original string.
                Assert.Equal("partner password", service.UnprotectString(service.Protect("partner password")));

                // Another installation with another password cannot open it; the failure is reported.
                SecureDataService wrong = Resolve(other.ConfigurationManager, issues);
                wrong.ChangeEncryptionPassword("another secret");
                // Opening the data under another password throws InvalidOperationException instead
                // of returning bytes.
                Assert.Throws<InvalidOperationException>(() => wrong.DecryptAndAuthenticate(sealedData, Salt));
                // A new issue reported as pending returns true. With true, the issue carries Error
                // severity and the New message.
                Assert.True(issues.ReportIssue(new SecureDataServicePasswordIssue(true), IssueStatus.Pending));
                IssueEntry entry = issues.GetIssues().Single();
                Assert.Equal(Severity.Error, entry.Issue.Severity);
                Assert.Equal(Brarebex.EvdaDor.Properties.Resources.SecureDataServicePasswordIssue_New, Message(entry));

                // With the right password entered the data opens and the issue is resolved.
                wrong.ChangeEncryptionPassword("master secret");
                Assert.Equal(data, wrong.DecryptAndAuthenticate(sealedData, Salt));
                // The false variant reported as resolved updates the existing entry rather than
                // adding a second one, as Single shows.
                Assert.True(issues.ReportIssue(new SecureDataServicePasswordIssue(false), IssueStatus.Resolved));
                entry = issues.GetIssues().Single();
                Assert.Equal(IssueStatus.Resolved, entry.Status);
                Assert.Equal(Brarebex.EvdaDor.Properties.Resources.SecureDataServicePasswordIssue_Resolved, Message(entry));
            }
        }

        [Fact]
        public void ChangedPasswordHandsOldDataToHandlersAndAFailingHandlerRestoresThePassword()
        {
            using (var environment = new DiagnosticsTestEnvironment(string.Empty))
            {
                SecureDataService service = Resolve(environment.ConfigurationManager, new IssueService(environment.ConfigurationManager));

                // Made before any password is set: the empty password opens it as a fallback.
                byte[] beforePassword = service.Protect(new byte[] { 1, 2, 3 });
                service.ChangeEncryptionPassword("old");
                Assert.Equal(new byte[] { 1, 2, 3 }, service.UnprotectBuffer(beforePassword));

                byte[] buffer = service.Protect(new byte[] { 4, 5, 6 });
                byte[] sealedData = service.EncryptAndSecure(new byte[] { 7, 8, 9 }, Salt);
                byte[] transcoded = null;
                byte[] opened = null;
                // The handler runs during the change and works through the event arguments, which
                // still hold the old key. TranscodeBuffer re-protects a buffer so that it opens
                // under the new password, and DecryptAndAuthenticate opens data sealed under the
                // old one.
                EventHandler<ServiceEncryptionKeyChangedEventArgs> handler = (sender, e) =>
                {
                    transcoded = e.TranscodeBuffer(buffer);
                    opened = e.DecryptAndAuthenticate(sealedData, Salt);
                };
                service.ServiceEncryptionKeyChanged += handler;
                service.ChangeEncryptionPassword("new");

                // UnprotectBuffer with an explicit password opens the transcoded buffer under new.
                Assert.Equal(new byte[] { 4, 5, 6 }, service.UnprotectBuffer(transcoded, "new"));
                Assert.Equal(new byte[] { 7, 8, 9 }, opened);
                // The service itself now uses the new key, so data sealed under old no longer
                // opens outside the handler.
                Assert.Throws<InvalidOperationException>(() => service.DecryptAndAuthenticate(sealedData, Salt));

                // The first handler is removed so that only the throwing handler runs on the next
                // change.
                service.ServiceEncryptionKeyChanged -= handler;
                service.ServiceEncryptionKeyChanged += (sender, e) => throw new InvalidOperationException("store unavailable");
                Assert.Throws<InvalidOperationException>(() => service.ChangeEncryptionPassword("newer"));
                // After the failed change the previous password is still in place.
                Assert.Equal("new", service.GetEncryptionPassword());
            }
        }

        [Fact]
        public void AdvancedAlgorithmsAreOfferedOnlyWhenEnabled()
        {
            using (var environment = new DiagnosticsTestEnvironment(string.Empty))
            {
                // The flag is set after this instance is created, and the next calls reflect it,
                // so the environment reads the section again on each call.
                var cryptographicEnvironment = new CryptographicEnvironment(environment.ConfigurationManager);
                Assert.DoesNotContain(EncryptionAlgorithm.Camellia, cryptographicEnvironment.GetSupportedEncryptionAlgorithms());
                Assert.DoesNotContain(MessageIntegrityCheckAlgorithm.Sha256, cryptographicEnvironment.GetSupportedMessageIntegrityCheckAlgorithms());

                environment.ConfigurationManager
                    .GetSection<CryptographicEnvironmentConfigurationSection>(CryptographicEnvironmentConfigurationSection.ConfigurationSectionName)
                    .AdvancedCryptographicFeatures.AreEnabled = true;
                // With advanced features on, ten encryption algorithms are offered and Sha512
                // comes last among the integrity checks.
                Assert.Equal(10, cryptographicEnvironment.GetSupportedEncryptionAlgorithms().Count());
                Assert.Equal(MessageIntegrityCheckAlgorithm.Sha512, cryptographicEnvironment.GetSupportedMessageIntegrityCheckAlgorithms().Last());
            }
        }
    }
}
