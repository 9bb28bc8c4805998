using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A domain owned by this installation: the domain name, the tenant it belongs to and how its
	/// outbound mails are signed with DKIM.
	/// </summary>
	public sealed class OwnedDomainElement : ConfigurationElement
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OwnedDomainElement"/> class; used by the configuration system.
		/// </summary>
		[UsedImplicitly]
		public OwnedDomainElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OwnedDomainElement"/> class.
		/// </summary>
		/// <param name="name">The domain name.</param>
		/// <param name="tenant">The tenant the domain belongs to, or <c>null</c>.</param>
		/// <param name="dkim">The DKIM settings of the domain, or <c>null</c> to leave DKIM signing off.</param>
		public OwnedDomainElement(string name, [CanBeNull] string tenant, [CanBeNull] OwnedDomainDkimConfigurationElement dkim)
		{
			Name = name;

			if (tenant != null)
			{
				Tenant = tenant;
			}

			if (dkim != null)
			{
				Dkim.IsEnabled = dkim.IsEnabled;
				Dkim.Name = dkim.Name;
				Dkim.Domain = dkim.Domain;
			}
		}

		/// <summary>
		/// Gets or sets the domain name.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets or sets the tenant the domain belongs to.
		/// </summary>
		[ConfigurationProperty("tenant")]
		public string Tenant
		{
			get { return (string)this["tenant"]; }
			set { this["tenant"] = value; }
		}

		/// <summary>
		/// Gets the DKIM settings of the domain.
		/// </summary>
		[ConfigurationProperty("dkim")]
		public OwnedDomainDkimConfigurationElement Dkim => (OwnedDomainDkimConfigurationElement)this["dkim"];
	}
}
