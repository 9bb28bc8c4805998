/*
 * Declares a single asynchronous validation method that yields true or false.
 */
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Setup.Portal
{
    public interface IAsyncValidatable
    {
        Task<bool> ValidateAsync();
    }
}
