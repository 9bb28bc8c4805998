namespace Brarebex.Cryptography
{
	/// <summary>
	/// General cryptographic helper types shared by the Brarebex products.
	/// </summary>
	/// <remarks>
	/// Holds the documentation of the namespace (Sandcastle convention); it has no members.
	/// </remarks>
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal static class NamespaceDoc
	{
	}
}
