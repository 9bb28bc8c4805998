using System.Collections.Generic;

using JetBrains.Annotations;

namespace Portal.Code
{
    /// <summary>
    /// Created only through model binding, so it has no constructor logic and the properties may be
    /// null.
    /// </summary>
    [UsedImplicitly]
    public sealed class PasswordRequest
    {
        public string Sender { get; set; }

        public IList<string> Recipients { get; set; }

        /// <summary>
        /// If set to <c>true</c> a password will be requested for any recipients
        /// that don't have one cached.
        /// </summary>
        public bool RequestPasswordsIfNotAvailable { get; set; }
    }
}
