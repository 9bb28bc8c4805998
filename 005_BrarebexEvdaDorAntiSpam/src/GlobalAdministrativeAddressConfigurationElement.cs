namespace Brarebex.EvdaDor.AntiSpam
{
    /// <summary>
    /// The administrative address used for all domains that have none of their own.
    /// </summary>
    public sealed class GlobalAdministrativeAddressConfigurationElement : AdministrativeAddressConfigurationElement
    {
    }
}
