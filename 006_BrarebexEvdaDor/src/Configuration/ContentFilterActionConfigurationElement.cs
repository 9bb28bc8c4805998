using System;
using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The base class of the content filter actions: an action is referred to by its name and may
	/// hold a mail until an administrator approves it.
	/// </summary>
	public abstract class ContentFilterActionConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the action.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether a mail is held until an administrator approves it.
		/// </summary>
		[ConfigurationProperty("requireAdministrativeApproval", DefaultValue = false)]
		public bool RequireAdministrativeApproval
		{
			get { return (bool)this["requireAdministrativeApproval"]; }
			set { this["requireAdministrativeApproval"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether an administrator is notified of a held mail.
		/// </summary>
		[ConfigurationProperty("sendAdministrativeApproval", DefaultValue = false)]
		public bool SendAdministrativeNotification
		{
			get { return (bool)this["sendAdministrativeApproval"]; }
			set { this["sendAdministrativeApproval"] = value; }
		}

		/// <summary>
		/// Gets or sets the time after which a held mail is approved without an administrator, or
		/// <c>null</c> if it waits for one.
		/// </summary>
		[ConfigurationProperty("autoApprovalThreshold", DefaultValue = null)]
		[TypeConverter(typeof(NullableTypeConverter<TimeSpan>))]
		[NullableTimeSpanValidator(MinValueString = "00:00:00")]
		public TimeSpan? AutoApproveThreshold
		{
			get { return (TimeSpan?)this["autoApprovalThreshold"]; }
			set { this["autoApprovalThreshold"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether Word documents are converted to PDF.
		/// </summary>
		[ConfigurationProperty("convertWordDocumentToPdf", DefaultValue = false)]
		public bool ConvertWordDocumentToPdf
		{
			get { return (bool)this["convertWordDocumentToPdf"]; }
			set { this["convertWordDocumentToPdf"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether Excel spreadsheets are converted to PDF.
		/// </summary>
		[ConfigurationProperty("convertExcelDocumentToPdf", DefaultValue = false)]
		public bool ConvertExcelDocumentToPdf
		{
			get { return (bool)this["convertExcelDocumentToPdf"]; }
			set { this["convertExcelDocumentToPdf"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether active content is removed from PDF documents.
		/// </summary>
		[ConfigurationProperty("removeActiveContentFromPdf", DefaultValue = false)]
		public bool RemoveActiveContentFromPdf
		{
			get { return (bool)this["removeActiveContentFromPdf"]; }
			set { this["removeActiveContentFromPdf"] = value; }
		}
	}
}
