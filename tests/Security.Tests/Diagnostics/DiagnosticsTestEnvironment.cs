using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Brarebex.Configuration;

namespace Security.Tests.Diagnostics
{
    /// <summary>
    /// A temporary folder with a configuration file declaring the diagnostics and issue service
    /// sections, opened as the product's IConfigurationManager, and Mono's file-based event log.
    /// </summary>
    internal sealed class DiagnosticsTestEnvironment : IDisposable
    {
        /// <summary>
        /// Mono keeps the event log in files under this folder, one folder per log.
        /// </summary>
        public static readonly string EventLogFolder = Path.Combine(Path.GetTempPath(), "security-tests-eventlog");

        static DiagnosticsTestEnvironment()
        {
            // Read by Mono whenever an EventLog is created; Windows ignores it.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogFolder);
        }

        public DiagnosticsTestEnvironment(string sections)
        {
            Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, "Test.config");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
                "    <section name=\"brarebex.evdador.diagnostics\" type=\"Brarebex.EvdaDor.Diagnostics.DiagnosticsConfigurationSection, Brarebex.EvdaDor\" />\n" +
                "    <section name=\"brarebex.evdador.issueservice\" type=\"Brarebex.EvdaDor.Diagnostics.IssueServiceConfigurationSection, Brarebex.EvdaDor\" />\n" +
                "    <section name=\"brarebex.evdador.licensing\" type=\"Brarebex.EvdaDor.Licencing.LicenseConfigurationSection, Brarebex.EvdaDor\" />\n" +
                "  </configSections>\n  " + sections.Replace("{folder}", Folder) + "\n</configuration>\n");
            ConfigurationManager = new MappedConfigurationManager
            {
                Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None)
            };
        }

        public string Folder { get; }

        public IConfigurationManager ConfigurationManager { get; }

        /// <summary>
        /// Gets the text of all entries of the Application event log.
        /// </summary>
        public static string ReadEventLog()
        {
            string log = Path.Combine(EventLogFolder, "Application");
            return Directory.Exists(log) ? string.Join("\n", Directory.GetFiles(log).Select(File.ReadAllText)) : string.Empty;
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
                // A trace listener may still hold the log file.
            }
        }
    }
}
