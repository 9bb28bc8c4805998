using System;

using JetBrains.Annotations;

using Brarebex.Net;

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

		public AddresseeFilterEntry()
		{
			LocalPart = Wildcard;
			Domain = Wildcard;
		}

		public AddresseeFilterEntry([NotNull] string localPart, [NotNull] string domain)
		{
			LocalPart = localPart ?? throw new ArgumentNullException(nameof(localPart));
			Domain = domain ?? throw new ArgumentNullException(nameof(domain));
		}

		public string LocalPart { get; set; }

		public string Domain { get; set; }

		/// <summary>
		/// Determines whether <paramref name="address"/> matches the pattern; both parts are
		/// compared ignoring case.
		/// </summary>
		public bool IsMatch([NotNull] EmailAddress address)
		{
			if (address == null)
			{
				throw new ArgumentNullException(nameof(address));
			}

			return IsPartMatch(LocalPart, address.LocalPart) && IsPartMatch(Domain, address.Domain);
		}

		private static bool IsPartMatch(string pattern, string value)
		{
			return string.IsNullOrEmpty(pattern) || pattern == Wildcard || string.Equals(pattern, value, StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString() => (LocalPart ?? Wildcard) + "@" + (Domain ?? Wildcard);
	}
}
