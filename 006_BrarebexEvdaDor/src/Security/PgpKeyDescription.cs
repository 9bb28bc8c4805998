using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The description of a PGP key: its identities, footprint, validity, subkeys (the primary key first) and the
	/// key ids of those who signed its user ids.
	/// </summary>
	public sealed class PgpKeyDescription : IEquatable<PgpKeyDescription>
	{
		/// <summary>
		/// The description of a key ring without keys.
		/// </summary>
		public static readonly PgpKeyDescription Empty = new PgpKeyDescription(null, null, false, DateTime.MinValue, null,
			Enumerable.Empty<PgpSubkeyDescription>(), Enumerable.Empty<EmailAddressWithDisplayName>(), Enumerable.Empty<string>());

		public PgpKeyDescription(EmailAddressWithDisplayName identity, string footprint, bool hasPrivateKey, DateTime validFrom, DateTime? validTo,
			[NotNull] IEnumerable<PgpSubkeyDescription> pgpKeySummaries, [NotNull] IEnumerable<EmailAddressWithDisplayName> additionalIdentities,
			[NotNull] IEnumerable<string> signerFootprints)
		{
			Identity = identity;
			Footprint = footprint;
			HasPrivateKey = hasPrivateKey;
			ValidFrom = validFrom;
			ValidTo = validTo;
			PgpKeySummaries = pgpKeySummaries.ToList();
			AdditionalIdentities = additionalIdentities.ToList();
			SignerFootprints = signerFootprints.ToList();
		}

		/// <summary>
		/// Gets the primary identity (the first user id).
		/// </summary>
		public EmailAddressWithDisplayName Identity { get; }

		/// <summary>
		/// Gets the fingerprint of the primary key as upper-case hexadecimal digits.
		/// </summary>
		public string Footprint { get; }

		public bool HasPrivateKey { get; }

		/// <summary>
		/// Gets the creation time of the key (local time).
		/// </summary>
		public DateTime ValidFrom { get; }

		/// <summary>
		/// Gets the expiry of the key (local time), or <see langword="null" /> if it does not expire.
		/// </summary>
		public DateTime? ValidTo { get; }

		/// <summary>
		/// Gets the primary key and the subkeys, the primary key first.
		/// </summary>
		public IReadOnlyList<PgpSubkeyDescription> PgpKeySummaries { get; }

		/// <summary>
		/// Gets the identities of the other user ids.
		/// </summary>
		public IReadOnlyList<EmailAddressWithDisplayName> AdditionalIdentities { get; }

		/// <summary>
		/// Gets the primary identity followed by the additional ones.
		/// </summary>
		public IEnumerable<EmailAddressWithDisplayName> AllIdentities => (Identity == null ? Enumerable.Empty<EmailAddressWithDisplayName>() : new[] { Identity }).Concat(AdditionalIdentities);

		/// <summary>
		/// Gets the key ids (hexadecimal) of the keys that signed the user ids, each once.
		/// </summary>
		public IReadOnlyList<string> SignerFootprints { get; }

		public bool Equals(PgpKeyDescription other)
		{
			if (other == null)
			{
				return false;
			}

			return Equals(Identity, other.Identity) && string.Equals(Footprint, other.Footprint, StringComparison.OrdinalIgnoreCase)
				   && HasPrivateKey == other.HasPrivateKey && ValidFrom == other.ValidFrom && ValidTo == other.ValidTo
				   && PgpKeySummaries.SequenceEqual(other.PgpKeySummaries) && AdditionalIdentities.SequenceEqual(other.AdditionalIdentities)
				   && SignerFootprints.SequenceEqual(other.SignerFootprints);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as PgpKeyDescription);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(Footprint ?? string.Empty);
		}
	}
}
