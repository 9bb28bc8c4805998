using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// The permitted client certificates, keyed and enumerated by <see cref="PermittedClientCertificateElement.Key"/>.
    /// </summary>
    [ConfigurationCollection(typeof(PermittedClientCertificateElement))]
    public sealed class PermittedClientCertificateElementCollection : ConfigurationElementCollection<PermittedClientCertificateElement, string>, IEnumerable<string>
    {
        /// <summary>
        /// Returns whether a certificate with the given key is permitted; keys are compared case-insensitively.
        /// </summary>
        public bool Contains(string key)
        {
            return ((IEnumerable<string>)this).Contains(key, StringComparer.OrdinalIgnoreCase);
        }

        protected override object GetElementKey(PermittedClientCertificateElement element)
        {
            return element.Key;
        }

        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            return ((IEnumerable<PermittedClientCertificateElement>)this).Select(element => element.Key).GetEnumerator();
        }
    }
}
