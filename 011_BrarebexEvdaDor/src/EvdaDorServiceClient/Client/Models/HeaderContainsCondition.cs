namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Evaluates to true if a message contains any of the given strings
    /// inside one of the given headers.
    /// </summary>
    public class HeaderContainsCondition : ContainsConditionBase
    {
        /// <summary>
        /// Initializes a new instance of the HeaderContainsCondition class.
        /// </summary>
        public HeaderContainsCondition()
        {

        }

        /// <summary>
        /// Initializes a new instance of the HeaderContainsCondition class.
        /// </summary>
        /// <param name="headerName">The name of the header to
        /// process</param>
        public HeaderContainsCondition(MatchType? matchType = default(MatchType?), System.Collections.Generic.IList<string> matches = default(System.Collections.Generic.IList<string>), bool? isCaseSensitive = default(bool?), string headerName = null)
            : base(matchType, matches, isCaseSensitive)
        {
            // Names the single header whose value is tested against Matches.
            HeaderName = headerName;
        }

        /// <summary>
        /// Gets or sets the name of the header to process
        /// </summary>
        [JsonProperty(PropertyName = "headerName")]
        public string HeaderName { get; set; }
    }
}
