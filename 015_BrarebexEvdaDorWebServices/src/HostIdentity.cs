namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Describes a Host Entry found by HostLookup.
    /// </summary>
    public class HostIdentity
    {
        /// <summary>
        /// Gets or sets the identity of the host. Usually the hostname, but can be anything.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the preference of the host.
        /// </summary>
        public int? Preference { get; set; }
    }
}
