namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// One name of the subject alternative name extension of a certificate.
	/// </summary>
	public interface ISubjectAlternativeName
	{
		/// <summary>
		/// Gets the kind of the name as the general name tag of RFC 5280 (1: rfc822Name, 2: dNSName, 6: URI, 7: iPAddress ...).
		/// </summary>
		int Type { get; }

		/// <summary>
		/// Gets the name as text.
		/// </summary>
		string Value { get; }
	}
}
