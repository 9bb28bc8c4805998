namespace Brarebex.EvdaDor.Common
{
	/// <summary>
	/// Types shared by the EvdaDor services (gateway, intranet server, Web Portal).
	/// </summary>
	/// <remarks>
	/// Holds the documentation of the namespace (Sandcastle convention); it has no members.
	/// </remarks>
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal static class NamespaceDoc
	{
	}
}
