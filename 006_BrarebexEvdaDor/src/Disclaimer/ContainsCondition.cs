/*
 * Matches a disclaimer rule when the part of a message chosen by Target contains, starts with,
 * ends with or equals any of the configured terms. It uses the base class's regex test and writes
 * each attempt and its result to the context trace.
 */
using System.Collections.Generic;
using System;
using Brarebex.EvdaDor.Disclaimer;

namespace Brarebex.EvdaDor.Disclaimer
{
	public sealed class ContainsCondition : ContainsConditionBase
	{
		public ContainsCondition(MatchType matchType, IEnumerable<string> matches, MatchTarget target, bool isCaseSensitive) : base(matchType, matches, isCaseSensitive)
		{
			Target = target;
		}

		public MatchTarget Target { get; }

		public override bool IsMatch(IDisclaimerRuleEvaluationContext context)
		{
			context.Trace.Verbose("Matching Contains for {0}; Matches: {1}.", Target, Matches.Join(", "));
			bool isMatch;
			switch (Target)
			{
				case MatchTarget.Body:
					// Either body form is enough: the HTML body is only tested when the text body
					// did not match.
					isMatch = IsMatch(context.TextBody) || IsMatch(context.HtmlBody);
					break;
				case MatchTarget.Subject:
					isMatch = IsMatch(context.Subject);
					break;
				case MatchTarget.Sender:
					isMatch = IsMatch(context.Sender.Address);
					break;
				case MatchTarget.Recipient:
					isMatch = IsMatch(context.Recipient.Address);
					break;
				default:
					throw new InvalidOperationException($"The target {Target} is invalid.");
			}

			context.Trace.Verbose("Match: {0}", isMatch);
			return isMatch;
		}
	}
}
