using System;
using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A DKIM key of a signing domain: an RSA key, an Ed25519 key or both, each with the selector
	/// its public key is published under in the DNS. The private keys are stored protected.
	/// </summary>
	public sealed class DkimKeyConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the signing domain.
		/// </summary>
		[ConfigurationProperty("domain", IsRequired = true, IsKey = true)]
		public string Domain
		{
			get { return (string)this["domain"]; }
			set { this["domain"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the key, unique within its domain.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return (string)this["name"]; }
			set { this["name"] = value; }
		}

		/// <summary>
		/// Gets or sets the selector of the RSA key.
		/// </summary>
		[ConfigurationProperty("rsaSelector")]
		public string RsaSelector
		{
			get { return (string)this["rsaSelector"]; }
			set { this["rsaSelector"] = value; }
		}

		/// <summary>
		/// Gets or sets the RSA private key, or <c>null</c> if the domain has none.
		/// </summary>
		public byte[] RsaPrivateKey
		{
			get { return FromBase64(ProtectedRsaPrivateKey); }
			set { ProtectedRsaPrivateKey = ToBase64(value); }
		}

		/// <summary>
		/// Gets or sets the selector of the Ed25519 key.
		/// </summary>
		[ConfigurationProperty("edDsaSelector")]
		public string EdDsaSelector
		{
			get { return (string)this["edDsaSelector"]; }
			set { this["edDsaSelector"] = value; }
		}

		/// <summary>
		/// Gets or sets the seed of the Ed25519 private key, or <c>null</c> if the domain has none.
		/// </summary>
		public byte[] EdDsaKeySeed
		{
			get { return FromBase64(ProtectedEdDsaKeySeed); }
			set { ProtectedEdDsaKeySeed = ToBase64(value); }
		}

		[ConfigurationProperty("rsaPrivateKey")]
		[TypeConverter(typeof(DpapiProtectedStringConverter))]
		private string ProtectedRsaPrivateKey
		{
			get { return (string)this["rsaPrivateKey"]; }
			set { this["rsaPrivateKey"] = value; }
		}

		[ConfigurationProperty("edDsaKeySeed")]
		[TypeConverter(typeof(DpapiProtectedStringConverter))]
		private string ProtectedEdDsaKeySeed
		{
			get { return (string)this["edDsaKeySeed"]; }
			set { this["edDsaKeySeed"] = value; }
		}

		/// <summary>
		/// Gets the key a DKIM key is stored under in its collection: the signing domain, without
		/// regard to case, and the name.
		/// </summary>
		/// <param name="domain">The signing domain.</param>
		/// <param name="name">The name of the key.</param>
		/// <returns>The key, for example <c>EXAMPLE.COM/default</c>.</returns>
		public static string GetKey(string domain, string name)
		{
			return (domain ?? string.Empty).ToUpperInvariant() + "/" + name;
		}

		private static byte[] FromBase64(string text)
		{
			return string.IsNullOrEmpty(text) ? null : Convert.FromBase64String(text);
		}

		private static string ToBase64(byte[] data)
		{
			return data == null || data.Length == 0 ? null : Convert.ToBase64String(data);
		}
	}
}
