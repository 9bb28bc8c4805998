using System;
using System.Configuration;
using System.Runtime.Serialization;

using JetBrains.Annotations;

using Brarebex.EvdaDor;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Synchronization settings for a generic LDAP directory, stored under the "genericLdap"
	/// element.
	/// </summary>
	[Serializable]
	[UsedImplicitly]
	public sealed class GenericLdapSynchronizationConfigurationElement : LdapSynchronizationConfigurationElement<GenericLdapDirectoryConnectionConfigurationElement>
	{
		/// <summary>
		/// The config section name.
		/// </summary>
		public const string ElementName = "genericLdap";

		/// <summary>
		/// Deserialization constructor required for the Serializable attribute.
		/// </summary>
		private GenericLdapSynchronizationConfigurationElement(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}


		/// <summary>
		/// Parameterless constructor used when the configuration system creates the element.
		/// </summary>
		public GenericLdapSynchronizationConfigurationElement()
		{
		}

		/// <summary>
		/// Gets or sets the name of the group objectclass.
		/// </summary>
		/// <value>The name of the group objectclass.</value>
		[ConfigurationProperty("groupObjectClass", DefaultValue="group")]
		public string GroupObjectClass
		{
			// Defaults to "group" when the attribute is absent.
			get { return (string)this["groupObjectClass"]; }
			set { this["groupObjectClass"] = value; }
		}

		/// <summary>
		/// Gets or sets the additional mail fields to import.
		/// </summary>
		[ConfigurationProperty("additionalMailFields")]
		public AdditionalMailFieldConfigurationElementCollection AdditionalMailFields
		{
			// Field names are unique within this collection, because the name is the key.
			get { return (AdditionalMailFieldConfigurationElementCollection)this["additionalMailFields"]; }
			set { this["additionalMailFields"] = value; }
		}

		/// <summary>
		/// Gets or sets the groups import search root.
		/// </summary>
		/// <value>The groups import search root.</value>
		[ConfigurationProperty("groupsSearchRoot")]
		public string GroupsSearchRoot
		{
			get { return (string)this["groupsSearchRoot"]; }
			set { this["groupsSearchRoot"] = value; }
		}

		/// <summary>
		/// Gets the type name of the directory. Used for serialization.
		/// </summary>
		/// <value>
		/// The directory provider type.
		/// </value>
		public override string ConfigurationElementName => ElementName;
	}
}
