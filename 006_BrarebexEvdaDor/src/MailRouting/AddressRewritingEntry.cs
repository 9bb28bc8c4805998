using System;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.MailRouting
{
    /// <summary>
    /// An address rewriting rule: mail from the internal address to the recipients the restriction
    /// names goes out from the external address.
    /// </summary>
    public class AddressRewritingEntry
    {
        /// <summary>
        /// A null id gets a new one.
        /// </summary>
        public AddressRewritingEntry(
            [NotNull] EmailAddress internalAddress,
            [NotNull] EmailAddress externalAddress,
            RecipientRestrictionType recipientRestrictionType,
            string customRecipientRestriction,
            Guid? id,
            bool isAutomaticEntry,
            InboundMailRewritingBehavior inboundMailRewritingBehavior,
            EmailAddress alternativeInternalAddress)
        {
            InternalAddress = internalAddress ?? throw new ArgumentNullException(nameof(internalAddress));
            ExternalAddress = externalAddress ?? throw new ArgumentNullException(nameof(externalAddress));
            RecipientRestrictionType = recipientRestrictionType;
            CustomRecipientRestriction = customRecipientRestriction;
            Id = id ?? Guid.NewGuid();
            IsAutomaticEntry = isAutomaticEntry;
            InboundMailRewritingBehavior = inboundMailRewritingBehavior;
            AlternativeInternalAddress = alternativeInternalAddress;
        }

        public Guid Id { get; }

        public EmailAddress InternalAddress { get; }

        public EmailAddress ExternalAddress { get; }

        public RecipientRestrictionType RecipientRestrictionType { get; }

        /// <summary>
        /// The recipient pattern of a <see cref="MailRouting.RecipientRestrictionType.ForDomain"/> rule.
        /// </summary>
        public string CustomRecipientRestriction { get; }

        public bool IsAutomaticEntry { get; }

        public InboundMailRewritingBehavior InboundMailRewritingBehavior { get; }

        /// <summary>
        /// The address inbound mail goes to under <see cref="MailRouting.InboundMailRewritingBehavior.OnlyRewriteMail"/>.
        /// </summary>
        public EmailAddress AlternativeInternalAddress { get; }
    }
}
