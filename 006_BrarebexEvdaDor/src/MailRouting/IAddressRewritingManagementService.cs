using System;
using System.Collections.Generic;

using Brarebex.Net;

namespace Brarebex.EvdaDor.MailRouting
{
    /// <summary>
    /// Stores the address rewriting rules and finds the rule for a sender and recipient.
    /// </summary>
    public interface IAddressRewritingManagementService
    {
        void Initialize();

        AddressRewritingEntry GetRewritingEntryOrNull(EmailAddress sender, EmailAddress recipient);

        bool TryMapExternalAddressToInternalAddress(EmailAddress externalAddress, out EmailAddress internalAddress);

        IEnumerable<AddressRewritingEntry> GetRewritingEntries();

        AddressRewritingAddResult TryAdd(AddressRewritingEntry entry);

        void Remove(EmailAddress address);

        void Remove(Guid id);

        void RemoveAutomaticEntries(IEnumerable<EmailAddress> addresses);
    }
}
