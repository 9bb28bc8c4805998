/*
 * Matches when the message's sent time lies within an optional range with inclusive bounds. A null
 * From or To leaves that side open, so with both null every message matches.
 */
using System;
using Brarebex.EvdaDor.Disclaimer;

namespace Brarebex.EvdaDor.Disclaimer
{
	public class DateRangeCondition : DisclaimerRuleCondition
	{
		public DateRangeCondition(DateTime? from, DateTime? to)
		{
			From = from;
			To = to;
		}

		public DateTime? From { get; }

		public DateTime? To { get; }

		public override bool IsMatch(IDisclaimerRuleEvaluationContext context)
		{
			context.Trace.Verbose("Matching for date between {0} and {1}", From, To);
			DateTime sent = context.DateSent;

			// A sent time equal to From passes, because only a From later than the sent time
			// rejects the message.
			if (From != null && From > sent)
			{
				context.Trace.Verbose("{0} > {1}.. no match.", From, sent);
				return false;
			}

			if (To != null && To < sent)
			{
				context.Trace.Verbose("{0} < {1}.. no match.", To, sent);
				return false;
			}

			context.Trace.Verbose("Date range matches.");
			return true;
		}
	}
}
