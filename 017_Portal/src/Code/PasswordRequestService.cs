/*
 * Keeps the portal's membership store in step with partner password settings and with password
 * changes replicated between nodes. Local changes, resets and registrations go through the
 * membership provider first. Only on success are they published as a replication artifact. The
 * constructor subscribes ProcessPasswordUpdate to those artifacts, so replicated updates recreate
 * the affected users here. Partner setting events create, update, delete or purge membership
 * entries, and partner passwords are decrypted with the secure data service. Initialize must
 * supply the trace before a partner password that cannot be decrypted is reported, because _Trace
 * is only set there.
 */
using System;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;
using System.Linq;

using Brarebex;
using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.Net;

using System.Collections.Generic;

using InfiniTec.Diagnostics;

using JetBrains.Annotations;
using Brarebex.EvdaDor.Text;
using System.Web.Security;

namespace Portal.Code
{
    [UsedImplicitly]
    internal class PasswordRequestService : IPasswordRequestService
    {
        private readonly IReplicationService _ReplicationService;

        private readonly ISecureDataService _SecureDataService;

        /// <summary>
        /// Set only by Initialize and stays null until then.
        /// </summary>
        private Trace _Trace;

        public PasswordRequestService(
            [NotNull] IConfigurationManager configurationManager,
            [NotNull] IReplicationService replicationService,
            [NotNull] IDatabaseService databaseService,
            [NotNull] ISecureDataService secureDataService,
            [NotNull] Lazy<IBasicWebPortalConfigurationService> webPortalConfigurationService,
            IPartnerSettingsService partnerSettingsService)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            if (databaseService == null)
            {
                throw new ArgumentNullException(nameof(databaseService));
            }

            _SecureDataService = secureDataService ?? throw new ArgumentNullException(nameof(secureDataService));
            _ReplicationService = replicationService ?? throw new ArgumentNullException(nameof(replicationService));
            // Registers the handler that applies replicated password updates; the subscription is
            // made once, when the service is built.
            _ReplicationService.SubscribeTo<SymmetricEncryptionPasswordUpdateReplicationArtifact>(ProcessPasswordUpdate);
            partnerSettingsService.PartnerRemoved += PartnerSettingsServiceOnPartnerRemoved;
            partnerSettingsService.PartnerAddedOrUpdated += PartnerSettingsServiceOnPartnerAddedOrUpdated;
        }

        /// <summary>
        /// Picks the action from the event. With a password and no existing user it creates one,
        /// and with a password and a user it overwrites the password. With no password it deletes
        /// the user, whether or not one exists. A null LocalPart becomes "*", the entry for a whole
        /// domain. Events without a domain are ignored.
        /// </summary>
        private void PartnerSettingsServiceOnPartnerAddedOrUpdated(object sender, PartnerPasswordChangedEventArgs e)
        {
            if(e.Domain.IsNullOrEmpty())
            {
                return;
            }

            EmailAddress address = EmailAddress.Create(e.LocalPart ?? "*", e.Domain, false);

            // Looked up by the full address so the branches below can tell whether the user
            // already exists.
            var existingUser = Membership.GetUser(address.Address, true);

            // create
            if(existingUser == null && e.EncryptedPassword.IsNotNullOrEmpty())
            {
                // A password that cannot be decrypted is traced and the event is dropped, leaving
                // the membership entry unchanged.
                if (!TryDecryptPassword(e.EncryptedPassword, out string decryptedPassword))
                {
                    TraceUndecryptablePassword(address);
                    return;
                }

                ((EnqsigMembershipProvider)Membership.Provider).CreateUser(address.Address, decryptedPassword, false, out MembershipCreateStatus _);
            }
            // update
            else if(e.EncryptedPassword.IsNotNullOrEmpty())
            {
                if (!TryDecryptPassword(e.EncryptedPassword, out string decryptedPassword))
                {
                    TraceUndecryptablePassword(address);
                    return;
                }

                ((EnqsigMembershipProvider)Membership.Provider).ChangePassword(address.Address, null, decryptedPassword);
            }
            // delete
            else
            {
                Membership.DeleteUser(address.Address);
            }
        }

        /// <summary>
        /// Builds one error message and writes it to the trace; the message names the domain for a
        /// "*" entry and the full address otherwise. ToStringAndFree hands the pooled builder back,
        /// so message must not be used after that call.
        /// </summary>
        private void TraceUndecryptablePassword(EmailAddress address)
        {
            PooledStringBuilder message = PooledStringBuilder.GetInstance();
            message.Builder.Append("The partner password for ");

            if(address.LocalPart == "*")
            {
                message.Builder.AppendFormat("the domain '{0}'", address.Domain);
            }
            else
            {
                message.Builder.AppendFormat("the user '{0}'", address.Address);
            }

            message.Builder.Append(" could not be decrypted.");
            message.Builder.AppendLine("The partner password can be repaired using the Powershell Cmdlet 'Repair-NspUndecryptablePartnerPassword'.");

            _Trace.Error(23896, message.ToStringAndFree());
        }

        /// <summary>
        /// Turns every exception from UnprotectString into a false result with a null password, so
        /// callers only branch on the return value.
        /// </summary>
        private bool TryDecryptPassword(byte[] encryptedPassword, out string decryptedPassword)
        {
            try
            {
                decryptedPassword = _SecureDataService.UnprotectString(encryptedPassword, null);
                return true;
            }
            catch(Exception)
            {
                decryptedPassword = null;
                return false;
            }
        }

        /// <summary>
        /// Clears the stored passwords for the removed partner's domain and local part through the
        /// provider; it is static because it touches no instance state.
        /// </summary>
        private static void PartnerSettingsServiceOnPartnerRemoved(object sender, PartnerSettingsEventArgs e)
        {
            ((EnqsigMembershipProvider)Membership.Provider).RemovePasswords(e.Domain, e.LocalPart);
        }

        public void Initialize(Trace trace)
        {
            _Trace = trace;
        }

        /// <summary>
        /// Returns false when no membership user exists for the address, or when the user's
        /// ChangePassword rejects the old or new password. Only a successful change is replicated,
        /// carrying the new plain password marked as validated.
        /// </summary>
        public bool TryChangePassword(EmailAddress address,
            string oldPassword,
            string newPassword)
        {
            var oldProvider = Membership.GetUser(address.Address, true);

            if(oldProvider == null)
            {
                return false;
            }

            if (!oldProvider.ChangePassword(oldPassword, newPassword))
            {
                return false;
            }

            _ReplicationService.Replicate(new SymmetricEncryptionPasswordUpdateReplicationArtifact(address, newPassword, validated: true));
            return true;
        }

        /// <summary>
        /// Same pattern as TryChangePassword, but the provider's reset path sets the password
        /// without the old one. The user must exist and the reset must succeed before anything is
        /// replicated.
        /// </summary>
        public bool TryResetPassword(EmailAddress address, string newPassword)
        {
            var oldProvider = Membership.GetUser(address.Address, true);

            if (oldProvider == null)
            {
                return false;
            }

            if (!((EnqsigMembershipProvider)Membership.Provider).TryResetPassword(address, newPassword))
            {
                return false;
            }

            _ReplicationService.Replicate(new SymmetricEncryptionPasswordUpdateReplicationArtifact(address, newPassword, validated: true));
            return true;
        }

        /// <summary>
        /// Delegates to the provider's TryEnablePasswordReset; nothing is replicated at this step.
        /// </summary>
        public bool TryInitiatePasswordReset(EmailAddress address)
        {
            return ((EnqsigMembershipProvider)Membership.Provider).TryEnablePasswordReset(address);
        }

        public bool IsPasswordResetPending(EmailAddress address)
        {
            return ((EnqsigMembershipProvider)Membership.Provider).IsPasswordResetPending(address);
        }

        /// <summary>
        /// Walks the batch from its end so the last artifact for each address wins. Earlier
        /// artifacts for the same address, compared case-insensitively, are skipped and their Ids
        /// are not yielded. For a kept artifact, an existing user is deleted and recreated with the
        /// new password, bypassing the password policy, or only deleted when the password is empty.
        /// With no existing user, an empty password does nothing. Example batch: a@x with "p1", b@x
        /// with "", A@X with "p2". A@X is applied, b@x is deleted, and a@x is skipped. As an
        /// iterator, nothing runs until the caller enumerates the result.
        /// </summary>
        private static IEnumerable<Guid> ProcessPasswordUpdate(ReplicationData<SymmetricEncryptionPasswordUpdateReplicationArtifact> artefacts)
        {
            HashSet<string> addresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var provider = (EnqsigMembershipProvider)Membership.Provider;
            foreach (ArtifactInfo<SymmetricEncryptionPasswordUpdateReplicationArtifact> artefact in artefacts.Artefacts.Reverse())
            {
                string address = artefact.Artifact.Address.Address;
                if (!addresses.Contains(address))
                {
                    addresses.Add(address);
                    string password = artefact.Artifact.Password;

                    // The user is found by email rather than by name; TryRegisterUser stores the
                    // address as both.
                    var existingUser = Membership.FindUsersByEmail(address).OfType<MembershipUser>().FirstOrDefault();

                    if (existingUser != null)
                    {
                        if (password.IsNotNullOrEmpty())
                        {
                            Membership.DeleteUser(existingUser.UserName);
                            provider.CreateUserIgnorePasswordPolicy(address, password);
                        }
                        else
                        {
                            Membership.DeleteUser(address);
                        }
                    }
                    else
                    {
                        if (password.IsNotNullOrEmpty())
                        {
                            provider.CreateUserIgnorePasswordPolicy(address, password);
                        }
                    }

                    yield return artefact.Id;
                }
            }
        }

        /// <summary>
        /// Parsing is left to RegistrationInfo.TryParse, which is handed the secure data service.
        /// </summary>
        public bool TryExtractRegistrationInfo(string value, out RegistrationInfo info)
        {
            return RegistrationInfo.TryParse(value, _SecureDataService, out info);
        }

        /// <summary>
        /// Creates an approved user whose name and email are both the address, with no question or
        /// answer. Any status other than Success returns false without replicating.
        /// </summary>
        public bool TryRegisterUser(EmailAddress address, string password)
        {
            Membership.CreateUser(address.Address, password, address.Address, null, null, true, null, out MembershipCreateStatus createStatus);

            if (createStatus != MembershipCreateStatus.Success)
            {
                return false;
            }

            _ReplicationService.Replicate(new SymmetricEncryptionPasswordUpdateReplicationArtifact(address, password, validated: true));
            return true;
        }
    }
}
