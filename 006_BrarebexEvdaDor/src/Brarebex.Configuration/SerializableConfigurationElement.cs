using System;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

using JetBrains.Annotations;

namespace Brarebex.Configuration
{
    /// <summary>
    /// A configuration element that can be serialized as a whole, for example to pass it to a web
    /// service or to another role. It is serialized as the XML the configuration file would hold
    /// for it, so the same defaults and validators apply when it is read back.
    /// </summary>
    /// <remarks>
    /// A derived class that is to be deserialized needs a constructor taking a
    /// <see cref="SerializationInfo"/> and a <see cref="StreamingContext"/> that calls the one of
    /// this class.
    /// </remarks>
    [Serializable]
    public abstract class SerializableConfigurationElement : ConfigurationElement, ISerializable
    {
        private const string XmlEntryName = "xml";
        private const string XmlElementName = "element";

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableConfigurationElement"/> class.
        /// </summary>
        protected SerializableConfigurationElement()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableConfigurationElement"/> class with the values of a serialized element.
        /// </summary>
        /// <param name="info">The serialization info holding the XML of the element.</param>
        /// <param name="context">The streaming context.</param>
        protected SerializableConfigurationElement([NotNull] SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            string xml = info.GetString(XmlEntryName);
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true }))
            {
                reader.MoveToContent();
                DeserializeElement(reader, false);
            }
        }

        /// <summary>
        /// Writes the XML of this element into the serialization info.
        /// </summary>
        /// <param name="info">The serialization info to fill.</param>
        /// <param name="context">The streaming context.</param>
        public virtual void GetObjectData([NotNull] SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            var builder = new System.Text.StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // An element without a value worth writing still gets its start tag, so it reads
                // back as an element with its defaults.
                if (!SerializeToXmlElement(writer, XmlElementName))
                {
                    writer.WriteStartElement(XmlElementName);
                    writer.WriteEndElement();
                }
            }

            info.AddValue(XmlEntryName, builder.ToString());
        }
    }
}
