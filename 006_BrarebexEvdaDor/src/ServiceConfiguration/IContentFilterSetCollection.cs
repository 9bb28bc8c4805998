namespace Brarebex.EvdaDor.ServiceConfiguration
{
	/// <summary>
	/// Defines a facet to manage the content filter sets of the configuration.
	/// The service implementing it is not in this repository, so no member is used yet.
	/// </summary>
	public interface IContentFilterSetCollection
	{
	}
}
