/*
 * Result of a mail address check: None (0), AddressExists or AddressIsAvailable.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    public enum MailAddressStatus
    {
        None = 0,
        AddressExists,
        AddressIsAvailable
    }
}
