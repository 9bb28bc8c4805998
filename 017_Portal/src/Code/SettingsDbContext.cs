/*
 * Entity Framework context over partner settings, stored in Partner.Setting, together with a
 * separate set of local address settings.
 */
using JetBrains.Annotations;

using System.Data.Common;
using System.Data.Entity;

namespace Portal.Code
{
    public class SettingsDbContext : DbContext
    {
        /// <summary>
        /// Passes true for contextOwnsConnection, so disposing the context also disposes the given
        /// connection.
        /// </summary>
        internal SettingsDbContext(DbConnection connection)
            : base(connection, true)
        {
        }

        [PublicAPI]
        public SettingsDbContext(string connectionString)
            : base(connectionString)
        {
        }

        public virtual DbSet<PartnerSetting> Partners { get; set; }
        public virtual DbSet<LocalAddressSetting> LocalAddresses { get; set; }
    }

    /// <summary>
    /// Keyed by Domain then LocalPart. Each row names the content filter sets to use for inbound
    /// and outbound mail, stored as strings.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("Setting", Schema = "Partner")]
    [UsedImplicitly]
// ReSharper disable once ClassWithVirtualMembersNeverInherited.Global
    public class PartnerSetting
    {
        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.Schema.Column(Order = 0)]
        public virtual string Domain { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        [System.ComponentModel.DataAnnotations.Schema.Column(Order = 1)]
        public virtual string LocalPart { get; set; }

        public virtual string InboundContentFilterSet { get; set; }
        public virtual string OutboundContentFilterSet { get; set; }
    }
}
