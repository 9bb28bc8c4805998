/*
 * Answers whether a mail address belongs to a gateway user by looking it up in the LocalAddresses
 * set of a settings context opened for each call.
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
    /// Tells local addresses by the table [Partner].[LocalAddress], which holds the addresses of the gateway's users.
    /// </summary>
    [UsedImplicitly]
    internal sealed class LocalAddressService : ILocalAddressService
    {
        /// <summary>
        /// Lazy, so the database service is resolved only when the first lookup runs.
        /// </summary>
        private readonly Lazy<IDatabaseService> _Database;

        public LocalAddressService([NotNull] Lazy<IDatabaseService> database)
        {
            _Database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public async Task<bool> IsLocalAddressAsync(EmailAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            using (SettingsDbContext context = _Database.Value.CreateDbContext<SettingsDbContext>())
            {
                // Only the Address string is compared; whether case matters follows the database
                // column's collation.
                string mailAddress = address.Address;
                return await context.LocalAddresses.AnyAsync(a => a.MailAddress == mailAddress);
            }
        }
    }
}
