namespace Brarebex.EvdaDor.Compatibility
{
	/// <summary>
	/// Types that let EvdaDor process mails of mail clients and servers that do not follow the RFCs.
	/// </summary>
	/// <remarks>
	/// Holds the documentation of the namespace (Sandcastle convention); it has no members.
	/// </remarks>
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal static class NamespaceDoc
	{
	}
}
