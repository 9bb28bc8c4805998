namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// An archive profile of a d.3 archive.
	/// </summary>
	public sealed class D3ArchiveProfileConfigurationElement : CompleteArchiveProfileConfigurationElement
	{
	}
}
