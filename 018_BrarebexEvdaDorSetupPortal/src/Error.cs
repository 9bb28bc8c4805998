/*
 * Gives the numeric error code 1223 the name UserCancelled.
 */
namespace Brarebex.EvdaDor.Setup.Portal
{
    public enum Error
    {
        UserCancelled = 1223,
    }
}
