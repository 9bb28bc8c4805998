/*
 * Abstract base for every archive profile: a name, a list of target match strings, optional
 * LtansArchiving settings, and the inbound and outbound ArchiveEmails choices. Its KnownType
 * attributes list the three concrete profile types so data contract serialization can carry them
 * as this base type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brarebex.EvdaDor.Archiving;

namespace Brarebex.EvdaDor.WebServices.Archiving
{
    [Serializable]
    [KnownType(typeof(MailboxArchiveProfileConfiguration))]
    [KnownType(typeof(D3ArchiveProfileConfiguration))]
    [KnownType(typeof(FileSystemArchiveProfileConfiguration))]
    public abstract class SimpleArchiveProfileConfiguration
    {
        public string Name { get; set; }
        public IList<string> Targets { get; set; }
        public LtansArchivingConfiguration LtansArchiving { get; set; }
        public ArchiveEmails ArchiveInboundEmails { get; set; }
        public ArchiveEmails ArchiveOutboundEmails { get; set; }
    }
}
