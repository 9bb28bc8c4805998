using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;
using Brarebex.EvdaDor.ServiceConfiguration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A named set of content filters: the limits that apply to a mail and the entries that decide
	/// what happens to its attachments.
	/// </summary>
	public sealed class ContentFilterSetConfigurationElement : ExportableConfigurationElement
	{
		/// <summary>
		/// Gets a new set named "Any" without entries or limits, which stands for no restriction.
		/// </summary>
		public static ContentFilterSetConfigurationElement Any => new ContentFilterSetConfigurationElement { Name = "Any" };

		/// <summary>
		/// Gets or sets the name of the set.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets or sets the largest mail size in bytes, or <c>null</c> for no limit.
		/// </summary>
		[ConfigurationProperty("maxMailSize", DefaultValue = null)]
		[TypeConverter(typeof(NullableTypeConverter<long>))]
		public long? MaxMailSize
		{
			get { return (long?)this["maxMailSize"]; }
			set { this["maxMailSize"] = value; }
		}

		/// <summary>
		/// Gets or sets the size in bytes above which attachments are uploaded to the Web Portal, or <c>null</c> for none.
		/// </summary>
		[ConfigurationProperty("autoUploadToWebPortalThreshold", DefaultValue = null)]
		[TypeConverter(typeof(NullableTypeConverter<long>))]
		public long? AutoUploadToWebPortalThreshold
		{
			get { return (long?)this["autoUploadToWebPortalThreshold"]; }
			set { this["autoUploadToWebPortalThreshold"] = value; }
		}

		/// <summary>
		/// Gets or sets which attachments above <see cref="AutoUploadToWebPortalThreshold"/> are uploaded to the Web Portal.
		/// </summary>
		[ConfigurationProperty("autoUploadToWebPortalStrategy", DefaultValue = WebPortalUploadStrategy.DoNotUpload)]
		public WebPortalUploadStrategy AutoUploadToWebPortalStrategy
		{
			get { return (WebPortalUploadStrategy)this["autoUploadToWebPortalStrategy"]; }
			set { this["autoUploadToWebPortalStrategy"] = value; }
		}

		/// <summary>
		/// Gets or sets the nesting depth of archives from which on a mail is rejected.
		/// </summary>
		[ConfigurationProperty("rejectNestedArchiveThreshold", DefaultValue = 3)]
		[IntegerValidator(MinValue = 0)]
		public int RejectNestedArchiveThreshold
		{
			get { return (int)this["rejectNestedArchiveThreshold"]; }
			set { this["rejectNestedArchiveThreshold"] = value; }
		}

		/// <summary>
		/// Gets the handling of password-protected archives earlier versions kept on the set (<c>Ignore</c>,
		/// <c>removeFromMail</c> or <c>rejectMail</c>); the upgrade to 13.1 turns it into the set's first entry and leaves it.
		/// </summary>
		[ConfigurationProperty("passwordProtectedArchiveHandling")]
		public string PasswordProtectedArchiveHandling => (string)this["passwordProtectedArchiveHandling"];

		/// <summary>
		/// Gets the entries of the set.
		/// </summary>
		[ConfigurationProperty("filterEntries")]
		public ContentFilterEntryConfigurationElementCollection FilterEntries => (ContentFilterEntryConfigurationElementCollection)this["filterEntries"];
	}
}
