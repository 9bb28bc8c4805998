namespace Brarebex.EvdaDor.Legal
{
	/// <summary>
	/// Tells the legally compliant mail (De-Mail, E-Post) addresses and domains.
	/// </summary>
	public interface ILegallyCompliantMailService
	{
		bool IsDeMailAddressOrDomain(string address);
	}
}
