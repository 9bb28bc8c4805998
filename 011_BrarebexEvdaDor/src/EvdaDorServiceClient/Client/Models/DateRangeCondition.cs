namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;
    using System.Linq;

    /// <summary>
    /// During the given date range, the rule set applies.
    /// </summary>
    public class DateRangeCondition : DisclaimerRuleCondition
    {
        /// <summary>
        /// Initializes a new instance of the DateRangeCondition class.
        /// </summary>
        public DateRangeCondition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DateRangeCondition class.
        /// </summary>
        /// <param name="fromProperty">Gets or sets starting date. Leave
        /// empty to have no minimum limit.</param>
        /// <param name="to">Gets or sets ending date. Leave empty to have
        /// no maximum limit.</param>
        public DateRangeCondition(System.DateTime? fromProperty = default(System.DateTime?), System.DateTime? to = default(System.DateTime?))
        {
            // Maps to the JSON key "from", since "from" cannot be used as a plain C# identifier
            // here. Null means no lower bound.
            FromProperty = fromProperty;
            // Null means no upper bound. Nothing here checks that To comes after FromProperty.
            To = to;

        }

        /// <summary>
        /// Gets or sets starting date. Leave empty to have no minimum
        /// limit.
        /// </summary>
        [JsonProperty(PropertyName = "from")]
        public System.DateTime? FromProperty { get; set; }

        /// <summary>
        /// Gets or sets ending date. Leave empty to have no maximum
        /// limit.
        /// </summary>
        [JsonProperty(PropertyName = "to")]
        public System.DateTime? To { get; set; }
    }
}
