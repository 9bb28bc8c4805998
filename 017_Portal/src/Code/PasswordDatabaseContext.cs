using System.Data.Entity;

using JetBrains.Annotations;

namespace Portal.Code
{
    /// <summary>
    /// The passwords of the portal's users (SymmetricEncryption.EncryptionPassword).
    /// </summary>
    public class PasswordDatabaseContext : DbContext
    {
        public DbSet<PdfEncryptionPassword> Passwords { get; set; }

        public PasswordDatabaseContext([NotNull] string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }
    }
}
