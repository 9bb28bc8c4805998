using System.Collections.Generic;
using System.Threading.Tasks;

using Brarebex.EvdaDor.Configuration;
using Brarebex.Net;

namespace Brarebex.EvdaDor.ServiceConfiguration
{
	/// <summary>
	/// Gives the configured content filter set of a sender or recipient and the actions a set names.
	/// </summary>
	public interface IContentFilterConfigurationService
	{
		/// <summary>
		/// Gets the set for mails the address sends.
		/// </summary>
		Task<ContentFilterSetConfigurationElement> GetConfigurationForSenderAsync(EmailAddress address);

		/// <summary>
		/// Gets the set for mails the address receives.
		/// </summary>
		Task<ContentFilterSetConfigurationElement> GetConfigurationForRecipientAsync(EmailAddress address);

		/// <summary>
		/// Gets the actions the entries of the set name.
		/// </summary>
		Task<IEnumerable<ContentFilterActionConfigurationElement>> GetContentFilterActionsAsync(ContentFilterSetConfigurationElement contentFilterSet);
	}
}
