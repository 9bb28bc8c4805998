/*
 * Recipient scopes: Organization is 1, Domain is 2, EmailAddress is 3 and None is 0.
 */
namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    public enum RecipientScope
    {
        None = 0,
        Organization = 1,
        Domain = 2,
        EmailAddress = 3
    }
}
