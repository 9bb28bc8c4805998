using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Licencing;
using Brarebex.EvdaDor.Licensing;
using Security.Tests.Diagnostics;
using Xunit;

namespace Security.Tests.Licencing
{
    public class LicenseServiceTests
    {
        private const string Diagnostics =
            "<brarebex.evdador.diagnostics logFile=\"{folder}/Licensing.log\"><logCategories>" +
            "<category name=\"brarebex.evdador.licensing\" isDebugLogEnabled=\"true\" /></logCategories></brarebex.evdador.diagnostics>";

        // Signed with no key anyone here holds: the Base64 of three zero bytes.
        private const string BadlySignedLicence =
            "<licence issuedTo=\"Example GmbH\" offlineCapable=\"{offline}\" cyrenServicesEnabledUntil=\"2099-01-01\" serviceContractExpiresOn=\"2099-01-01\">" +
            "<feature name=\"AntiSpam\" users=\"100\" /><feature name=\"LargeFileTransfer\" users=\"100\" />" +
            "<signature>AAAA</signature></licence>";

        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        public static TheoryData<string, string, LicenseServiceStatus, string> Cases() => new TheoryData<string, string, LicenseServiceStatus, string>
        {
            { null, "", LicenseServiceStatus.NotAvailable, "No license has been found." },
            // The licence's own signature is checked with ECDsaCng: Mono throws NotImplementedException, Windows finds it wrong.
            { BadlySignedLicence.Replace("{offline}", "true"), "", LicenseServiceStatus.Available,
              IsMono ? "The license could not be validated. Please contact the Fabrikam support for assistance. Error: The method or operation is not implemented." : "The license has probably been modified" },
            // A licence that needs the online check: LicenseService checks the stored signature with ECDsaCng. On Mono
            // that throws, and Initialize traces the failure; on Windows the wrong signature requires activation.
            { BadlySignedLicence.Replace("{offline}", "false"),
              "<brarebex.evdador.licensing><license signatureDate=\"" + DateTime.UtcNow.Ticks + "\" signature=\"AAAA\" /></brarebex.evdador.licensing>",
              IsMono ? LicenseServiceStatus.NotAvailable : LicenseServiceStatus.ActivationRequired,
              IsMono ? "Error during initialization of the License Service." : "An online verification is required." }
        };

        // As 017's MvcApplication starts it: the licence file in App_Data, the service resolved with the diagnostics service.
        [Theory]
        [MemberData(nameof(Cases))]
        public async Task WithoutAValidlySignedLicenceTheFeaturesAreOff(string licence, string licensingSection, LicenseServiceStatus status, string traced)
        {
            using (var environment = new DiagnosticsTestEnvironment(Diagnostics + licensingSection))
            {
                var diagnostics = new DiagnosticsService(environment.ConfigurationManager);
                diagnostics.Initialize(new EventLog { Source = "enQsig Web Portal" }, "Licensing.log");
                var service = new LicenseService(diagnostics, environment.ConfigurationManager);
                string licenceFile = Path.Combine(environment.Folder, "license.xml");
                if (licence != null)
                {
                    File.WriteAllText(licenceFile, licence);
                }

                service.Initialize(licenceFile);

                Assert.Equal(status, service.LicenseServiceStatus);
                Assert.NotEqual(LicenseState.Valid, service.LicenseStatus);
                Assert.False(service.AntiSpamFeature.IsLicensed);
                Assert.Equal(FeatureStatus.NotLicensed, service.LargeFileTransfer.Status);
                Assert.False(service.CryptographyFeature.IsLicensed || service.DisclaimerFeature.IsLicensed);
                Assert.Null(service.CyrenServicesExpireOn);
                Assert.Null(service.IssuedTo);
                Assert.Contains(traced, File.ReadAllText(Path.Combine(environment.Folder, "Licensing.log")));

                // Importing a licence without a valid signature is refused and leaves the file as it was.
                await Assert.ThrowsAsync<InvalidOperationException>(() => service.ImportLicenseAsync(BadlySignedLicence.Replace("{offline}", "true")));
                Assert.Equal(licence ?? string.Empty, service.GetLicenseDocument());
            }
        }
    }
}
