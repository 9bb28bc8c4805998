/*
 * Holds the settable options for address rewriting: how addresses are generated, the mailbox type,
 * an address pattern and an internal group address.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    using Brarebex.Net;

    public class DeMailAddressRewritingConfiguration
    {
        public DeMailAddressGenerationOption AddressGeneration { get; set; }

        public DeMailMailboxType MailboxType { get; set; }

        public string DeMailAddressPattern { get; set; }

        public EmailAddress InternalGroupAddress { get; set; }
    }
}
