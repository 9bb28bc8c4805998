using System.ComponentModel;
using System.Configuration;

using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The settings applied to users that have no settings of their own: the content filter sets
	/// of their inbound and outbound mails.
	/// </summary>
	public sealed class DefaultUserSettingsConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the content filter set applied to the mails users receive.
		/// </summary>
		[ConfigurationProperty("inboundContentFilterSet", DefaultValue = null)]
		[TypeConverter(typeof(ContentFilterSetReferenceConverter))]
		public ContentFilterSetReference InboundContentFilterSet
		{
			get { return (ContentFilterSetReference)this["inboundContentFilterSet"] ?? new ContentFilterSetReference { Type = ContentFilterSetType.BuildIn }; }
			set { this["inboundContentFilterSet"] = value; }
		}

		/// <summary>
		/// Gets or sets the content filter set applied to the mails users send.
		/// </summary>
		[ConfigurationProperty("outboundContentFilterSet", DefaultValue = null)]
		[TypeConverter(typeof(ContentFilterSetReferenceConverter))]
		public ContentFilterSetReference OutboundContentFilterSet
		{
			get { return (ContentFilterSetReference)this["outboundContentFilterSet"] ?? new ContentFilterSetReference { Type = ContentFilterSetType.BuildIn }; }
			set { this["outboundContentFilterSet"] = value; }
		}
	}
}
