using System;
using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The limits the gateway applies to SMTP conversations.
	/// </summary>
	public sealed class SmtpProtocolConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the largest accepted message size in bytes, or <c>null</c> for no limit.
		/// </summary>
		[ConfigurationProperty("maximumMessageSize", DefaultValue = null)]
		[TypeConverter(typeof(NullableTypeConverter<long>))]
		public long? MaximumMessageSize
		{
			get { return (long?)this["maximumMessageSize"]; }
			set { this["maximumMessageSize"] = value; }
		}

		/// <summary>
		/// Gets or sets the largest number of recipients accepted per message, or <c>null</c> for no limit.
		/// </summary>
		[ConfigurationProperty("maximumRecipientsPerMessage", DefaultValue = null)]
		[TypeConverter(typeof(NullableTypeConverter<int>))]
		public int? MaximumRecipientsPerMessage
		{
			get { return (int?)this["maximumRecipientsPerMessage"]; }
			set { this["maximumRecipientsPerMessage"] = value; }
		}

		/// <summary>
		/// Gets or sets how long a connection may stay idle before it is closed.
		/// </summary>
		[ConfigurationProperty("connectionTimeout", DefaultValue = "00:10:00")]
		[TimeSpanValidator(MinValueString = "00:00:00")]
		public TimeSpan ConnectionTimeout
		{
			get { return (TimeSpan)this["connectionTimeout"]; }
			set { this["connectionTimeout"] = value; }
		}
	}
}
