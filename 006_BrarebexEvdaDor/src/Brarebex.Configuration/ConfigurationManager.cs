using System;
using System.Configuration;
using System.IO;

using JetBrains.Annotations;

namespace Brarebex.Configuration
{
	/// <summary>
	/// The configuration of a service read from a configuration file of its own (e.g. WebPortal.config) instead of
	/// the application's configuration file.
	/// </summary>
	public sealed class ConfigurationManager : IConfigurationManager
	{
		private readonly System.Configuration.Configuration _Configuration;
		private readonly bool _ReadOnly;

		/// <param name="fileName">The configuration file.</param>
		/// <param name="readOnly">Whether sections created later stay in memory instead of being saved to the file.</param>
		/// <param name="createIfMissing">Whether a missing file is created empty instead of failing.</param>
		public ConfigurationManager([NotNull] string fileName, bool readOnly, bool createIfMissing)
		{
			if (fileName == null)
			{
				throw new ArgumentNullException(nameof(fileName));
			}

			if (!File.Exists(fileName))
			{
				if (!createIfMissing)
				{
					throw new FileNotFoundException("The configuration file does not exist.", fileName);
				}

				File.WriteAllText(fileName, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<configuration>\r\n</configuration>\r\n");
			}

			_ReadOnly = readOnly;
			_Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
				new ExeConfigurationFileMap { ExeConfigFilename = Path.GetFullPath(fileName) },
				ConfigurationUserLevel.None);
		}

		/// <summary>
		/// Raised after the file was written, or a write failed.
		/// </summary>
		public event EventHandler<ConfigurationSavedEventArgs> ConfigurationSaved;

		public T GetSection<T>(string sectionName) where T : ConfigurationSection => (T)_Configuration.GetSection(sectionName);

		public void CreateSection(string sectionName, ConfigurationSection section)
		{
			_Configuration.Sections.Add(sectionName, section);
			if (!_ReadOnly)
			{
				Exception exception = null;
				try
				{
					_Configuration.Save(ConfigurationSaveMode.Modified);
				}
				catch (ConfigurationErrorsException ex)
				{
					exception = ex;
				}

				ConfigurationSaved?.Invoke(this, new ConfigurationSavedEventArgs(exception));
			}
		}
	}
}
