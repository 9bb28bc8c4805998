/*
 * A mail processing rule: its identity, ordering index, filters for IP and address, the validation
 * action, and switches for content filtering, trust level, reports and encryption.
 */
using System;
using System.Runtime.Serialization;
using Brarebex.EvdaDor.MailValidation;

namespace Brarebex.EvdaDor.WebServices.Rules
{
	[Serializable]
	[KnownType(typeof(RuleAction))]
	[KnownType(typeof(IPFilter))]
	[KnownType(typeof(AddressFilter))]
	public sealed class Rule
	{
		public Guid Id { get; set; }

		public bool Active { get; set; }

		public string Remarks { get; set; }

		public string FriendlyName { get; set; }

		public int Index { get; set; }

		public RuleAction Validation { get; set; }

		public IPFilter IPFilter { get; set; }

		public AddressFilter AddressFilter { get; set; }

		public bool IsContentFilteringEnabled { get; set; }

		public bool IsLevelOfTrustEnabled { get; set; }

		public bool IsValidationReportEnabled { get; set; }

		public PolicyFailureHandling PolicyFailureHandling { get; set; }

		public bool IsContentEncryptionRequired { get; set; }

		/// <summary>
		/// Creates every nested part so a new rule can be edited at once without null checks.
		/// </summary>
		public Rule()
		{
			Validation = new RuleAction();
			IPFilter   = new IPFilter();
			AddressFilter = new AddressFilter();

			// Defaults: inactive, empty identifier and texts, index 1, filtering, trust level and
			// reports on, policy failures ignored; IsContentEncryptionRequired stays false.
			Id                        = Guid.Empty;
			Active                    = false;
			IsContentFilteringEnabled = true;
			IsLevelOfTrustEnabled     = true;
			Remarks                   = string.Empty;
			FriendlyName              = string.Empty;
			IsValidationReportEnabled = true;
			Index                     = 1;
			PolicyFailureHandling     = PolicyFailureHandling.Ignore;
		}

		/// <summary>
		/// Runs the defaults first and then replaces only the index, so new Rule(5) has Index 5 and
		/// all other defaults.
		/// </summary>
		public Rule(int index) : this()
		{
			Index = index;
		}
	}
}
