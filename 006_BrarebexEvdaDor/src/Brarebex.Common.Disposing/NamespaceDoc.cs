namespace Brarebex.Common.Disposing
{
	/// <summary>
	/// Holds helpers for disposable objects.
	/// </summary>
	/// <remarks>
	/// Holds the documentation of the namespace (Sandcastle convention); it has no members.
	/// </remarks>
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal static class NamespaceDoc
	{
	}
}
