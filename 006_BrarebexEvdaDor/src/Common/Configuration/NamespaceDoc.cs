namespace Brarebex.EvdaDor.Common.Configuration
{
	/// <summary>
	/// Configuration types shared by the EvdaDor services.
	/// </summary>
	/// <remarks>
	/// Holds the documentation of the namespace (Sandcastle convention); it has no members.
	/// </remarks>
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal static class NamespaceDoc
	{
	}
}
