using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A condition of a content filter entry. A file meets it when it meets every part that is set:
	/// the file name pattern, the size range and one of the media types.
	/// </summary>
	public sealed class ContentFilterEntryConditionConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the position of the condition in its entry; 0 when not given (as in the entry the upgrade to 13.1 adds).
		/// </summary>
		[ConfigurationProperty("index", IsKey = true)]
		public int Index
		{
			get { return (int)this["index"]; }
			set { this["index"] = value; }
		}

		/// <summary>
		/// Gets or sets the pattern the file name is matched with, for example <c>*.exe</c>; empty for any name.
		/// </summary>
		[ConfigurationProperty("fileName")]
		public string FileName
		{
			get { return (string)this["fileName"]; }
			set { this["fileName"] = value; }
		}

		/// <summary>
		/// Gets or sets the smallest size in bytes a file must have, or <c>null</c> for none.
		/// </summary>
		[ConfigurationProperty("minimumSize", DefaultValue = null)]
		[TypeConverter(typeof(NullableTypeConverter<long>))]
		public long? MinimumSize
		{
			get { return (long?)this["minimumSize"]; }
			set { this["minimumSize"] = value; }
		}

		/// <summary>
		/// Gets or sets the largest size in bytes a file may have, or <c>null</c> for none.
		/// </summary>
		[ConfigurationProperty("maximumSize", DefaultValue = null)]
		[TypeConverter(typeof(NullableTypeConverter<long>))]
		public long? MaximumSize
		{
			get { return (long?)this["maximumSize"]; }
			set { this["maximumSize"] = value; }
		}

		/// <summary>
		/// Gets the media types of which a file must be one; empty for any type.
		/// </summary>
		[ConfigurationProperty("contentTypes")]
		public ContentTypeConfigurationElementCollection ContentTypes => (ContentTypeConfigurationElementCollection)this["contentTypes"];
	}
}
