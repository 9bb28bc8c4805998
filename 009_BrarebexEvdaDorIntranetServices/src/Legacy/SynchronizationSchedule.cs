using System;
using System.Configuration;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.IntranetServices.Legacy
{
    /// <summary>
    /// Zeigt Informationen zur periodischen Ausführung eines Tasks an.
    /// </summary>
    public class SynchronizationSchedule : ConfigurationElement, IXmlSerializable
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="SynchronizationSchedule"/>-Klasse.
        /// </summary>
        public SynchronizationSchedule()
        {
        }

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="SynchronizationSchedule"/>-Klasse.
        /// </summary>
        /// <param name="name">Der Name des Tasks</param>
        public SynchronizationSchedule(string name)
        {
            // Id is required but is not set here; it must be assigned before the element is
            // serialized.
            Name = name;
        }

        /// <summary>
        /// Gets the name of the current element as written in the configuration file.
        /// </summary>
        public virtual string ElementName
        {
            get
            {
                return @"SynchronizationSchedule";
            }
        }

        /// <summary>
        /// Ruft das Startintervall eines Tasks ab, oder legt diese fest
        /// </summary>
        [ConfigurationProperty(@"synchronizationInterval", DefaultValue = "1.00:00:00", IsRequired = false)]
        public TimeSpan Interval
        {
            get
            {
                return (TimeSpan)this[@"synchronizationInterval"];
            }
            set
            {
                this[@"synchronizationInterval"] = value;
            }
        }

        /// <summary>
        /// Gibt den Namen des Task an
        /// </summary>
        [ConfigurationProperty(@"name", IsKey = false, IsRequired = true)]
        public string Name
        {
            get
            {
                return (string)this[@"name"];
            }
            set
            {
                this[@"name"] = value;
            }
        }

        /// <summary>
        /// Gibt die Id des Tasks zurück, oder legt diese fest
        /// </summary>
        [ConfigurationProperty(@"id", IsKey = false, IsRequired = true)]
        public Guid Id
        {
            get
            {
                return (Guid)this[@"id"];
            }
            set
            {
                this[@"id"] = value;
            }
        }

        /// <summary>
        /// Gibt die Zeit an, ab dem das Tasks frühestens ausgeführt werden darf
        /// </summary>
        [ConfigurationProperty(@"absoluteStartTime", IsRequired = false)]
        [TypeConverter(typeof(NullableTypeConverter<TimeSpan>))]
        [NullableTimeSpanValidator(MinValueString = @"00:00:00", MaxValueString = @"23:59:59")]
        public TimeSpan? AbsoluteStartTime
        {
            get
            {
                return (TimeSpan?)this[@"absoluteStartTime"];
            }
            set
            {
                this[@"absoluteStartTime"] = value;
            }
        }

        /// <summary>
        /// Gibt die letzte Ausführung des Tasks zurück, oder legt diese fest
        /// </summary>
        [ConfigurationProperty(@"lastExecutionDate", DefaultValue = "01.01.0001", IsRequired = false)]
        public DateTime LastExecutionDate
        {
            get
            {
                return (DateTime)this[@"lastExecutionDate"];
            }
            set
            {
                this[@"lastExecutionDate"] = value;
            }
        }

        /// <summary>
        /// Gibt zurück, ob der Task aktiviert worden ist oder nicht.
        /// </summary>
        [ConfigurationProperty(@"enabled", DefaultValue = true, IsRequired = false)]
        public bool Enabled
        {
            get
            {
                return (bool)this[@"enabled"];
            }
            set
            {
                this[@"enabled"] = value;
            }
        }

        /// <summary>
        /// Gets the next schedule after tbe last run date.
        /// </summary>
        public DateTime NextExecutionTime
        {
            get
            {
                return CalculateNextExecutionDate(LastExecutionDate);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SynchronizationSchedule"/> is running.
        /// </summary>
        /// <value>
        ///   <c>True</c> if this task is currently  running; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning { get; set; }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads the attributes through the configuration element machinery, so the same
            // validators and defaults apply as for the config file.
            DeserializeElement(reader, false);
        }

        public void WriteXml(XmlWriter writer)
        {
            SerializeElement(writer, false);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Called when an unknown attribute is encountered while deserializing.
        /// </summary>
        /// <returns>
        /// true when an unknown attribute is encountered while deserializing; otherwise, false.
        /// </returns>
        /// <param name="name">The name of the attribute that was encountered.</param>
        /// <param name="value">The value of the attribute that was encountered.</param>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            // A "target" attribute is accepted and ignored, so older files that still contain it
            // load without a ConfigurationErrorsException.
            if (name == @"target")
            {
                return true;
            }
            return base.OnDeserializeUnrecognizedAttribute(name, value);
        }

        #endregion

        /// <summary>
        /// Calculates the next execution date.
        /// </summary>
        public DateTime CalculateNextExecutionDate(DateTime date)
        {
            DateTime executionDate;

            // Daily mode: runs today at the start time if date is before it, otherwise tomorrow.
            // Example: start 02:00, date today 03:00, result tomorrow 02:00.
            if (AbsoluteStartTime != null)
            {
                executionDate = date < DateTime.Today + AbsoluteStartTime.Value ? DateTime.Today + AbsoluteStartTime.Value : DateTime.Today + TimeSpan.FromDays(1) + AbsoluteStartTime.Value;
            }
            else
            {
                // Example: last run yesterday 10:00 with the default one-day interval gives today
                // 10:00.
                executionDate = date + Interval;
            }

            // A time already in the past returns DateTime.MinValue, which means the task is due
            // now; for example, a task that has never run with the default interval always returns
            // MinValue.
            return executionDate < DateTime.Now ? DateTime.MinValue : executionDate;
        }

        /// <summary>
        /// Serializes the specified element using a specific <see cref="T:System.Xml.XmlWriter" /> and a serialization indicator to write the outer tags of the section.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter" /> that writes to the configuration file.</param>
        /// <param name="serializeCollectionKey">true if only the collection properties that differ from their default value should be written; otherwise, false.</param>
        public void Serialize(XmlWriter writer, bool serializeCollectionKey)
        {
            SerializeElement(writer, serializeCollectionKey);
        }

        /// <summary>
        /// Serizalizes the specified element to XML element using the supplied <see cref="T:System.Xml.XmlWriter" /> object.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter" /> that writes to the configuration file.</param>
        /// <param name="elementName">The name of the XML element.</param>
        /// <returns>A Boolean value indicating whether the XML was serialized.</returns>
        /// <exception cref="T:System.Security.SecurityException">The stack depth has been exceeded.</exception>
        protected override bool SerializeToXmlElement(XmlWriter writer, string elementName)
        {
            // Ignores the caller's name and writes the virtual ElementName, so subclasses control
            // the tag.
            return base.SerializeToXmlElement(writer, ElementName);
        }
    }
}
