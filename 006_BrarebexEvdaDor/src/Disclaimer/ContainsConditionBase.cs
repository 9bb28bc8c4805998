using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// Turns a list of literal terms into one regex that respects the match type and case setting.
	/// </summary>
	public abstract class ContainsConditionBase : DisclaimerRuleCondition
	{
		protected ContainsConditionBase(MatchType matchType, IEnumerable<string> matches, bool isCaseSensitive)
		{
			MatchType = matchType;
			Matches = matches;
			IsCaseSensitive = isCaseSensitive;
		}

		public MatchType MatchType { get; }
		public IEnumerable<string> Matches { get; }
		public bool IsCaseSensitive { get; }

		protected bool IsMatch(string input)
		{
			// Null or empty input never matches, even when ExactMatch is used with an empty term.
			if (input.IsNullOrEmpty())
				return false;

			var patternBuilder = new StringBuilder();

			// Depending on the match type the match can be anywhere inside the input or in the beginning and so on

			// For exact matches the searched value matches the entire input. for that we use pattern anchors (^ and $).
			// These anchors also allow us to do the same for exact ends or beginnings of a string.
			if (MatchType == MatchType.ExactMatch || MatchType == MatchType.StartsWith)
				patternBuilder.Append("^");

			// group the regex terms so the anchors apply to every alternative
			patternBuilder.Append("(?:");
			foreach (var match in Matches)
			{
				// Terms are escaped, so they always match literally.
				patternBuilder.Append(Regex.Escape(match));
				patternBuilder.Append("|");
			}

			// Removes the trailing "|"; with "a" and "b" the group becomes "(?:a|b)". With no
			// terms there is nothing to remove and the group stays empty.
			if (patternBuilder[patternBuilder.Length - 1] == '|')
				patternBuilder.Length--;
			patternBuilder.Append(")");

			// see above
			if (MatchType == MatchType.ExactMatch || MatchType == MatchType.EndsWith)
				patternBuilder.Append("$");

			var options = RegexOptions.CultureInvariant;
			if (!IsCaseSensitive)
				options |= RegexOptions.IgnoreCase;

			// The regex is rebuilt on every call.
			var regex = new Regex(patternBuilder.ToString(), options);
			var result = regex.IsMatch(input);
			return result;
		}
	}
}
