/*
 * Loads the web service configuration, finds the server certificate named by thumbprint in the
 * local machine's personal store, and decides which callers may use the hosted services.
 * AuthorizeCaller admits Windows callers who are administrators, LocalSystem, or members of the
 * processing-server or management service accounts. It also admits certificate callers that are
 * listed as permitted or carry the server's own thumbprint. RegisterClientCertificate adds to that
 * permitted list, and ConfigureAuthorization installs AuthorizeCaller on a WCF host.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel;
using InfiniTec.Diagnostics;
using JetBrains.Annotations;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.ServiceModel.Server;

namespace Brarebex.EvdaDor.WebServices
{
    [UsedImplicitly]
    public class WebServicesConfigurator
    {
        public X509Certificate2 ServerCertificate { get; }

        protected Trace Trace { get; } = new Trace("Brarebex.EvdaDor.WebServices.Hosting");

        protected WebServiceConfigurationSection Configuration { get; }

        public WebServicesConfigurator(IConfigurationManager configurationManager, [CanBeNull] IDiagnosticsService diagnosticsService, bool validateServerCertificate)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            Configuration = WebServiceConfigurationSection.OpenOrCreate(configurationManager);

            // Find is called with validOnly false, so an expired or untrusted certificate with the
            // thumbprint is still returned.
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                ServerCertificate = store.Certificates
                                         .Find(X509FindType.FindByThumbprint, Configuration.ServerCertificateThumbprint, false)
                                         .OfType<X509Certificate2>()
                                         .FirstOrDefault();

                // With validation off, a missing certificate leaves ServerCertificate null; the
                // certificate branch of AuthorizeCaller allows for this.
                if (validateServerCertificate && ServerCertificate == null)
                {
                    throw new InvalidOperationException("The server certificate with the thumbprint " +
                                                        Configuration.ServerCertificateThumbprint +
                                                        " could not be found in the computer store for personal certificates.");
                }
            }
            finally
            {
                // Closing in finally releases the store even when the lookup throws.
                store.Close();
            }

            if (diagnosticsService != null)
            {
                diagnosticsService.RegisterTraceCategory("WebServices Hosting", Trace);
            }
        }

        internal void RegisterClientCertificate(X509Certificate2 clientCertificate)
        {
            if (clientCertificate == null)
            {
                throw new ArgumentNullException(nameof(clientCertificate));
            }

            // Duplicates are detected by the element's Key, and registering the same certificate
            // again only writes a log entry.
            var candidate = new PermittedClientCertificateElement
            {
                SubjectName = clientCertificate.Subject,
                CertificateThumbprint = clientCertificate.Thumbprint
            };
            if (!Configuration.PermittedClientCertificates.Contains(candidate.Key))
            {
                Trace.Verbose("Registering certificate {0} (Thumbprint {1}) as permitted client.", clientCertificate.Subject, clientCertificate.Thumbprint);

                Configuration.PermittedClientCertificates.Add(candidate);
            }
            else
            {
                Trace.Verbose("The certificate {0} (Thumbprint {1}) is already registered as permitted client.", clientCertificate.Subject, clientCertificate.Thumbprint);
            }
        }

        protected virtual bool AuthorizeCaller(MessageCredentialType credentialType, IIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            Trace.Verbose("Authorization attempt. Credentialtype: {0}, identity: {1}", credentialType, identity.Name);

            switch (credentialType)
            {
                case MessageCredentialType.Windows:
                    Trace.Verbose("Authentication mechanism is WindowsAuthentication.");

                    // The cast requires Windows credentials to come with a WindowsIdentity; any
                    // other identity type throws InvalidCastException.
                    var windowsIdentity = (WindowsIdentity)identity;
                    var principal = new WindowsPrincipal(windowsIdentity);
                    // Translate throws when the name cannot be mapped to a SID, so such a caller
                    // ends the check with an exception rather than a denial.
                    var sid = (SecurityIdentifier)new NTAccount(identity.Name).Translate(typeof(SecurityIdentifier));

                    // The conditions short-circuit in order, so the role lookups run only for
                    // callers who are not administrators.
                    return principal.IsInRole(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null)) ||
                           CheckRoleMembership(principal, EvdaDorRoles.ProcessingServers) ||
                           CheckRoleMembership(principal, EvdaDorRoles.Management) ||
                           sid == new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                case MessageCredentialType.Certificate:
                    Trace.Verbose("Authentication mechanism is CertificateAuthentication. Identity is {0}", identity.Name);

                    Trace.Verbose("Thumbprint of server certificate is {0}", ServerCertificate?.Thumbprint ?? "(null)");
                    // The identity name is matched case-insensitively against the permitted list,
                    // or must end with the server thumbprint. When ServerCertificate is null, only
                    // the list can admit a caller.
                    var certificateIsValid = Configuration.PermittedClientCertificates.Contains(identity.Name, StringComparer.OrdinalIgnoreCase) || ServerCertificate != null && identity.Name.EndsWith(ServerCertificate.Thumbprint, StringComparison.OrdinalIgnoreCase);
                    if (certificateIsValid)
                    {
                        Trace.Verbose("The certificate was accepted.");
                    }
                    else
                    {
                        Trace.Warning(2811, "The certificate {0} neither has the thumbprint of the server " +
                                            "{1} nor was it listed in the accepted certificates " +
                                            "of the server Access to this server will be denied. To fix this error, remove " +
                                            "and add the role to the Intranet role again.",
                                      identity.Name,
                                      ServerCertificate?.Thumbprint ?? "(null)");
                    }

                    return certificateIsValid;
            }

            // Any other credential type is refused.
            return false;
        }

        protected static bool CheckRoleMembership(WindowsPrincipal principal, EvdaDorRoles role)
        {
            SecurityIdentifier identity;

            try
            {
                // Any failure while resolving the service account counts as not being a member.
                identity = (SecurityIdentifier)Security.ServiceManagement.GetServiceAccountPrincipal(role).Translate(typeof(SecurityIdentifier));
            }
            catch
            {
                return false;
            }

            return principal.IsInRole(identity);
        }

        public void ConfigureAuthorization(System.ServiceModel.ServiceHost serviceHost)
        {
            // This replaces the host's authorization manager, so every call to that host is
            // checked by AuthorizeCaller.
            serviceHost.Authorization.ServiceAuthorizationManager =
                new CallbackAuthorizationManager(AuthorizeCaller);
        }
    }
}
