namespace Brarebex.EvdaDor.Security.Cryptography
{
	using Brarebex.EvdaDor.Security.KeyManagement;

	using Brarebex.EvdaDor.Replication;

	public sealed class PartnerKeyAlignmentReplicationArtefact : KeystoreKeyAlignmentReplicationArtefact
	{
		public PartnerKeyAlignmentReplicationArtefact(System.Collections.Generic.IEnumerable<KeyStatus> status) : base( status) { }

	}

	[System.Serializable]
	public class PartnerKeyUpdateReplicationArtefact : KeystoreKeyUpdateReplicationArtefact
	{
		public PartnerKeyUpdateReplicationArtefact(System.Collections.Generic.IEnumerable<KeyStatus> updates, System.Collections.Generic.IEnumerable<KeyIdentifier> removals) : base( updates,removals) { }

	}

	public sealed class UserKeyAlignmentReplicationArtefact : KeystoreKeyAlignmentReplicationArtefact
	{
		public UserKeyAlignmentReplicationArtefact(System.Collections.Generic.IEnumerable<KeyStatus> status) : base( status) { }

	}

	[System.Serializable]
	public class UserKeyUpdateReplicationArtefact : KeystoreKeyUpdateReplicationArtefact
	{
		public UserKeyUpdateReplicationArtefact(System.Collections.Generic.IEnumerable<KeyStatus> updates, System.Collections.Generic.IEnumerable<KeyIdentifier> removals) : base( updates,removals) { }

	}
}

namespace Brarebex.EvdaDor.Security.Cryptography
{
	using Brarebex.Net;

	using Brarebex.Security.Cryptography.Keys;

	using Brarebex.EvdaDor.Security.KeyManagement;

	using Brarebex.EvdaDor.Replication;

	using InfiniTec.Collection.Generic;

	using JetBrains.Annotations;

	using System.Diagnostics;

	[System.Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.GatewayRole | ReplicationTargetRoles.WebPortal)]
	public class PartnerConfigurationChangedReplicationArtifact : ReplicationArtifact
	{
		public PartnerConfigurationChangedReplicationArtifact([NotNull] EmailAddress emailAddress, Brarebex.Security.Cryptography.Keys.EncryptionAlgorithm encryptionAlgorithm, Brarebex.Security.Cryptography.Keys.MessageIntegrityCheckAlgorithm hashAlgorithmm, [CanBeNull] EvdaDor.Security.KeyManagement.KeyStoreCertificateInfo certificate, Brarebex.EvdaDor.Security.KeyManagement.CryptographicTechnologyPreference preferredTechnology, [CanBeNull] string symmetricEncryptionPassword)
		{
			this.EmailAddress = emailAddress ?? throw new System.ArgumentNullException( nameof( emailAddress));

			this.EncryptionAlgorithm = encryptionAlgorithm;

			this.HashAlgorithmm = hashAlgorithmm;

			Certificate = certificate;

			PreferredTechnology = preferredTechnology;

			this.Timestamp = Stopwatch.GetTimestamp();

			this.SymmetricEncryptionPassword = symmetricEncryptionPassword;
		}

		public Brarebex.EvdaDor.Security.KeyManagement.KeyStoreId Id { get; private set; }

		public Brarebex.Security.Cryptography.Keys.EncryptionAlgorithm EncryptionAlgorithm { get; private set; }

		public Brarebex.EvdaDor.Security.KeyManagement.KeyStoreCertificateInfo Certificate { get; private set; }

		public Brarebex.EvdaDor.Security.KeyManagement.CryptographicTechnologyPreference PreferredTechnology { get; set; }

		public Brarebex.Security.Cryptography.Keys.MessageIntegrityCheckAlgorithm HashAlgorithmm { get; private set; }

		public Brarebex.Net.EmailAddress EmailAddress { get; private set; }

		public long Timestamp { get; private set; }

		public string SymmetricEncryptionPassword { get; set; }

	}

	[System.Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.GatewayRole | ReplicationTargetRoles.IntranetRole)]
	public class PartnerSettingsRemovedReplicationArtefact : ReplicationArtifact
	{
		public string Domain { get; private set; }

		public string LocalPart { get; private set; }

		public PartnerSettingsRemovedReplicationArtefact(string domain, string localPart = null)
		{
			this.Domain = domain;

			this.LocalPart = localPart;
		}

	}

	[System.Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
	public class PartnerSettingsAlignmentReplicationArtefact : ReplicationArtifact
	{
		public EvdaDor.Security.Cryptography.PartnerSettingsHashCoverage HashCoverage { get; private set; }

		public System.Collections.Generic.IEnumerable<PartnerStatus> Status { get; private set; }

		public PartnerSettingsAlignmentReplicationArtefact(System.Collections.Generic.IEnumerable<PartnerStatus> status, EvdaDor.Security.Cryptography.PartnerSettingsHashCoverage hashCoverage)
		{
			this.HashCoverage = hashCoverage;

			this.Status = status.MaterializeIfRequired();
		}

	}

	[System.Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.GatewayRole | ReplicationTargetRoles.IntranetRole | ReplicationTargetRoles.WebPortal, ReplicationPriority = ReplicationPriority.High)]
	public class PartnerSettingsUpdatedReplicationArtefact : ReplicationArtifact
	{
		public Brarebex.Net.EmailAddress EmailAddress { get; }

		public System.Nullable<Brarebex.EvdaDor.Security.KeyManagement.CryptographicTechnologyPreference> PreferredTechnology { get; }

		[System.ObsoleteAttribute("Use SymmetricEncryptionPasswordEncrypted")]
		public string SymmetricEncryptionPassword { get; }

		public byte[] SymmetricEncryptionPasswordEncrypted { get; }

		public System.Nullable<bool> AreAlgorithmsPinned { get; }

		public System.Nullable<Brarebex.Security.Cryptography.Keys.MessageIntegrityCheckAlgorithm> SignatureAlgorithm { get; }

		public System.Nullable<Brarebex.EvdaDor.Security.KeyManagement.RsaSignaturePadding> SignaturePaddingAlgorithm { get; }

		public System.Nullable<Brarebex.Security.Cryptography.Keys.EncryptionAlgorithm> EncryptionAlgorithm { get; }

		public System.Nullable<Brarebex.EvdaDor.Security.KeyManagement.RsaEncryptionPadding> EncryptionPaddingAlgorithm { get; }

		public string InboundContentFilterSet { get; }

		public string OutboundContentFilterSet { get; }

		public EvdaDor.WebServices.UrlProtectionSettings UrlProtection { get; }

		public PartnerSettingsUpdatedReplicationArtefact(Brarebex.Net.EmailAddress emailAddress, System.Nullable<Brarebex.EvdaDor.Security.KeyManagement.CryptographicTechnologyPreference> preferredTechnology, string symmetricEncryptionPassword, byte[] symmetricEncryptionPasswordEncrypted, System.Nullable<bool> areAlgorithmsPinned, System.Nullable<Brarebex.Security.Cryptography.Keys.MessageIntegrityCheckAlgorithm> signatureAlgorithm, System.Nullable<Brarebex.EvdaDor.Security.KeyManagement.RsaSignaturePadding> signaturePaddingAlgorithm, System.Nullable<Brarebex.Security.Cryptography.Keys.EncryptionAlgorithm> encryptionAlgorithm, System.Nullable<Brarebex.EvdaDor.Security.KeyManagement.RsaEncryptionPadding> encryptionPaddingAlgorithm, string inboundContentFilterSet, string outboundContentFilterSet, EvdaDor.WebServices.UrlProtectionSettings urlProtection)
		{
			this.EmailAddress = emailAddress;

			this.PreferredTechnology = preferredTechnology;

			this.SymmetricEncryptionPassword = symmetricEncryptionPassword;

			this.SymmetricEncryptionPasswordEncrypted = symmetricEncryptionPasswordEncrypted;

			this.AreAlgorithmsPinned = areAlgorithmsPinned;

			this.SignatureAlgorithm = signatureAlgorithm;

			this.SignaturePaddingAlgorithm = signaturePaddingAlgorithm;

			this.EncryptionAlgorithm = encryptionAlgorithm;

			this.EncryptionPaddingAlgorithm = encryptionPaddingAlgorithm;

			this.InboundContentFilterSet = inboundContentFilterSet;

			this.OutboundContentFilterSet = outboundContentFilterSet;

			this.UrlProtection = urlProtection ?? new EvdaDor.WebServices.UrlProtectionSettings();
		}

	}

	[System.Serializable]
	public class PartnerStatus
	{
		public Brarebex.Net.EmailAddress Address { get; private set; }

		public long SettingsHash { get; private set; }

		public PartnerStatus(Brarebex.Net.EmailAddress address, long settingsHash)
		{
			this.Address = address;

			this.SettingsHash = settingsHash;
		}
	}
}
