/*
 * Adds one call that reads every record a DNS message carries, across its three record sections.
 */
using System.Collections.Generic;
using System.Linq;

using ARSoft.Tools.Net.Dns;

namespace Brarebex.EvdaDor.Net
{
    internal static class DnsMessageExtension
    {
        public static IEnumerable<DnsRecordBase> GetAllRecords(this DnsMessage message)
        {
            // Yields answer, then additional, then authority records, which differs from the
            // answer-authority-additional order of a DNS message.
            return message.AnswerRecords.Concat(message.AdditionalRecords).Concat(message.AuthorityRecords);
        }
    }
}
