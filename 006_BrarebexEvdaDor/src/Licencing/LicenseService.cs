/*
 * Keeps the active license, loads it from the file named in Initialize and accepts replacements
 * through ImportLicenseAsync. Initialize and any import that changes something both end in
 * UpdateLicense, which parses the text, fills an empty configured key and sets
 * LicenseServiceStatus: NotAvailable for empty text, Available for offline-capable licenses, and
 * otherwise Available only when the stored signature verifies and is under 30 days old, else
 * ActivationRequired with an empty license. Each UpdateLicense run traces the license details and
 * raises NewLicense. Initialize must run before file access because it sets the path.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

using InfiniTec;
using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.IO;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Licensing;

namespace Brarebex.EvdaDor.Licencing
{
    [UsedImplicitly]
    public class LicenseService : ILicenseService
    {
        /// <summary>
        /// Path set by Initialize; until then GetLicenseDocument finds no file and returns an empty
        /// string.
        /// </summary>
        private string _licenseFile;

        protected LicenseConfigurationSection Configuration { get; }
        /// <summary>
        /// Starts as a license parsed from null and is replaced on every UpdateLicense call.
        /// </summary>
        protected Licence License { get; private set; } = new Licence(null);

        public LicenseServiceStatus LicenseServiceStatus { get; private set; }
        public int LicensedGatewayRoles => License.NumberOfLicencedServers;

        protected Trace Trace { get; } = new Trace("brarebex.evdador.licensing");

        /// <summary>
        /// Read from a static member of Licence, so it does not depend on the loaded license.
        /// </summary>
        public DateTime RequiredServiceContractDate => Licence.RequiredServiceContractDate;
        public string PrimaryDomain => License.PrimaryDomain;
        public AntiSpamFeature AntiSpamFeature => License.AntiSpam;
        public Feature CryptographyFeature => License.Cryptography;
        public Feature LargeFileTransfer => License.LargeFileTransfer;
        public Feature DisclaimerFeature => License.Disclaimer;
        public LicenseState LicenseStatus => License.Status;
        public string IssuedTo { get; private set; }
        public DateTime? CyrenServicesExpireOn { get; private set; }
        public DateTime? ServiceContractExpiresOn { get; private set; }
        public string ContactNumber => License.ContactNumber;

        public event EventHandler NewLicense;

        public LicenseService(IDiagnosticsService diagnosticsService, IConfigurationManager configurationManager)
        {
            Configuration = LicenseConfigurationSection.Open(configurationManager) ?? LicenseConfigurationSection.Create(configurationManager);
            diagnosticsService.RegisterTraceCategory("Licensing", Trace);
        }

        /// <summary>
        /// Writes one error trace, with id 1, explaining why the current status is not valid;
        /// states without a message, including Valid, trace nothing.
        /// </summary>
        protected virtual void TraceLicenseError()
        {
            string errorMessage;
            switch (LicenseStatus)
            {
                case LicenseState.LicenseDateTooOld:
                    errorMessage = "The license file installed for this product is too old. Please contact the sales team at info@fabrikam.example";
                    break;
                case LicenseState.NoLicense:
                    errorMessage = "No license has been found. To activate the full functionality, a valid license is required.";
                    break;
                case LicenseState.ServiceContractExpired:
                    errorMessage = $"The service contract for the active license expired on {License.ServiceContractExpiresOn}. The currently installed version of the software requires a service contract that was valid on {Licence.RequiredServiceContractDate}";
                    break;
                case LicenseState.Error:
                    errorMessage = $"The license could not be validated. Please contact the Fabrikam support for assistance. Error: {License.LicenseError}";
                    break;
                case LicenseState.Modified:
                    errorMessage = "The license has probably been modified.contact the Fabrikam support for assistance";
                    break;
                default:
                    return;
            }

            Trace.Error(1, errorMessage);
        }

        /// <summary>
        /// Passing no signature clears the stored one, so a license that gets applied and is not
        /// offline capable ends up as ActivationRequired.
        /// </summary>
        public Task ImportLicenseAsync(string licenseContent)
        {
            return ImportLicenseCoreAsync(licenseContent, signedOn: null, signature: null);
        }

        /// <summary>
        /// The signed message is a byte of value 1, then the license text as BinaryWriter writes it
        /// (length-prefixed UTF-8), then the signing time's ticks as a 64-bit integer, checked with
        /// ECDSA over SHA-384 against the embedded public key. Changing any of these fields or
        /// their order makes every existing signature fail.
        /// </summary>
        protected static bool IsSignatureValid(string license, DateTime signedOn, byte[] signature)
        {
            using (var publicKey = CngKey.Import(Convert.FromBase64String(@"RUNTMzAAAABUDmEAls3DtJiQdVs7NmZHLu9ZCjehjwXUG2UT8MbQWA4kaJwNoPDMIwbKlg7hf49MAsrTdYagavuAyjsULSH9kcIELktqfS7HYKcoODDa7i06wtsCsfVrSfNRF/lVsWc="), CngKeyBlobFormat.EccPublicBlob))
            using (var dsa = new ECDsaCng(publicKey))
            using (var stream = new MemoryStream())
            {
                dsa.HashAlgorithm = CngAlgorithm.Sha384;
                var binaryWriter = new BinaryWriter(stream);

                binaryWriter.Write((byte)1);
                binaryWriter.Write(license);
                binaryWriter.Write(signedOn.Ticks);

                stream.Seek(0, SeekOrigin.Begin);
                return dsa.VerifyData(stream, signature);
            }
        }

        public int DeMailDomains => License.LicensedDeMailDomains;

        /// <summary>
        /// Uses the license's own API key when present (flag false); otherwise derives one by
        /// gzip-compressing the UTF-8 license text and URL-token-encoding the bytes (flag true).
        /// </summary>
        public ApiKey ApiKey
        {
            get
            {
                if (License.ApiKey.IsNotNullOrWhiteSpace())
                {
                    return new ApiKey(License.ApiKey, false);
                }

                var contentStream = new MemoryStream();
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(License.Content)))
                using (var compressionStream = new GZipStream(contentStream, CompressionMode.Compress))
                {
                    stream.CopyToEx(compressionStream);
                }

                // ToArray comes after the using block because the gzip trailer is only written
                // when the GZipStream is disposed, and a MemoryStream still allows ToArray after
                // it is closed.
                return new ApiKey(HttpServerUtility.UrlTokenEncode(contentStream.ToArray()), true);
            }
        }

        /// <summary>
        /// Returns true when the license was applied, and false when both the parsed license and
        /// the file text match what is already loaded. Empty input throws ArgumentNullException and
        /// any status other than Valid throws InvalidOperationException.
        /// </summary>
        protected virtual Task<bool> ImportLicenseCoreAsync(string licenseContent, DateTime? signedOn, byte[] signature)
        {
            if (string.IsNullOrEmpty(licenseContent))
            {
                throw new ArgumentNullException(nameof(licenseContent));
            }

            var parsedLicense = new Licence(licenseContent);
            if (parsedLicense.Status != LicenseState.Valid)
            {
                throw new InvalidOperationException("The license is invalid.");
            }

            // The signature values are stored before the change check, so they are overwritten
            // even when the method returns false.
            Configuration.License.SignedOn = signedOn;
            Configuration.License.Signature = signature;

            string currentLicense = GetLicenseDocument();
            bool licenseChanged = licenseContent != currentLicense;
            // The file and the configured key are rewritten only when the text differs; a parsed
            // license that differs on its own is re-applied without touching the file.
            if (License != parsedLicense || licenseChanged)
            {
                if (licenseChanged)
                {
                    UpdateLicenseDocument(licenseContent);
                    Configuration.License.LicenseKey = parsedLicense.ApiKey;
                }

                UpdateLicense(licenseContent);
                
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        public virtual string GetLicenseDocument()
        {
            if (!File.Exists(_licenseFile))
            {
                return string.Empty;
            }

            return File.ReadAllText(_licenseFile);
        }

        /// <summary>
        /// The read-only flag is cleared first because WriteAllText throws on a read-only file.
        /// </summary>
        protected virtual void UpdateLicenseDocument(string licenseContent)
        {
            var fileInfo = new FileInfo(_licenseFile);
            if (fileInfo.Exists)
            {
                fileInfo.IsReadOnly = false;
            }

            File.WriteAllText(_licenseFile, licenseContent);
        }

        /// <summary>
        /// Errors while reading or applying the file are traced with id 46588 rather than thrown to
        /// the caller.
        /// </summary>
        public virtual void Initialize(string licenseFile)
        {
            try
            {
                _licenseFile = licenseFile;
                UpdateLicense(GetLicenseDocument());
            }
            catch (Exception exception)
            {
                Trace.ExceptionAsError(46588, exception, "Error during initialization of the License Service.");
            }
        }

        protected virtual void UpdateLicense([CanBeNull] string licenseDocument)
        {
            License = new Licence(licenseDocument);
            // The configured key is filled only when it is empty, so an existing key survives a
            // reload.
            if (string.IsNullOrEmpty(Configuration.License.LicenseKey))
            {
                Configuration.License.LicenseKey = License.ApiKey;
            }

            if (licenseDocument.IsNullOrEmpty())
            {
                Trace.Verbose("License is empty.");
                LicenseServiceStatus = LicenseServiceStatus.NotAvailable;
            }
            else if (License.IsOfflineCapable != false)
            {
                // Reached when IsOfflineCapable is not false, so a null value also counts as
                // offline capable.
                Trace.Verbose("License can be used offline.");
                LicenseServiceStatus = LicenseServiceStatus.Available;
            }
            else
            {
                Trace.Verbose("License requires an online check.");

                if (Configuration.License.SignedOn != null && Configuration.License.Signature != null)
                {
                    if (IsSignatureValid(licenseDocument, Configuration.License.SignedOn.Value, Configuration.License.Signature))
                    {
                        // The signature time is kept in UTC and converted to local time to compare
                        // with Time.Now(); a signature 29 days old passes and one 30 days old does
                        // not.
                        if (Time.Now() - Configuration.License.SignedOn.Value.ToLocalTime() < TimeSpan.FromDays(30))
                        {
                            Trace.Verbose("License protection was validated successfully.");
                            LicenseServiceStatus = LicenseServiceStatus.Available;

                            // This successful path repeats the common tail below (trace,
                            // issued-to, expiry dates, event) and returns early so the failure
                            // handling is skipped.
                            TraceLicenseInfo();
                            if (LicenseStatus != LicenseState.Valid)
                            {
                                TraceLicenseError();
                            }
                            IssuedTo = License.IssuedTo;
                            
                            CyrenServicesExpireOn = License.CyrenServicesEnabledUntil;
                            ServiceContractExpiresOn = License.ServiceContractExpiresOn;
                            
                            NewLicense.Raise(this);

                            return;
                        }
                    }
                }

                Trace.Verbose("License protection validation failed. An online verification is required.");
                // A failed or missing verification discards the parsed license, so LicenseStatus
                // and the traced details then describe an empty license.
                License = new Licence(null);
                LicenseServiceStatus = LicenseServiceStatus.ActivationRequired;
            }

            TraceLicenseInfo();
            if (LicenseStatus != LicenseState.Valid)
            {
                TraceLicenseError();
            }
            IssuedTo = License.IssuedTo;

            CyrenServicesExpireOn = License.CyrenServicesEnabledUntil;
            ServiceContractExpiresOn = License.ServiceContractExpiresOn;

            NewLicense.Raise(this);
        }

        /// <summary>
        /// Gathers the expiry dates and one line per feature (licensed flag, user count, end date,
        /// status) and emits them as a single verbose data trace.
        /// </summary>
        private void TraceLicenseInfo()
        {
            var licenseInfo = new[]
            {
                $"Service contract expiration date: {License.ServiceContractExpiresOn}",
                $"CYREN services active until: {License.CyrenServicesEnabledUntil}",
                $"AntiSpam feature. IsEnabled: {AntiSpamFeature.IsLicensed}; LicensedUsers: {AntiSpamFeature.LicenseCount}; Enabled until: {AntiSpamFeature.ValidTo}; Status: {AntiSpamFeature.Status}",
                $"Cryptography feature. IsEnabled: {CryptographyFeature.IsLicensed}; LicensedUsers: {CryptographyFeature.LicenseCount}; Enabled until: {CryptographyFeature.ValidTo}; Status: {CryptographyFeature.Status}",
                $"Disclaimer feature. IsEnabled: {DisclaimerFeature.IsLicensed}; LicensedUsers: {DisclaimerFeature.LicenseCount}; Enabled until: {DisclaimerFeature.ValidTo}; Status: {DisclaimerFeature.Status}",
                $"LargeFiles feature. IsEnabled: {LargeFileTransfer.IsLicensed}; LicensedUsers: {LargeFileTransfer.LicenseCount}; Enabled until: {LargeFileTransfer.ValidTo}; Status: {LargeFileTransfer.Status}"
            };

            Trace.Verbose("License details are in the following trace entry");
            Trace.Data(System.Diagnostics.TraceEventType.Verbose, 0, licenseInfo.ToArray());
        }
    }
}
