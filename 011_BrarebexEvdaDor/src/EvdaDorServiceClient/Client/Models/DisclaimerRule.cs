namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This contains the smallest possible disclaimer rule
    /// configuration.
    /// </summary>
    public class DisclaimerRule
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerRule class.
        /// </summary>
        public DisclaimerRule()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DisclaimerRule class.
        /// </summary>
        /// <param name="name">Gets or sets the display name of this
        /// disclaimer rule.</param>
        /// <param name="index">Gets or sets a unique index of this
        /// disclaimer rule.</param>
        /// <param name="isEnabled">Gets or sets when this disclaimer rule
        /// is enabled.</param>
        /// <param name="stopProcessingMoreRules">Gets or sets when rule
        /// processing should be stopped if this rule set did
        /// apply.</param>
        /// <param name="insertionStrategy">Gets or sets the position where
        /// the disclaimer is inserted.</param>
        /// <param name="templateId">Gets or sets the internal ID of the
        /// disclaimer template that is inserted if this rule set is
        /// applied.</param>
        /// <param name="conditions">Gets or sets the conditions which a
        /// mail has to match for this rule set to apply.</param>
        /// <param name="exceptions">Gets or sets the exceptions which
        /// prevent this rule set from applying.</param>
        public DisclaimerRule(string name = null, int? index = default(int?), bool? isEnabled = default(bool?), bool? stopProcessingMoreRules = default(bool?), InsertionStrategy? insertionStrategy = default(InsertionStrategy?), int? templateId = default(int?), System.Collections.Generic.IList<DisclaimerRuleCondition> conditions = default(System.Collections.Generic.IList<DisclaimerRuleCondition>), System.Collections.Generic.IList<DisclaimerRuleCondition> exceptions = default(System.Collections.Generic.IList<DisclaimerRuleCondition>))
        {
            // This is the create and update shape. It has no Id or timestamps, because the service
            // assigns those.
            Name = name;
            // Omit the index to append the rule. Duplicate or too-large values are adjusted by the
            // service.
            Index = index;
            IsEnabled = isEnabled;
            StopProcessingMoreRules = stopProcessingMoreRules;
            // The this qualifier separates the property from the InsertionStrategy enum type.
            this.InsertionStrategy = insertionStrategy;
            // Must name an existing disclaimer template.
            TemplateId = templateId;
            // Conditions are combined with AND, and exceptions are combined with AND as well.
            Conditions = conditions;
            Exceptions = exceptions;
        }

        /// <summary>
        /// Gets or sets the display name of this disclaimer rule.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a unique index of this disclaimer rule.
        /// </summary>
        /// <remarks>
        /// Duplicate indexes are automatically reassigned. Old Index is 0,
        /// so provide no index at all to add a new rule to the end of the
        /// rule list.
        /// 
        /// If the index is set to a higher value than the existing
        /// number of rules is, it will be set to the next index.
        /// </remarks>
        [JsonProperty(PropertyName = "index")]
        public int? Index { get; set; }

        /// <summary>
        /// Gets or sets when this disclaimer rule is enabled.
        /// </summary>
        [JsonProperty(PropertyName = "isEnabled")]
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets when rule processing should be stopped if this
        /// rule set did apply.
        /// </summary>
        [JsonProperty(PropertyName = "stopProcessingMoreRules")]
        public bool? StopProcessingMoreRules { get; set; }

        /// <summary>
        /// Gets or sets the position where the
        /// disclaimer is inserted. Possible values include: 'Html',
        /// 'Text', 'PrependAlways', 'AppendAlways'
        /// </summary>
        [JsonProperty(PropertyName = "insertionStrategy")]
        public InsertionStrategy? InsertionStrategy { get; set; }

        /// <summary>
        /// Gets or sets the internal ID of the disclaimer template
        /// that is inserted if this rule set is applied.
        /// </summary>
        [JsonProperty(PropertyName = "templateId")]
        public int? TemplateId { get; set; }

        /// <summary>
        /// Gets or sets the conditions which a mail has to match for this
        /// rule set to apply.
        /// </summary>
        /// <remarks>
        /// Multiple conditions are treated as AND if not stated
        /// otherwise.
        /// </remarks>
        [JsonProperty(PropertyName = "conditions")]
        public System.Collections.Generic.IList<DisclaimerRuleCondition> Conditions { get; set; }

        /// <summary>
        /// Gets or sets the exceptions which prevent this rule set from
        /// applying.
        /// </summary>
        /// <remarks>
        /// Multiple exceptions are treated as AND if not stated
        /// otherwise.
        /// </remarks>
        [JsonProperty(PropertyName = "exceptions")]
        public System.Collections.Generic.IList<DisclaimerRuleCondition> Exceptions { get; set; }
    }
}
