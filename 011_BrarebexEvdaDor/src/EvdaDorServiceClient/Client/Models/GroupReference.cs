namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a group of users in the configured directory
    /// service. This class is used in multiple settings where
    /// the group can be referenced.
    /// </summary>
    public class GroupReference
    {
        /// <summary>
        /// Must be assigned before Parse is called. The getter is private, so only this class can
        /// invoke the delegate.
        /// </summary>
        public static System.Func<IEnumerable<GroupReference>> QueryAllGroupsFunc { private get; set; }

        public static GroupReference Parse(string value)
        {
            // Called on every Parse, so each lookup re-queries the full group list. Throws if the
            // delegate was never set.
            var groups = QueryAllGroupsFunc();

            // The first group whose name or distinguished name matches the wildcard wins, so an
            // ambiguous pattern returns whichever the query lists first. A group with a null Name
            // can throw here, depending on MatchesWildcardPattern.
            var group = groups.FirstOrDefault( g => g.Name.MatchesWildcardPattern(value) || g.DistinguishedName.MatchesWildcardPattern(value));

            if (group != null) return group;

            // An unmatched value always throws; Parse never returns null.
            throw new System.ArgumentException($"A group with the name {value} could not be found.");
        }

        /// <summary>
        /// Initializes a new instance of the GroupReference class.
        /// </summary>
        public GroupReference()
        {

        }

        /// <summary>
        /// Initializes a new instance of the GroupReference class.
        /// </summary>
        /// <param name="groupId">This is the identifier the group
        /// provider can use to find the group.</param>
        /// <param name="name">This is the display name of the
        /// group.</param>
        /// <param name="distinguishedName">This is the distinguished
        /// name of the group.</param>
        public GroupReference(string groupId = null, string name = null, string distinguishedName = null)
        {
            GroupId = groupId;
            Name = name;
            DistinguishedName = distinguishedName;
        }

        /// <summary>
        /// Gets or sets this is the identifier the group provider can use
        /// to find the group.
        /// </summary>
        [JsonProperty(PropertyName = "groupId")]
        public string GroupId { get; set; }

        /// <summary>
        /// Gets or sets this is the display name of the group.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets this is the distinguished name of the group.
        /// </summary>
        [JsonProperty(PropertyName = "distinguishedName")]
        public string DistinguishedName { get; set; }
    }
}
