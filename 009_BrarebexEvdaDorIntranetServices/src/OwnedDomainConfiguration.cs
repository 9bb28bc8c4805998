/*
 * Pairs an owned domain name with its DKIM settings.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    [System.Serializable]
    public class OwnedDomainConfiguration
    {
        public string Name { get; set; }

        public DkimSettings Dkim { get; set; }
    }
}
