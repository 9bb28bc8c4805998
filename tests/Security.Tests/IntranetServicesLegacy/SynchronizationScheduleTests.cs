/*
 * Reads single schedule elements of the old file through SynchronizationSchedule.ReadXml, then
 * checks the parsed values and the next run date the schedule computes from a given time.
 */
using System;
using System.IO;
using System.Xml;
using Brarebex.EvdaDor.IntranetServices.Legacy;
using Xunit;

namespace Security.Tests.IntranetServicesLegacy
{
    public class SynchronizationScheduleTests
    {
        /// <summary>
        /// MoveToContent skips the XML declaration and whitespace so that ReadXml starts on the
        /// root element.
        /// </summary>
        private static SynchronizationSchedule Read(string xml)
        {
            var schedule = new SynchronizationSchedule();
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                schedule.ReadXml(reader);
            }
            return schedule;
        }

        // An old schedule element (with its obsolete "target") tells when the synchronization runs next.
        [Fact]
        public void ScheduleOfTheOldFileGivesTheNextExecution()
        {
            SynchronizationSchedule daily = Read(@"<SynchronizationSchedule name=""Directory"" id=""7f1c2a3e-0b4d-4e6f-8a9b-1c2d3e4f5a6b"" absoluteStartTime=""02:00:00"" target=""Synchronizer"" />");
            Assert.Equal("Directory", daily.Name);
            Assert.Equal(new Guid("7f1c2a3e-0b4d-4e6f-8a9b-1c2d3e4f5a6b"), daily.Id);
            Assert.True(daily.Enabled);
            Assert.Equal(TimeSpan.FromHours(2), daily.AbsoluteStartTime);
            Assert.Equal(DateTime.MinValue, daily.NextExecutionTime);
            // The start time is 02:00 and the reference time is today 03:00, so today's slot has
            // already passed and the next run is tomorrow at 02:00.
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(2), daily.CalculateNextExecutionDate(DateTime.Today.AddHours(3)));

            SynchronizationSchedule weekly = Read(@"<SynchronizationSchedule name=""Directory"" id=""7f1c2a3e-0b4d-4e6f-8a9b-1c2d3e4f5a6b"" synchronizationInterval=""7.00:00:00"" enabled=""false"" />");
            Assert.Null(weekly.AbsoluteStartTime);
            Assert.False(weekly.Enabled);
            // Without a start time the seven-day interval counts from the given time: yesterday
            // plus seven days is six days from today.
            Assert.Equal(DateTime.Today.AddDays(6), weekly.CalculateNextExecutionDate(DateTime.Today.AddDays(-1)));

            // A start time of one whole day is refused while reading, with a
            // ConfigurationException or a type derived from it.
            Assert.ThrowsAny<System.Configuration.ConfigurationException>(() => Read(@"<SynchronizationSchedule name=""Directory"" id=""7f1c2a3e-0b4d-4e6f-8a9b-1c2d3e4f5a6b"" absoluteStartTime=""1.00:00:00"" />"));
        }
    }
}
