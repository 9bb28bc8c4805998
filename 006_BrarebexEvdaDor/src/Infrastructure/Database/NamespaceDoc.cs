namespace Brarebex.EvdaDor.Infrastructure.Database
{
	/// <summary>
	/// Holds the database access of the infrastructure.
	/// </summary>
	/// <remarks>
	/// Holds the documentation of the namespace (Sandcastle convention); it has no members.
	/// </remarks>
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal static class NamespaceDoc
	{
	}
}
