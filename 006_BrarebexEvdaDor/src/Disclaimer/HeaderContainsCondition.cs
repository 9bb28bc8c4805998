using System.Collections.Generic;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// Represents a rule condition in which the content of a header is checked for expressions.
	/// </summary>
	public sealed class HeaderContainsCondition : ContainsConditionBase
	{
		/// <summary>
		/// Gets the name of the header.
		/// </summary>
		public string HeaderName { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="HeaderContainsCondition"/> class.
		/// </summary>
		/// <param name="matchType">Type of the match.</param>
		/// <param name="matches">The matches.</param>
		/// <param name="headerName">Name of the header.</param>
		/// <param name="isCaseSensitive">True if the contents of the header should be checked
		/// with case sensitivity.</param>
		public HeaderContainsCondition(MatchType matchType, IEnumerable<string> matches, string headerName, bool isCaseSensitive)
			: base(matchType, matches, isCaseSensitive)
		{
			// The name is passed as given to the context's header lookup; no normalisation happens
			// here.
			HeaderName = headerName;
		}

		/// <summary>
		/// Checks whether the condition has to be fired for the given rule context.
		/// </summary>
		/// <param name="context">The rule context.</param>
		/// <returns>This method returns true if the rule has to be applied.</returns>
		public override bool IsMatch(IDisclaimerRuleEvaluationContext context)
		{
			// A missing header never matches, whatever the match type. The short-circuit skips the
			// expression check in that case.
			bool result = context.TryGetHeaderValue(HeaderName, out var value) && IsMatch(value);

			context.Trace.Verbose("Matching header {0}. Result: {1}", HeaderName, result);

			return result;
		}
	}
}
