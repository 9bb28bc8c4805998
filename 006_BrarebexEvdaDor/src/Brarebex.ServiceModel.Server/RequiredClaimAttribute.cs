using System;

namespace Brarebex.ServiceModel.Server
{
    /// <summary>
    /// Declares the claim a caller must hold to call the operations of a service contract or a single operation.
    /// A claim on an operation applies in addition to the claim on its contract.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class RequiredClaimAttribute : Attribute
    {
        /// <param name="claimType">The type of the claim, see <see cref="WellKnownIdentityClaimTypes" />.</param>
        /// <param name="resource">The resource the claim must grant, see <see cref="WellKnownIdentityResources" />.</param>
        public RequiredClaimAttribute(string claimType, string resource)
        {
            if (string.IsNullOrEmpty(claimType))
            {
                throw new ArgumentNullException(nameof(claimType));
            }

            if (string.IsNullOrEmpty(resource))
            {
                throw new ArgumentNullException(nameof(resource));
            }

            ClaimType = claimType;
            Resource = resource;
        }

        public string ClaimType { get; }

        public string Resource { get; }
    }
}
