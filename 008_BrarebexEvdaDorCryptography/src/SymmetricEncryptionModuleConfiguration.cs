using System;
using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Konfiguration von Verschlüsselungsmodulen
    /// </summary>
    [Serializable]
    public abstract class SymmetricEncryptionModuleConfiguration : SerializableConfigurationElement
    {
        #region Konstruktoren

        /// <summary>
        /// Initializes a new instance of the <see cref="SymmetricEncryptionModuleConfiguration"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected SymmetricEncryptionModuleConfiguration(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SymmetricEncryptionModuleConfiguration"/> class.
        /// </summary>
        protected SymmetricEncryptionModuleConfiguration()
        {
        }

        #endregion
    }

}
