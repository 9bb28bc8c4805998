/*
 * Contract that asynchronously decides whether an email address counts as local.
 */
using System.Threading.Tasks;

using Brarebex.Net;

namespace Portal.Code
{
    public interface ILocalAddressService
    {
        Task<bool> IsLocalAddressAsync(EmailAddress address);
    }
}
