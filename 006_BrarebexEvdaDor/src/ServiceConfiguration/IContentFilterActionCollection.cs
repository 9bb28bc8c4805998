namespace Brarebex.EvdaDor.ServiceConfiguration
{
	/// <summary>
	/// Defines a facet to manage the actions that filtered mails can be subject to.
	/// The service implementing it is not in this repository, so no member is used yet.
	/// </summary>
	public interface IContentFilterActionCollection
	{
	}
}
