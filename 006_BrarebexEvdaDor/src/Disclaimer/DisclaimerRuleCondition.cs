/*
 * Base for rule conditions; each subclass decides from the evaluation context whether it matches.
 */
using Brarebex.EvdaDor.Disclaimer;
using Brarebex.EvdaDor.Serialization;

namespace Brarebex.EvdaDor.Disclaimer
{
	[JsonTypeInformation]
	public abstract class DisclaimerRuleCondition
	{
		public abstract bool IsMatch(IDisclaimerRuleEvaluationContext context);
	}
}
