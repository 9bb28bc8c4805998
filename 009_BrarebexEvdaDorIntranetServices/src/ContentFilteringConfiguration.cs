using System;
using System.Collections.Generic;

using Brarebex.EvdaDor.MailValidation;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents the content filter configuration.
	/// </summary>
	[Serializable]
	public class ContentFilteringConfiguration
	{
		/// <summary>
		/// Gets or sets the list of all defined content filter sets that are used to a specific rule.
		/// </summary>
		/// <value>The content filtering rules.</value>
		public IList<ContentFilterSet> ContentFilterSets { get; set; }

		/// <summary>
		/// Gets or sets the prefix that used for inbound mails.
		/// </summary>
		/// <value>
		/// The prefix for mails.
		/// </value>
		public string PrefixForInboundMails { get; set; }

		/// <summary>
		/// Gets or sets the prefix that used for outbound mails.
		/// </summary>
		/// <value>
		/// The prefix for mails.
		/// </value>
		public string PrefixForOutboundMails { get; set; }
	}
}
