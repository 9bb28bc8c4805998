/*
 * Sort keys for user statistics, numbered 1 to 4 after None (0).
 */
namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    public enum UserStatisticSortKey
    {
        None = 0,
        Date = 1,
        Traffic = 2,
        MailCount = 3,
        SpamPercentage = 4
    }
}
