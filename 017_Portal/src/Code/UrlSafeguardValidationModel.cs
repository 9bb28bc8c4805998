/*
 * Holds the result of a URL safeguard check with an optional override token and target domain, set
 * through either constructor or the properties.
 */
using JetBrains.Annotations;

namespace Portal.Code
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class UrlSafeguardValidationModel
    {
        /// <summary>
        /// Allows creation without arguments, with every property left at its default.
        /// </summary>
        public UrlSafeguardValidationModel()
        {

        }

        public UrlSafeguardValidationModel(UrlSafeguardValidationResultType result, string overrideToken = null, string targetDomain = null)
        {
            Result = result;
            OverrideToken = overrideToken;
            TargetDomain = targetDomain;
        }

        public UrlSafeguardValidationResultType Result { get; set; }

        public string OverrideToken { get; set; }

        public string TargetDomain { get; set; }
    }
}
