/*
 * Identifies a group by its id, name and distinguished name.
 */
using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    public sealed class GroupReference
    {
        public string GroupId { get; set; }

        public string Name { get; set; }

        public string DistinguishedName { get; set; }
        
        /// <summary>
        /// The arguments come in the order distinguished name, name, id, which is the reverse of
        /// the property order.
        /// </summary>
        public GroupReference(string distinguishedName, string name, string groupId)
        {
            DistinguishedName = distinguishedName;
            Name = name;
            GroupId = groupId;
        }
    }
}
