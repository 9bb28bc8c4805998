using System.Threading.Tasks;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Portal.Code
{
    public interface IReplyManagementService
    {
        /// <summary>
        /// Both arguments are annotated as not null.
        /// </summary>
        Task RecordReplyAsync([NotNull] string conversationId, [NotNull] EmailAddress sender);

        /// <summary>
        /// Gets how many replies the sender sent in the conversation.
        /// </summary>
        Task<int> GetRepliesUsedAsync([NotNull] string conversationId, [NotNull] EmailAddress sender);
    }
}
