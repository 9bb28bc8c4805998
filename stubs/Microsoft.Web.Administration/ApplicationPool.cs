// Stand-in for IIS's configuration API: an application pool (<add> under <applicationPools>) of
// applicationHost.config. No worker process stands behind it: a pool is Started while its
// autoStart attribute is true (the default) and Stopped otherwise; Start and Stop change that
// attribute, which CommitChanges writes.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3
    }

    public sealed class ApplicationPool
    {
        private readonly XElement _Element;

        internal ApplicationPool(XElement element)
        {
            _Element = element;
        }

        public string Name => (string)_Element.Attribute("name");

        public ObjectState State => ((bool?)_Element.Attribute("autoStart") ?? true) ? ObjectState.Started : ObjectState.Stopped;

        public ObjectState Start()
        {
            _Element.SetAttributeValue("autoStart", "true");
            return State;
        }

        public ObjectState Stop()
        {
            _Element.SetAttributeValue("autoStart", "false");
            return State;
        }
    }

    public sealed class ApplicationPoolCollection : IEnumerable<ApplicationPool>
    {
        private readonly List<ApplicationPool> _Pools;

        internal ApplicationPoolCollection(IEnumerable<ApplicationPool> pools)
        {
            _Pools = pools.ToList();
        }

        public IEnumerator<ApplicationPool> GetEnumerator() => _Pools.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
