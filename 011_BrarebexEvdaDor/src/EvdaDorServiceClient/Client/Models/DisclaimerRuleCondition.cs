namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    /// <summary>
    /// A rule condition for a disclaimer rule. There are various
    /// different rule conditions available.
    /// </summary>
    public class DisclaimerRuleCondition
    {
        /// <summary>
        /// Initializes a new instance of the DisclaimerRuleCondition class.
        /// </summary>
        public DisclaimerRuleCondition()
        {
        }

        /// <summary>
        /// Gets the Type property belongs to the parent class
        /// </summary>
        [JsonIgnore]
        public string Type => GetType().Name;
    }
}
