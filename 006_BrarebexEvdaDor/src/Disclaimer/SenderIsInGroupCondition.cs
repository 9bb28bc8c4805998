using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// Represents a condition in which it is checked whether the sending user
	/// is in the specified groups.
	/// </summary>
	public class SenderIsInGroupCondition : DisclaimerRuleCondition
	{
		/// <summary>
		/// Gets a list of group identificators.
		/// </summary>
		public IEnumerable<string> GroupIds { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SenderIsInGroupCondition"/> class.
		/// </summary>
		/// <param name="groupIds">The group identifiers.</param>
		public SenderIsInGroupCondition(IEnumerable<string> groupIds)
		{
			// The sequence is stored as given and enumerated again on each evaluation.
			GroupIds = groupIds;
		}

		/// <summary>
		/// Checks whether the sending user is in one of the given groups.
		/// </summary>
		/// <param name="context">The rule context.</param>
		/// <returns>This method returns true if the sending user is in one of the specified groups.</returns>
		public override bool IsMatch(IDisclaimerRuleEvaluationContext context)
		{
			// Matches when any configured group is among the sender's groups, compared ignoring
			// case. An empty GroupIds never matches. Reading UserSettings triggers the lazy
			// settings lookup for the sender.
			bool result = GroupIds.Any(g => context.UserSettings.Groups.Contains(g, StringComparer.OrdinalIgnoreCase));

			context.Trace.Verbose("Matching if sender is in group {0}: {1}. (User is in the groups {2})", GroupIds.Join(", ", null), result, context.UserSettings.Groups.Join(", ", null));

			return result;
		}
	}
}
