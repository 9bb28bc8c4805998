// Plain stand-in for the URL classification service: the categories its callers check.
namespace Brarebex.EvdaDor.Cyren
{
	/// <summary>
	/// A category of a web site.
	/// </summary>
	public enum UrlClassificationCategory
	{
		Malware,

		Spamware,

		SuspiciousWebsite
	}
}
