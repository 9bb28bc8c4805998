using System.Configuration;
using System.Xml;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// The base class of the places a web role stores large files in. Each kind of storage is
    /// written as an element of the name it is registered with in
    /// <see cref="LargeFileStorageConfigurationElementCollection"/>.
    /// </summary>
    public abstract class LargeFileStorageConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the id of the web role that uses the storage.
        /// </summary>
        [ConfigurationProperty("roleId", IsKey = true)]
        public string RoleId
        {
            get { return (string)this["roleId"]; }
            set { this["roleId"] = value; }
        }

        /// <summary>
        /// Writes the element under the name its kind is registered with.
        /// </summary>
        protected override bool SerializeToXmlElement(XmlWriter writer, string elementName)
        {
            return base.SerializeToXmlElement(writer, LargeFileStorageConfigurationElementCollection.GetElementName(GetType()) ?? elementName);
        }
    }
}
