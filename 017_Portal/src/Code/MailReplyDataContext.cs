/*
 * Entity Framework context over reply limits, stored in the table Replies.Limit.
 */
using JetBrains.Annotations;

using System.Data.Common;
using System.Data.Entity;

namespace Portal.Code
{
    public class MailReplyDataContext : DbContext
    {
        public DbSet<ReplyLimit> ReplyLimits { get; set; }
        /// <summary>
        /// Accepts either a connection string name or a full connection string.
        /// </summary>
        public MailReplyDataContext([NotNull] string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }
    }

    /// <summary>
    /// The composite key is Id then ExternalAddress, so each row holds the count of replies used
    /// for one pair of the two.
    /// </summary>
    [UsedImplicitly]
    [System.ComponentModel.DataAnnotations.Schema.Table("Limit", Schema = "Replies")]
    // ReSharper disable once ClassWithVirtualMembersNeverInherited.Global
    public class ReplyLimit
    {
        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.Schema.Column(Order = 1)]
        public virtual string Id { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.Schema.Column(Order = 2)]
        public virtual string ExternalAddress { get; set; }

        public virtual int RepliesUsed { get; set; }
    }
}
