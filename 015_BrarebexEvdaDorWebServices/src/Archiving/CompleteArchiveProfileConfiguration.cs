/*
 * Profile base that adds to the simple profile a separate-attachment flag and a map from
 * gateway-role property names to archive property names.
 */
using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices.Archiving
{
    public abstract class CompleteArchiveProfileConfiguration : SimpleArchiveProfileConfiguration
    {
        public bool ArchiveAttachmentsSeparately { get; set; }

        public Dictionary<string, string> PropertyMappings { get; set; }
    }
}
