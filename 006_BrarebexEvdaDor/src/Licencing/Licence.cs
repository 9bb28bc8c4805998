using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Licensing;

namespace Brarebex.EvdaDor.Licencing
{
    /// <summary>
    /// A licence document, read and checked. The document is a <c>licence</c> element whose
    /// attributes carry the licensee and the limits, with one <c>feature</c> element per licensed
    /// feature and a <c>signature</c> element: the ECDSA P-384/SHA-384 signature, in Base64, of the
    /// UTF-8 text of the document without the signature element. Until the signature has been
    /// verified with the vendor's public key nothing of the document is granted: the values stay
    /// empty and every feature is off.
    /// </summary>
    public sealed class Licence : IEquatable<Licence>
    {
        /// <summary>
        /// The release date of this version (build 21327: day 327 of 2021). The service contract
        /// of the licence must still have run on that day.
        /// </summary>
        public static DateTime RequiredServiceContractDate { get; } = new DateTime(2021, 11, 23);

        /// <summary>
        /// The vendor's public key, the one LicenseService checks the online signatures with.
        /// </summary>
        private const string PublicKey = @"RUNTMzAAAABUDmEAls3DtJiQdVs7NmZHLu9ZCjehjwXUG2UT8MbQWA4kaJwNoPDMIwbKlg7hf49MAsrTdYagavuAyjsULSH9kcIELktqfS7HYKcoODDa7i06wtsCsfVrSfNRF/lVsWc=";

        /// <summary>
        /// Reads and checks a licence document.
        /// </summary>
        /// <param name="content">The text of the document; null or empty for no licence.</param>
        public Licence([CanBeNull] string content)
        {
            Content = content ?? string.Empty;
            Status = Check(out XElement document);

            bool isSigned = Status == LicenseState.Valid || Status == LicenseState.ServiceContractExpired;
            if (document != null)
            {
                // Which check a licence needs is read before the signature: a licence that is not
                // offline capable is checked online by the LicenseService.
                IsOfflineCapable = (bool?)document.Attribute("offlineCapable");
            }

            if (isSigned)
            {
                IssuedTo = (string)document.Attribute("issuedTo");
                PrimaryDomain = (string)document.Attribute("primaryDomain");
                ContactNumber = (string)document.Attribute("contactNumber");
                ApiKey = (string)document.Attribute("apiKey");
                NumberOfLicencedServers = (int?)document.Attribute("gatewayRoles") ?? 0;
                LicensedDeMailDomains = (int?)document.Attribute("deMailDomains") ?? 0;
                CyrenServicesEnabledUntil = (DateTime?)document.Attribute("cyrenServicesEnabledUntil");
                ServiceContractExpiresOn = (DateTime?)document.Attribute("serviceContractExpiresOn");
            }

            bool isValid = Status == LicenseState.Valid;
            XElement Feature(string name) => isValid ? document.Elements("feature").FirstOrDefault(e => (string)e.Attribute("name") == name) : null;

            XElement antiSpam = Feature("AntiSpam");
            AntiSpam = new AntiSpamFeature(antiSpam != null, (int?)antiSpam?.Attribute("users") ?? 0, (DateTime?)antiSpam?.Attribute("validTo"));
            Cryptography = ReadFeature(Feature("Cryptography"));
            LargeFileTransfer = ReadFeature(Feature("LargeFileTransfer"));
            Disclaimer = ReadFeature(Feature("Disclaimer"));
        }

        /// <summary>
        /// Gets the text of the document; empty for no licence.
        /// </summary>
        [NotNull]
        public string Content { get; }

        public LicenseState Status { get; }

        /// <summary>
        /// Gets the reason of the <see cref="LicenseState.Error"/> state.
        /// </summary>
        public string LicenseError { get; private set; }

        /// <summary>
        /// Gets whether the licence may be used without an online check; null if the document could not be read.
        /// </summary>
        public bool? IsOfflineCapable { get; }

        public string IssuedTo { get; }

        public string PrimaryDomain { get; }

        public string ContactNumber { get; }

        public string ApiKey { get; }

        public int NumberOfLicencedServers { get; }

        public int LicensedDeMailDomains { get; }

        public DateTime? CyrenServicesEnabledUntil { get; }

        public DateTime? ServiceContractExpiresOn { get; }

        public AntiSpamFeature AntiSpam { get; }

        public Feature Cryptography { get; }

        public Feature LargeFileTransfer { get; }

        public Feature Disclaimer { get; }

        private LicenseState Check(out XElement document)
        {
            document = null;
            if (Content.Length == 0)
            {
                return LicenseState.NoLicense;
            }

            try
            {
                document = XElement.Parse(Content);
            }
            catch (XmlException ex)
            {
                LicenseError = ex.Message;
                return LicenseState.Error;
            }

            XElement signatureElement = document.Element("signature");
            if (signatureElement == null)
            {
                return LicenseState.Modified;
            }

            try
            {
                var signedDocument = new XElement(document);
                signedDocument.Element("signature").Remove();
                byte[] signedData = Encoding.UTF8.GetBytes(signedDocument.ToString(SaveOptions.DisableFormatting));

                if (!IsSignatureValid(signedData, Convert.FromBase64String(signatureElement.Value.Trim())))
                {
                    return LicenseState.Modified;
                }

                if ((DateTime?)document.Attribute("serviceContractExpiresOn") < RequiredServiceContractDate)
                {
                    return LicenseState.ServiceContractExpired;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is PlatformNotSupportedException || ex is NotImplementedException)
            {
                // Windows CNG is not everywhere (Mono has no ECDsaCng): a licence that cannot be
                // checked is not granted.
                LicenseError = ex.Message;
                return LicenseState.Error;
            }

            return LicenseState.Valid;
        }

        private static bool IsSignatureValid(byte[] data, byte[] signature)
        {
            using (var publicKey = CngKey.Import(Convert.FromBase64String(PublicKey), CngKeyBlobFormat.EccPublicBlob))
            using (var dsa = new ECDsaCng(publicKey))
            {
                dsa.HashAlgorithm = CngAlgorithm.Sha384;
                return dsa.VerifyData(data, signature);
            }
        }

        private static Feature ReadFeature([CanBeNull] XElement feature)
        {
            return new Feature(feature != null, (int?)feature?.Attribute("users") ?? 0, (DateTime?)feature?.Attribute("validTo"));
        }

        /// <summary>
        /// Two licences are equal when their documents are.
        /// </summary>
        public bool Equals(Licence other)
        {
            return other != null && Content == other.Content;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Licence);
        }

        public override int GetHashCode()
        {
            return Content.GetHashCode();
        }

        public static bool operator ==(Licence left, Licence right)
        {
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(Licence left, Licence right)
        {
            return !(left == right);
        }
    }
}
