namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A condition which evaluates to true if a message contain the
    /// given strings.
    /// </summary>
    public class ContainsConditionBase : DisclaimerRuleCondition
    {
        /// <summary>
        /// Initializes a new instance of the ContainsConditionBase class.
        /// </summary>
        public ContainsConditionBase()
        {

        }

        /// <summary>
        /// Initializes a new instance of the ContainsConditionBase class.
        /// </summary>
        /// <param name="matchType">The type with which a string ist
        /// matched. Possible values include: 'Equals, 'StartsWidth',
        /// 'EndsWith', 'Contains', 'Regex', 'Wildcard'</param>
        /// <param name="matches">The strings to which the search string
        /// are compared.</param>
        /// <param name="isCaseSensitive">If true the string comparison
        /// is case sensitive</param>
        public ContainsConditionBase(MatchType? matchType = default(MatchType?), System.Collections.Generic.IList<string> matches = default(System.Collections.Generic.IList<string>), bool? isCaseSensitive = default(bool?))
        {
            // Decides how each entry in Matches is compared, for example as a regex or a wildcard.
            MatchType = matchType;
            // The condition holds if any of these strings matches. A null or empty list gives
            // nothing to match.
            Matches = matches;
            // Null leaves the case handling to the service default.
            IsCaseSensitive = isCaseSensitive;

        }

        /// <summary>
        /// Gets or sets the type with which a string ist matched. Possible
        /// values include: 'Equals, 'StartsWidth', 'EndsWith', 'Contains',
        /// 'Regex', 'Wildcard'
        /// </summary>
        [JsonProperty(PropertyName = "matchType")]
        public MatchType? MatchType { get; set; }

        /// <summary>
        /// Gets or sets the strings to which the search string are
        /// compared.
        /// </summary>
        [JsonProperty(PropertyName = "matches")]
        public System.Collections.Generic.IList<string> Matches { get; set; }

        /// <summary>
        /// Gets or sets if true the string comparison is case sensitive
        /// </summary>
        [JsonProperty(PropertyName = "isCaseSensitive")]
        public bool? IsCaseSensitive { get; set; }
    }
}
