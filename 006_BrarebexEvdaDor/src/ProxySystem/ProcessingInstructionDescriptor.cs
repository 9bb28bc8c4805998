using System;

namespace Brarebex.EvdaDor.ProxySystem
{
    /// <summary>
    /// Describes a processing instruction a sender can put in the subject of a mail.
    /// </summary>
    [Serializable]
    public class ProcessingInstructionDescriptor
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the gateway evaluates the instruction.
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
