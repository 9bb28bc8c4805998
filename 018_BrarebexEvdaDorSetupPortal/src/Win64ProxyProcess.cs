using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using InfiniTec;
using InfiniTec.Collection.Generic;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Setup.Portal
{
	/// <summary>
	/// Provides methods for external Win64 processes to be executed from the
	/// Win32 bootstrapper assembly.
	/// </summary>
	public static class Win64ProxyProcess
	{
		/// <summary>The Win32 error code that indicates a user cancel.</summary>
		public const int UserCanceledError = 1223;

		/// <summary>Enumerates the windows features.</summary>
		public static Task<KeyedCollection<string, WindowsFeature>> EnumerateWindowsFeaturesAsync()
		{
			return Task.Run(() =>
			{
				string command = GetProcessPath(@"WindowsFeatureCheck.exe");
				var process = new Process
				{
					// ReSharper disable AssignNullToNotNullAttribute
					StartInfo = new ProcessStartInfo(command, "-EnumWindowsFeatures")
					{
						RedirectStandardOutput = true,
						UseShellExecute = false,
						CreateNoWindow = true
					}
					// ReSharper restore AssignNullToNotNullAttribute
				};

				process.Start();

				var outputReader = process.StandardOutput;
				var result = new KeyedCollection<string, WindowsFeature>(f => f.Name, (IEqualityComparer<string>)null);

				// Reads until the first empty line or the end of the stream. Each line must be
				// "name<TAB>True|False<TAB>display name", otherwise parsing throws.
				while (true)
				{
					string line = outputReader.ReadLine();
					if (line.IsNullOrEmpty())
					{
						break;
					}

					var values = line.Split('\t');
					// A duplicate feature name would fail in the keyed collection.
					result.Add(new WindowsFeature(values[0], bool.Parse(values[1]), values[2]));
				}

				return result;
			});
		}

		/// <summary>Enumerates the IIS web sites available on this instance.</summary>
		public static Task<IEnumerable<WebSite>> EnumerateIisWebsitesAsync(Engine engine)
		{
			return Task.Run(() =>
			{
				var server = new IisDetectionServer();
				return server.Execute(() =>
				{
					string command = GetProcessPath(@"IISDetection.exe");
					if (!File.Exists(command))
					{
						// Only logs the problem. Process.Start below then fails and is handled as
						// an error.
						engine.Log(LogLevel.Standard, $"Cannot find the path {command}.");
					}
					var process = new Process
					{
						StartInfo = new ProcessStartInfo(command)
						{
							UseShellExecute = true,
							CreateNoWindow = true
						},
						EnableRaisingEvents = true,
					};

					try
					{
						process.Start();
						process.WaitForExit();
					}
					catch (System.ComponentModel.Win32Exception e) when (e.NativeErrorCode == UserCanceledError)
					{
						// A declined elevation prompt returns false without logging.
						return false;
					}
					catch (Exception e)
					{
						engine.Log(LogLevel.Error, $"An unexpected error occured: {e.FormatException()}");
						return false;
					}

					return true;
				});
			});
		}

		/// <summary>Launches the legacy server manager.</summary>
		public static void StartServerManager()
		{
			Process.Start(new ProcessStartInfo(GetProcessPath(@"WindowsFeatureCheck.exe"), "-StartServerManager")
			{
				CreateNoWindow = true,
				// ReSharper disable once AssignNullToNotNullAttribute
				UseShellExecute = true,
				WindowStyle = ProcessWindowStyle.Hidden
			});
		}

		/// <summary>Gets the fully qualified path of the given executable.</summary>
		/// <param name="filename">The name of the executable file.</param>
		/// <returns>The full path of the given executable.</returns>
		/// <exception cref="ArgumentException">
		///     If <paramref name="filename"/> is null or contains any invalid character.
		/// </exception>
		public static string GetProcessPath(string filename)
		{
			// Resolves against the folder of this assembly, not the current directory, so the
			// helper executables must sit next to it.
			return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), filename);
		}
	}
}
