namespace Brarebex.EvdaDor.ServiceConfiguration
{
    /// <summary>
    /// Defines a facet that allows to manage the configuration of EvdaDor's content filtering.
    /// </summary>
    public interface IContentFilterManagementService
    {
        /// <summary>
        /// Gets a facet to manage content filters.
        /// </summary>
        IContentFilterSetCollection Sets { get; }

        /// <summary>
        /// Gets a facet to manage actions that filtered mails can be subject to.
        /// </summary>
        IContentFilterActionCollection Actions { get; }
    }
}
