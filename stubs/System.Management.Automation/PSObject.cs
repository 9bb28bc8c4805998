// Stand-in for the Windows PowerShell host (System.Management.Automation): an output object
// with named properties, looked up without regard to case as PowerShell does.
using System;
using System.Collections.Generic;

namespace System.Management.Automation
{
    public class PSObject
    {
        internal PSObject(IDictionary<string, object> properties)
        {
            Properties = new PSMemberInfoCollection<PSPropertyInfo>();
            foreach (var property in properties)
                Properties.Add(new PSPropertyInfo(property.Key, property.Value));
        }

        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; }
    }

    public class PSPropertyInfo
    {
        public PSPropertyInfo(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public class PSMemberInfoCollection<T> where T : PSPropertyInfo
    {
        private readonly Dictionary<string, T> _Members = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        internal void Add(T member) => _Members.Add(member.Name, member);

        /// <summary>
        /// An unknown name gives null.
        /// </summary>
        public T this[string name] => _Members.TryGetValue(name, out var member) ? member : null;
    }
}
