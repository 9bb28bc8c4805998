/*
 * Report kinds: TrafficReport (1) or TopRatedAddresses (2), with None as 0.
 */
namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    public enum ReportType
    {
        None = 0,
        TrafficReport = 1,
        TopRatedAddresses = 2
    }
}
