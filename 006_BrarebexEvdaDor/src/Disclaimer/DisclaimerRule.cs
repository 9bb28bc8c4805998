/*
 * Describes one disclaimer rule: its name, position, enabled state, insertion strategy, template,
 * and the condition and exception lists that are evaluated against a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Disclaimer
{
	[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
	public class DisclaimerRule
	{
		public DisclaimerRule(string name, int? templateId, int index, bool isEnabled, IEnumerable<DisclaimerRuleCondition> conditions, IEnumerable<DisclaimerRuleCondition> exceptions, bool stopProcessingMoreRules,
			InsertionStrategy insertionStrategy)
		{
			Name = name;
			Index = index;
			IsEnabled = isEnabled;
			InsertionStrategy = insertionStrategy;
			// Null condition or exception lists become empty sequences, so later code can
			// enumerate them without null checks.
			Conditions = conditions ?? Enumerable.Empty<DisclaimerRuleCondition>();
			StopProcessingMoreRules = stopProcessingMoreRules;
			TemplateId = templateId;
			Exceptions = exceptions ?? Enumerable.Empty<DisclaimerRuleCondition>();
		}

		public string Name { get; }

		public int Index { get; private set; }

		public bool IsEnabled { get; }

		public bool StopProcessingMoreRules { get; }

		public InsertionStrategy InsertionStrategy { get; }

		public int? TemplateId { get; set; }

		public IEnumerable<DisclaimerRuleCondition> Conditions { get; }

		public IEnumerable<DisclaimerRuleCondition> Exceptions { get; }

		public void UpdateIndex(int index)
		{
			Index = index;
		}

		/// <summary>
		/// Clears TemplateId without keeping it anywhere; the caller must hold on to the value and
		/// hand it back through RestoreFromDatabase.
		/// </summary>
		public void PrepareForDatabase()
		{
			TemplateId = null;
		}

		public void RestoreFromDatabase(int? templateId)
		{
			TemplateId = templateId;
		}
	}
}
