namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Evaluates to true if a message contains any of the given strings.
    /// </summary>
    /// <remarks>
    /// There are several possible targets senders, recipients or the
    /// subject line.
    /// </remarks>
    public class ContainsCondition : ContainsConditionBase
    {
        /// <summary>
        /// Initializes a new instance of the ContainsCondition class.
        /// </summary>
        public ContainsCondition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ContainsCondition class.
        /// </summary>
        /// <param name="target">The target where the search string is
        /// searched. Possible values include: 'SendingDomain, 'Sender',
        /// 'Recipients', 'Subject', 'None'</param>
        public ContainsCondition(MatchType? matchType = default(MatchType?), System.Collections.Generic.IList<string> matches = default(System.Collections.Generic.IList<string>), bool? isCaseSensitive = default(bool?), MatchTarget? target = default(MatchTarget?))
            : base(matchType, matches, isCaseSensitive)
        {
            // Target picks which part of the message the base class's Matches are tested against,
            // e.g. Subject.
            Target = target;
        }

        /// <summary>
        /// Gets or sets the target where the search string is searched.
        /// Possible values include: 'SendingDomain, 'Sender', 'Recipients',
        /// 'Subject', 'None'
        /// </summary>
        [JsonProperty(PropertyName = "target")]
        public MatchTarget? Target { get; set; }
    }
}
