namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents an organization registered at DigiCert.
    /// </summary>
    public class DigiCertOrganization
    {
        /// <summary>
        /// Gets the organization identifier.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the organization status.
        /// </summary>
        public string Status { get; }

        /// <summary>
        /// Gets the organization display name.
        /// </summary>
        public string Name { get; }


        /// <summary>
        /// Creates a new instance of the <see cref="DigiCertOrganization"/> class.
        /// </summary>
        /// <param name="id">The organization identifier.</param>
        /// <param name="status">The organization status.</param>
        /// <param name="name">The organization display name.</param>
        public DigiCertOrganization(int id, string status, string name)
        {
            // Status is a free-form string taken as given; no fixed set of values is checked here,
            // so comparisons elsewhere must match the provider's exact spelling.
            Id = id;
            Status = status;
            Name = name;
            
        }
    }
}
