namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Base class for all generic encryption settings.
    /// </summary>
    public abstract class EncryptionSettings
    { }
}
