/*
 * Serializable data form of a group's settings, with the same settings as
 * GroupConfigurationElement plus the group name. The address rewriting is held as a
 * DeMailAddressRewritingConfiguration, not as a configuration element.
 */
using System;

using Brarebex.EvdaDor.Legal;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    public class GroupConfiguration
    {
        public string GroupId { get; set; }

        public string GroupName { get; set; }

        public DeMailPermissions DeMailPermissions { get; set; }

        public DeMailAddressRewritingConfiguration DeMailAddressRewriting { get; set; }

        public GroupAutoEnrollment AutoEnrollment { get; set; }

        public ContentFilterSetReference InboundContentFilterSet { get; set; }

        public ContentFilterSetReference OutboundContentFilterSet { get; set; }

        public bool IsVipUser { get; set; }

        /// <summary>
        /// Leaves every property at its default, and callers fill them through the setters.
        /// </summary>
        public GroupConfiguration()
        {
            
        }
    }
}
