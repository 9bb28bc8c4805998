using System.Security.Claims;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Defines a toolbox to handle authentication for REST endpoints.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Tries to authorize the requesting user. If the authentication succeeds, you may access the request's principal via HttpContext.User.
        /// If the authentication fails, an attempt will be made to authenticate via the EvdaDor Identity service. Else, a 401 (Unauthorized) message is sent to the client. 
        /// </summary>
        /// <param name="scheme">The authentication scheme to use.</param>
        /// <param name="value">The value forming the authentication.</param>
        /// <param name="principal">If the authentication succeeds, the user's ClaimsPrincipal.</param>
        /// <returns><c>true</c> if the authentication was successful.</returns>
        bool TryAuthenticate(string scheme, string value, out ClaimsPrincipal principal);

        /// <summary>
        /// Manually run the authorization configuration for add EvdaDor REST endpoints configured via the appropriate PermissionOverride attribute.
        /// The overrides can be found in the Brarebex.EvdaDor.WebServices.Api namespace of Brarebex.EvdaDor.WebServices.dll. 
        /// </summary>
        /// <param name="principal">The principal to authorize.</param>
        void ConfigureAuthorizationFor(ClaimsPrincipal principal);
    }
}
