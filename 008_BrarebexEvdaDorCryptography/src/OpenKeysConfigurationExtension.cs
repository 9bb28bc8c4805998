namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Contains various converter methods for converting <see cref="OpenKeysConfiguration"/>.
    /// </summary>
    public static class OpenKeysConfigurationExtension
    {
        /// <summary>
        /// Converts the <see cref="OpenKeysConfiguration"/> instance to an <see cref="OpenKeysConfigurationElement"/> instance.
        /// </summary>
        /// <param name="configuration">The <see cref="OpenKeysConfiguration"/> instance to convert.</param>
        /// <returns>The converted <see cref="OpenKeysConfigurationElement"/>.</returns>
        public static OpenKeysConfigurationElement Convert(this OpenKeysConfiguration configuration)
        {
            // The element is built with property setters, so each value is stored in the
            // configuration dictionary under the attribute names declared on the element.
            return new OpenKeysConfigurationElement
            {
                UseOpenKeysLookup = configuration.UseOpenKeysLookup,
                LookupUrlFormat = configuration.LookupUrlFormat,
                PublishUrl = configuration.PublishUrl,
            };
        }

        /// <summary>
        /// Converts the <see cref="OpenKeysConfigurationElement"/> instance to an <see cref="OpenKeysConfiguration"/> instance.
        /// </summary>
        /// <param name="configuration">The <see cref="OpenKeysConfigurationElement"/> instance to convert.</param>
        /// <returns>The converted <see cref="OpenKeysConfiguration"/>.</returns>
        public static OpenKeysConfiguration Convert(this OpenKeysConfigurationElement configuration)
        {
            // Going this way passes through the constructor's null checks, so an element whose URL
            // was set to null throws ArgumentNullException here.
            return new OpenKeysConfiguration(configuration.UseOpenKeysLookup, configuration.LookupUrlFormat, configuration.PublishUrl);
        }
    }
}
