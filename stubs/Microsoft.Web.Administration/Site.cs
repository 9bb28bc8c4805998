// Stand-in for IIS's configuration API: a <site> element of applicationHost.config.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Site
    {
        private readonly XElement _Element;

        internal Site(XElement element)
        {
            _Element = element;
            Bindings = new BindingCollection((element.Element("bindings")?.Elements("binding") ?? Enumerable.Empty<XElement>()).Select(binding => new Binding(binding)));
        }

        public string Name => (string)_Element.Attribute("name");

        public long Id => (long?)_Element.Attribute("id") ?? 0;

        public BindingCollection Bindings { get; }
    }

    public sealed class SiteCollection : IEnumerable<Site>
    {
        private readonly List<Site> _Sites;

        internal SiteCollection(IEnumerable<Site> sites)
        {
            _Sites = sites.ToList();
        }

        public IEnumerator<Site> GetEnumerator() => _Sites.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
