using System.Collections.Generic;

namespace Brarebex.EvdaDor.Legal
{
	/// <summary>
	/// Tells De-Mail and E-Postbrief addresses and domains, and keeps the list of De-Mail domains.
	/// </summary>
	public interface ILegallyCompliantMailService
	{
		bool IsCompliantAddressOrDomain(string address);

		bool IsDeMailAddressOrDomain(string address);

		bool IsEpostAddressOrDomain(string address);

		void RegisterDeMailDomains(IEnumerable<string> domains);
	}
}
