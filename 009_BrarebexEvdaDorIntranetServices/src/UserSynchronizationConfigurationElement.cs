using System;
using System.Configuration;
using System.Runtime.Serialization;
using System.Xml;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// The base class of the user import sources of the intranet role. Each kind of source is
	/// written as an element of its own name, <see cref="ConfigurationElementName"/>.
	/// </summary>
	[Serializable]
	public abstract class UserSynchronizationConfigurationElement : SerializableConfigurationElement
	{
		/// <summary>
		/// The kinds of import sources are registered by
		/// <see cref="AddressSynchronizationConfigurationElementCollection"/>; the collection of the
		/// legacy file (<see cref="Legacy.SynchronizationScheduleCollection"/>) reads the same kinds
		/// and registers none, so they are registered here for it as well.
		/// </summary>
		static UserSynchronizationConfigurationElement()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(AddressSynchronizationConfigurationElementCollection).TypeHandle);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UserSynchronizationConfigurationElement"/> class.
		/// </summary>
		protected UserSynchronizationConfigurationElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UserSynchronizationConfigurationElement"/> class with the values of a serialized element.
		/// </summary>
		protected UserSynchronizationConfigurationElement(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Gets or sets the id of the import source.
		/// </summary>
		[ConfigurationProperty("id", IsRequired = true)]
		public Guid Id
		{
			get { return (Guid)this["id"]; }
			set { this["id"] = value; }
		}

		/// <summary>
		/// Gets the name of the element this kind of source is written as.
		/// </summary>
		public abstract string ConfigurationElementName { get; }

		/// <summary>
		/// Writes the element under <see cref="ConfigurationElementName"/>, whatever name the
		/// collection passes.
		/// </summary>
		protected override bool SerializeToXmlElement(XmlWriter writer, string elementName)
		{
			return base.SerializeToXmlElement(writer, ConfigurationElementName);
		}
	}
}
