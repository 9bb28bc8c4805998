namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Evaluates to true if a message is sent by a user in the given
    /// group.
    /// </summary>
    public class SenderIsInGroupCondition : DisclaimerRuleCondition
    {
        /// <summary>
        /// Initializes a new instance of the SenderIsInGroupCondition
        /// class.
        /// </summary>
        public SenderIsInGroupCondition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SenderIsInGroupCondition
        /// class.
        /// </summary>
        /// <param name="groupIds">The groups which contain the user sending the mail.</param>
        public SenderIsInGroupCondition(System.Collections.Generic.IList<string> groupIds = default(System.Collections.Generic.IList<string>))
        {
            // Holds group ids, such as GroupReference.GroupId, not display names.
            GroupIds = groupIds;
        }

        /// <summary>
        /// Gets or sets the groups which contain the user sending the
        /// mail.
        /// </summary>
        [JsonProperty(PropertyName = "groupIds")]
        public System.Collections.Generic.IList<string> GroupIds { get; set; }
    }
}
