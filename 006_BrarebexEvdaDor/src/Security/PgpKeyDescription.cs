using System;
using System.Collections.Generic;
using System.Linq;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Describes an OpenPGP key: primary identity, footprint, validity, sub keys (the primary key
	/// first) and further identities. (Smallest version the key stores need.)
	/// </summary>
	public sealed class PgpKeyDescription
	{
		public PgpKeyDescription(EmailAddressWithDisplayName identity, string footprint, bool hasPrivateKey, DateTime validFrom, DateTime? validTo, IEnumerable<PgpSubkeyDescription> subkeys, IEnumerable<EmailAddressWithDisplayName> additionalIdentities)
		{
			Identity = identity;
			Footprint = footprint;
			HasPrivateKey = hasPrivateKey;
			ValidFrom = validFrom;
			ValidTo = validTo;
			PgpKeySummaries = subkeys?.ToList() ?? new List<PgpSubkeyDescription>();
			AdditionalIdentities = additionalIdentities?.ToList() ?? new List<EmailAddressWithDisplayName>();
		}

		public EmailAddressWithDisplayName Identity { get; }

		public string Footprint { get; }

		public bool HasPrivateKey { get; }

		public DateTime ValidFrom { get; }

		public DateTime? ValidTo { get; }

		public IReadOnlyList<PgpSubkeyDescription> PgpKeySummaries { get; }

		public IReadOnlyList<EmailAddressWithDisplayName> AdditionalIdentities { get; }
	}
}
