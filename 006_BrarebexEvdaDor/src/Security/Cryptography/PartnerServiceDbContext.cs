using System.Data.Entity;
using System.Linq;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	public class PartnerServiceDbContext : DbContext, IDatabaseKeyContext<PartnerCryptographicKey>
	{
		public PartnerServiceDbContext(string nameOrConnectionString)
			: base(nameOrConnectionString)
		{
		}

		public virtual DbSet<PartnerCryptographicKey> Keys { get; set; }

		public virtual DbSet<PartnerSetting> Partners { get; set; }

		/// <summary>
		/// One row per partner domain (a view over the settings, keys and domain trusts); read only.
		/// </summary>
		public IQueryable<PartnerSettingWithDomainTrust> PartnersWithDomainTrust => Set<PartnerSettingWithDomainTrust>();

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			modelBuilder.Entity<PartnerSettingWithDomainTrust>();
		}
	}
}
