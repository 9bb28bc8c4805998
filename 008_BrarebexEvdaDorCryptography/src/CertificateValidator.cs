using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.X509Certificates;
using Brarebex.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Provides methods to check the validity of a certificate.
    /// </summary>
    public class CertificateValidator : ICertificateValidator
    {
        /// <summary>
        /// One engine per validator instance, shared by every chain build.
        /// </summary>
        public X509ChainEngine ChainEngine { get; } = new X509ChainEngine();

        /// <summary>
        /// Status flags listed here are masked out of every result from TryValidateCertificate,
        /// whatever flagsToCheck asks for.
        /// </summary>
        internal X509ChainStatusFlags ErrorsToIgnore { get; set; }

        /// <summary>
        /// Creates a new instance of the <see cref="CertificateValidator"/> class.
        /// </summary>
        public CertificateValidator()
        {
            // Cleanup runs every 15 minutes and removes entries older than 15 minutes. An entry
            // can therefore live up to about 30 minutes; for example, one created just after a
            // sweep survives the next sweep at age 15 minutes minus a moment and is only dropped
            // at the sweep after that.
            Dispatcher.RegisterRecurringCallback(TimeSpan.FromMinutes(15), CleanupCache, null);
        }

        public void ClearChainCache()
        {
            _ChainCache.Clear();
        }

        /// <summary>
        /// Keyed by thumbprint together with the store, revocation settings, download settings,
        /// timeout and extra certificates, so a cached chain is only returned for requests with the
        /// same settings. Lazy ensures that only the stored entry ever builds its
        /// chain, even when GetOrAdd races.
        /// </summary>
        private readonly ConcurrentDictionary<string, CacheEntry<Lazy<X509CertificateChain>>> _ChainCache = new ConcurrentDictionary<string, CacheEntry<Lazy<X509CertificateChain>>>();
        private readonly TimeSpan _MaxCacheEntryAge = TimeSpan.FromMinutes(15);

        private bool CleanupCache()
        {
            // The query is materialized first so that entries are not removed from the dictionary
            // while its enumeration is still producing them.
            foreach (var cacheEntry in _ChainCache.Where(cacheEntry => cacheEntry.Value.Age > _MaxCacheEntryAge).Execute())
            {
                _ChainCache.TryRemove(cacheEntry.Key);
            }

            return true;
        }

        /// <summary>
        /// Returns the chain errors that remain after masking. NoError means valid.
        /// NotValidForUsage is returned alone, without building a chain, when the key usage check
        /// fails.
        /// </summary>
        public X509ChainStatusFlags TryValidateCertificate(X509Certificate2 certificate, 
            CertificateStoreLocation storeLocation, 
            Trace trace = null, 
            X509KeyUsageFlags requiredKeyUsages = X509KeyUsageFlags.None, 
            X509ChainStatusFlags flagsToCheck = ~X509ChainStatusFlags.NoError, 
            X509RevocationMode revocationCheck = X509RevocationMode.Online, 
            X509RevocationFlag revocationFlags = X509RevocationFlag.EntireChain, 
            IEnumerable<X509Certificate2> additionalCertificates = null, 
            CertificateDownloadSettings certificateDownloadSettings = CertificateDownloadSettings.Restricted | CertificateDownloadSettings.SkipSignatureCheck,
            TimeSpan? revocationCheckTimeout = null)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            try
            {
                // A certificate without a key usage extension passes this check whatever
                // requiredKeyUsages is.
                var keyUsageExtension = certificate.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
                // Every required bit must be present. For example, requiring
                // DigitalSignature|KeyEncipherment from a certificate that only has
                // DigitalSignature gives DigitalSignature, which differs from what is required, so
                // the certificate is rejected.
                if (keyUsageExtension != null && (keyUsageExtension.KeyUsages & requiredKeyUsages) != requiredKeyUsages)
                {
                    return X509ChainStatusFlags.NotValidForUsage;
                }
            }
            catch (CryptographicException)
            {
                // Certificates with an unreadable key usage extension are only accepted when no key usage is required.
                if (requiredKeyUsages != X509KeyUsageFlags.None)
                {
                    return X509ChainStatusFlags.NotValidForUsage;
                }
            }

            // revocationFlags defaults to EntireChain here but to ExcludeRoot when
            // GetValidationChain is called directly. The cache key includes the revocation
            // settings, so each setting gets its own cached chain.
            var chain = GetValidationChain(certificate, storeLocation, revocationCheck, additionalCertificates, revocationFlags:revocationFlags, certificateDownloadSettings: certificateDownloadSettings, revocationCheckTimeout: revocationCheckTimeout);

            // Example: the chain reports Revoked|NotTimeValid, flagsToCheck is AllFlags and
            // NotTimeValid is ignored, so the result is Revoked.
            var errors = chain.Status & flagsToCheck & ~ErrorsToIgnore;

            // Chain details are written to the trace only when errors remain and a trace was
            // supplied.
            if (errors != 0 && trace != null)
            {
                chain.TraceChainErrors(certificate, trace);
            }

            return errors;
        }


        /// <summary>
        /// Builds the validation chain used to validate the certificate in <see cref="TryValidateCertificate"/>.
        /// </summary>
        /// <param name="certificate">A certificate to build a new chain for.</param>
        /// <param name="storeLocation">The certificate store location (Users or Local Machine) to use.</param>
        /// <param name="revocationCheck">The method used to check whether the certificate is revoked.</param>
        /// <param name="additionalCertificates">Additionally certificates which may be utilized for the chain.</param>
        /// <param name="useCache">Whether the cache should be used.</param>
        /// <param name="revocationFlags">Which revocation flags should be used.</param>
        /// <param name="certificateDownloadSettings">Settings for the certificate download.</param>
        /// <param name="revocationCheckTimeout">Timeout for revocation check operations</param>
        public X509CertificateChain GetValidationChain(X509Certificate2 certificate, CertificateStoreLocation storeLocation, X509RevocationMode revocationCheck, IEnumerable<X509Certificate2> additionalCertificates = null, bool useCache = true, X509RevocationFlag revocationFlags = X509RevocationFlag.ExcludeRoot, CertificateDownloadSettings certificateDownloadSettings = CertificateDownloadSettings.Restricted | CertificateDownloadSettings.SkipSignatureCheck, TimeSpan? revocationCheckTimeout = null)
        {
            // The extra certificates are materialized once, so the lazy builder never
            // re-enumerates the caller's sequence when it runs later.
            var additionalCertificatesMaterialized = additionalCertificates?.MaterializeIfRequired();

            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            // Time.Now() is read when the chain is built. A cached chain therefore reflects the
            // validation time of its first build, not the time of the current call.
            X509CertificateChain Builder()
            {
                // User location searches the address book store. Every other location uses the
                // personal store.
                return ChainEngine.Build(certificate, storeLocation == CertificateStoreLocation.User ? ChainStores.StoreNameAddressBook : ChainStores.StoreNameMy, revocationCheck, revocationFlags, additionalCertificatesMaterialized, Time.Now(), revocationCheckTimeout, certificateDownloadSettings);
            }

            if (!useCache)
            {
                return Builder();
            }

            // The factory only wraps a Lazy. The build itself happens on .Value, once for the
            // entry that is actually stored.
            var cacheKey = $"{certificate.Thumbprint}|{storeLocation}|{revocationCheck}|{revocationFlags}|{certificateDownloadSettings}|{revocationCheckTimeout}|{string.Join(",", additionalCertificatesMaterialized?.Select(c => c?.Thumbprint) ?? Enumerable.Empty<string>())}";
            return _ChainCache.GetOrAdd(cacheKey, s => new CacheEntry<Lazy<X509CertificateChain>>(new Lazy<X509CertificateChain>(Builder))).Item.Value;
        }

        /// <summary>
        /// Gets all Certificates which are part of the chain if it is built use GetValidationChain
        /// </summary>
        /// <param name="storeLocation">
        /// The store that will be used when checking the validity of the
        /// certificate's issuer chain.
        /// </param>
        /// <param name="additionalCertificates">
        /// Additional certificates that may be used to extend the issuers'
        /// chain when it is built.
        /// </param>
        /// <returns>
        /// The certificates that participate in the certificate's issuer
        /// chain.
        /// </returns>
        public IEnumerable<X509Certificate2> GetChainCertificates(X509Certificate2 certificate, CertificateStoreLocation storeLocation, IEnumerable<X509Certificate2> additionalCertificates = null, bool useCache = true, X509RevocationFlag revocationFlags = X509RevocationFlag.ExcludeRoot, CertificateDownloadSettings certificateDownloadSettings = CertificateDownloadSettings.Restricted | CertificateDownloadSettings.SkipSignatureCheck, TimeSpan? revocationCheckTimeout = null)
        {
            // Chain certificates are read from the engine directly, without consulting the chain
            // cache.
            return ChainEngine.GetChainCertificates(certificate, storeLocation == CertificateStoreLocation.User ? ChainStores.StoreNameAddressBook : ChainStores.StoreNameMy, additionalCertificates, certificateDownloadSettings);
        }

        /// <summary>
        /// Validates the certificate.
        /// </summary>
        /// <param name="certificate">The certificate to validate.</param>
        /// <param name="storeLocation">The certificate store location (Users or Local Machine) to use.</param>
        /// <param name="requiredKeyUsages">The key usages that are allowed for the validation.</param>
        /// <param name="statusFlagsToCheck">The status flags to check.</param>
        /// <param name="revocationCheck">The method used to check whether the certificate is revoked.</param>
        /// <param name="additionalCertificates">Additionally certificates which may be utilized for the chain.</param>
        public void ValidateCertificate(X509Certificate2 certificate, CertificateStoreLocation storeLocation, Trace trace = null, X509KeyUsageFlags requiredKeyUsages = X509KeyUsageFlags.None, X509ChainStatusFlags statusFlagsToCheck = ~X509ChainStatusFlags.NoError, X509RevocationMode revocationCheck = X509RevocationMode.Online, IEnumerable<X509Certificate2> additionalCertificates = null)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            var result = TryValidateCertificate(certificate, storeLocation, trace, requiredKeyUsages, statusFlagsToCheck, revocationCheck, additionalCertificates: additionalCertificates);
            // Only a result that is exactly NotValidForUsage gets the key usage message. Combined
            // flags fall through to the general error below.
            if (result == X509ChainStatusFlags.NotValidForUsage)
            {
                throw new InvalidCertificateException(new[] { X509ChainStatusFlags.NotValidForUsage }, $"The certificate with the thumbprint {certificate.Thumbprint} is not suitable for the required purposes {requiredKeyUsages}.");
            }

            if (result != X509ChainStatusFlags.NoError)
            {
                // Every remaining flag is reported together in one combined value.
                throw new InvalidCertificateException(new[] { result }, $"The certificate is not valid. Errors: {result}");
            }
        }
    }
}
