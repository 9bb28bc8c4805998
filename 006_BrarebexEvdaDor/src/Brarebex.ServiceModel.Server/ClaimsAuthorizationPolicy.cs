using System;
using System.Collections.Generic;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;

namespace Brarebex.ServiceModel.Server
{
    /// <summary>
    /// Makes the caller of an operation a <see cref="ClaimsPrincipal"/> of the identities WCF
    /// authenticated, for services hosted with <see cref="System.ServiceModel.Description.PrincipalPermissionMode.Custom"/>.
    /// </summary>
    public sealed class ClaimsAuthorizationPolicy : IAuthorizationPolicy
    {
        private const string IdentitiesProperty = "Identities";
        private const string PrincipalProperty = "Principal";

        public string Id { get; } = Guid.NewGuid().ToString();

        public ClaimSet Issuer => ClaimSet.System;

        public bool Evaluate(EvaluationContext evaluationContext, ref object state)
        {
            // An anonymous caller has no identities and becomes an unauthenticated principal.
            var identities = evaluationContext.Properties.TryGetValue(IdentitiesProperty, out object value) && value is IEnumerable<IIdentity> list
                                 ? list.Select(identity => identity as ClaimsIdentity ?? new ClaimsIdentity(identity)).ToList()
                                 : new List<ClaimsIdentity>();

            evaluationContext.Properties[PrincipalProperty] = identities.Count > 0
                                                                  ? new ClaimsPrincipal(identities)
                                                                  : new ClaimsPrincipal(new ClaimsIdentity());
            return true;
        }
    }
}
