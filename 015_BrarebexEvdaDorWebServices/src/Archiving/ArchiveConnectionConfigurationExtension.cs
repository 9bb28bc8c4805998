/*
 * Converts archive connection settings between the web-service model types and the configuration
 * element types, in both directions. ToConfigurationElement and ToConfiguration each pick a branch
 * by the runtime type of the connection (file system, mailbox or D3), build the matching
 * counterpart, and convert its profiles through a type-specific helper. They then copy the name.
 * File-system and D3 profile helpers go through a "complete" helper that first calls the "simple"
 * helper, while the mailbox helper calls the "simple" helper directly. Any unmatched connection or
 * profile type throws, so a new kind needs a branch in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarebex.EvdaDor.Archiving;

namespace Brarebex.EvdaDor.WebServices.Archiving
{
    public static class ArchiveConnectionConfigurationExtension
    {
        /// <summary>
        /// The three connection classes are sealed, so at most one of the casts succeeds and the
        /// order of the checks does not change the result. A null configuration leaves all three
        /// casts null and reaches the InvalidOperationException rather than a
        /// NullReferenceException.
        /// </summary>
        public static ArchiveConnectionConfigurationElement ToConfigurationElement(this ArchiveConnectionConfiguration configuration)
        {
            D3ArchiveConnectionConfiguration d3 = configuration as D3ArchiveConnectionConfiguration;
            MailboxArchiveConnectionConfiguration mailbox = configuration as MailboxArchiveConnectionConfiguration;
            FileSystemArchiveConfiguration fileSystem = configuration as FileSystemArchiveConfiguration;

            ArchiveConnectionConfigurationElement element;
            if (fileSystem != null)
            {
                FileSystemArchiveConfigurationElement config = new FileSystemArchiveConfigurationElement
                {
                    Path = fileSystem.Path
                };

                // Every profile must be a FileSystemArchiveProfileConfiguration. Any other profile
                // type makes the converter throw ArgumentException while AddRange enumerates the
                // sequence.
                config.Profiles.AddRange(fileSystem.Profiles.Select(ConvertFileSystemArchiveProfileConfiguration));

                element = config;
            }
            else if (mailbox != null)
            {
                MailboxArchiveConnectionConfigurationElement config = new MailboxArchiveConnectionConfigurationElement();

                // Mailbox connections carry no path, so only the profiles are converted here, each
                // of which must be a MailboxArchiveProfileConfiguration.
                config.Profiles.AddRange(mailbox.Profiles.Select(ConvertMailboxArchiveProfileConfiguration));

                element = config;
            }
            else if (d3 != null)
            {
                D3ArchiveConnectionConfigurationElement config = new D3ArchiveConnectionConfigurationElement
                {
                    Path = d3.Path
                };

                // Each profile must be a D3ArchiveProfileConfiguration, or the converter throws
                // ArgumentException during enumeration.
                config.Profiles.AddRange(d3.Profiles.Select(ConvertD3ArchiveProfileConfiguration));

                element = config;
            }
            else
            {
                throw new InvalidOperationException("The type of ArchiveConnectionConfiguration is unknown.");
            }

            // The name is set after the branch so it applies to every element type. FriendlyName
            // becomes Name here, while ToConfiguration sets both FriendlyName and Id from Name.
            element.Name = configuration.FriendlyName;
            return element;
        }

        /// <summary>
        /// Mailbox profiles derive directly from the simple profile type, so after MailAddress only
        /// the simple fields are copied, with no attachment flag or property mappings.
        /// </summary>
        private static MailboxArchiveProfileConfigurationElement ConvertMailboxArchiveProfileConfiguration(SimpleArchiveProfileConfiguration simpleArchiveProfile)
        {
            MailboxArchiveProfileConfiguration mailboxProfile = simpleArchiveProfile as MailboxArchiveProfileConfiguration;
            if (mailboxProfile == null)
            {
                throw new ArgumentException("Argument not of type MailboxArchiveProfileConfiguration.", nameof(simpleArchiveProfile));
            }

            MailboxArchiveProfileConfigurationElement element = new MailboxArchiveProfileConfigurationElement
            {
                MailAddress = mailboxProfile.MailAddress
            };

            ConvertSimpleArchiveProfileConfiguration(mailboxProfile, element);

            return element;
        }

        /// <summary>
        /// D3 profiles add no fields of their own, so all copying happens in the complete-profile
        /// helper after the type check.
        /// </summary>
        private static D3ArchiveProfileConfigurationElement ConvertD3ArchiveProfileConfiguration(SimpleArchiveProfileConfiguration simpleArchiveProfile)
        {
            D3ArchiveProfileConfiguration d3Profile = simpleArchiveProfile as D3ArchiveProfileConfiguration;
            if (simpleArchiveProfile is D3ArchiveProfileConfiguration == false)
            {
                throw new ArgumentException("Argument not of type D3ArchiveProfileConfiguration.", nameof(simpleArchiveProfile));
            }

            D3ArchiveProfileConfigurationElement element = new D3ArchiveProfileConfigurationElement();
            ConvertCompleteArchiveProfileConfiguration(d3Profile, element);

            return element;
        }

        /// <summary>
        /// Copies the three file-system-only fields first, then the complete and simple fields
        /// through the shared helper.
        /// </summary>
        private static FileSystemArchiveProfileConfigurationElement ConvertFileSystemArchiveProfileConfiguration(SimpleArchiveProfileConfiguration simpleArchiveProfile)
        {
            FileSystemArchiveProfileConfiguration fileSystemProfile = simpleArchiveProfile as FileSystemArchiveProfileConfiguration;
            if (fileSystemProfile == null)
            {
                throw new ArgumentException("Argument not of type FileSystemArchiveProfileConfiguration.", nameof(simpleArchiveProfile));
            }

            FileSystemArchiveProfileConfigurationElement element = new FileSystemArchiveProfileConfigurationElement
            {
                RetentionBehavior = fileSystemProfile.RetentionBehavior,
                ArchiveFolder = fileSystemProfile.ArchiveFolder,
                RetentionPeriodInMonths = fileSystemProfile.RetentionPeriodInMonths
            };

            ConvertCompleteArchiveProfileConfiguration(fileSystemProfile, element);

            return element;
        }

        /// <summary>
        /// Copies the simple fields first, then the attachment flag. Each dictionary entry becomes
        /// one mapping element, with the key in GatewayRoleProperty and the value in
        /// ArchiveProperty. For example, two entries give two elements in the dictionary's
        /// enumeration order.
        /// </summary>
        private static void ConvertCompleteArchiveProfileConfiguration(CompleteArchiveProfileConfiguration configuration, CompleteArchiveProfileConfigurationElement element)
        {
            ConvertSimpleArchiveProfileConfiguration(configuration, element);

            element.ArchiveAttachmentsSeparately = configuration.ArchiveAttachmentsSeparately;

            // A null PropertyMappings makes Enumerable.Select throw ArgumentNullException, which
            // aborts the whole conversion.
            element.PropertyMapping.AddRange(configuration.PropertyMappings.Select(
                entry => new ArchivePropertyMappingConfigurationElement
                {
                    GatewayRoleProperty = entry.Key,
                    ArchiveProperty = entry.Value
                }));
        }

        private static void ConvertSimpleArchiveProfileConfiguration(SimpleArchiveProfileConfiguration configuration, SimpleArchiveProfileConfigurationElement element)
        {
            element.Name = configuration.Name;

            element.ArchiveInboundEmails = configuration.ArchiveInboundEmails;
            element.ArchiveOutboundEmails = configuration.ArchiveOutboundEmails;

            // This writes into the element's existing LtansArchiving object rather than replacing
            // it. When the profile has no LtansArchiving, the element's object keeps whatever
            // values it already had.
            if (configuration.LtansArchiving != null)
            {
                element.LtansArchiving.OdbcId = configuration.LtansArchiving.OdbcId;
                element.LtansArchiving.IsEnabled = configuration.LtansArchiving.IsEnabled;
            }

            // Each target string becomes one element whose Match holds that string, in list order.
            // A null Targets makes Select throw ArgumentNullException.
            element.Targets.AddRange(configuration.Targets.Select(
                entry => new ArchiveTargetConfigurationElement
                {
                    Match = entry
                }));
        }

        /// <summary>
        /// The reverse of the complete helper: simple fields first, then the attachment flag and
        /// the mappings.
        /// </summary>
        private static void ConvertCompleteArchiveProfileConfigurationElement(CompleteArchiveProfileConfigurationElement element,
            CompleteArchiveProfileConfiguration configuration)
        {
            ConvertSimpleArchiveProfileConfigurationElement(element, configuration);

            configuration.ArchiveAttachmentsSeparately = element.ArchiveAttachmentsSeparately;

            // ToDictionary throws ArgumentException if two mapping elements share a
            // GatewayRoleProperty, and ArgumentNullException if one of those keys is null, so such
            // collections fail the whole conversion.
            configuration.PropertyMappings = element.PropertyMapping.ToDictionary(
                mapping => mapping.GatewayRoleProperty,
                mapping => mapping.ArchiveProperty);
        }

        private static void ConvertSimpleArchiveProfileConfigurationElement(SimpleArchiveProfileConfigurationElement element,
            SimpleArchiveProfileConfiguration configuration)
        {
            configuration.Name = element.Name;

            configuration.ArchiveInboundEmails = element.ArchiveInboundEmails;
            configuration.ArchiveOutboundEmails = element.ArchiveOutboundEmails;

            // When the element has no LtansArchiving, the configuration's property is left
            // untouched. Every caller passes a newly constructed profile, so in that case it stays
            // null.
            if (element.LtansArchiving != null)
            {
                configuration.LtansArchiving = new LtansArchivingConfiguration()
                {
                    OdbcId = element.LtansArchiving.OdbcId,
                    IsEnabled = element.LtansArchiving.IsEnabled
                };
            }
            // Targets is always replaced with a new list holding the Match strings in element
            // order, so it is never null after this call.
            configuration.Targets = element.Targets.Select(entry => entry.Match).ToList();
        }

        /// <summary>
        /// Mirrors ToConfigurationElement: the sealed element types make at most one cast succeed,
        /// and a null input ends at the InvalidOperationException. Profile lists are built eagerly
        /// with ToList, so a wrongly typed profile throws here rather than later.
        /// </summary>
        public static ArchiveConnectionConfiguration ToConfiguration(this ArchiveConnectionConfigurationElement configuration)
        {
            D3ArchiveConnectionConfigurationElement d3 = configuration as D3ArchiveConnectionConfigurationElement;
            MailboxArchiveConnectionConfigurationElement mailbox = configuration as MailboxArchiveConnectionConfigurationElement;
            FileSystemArchiveConfigurationElement fileSystem = configuration as FileSystemArchiveConfigurationElement;

            ArchiveConnectionConfiguration config;
            if (fileSystem != null)
            {
                config = new FileSystemArchiveConfiguration
                {
                    Path = fileSystem.Path,
                    Profiles = fileSystem.Profiles.Select(ConvertFileSystemArchiveProfileConfigurationElement).ToList()
                };
            }
            else if (mailbox != null)
            {
                config = new MailboxArchiveConnectionConfiguration
                {
                    Profiles = mailbox.Profiles.Select(ConvertMailboxArchiveProfileConfigurationElement).ToList()
                };
            }
            else if (d3 != null)
            {
                config = new D3ArchiveConnectionConfiguration
                {
                    Path = d3.Path,
                    Profiles = d3.Profiles.Select(ConvertD3ArchiveProfileConfigurationElement).ToList()
                };
            }
            else
            {
                throw new InvalidOperationException("The type of ArchiveConnectionConfiguration is unknown.");
            }

            config.FriendlyName = configuration.Name;
            // Id is taken from the element name as well. After a round trip Id therefore always
            // equals FriendlyName, even if the original configuration had a different Id.
            config.Id = configuration.Name;
            return config;
        }

        private static SimpleArchiveProfileConfiguration ConvertMailboxArchiveProfileConfigurationElement(SimpleArchiveProfileConfigurationElement simpleArchiveProfile)
        {
            MailboxArchiveProfileConfigurationElement mailboxProfile = simpleArchiveProfile as MailboxArchiveProfileConfigurationElement;
            if (mailboxProfile == null)
            {
                throw new ArgumentException("Argument not of type MailboxArchiveProfileConfigurationElement.", nameof(simpleArchiveProfile));
            }

            MailboxArchiveProfileConfiguration configuration = new MailboxArchiveProfileConfiguration
            {
                MailAddress = mailboxProfile.MailAddress
            };

            // Only the simple helper is used, since mailbox profiles have no attachment flag or
            // property mappings.
            ConvertSimpleArchiveProfileConfigurationElement(mailboxProfile, configuration);

            return configuration;
        }

        private static SimpleArchiveProfileConfiguration ConvertD3ArchiveProfileConfigurationElement(SimpleArchiveProfileConfigurationElement simpleArchiveProfile)
        {
            D3ArchiveProfileConfigurationElement d3Profile = simpleArchiveProfile as D3ArchiveProfileConfigurationElement;
            if (simpleArchiveProfile is D3ArchiveProfileConfigurationElement == false)
            {
                throw new ArgumentException("Argument not of type D3ArchiveProfileConfigurationElement.", nameof(simpleArchiveProfile));
            }

            D3ArchiveProfileConfiguration configuration = new D3ArchiveProfileConfiguration();
            // The D3 profile has no fields of its own, so the complete helper fills everything.
            ConvertCompleteArchiveProfileConfigurationElement(d3Profile, configuration);

            return configuration;
        }

        private static SimpleArchiveProfileConfiguration ConvertFileSystemArchiveProfileConfigurationElement(SimpleArchiveProfileConfigurationElement simpleArchiveProfile)
        {
            FileSystemArchiveProfileConfigurationElement fileSystemProfile = simpleArchiveProfile as FileSystemArchiveProfileConfigurationElement;
            if (fileSystemProfile == null)
            {
                throw new ArgumentException("Argument not of type FileSystemArchiveProfileConfigurationElement.", nameof(simpleArchiveProfile));
            }

            // The three file-system-only fields are copied first. The complete helper then fills
            // the mappings, the attachment flag and the simple fields.
            FileSystemArchiveProfileConfiguration configuration = new FileSystemArchiveProfileConfiguration
            {
                RetentionBehavior = fileSystemProfile.RetentionBehavior,
                ArchiveFolder = fileSystemProfile.ArchiveFolder,
                RetentionPeriodInMonths = fileSystemProfile.RetentionPeriodInMonths
            };

            ConvertCompleteArchiveProfileConfigurationElement(fileSystemProfile, configuration);

            return configuration;
        }
    }
}
