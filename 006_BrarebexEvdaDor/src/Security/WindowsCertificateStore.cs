/*
 * Exposes a Windows LocalMachine certificate store through the program's certificate-store
 * interface, keeping an in-memory set of certificate infos guarded by a reader-writer lock.
 * Initialize chooses the Windows store from the store id, stores the trace and fills the set, so
 * it must run before other members use _Certificates. A timer every ten minutes adds certificates
 * that appeared in the store since the last read. Adding tries to write the store directly with
 * elevated privileges and otherwise queues the certificates for a privileged management service
 * over a shared-memory channel. Additions can be replicated to other nodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security.X509Certificates;
using Brarebex.ServiceModel.Client;
using Brarebex.Threading;

namespace Brarebex.EvdaDor.Security
{
	[UsedImplicitly]
	internal class WindowsCertificateStore : CertificateStore, ICertificateStore
	{
		/// <summary>
		/// Item type for the static importer queue; it carries one certificate to be exported and
		/// sent to the privileged service.
		/// </summary>
		private class RemoteCertificateEntry
		{
			public RemoteCertificateEntry(X509Certificate2 certificate)
			{
				Certificate = certificate;
			}

			public X509Certificate2 Certificate { get; }
		}

		/// <summary>
		/// Static, so every instance shares one import queue.
		/// </summary>
		private static readonly AsyncRunner<RemoteCertificateEntry> _RemoteCertificateImporter = new AsyncRunner<RemoteCertificateEntry>(ProcessCertificatesToInstall);

		/// <summary>
		/// Static and assigned in Initialize, so the last initialized instance's trace is the one
		/// used by all instances and by the static importer.
		/// </summary>
		private static Trace _Trace;

		/// <summary>
		/// Guards every read and write of _Certificates.
		/// </summary>
		private readonly ReaderWriterLockSlim                _CertificatesLock       = new ReaderWriterLockSlim();
		private readonly Lazy<IReplicationService>           _ReplicationService;

		/// <summary>
		/// Null until Initialize runs.
		/// </summary>
		private HashSet<IX509CertificateInfo> _Certificates;
		private StoreName                     _StoreName;

		public WindowsCertificateStore(Lazy<IReplicationService> replicationService)
		{
			_ReplicationService = replicationService;

			Dispatcher.RegisterRecurringCallback(TimeSpan.FromMinutes(10), UpdateCache);
		}

		public CertificateStoreLocation CertificateStoreLocation => CertificateStoreLocation.System;
		public CertificateStoreId StoreId { get; private set; }
		public bool IsInitialized => true;

		/// <summary>
		/// True only when the current service role is the automatic root certificate update role.
		/// </summary>
		public bool AreAutomaticRootCertificateUpdatesAllowed => ServiceManagement.CurrentRole == EvdaDorRoles.AutomaticRootCertificateUpdate;

		/// <summary>
		/// Opens the store once and wraps each certificate whose thumbprint passes the filter;
		/// rejected ones are Reset to release their resources. A certificate that throws while
		/// being examined is logged and skipped, so one bad entry does not abort the read.
		/// </summary>
		private IEnumerable<IX509CertificateInfo> ReadCertificatesFromStore(Predicate<string> filter)
		{
			List<IX509CertificateInfo> certificates = new List<IX509CertificateInfo>();

			AccessStore(store =>
						{
							foreach (X509Certificate2 certificate in store.Certificates)
							{
								try
								{
									if (filter(certificate.Thumbprint))
									{
										certificates.Add(new X509CertificateInfo(certificate));
									}
									else
									{
										certificate.Reset();
									}
								}
								catch (Exception e)
								{
									_Trace.ExceptionAsVerbose(e,
															  "The certificate {0} (Thumbprint {1}) cannot be examined. The certificate will not be used. Error: {2}",
															  certificate.Subject, certificate.Thumbprint, e.Message);
								}
							}
						});

			return certificates;
		}

		/// <summary>
		/// Only adds: certificates removed from the Windows store outside this class stay in the
		/// cache. Reading the store happens inside the write lock, so readers wait for the whole
		/// scan.
		/// </summary>
		private bool UpdateCache()
		{
			try
			{
				_CertificatesLock.Write(() =>
										{
											// The thumbprint comparison here uses string.Equals,
											// which is ordinal and case-sensitive.
											IReadOnlyCollection<IX509CertificateInfo> newCertificates = ReadCertificatesFromStore(c => !_Certificates.Any(e => e.Thumbprint.Equals(c))).MaterializeIfRequired();
											_Certificates.AddRange(newCertificates, false);
										});
			}
			catch (Exception e)
			{
				// Failures are logged rather than thrown so the recurring callback keeps running.
				_Trace.ExceptionAsWarning(9911, e, "An attempt to read certificates from the Windows Certificate store failed. Another attempt will be performed in one minute. Error: {0}", e.Message);
			}
			
			// Wiederholen
			return true;
		}

		public IEnumerable<CertificateData> GetCertificates(CertificateFilter filter)
		{
			if (filter == null) throw new ArgumentNullException(nameof(filter));

			// Only X509 filters are handled; any other filter type yields an empty sequence.
			if (!(filter is X509CertificateFilter x509Request)) return Enumerable.Empty<CertificateData>();

			// ToList runs the filter inside the read lock; the projection to X509CertificateData
			// runs lazily after the lock is released.
			return _CertificatesLock.Read(() => FilterCertificates(x509Request, _Certificates, _Trace).ToList())
									.Select(c => new X509CertificateData(c, CertificateStoreLocation.System, StoreId));
		}

		public IEnumerable<X509Certificate2> Add(IEnumerable<X509Certificate2> certificates, bool replicateCertificates)
		{
			certificates = certificates?.MaterializeIfRequired() ?? throw new ArgumentNullException(nameof(certificates));

			// Starts as an empty list so the result is defined even if the elevated delegate never
			// assigns it.
			IReadOnlyCollection<X509Certificate2> result = new List<X509Certificate2>();
			// When RunWithElevatedPrivileges returns false, the certificates go to the queued
			// management-service path instead.
			if (!ServiceManagement.RunWithElevatedPrivileges(() => result = AddDirectlyToStore(certificates).MaterializeIfRequired(), false))
			{
				result = AddViaCertificateManagementService(certificates).MaterializeIfRequired();
			}

			if (replicateCertificates)
			{
				// Replicates every input certificate, including ones already present in the store.
				_ReplicationService.Value.Replicate(certificates.Select(c => new SetCertificateReplicationArtifact(c, StoreId, CertificateStoreLocation.System)));
			}

			return result;
		}

		public IEnumerable<IPgpKey> Add(IEnumerable<IPgpKey> keys, bool replicateCertificate)
		{
			throw new NotSupportedException();
		}

		public IEnumerable<string> Remove(IEnumerable<string> certificateThumbprints, bool replicateEntries)
		{
			if (certificateThumbprints == null) throw new ArgumentNullException(nameof(certificateThumbprints));

			// The whole lookup, cache removal and store removal happen under one write lock.
			// Thumbprints match case-insensitively, unknown thumbprints are dropped, and only the
			// thumbprints actually found are returned.
			return _CertificatesLock.Write(() =>
										   {
											   IReadOnlyCollection<IX509CertificateInfo> certificates =
												   certificateThumbprints.Select(thumbPrint => new { thumbPrint, cert = _Certificates.FirstOrDefault(c => thumbPrint.Equals(c.Thumbprint, StringComparison.OrdinalIgnoreCase)) })
																  .Select(a => a.cert)
																  .Where(c => c != null)
																  .MaterializeIfRequired();

											   _Certificates.RemoveAll(certificates);

											   AccessStore(store => certificates.Select(c => c.Certificate).Foreach(store.Remove));

											   return certificates.Select(c => c.Thumbprint);
										   });
		}

		public void GrantPrivateKeyAccessToPrincipal(string thumbprint, IdentityReference principal)
		{
			if (principal == null) throw new ArgumentNullException(nameof(principal));
			if (string.IsNullOrEmpty(thumbprint)) throw new ArgumentNullException(nameof(thumbprint));

			// A thumbprint not in the cache makes FirstOrDefault return null, so reading
			// .Certificate throws NullReferenceException.
			X509Certificate2 matchingCertificate = _CertificatesLock.Read(() => _Certificates.FirstOrDefault(c => thumbprint.Equals(c.Thumbprint, StringComparison.OrdinalIgnoreCase))).Certificate;
			matchingCertificate.GrantPrivateKeyAccessToPrincipal(principal.AsEnumerable());
		}

		public void ReplicateAllEntries(Action<IEnumerable<ReplicationArtifact>> action)
		{
		}

		/// <summary>
		/// Store ids other than the four handled ones throw before the cache is built; Permissions
		/// maps to the personal "My" store.
		/// </summary>
		public void Initialize(CertificateStoreId storeId, Trace trace, ICertificateService certificateService)
		{
			_Trace = trace;
			StoreId = storeId;

			switch (storeId)
			{
				case CertificateStoreId.CertificateAuthorities:
					_StoreName = StoreName.CertificateAuthority;
					break;
				case CertificateStoreId.Permissions:
					_StoreName = StoreName.My;
					break;
				case CertificateStoreId.Root:
					_StoreName = StoreName.Root;
					break;
				case CertificateStoreId.TrustedPeople:
					_StoreName = StoreName.TrustedPeople;
					break;
				default:
					throw new InvalidEnumArgumentException(nameof(storeId), (int)storeId, typeof(CertificateStoreId));
			}

			_CertificatesLock.Write(() => _Certificates = ReadCertificatesFromStore(c => true).ToHashSet());
		}

		public IEnumerable<X509Certificate2> GetCertificatesByThumbprints(IEnumerable<string> thumbprints)
		{
			// Thumbprints match case-insensitively. The matches are collected under the read lock
			// and projected to certificates afterwards.
			return _CertificatesLock.Read(() => _Certificates.Where(c => thumbprints.Contains(c.Thumbprint, StringComparer.OrdinalIgnoreCase))
															 .MaterializeIfRequired()).Select(e => e.Certificate);
		}

		/// <summary>
		/// Holds only X.509 certificates, so the PGP members return empty sequences or throw
		/// NotSupportedException.
		/// </summary>
		public IEnumerable<IPgpKey> GetPgpKeysByFootprints(IEnumerable<string> thumbprints)
		{
			return Enumerable.Empty<IPgpKey>();
		}

		public IPgpKey UpdatePgpKey(string thumbprint, IEnumerable<Brarebex.Net.EmailAddressWithDisplayName> associatedMailAddresses)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reads the cache under the read lock and returns a copy of its contents.
		/// </summary>
		public IEnumerable<X509Certificate2> GetAllCertificates()
		{
			return _CertificatesLock.Read(() => _Certificates.Select(c => c.Certificate).ToList());
		}

		public IEnumerable<IPgpKey> GetAllPgpKeys()
		{
			return Enumerable.Empty<IPgpKey>();
		}

		/// <summary>
		/// Exports certificates with a private key as PKCS#12 and the rest in plain certificate
		/// format, then sends the byte arrays to AddCertificates over a shared-memory channel.
		/// Failures are logged with event 3543 and not rethrown, and the returned strings are not
		/// used.
		/// </summary>
		private static async Task ProcessCertificatesToInstall(IEnumerable<RemoteCertificateEntry> remoteCertificateEntries)
		{
			try
			{
				remoteCertificateEntries = remoteCertificateEntries.MaterializeIfRequired();

				await Channel.CreateSharedMemoryChannel()
							.ExecuteAsync<IPrivilegedServiceManagementController, IList<byte[]>, IList<string>>((p, c) => p.AddCertificates(c), remoteCertificateEntries.Select(x=>x.Certificate.Export(x.Certificate.HasPrivateKey ? X509ContentType.Pkcs12 : X509ContentType.Cert)).ToList());
			}
			catch (Exception e)
			{
				_Trace.ExceptionAsError(3543, e, "Could not add new root or immediate certificates to the Windows store via the privileged management service. {0}", e.Message);
			}
		}

		/// <summary>
		/// Returns all input certificates once they are queued, before the privileged service has
		/// installed them. The cache is not updated here; UpdateCache adds them once they appear in
		/// the store.
		/// </summary>
		private static IEnumerable<X509Certificate2> AddViaCertificateManagementService([NotNull] IEnumerable<X509Certificate2> certificates)
		{
			IReadOnlyList<X509Certificate2> enumerableCertificates = certificates?.Execute() ?? throw new ArgumentNullException(nameof(certificates));

			_RemoteCertificateImporter.Process(enumerableCertificates.Select(c => new RemoteCertificateEntry(c)));
			return enumerableCertificates;
		}

		/// <summary>
		/// Opens the store and then takes the write lock, so cache and store change together.
		/// Membership is checked against the store rather than the cache. Each certificate, new or
		/// existing, is replicated, but only newly added ones are returned.
		/// </summary>
		private IEnumerable<X509Certificate2> AddDirectlyToStore(IEnumerable<X509Certificate2> certificates)
		{
			List<X509Certificate2> result = new List<X509Certificate2>();

			_Trace.Verbose("Adding certificates to the {0} store.", StoreId);

			AccessStore(store => _CertificatesLock.Write(() =>
														 {
															 foreach (X509Certificate2 certificate in certificates)
															 {
																 if (!store.Certificates.Contains(certificate))
																 {
																	 _Trace.Verbose("Adding certificate {0} (Thumbprint {1}) to the Windows store.", certificate.Subject, certificate.Thumbprint);
																	 _Certificates.Add(new X509CertificateInfo(certificate));
																	 store.Add(certificate);
																	 result.Add(certificate);
																 }
																 else
																 {
																	 _Trace.Verbose("The certificate {0} (Thumbprint {1}) already exists in the store.", certificate.Subject, certificate.Thumbprint);
																 }

																 _ReplicationService.Value.Replicate(new SetCertificateReplicationArtifact(certificate, StoreId, CertificateStoreLocation.System));
															 }
														 }));
			return result;
		}

		/// <summary>
		/// Opens the configured LocalMachine store with the highest access the caller has. The
		/// finally block closes it even when the action throws; store stays null if construction
		/// fails.
		/// </summary>
		private void AccessStore(Action<X509Store> action)
		{
			X509Store store = null;
			try
			{
				store = new X509Store(_StoreName, StoreLocation.LocalMachine);
				store.Open(OpenFlags.MaxAllowed);
				action(store);
			}
			finally
			{
				store?.Close();
			}
		}
	}
}
