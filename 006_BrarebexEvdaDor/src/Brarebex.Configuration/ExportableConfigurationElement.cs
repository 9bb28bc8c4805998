using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Xml;

namespace Brarebex.Configuration
{
    /// <summary>
    /// The base class of the configuration elements whose settings are part of an export of the
    /// configuration, so that they can be taken over into another installation.
    /// </summary>
    public abstract class ExportableConfigurationElement : ConfigurationElement
    {
        private const string XmlElementName = "element";

        /// <summary>
        /// Returns a copy of this element, made from the XML the configuration file would hold for
        /// it, so that changes to the copy leave this element as it is.
        /// </summary>
        public ExportableConfigurationElement Export()
        {
            var copy = (ExportableConfigurationElement)Activator.CreateInstance(GetType(), true);

            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // An element holding only defaults writes nothing; its copy keeps the defaults too.
                if (!SerializeToXmlElement(writer, XmlElementName))
                {
                    return copy;
                }
            }

            using (var reader = XmlReader.Create(new StringReader(builder.ToString()), new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true }))
            {
                reader.MoveToContent();
                copy.DeserializeElement(reader, false);
            }

            return copy;
        }
    }
}
