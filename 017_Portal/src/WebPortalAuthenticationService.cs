/*
 * Authenticates bearer-scheme requests by passing the token value to a lazily created intra web
 * role service. On success it returns a principal that holds only the large-files upload claim,
 * with authentication type Password.
 */
using System;
using System.Security.Claims;

using JetBrains.Annotations;

using Brarebex;
using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.WebServices;

namespace Portal
{
    [UsedImplicitly]
    internal sealed class WebPortalAuthenticationService : IAuthenticationService
    {
        private readonly Lazy<IIntraWebRoleService> _IntraWebRoleService;

        public WebPortalAuthenticationService([NotNull] Lazy<IIntraWebRoleService> intraWebRoleService)
        {
            // The Lazy wrapper delays creating the role service until the first bearer request
            // reaches TryAuthenticate.
            if (intraWebRoleService == null) throw new ArgumentNullException(nameof(intraWebRoleService));

            _IntraWebRoleService = intraWebRoleService;
        }

        public bool TryAuthenticate(string scheme, string value, out ClaimsPrincipal principal)
        {
            // A null or empty scheme or value throws rather than returning false.
            if (scheme.IsNullOrEmpty()) throw new ArgumentNullException(nameof(scheme));
            if (value.IsNullOrEmpty()) throw new ArgumentNullException(nameof(value));

            // Scheme matching ignores case, so Bearer and bearer both pass, while any other
            // scheme, or a token the role service rejects, yields false with a null principal.
            if (scheme.Equals("BEARER", StringComparison.OrdinalIgnoreCase) &&
                _IntraWebRoleService.Value.AuthenticateWebRole(value))
            {
                principal = new ClaimsPrincipal(new ClaimsIdentity(
                                                    new Claim(ClaimConstants.LargeFilesUploadClaimType, ClaimConstants.LargeFilesClaimValue).AsEnumerable(),
                                                    "Password"));
                return true;
            }

            principal = null;
            return false;
        }
        public void ConfigureAuthorizationFor(ClaimsPrincipal principal)
        {
        }
    }
}
