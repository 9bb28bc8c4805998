using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex;
using Brarebex.Configuration;
using Brarebex.Net;
using Brarebex.EvdaDor.AbstractSyntaxNotationOne.Extensions;
using Brarebex.EvdaDor.Common;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.Security.X509Certificates;
using Brarebex.EvdaDor.Security.Cryptography;
using Brarebex.EvdaDor.WebServices;
using Brarebex.Security.Cryptography.X509Certificates;

using Unity;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Provides a centralized access point to certificates. Certificates are cached and automatically refreshed when they are added or removed.
    /// </summary>
    [UsedImplicitly]
    public abstract class CertificateService : ICertificateService
    {
        private readonly Lazy<IOpenKeysService> _OpenKeysService;
        private readonly Lazy<ICertificateValidator> _CertificateValidator;
        private readonly ConcurrentDictionary<string, Lazy<X509Certificate2>> _CachedCertificatesWithPin = new ConcurrentDictionary<string, Lazy<X509Certificate2>>(StringComparer.OrdinalIgnoreCase);
        private readonly IDatabaseMonitor                                     _DatabaseMonitor;
        private readonly IUnityContainer                                      _UnityContainer;

        /// <summary>
        /// Initializes the certificate service.
        /// </summary>
        /// <param name="replicationService">The replication service.</param>
        /// <param name="databaseMonitor">The database monitor.</param>
        /// <param name="configurationManager">The configuration manager.</param>
        /// <param name="diagnosticsService">The diagnostics service.</param>
        /// <param name="unityContainer">The unity container.</param>
        /// <param name="openKeysService">The OpenKeys Service.</param>
        /// <param name="certificateValidator">Certificate Validator.</param>
        /// <exception cref="ArgumentNullException">
        /// Any param is null.
        /// </exception>
        protected CertificateService([NotNull] IReplicationService replicationService, [NotNull] IDatabaseMonitor databaseMonitor, [NotNull] IConfigurationManager configurationManager, [NotNull] IDiagnosticsService diagnosticsService, [NotNull] IUnityContainer unityContainer, [NotNull] Lazy<IOpenKeysService> openKeysService, [NotNull] Lazy<ICertificateValidator> certificateValidator)
        {
            if (replicationService == null) throw new ArgumentNullException(nameof(replicationService));
            if (configurationManager == null) throw new ArgumentNullException(nameof(configurationManager));
            if (diagnosticsService == null) throw new ArgumentNullException(nameof(diagnosticsService));

            _OpenKeysService = openKeysService ?? throw new ArgumentNullException(nameof(openKeysService));
            _CertificateValidator = certificateValidator ?? throw new ArgumentNullException(nameof(certificateValidator));
            _DatabaseMonitor = databaseMonitor ?? throw new ArgumentNullException(nameof(databaseMonitor));
            _UnityContainer = unityContainer ?? throw new ArgumentNullException(nameof(unityContainer));

            diagnosticsService.RegisterTraceCategory("Certificate Management", Trace);

            using (Trace.StartOperation("Initializing Windows certificate stores..."))
            {
                RegisterStore<WindowsCertificateStore>(CertificateStoreId.LocalMachinePersonal);
                RegisterStore<WindowsCertificateStore>(CertificateStoreId.LocalMachine);
                RegisterStore<WindowsCertificateStore>(CertificateStoreId.Intermediate);
                RegisterStore<WindowsCertificateStore>(CertificateStoreId.Root);
            }

            RegisterDatabaseStores();

            replicationService.SubscribeTo<SetCertificateReplicationArtifact>(ProcessCertificateUpdates)
                              .SubscribeTo<SetPgpKeyReplicationArtifact>(ProcessPgpKeyAdditions)
                              .SubscribeTo<UpdatePgpKeyReplicationArtifact>(ProcessPgpKeyUpdates)
                              .SubscribeTo<RemoveCertificateReplicationArtifact>(ProcessCertificateRemoval)
                              .SubscribeTo<ReplicateWindowsCertificateRequestReplicationArtifact>(ProcessCertificateRequests)
                              .ReplicationPartnerAdded += ReplicationServiceOnReplicationPartnerAdded;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        public bool IsInitialized => Stores.SelectMany(pair => pair.Value).All(s => s.IsInitialized);

        /// <summary>
        /// Gets a list of all certificate stores.
        /// </summary>
        // ReSharper disable once ReturnTypeCanBeEnumerable.Global
        // ReSharper disable once MemberCanBeProtected.Global
        protected Dictionary<CertificateStoreId, List<ICertificateStore>> Stores { get; } =
            new Dictionary<CertificateStoreId, List<ICertificateStore>>();

        /// <summary>
        /// Finds <see cref="X509Certificate2"/> objects and <see cref="IPgpKey"/> object based upon the passed filter.
        /// </summary>
        /// <param name="filter">The filter. (All parameters are <see langword="null"/>.)</param>
        /// <returns></returns>
        public IEnumerable<CertificateData> Find(CertificateFilter filter)
        {
            return DangerousFind(filter).MaterializeIfRequired();
        }

        /// <summary>
        /// Filtering happens lazily. Nothing is read from the stores until the caller enumerates
        /// the result, and each enumeration queries every matching store again.
        /// </summary>
        private IEnumerable<CertificateData> DangerousFind([NotNull]CertificateFilter filter)
        {
            // A store must match both the id filter and the location filter. Distinct removes
            // entries that appear in more than one store, and the sort comes before paging so that
            // Offset and Count select a stable window.
            IEnumerable<CertificateData> result = Stores.Where(stores => IsValidStoreForSearch(stores.Key, filter.StoreIds))
                                                        .SelectMany(stores => from store in stores.Value
                                                                              where IsValidStoreForSearch(store.CertificateStoreLocation, filter.StoreLocations)
                                                                              from certificate in store.GetCertificates(filter)
                                                                              select certificate)
                                                        .Distinct()
                                                        .OrderBy(data => data);
            // A null Offset or Count means no limit. For example, Offset 20 with Count 10 returns
            // the 21st to the 30th entry of the sorted result.
            if (filter.Offset != null)
            {
                result = result.Skip(filter.Offset.Value);
            }

            if (filter.Count != null)
            {
                result = result.Take(filter.Count.Value);
            }

            return result;
        }

        /// <summary>
        /// Finds an <see cref="X509Certificate2"/> based upon its thumbprint.
        /// </summary>
        /// <param name="certificateThumbprint">The certificate thumbprint.</param>
        /// <param name="storeId">The certificate store id.</param>
        /// <param name="certificatePin">The certificates pin. Default: <see langword="null"/>.</param>
        /// <param name="locations">The locations to search the certificate at. Default:<see cref="CertificateStoreLocations.All"/>.</param>
        /// <returns>A certificate matching the thumbprint. Otherwise <see langword="null"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="certificateThumbprint"/> is <see langword="null" />.</exception>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="storeId"/> is not a defined value.</exception>
        public X509Certificate2 FindX509CertificateByThumbprint([NotNull] string certificateThumbprint, CertificateStoreId storeId, [CanBeNull] string certificatePin = null, CertificateStoreLocations locations = CertificateStoreLocations.All)
        {
            if (certificateThumbprint.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(certificateThumbprint));
            }

            Enum<CertificateStoreId>.EnsureValueIsDefined(storeId);

            Trace.Verbose("Searching for a certificate with the thumbprint {0} in store {1}. Pin: {2}", certificateThumbprint, storeId, certificatePin != null ? new string('*', certificatePin.Length) : "(none)");

            X509CertificateFilter filter = new X509CertificateFilter(storeId.ToCertificateStoreIds(), locations)
            {
                Thumbprint                = certificateThumbprint,
                Flags                     = CertificateFlags.OnlyIfValid
            };

            IEnumerable<CertificateData> certificateData = DangerousFind(filter);

            return SetPinIfRequired(certificateData.OfType<X509CertificateData>()
                                                   .Select(cert => cert.Certificate)
                                                   .FirstOrDefault(),
                                    certificatePin);
        }

        /// <summary>
        /// Finds an <see cref="X509Certificate2"/> based upon its subject.
        /// </summary>
        /// <param name="subjectDistinguishedName">The certificate thumbprint.</param>
        /// <param name="storeId">The certificate store id.</param>
        /// <param name="certificatePin">The certificates pin. Default: <see langword="null"/>.</param>
        /// <returns>A certificate matching the subject. Otherwise <see langword="null"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="subjectDistinguishedName"/> is <see langword="null" />.</exception>
        public X509Certificate2 FindX509CertificateBySubjectDistinguishedName(string subjectDistinguishedName, CertificateStoreId storeId, string certificatePin = null)
        {
            IEnumerable<CertificateData> certificateData = DangerousFind(new X509CertificateFilter(storeId.ToCertificateStoreIds(), CertificateStoreLocations.All)
            {
                SubjectDistinguishedName = subjectDistinguishedName,
                Flags                    = CertificateFlags.OnlyIfValid
            });

            return SetPinIfRequired(certificateData.OfType<X509CertificateData>()
                                                   .Select(cert => cert.Certificate)
                                                   .FirstOrDefault(),
                                    certificatePin);
        }

        /// <summary>
        /// Finds an <see cref="X509Certificate2"/> based upon its issuer and serial number.
        /// </summary>
        /// <param name="issuerName">The name of the certificate issuer.</param>
        /// <param name="serialNumber">The serial number of the certificate.</param>
        /// <param name="storeId">The certificate store id.</param>
        /// <param name="certificatePin">The certificates pin. Default: <see langword="null"/>.</param>
        /// <returns>A certificate matching the issuer and serial number. Otherwise <see langword="null"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="issuerName"/> is <see langword="null" />.</exception>
        public X509Certificate2 FindX509CertificateByIssuerAndSerialNumber(X500DistinguishedName issuerName, string serialNumber, CertificateStoreId storeId, string certificatePin = null)
        {
            IEnumerable<CertificateData> certificateData = DangerousFind(new X509CertificateFilter(storeId.ToCertificateStoreIds(), CertificateStoreLocations.All)
            {
                IssuerName   = issuerName.ToAsn1X500DistinguishedName(),
                SerialNumber = serialNumber,
                Flags        = CertificateFlags.OnlyIfValid
            });

            return SetPinIfRequired(certificateData.OfType<X509CertificateData>()
                                                   .Select(cert => cert.Certificate)
                                                   .FirstOrDefault(),
                                    certificatePin);
        }

        /// <summary>
        /// Finds an <see cref="X509Certificate2"/> based upon its subject key identifier.
        /// </summary>
        /// <param name="subjectKeyIdentifier">The subject key identifier of the certificate in HEX as uppercase string without any spaces or "0x".</param>
        /// <param name="storeId">The certificate store id.</param>
        /// <param name="certificatePin">The certificates pin. Default: <see langword="null"/>.</param>
        /// <returns>A certificate matching the subject key identifier. Otherwise <see langword="null"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="subjectKeyIdentifier"/> is <see langword="null" />.</exception>
        public X509Certificate2 FindX509CertificateBySubjectKeyIdentifier(string subjectKeyIdentifier, CertificateStoreId storeId, string certificatePin = null)
        {
            IEnumerable<CertificateData> certificateData = DangerousFind(new X509CertificateFilter(storeId.ToCertificateStoreIds(), CertificateStoreLocations.All)
            {
                SubjectKeyIdentifier = subjectKeyIdentifier,
                Flags                = CertificateFlags.OnlyIfValid
            });

            return SetPinIfRequired(certificateData.OfType<X509CertificateData>()
                                                   .Select(cert => cert.Certificate)
                                                   .FirstOrDefault(),
                                    certificatePin);
        }

        /// <summary>
        /// Gets the default certificate that is suggested when setting a new encryption key or connection certificate in the wizard or settings.
        /// </summary>
        /// <returns>A suggested name for the certificate.</returns>
        /// <remarks>
        /// The default name is of the following format
        /// </remarks>
        /// <code>CN=*MachineName*, CN=Net at Work Mailgateway</code>
        public string GetDefaultCertificateName()
        {
            return "CN=" + Environment.MachineName + ", CN=Net at Work Mailgateway";
        }

        /// <summary>
        /// The PIN is set only once per thumbprint, ignoring case, for the lifetime of this
        /// service. Lazy makes sure that concurrent callers run SetPinForPrivateKey at most once. A
        /// later call with a different PIN or a different certificate instance with the same
        /// thumbprint gets the instance cached first.
        /// </summary>
        private X509Certificate2 SetPinIfRequired(X509Certificate2 certificate, string certificatePin)
        {
            // With no certificate, an empty PIN or an empty thumbprint, the certificate is
            // returned unchanged and nothing is cached.
            if (certificate == null || certificatePin.IsNullOrEmpty() || certificate.Thumbprint.IsNullOrEmpty())
            {
                return certificate;
            }

            return _CachedCertificatesWithPin.GetOrAdd(certificate.Thumbprint,
                                                       s => new Lazy<X509Certificate2>(() => {
                                                           X509Certificates.X509Certificate2Extension.SetPinForPrivateKey(certificate, certificatePin);
                                                           return certificate;
                                                       }
                                                       )).Value;
        }

        /// <summary>
        /// Grants a Security Principal access to the private key of a given certificate.
        /// </summary>
        /// <param name="thumbPrint">The thumbprint of the certificate.</param>
        /// <param name="principal">The security principal.</param>
        /// <param name="storeId">The store id to search in.</param>
        /// <exception cref="ArgumentNullException">Any paramater is <see langword="null" />.</exception>
        public void GrantPrivateKeyAccessToPrincipal(string thumbPrint, IdentityReference principal, CertificateStoreId storeId)
        {
            if (principal == null)
            {
                throw new ArgumentNullException(nameof(principal));
            }

            if (String.IsNullOrEmpty(thumbPrint))
            {
                throw new ArgumentNullException(nameof(thumbPrint));
            }

            Trace.Verbose("Granting private key access for certificate {0} in store {1} to {2}.", thumbPrint, storeId, principal.Value);

            // The filter asks for CurrentUser locations of the personal store whatever storeId
            // says. It only chooses which store in Stores[storeId] receives the grant.
            X509CertificateFilter filter = new X509CertificateFilter(CertificateStoreIds.LocalMachinePersonal, CertificateStoreLocations.CurrentUser)
            {
                Thumbprint = thumbPrint,
                IsPrivateKeyRequired = true,
                Flags = CertificateFlags.OnlyIfValid
            };

            // The first store that holds a matching certificate with a private key gets the grant.
            // If none does, the call does nothing and raises no error. Stores[storeId] throws
            // KeyNotFoundException when no store was registered for that id.
            Stores[storeId].Where(entry =>
                                      {
                                          CertificateData[] data = entry.GetCertificates(filter).ToArray();

                                          return data.Any();
                                      })
                           .FirstOrDefault()?.GrantPrivateKeyAccessToPrincipal(thumbPrint, principal);
        }

        /// <summary>
        /// Imports certificates to the proper destination certificate store based upon the certificate type.
        /// </summary>
        /// <param name="certificates">The certificates to import.</param>
        /// <param name="trust">Controls the import process.</param>
        /// <exception cref="InvalidOperationException">The certificate type is not supported.</exception>
        public void ImportCertificates(IEnumerable<X509Certificate2> certificates, KeyImportTrust trust)
        {
            // In quarantine mode, certificates already in any trusted store are dropped first. The
            // sequence is lazy, so this check runs again for each certificate as the import
            // proceeds.
            if (trust == KeyImportTrust.Quarantined)
            {
                certificates = certificates.Where(c => FindX509CertificateByThumbprint(c.Thumbprint, CertificateStoreId.AllTrusted) == null);
            }

            IReadOnlyCollection<X509Certificate2> result = certificates
#pragma warning disable CS0618
                .Where(certificate => CanImport(certificate, trust))
#pragma warning restore CS0618
                .Select(certificate => new { certificate, targetStore = GetTargetStoreId(certificate, trust) })
                .Select(a => new { Certificate = a.certificate, Location = CertificateStoreLocation.LocalMachine, StoreId = a.targetStore })
                .GroupBy(entry => new { entry.Location, entry.StoreId }, entry => entry.Certificate)
                .Select(groupedCertificates => new
                {
                    groupedCertificates,
                    store = GetTargetStore(groupedCertificates.Key.StoreId, groupedCertificates.Key.Location)
                })
                .SelectMany(a => a.store.Add(a.groupedCertificates, true), (a, cert) => cert)
                .MaterializeIfRequired();

            Trace.Verbose("Imported {0} certificates.", result.Count);

            // CertificatesAdded is raised only if at least one certificate was actually added.
            if (result.Any())
            {
                CertificatesAdded.Raise(this, new CertificateCollectionEventArgs(result));
            }
        }

        /// <summary>
        /// Event that is raised when certificates have been added to the gateway.
        /// </summary>
        public event EventHandler<CertificateCollectionEventArgs> CertificatesAdded;

        /// <summary>
        /// Event that is raised when PgpKeys have been added to the gateway.
        /// </summary>
        public event EventHandler<PgpKeyCollectionEventArgs> PgpKeysAdded;

        /// <summary>
        /// Event that is raised when PgpKeys have been changed on the gateway.
        /// </summary>
        public event EventHandler<PgpKeyCollectionEventArgs> PgpKeysChanged;

        /// <summary>
        /// Event that is raised when certificates or OpenPgp keys have been removed from the gateway.
        /// </summary>
        public event EventHandler<CertificateThumbprintCollectionEventArgs> CertificatesOrPgpKeysRemoved;

        /// <summary>
        /// Removes a set of certificates from the store.
        /// </summary>
        /// <param name="certificateThumbprints">The thumbprints of the certificates that should be removed.</param>
        /// <param name="storeLocations">The certificate store locations. All given certificates must be in the given store location.</param>
        public void RemoveCertificates(IEnumerable<string> certificateThumbprints, CertificateStoreLocations storeLocations)
        {
            // Each store whose location matches one of the requested locations is asked to remove
            // all given thumbprints. One removal event is raised for each store that actually
            // removed something, and it carries that store's id.
            foreach (CertificateThumbprintCollectionEventArgs e in (from storeIdList in Stores
                                                                    from store in storeIdList.Value
                                                                    join location in GetStoreLocations(storeLocations) on store.CertificateStoreLocation equals location
                                                                    select new { storeList = storeIdList, store }
                                                                  )
                .Select(a => new { 
                    store = a.store, 
                    thumbprints = a.store.Remove(certificateThumbprints, true).MaterializeIfRequired()
                })
                .Where(a => a.thumbprints.Any())
                .Select(a => new CertificateThumbprintCollectionEventArgs(a.thumbprints, a.store.StoreId))
                .MaterializeIfRequired())
            {
                CertificatesOrPgpKeysRemoved.Raise(this, e);
            }
        }

        /// <summary>
        /// Finds a certificate matching the subject identifier.
        /// </summary>
        /// <param name="subjectIdentifier">The subject identifier (that is used in a CMS)</param>
        /// <param name="certificateStoreId">Where to search the certificate in.</param>
        /// <returns>The found certificate.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="subjectIdentifier"/> is <see langword="null" />.</exception>
        /// <exception cref="NotSupportedException">The subject identifier type is not supported.</exception>
        public X509Certificate2 FindX509CertificateBySubjectIdentifier(SubjectIdentifier subjectIdentifier, CertificateStoreId certificateStoreId)
        {
            // A null subjectIdentifier raises NullReferenceException here, not the documented
            // ArgumentNullException.
            switch (subjectIdentifier.Type)
            {
                case SubjectIdentifierType.IssuerAndSerialNumber:
                    X509IssuerSerial issuerSerial = (X509IssuerSerial)subjectIdentifier.Value;
                    X500DistinguishedName issuerName = new X500DistinguishedName(issuerSerial.IssuerName);
                    string             serialNumber = issuerSerial.SerialNumber;
                    return FindX509CertificateByIssuerAndSerialNumber(issuerName, serialNumber, certificateStoreId);

                case SubjectIdentifierType.SubjectKeyIdentifier:
                    string subjectKeyIdentifier = (string) subjectIdentifier.Value;
                    return FindX509CertificateBySubjectKeyIdentifier(subjectKeyIdentifier, certificateStoreId);
                default:
                    throw new NotSupportedException($"The subject identifier type {subjectIdentifier.Type} is not supported.");
            }
        }

        /// <summary>
        /// Imports OpenPGP keys to the proper destination pgp key store.
        /// </summary>
        /// <param name="keys">The keys to import.</param>
        /// <param name="trust">Controls the import process.</param>
        /// <exception cref="ArgumentNullException"><paramref name="keys"/> is <see langword="null" />.</exception>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="trust"/> is not a valid value.</exception>
        /// <exception cref="PgpKeyInvalidException">A key has no footprint.</exception>
        public void ImportPgpKeys([NotNull] IEnumerable<SerializedPgpKey> keys, KeyImportTrust trust)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            if (!Enum<KeyImportTrust>.IsValid(trust))
            {
                throw new InvalidEnumArgumentException(nameof(trust), (int)trust, typeof(KeyImportTrust));
            }

            // Keys without any key summaries are dropped without an error. After that, a key
            // without a footprint makes the whole import fail before anything is stored.
            IEnumerable<PgpKey> pgpKeys = (from serializedKey in keys
                                  select new {serializedKey, key = new PgpKey(serializedKey.PublicKey, serializedKey.SecretKey)}
                ).Where(a => a.key.KeyInfo.PgpKeySummaries.Any())
                .Select(a => a.key)
                .MaterializeIfRequired();

            if (pgpKeys.Any(e => e.KeyInfo.Footprint.IsNullOrEmpty()))
            {
                throw new PgpKeyInvalidException("A PGP key without a footprint is not supported.");
            }

            if (trust == KeyImportTrust.Quarantined)
            {
                pgpKeys = pgpKeys.Where(k => FindPgpKeyByFootPrint(k.KeyInfo.Footprint, CertificateStoreId.AllTrusted) == null);
            }

            // Keys are grouped by whether they hold a private key. With Trusted, private keys go
            // to LocalMachinePersonal and public keys to LocalMachine; with Quarantined, both go
            // to Quarantined.
            IReadOnlyList<IPgpKey> result = (from key in pgpKeys
                                    where CanImport(key, trust)
                                    group key by key.KeyInfo.HasPrivateKey
                                    into groupedKeys
                                    select new { groupedKeys, certificateStoreId = GetStoreId(groupedKeys.Key, trust) }
                                    into a
                                    select new { a, store = GetTargetStore(a.certificateStoreId, CertificateStoreLocation.LocalMachine) }
                                    into a
                                    from key in a.store.Add(a.a.groupedKeys, true)
                                    select key
                                  )
                .Execute();

            Trace.Verbose("Imported {0} PGP keys.", result.Count);

            // Unlike the certificate import, PgpKeysAdded is raised even when no key was added.
            PgpKeysAdded.Raise(this, new PgpKeyCollectionEventArgs(result));
        }

        /// <summary>
        /// Tests the validity of a given certificate.
        /// </summary>
        /// <param name="thumbprint">The thumprint of the certificate.</param>
        /// <returns>The test results for each element of the certificate chain.</returns>
        public async Task<IEnumerable<CertificateTestResult>> TestX509CertificateAsync(string thumbprint)
        {
            X509Certificate2 certificateToTest = FindX509CertificateByThumbprint(thumbprint, CertificateStoreId.All, null, CertificateStoreLocations.All);
            if (certificateToTest == null)
            {
                throw new InvalidOperationException("The certificate with the thumbprint " + thumbprint + " was not found.");
            }

            X509CertificateChain chain = _CertificateValidator.Value.GetValidationChain(certificateToTest, CertificateStoreLocation.LocalMachine, X509RevocationMode.Online);

            List<CertificateTestResult> result = new List<CertificateTestResult>();

            // Each chain element's CRL and OCSP endpoints are read from the copy found in the
            // trusted stores. An element that is not there gets an empty RevocationCheckUrls
            // dictionary.
            foreach (X509CertificateChainElement element in chain.ChainElements)
            {
                var             foundCertificate = FindX509CertificateByThumbprint(element.Thumbprint, CertificateStoreId.AllTrusted, null, CertificateStoreLocations.All);
                IEnumerable<Uri> allUris = foundCertificate != null ? foundCertificate.GetCrlDistributionPointsAndOcspEndpoints() : Enumerable.Empty<Uri>();

                // Only HTTP and HTTPS endpoints are tried. LDAP and other schemes are left out of
                // the result.
                var downloadResults = allUris.Where(url => (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
                                             .Select(url => new { url, Task = PerformGetOnUrlAsync(url) })
                                             .ToList();

                // All requests for one chain element run concurrently, and the element waits for
                // all of them before the next element starts. Result is read only after WhenAll,
                // so it does not block.
                await downloadResults.WhenAll(e => e.Task);

                result.Add(new CertificateTestResult()
                {
                    Issuer = element.Issuer,
                    Subject = element.Subject,
                    NotAfter = element.NotAfter,
                    NotBefore = element.NotBefore,
                    Thumbprint = element.Thumbprint,
                    ValidationResult = element.ChainStatus,
                    RevocationCheckUrls = downloadResults.ToDictionary(e => e.url, r => r.Task.Result)
                });
            }

            return result;
        }

        /// <summary>
        /// Publishes the certificates with the given thumbprints.
        /// </summary>
        /// <param name="certificateThumbprints">The thumbprints of the certificates to publish.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public Task PublishCertificatesAsync(IEnumerable<string> certificateThumbprints, CancellationToken cancellationToken)
        {
            IEnumerable<X509Certificate2> certificates = Stores.SelectMany(x => x.Value)
                                                               .Where(x => x.CertificateStoreLocation == CertificateStoreLocation.LocalMachine)
                                                               .SelectMany(x => x.GetCertificatesByThumbprints(certificateThumbprints));

            return _OpenKeysService.Value.PublishCertificatesAsync(certificates, true, cancellationToken);
        }

        /// <summary>
        /// Each probe gets a 30 second timeout. Any failure, a timeout included, comes back as the
        /// exception message, so the method never throws; a response comes back as text such as
        /// "404 - Not Found".
        /// </summary>
        private static async Task<string> PerformGetOnUrlAsync(Uri url)
        {
            HttpClient httpClient = new HttpClient();

            try
            {
                HttpResponseMessage response;
                using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                {
                    response = await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Get, url), cancellationTokenSource.Token);
                }

                return $"{(int)response.StatusCode} - {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Finds a Pgp key based upon its fingerprint.
        /// </summary>
        /// <param name="thumbprint">The thumbprint.</param>
        /// <param name="storeId">Store id to search in</param>
        /// <returns>Returns the found pgp key. Returns <see langword="null"/> otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="thumbprint"/> is <see langword="null" />.</exception>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="storeId"/> is not a defined value.</exception>
        public IPgpKey FindPgpKeyByFootPrint(string thumbprint, CertificateStoreId storeId)
        {
            if (string.IsNullOrEmpty(thumbprint))
            {
                throw new ArgumentNullException(nameof(thumbprint));
            }

            Enum<CertificateStoreId>.EnsureValueIsDefined(storeId);

            Trace.Verbose("Searching for a PGP key with the footprint {0} in store {1}", thumbprint, storeId);

            IPgpKey pgpKey = DangerousFind(new PgpKeyFilter(storeId.ToCertificateStoreIds()) { Thumbprint = thumbprint })
                .OfType<PgpKeyData>()
                .Select(cert => cert.Key)
                .FirstOrDefault();

            if (pgpKey != null)
            {
                Trace.Verbose("Found a PGP key. Subject: {0}.", pgpKey.KeyInfo.Identity);
            }
            else
            {
                Trace.Verbose("No key with the thumbprint {0} was found.", thumbprint);
            }

            return pgpKey;
        }

        /// <summary>
        /// Finds a PGP key based upon its key id.
        /// </summary>
        /// <param name="keyId">The key id.</param>
        /// <param name="storeId">The store id.</param>
        /// <returns>The PGP key.</returns>
        public IPgpKey FindPgpKeyByKeyId(string keyId, CertificateStoreId storeId)
        {
            Trace.Verbose("Searching for a certificate with the key id {0} in store {1}", keyId, storeId);

            IEnumerable<CertificateData> certificateData = DangerousFind(new PgpKeyFilter(storeId.ToCertificateStoreIds())
            {
                KeyId = keyId
            });

            IPgpKey key = certificateData.OfType<PgpKeyData>()
                .Select(cert => cert.Key)
                .FirstOrDefault();

            if (key != null)
            {
                Trace.Verbose("Found a PGP key. Subject: {0}.", key.KeyInfo.Identity);
            }
            else
            {
                Trace.Verbose("No PGP key with the thumbprint {0} was found.", keyId);
            }

            return key;
        }

        /// <summary>
        /// Exports certificates to be shared with users.
        /// </summary>
        /// <param name="thumbprints">An array of certificate thumbprints.</param>
        /// <param name="mergeOption">Should keys be merged or should they be separate.</param>
        /// <param name="keyExportOption">Should private keys be included in the export.</param>
        /// <param name="password">Password to protect certificate with. Not used if <paramref name="keyExportOption"/> is set to <see cref="KeyExportOption.Public"/>.</param>
        /// <returns>The exported certificate entries.</returns>
        public IEnumerable<ExportedCertificateEntry> ExportCertificates(IEnumerable<string> thumbprints, KeyMergeOption mergeOption, KeyExportOption keyExportOption, string password)
        {
            // Only LocalMachine stores are searched, and the query is lazy, so it reads the stores
            // when result is enumerated.
            IEnumerable<X509Certificate2> result = (from storeGroup in Stores
                                          from store in storeGroup.Value
#pragma warning disable CS0618
                                          where store.CertificateStoreLocation == CertificateStoreLocation.LocalMachine
                                          from cert in store.GetCertificatesByThumbprints(thumbprints)
#pragma warning restore CS0618
                                          select cert
                                         );

            List<ExportedCertificateEntry> exportedCertificates = new List<ExportedCertificateEntry>();

            if (mergeOption == KeyMergeOption.Merge)
            {
                // Merge puts everything into one file: a PFX protected by the password when
                // private keys are requested, otherwise a P7B.
                X509Certificate2Collection exportedCertificate = new X509Certificate2Collection(result.ToArray());

                if (keyExportOption == KeyExportOption.Private)
                {
                    exportedCertificates.Add(new ExportedCertificateEntry()
                    {
                        Certificate = exportedCertificate.Export(X509ContentType.Pfx, password),
                        CertificateContainerType = CertificateContainerType.Pfx
                    });
                }
                else
                {
                    exportedCertificates.Add(new ExportedCertificateEntry()
                    {
                        Certificate = exportedCertificate.Export(X509ContentType.Pkcs7),
                        CertificateContainerType = CertificateContainerType.P7B
                    });
                }
            }
            else
            {
                // Separate export creates one entry per certificate with its addresses and
                // thumbprint. Public exports are plain certificate files, and the password is
                // ignored.
                foreach (X509Certificate2 certificate in result)
                {
                    IReadOnlyCollection<EmailAddress> addressWithDisplayName = certificate.GetAssociatedEmailAddresses();
                    
                    if (keyExportOption == KeyExportOption.Private)
                    {
                        exportedCertificates.Add(new ExportedCertificateEntry()
                        {
                            Certificate = certificate.Export(X509ContentType.Pfx, password),
                            CertificateContainerType = CertificateContainerType.Pfx,
                            Addresses                = addressWithDisplayName.ToArray(),
                            Thumbprint               = certificate.Thumbprint
                        });
                    }
                    else
                    {
                        exportedCertificates.Add(new ExportedCertificateEntry()
                        {
                            Certificate = certificate.Export(X509ContentType.Cert),
                            CertificateContainerType = CertificateContainerType.Cer,
                            Addresses = addressWithDisplayName.ToArray(),
                            Thumbprint = certificate.Thumbprint
                        });
                    }
                }
            }

            return exportedCertificates;
        }

        /// <summary>
        /// Exports PGP keys to be shared with users.
        /// </summary>
        /// <param name="footprints">An array of PGP footprints.</param>
        /// <param name="mergeOption">Should keys be merged or should they be separate.</param>
        /// <param name="keyExportOption">Should private keys be included in the export.</param>
        /// <param name="password">Password to protect secret key with. Not used if <paramref name="keyExportOption"/> is set to <see cref="KeyExportOption.Public"/>.</param>
        public IEnumerable<SerializedPgpKey> ExportPgpKeys(IEnumerable<string> footprints, KeyMergeOption mergeOption, KeyExportOption keyExportOption, string password)
        {
            // Footprints are matched ignoring case. Cast fails if the PGP store filter returns
            // anything other than PgpKeyData.
            var fps = footprints.ToHashSet(StringComparer.OrdinalIgnoreCase);
            var result = (from key in DangerousFind(new PgpKeyFilter(CertificateStoreIds.AllPgpStores)).Cast<PgpKeyData>()
                where fps.Contains(key.Key.KeyInfo.Footprint)
                select key.Key
                );

            if (mergeOption == KeyMergeOption.Merge)
            {
                // With Merge the result is always one export, even when no footprint matched.
                return new[] { PgpKey.Export(result, keyExportOption, password)};
            }

            return result.Select(k => PgpKey.Export(new[] { k }, keyExportOption, password)).MaterializeIfRequired();
        }

        /// <summary>
        /// Updates PGP key usage information (like the mail addresses).
        /// </summary>
        /// <param name="thumbprint">The key id.</param>
        /// <param name="associatedMailAddresses">The associated mail addresses.</param>
        public void UpdatePgpKey(string thumbprint, IEnumerable<EmailAddressWithDisplayName> associatedMailAddresses)
        {
            IEnumerable<ICertificateStore> stores = from storeGroup in Stores
                                                    from store in storeGroup.Value
#pragma warning disable CS0618
                                                    where store.CertificateStoreLocation == CertificateStoreLocation.LocalMachine
#pragma warning restore CS0618
                                                    select store;

            // The addresses are materialized once so that every store sees the same list even if
            // the source can only be enumerated once.
            associatedMailAddresses = associatedMailAddresses.Execute();

#pragma warning disable CS0618
            // Each LocalMachine store may update the key; stores that return null did not hold it.
            // PgpKeysChanged is raised even when no store held it.
            IReadOnlyCollection<IPgpKey> pgpKeys = stores.Select(store => store.UpdatePgpKey(thumbprint, associatedMailAddresses))
                                                         .NotNull()
                                                         .MaterializeIfRequired();
#pragma warning restore CS0618

            PgpKeysChanged.Raise(this, new PgpKeyCollectionEventArgs(pgpKeys));
        }

        /// <summary>
        /// Retrieves all PGP keys that are waiting to be approved.
        /// </summary>
        /// <param name="filter">The range the Pgp keys shall be limited to</param>
        /// <returns>Returns all PGP keys that are waiting to be approved.</returns>
        /// <exception cref="ArgumentNullException">Argument is <see langword="null" />.</exception>
        public IEnumerable<IPgpKey> GetQuarantinedPgpKeys([NotNull] RangeFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            // Quarantine paging happens in the store's own order, without the Distinct or sort
            // that Find applies, so it depends on that store returning a stable order.
            IEnumerable<PgpKeyData> result =
                GetTargetStore(CertificateStoreId.Quarantined, CertificateStoreLocation.LocalMachine).GetCertificates(new PgpKeyFilter(CertificateStoreIds.LocalMachinePersonal | CertificateStoreIds.LocalMachineMyStore | CertificateStoreIds.IntermediateCertificates | CertificateStoreIds.RootCertificates))
                                                                                                     .OfType<PgpKeyData>();

            if (filter.Offset != null)
            {
                result = result.Skip(filter.Offset.Value);
            }

            if (filter.Count != null)
            {
                result = result.Take(filter.Count.Value);
            }

            return result.Select(k => k.Key).MaterializeIfRequired();
        }

        /// <summary>
        /// Retrieves all X509 Certificates that are waiting to be approved.
        /// </summary>
        /// <param name="filter">The range the certificates shall be limited to</param>
        /// <returns>Returns all X509 Certificates that are waiting to be approved.</returns>
        /// <exception cref="ArgumentNullException">Argument is <see langword="null" />.</exception>
        public IEnumerable<X509CertificateData> GetQuarantinedCertificates([NotNull] RangeFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            IEnumerable<X509CertificateData> result =
            GetTargetStore(CertificateStoreId.Quarantined, CertificateStoreLocation.LocalMachine).GetCertificates(new X509CertificateFilter(CertificateStoreIds.LocalMachinePersonal | CertificateStoreIds.LocalMachineMyStore | CertificateStoreIds.IntermediateCertificates | CertificateStoreIds.RootCertificates, CertificateStoreLocations.LocalMachine))
                                                                                                 .OfType<X509CertificateData>();

            if (filter.Offset != null)
            {
                result = result.Skip(filter.Offset.Value);
            }

            if (filter.Count != null)
            {
                result = result.Take(filter.Count.Value);
            }

            return result.MaterializeIfRequired();
        }

        /// <summary>
        /// Gets a specific quarantined certificate.
        /// </summary>
        /// <param name="thumbprint">The thumbprint.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">Argument is <see langword="null" />.</exception>
        public X509Certificate2 GetQuarantinedCertificate(string thumbprint)
        {
            if (thumbprint.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(thumbprint));
            }

            return GetTargetStore(CertificateStoreId.Quarantined, CertificateStoreLocation.LocalMachine)
                .GetCertificatesByThumbprints(new[] { thumbprint })
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets a specific quarantined PGP key.
        /// </summary>
        /// <param name="footprint">The footprint.</param>
        /// <returns></returns>
        public IPgpKey GetQuarantinedPgpKey(string footprint)
        {
            if (footprint.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(footprint));
            }

            return GetTargetStore(CertificateStoreId.Quarantined, CertificateStoreLocation.LocalMachine)
                .GetPgpKeysByFootprints(new[] { footprint })
                .FirstOrDefault();
        }

        /// <summary>
        /// Create new PGP keys.
        /// </summary>
        /// <param name="creationInfos">Infos for creation.</param>
        public void CreatePgpKeys(IEnumerable<PgpKeyCreationInfo> creationInfos)
        {
            // Execute creates all keys before any import, so a failure in PgpKey.Create leaves
            // nothing imported.
            IReadOnlyList<PgpKey> pgpKeys = creationInfos.Select(PgpKey.Create).Execute();

            ImportPgpKeys(pgpKeys.Select(k => new SerializedPgpKey(k.SerializedPublicKey, k.SerializedPrivateKey, null)), KeyImportTrust.Trusted);
        }

        /// <summary>
        /// Rejects pending certificates. They will be deleted from the quarantined store.
        /// </summary>
        /// <param name="thumbprints">Thumbprints of the keys or certificates to reject.</param>
        /// <param name="keyType">The key types of the thumbprints.</param>
        public void RejectCryptographicKeys(IEnumerable<string> thumbprints, KeyType keyType)
        {
            // keyType is not read; the thumbprints are removed from the quarantine store whatever
            // kind of key they name.
            GetTargetStore(CertificateStoreId.Quarantined, CertificateStoreLocation.LocalMachine)
                .Remove(thumbprints, true);
        }

        /// <summary>
        /// Approves pending certificates and keys. They will be moved to the trusted stores.
        /// </summary>
        /// <param name="thumbprints">Thumbprints of the keys or certificates to approve.</param>
        /// <param name="keyType">The key types of the thumbprints.</param>
        public void ApproveCryptographicKeys(IEnumerable<string> thumbprints, KeyType keyType)
        {
            // Approval copies the entries into the trusted stores with Trusted import. It does not
            // remove them from quarantine.
            ICertificateStore sourceStore = GetTargetStore(CertificateStoreId.Quarantined,
                                                           CertificateStoreLocation.LocalMachine);
            // Key types other than X509Certificate and PgpKey are ignored without an error.
            switch (keyType)
            {
                case KeyType.X509Certificate:
                    IEnumerable<X509Certificate2> certs = sourceStore.GetCertificatesByThumbprints(thumbprints);

                    ImportCertificates(certs, KeyImportTrust.Trusted);
                    
                    break;
                case KeyType.PgpKey:
                    IEnumerable<IPgpKey> keys = sourceStore.GetPgpKeysByFootprints(thumbprints);

                    ImportPgpKeys(keys.Select(k => new SerializedPgpKey(k.SerializedPublicKey, k.SerializedPrivateKey, null)), KeyImportTrust.Trusted);
                    
                    break;
            }
        }

        /// <summary>
        /// This method is invoked when the database was not accessible when starting up the gateway service. The method
        /// can be used to initialize database store prerequisites.
        /// </summary>
        protected abstract void DatabaseStoreInitializationCompleted();

        /// <summary>
        /// Processes certificate requests.
        /// </summary>
        /// <param name="info">The serialized certificate replication artefact.</param>
        // ReSharper disable once UnusedMethodReturnValue.Local
        private IEnumerable<Guid> ProcessCertificateRequests(ReplicationData<ReplicateWindowsCertificateRequestReplicationArtifact> info)
        {
            foreach (ArtifactInfo<ReplicateWindowsCertificateRequestReplicationArtifact> certInfo in info.Artefacts)
            {
                CertificateStoreId store = certInfo.Artifact.IsPrivateKeyRequired ? CertificateStoreId.LocalMachinePersonal : CertificateStoreId.LocalMachine;

                // Only the first WindowsCertificateStore registered for the chosen id is read. The
                // constructor registers Windows stores before database stores, so that store
                // exists even when the database stores are missing.
                X509Certificate2 certificate = Stores[store].OfType<WindowsCertificateStore>()
                                                            .First()
                                                            .GetCertificatesByThumbprints(new[] { certInfo.Artifact.Thumbprint })
                                                            .FirstOrDefault();

                if (certificate != null)
                {
                    try
                    {
                        // The replicated copy names CurrentUser as its location, so receivers
                        // place it through GetStoreLocations into a CurrentUser store.
                        SetCertificateReplicationArtifact replicationArtefact = new SetCertificateReplicationArtifact(certificate, store, CertificateStoreLocation.CurrentUser,
                            // Important: Only export the private key if it is NOT non exportable or on a hardware
                            // device.
                            !certificate.IsOnHardwareDevice() && certificate.IsPrivateKeyExportable());
                        info.Replicate(replicationArtefact);
                    }
                    catch (Exception ex)
                    {
                        if (ServiceManagement.CurrentRole == EvdaDorRoles.Gateway)
                        {
                            info.Replicate(certInfo.Artifact);
                        }
                        else
                        {
                            Trace.ExceptionAsWarning(3743, ex, "An attempt to replicate the certificate {0} (Thumbprint {1}) to another Gateway Role failed unexpectedly. The certificate will not be available on the Gateway Role. Error: {2}",
                                                     certificate.Subject, certificate.Thumbprint, ex.Message);
                        }
                    }
                }
                else
                {
                    // When the certificate is not in the local Windows store, only the Gateway
                    // role passes the request on; other roles drop it without a trace message.
                    if (ServiceManagement.CurrentRole == EvdaDorRoles.Gateway)
                    {
                        info.Replicate(certInfo.Artifact);
                    }
                }
            }

            // Every artifact id is reported as processed, even when replication failed or the
            // certificate was missing, so none of them is retried.
            return info.Artefacts.Select(e => e.Id);
        }

        /// <summary>
        /// Performs checks if it is valid to import a given PGP key considering the given trust.
        /// </summary>
        /// <param name="key">The key to check.</param>
        /// <param name="trust">The importance of the key.</param>
        /// <returns>Returns a value indicating whether the key is valid to be imported.</returns>
        private bool CanImport(PgpKey key, KeyImportTrust trust)
        {
            // Trusted imports always pass. Otherwise a key is accepted only if no trusted store
            // already has its footprint.
            if (trust == KeyImportTrust.Trusted)
            {
                return true;
            }

            bool result = FindPgpKeyByFootPrint(key.KeyInfo.Footprint, CertificateStoreId.AllTrusted) == null;

            return result;
        }

        private static CertificateStoreId GetStoreId(bool hasPrivateKey, KeyImportTrust trust)
        {
            if (trust == KeyImportTrust.Quarantined)
            {
                return CertificateStoreId.Quarantined;
            }

            if (!hasPrivateKey)
            {
                return CertificateStoreId.LocalMachine;
            }

            return CertificateStoreId.LocalMachinePersonal;
        }

        /// <summary>
        /// Performs checks if it is valid to import a given certificate considering the given trust.
        /// </summary>
        /// <param name="certificate">The certificate to check.</param>
        /// <param name="trust">The importance of the certificate.</param>
        /// <returns>Returns a value indicating whether the certificates is valid to be imported.</returns>
        private bool CanImport(X509Certificate2 certificate, KeyImportTrust trust)
        {
            if (trust == KeyImportTrust.Trusted)
            {
                return true;
            }

            Trace.Verbose("Attempting to import certificate {0} ({1}, {2}).", certificate.Subject, certificate.Thumbprint, certificate.GetCertificateType());

           
            bool result;
            // Personal certificates are looked up in LocalMachine stores, and root and
            // intermediate ones in CurrentUser stores. Any other type makes the whole import
            // throw.
            switch (certificate.GetCertificateType())
            {
                case CertificateType.Personal:
                    result = FindX509CertificateByThumbprint(certificate.Thumbprint, CertificateStoreId.AllTrusted, null,
                                                             CertificateStoreLocations.LocalMachine) == null;
                    break;
                case CertificateType.Root:
                case CertificateType.Intermediate:
                    result = FindX509CertificateByThumbprint(certificate.Thumbprint, CertificateStoreId.AllTrusted, null,
                                                             CertificateStoreLocations.CurrentUser) == null;
                    break;
                default:
                    throw new InvalidOperationException(
                        $"The certificate type {certificate.GetCertificateType()} is not supported.");
            }

            Trace.Verbose("Certificate can be imported: {0}", result);

            return result;
        }

        /// <summary>
        /// Processes the certificate removal from stores.
        /// </summary>
        /// <param name="data">The data that has been replicated.</param>
        // ReSharper disable once UnusedMethodReturnValue.Local
        private IEnumerable<Guid> ProcessCertificateRemoval(ReplicationData<RemoveCertificateReplicationArtifact> data)
        {
            // The artifacts are materialized once so that the returned ids match exactly what was
            // grouped and removed.
            IReadOnlyList<ArtifactInfo<RemoveCertificateReplicationArtifact>> materializedIds = data.Artefacts.Execute();

           
            foreach (var e in materializedIds.GroupBy(entry => entry.Artifact.StoreId, entry => entry.Artifact.CertificateThumbprint)  // All artefacts are grouped by ids. The value is a sequence of thumbprints.   
                       .Select(certificateGroup => new {certificateGroup, store = GetTargetStore(certificateGroup.Key, CertificateStoreLocation.LocalMachine)})  // The target store is searched for each certificate group. 
                       .Select(a => new {a.certificateGroup, a.store, removedCerts = a.store.Remove(a.certificateGroup, false).Select(thumbprint => thumbprint).Execute()})             // Certificates are removed from the store.
                       .Where(a => a.removedCerts.Any())                                                                                                        // Only-non empty requests are processed.
                       .Select(a => new { a.store.StoreId, Thumbprints = a.removedCerts })
                       .MaterializeIfRequired())
            {
                if (e.Thumbprints.Any())
                {
                    CertificatesOrPgpKeysRemoved.Raise(this,
                                                       new CertificateThumbprintCollectionEventArgs(
                                                           e.Thumbprints, e.StoreId));
                }
            }

            return materializedIds.Select(info => info.Id);
        }

        /// <summary>
        /// Processes the certificate Updates from to stores.
        /// </summary>
        /// <param name="data">The data that has been replicated.</param>
        // ReSharper disable once UnusedMethodReturnValue.Local
        private IEnumerable<Guid> ProcessCertificateUpdates(ReplicationData<SetCertificateReplicationArtifact> data)
        {
            IReadOnlyCollection<ArtifactInfo<SetCertificateReplicationArtifact>> materializedIds = data.Artefacts.MaterializeIfRequired();

#pragma warning disable CS0618
            // Every replicated certificate is rebuilt from its serialized bytes with no password;
            // EphemeralKeySet keeps any private key in memory only, and Exportable lets the target
            // store persist it when it adds the certificate.
            foreach (var storeWithAddedCerts in materializedIds.Select(entry => new { entry, certificate = new X509Certificate2(entry.Artifact.SerializedCertificate, (string)null, 
                                                                                       X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet) })
                       .GroupBy(a => new { StoreId = a.entry.Artifact.StoreId, a.entry.Artifact.StoreLocation }, a => a.certificate)
                       .SelectMany(certificateGroup => GetStoreLocations(certificateGroup.Key.StoreLocation), (certificateGroup, storeLocation) => new { certificateGroup, storeLocation })
                       .Select(a => new { a.certificateGroup, a.storeLocation, store = GetTargetStore(a.certificateGroup.Key.StoreId, a.storeLocation) })
                       .Select(storeWithCertificates => new { storeWithCertificates.store, certsToProcess = storeWithCertificates.certificateGroup
                                                                      .Distinct(c => c.Thumbprint, StringComparer.OrdinalIgnoreCase)
                                                                      .Where(certificate =>
                                                                            storeWithCertificates.storeLocation == CertificateStoreLocation.CurrentUser ||
                                                                            certificate.GetCertificateType() == CertificateType.Personal ||
                                                                            storeWithCertificates.store.AreAutomaticRootCertificateUpdatesAllowed)})
                .Select(a => new { a.store, addedCerts = a.store.Add(a.certsToProcess, ServiceManagement.CurrentRole == EvdaDorRoles.Gateway)
                                                                  .Execute() })
                .Where(a => a.addedCerts.Any())
                .Select(a => new { a.store.StoreId, a.addedCerts })
                .MaterializeIfRequired()
                .Where(g => g.addedCerts.Any()))
            {
                CertificatesAdded.Raise(this, new CertificateCollectionEventArgs(storeWithAddedCerts.addedCerts));
            }
#pragma warning restore CS0618

            return materializedIds.Select(info => info.Id);
        }

        private static IEnumerable<CertificateStoreLocation> GetStoreLocations(CertificateStoreLocation location)
        {
            // CurrentUser maps to CurrentUser only; every other value maps to LocalMachine.
            if (location == CertificateStoreLocation.CurrentUser)
            {
                yield return CertificateStoreLocation.CurrentUser;
                yield break;
            }

            yield return CertificateStoreLocation.LocalMachine;
        }

        /// <summary>
        /// Processes the PGP key additions on stores.
        /// </summary>
        /// <param name="data">The data that has been replicated.</param>
        // ReSharper disable once UnusedMethodReturnValue.Local
        private IEnumerable<Guid> ProcessPgpKeyAdditions(ReplicationData<SetPgpKeyReplicationArtifact> data)
        {
            IReadOnlyList<ArtifactInfo<SetPgpKeyReplicationArtifact>> materializedIds = data.Artefacts.Execute();

            // Like certificate updates, this adds each store's keys in one call, and the second
            // argument to Add is true only on the Gateway role.
            materializedIds.Select(entry => new {entry, key = new PgpKey(entry.Artifact.SerializedPublicKey, entry.Artifact.SerializedPrivateKey)})
                .GroupBy(a => a.entry.Artifact.StoreId, a => a.key)
                .Select(certificateGroup => new {certificateGroup, store = GetTargetStore(certificateGroup.Key, CertificateStoreLocation.LocalMachine)})
                .Select(a => new {a, addedKeys = a.store.Add(a.certificateGroup, ServiceManagement.CurrentRole == EvdaDorRoles.Gateway).Execute()})
                .Where(a => a.addedKeys.Any())
                .Select(a => new {a.a.store.StoreId, Keys = a.addedKeys})
                .MaterializeIfRequired()
                .Where(g => g.Keys.Any())
                .Foreach(g =>
                             {
                                 PgpKeysAdded.Raise(this, new PgpKeyCollectionEventArgs(g.Keys));
                             });

            return materializedIds.Select(info => info.Id);
        }

        /// <summary>
        /// Processes the PGP key updates on stores.
        /// </summary>
        /// <param name="data">The data that has been replicated.</param>
        private IEnumerable<Guid> ProcessPgpKeyUpdates(ReplicationData<UpdatePgpKeyReplicationArtifact> data)
        {
            var materializedIds = data.Artefacts.Execute();

            var pgpKeys = (from id in materializedIds
                           group id.Artifact by id.Artifact.StoreId
                            into groupedArtefact
                            from artefact in groupedArtefact
                            let key = new PgpKey(artefact.SerializedPublicKey, artefact.SerializedPrivateKey)
                            let addresses = key.KeyInfo.AllIdentities
                            let store = GetTargetStore(groupedArtefact.Key, CertificateStoreLocation.LocalMachine)
                            select store.UpdatePgpKey(key.KeyInfo.Footprint, addresses)
                          )
                          .Execute();

            if (pgpKeys.Any())
            {
                PgpKeysChanged.Raise(this, new PgpKeyCollectionEventArgs(pgpKeys));
            }

            return materializedIds.Select(info => info.Id);
        }

        /// <summary>
        /// Performs the registration of all database certificate stores. Waits for a database connection if none is
        /// available.
        /// </summary>
        private void RegisterDatabaseStores()
        {
            using (Trace.StartOperation("Initializing database certificate stores."))
            {
                // A database failure at any point leaves the database stores registered so far in
                // Stores. Registration is then retried as a whole after the connection comes back,
                // which appends a second instance to each list that already had one.
                try
                {
                    RegisterStore<DatabaseCertificateStore>(CertificateStoreId.LocalMachinePersonal);
                    RegisterStore<DatabaseCertificateStore>(CertificateStoreId.LocalMachine);
                    RegisterStore<DatabaseIntermediateCertificateStore>(CertificateStoreId.Intermediate);
                    RegisterStore<DatabaseRootCertificateStore>(CertificateStoreId.Root);
                    RegisterStore<DatabaseCertificateStore>(CertificateStoreId.Quarantined);
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    HandleLostDatabaseConnection(ex);

                    return;
                }
                catch (System.Data.Entity.Core.EntityException ex)
                {
                    HandleLostDatabaseConnection(ex);

                    return;
                }
            }

            // This is reached only after all database stores registered; on failure it is deferred
            // to the retry.
            DatabaseStoreInitializationCompleted();
        }

        private void HandleLostDatabaseConnection(Exception ex)
        {
            Trace.ExceptionAsWarning(4051, ex, "The datase certificate stores could not be initialized because an error occurred while accessing the database. The initialization of the certificates has been postponed until the database is accessible again.\r\n\r\nError: {0}", ex.Message);

            // The handler is attached on every failure and detaches itself before retrying, so
            // each failure leads to one retry when the connection is restored.
            _DatabaseMonitor.ConnectionRestored += LocalConfigurationOnDatabaseConnectionRestored;
        }

        private void LocalConfigurationOnDatabaseConnectionRestored(object sender, EventArgs eventArgs)
        {
            _DatabaseMonitor.ConnectionRestored -= LocalConfigurationOnDatabaseConnectionRestored;

            RegisterDatabaseStores();
        }

        /// <summary>
        /// Registers a store for the given <see cref="CertificateStoreId"/>.
        /// </summary>
        /// <typeparam name="T">The type of the certificate store.</typeparam>
        /// <param name="storeId">The store id to register.</param>
        private void RegisterStore<T>(CertificateStoreId storeId) where T : ICertificateStore
        {
            List<ICertificateStore> storeListByStoreId;
            
            T store = _UnityContainer.Resolve<T>();
            // Each store is initialized before it becomes visible in Stores. Lists keep
            // registration order, which decides FirstOrDefault lookups such as GetTargetStore.
            store.Initialize(storeId, Trace, this);

            if (!Stores.TryGetValue(storeId, out storeListByStoreId))
            {
                storeListByStoreId = new List<ICertificateStore>();
                Stores[storeId] = storeListByStoreId;
            }

            storeListByStoreId.Add(store);
        }

        private static bool IsValidStoreForSearch(CertificateStoreId storeId, CertificateStoreIds validStoreIds)
        {
            // The singular store id and the flags enum use different names, so this maps them one
            // to one. LocalMachine corresponds to LocalMachineMyStore.
            if (storeId == CertificateStoreId.LocalMachine)
            {
                return validStoreIds.HasFlag(CertificateStoreIds.LocalMachineMyStore);
            }

            if (storeId == CertificateStoreId.Root)
            {
                return validStoreIds.HasFlag(CertificateStoreIds.RootCertificates);
            }

            if (storeId == CertificateStoreId.LocalMachinePersonal)
            {
                return validStoreIds.HasFlag(CertificateStoreIds.LocalMachinePersonal);
            }

            if (storeId == CertificateStoreId.Intermediate)
            {
                return validStoreIds.HasFlag(CertificateStoreIds.IntermediateCertificates);
            }

            return storeId == CertificateStoreId.Quarantined && validStoreIds.HasFlag(CertificateStoreIds.QuarantinedStores);
        }

        private static bool IsValidStoreForSearch(CertificateStoreLocation certificateStoreLocation, CertificateStoreLocations storeLocations)
        {
            if (certificateStoreLocation == CertificateStoreLocation.CurrentUser && storeLocations.HasFlag(CertificateStoreLocations.CurrentUser))
            {
                return true;
            }

            if (certificateStoreLocation == CertificateStoreLocation.LocalMachine && storeLocations.HasFlag(CertificateStoreLocations.LocalMachine))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This returns the first store registered for the id at that location. It throws
        /// InvalidOperationException when there is none, and KeyNotFoundException when the id was
        /// never registered.
        /// </summary>
        private ICertificateStore GetTargetStore(CertificateStoreId storeId, CertificateStoreLocation target)
        {
            ICertificateStore result = Stores[storeId].FirstOrDefault(s => s.CertificateStoreLocation == target);

            if (result == null)
            {
                throw new InvalidOperationException($"There is no registered store for the id {storeId}, target {target}");
            }

            return result;
        }
        
        private static CertificateStoreId GetTargetStoreId(X509Certificate2 certificate, KeyImportTrust trust)
        {
            if (trust == KeyImportTrust.Quarantined)
            {
                return CertificateStoreId.Quarantined;
            }

            // Personal certificates without a private key, and unknown types, go to the
            // LocalMachine store.
            switch (certificate.GetCertificateType())
            {
                case CertificateType.Personal:
                    if (certificate.HasPrivateKey)
                    {
                        return CertificateStoreId.LocalMachinePersonal;
                    }
                    
                    return CertificateStoreId.LocalMachine;
                case CertificateType.Intermediate:
                    return CertificateStoreId.Intermediate;
                case CertificateType.Root:
                    return CertificateStoreId.Root;
                default:
                    return CertificateStoreId.LocalMachine;
            }
        }

        /// <summary>
        /// This returns object and not CertificateStoreLocation, so the join in RemoveCertificates
        /// compares boxed values with object equality.
        /// </summary>
        private static IEnumerable<object> GetStoreLocations(CertificateStoreLocations storeLocations)
        {
            if (storeLocations.HasFlag(CertificateStoreLocations.LocalMachine))
            {
                yield return CertificateStoreLocation.LocalMachine;
            }

            if (storeLocations.HasFlag(CertificateStoreLocations.CurrentUser))
            {
                yield return CertificateStoreLocation.CurrentUser;
            }
        }

        /// <summary>
        /// Adds all certificates and keys to rejoined gateway role.
        /// </summary>
        /// <param name="sender">The <see cref="IReplicationService"/> instance.</param>
        /// <param name="e">The repicated gateway role.</param>
        private void ReplicationServiceOnReplicationPartnerAdded(object sender, ReplicationPartnerAddedEventArgs e)
        {
            // A full resend happens only when a partner rejoins. Newly added partners get nothing
            // from here.
            if (e.Reason != ReplicationReason.Rejoined)
            {
                return;
            }
            
            // Every LocalMachine store pushes all its entries to the rejoined partner.
            Stores.SelectMany(storeList => storeList.Value)
                .Where(store => store.CertificateStoreLocation == CertificateStoreLocation.LocalMachine)
                .Select(store => store)
                .Foreach(store => { store.ReplicateAllEntries(e.Replicate); });
        }

        /// <summary>
        /// Submits a warning about a failed synchronization to the EvdaDor Administrator
        /// </summary>
        /// <param name="ex">The exception that occurred while synchronizing.</param>
        protected static void TraceSynchronizationWarning(Exception ex)
        {
            Trace.ExceptionAsWarning(7221, ex, "An attempt to synchronize the certificates between this Gateway Role and the Intranet role failed. Another attempt will be made in a few hours. {0}", ex.Message);
        }

        /// <summary>
        /// Gets the <see cref="Trace"/> class used to trace and log while using certificates.
        /// </summary>
        protected static Trace Trace { get; } = new Trace("Brarebex.EvdaDor.Cryptography.CertificateManager");
    }
}
