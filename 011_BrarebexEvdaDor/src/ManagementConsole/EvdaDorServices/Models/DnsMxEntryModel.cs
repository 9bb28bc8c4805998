using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models
{
    /// <summary>
    /// Data regarding an MX lookup.
    /// </summary>
    public partial class DnsMxEntryModel
    {
        /// <summary>
        /// Initializes a new instance of the DnsMxEntryModel class.
        /// </summary>
        public DnsMxEntryModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DnsMxEntryModel class.
        /// </summary>
        /// <param name="hostName">The name of the remote host.</param>
        /// <param name="addresses">The resolved addresses for the remote host.</param>
        /// <param name="priority">The priority of this hostname to the
        /// others returned in this collection.</param>
        public DnsMxEntryModel(string hostName = default(string), System.Collections.Generic.IList<string> addresses = default(System.Collections.Generic.IList<string>), int? priority = default(int?))
        {
            // All three values may be null, since every parameter defaults to null and nothing
            // here validates them.
            HostName = hostName;
            // The list is stored as given rather than copied, so later changes by the caller show
            // through this property.
            Addresses = addresses;
            // Priority is nullable, so a missing priority in the JSON stays null rather than
            // becoming zero.
            Priority = priority;
        }

        /// <summary>
        /// Gets or sets the name of the remote host.
        /// </summary>
        [JsonProperty(PropertyName = "hostName")]
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the resolved addresses for the remote host.
        /// </summary>
        [JsonProperty(PropertyName = "addresses")]
        public System.Collections.Generic.IList<string> Addresses { get; set; }

        /// <summary>
        /// Gets or sets the priority of this hostname to the others
        /// returned in this collection.
        /// </summary>
        [JsonProperty(PropertyName = "priority")]
        public int? Priority { get; set; }

    }
}
