/*
 * Entity Framework context that exposes the Certificate table, opened by a connection string or a
 * configured name.
 */
using System.Data.Entity;

namespace Brarebex.EvdaDor.Security
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Sonar Analysis", "", Justification = "")]
    public class CertificateDbContext : DbContext
    {
        public DbSet<Certificate> Certificates { get; set; }

        public CertificateDbContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }
    }
}
