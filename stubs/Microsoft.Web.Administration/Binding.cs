// Stand-in for IIS's configuration API: a <binding> element of a site in applicationHost.config.
// The certificate hash, which IIS takes from HTTP.sys, is the binding's certificateHash attribute
// in hex.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Binding
    {
        private readonly XElement _Element;

        internal Binding(XElement element)
        {
            _Element = element;
        }

        public string Protocol => (string)_Element.Attribute("protocol");

        /// <summary>
        /// Gets the SHA-1 hash of the server certificate, or null for none.
        /// </summary>
        public byte[] CertificateHash
        {
            get
            {
                string hex = (string)_Element.Attribute("certificateHash");
                if (string.IsNullOrEmpty(hex))
                {
                    return null;
                }

                return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            }
        }
    }

    public sealed class BindingCollection : IEnumerable<Binding>
    {
        private readonly List<Binding> _Bindings;

        internal BindingCollection(IEnumerable<Binding> bindings)
        {
            _Bindings = bindings.ToList();
        }

        public IEnumerator<Binding> GetEnumerator() => _Bindings.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
