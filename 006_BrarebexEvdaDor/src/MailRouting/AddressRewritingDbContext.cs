/*
 * Entity Framework context that exposes address mappings as a set for querying and saving, created
 * from a configured name, a connection string or an already opened database connection.
 */
using System.Data.Common;
using System.Data.Entity;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailRouting
{
    [UsedImplicitly]
    public class AddressRewritingDbContext : DbContext
    {
        public DbSet<AddressMapping> AddressMappings
        {
            get;
            set;
        }
            
        public AddressRewritingDbContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {            
        }

        /// <summary>
        /// Passing true makes the context own the connection, so disposing the context also
        /// disposes the supplied connection.
        /// </summary>
        internal AddressRewritingDbContext(DbConnection connection) : base(connection, true)
        {            
        }
    }
}
