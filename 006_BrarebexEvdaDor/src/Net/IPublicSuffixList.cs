using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net
{
	/// <summary>
	/// Tells the organizational (registrable) domain of a name by the Public Suffix List.
	/// </summary>
	public interface IPublicSuffixList
	{
		/// <summary>
		/// Gets the organizational domain of <paramref name="domain"/>: its public suffix plus one label.
		/// </summary>
		/// <param name="domain">The name to look at.</param>
		/// <param name="allowInvalidTlds"><c>true</c> to treat a top level domain the list does not know as a public suffix.</param>
		/// <returns>The organizational domain, or <c>null</c> when the name is a public suffix itself or its top level domain is unknown.</returns>
		[CanBeNull]
		string GetOrganizationalDomainOrNull([NotNull] string domain, bool allowInvalidTlds = true);
	}
}
