using System.Data.Entity;

namespace Brarebex.EvdaDor.Replication
{
    /// <summary>
    /// The database context used to access the replication database
    /// </summary>
    public class ReplicationDBContext : DbContext
    {
        /// <summary>
        /// Initializes the database context
        /// </summary>
        /// <param name="connectionString"></param>
        public ReplicationDBContext(string connectionString)
            : base(connectionString)
        { }

        /// <summary>
        /// The replication artefacts
        /// </summary>
        public virtual DbSet<DatabaseArtefact> Artefacts { get; set; }
    }
}
