using System;
using System.Configuration;
using System.Runtime.Serialization;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents the settings used for synchronizing users from Active Directory.
	/// </summary>
	[Serializable]
	public sealed class ActiveDirectorySynchronizationConfigurationElement : LdapSynchronizationConfigurationElement<ActiveDirectoryConnectionConfigurationElement>
	{
		/// <summary>
		/// Defines the name of the element.
		/// </summary>
		public const string ElementName = "activeDirectory";

		/// <summary>
		/// Deserialization constructor required for the Serializable attribute; it is private
		/// because the class is sealed.
		/// </summary>
		private ActiveDirectorySynchronizationConfigurationElement(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ActiveDirectorySynchronizationConfigurationElement"/> class.
		/// </summary>
		[UsedImplicitly]
		public ActiveDirectorySynchronizationConfigurationElement()
		{
		}

		/// <summary>
		/// Gets or sets the name of the connection string.
		/// </summary>
		[Obsolete("Deprecated. Use the Connection property instead.")]
		[ConfigurationProperty("connectionStringName", IsRequired = false)]
		public string ConnectionStringName
		{
			get { return (string)this["connectionStringName"]; }
			set { this["connectionStringName"] = value; }
		}

		/// <summary>
		/// Gets or sets the user display name filter expression.
		/// </summary>
		[ConfigurationProperty("displayNameFilter", IsRequired = false)]
		public string DisplayNameFilter
		{
			get { return (string)this["displayNameFilter"]; }
			set { this["displayNameFilter"] = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to import only primary mail addresses.
		/// </summary>
		/// <remarks>If set to <c>true</c>, only the primary mail addresses will be imported; otherwise, all mail addresses will be imported.</remarks>
		[ConfigurationProperty("importOnlyPrimaryMailAddresses")]
		public bool ImportOnlyPrimaryMailAddresses
		{
			get { return (bool)this["importOnlyPrimaryMailAddresses"]; }
			set { this["importOnlyPrimaryMailAddresses"] = value; }
		}

		/// <summary>
		/// Gets the type name of the directory. Used for serialization.
		/// </summary>
		/// <value>
		/// The directory provider type.
		/// </value>
		public override string ConfigurationElementName => ElementName;

		/// <summary>
		///   Called when an unknown attribute is read from the configuration file.
		/// </summary>
		/// <returns>
		///   returns <c>true</c> if 
		///   <paramref name="name" />
		///    was deserialized; otherwise <c>false</c>
		/// </returns>
		/// <param name="name">Name of the unknown attribute.</param>
		/// <param name="value">Value of the unknown attribute.</param>
		/// <exception cref="T:System.Configuration.ConfigurationErrorsException">
		///   <paramref name="name" />
		///    is not defined as a configuration element.</exception>
		protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
		{
			// queryMode is accepted and ignored so that configuration files which still contain it
			// load without a ConfigurationErrorsException.
			if (name == "queryMode")
			{
				return true;
			}

			// importAllUsersAsActive is accepted and ignored for the same reason.
			if (name == "importAllUsersAsActive")
			{
				return true;
			}

			return base.OnDeserializeUnrecognizedAttribute(name, value);
		}

		/// <summary>
		///   Gets called after deserialization.
		/// </summary>
		protected override void PostDeserialize()
		{
			base.PostDeserialize();

			// Automatic De-Mail address generation set at directory level is pushed down to every
			// group as individual mailboxes, and the directory-level setting is then reset.
			if (DeMailAddressRewriting.AddressGeneration == DeMailAddressGenerationOption.Automatic)
			{
				foreach (GroupConfigurationElement group in Groups)
				{
					group.DeMailAddressRewriting.AddressGeneration = DeMailAddressGenerationOption.Automatic;
					group.DeMailAddressRewriting.DeMailAddressPattern = DeMailAddressRewriting.DeMailAddressPattern;
					group.DeMailAddressRewriting.MailboxType = DeMailMailboxType.Individual;
				}

				// Resetting the directory-level setting makes this move run once, because the
				// check above fails on the next load.
				DeMailAddressRewriting.AddressGeneration = DeMailAddressGenerationOption.None;
				DeMailAddressRewriting.DeMailAddressPattern = null;
			}
		}
	}
}
