/*
 * Base settings of a user import job: schedule, identity, enabled and running state, and execution
 * times. KnownType lets data contract serialization carry the three import subtypes as this type.
 */
using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    [KnownType(typeof(ActiveDirectoryUserImportConfiguration))]
    [KnownType(typeof(GenericLdapUserImportConfiguration))]
    [KnownType(typeof(TextFileUserImportConfiguration))]
    public class UserImportConfiguration
    {
        /// <summary>
        /// Nullable, so a job may have no interval.
        /// </summary>
        public TimeSpan? Interval { get; set; }
        public string Name { get; set; }
        public Guid Id { get; set; }
        public TimeSpan? AbsoluteStartTime { get; set; }
        public DateTime LastExecutionDate { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsRunning { get; set; }
        public DateTime NextExecutionTime { get; set; }
    }
}
