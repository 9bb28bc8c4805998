/*
 * Maps four attributes of a DeMail address rewriting element to typed properties. When those
 * attributes are absent, address generation defaults to Manual and the mailbox type to Individual.
 */
using System.ComponentModel;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.IntranetServices
{
    [UsedImplicitly]
    public sealed class DeMailAddressRewritingConfigurationElement : ConfigurationElement
    {
        #region Properties

        [ConfigurationProperty("addressGeneration", DefaultValue = DeMailAddressGenerationOption.Manual)]
        public DeMailAddressGenerationOption AddressGeneration
        {
            get => (DeMailAddressGenerationOption)base["addressGeneration"];
            set => base["addressGeneration"] = value;
        }

        [ConfigurationProperty("mailboxType", DefaultValue = DeMailMailboxType.Individual)]
        public DeMailMailboxType MailboxType
        {
            get => (DeMailMailboxType)base["mailboxType"];
            set => base["mailboxType"] = value;
        }

        /// <summary>
        /// EmailAddressTypeConverter turns the attribute text into an EmailAddress when it is read,
        /// and back into text when it is written.
        /// </summary>
        [ConfigurationProperty("groupMailboxAddress")]
        [TypeConverter(typeof(EmailAddressTypeConverter))]
        public EmailAddress GroupMailboxAddress
        {
            get => (EmailAddress)base["groupMailboxAddress"];
            set => base["groupMailboxAddress"] = value;
        }

        /// <summary>
        /// Kept as plain text, and nothing here parses or checks the pattern.
        /// </summary>
        [ConfigurationProperty("deMailAddressPattern")]
        public string DeMailAddressPattern
        {
            get => (string)base["deMailAddressPattern"];
            set => base["deMailAddressPattern"] = value;
        }

        #endregion
    }
}
