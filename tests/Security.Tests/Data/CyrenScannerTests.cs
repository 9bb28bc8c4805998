/*
 * Runs the standard EICAR antivirus test string and a short text through CyrenScanner, expecting
 * malware to be found only for EICAR and no failure to be reported for the text.
 */
using System.IO;
using System.Text;
using System.Threading;
using Brarebex.EvdaDor.Cyren;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.WebServices;
using Xunit;

namespace Security.Tests.Data
{
    public class CyrenScannerTests
    {
        [Fact]
        public async System.Threading.Tasks.Task EicarTestFileIsMalwareAndOtherContentClean()
        {
            var scanner = new CyrenScanner(new CyrenService());
            byte[] eicar = Encoding.ASCII.GetBytes(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");

            MalwareScanResult malware = await scanner.ClassifyFileAsync(new MemoryStream(eicar), "eicar.com", CancellationToken.None);
            MalwareScanResult clean = await scanner.ClassifyFileAsync(new MemoryStream(Encoding.ASCII.GetBytes("Quarterly report")), "report.txt", CancellationToken.None);

            Assert.Equal(true, malware.MalwareFound);
            Assert.Equal(false, clean.MalwareFound);
            // A clean result also reports NoFailure, which tells it apart from a failed scan.
            Assert.Equal(MalwareScanFailure.NoFailure, clean.FailureReason);
        }
    }
}
