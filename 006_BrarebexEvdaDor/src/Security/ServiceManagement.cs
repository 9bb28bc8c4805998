using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// The role the current process runs in, and the Windows accounts the services of the roles
    /// run under.
    /// </summary>
    public static class ServiceManagement
    {
        /// <summary>
        /// The services run under their virtual service account, NT SERVICE\&lt;service name&gt;.
        /// The names follow the naming of the product's services, "BrarebexMailGateway" and the role.
        /// </summary>
        private static readonly Dictionary<EvdaDorRoles, string> ServiceNames = new Dictionary<EvdaDorRoles, string>
        {
            { EvdaDorRoles.Gateway, "BrarebexMailGatewayGateway" },
            { EvdaDorRoles.Management, "BrarebexMailGatewayManagement" },
            { EvdaDorRoles.Local, "BrarebexMailGatewayLocal" },
            { EvdaDorRoles.Intranet, "BrarebexMailGatewayIntranet" },
            { EvdaDorRoles.EnqsigWebPortal, "BrarebexMailGatewayWebPortal" },
            { EvdaDorRoles.LocalMailGw, "BrarebexMailGatewayLocalMailGw" },
            { EvdaDorRoles.Configuration, "BrarebexMailGatewayConfiguration" },
            { EvdaDorRoles.AutomaticRootCertificateUpdate, "BrarebexMailGatewayAutomaticRootCertificateUpdate" },
            { EvdaDorRoles.CorporateRole, "BrarebexMailGatewayCorporate" },
            { EvdaDorRoles.ProcessingServers, "BrarebexMailGatewayProcessingServers" }
        };

        /// <summary>
        /// Gets or sets the role of the current process. Set once at start-up by the host.
        /// </summary>
        public static EvdaDorRoles CurrentRole { get; set; }

        /// <summary>
        /// Gets the account the service of a single role runs under.
        /// </summary>
        /// <param name="role">One role, not a combination.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="role"/> is not a single role.</exception>
        [NotNull]
        public static IdentityReference GetServiceAccountPrincipal(EvdaDorRoles role)
        {
            if (!ServiceNames.TryGetValue(role, out string serviceName))
            {
                throw new ArgumentOutOfRangeException(nameof(role), role, "The value is not a single role.");
            }

            return new NTAccount("NT SERVICE", serviceName);
        }

        /// <summary>
        /// Gets the accounts of the services of every role contained in <paramref name="roles"/>.
        /// </summary>
        [NotNull]
        public static IEnumerable<IdentityReference> GetServiceAccountPrincipals(EvdaDorRoles roles)
        {
            return ServiceNames.Keys.Where(role => roles.HasFlag(role)).Select(GetServiceAccountPrincipal).ToList();
        }

        /// <summary>
        /// Runs the action if the current process holds administrative rights.
        /// </summary>
        /// <param name="action">The action that needs administrative rights.</param>
        /// <param name="throwIfNotElevated">
        /// <c>true</c> to throw an <see cref="UnauthorizedAccessException"/> when the process is not elevated;
        /// <c>false</c> to return <c>false</c> instead, so the caller can take another way.
        /// </param>
        /// <returns><c>true</c> if the action has been run; otherwise, <c>false</c>.</returns>
        public static bool RunWithElevatedPrivileges([NotNull] Action action, bool throwIfNotElevated)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            bool isElevated;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                isElevated = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }

            if (!isElevated)
            {
                if (throwIfNotElevated)
                {
                    throw new UnauthorizedAccessException("The process does not hold administrative rights.");
                }

                return false;
            }

            action();
            return true;
        }
    }
}
