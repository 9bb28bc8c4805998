namespace Brarebex.EvdaDor.Cryptography.Cms
{
	/// <summary>
	/// Types of the Cryptographic Message Syntax (RFC 5652) that S/MIME signed and encrypted mails are made of.
	/// </summary>
	/// <remarks>
	/// Holds the documentation of the namespace (Sandcastle convention); it has no members.
	/// </remarks>
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal static class NamespaceDoc
	{
	}
}
