namespace Brarebex.EvdaDor.IntranetServices
{
    using System;
    using System.Configuration;

    using JetBrains.Annotations;

    /// <summary>
    /// A configuration element that represents the application of configuration information such as 'digitally sign' on a
    /// specific group that a recipient belongs to via active directory.
    /// </summary>
    [UsedImplicitly]
    public sealed class GroupAutoEnrollmentConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the provider identifier.
        /// </summary>
        [ConfigurationProperty("providerId")]
        public Guid? ProviderId
        {
            // The stored value is cast to Guid?, so the providerId attribute must hold a value
            // that converts to a Guid, or be null.
            get { return (Guid?)this["providerId"]; }

            set { this["providerId"] = value; }
        }
    }
}
