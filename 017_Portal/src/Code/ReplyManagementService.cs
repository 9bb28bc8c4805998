/*
 * Keeps one counter row per conversation id and external sender address: RecordReplyAsync creates
 * the row on first use and increments it, GetRepliesUsedAsync reads it, yielding zero when no row
 * exists.
 */
using System;
using System.Data.Entity;
using System.Threading.Tasks;

using JetBrains.Annotations;

using Brarebex.Net;
using Brarebex.EvdaDor.Data;

namespace Portal.Code
{
    /// <summary>
    /// Counts the replies an external address sent in a conversation, in the table [Replies].[Limit].
    /// </summary>
    [UsedImplicitly]
    internal sealed class ReplyManagementService : IReplyManagementService
    {
        private readonly Lazy<IDatabaseService> _Database;

        public ReplyManagementService([NotNull] Lazy<IDatabaseService> database)
        {
            _Database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public async Task RecordReplyAsync(string conversationId, EmailAddress sender)
        {
            if (conversationId == null)
            {
                throw new ArgumentNullException(nameof(conversationId));
            }

            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            // Each call opens and disposes its own context; nothing is cached between calls.
            using (MailReplyDataContext context = _Database.Value.CreateDbContext<MailReplyDataContext>())
            {
                ReplyLimit limit = await context.ReplyLimits.FirstOrDefaultAsync(l => l.Id == conversationId && l.ExternalAddress == sender.Address);
                // No row yet for this pair: one is added, and the increment below applies to it as
                // to an existing row.
                if (limit == null)
                {
                    limit = new ReplyLimit { Id = conversationId, ExternalAddress = sender.Address };
                    context.ReplyLimits.Add(limit);
                }

                limit.RepliesUsed++;
                // One SaveChangesAsync both inserts a new row and updates an existing one.
                await context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Reads only; the count changes just through RecordReplyAsync.
        /// </summary>
        public async Task<int> GetRepliesUsedAsync(string conversationId, EmailAddress sender)
        {
            using (MailReplyDataContext context = _Database.Value.CreateDbContext<MailReplyDataContext>())
            {
                ReplyLimit limit = await context.ReplyLimits.FirstOrDefaultAsync(l => l.Id == conversationId && l.ExternalAddress == sender.Address);
                // A missing row means no replies yet, so 0 is returned.
                return limit?.RepliesUsed ?? 0;
            }
        }
    }
}
