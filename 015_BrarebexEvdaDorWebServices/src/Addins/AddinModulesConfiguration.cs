/*
 * Holds two lists of add-in module descriptions, one for filters and one for actions, and the
 * constructor starts both empty so neither is null.
 */
using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices.Addins
{
    public class AddinModulesConfiguration
    {
        public List<AddinModuleDescription> AvailableFilters { get; set; }
        public List<AddinModuleDescription> AvailableActions { get; set; }

        public AddinModulesConfiguration()
        {
            AvailableActions = new List<AddinModuleDescription>();
            AvailableFilters = new List<AddinModuleDescription>();
        }
    }
}
