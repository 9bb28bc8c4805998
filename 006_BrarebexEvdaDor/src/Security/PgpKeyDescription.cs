// Smallest version written by helper "cert" so the certificate stores compile; the type belongs to "pgp" (PgpKey.cs).
using System;
using System.Collections.Generic;
using System.Linq;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Describes a PGP key: its primary identity, footprint, validity and subkeys.
	/// </summary>
	public class PgpKeyDescription
	{
		public static readonly PgpKeyDescription Empty = new PgpKeyDescription(EmailAddressWithDisplayName.Empty, string.Empty, false, DateTime.MinValue, null, Enumerable.Empty<PgpSubkeyDescription>(), Enumerable.Empty<EmailAddressWithDisplayName>());

		public PgpKeyDescription(EmailAddressWithDisplayName identity, string footprint, bool hasPrivateKey, DateTime validFrom, DateTime? validTo, IEnumerable<PgpSubkeyDescription> subkeys, IEnumerable<EmailAddressWithDisplayName> additionalIdentities)
		{
			Identity = identity;
			Footprint = footprint;
			HasPrivateKey = hasPrivateKey;
			ValidFrom = validFrom;
			ValidTo = validTo;
			PgpKeySummaries = subkeys.ToList();
			AdditionalIdentities = additionalIdentities.ToList();
		}

		public EmailAddressWithDisplayName Identity { get; }

		public string Footprint { get; }

		public bool HasPrivateKey { get; }

		public DateTime ValidFrom { get; }

		public DateTime? ValidTo { get; }

		public IReadOnlyList<PgpSubkeyDescription> PgpKeySummaries { get; }

		public IReadOnlyList<EmailAddressWithDisplayName> AdditionalIdentities { get; }

		/// <summary>
		/// Gets the primary identity followed by the additional ones.
		/// </summary>
		public IEnumerable<EmailAddressWithDisplayName> AllIdentities => new[] { Identity }.Concat(AdditionalIdentities);
	}
}
