using System;

using InfiniTec.Diagnostics;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// The parts of a mail and its sender that disclaimer rule conditions check.
	/// </summary>
	public interface IDisclaimerRuleEvaluationContext
	{
		EmailAddress Sender { get; }

		EmailAddress Recipient { get; }

		Trace Trace { get; }

		string Subject { get; }

		string HtmlBody { get; }

		string TextBody { get; }

		DateTime DateSent { get; }

		/// <summary>
		/// Gets the settings of the sender.
		/// </summary>
		IUserSettings UserSettings { get; }

		/// <summary>
		/// Gets the value of a header; <c>false</c> when the mail has no such header.
		/// </summary>
		bool TryGetHeaderValue(string name, out string value);
	}
}
