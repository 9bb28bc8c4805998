/*
 * Reads and writes SChannel settings under HKEY_LOCAL_MACHINE to move a Windows machine between
 * its default TLS state and a fixed set of hardened values. All target values live in one table
 * keyed by registry path and value name. GetCurrentConfiguration compares each table value with
 * the registry and folds the results into one state. ApplyConfiguration first checks that state,
 * then either writes every table value or deletes every one. Deleting only removes values, so keys
 * created while hardening stay in place but empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using JetBrains.Annotations;

using Microsoft.Win32;

using Brarebex;

namespace Brarebex.EvdaDor.Security
{
	public static class TlsSettingsManager
	{
		/// <summary>
		/// Registry paths of the SChannel cipher subkeys, each relative to HKEY_LOCAL_MACHINE; the
		/// table below enables or disables each one through its Enabled value.
		/// </summary>
		private static class Ciphers
		{
			// ReSharper disable once MemberHidesStaticFromOuterClass
			public const string Null = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\NULL";
			public const string Des56 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\DES 56/56";
			public const string Rc2_40 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\RC2 40/128";
			public const string Rc2_56 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\RC2 56/128";
			public const string Rc2_128 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\RC2 128/128";
			public const string Rc4_40 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\RC4 40/128";
			public const string Rc4_56 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\RC4 56/128";
			public const string Rc4_64 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\RC4 64/128";
			public const string Rc4_128 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\RC4 128/128";
			public const string TripleDes = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\Triple DES 168";
			public const string Aes128 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\AES 128/128";
			public const string Aes256 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\AES 256/256";
		}

		private static class CipherSuites
		{
			/// <summary>
			/// Path of the policy key whose Functions value holds the ordered, comma-joined list of
			/// cipher suite names built from the array below.
			/// </summary>
			public const string RegistryLocation = @"SOFTWARE\Policies\Microsoft\Cryptography\Configuration\SSL\00010002";
			/// <summary>
			/// The order of this array becomes the order of the Functions string, since Where and
			/// Select keep it. An entry with only a minimum is kept from that OS version up. An
			/// entry with only a maximum is kept up to it. An entry with neither bound is kept on
			/// every OS.
			/// </summary>
			public static readonly CipherSuiteEntry[] CipherSuitesBestPractices =
			{
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384_P521", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384_P384", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384_P256", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256_P521", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256_P384", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256_P256", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA_P521", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA_P384", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA_P256", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA_P521", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA_P384", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA_P256", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384_P521", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384_P384", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256_P521", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256_P384", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256_P256", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384_P521", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384_P384", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256_P521", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256_P384", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256_P256", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA_P521", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA_P384", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA_P256", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA", OSVersion.Windows2016), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA_P521", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA_P384", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA_P256", maximumOS: OSVersion.Windows2012R2), 
				new CipherSuiteEntry("TLS_RSA_WITH_AES_256_GCM_SHA384"), 
				new CipherSuiteEntry("TLS_RSA_WITH_AES_128_GCM_SHA256"), 
				new CipherSuiteEntry("TLS_RSA_WITH_AES_256_CBC_SHA256"), 
				new CipherSuiteEntry("TLS_RSA_WITH_AES_128_CBC_SHA256"), 
				new CipherSuiteEntry("TLS_RSA_WITH_AES_256_CBC_SHA"), 
				new CipherSuiteEntry("TLS_RSA_WITH_AES_128_CBC_SHA")
			};
		}

		/// <summary>
		/// One cipher suite name with optional OS version bounds, where a null bound leaves that
		/// side open; SupportedOnOS reads the bounds.
		/// </summary>
		public class CipherSuiteEntry
		{
			public string Name { get; }
			/// <summary>
			/// Compared against the running OS's Major.Minor version only, so the bound itself
			/// should carry just those two parts to compare as expected.
			/// </summary>
			public Version MininumOS { get; }
			public Version MaximumOS { get; }

			public CipherSuiteEntry(string name, Version mininumOS = null, Version maximumOS = null)
			{
				Name = name;
				MininumOS = mininumOS;
				MaximumOS = maximumOS;
			}
		}

		/// <summary>
		/// Names of the registry values written under the SChannel and policy keys; all of them are
		/// read through the BestPracticeValues table.
		/// </summary>
		private static class Fields
		{
			public const string Enabled = "Enabled";
			public const string DisabledByDefault = "DisabledByDefault";
			public const string Functions = "Functions";
			public const string ClientMinKeyBitLength = "ClientMinKeyBitLength";
		}

		/// <summary>
		/// Hash subkeys; the table sets Enabled on all of them to the enabled DWORD.
		/// </summary>
		private static class Hashes
		{
			public const string Md5 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Hashes\MD5";
			public const string Sha = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Hashes\SHA";
			public const string Sha256 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Hashes\SHA256";
			public const string Sha384 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Hashes\SHA384";
			public const string Sha512 = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Hashes\SHA512";
		}

		/// <summary>
		/// Key exchange subkeys; PKCS additionally gets a minimum client key length.
		/// </summary>
		private static class KeyExchangeAlgoritms
		{
			public const string DiffieHellman = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\KeyExchangeAlgorithms\Diffie-Hellman";
			public const string Pkcs = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\KeyExchangeAlgorithms\PKCS";
			public const string Ecdh = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\KeyExchangeAlgorithms\ECDH";
		}

		/// <summary>
		/// Server and client subkeys for each protocol; each gets both Enabled and
		/// DisabledByDefault, so a protocol counts as best practice only when both values match.
		/// </summary>
		private static class Protocols
		{
			public const string MultiProtocolUnifiedHelloServer = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\Multi-Protocol Unified Hello\Server";
			public const string Pct1Server = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\PCT 1.0\Server";
			public const string Ssl2Server = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\SSL 2.0\Server";
			public const string Ssl3Server = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\SSL 3.0\Server";
			public const string Tls10Server = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.0\Server";
			public const string Tls11Server = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Server";
			public const string Tls12Server = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Server";

			public const string MultiProtocolUnifiedHelloClient = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\Multi-Protocol Unified Hello\Client";
			public const string Pct1Client = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\PCT 1.0\Client";
			public const string Ssl2Client = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\SSL 2.0\Client";
			public const string Ssl3Client = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\SSL 3.0\Client";
			public const string Tls10Client = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.0\Client";
			public const string Tls11Client = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Client";
			public const string Tls12Client = @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client";
		}

		/// <summary>
		/// Maps each registry path to the value names and values it should hold when hardened. The
		/// int values are stored as DWORDs, and unchecked((int)0xFFFFFFFF) is -1, which is how the
		/// enabled DWORD reads back as an Int32, so Equals in GetStatusForValue matches it. The
		/// Functions string is built once, when the class is first initialized, from the running
		/// OS, so it never changes during the process.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>> BestPracticeValues = new Dictionary<string, IReadOnlyDictionary<string, object>>
		{
			// Hash functions
            {
				Hashes.Md5,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)}
				}
			},
			{
				Hashes.Sha,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)}
				}
			},
			{
				Hashes.Sha256,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)}
				}
			},
			{
				Hashes.Sha384,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)}
				}
			},
			{
				Hashes.Sha512,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)}
				}
			},

			// Key exchange algorithm
			{
				KeyExchangeAlgoritms.DiffieHellman,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)}
				}
			},
			{
				KeyExchangeAlgoritms.Pkcs,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)},
					{Fields.ClientMinKeyBitLength, 1024}
				}
			},
			{
				KeyExchangeAlgoritms.Ecdh,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)}
				}
			},

			// Cipher algorithms
			{
				Ciphers.Aes128,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)}
				}
			},
			{
				Ciphers.Aes256,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)}
				}
			},
			{
				Ciphers.Des56,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0}
				}
			},
			{
				Ciphers.Null,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0}
				}
			},
			{
				Ciphers.Rc2_40,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0}
				}
			},
			{
				Ciphers.Rc2_56,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0}
				}
			},
			{
				Ciphers.Rc2_128,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0}
				}
			},
			{
				Ciphers.Rc4_40,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0}
				}
			},
			{
				Ciphers.Rc4_56,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0}
				}
			},
			{
				Ciphers.Rc4_64,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0}
				}
			},
			{
				Ciphers.Rc4_128,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0}
				}
			},
			{
				Ciphers.TripleDes,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)}
				}
			},

			// Protocols
			{
				Protocols.MultiProtocolUnifiedHelloServer,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0},
					{Fields.DisabledByDefault, 1}
				}
			},
			{
				Protocols.Pct1Server,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0},
					{Fields.DisabledByDefault, 1}
				}
			},
			{
				Protocols.Ssl2Server,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0},
					{Fields.DisabledByDefault, 1}
				}
			},
			{
				Protocols.Ssl3Server,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0},
					{Fields.DisabledByDefault, 1}
				}
			},
			{
				Protocols.Tls10Server,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)},
					{Fields.DisabledByDefault, 0}
				}
			},
			{
				Protocols.Tls11Server,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)},
					{Fields.DisabledByDefault, 0}
				}
			},
			{
				Protocols.Tls12Server,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)},
					{Fields.DisabledByDefault, 0}
				}
			},
			{
				Protocols.MultiProtocolUnifiedHelloClient,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0},
					{Fields.DisabledByDefault, 1}
				}
			},
			{
				Protocols.Pct1Client,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0},
					{Fields.DisabledByDefault, 1}
				}
			},
			{
				Protocols.Ssl2Client,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0},
					{Fields.DisabledByDefault, 1}
				}
			},
			{
				Protocols.Ssl3Client,
				new Dictionary<string, object>
				{
					{Fields.Enabled, 0},
					{Fields.DisabledByDefault, 1}
				}
			},
			{
				Protocols.Tls10Client,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)},
					{Fields.DisabledByDefault, 0}
				}
			},
			{
				Protocols.Tls11Client,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)},
					{Fields.DisabledByDefault, 0}
				}
			},
			{
				Protocols.Tls12Client,
				new Dictionary<string, object>
				{
					{Fields.Enabled, unchecked((int)0xFFFFFFFF)},
					{Fields.DisabledByDefault, 0}
				}
			},
			{
				CipherSuites.RegistryLocation,
				new Dictionary<string, object>
				{
					{
						Fields.Functions,
						CipherSuites.CipherSuitesBestPractices.Where(SupportedOnOS)
							.Select(e => e.Name)
							.Join(",")
					}
				}
			},
		};

		/// <summary>
		/// Filters cipher suite entries by the running OS, treating a null bound as no limit on
		/// that side.
		/// </summary>
		private static bool SupportedOnOS([NotNull] CipherSuiteEntry entry)
		{
			var currentOsVersion = Environment.OSVersion.Version;
			// Dropping build and revision matters for the maximum check: Version compares unset
			// parts as lower, so 6.3.9600 is greater than 6.3, and an entry capped at 6.3 would be
			// wrongly excluded on a 6.3 machine without this truncation.
			currentOsVersion = new Version(currentOsVersion.Major, currentOsVersion.Minor);

			return
				(entry.MininumOS == null || currentOsVersion >= entry.MininumOS) &&
				(entry.MaximumOS == null || currentOsVersion <= entry.MaximumOS);
		}
		/// <summary>
		/// Returns BestPractices only when every table value matches, and Default only when none of
		/// them is present. Any mismatched value, or a mix of matching and absent values, gives
		/// Partial.
		/// </summary>
		public static TlsServerConfiguration GetCurrentConfiguration()
		{
			// One status per path and value name pair, not per key, so a key with two values adds
			// two entries.
			var statusForValues = BestPracticeValues.SelectMany(x => x.Value.Select(v => GetStatusForValue(x.Key, v.Key, v.Value))).ToArray();

			if (!statusForValues.Contains(TlsServerConfiguration.Partial))
			{
				// Reached with only BestPractices and Default statuses, so a mix of the two falls
				// through to Partial.
				if (statusForValues.All(e => e == TlsServerConfiguration.BestPractices))
				{
					return TlsServerConfiguration.BestPractices;
				}
				if (statusForValues.All(e => e == TlsServerConfiguration.Default))
				{
					return TlsServerConfiguration.Default;
				}
			}

			// Covers both a mismatched value and a half-applied mix of matching and absent values.
			return TlsServerConfiguration.Partial;
		}

		/// <summary>
		/// Returns true when it changed the registry, and false when the machine already matched
		/// desiredState. Asking for Partial returns false when the current state is already Partial
		/// and throws otherwise. Writes run one by one with no rollback, so an exception midway
		/// leaves the earlier writes in place and the next GetCurrentConfiguration reports Partial.
		/// </summary>
		public static bool ApplyConfiguration(TlsServerConfiguration desiredState)
		{
			// This check runs before the switch, so a valid request that is already met never
			// touches the registry.
			if (GetCurrentConfiguration() == desiredState)
			{
				return false;
			}

			switch (desiredState)
			{
				case TlsServerConfiguration.BestPractices:
					// Writes every table value, including those that already match, so a Partial
					// machine ends fully in best practices.
					foreach (var entry in BestPracticeValues)
					{
						foreach (var value in entry.Value)
						{
							// CreateSubKey inside SetRegistryValue makes any missing keys along
							// the path, so this works on a machine where the subkey was never
							// created.
							SetRegistryValue(entry.Key, value.Key, value.Value);
						}
					}
					break;
				case TlsServerConfiguration.Default:
					// Returns to defaults by removing only the values this table owns; other
					// values and the keys themselves are left alone. GetStatusForValue treats a
					// missing value as Default, so the next check reports Default.
					foreach (var entry in BestPracticeValues)
					{
						foreach (var value in entry.Value)
						{
							DeleteRegistryValue(entry.Key, value.Key);
						}
					}
					break;
				default:
					// Partial cannot be applied, since it describes a mixture rather than a
					// target.
					throw new InvalidEnumArgumentException(nameof(desiredState), (int)desiredState, typeof(TlsServerConfiguration));
			}

			return true;
		}

		/// <summary>
		/// Classifies one registry value: a missing key or missing value means Windows falls back
		/// to its own default, a stored value equal to the table's value is best practice, and
		/// anything else is partial. The comparison uses object Equals, so type matters as well as
		/// content: an int table value matches only an Int32 read back from a DWORD. The Functions
		/// string must match exactly, including suite order and the OS filter in effect when the
		/// table was built.
		/// </summary>
		private static TlsServerConfiguration GetStatusForValue(string path, string name, object bestPracticesValue)
		{
			// From https://docs.microsoft.com/en-GB/windows-server/security/tls/manage-tls:
			// Important: There's no guarantee that Subkey locations for ciphers, hash functions, or key exchange algorithms were finalized prior to release.
			// If a Subkey does not exist, the default settings are used for that setting. Windows Server operating systems running SChannel.dll
			// version 6.2 or later support explicit enablement and disablement only (DWORD 0xffffffff is enabled, DWORD 0x0 is disabled),
			// to support modern encryption including Advanced Encryption Standard (AES) and elliptical curve cryptography (ECC).
			using (var key = Registry.LocalMachine.OpenSubKey(path))
			{
				// OpenSubKey opens read-only and gives null for a missing key instead of throwing.
				if (key == null)
				{
					return TlsServerConfiguration.Default;
				}

				// GetValue gives null when the value name is absent under an existing key.
				var value = key.GetValue(name);
				if (value == null)
				{
					return TlsServerConfiguration.Default;
				}

				return Equals(value, bestPracticesValue) ? TlsServerConfiguration.BestPractices : TlsServerConfiguration.Partial;
			}
		}

		/// <summary>
		/// Creates the key path if needed, opens it writable and stores the value. Its registry
		/// type follows the object's runtime type, so ints become DWORDs and the Functions string
		/// becomes a string value.
		/// </summary>
		private static void SetRegistryValue(string path, string name, object value)
		{
			// Disposing closes the key handle once the single value is written.
			using (var registryKey = Registry.LocalMachine.CreateSubKey(path))
			{
				registryKey.SetValue(name, value);
			}
		}

		/// <summary>
		/// Removes one value without failing on absence: a missing key gives null from OpenSubKey
		/// and is skipped, and a missing value is ignored because throwOnMissingValue is false.
		/// </summary>
		private static void DeleteRegistryValue(string path, string name)
		{
			// The second argument opens the key writable, which DeleteValue needs.
			using (var registryKey = Registry.LocalMachine.OpenSubKey(path, true))
			{
				registryKey?.DeleteValue(name, false);
			}
		}
	}
}
