namespace Brarebex.EvdaDor.Cryptography.OpenPgp
{
	/// <summary>
	/// Types of OpenPGP (RFC 4880) that PGP/MIME (RFC 3156) and inline PGP mails are made of.
	/// </summary>
	/// <remarks>
	/// Holds the documentation of the namespace (Sandcastle convention); it has no members.
	/// </remarks>
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal static class NamespaceDoc
	{
	}
}
