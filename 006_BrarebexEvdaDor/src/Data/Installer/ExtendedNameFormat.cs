namespace Brarebex.EvdaDor.Data.Installer
{
    /// <summary>
    /// The name formats of GetComputerObjectName (EXTENDED_NAME_FORMAT of secur32.dll).
    /// </summary>
    internal enum ExtendedNameFormat
    {
        /// <summary>
        /// NameSamCompatible: the computer account as DOMAIN\NAME$.
        /// </summary>
        SamCompatibleNameSamCompatibleA = 2
    }
}
