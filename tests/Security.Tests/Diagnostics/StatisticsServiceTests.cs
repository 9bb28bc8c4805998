using System.Collections.Generic;
using Brarebex.EvdaDor.Diagnostics;
using Xunit;

namespace Security.Tests.Diagnostics
{
    public class StatisticsServiceTests
    {
        // The counters are declared in an "auditionsystem.config" resource of the entry assembly; the test host has none.
        [Fact]
        public void CountersThatAreNotDeclaredRecordNothing()
        {
            var statistics = new StatisticsService();

            IPerformanceCounter counter = statistics.GetCounter("Mails received");
            counter.Increment();
            counter.SetValue(5);
            statistics.GetMultiInstanceCounter<string>("Mails per connector")["smtp"].IncrementBy(2);

            Assert.Same(statistics.GetCounter("Mails received"), statistics.GetCounter("Mails sent", "smtp", true));
            Assert.Throws<KeyNotFoundException>(() => statistics.ResetTotalCounter("Mails received"));
        }
    }
}
