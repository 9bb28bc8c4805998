namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This contains the full disclaimer rule configuration.
    /// </summary>
    public class DisclaimerRuleInfo
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerRuleInfo class.
        /// </summary>
        public DisclaimerRuleInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DisclaimerRuleInfo class.
        /// </summary>
        /// <param name="id">Gets or sets the internal ID of this
        /// disclaimer rule.</param>
        /// <param name="created">Gets or sets the creation timestamp of
        /// this disclaimer rule.</param>
        /// <param name="lastModified">Gets or sets the last modified
        /// timestamp.</param>
        /// <param name="name">Gets or sets the display name of this
        /// disclaimer rule.</param>
        /// <param name="index">Gets or sets a unique index of this
        /// disclaimer rule.</param>
        /// <param name="isEnabled">Gets or sets when this disclaimer
        /// rule is enabled.</param>
        /// <param name="stopProcessingMoreRules">Gets or sets when rule
        /// processing should be stopped if this rule set did
        /// apply.</param>
        /// <param name="insertionStrategy">Gets or sets the position
        /// where the disclaimer is inserted.</param>
        /// <param name="templateId">Gets or sets the internal ID of the
        /// disclaimer template that is inserted if this rule set is
        /// applied.</param>
        /// <param name="conditions">Gets or sets the conditions which a
        /// mail has to match for this rule set to apply.</param>
        /// <param name="exceptions">Gets or sets the exceptions which
        /// prevent this rule set from applying.</param>
        public DisclaimerRuleInfo(int? id = default(int?), System.DateTime? created = default(System.DateTime?), System.DateTime? lastModified = default(System.DateTime?), string name = null, int? index = default(int?), bool? isEnabled = default(bool?), bool? stopProcessingMoreRules = default(bool?), InsertionStrategy? insertionStrategy = default(InsertionStrategy?), int? templateId = default(int?), System.Collections.Generic.IList<DisclaimerRuleCondition> conditions = default(System.Collections.Generic.IList<DisclaimerRuleCondition>), System.Collections.Generic.IList<DisclaimerRuleCondition> exceptions = default(System.Collections.Generic.IList<DisclaimerRuleCondition>))
        {
            // Unlike DisclaimerRule, this class also carries the Id and the timestamps assigned by
            // the service.
            Id = id;
            Created = created;
            LastModified = lastModified;
            Name = name;
            // Leave Index null to append the rule at the end. The service reassigns duplicates and
            // caps values above the rule count to the next free index.
            Index = index;
            IsEnabled = isEnabled;
            // When true and this rule applies, later rules in index order are not evaluated.
            StopProcessingMoreRules = stopProcessingMoreRules;
            // The this qualifier separates the property from the enum type of the same name.
            this.InsertionStrategy = insertionStrategy;
            // Must refer to an existing template id, such as DisclaimerTemplateInfo.Id.
            TemplateId = templateId;
            // Conditions are combined with AND. The list holds subclasses of
            // DisclaimerRuleCondition.
            Conditions = conditions;
            // Exceptions are also combined with AND. A match stops this rule from applying.
            Exceptions = exceptions;

        }

        /// <summary>
        /// Gets or sets the internal ID of this disclaimer rule.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or sets the creation timestamp of this disclaimer rule.
        /// </summary>
        [JsonProperty(PropertyName = "created")]
        public System.DateTime? Created { get; set; }

        /// <summary>
        /// Gets or sets the last modified timestamp.
        /// </summary>
        [JsonProperty(PropertyName = "lastModified")]
        public System.DateTime? LastModified { get; set; }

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
