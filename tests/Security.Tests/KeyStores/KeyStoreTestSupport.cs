using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Data.Installer;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Moq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Portal.Code;
using Security.Tests.Diagnostics;
using Security.Tests.SqlServer;

namespace Security.Tests.KeyStores
{
	/// <summary>
	/// What the key store tests share: a portal database on the SQL Server stand-in, mail
	/// certificates, a certificate service holding them, and a replication service that keeps what
	/// it is asked to send.
	/// </summary>
	internal static class KeyStoreTestSupport
	{
		internal static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

		private static readonly AsymmetricCipherKeyPair CaKey = GenerateKey();
		private static long _SerialNumber = 0x0A0B0C;

		/// <summary>
		/// Installs a portal database with the portal's scripts and returns a database service on it.
		/// </summary>
		public static DatabaseService InstallDatabase(SqlServerFixture server, string databaseName) =>
			new DatabaseService(server.InstallPortalDatabase(databaseName), new DiagnosticsService(TestEnvironment.ConfigurationManager));

		/// <summary>A configuration of its own, in which a store creates its section.</summary>
		public static IConfigurationManager NewConfiguration() => new DiagnosticsTestEnvironment(string.Empty).ConfigurationManager;

		/// <summary>
		/// A mail certificate for signing and encryption issued by a test CA, with its private key
		/// when <paramref name="withPrivateKey"/> is set.
		/// </summary>
		public static X509Certificate2 CreateMailCertificate(string address, bool withPrivateKey)
		{
			AsymmetricCipherKeyPair key = GenerateKey();
			var generator = new X509V3CertificateGenerator();
			generator.SetSerialNumber(BigInteger.ValueOf(System.Threading.Interlocked.Increment(ref _SerialNumber)));
			generator.SetIssuerDN(new X509Name("CN=Key Store Test CA"));
			generator.SetSubjectDN(new X509Name("CN=" + address));
			generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
			generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
			generator.SetPublicKey(key.Public);
			generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
			generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_emailProtection));
			generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.Rfc822Name, address)));
			Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", CaKey.Private));
			if (!withPrivateKey)
			{
				return new X509Certificate2(certificate.GetEncoded());
			}

			Pkcs12Store store = new Pkcs12StoreBuilder().Build();
			store.SetKeyEntry("key", new AsymmetricKeyEntry(key.Private), new[] { new X509CertificateEntry(certificate) });
			using (var pfx = new MemoryStream())
			{
				store.Save(pfx, "pfx".ToCharArray(), new SecureRandom());
				return new X509Certificate2(pfx.ToArray(), "pfx", X509KeyStorageFlags.Exportable);
			}
		}

		private static AsymmetricCipherKeyPair GenerateKey()
		{
			var generator = new RsaKeyPairGenerator();
			generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
			return generator.GenerateKeyPair();
		}

		/// <summary>
		/// A certificate service that finds the given certificates by thumbprint; the test raises its
		/// events. (The product's CertificateService comes with the certificate stores.)
		/// </summary>
		public static Mock<ICertificateService> CertificateService(List<X509Certificate2> certificates)
		{
			var service = new Mock<ICertificateService>();
			service.Setup(s => s.FindX509CertificateByThumbprint(It.IsAny<string>(), It.IsAny<CertificateStoreId>(), It.IsAny<string>(), It.IsAny<CertificateStoreLocations>()))
				   .Returns((string thumbprint, CertificateStoreId storeId, string pin, CertificateStoreLocations locations) => certificates.FirstOrDefault(c => c.Thumbprint == thumbprint));
			return service;
		}

		/// <summary>
		/// Accepts every certificate: the product's CertificateValidator builds its chains with the
		/// Windows chain engine, which Mono does not have.
		/// </summary>
		public static Lazy<ICertificateValidator> AcceptingValidator() => new Lazy<ICertificateValidator>(() => new Mock<ICertificateValidator>().Object);

		/// <summary>
		/// A role that receives replicated artefacts: ServerReplicationService without a database.
		/// </summary>
		public static ServerReplicationService ReceivingRole() =>
			new ServerReplicationService(new Lazy<IDatabaseService>(() => throw new InvalidOperationException("No replication database.")),
										 new Mock<IDatabaseMonitor>().Object, new DiagnosticsService(TestEnvironment.ConfigurationManager), new IssueService(TestEnvironment.ConfigurationManager));

		/// <summary>
		/// Runs a test on a pool thread after clearing the ambient transactions Mono's WCF leaves behind
		/// (<see cref="SqlServerFixture.ClearAmbientTransactions"/>).
		/// </summary>
		public static Task OffTheTestThread(Func<Task> test)
		{
			SqlServerFixture.ClearAmbientTransactions();
			return Task.Run(test);
		}

		/// <summary>What a partner role receives: the artefact's JSON, written as the replication service writes it.</summary>
		public static TransportableArtefact Transportable(ReplicationArtifact artifact) => new TransportableArtefact
		{
			Id = Guid.NewGuid(),
			Data = Encoding.UTF8.GetString(new SerializedArtefact(artifact, new[] { "gw1" }, ReplicationService.CreateSerializer()).Artefact)
		};
	}

	/// <summary>
	/// The sending role's replication service: keeps the artefacts it is asked to replicate.
	/// </summary>
	internal sealed class RecordingReplicationService : IReplicationService
	{
		public List<ReplicationArtifact> Replicated { get; } = new List<ReplicationArtifact>();

		public event EventHandler<ReplicationPartnerAddedEventArgs> ReplicationPartnerAdded { add { } remove { } }

		public IReplicationService SubscribeTo<T>(ReplicationDataHandler<T> handler) where T : ReplicationArtifact => this;

		public void Replicate<T>(IEnumerable<T> artifacts) where T : ReplicationArtifact => Replicated.AddRange(artifacts);

		public void Replicate<T>(T artifact) where T : ReplicationArtifact => Replicated.Add(artifact);

		public void ReplicateSync<T>(IEnumerable<T> artifacts) where T : ReplicationArtifact => Replicated.AddRange(artifacts);
	}
}
