/*
 * Defines three ways database authentication can be used: none, administrative, runtime.
 */
namespace Brarebex.EvdaDor.Setup.Portal
{
    public enum DatabaseAuthenticationUsage
    {
        None,
        Administrative,
        Runtime,
    }
}
