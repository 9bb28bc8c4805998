/*
 * Reports accepted and blocked counts for connections and for mails, each queried with a TimeSpan
 * age.
 */
using System;

namespace Brarebex.EvdaDor.AntiSpam
{
    public interface IMailProcessingStatistics
    {
        int GetAcceptedConnections(TimeSpan age);

        int GetBlockedConnections(TimeSpan age);

        int GetBlockedMails(TimeSpan age);

        int GetAcceptedMails(TimeSpan age);
    }
}
