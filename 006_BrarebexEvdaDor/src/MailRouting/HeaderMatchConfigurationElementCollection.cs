using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The header values a mail is matched against, keyed by header name and value; <see cref="ComparisonMode"/>
	/// tells how the matches are combined.
	/// </summary>
	[ConfigurationCollection(typeof(HeaderMatchConfigurationElement), AddItemName = "headerMatch")]
	public sealed class HeaderMatchConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<HeaderMatchConfigurationElement, string>
	{
		/// <summary>
		/// Gets or sets how the matches are combined.
		/// </summary>
		[ConfigurationProperty("comparisonMode")]
		public HeaderMatchComparisonMode ComparisonMode
		{
			get { return (HeaderMatchComparisonMode)this["comparisonMode"]; }
			set { this["comparisonMode"] = value; }
		}

		/// <inheritdoc />
		protected override object GetElementKey([NotNull] HeaderMatchConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.HeaderName + ":" + element.Value;
		}
	}
}
