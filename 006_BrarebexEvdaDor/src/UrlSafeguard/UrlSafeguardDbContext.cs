/*
 * Entity Framework context with two tables, whitelist entries and per-tenant settings. The
 * DbConnection constructor passes true, so the context owns and disposes that connection.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Runtime.Serialization;
using Brarebex.EvdaDor.UrlSafeguard;

namespace Brarebex.EvdaDor.UrlSafeguard
{
    public class UrlSafeguardDbContext : DbContext
    {
        public DbSet<WhitelistEntity> UrlSafeguardWhitelistEntries { get; set; }

        [IgnoreDataMember]
        public DbSet<UrlSafeguardSettings> Settings { get; set; }

        public UrlSafeguardDbContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        public UrlSafeguardDbContext(DbConnection connection)
            : base(connection, true)
        {
        }
    }
}
