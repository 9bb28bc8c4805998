using System;
using System.Configuration;

using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.MailValidation.Extensibility;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A rule that decides how the mails it applies to are processed: which senders and recipients
	/// it applies to, what is checked and what happens to a mail that fails.
	/// </summary>
	public sealed class RuleConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the id of the rule.
		/// </summary>
		[ConfigurationProperty("id", IsRequired = true, IsKey = true)]
		public Guid Id
		{
			get { return (Guid)this["id"]; }
			set { this["id"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the rule is applied.
		/// </summary>
		[ConfigurationProperty("active", DefaultValue = false)]
		public bool Active
		{
			get { return (bool)this["active"]; }
			set { this["active"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the rule shown to the administrator.
		/// </summary>
		[ConfigurationProperty("friendlyName", DefaultValue = "")]
		public string FriendlyName
		{
			get { return (string)this["friendlyName"]; }
			set { this["friendlyName"] = value; }
		}

		/// <summary>
		/// Gets or sets the remarks of the administrator.
		/// </summary>
		[ConfigurationProperty("remarks", DefaultValue = "")]
		public string Remarks
		{
			get { return (string)this["remarks"]; }
			set { this["remarks"] = value; }
		}

		/// <summary>
		/// Gets or sets the position of the rule; rules are applied in this order.
		/// </summary>
		[ConfigurationProperty("index", DefaultValue = 1)]
		public int Index
		{
			get { return (int)this["index"]; }
			set { this["index"] = value; }
		}

		/// <summary>
		/// Gets or sets which senders the rule applies to.
		/// </summary>
		[ConfigurationProperty("senderType", DefaultValue = AddressFilterType.Any)]
		public AddressFilterType SenderType
		{
			get { return (AddressFilterType)this["senderType"]; }
			set { this["senderType"] = value; }
		}

		/// <summary>
		/// Gets or sets which recipients the rule applies to.
		/// </summary>
		[ConfigurationProperty("recipientType", DefaultValue = AddressFilterType.Any)]
		public AddressFilterType RecipientType
		{
			get { return (AddressFilterType)this["recipientType"]; }
			set { this["recipientType"] = value; }
		}

		/// <summary>
		/// Gets or sets the spam confidence level from which on a mail is rejected; 0 turns the check off.
		/// </summary>
		[ConfigurationProperty("sclRejectionThreshold", DefaultValue = 0)]
		[IntegerValidator(MinValue = 0)]
		public int SclRejectionThreshold
		{
			get { return (int)this["sclRejectionThreshold"]; }
			set { this["sclRejectionThreshold"] = value; }
		}

		/// <summary>
		/// Gets or sets what happens to a mail the rule applies to.
		/// </summary>
		[ConfigurationProperty("processingType", DefaultValue = MailProcessingType.Pass)]
		public MailProcessingType ProcessingType
		{
			get { return (MailProcessingType)this["processingType"]; }
			set { this["processingType"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the content filters are applied.
		/// </summary>
		[ConfigurationProperty("isContentFilteringEnabled", DefaultValue = true)]
		public bool IsContentFilteringEnabled
		{
			get { return (bool)this["isContentFilteringEnabled"]; }
			set { this["isContentFilteringEnabled"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the level of trust of the sender is checked.
		/// </summary>
		[ConfigurationProperty("isLevelOfTrustEnabled", DefaultValue = true)]
		public bool IsLevelOfTrustEnabled
		{
			get { return (bool)this["isLevelOfTrustEnabled"]; }
			set { this["isLevelOfTrustEnabled"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether a validation report is added to the mail.
		/// </summary>
		[ConfigurationProperty("isValidationReportEnabled", DefaultValue = true)]
		public bool IsValidationReportEnabled
		{
			get { return (bool)this["isValidationReportEnabled"]; }
			set { this["isValidationReportEnabled"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the mail must be encrypted.
		/// </summary>
		[ConfigurationProperty("isContentEncryptionRequired", DefaultValue = false)]
		public bool IsContentEncryptionRequired
		{
			get { return (bool)this["isContentEncryptionRequired"]; }
			set { this["isContentEncryptionRequired"] = value; }
		}

		/// <summary>
		/// Gets or sets what happens to a mail that fails a policy of the rule.
		/// </summary>
		[ConfigurationProperty("policyFailureHandling", DefaultValue = PolicyFailureHandling.Ignore)]
		public PolicyFailureHandling PolicyFailureHandling
		{
			get { return (PolicyFailureHandling)this["policyFailureHandling"]; }
			set { this["policyFailureHandling"] = value; }
		}
	}
}
