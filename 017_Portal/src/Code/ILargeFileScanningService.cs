/*
 * Contract that schedules a scan of an item for a date, with an encryption key.
 */
using System;
using System.Threading.Tasks;

namespace Portal.Code
{
    public interface ILargeFileScanningService
    {
        Task ScheduleScanAsync(string id, DateTime scanDate, byte[] encryptionKey, bool releaseFromQuarantine);
    }
}
