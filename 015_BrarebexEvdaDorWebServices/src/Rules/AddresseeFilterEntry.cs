using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.WebServices.Rules
{
	/// <summary>
	/// A sender or recipient pattern of an address filter. Either part may be "*", which matches
	/// any local part or any domain.
	/// </summary>
	[Serializable]
	public class AddresseeFilterEntry
	{
		public const string Wildcard = "*";

		public AddresseeFilterEntry([NotNull] string localPart, [NotNull] string domain)
		{
			LocalPart = localPart ?? throw new ArgumentNullException(nameof(localPart));
			Domain = domain ?? throw new ArgumentNullException(nameof(domain));
		}

		public string LocalPart { get; set; }

		public string Domain { get; set; }

		public override string ToString() => (LocalPart ?? Wildcard) + "@" + (Domain ?? Wildcard);
	}
}
