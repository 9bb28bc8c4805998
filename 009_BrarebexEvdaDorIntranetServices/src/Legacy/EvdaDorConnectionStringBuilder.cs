using System;
using System.Data.Common;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices.Legacy
{
    /// <summary>
    /// Describes the connection of a EvdaDor Management Service.
    /// </summary>
    [Serializable]
    public class EvdaDorConnectionStringBuilder : DbConnectionStringBuilder, IXmlSerializable
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="EvdaDorConnectionStringBuilder"/> class.
        /// </summary>
        public EvdaDorConnectionStringBuilder()
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EvdaDorConnectionStringBuilder"/> class.
        /// </summary>
        public EvdaDorConnectionStringBuilder(string connectionString)
        {
            // Parsing is done by DbConnectionStringBuilder, which throws ArgumentException on
            // malformed input.
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Gets or sets the Server to which this connection should point.
        /// </summary>
        public string Server
        {
            get
            {
                // DbConnectionStringBuilder keys are case-insensitive, so "server=" in the string
                // also matches here.
                if (TryGetValue(@"Server", out object value))
                {
                    return (string)value;
                }
                return null;
            }
            set
            {
                this[@"Server"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the port to which this connection should point.
        /// </summary>
        public int Port
        {
            get
            {
                if (!TryGetValue(@"Port", out object value))
                {
                    // 80 is used both when the key is absent and when its value is not a valid
                    // integer.
                    return 80;
                }

                // A value set through the setter stays a boxed int, while a value parsed from a
                // string stays a string, so both forms must be handled.
                if (value is int intValue)
                {
                    return intValue;
                }

                if (int.TryParse((string)value, out int port))
                {
                    return port;
                }

                return 80;
            }
            set
            {
                this[@"Port"] = value;
            }
        }

        #region Implementation of IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Reads the whole element text as the connection string, replacing every existing key. An
        /// empty element leaves the builder empty.
        /// </summary>
        public void ReadXml([NotNull] XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            Clear();

            ConnectionString = reader.ReadElementContentAsString();
        }
        public void WriteXml([NotNull] XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Writes the connection string as element text, so ReadXml can read it back unchanged.
            writer.WriteString(ConnectionString);
        }
        #endregion
    }
}
