using System;
using System.Collections.Generic;
using System.Linq;

using InfiniTec.Collection.Generic;

using JetBrains.Annotations;

using Brarebex.Net;
using Brarebex.EvdaDor.Legal;
using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.UserManagement
{
    /// <summary>
    /// Contains information about the user's profile.
    /// </summary>
    [Serializable]
    [ReplicationArtefactConfiguration(ReplicationTargetRoles.GatewayRole | ReplicationTargetRoles.ManagementService | ReplicationTargetRoles.ClusterRestoreTool, ReplicationPriority = ReplicationPriority.High)]
    public sealed class GatewayRoleUserReplicationArtifact : ReplicationArtifact, IEquatable<GatewayRoleUserReplicationArtifact>
    {
        /// <summary>
        /// This will be a string returned by the underyling directory service.
        /// </summary>
        /// <example>
        /// Active-Directory: samAccountname
        /// </example>
        [PublicAPI]
        public string UserName { get; }

        /// <summary>
        /// This will be a string containing the users human-readable full name
        /// </summary>
        [PublicAPI]
        public string DisplayName { get; }

        /// <summary>
        /// Contains the DeMail permissions of this user
        /// </summary>
        [PublicAPI]
        public DeMailPermissions DeMailPermissions { get; }

        /// <summary>
        /// Will contain the content filter set used for outbound mails
        /// </summary>
        [PublicAPI]
        public string OutboundContentFilterSet { get; }

        /// <summary>
        /// Will contain the content filter set used for inbound mails
        /// </summary>
        public string InboundContentFilterSet { get; }

        /// <summary>
        /// Defines the type of the specified update
        /// </summary>
        [PublicAPI]
        public UpdateType UpdateType { get; }

        /// <summary>
        /// Contains the list of email addresse the user got
        /// </summary>
        [PublicAPI]
        public IEnumerable<EmailAddress> EmailAddresses { get; }

        /// <summary>
        /// Contains the primary mail address
        /// </summary>
        [PublicAPI]
        public EmailAddress PrimaryMailAddress { get; }

        /// <summary>
        /// Indicates if the user is a vip user.
        /// </summary>
        public bool IsVipUser { get; }

        /// <summary>
        /// The first name of the user in the directory service.
        /// </summary>
        public string GivenName { get; }

        /// <summary>
        /// The last name of the user in the directory service.
        /// </summary>
        public string Surname { get; }

        /// <summary>
        /// The groups the user is a member of
        /// </summary>
        [PublicAPI]
        public IEnumerable<string> Groups { get; }

        /// <summary>
        /// A list of custom fields assigned to the user.
        /// </summary>
        public IEnumerable<CustomField> CustomFields { get; }

        /// <summary>
        /// The parameterless constructor is used only to build the Completed marker. All its
        /// properties keep their defaults, so UserName and the collections are null.
        /// </summary>
        private GatewayRoleUserReplicationArtifact()
        {
            /* Don't let anybody create this ctor */
        }

        public GatewayRoleUserReplicationArtifact(string userName, string displayName, DeMailPermissions deMailPermissions, string outboundContentFilterSet, string inboundContentFilterSet, EmailAddress primaryMailAddress, IEnumerable<EmailAddress> emailAddresses, IEnumerable<string> groups, IEnumerable<CustomField> customFields, bool isVipUser, string givenName, string surname, UpdateType updateType)
        {
            // A null user name returns right away and leaves every property at its default: the
            // collections stay null and UpdateType takes its default value, not an empty set. Such
            // an item equals any other item whose user name is null, including Completed.
            if (userName == null)
                return;

            UserName = userName;
            DisplayName = displayName;
            DeMailPermissions = deMailPermissions;
            OutboundContentFilterSet = outboundContentFilterSet;
            InboundContentFilterSet = inboundContentFilterSet;
            PrimaryMailAddress = primaryMailAddress;
            IsVipUser = isVipUser;
            GivenName = givenName;
            Surname = surname;
            // Null collections are replaced by empty sequences, so consumers can enumerate them
            // without null checks. Email addresses are always copied to a new list, while custom
            // fields and groups go through MaterializeIfRequired.
            CustomFields = customFields?.MaterializeIfRequired() ?? Enumerable.Empty<CustomField>();
            EmailAddresses = emailAddresses?.ToList() ?? Enumerable.Empty<EmailAddress>();
            Groups = groups?.MaterializeIfRequired() ?? Enumerable.Empty<string>();
            UpdateType = updateType;
        }

        /// <inheritdoc />
        public bool Equals(GatewayRoleUserReplicationArtifact other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only the user name decides equality, so two profiles for the same login are equal
            // even when their addresses, groups or filter sets differ. The comparison is ordinal
            // and case-sensitive.
            return Equals(other.UserName, UserName);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The exact type check stops instances of any other type from comparing equal, even
            // one that also has a user name.
            if (obj.GetType() != typeof(GatewayRoleUserReplicationArtifact))
                return false;

            return Equals((GatewayRoleUserReplicationArtifact)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash uses only the user name to match Equals. A null name hashes to 0, the same
            // as the Completed marker.
            return UserName?.GetHashCode() ?? 0;
        }
       
        /// <summary>
        /// The == and != operators call the static object.Equals, which handles two nulls or a
        /// single null and then uses the overridden Equals, so they compare by user name.
        /// </summary>
        public static bool operator ==(GatewayRoleUserReplicationArtifact left, GatewayRoleUserReplicationArtifact right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(GatewayRoleUserReplicationArtifact left, GatewayRoleUserReplicationArtifact right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Use this instance to indicate that all profiles got replicated into a specific storage.
        /// </summary>
        public static readonly GatewayRoleUserReplicationArtifact Completed = new GatewayRoleUserReplicationArtifact();
    }
}
