using System;

namespace Brarebex.EvdaDor.MailValidation
{
    /// <summary>
    /// Selects the standard rules to generate.
    /// </summary>
    [Flags]
    public enum StandardRuleFeatures
    {
        None = 0,

        Encryption = 1,

        Decryption = 2,

        Signing = 4,

        SignatureValidation = 8,

        All = Encryption | Decryption | Signing | SignatureValidation
    }
}
