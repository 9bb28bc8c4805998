using System;
using System.Configuration;

namespace Brarebex.Configuration
{
    /// <summary>
    /// The base class of the configuration elements whose settings are part of an export of the
    /// configuration, so that they can be taken over into another installation.
    /// </summary>
    public abstract class ExportableConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Returns a copy of this element, so that changes to the copy leave this element as it is.
        /// </summary>
        public ExportableConfigurationElement Export()
        {
            var copy = (ExportableConfigurationElement)Activator.CreateInstance(GetType(), true);

            // Reset takes over the values of the given element; nested elements and the items of
            // collections are taken over into new instances.
            copy.Reset(this);

            return copy;
        }

        /// <summary>
        /// Takes over the values of <paramref name="element"/>, as made by <see cref="Export"/>.
        /// </summary>
        public void Import(ExportableConfigurationElement element)
        {
            Reset(element);
        }
    }
}
