/*
 * Groups processing instruction descriptors with the separation character type; the Instructions
 * list stays null until it is assigned.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    using System.Collections.Generic;

    using Brarebex.EvdaDor.ProxySystem;

    public class ProcessingInstructionsConfiguration
    {
        public IList<ProcessingInstructionDescriptor> Instructions { get; set; }

        public ProcessingInstructionSeparationCharacterType SeparationCharacter { get; set; }
    }
}
