/*
 * Exposes a synchronization's group configuration collection along with its configuration element
 * name.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    public interface IUserSynchronizationWithGroups
    {
        GroupConfigurationElementCollection Groups { get; }
        string ConfigurationElementName { get; }
    }
}
