/*
 * Exposes an anti-spam service's initialization step and its mail queueing service.
 */
using Brarebex.EvdaDor.ProxySystem;

namespace Brarebex.EvdaDor.AntiSpam
{
    public interface IAntiSpamService
    {
        void Initialize();

        IMailQueueingService MailQueueingService { get; }
    }
}
