/*
 * Declares a single method that accepts an array of detected WebSite objects.
 */
namespace Brarebex.EvdaDor.Setup.Portal
{
    public interface IIisDetectionServer
    {
        void ReportIisSites(WebSite[] sites);
    }
}
