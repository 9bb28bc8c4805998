namespace Brarebex.EvdaDor.Common.Mail
{
	/// <summary>
	/// Types shared by the EvdaDor services for mails they create themselves (notifications, reports).
	/// </summary>
	/// <remarks>
	/// Holds the documentation of the namespace (Sandcastle convention); it has no members.
	/// </remarks>
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal static class NamespaceDoc
	{
	}
}
