using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Security;

using Newtonsoft.Json;

namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// Represents a disclaimer rule supplemented by creation time and last modification time.
	/// </summary>
	[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
	public class DisclaimerRuleInfo : DisclaimerRule
	{
		/// <summary>
		/// Gets the id of the rule.
		/// </summary>
		public int Id { get; }

		/// <summary>
		/// Gets the creation date of the rule.
		/// </summary>
		public DateTime Created { get; }

		/// <summary>
		/// Gets the last modification date of the rule.
		/// </summary>
		public DateTime LastModified { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DisclaimerRuleInfo"/> class.
		/// </summary>
		/// <param name="id">The id of the rule.</param>
		/// <param name="name">The name of the rule.</param>
		/// <param name="templateId">The id of the template.</param>
		/// <param name="index">The index of the rule.</param>
		/// <param name="isEnabled">A value indicating whether the rule is enabled.</param>
		/// <param name="conditions">The rule conditions.</param>
		/// <param name="exceptions">The rule exceptions.</param>
		/// <param name="stopProcessingMoreRules">A value indicating whether subsequent rules are processed.</param>
		/// <param name="insertionStrategy">The strategy on how to insert the disclaimer into the mail.</param>
		/// <param name="created">The creation date of the rule.</param>
		/// <param name="lastModified">The last modification fo the rule.</param>
		[JsonConstructor]
		public DisclaimerRuleInfo(int id, string name, int? templateId, int index, bool isEnabled, IEnumerable<DisclaimerRuleCondition> conditions, IEnumerable<DisclaimerRuleCondition> exceptions, bool stopProcessingMoreRules, InsertionStrategy insertionStrategy, DateTime created, DateTime lastModified)
			: base(name, templateId, index, isEnabled, conditions, exceptions, stopProcessingMoreRules, insertionStrategy)
		{
			// Only Id, Created and LastModified are stored here; all rule fields go to the base
			// class. JSON deserialization uses this constructor, so its parameter names must match
			// the serialized property names.
			Id = id;
			Created = created;
			LastModified = lastModified;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DisclaimerRuleInfo"/> class.
		/// </summary>
		/// <param name="id">The id of the rule.</param>
		/// <param name="rule">The disclaimer rule</param>
		/// <param name="created">The creation date of the rule.</param>
		/// <param name="lastModified">The last modification fo the rule.</param>
		public DisclaimerRuleInfo(int id, DisclaimerRule rule, DateTime created, DateTime lastModified)
			: this(id, rule.Name, rule.TemplateId, rule.Index, rule.IsEnabled, rule.Conditions, rule.Exceptions, rule.StopProcessingMoreRules, rule.InsertionStrategy, created, lastModified)
		{
		}
	}
}
