/*
 * Rewrites the configuration files of an external spam, IP reputation and URL classification
 * service so they carry a license code derived from the customer contact number and fixed resolver
 * addresses, then restarts or starts that service. ConfigureCyrenService is the entry point: it
 * requires a valid license and an unexpired service date, then updates the main config and, when
 * the subclass switches are on, the IP reputation and URL classification configs. Each update
 * reads the file, converts line endings to CRLF, replaces key values in place with regular
 * expressions and reports whether anything changed. Subclasses supply both switches and the actual
 * restart and start operations.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using InfiniTec;
using InfiniTec.Diagnostics;

using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.Licensing;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Provides methods and properties to manage the Cyren components.
	/// </summary>
	public abstract class CyrenManagementServiceBase
	{
		/// <summary>
		/// Each pattern matches only the value after "key =" on its own line: the lookbehind and
		/// lookahead are zero-width, so Replace swaps just the value and keeps the key and spacing.
		/// Multiline makes ^ and $ work per line, and the trailing \s* lets a CR sit before the
		/// line end; e.g. "License_key_code = abc\r\n" matches "abc".
		/// </summary>
		private readonly Regex _LicenseKeyCodeRegex = new Regex(@"(?<=^License_key_code\s*=\s*)(?<key>\S+)(?=\s*$)", RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Multiline);
		private readonly Regex _LicenseKeyIpReputationRegex = new Regex(@"(?<=^LicenseKey\s*=\s*)(?<key>\S+)(?=\s*$)", RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Multiline);
		private readonly Regex _ServerAddressRegex = new Regex(@"(?<=^Server_address\s*=\s*)(?<key>\S+)(?=\s*$)", RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Multiline);
		private readonly Regex _ServerAddressIpReputationRegex = new Regex(@"(?<=^ServerAddress\s*=\s*)(?<key>\S+)(?=\s*$)", RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Multiline);
		private readonly ILicenseService _LicenseService;
		private readonly string _InstallationRoot;

		/// <summary>
		/// Initializes a new instance of the <see cref="CyrenManagementServiceBase"/> class.
		/// </summary>
		/// <param name="licenseService">An instance of <see cref="ILicenseService"/> used to reteieve the license status.</param>
		/// <param name="fileSystemService">An instance of <see cref="IFileSystemService"/> used to map installation paths.</param>
		/// <param name="diagnosticsService">An instance of <see cref="IDiagnosticsService"/> used to register the Cyren log sources.</param>
		protected CyrenManagementServiceBase([NotNull]ILicenseService licenseService, [NotNull]IFileSystemService fileSystemService, [NotNull]IDiagnosticsService diagnosticsService)
		{
			if (fileSystemService == null)
				throw new ArgumentNullException(nameof(fileSystemService));
			if (diagnosticsService == null)
				throw new ArgumentNullException(nameof(diagnosticsService));

			_LicenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
			// An empty relative path under the program files root gives the installation folder
			// that GetCyrenConfigPath builds on.
			_InstallationRoot = fileSystemService.MapPath("", RelativePathRoot.ProgramFiles);

			diagnosticsService.RegisterTraceCategory("Cyren Licensing", CyrenTrace);
		}

		private const string ResolverAddress = @"resolver%d.netat.ctmail.com";
		private const string IpReputationResolverAddress = @"iprep%d.netat.ctmail.com";
		private const string UrlClassificationResolverAddress = @"webres%d.netat.ctmail.com";

		private const string SpamAndMalwareServiceConfigFile = @"ctasd.conf";
		private const string IPReputationServiceConfigFile = @"ctipd.conf";
		private const string UrlClassificationServiceConfigFile = @"ctwsd.conf";

		/// <summary>
		/// Gets the trace object used to log all Cyren-related messages.
		/// </summary>
		protected Trace CyrenTrace { get; } = new Trace("Brarebex.EvdaDor.Cyren");

		/// <summary>
		/// Gets a value indicating whether the Cyren IP reputation service should be configured.
		/// </summary>
		public abstract bool ConfigureIPReputation { get; }

		/// <summary>
		/// Gets a value indicating whether the Cyren URL classification service should be configured.
		/// </summary>
		public abstract bool ConfigureUrlClassification { get; }

		/// <summary>
		/// Configures the Cyren service to use the current customer number setup in this EvdaDor instance.
		/// </summary>
		protected void ConfigureCyrenService()
		{
			if (_LicenseService.LicenseStatus != LicenseState.Valid)
			{
				throw new InvalidOperationException($"The licence is invalid ({_LicenseService.LicenseStatus}). The CYREN integration will not been enabled.");
			}

			// A missing expiry date counts as DateTime.MinValue, so no date and a past date both
			// end the method quietly without touching files or the service.
			if (_LicenseService.CyrenServicesExpireOn.GetValueOrDefault(DateTime.MinValue) <= DateTime.Now)
			{
				CyrenTrace.Verbose("The CYREN integration has not been enabled. No need to configure the service.");
				return;
			}

			bool servicesUpdated = false;

			// Each configuration step sits in its own try block, so a failure in one is logged and
			// the later steps still run; servicesUpdated records whether any step changed a file.
			try
			{
				if (ConfigureCyrenInternal())
				{
					servicesUpdated = true;
				}
			}
			catch (Exception ex)
			{
				CyrenTrace.ExceptionAsError(102, ex, "Failed to configure CYREN service. " +
											  "Error: " + ex.Message);
			}

			try
			{
				// Short-circuit: when the switch is off, no license code is computed and the file
				// is not read.
				if (ConfigureIPReputation &&
					ConfigureSimpleCyrenService(
						IPReputationServiceConfigFile,
						GetCyrenIpReputationLicenseCode(),
						IpReputationResolverAddress,
						"IP reputation service"))
				{
					servicesUpdated = true;
				}
			}
			catch (Exception ex)
			{
				CyrenTrace.ExceptionAsError(102, ex, "Failed to configure CYREN IP reputation service. " +
											  "Error: " + ex.Message);
			}

			try
			{
				if (ConfigureUrlClassification &&
					ConfigureSimpleCyrenService(
						UrlClassificationServiceConfigFile,
						GetCyrenUrlClassificationLicenseCode(),
						UrlClassificationResolverAddress,
						"URL classification service"))
				{
					servicesUpdated = true;
				}
			}
			catch (Exception ex)
			{
				CyrenTrace.ExceptionAsError(102, ex, "Failed to configure CYREN URL classification service. " +
											  "Error: " + ex.Message);
			}

			try
			{
				// Restart only when a file changed so the service loads the new values; otherwise
				// just make sure it is running.
				if (servicesUpdated)
				{
					CyrenTrace.Verbose("Restarting CYREN service");
					RestartCyrenService();

					CyrenTrace.Verbose("The CYREN service has been successfully configured.");
				}
				else
				{
					CyrenTrace.Verbose("Making sure CYREN service is running");
					StartCyrenServiceIfNecessary();
				}
			}
			catch (Exception ex)
			{
				CyrenTrace.ExceptionAsError(102, ex, "Failed to restart CYREN service. " +
											  "Error: " + ex.Message);
			}
		}

		/// <summary>
		/// Serves both the IP reputation and the URL classification configs, reading each with the
		/// LicenseKey and ServerAddress patterns. Throws if the file is missing or has no
		/// LicenseKey line, and the caller logs that.
		/// </summary>
		private bool ConfigureSimpleCyrenService(string configFileName, string licenseCode, string resolverAddress, string serviceDisplayName)
		{
			using (CyrenTrace.StartOperation("Configuring CYREN " + serviceDisplayName + "."))
			{
				string iprepConfigPath = GetCyrenConfigPath(configFileName);
				CyrenTrace.Verbose("CYREN folder is {0}.", iprepConfigPath);
				if (iprepConfigPath.IsNullOrEmpty() || !File.Exists(iprepConfigPath))
				{
					throw new InvalidOperationException("The CYREN configuration file was expected to be " +
														iprepConfigPath + " but was not found.");
				}

				// A lone LF becomes CRLF while existing CRLF pairs stay as they are; e.g.
				// "a\nb\r\n" becomes "a\r\nb\r\n". The patterns and appended sections then see one
				// line-ending style.
				string content = File.ReadAllText(iprepConfigPath);

				// Normalize new lines to CRLF
				content = Regex.Replace(content, "(?<!\r)\n", "\r\n");

				Match licenseKeyMatch = _LicenseKeyIpReputationRegex.Match(content);
				if (!licenseKeyMatch.Success)
				{
					throw new InvalidOperationException("The config file seems to be malformed. Could not find the LicenseKey setting.");
				}

				Match resolverAddressMatch = _ServerAddressIpReputationRegex.Match(content);
				bool changed = false;
				// Because the pattern's lookarounds are zero-width, the match value is just the
				// bare setting, so it can be compared directly with the wanted address.
				if (resolverAddressMatch.Value != resolverAddress)
				{
					content = _ServerAddressIpReputationRegex.Replace(content, resolverAddress);
					changed = true;
				}

				if (licenseKeyMatch.Groups["key"].Value != licenseCode)
				{
					content = _LicenseKeyIpReputationRegex.Replace(content, licenseCode);
					changed = true;
				}

				CyrenTrace.Verbose("Updating CYREN file with new content.");
				// The file is rewritten in ASCII whether or not anything changed; only the return
				// value tells the caller to restart.
				File.WriteAllText(iprepConfigPath, content, Encoding.ASCII);

				return changed;
			}
		}


		/// <summary>
		/// Follows the same flow as ConfigureSimpleCyrenService for the main config, but uses the
		/// License_key_code and Server_address keys and first appends the LocalView and SpamD
		/// sections when they are absent.
		/// </summary>
		private bool ConfigureCyrenInternal()
		{
			using (CyrenTrace.StartOperation("Configuring CYREN service."))
			{
				string ctasdConfigPath = GetCyrenConfigPath(SpamAndMalwareServiceConfigFile);
				CyrenTrace.Verbose("CYREN folder is {0}.", ctasdConfigPath);
				if (ctasdConfigPath.IsNullOrEmpty() || !File.Exists(ctasdConfigPath))
				{
					throw new InvalidOperationException("The CYREN configuration file was expected to be " +
														ctasdConfigPath + " but was not found.");
				}

				string content = File.ReadAllText(ctasdConfigPath);

				// Normalize new lines to CRLF
				content = Regex.Replace(content, "(?<!\r)\n", "\r\n");

				// Make sure we have the required sections
				content = EnsureSection(content, "LocalView");
				content = EnsureSection(content, "SpamD");

				Match licenseKeyCodeMatch = _LicenseKeyCodeRegex.Match(content);
				if (!licenseKeyCodeMatch.Success)
				{
					throw new InvalidOperationException("The config file seems to be malformed. Could not find the " +
														"License_key_code setting.");
				}

				// The code is built only after the file is known to contain the key line.
				string licenseCode = GetCyrenLicenseCode();

				Match resolverAddressMatch = _ServerAddressRegex.Match(content);
				bool changed = false;
				if (resolverAddressMatch.Value != ResolverAddress)
				{
					content = _ServerAddressRegex.Replace(content, ResolverAddress);
					changed = true;
				}

				if (licenseKeyCodeMatch.Groups["key"].Value != licenseCode)
				{
					content = _LicenseKeyCodeRegex.Replace(content, licenseCode);
					changed = true;
				}

				CyrenTrace.Verbose("Updating CYREN file with new content.");
				File.WriteAllText(ctasdConfigPath, content, Encoding.ASCII);

				return changed;
			}
		}

		/// <summary>
		/// Searches case-insensitively for the bracketed header and, when it is absent, appends it
		/// after a blank line; e.g. "x" with SpamD becomes "x\r\n\r\n[SpamD]\r\n". The new section
		/// is empty, because no key lines are added to it.
		/// </summary>
		private static string EnsureSection(string content, string sectionName)
		{
			if (content.IndexOf("[" + sectionName + "]", StringComparison.OrdinalIgnoreCase) == -1)
			{
				return content + "\r\n\r\n" +
					   "[" + sectionName + "]\r\n";
			}

			return content;
		}

		/// <summary>
		/// Returns null when the file is absent under the installation folder's Cyren subfolder,
		/// and callers turn that into an InvalidOperationException.
		/// </summary>
		private string GetCyrenConfigPath(string configFileName)
		{
			string corePath = Path.Combine(_InstallationRoot, "Cyren", configFileName);
			if (File.Exists(corePath))
			{
				CyrenTrace.Verbose("Config file found under {0}.", corePath);
				return corePath;
			}

			CyrenTrace.Verbose("Config file not found.");
			return null;
		}

		private string GetCyrenLicenseCode()
		{
			// All three license codes append the same hash and differ only in their fixed prefix.
			return $"CYREN_ANTISPAM_LICENSE_ID_PLACEHOLDER:{GenerateLicenseHash().ToHexString()}";
		}

		private string GetCyrenIpReputationLicenseCode()
		{
			return $"CYREN_IPREP_LICENSE_ID_PLACEHOLDER:{GenerateLicenseHash().ToHexString()}";
		}

		private string GetCyrenUrlClassificationLicenseCode()
		{
			return $"CYREN_URLCLASS_LICENSE_ID_PLACEHOLDER:{GenerateLicenseHash().ToHexString()}";
		}

		/// <summary>
		/// SHA-1 over the UTF-8 bytes of the contact number gives a 20-byte digest, so the same
		/// contact number always yields the same codes.
		/// </summary>
		private byte[] GenerateLicenseHash()
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				return sha1.ComputeHash(Encoding.UTF8.GetBytes(_LicenseService.ContactNumber));
			}
		}

		/// <summary>
		/// Restarts the Cyren service.
		/// </summary>
		protected abstract void RestartCyrenService();

		/// <summary>
		/// Starts the Cyren service if it is not running.
		/// </summary>
		protected abstract void StartCyrenServiceIfNecessary();
	}
}
