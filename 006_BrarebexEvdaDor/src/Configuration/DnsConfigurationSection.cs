using System;
using System.ComponentModel;
using System.Configuration;
using System.Net;
using JetBrains.Annotations;
using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The DNS settings: the servers for external queries and whether DANE (DNSSEC) is used.
	/// </summary>
	public class DnsConfigurationSection : ConfigurationSection
	{
		public const string ConfigurationSectionName = "brarebex.evdador.dns";

		[ConfigurationProperty("servers")]
		public DnsServerConfigurationElement Servers => (DnsServerConfigurationElement)this["servers"];

		[ConfigurationProperty("dane")]
		public DaneConfigurationElement Dane => (DaneConfigurationElement)this["dane"];

		/// <summary>
		/// Returns the stored section, or null if there is none.
		/// </summary>
		public static DnsConfigurationSection Open([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
				throw new ArgumentNullException(nameof(configurationManager));

			return configurationManager.GetSection<DnsConfigurationSection>(ConfigurationSectionName);
		}

		/// <summary>
		/// Adds a new, empty section to the configuration and returns it.
		/// </summary>
		public static DnsConfigurationSection Create([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
				throw new ArgumentNullException(nameof(configurationManager));

			var result = new DnsConfigurationSection();
			configurationManager.CreateSection(ConfigurationSectionName, result);
			return result;
		}
	}

	/// <summary>
	/// The DNS servers for external queries; both unset means the servers of the network interfaces.
	/// </summary>
	public class DnsServerConfigurationElement : ExportableConfigurationElement
	{
		[ConfigurationProperty("primaryServer")]
		[TypeConverter(typeof(IPAddressConverter))]
		public IPAddress PrimaryServer
		{
			get => (IPAddress)this["primaryServer"];
			set => this["primaryServer"] = value;
		}

		[ConfigurationProperty("secondaryServer")]
		[TypeConverter(typeof(IPAddressConverter))]
		public IPAddress SecondaryServer
		{
			get => (IPAddress)this["secondaryServer"];
			set => this["secondaryServer"] = value;
		}
	}

	/// <summary>
	/// Whether external queries are validated by DNSSEC, as DANE needs.
	/// </summary>
	public class DaneConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("isEnabled", DefaultValue = false)]
		public bool IsEnabled
		{
			get => (bool)this["isEnabled"];
			set => this["isEnabled"] = value;
		}
	}
}
