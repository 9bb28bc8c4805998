/*
 * Defines the replication messages that add or remove an address rewriting rule on the gateway and
 * Web Portal partners. An abstract base holds the seven fields that describe a rule. The add and
 * remove types only pass those fields through, so the type alone tells which change to make. All
 * three types are serializable, which lets them travel as replication artifacts.
 */
using System;

using Brarebex.Net;
using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.MailRouting
{
    /// <summary>
    /// The replicated fields of an address rewriting rule.
    /// </summary>
    [Serializable]
    public abstract class AddressRewritingEntryReplicationArtifact : ReplicationArtifact
    {
        /// <summary>
        /// Every value is stored as given, with no null or consistency check; the setters are
        /// private, and in this class only the constructor sets them.
        /// </summary>
        protected AddressRewritingEntryReplicationArtifact(
            EmailAddress internalAddress,
            EmailAddress externalAddress,
            RecipientRestrictionType recipientRestrictionType,
            string customRecipientDomainRestriction,
            bool isAutomaticEntry,
            InboundMailRewritingBehavior inboundMailRewritingBehavior,
            EmailAddress alternativeInternalAddress)
        {
            InternalAddress = internalAddress;
            ExternalAddress = externalAddress;
            RecipientRestrictionType = recipientRestrictionType;
            // Stored as given; the code here never checks it against RecipientRestrictionType.
            CustomRecipientDomainRestriction = customRecipientDomainRestriction;
            IsAutomaticEntry = isAutomaticEntry;
            InboundMailRewritingBehavior = inboundMailRewritingBehavior;
            AlternativeInternalAddress = alternativeInternalAddress;
        }

        public EmailAddress InternalAddress { get; private set; }

        public EmailAddress ExternalAddress { get; private set; }

        public RecipientRestrictionType RecipientRestrictionType { get; private set; }

        public string CustomRecipientDomainRestriction { get; private set; }

        public bool IsAutomaticEntry { get; private set; }

        public InboundMailRewritingBehavior InboundMailRewritingBehavior { get; private set; }

        public EmailAddress AlternativeInternalAddress { get; private set; }
    }

    /// <summary>
    /// Adds an address rewriting rule on the partners.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.GatewayRole | ReplicationTargetRoles.WebPortal)]
    public class AddAddressRewritingEntryReplicationArtifact : AddressRewritingEntryReplicationArtifact
    {
        /// <summary>
        /// The arguments go to the base in the same order; each derived type declares Serializable
        /// itself, because the attribute is not inherited.
        /// </summary>
        public AddAddressRewritingEntryReplicationArtifact(
            EmailAddress internalAddress,
            EmailAddress externalAddress,
            RecipientRestrictionType recipientRestrictionType,
            string customRecipientDomainRestriction,
            bool isAutomaticEntry,
            InboundMailRewritingBehavior inboundMailRewritingBehavior,
            EmailAddress alternativeInternalAddress)
            : base(internalAddress, externalAddress, recipientRestrictionType, customRecipientDomainRestriction, isAutomaticEntry, inboundMailRewritingBehavior, alternativeInternalAddress)
        {
        }
    }

    /// <summary>
    /// Removes the address rewriting rule whose replicated fields all match on the partners.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.GatewayRole | ReplicationTargetRoles.WebPortal)]
    public class RemoveAddressRewritingEntryReplicationArtifact : AddressRewritingEntryReplicationArtifact
    {
        /// <summary>
        /// Matching uses all seven fields, so a remove artifact must carry the exact values of the
        /// rule it targets, including IsAutomaticEntry and AlternativeInternalAddress.
        /// </summary>
        public RemoveAddressRewritingEntryReplicationArtifact(
            EmailAddress internalAddress,
            EmailAddress externalAddress,
            RecipientRestrictionType recipientRestrictionType,
            string customRecipientDomainRestriction,
            bool isAutomaticEntry,
            InboundMailRewritingBehavior inboundMailRewritingBehavior,
            EmailAddress alternativeInternalAddress)
            : base(internalAddress, externalAddress, recipientRestrictionType, customRecipientDomainRestriction, isAutomaticEntry, inboundMailRewritingBehavior, alternativeInternalAddress)
        {
        }
    }
}
