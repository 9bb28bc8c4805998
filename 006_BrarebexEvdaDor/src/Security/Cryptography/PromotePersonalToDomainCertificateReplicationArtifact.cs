using System;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// Tells the other roles that a personal key of an address became the key of its domain.
	/// </summary>
	[Serializable]
	public sealed class PromotePersonalToDomainCertificateReplicationArtifact : KeyStoreKeyReplicationArtefact
	{
		public PromotePersonalToDomainCertificateReplicationArtifact([NotNull] EmailAddress address, [NotNull] string thumbprint, KeyType keyType, KeyStoreId keyStoreId)
			: base(address, thumbprint, keyStoreId)
		{
			KeyType = keyType;
		}

		public KeyType KeyType { get; }
	}
}
