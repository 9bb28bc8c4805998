// Stand-in for the Windows PowerShell host (System.Management.Automation.Runspaces). The runspace
// knows one module, ServerManager, whose Get-WindowsFeature answers from WindowsFeatures.txt in the
// application folder: a header line of property names, then one tab-separated line per feature.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace() => new Runspace();
    }

    public class Runspace
    {
        private const string ServerManagerModule = "ServerManager";
        private readonly HashSet<string> _ImportedModules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private bool _Opened;

        public void Open() => _Opened = true;

        public Pipeline CreatePipeline()
        {
            if (!_Opened) throw new InvalidOperationException("The runspace is not open.");
            return new Pipeline(this);
        }

        /// <summary>
        /// Real PowerShell parses and runs any script, but this stub understands only two exact
        /// scripts: Import-Module ServerManager, and a bare Get-WindowsFeature once that module has
        /// been imported in this runspace. Anything else throws here, including extra arguments or
        /// pipes.
        /// </summary>
        internal IEnumerable<PSObject> Run(string script)
        {
            var words = script.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var command = words.FirstOrDefault() ?? string.Empty;

            if (command.Equals("Import-Module", StringComparison.OrdinalIgnoreCase) && words.Length == 2)
            {
                if (!words[1].Equals(ServerManagerModule, StringComparison.OrdinalIgnoreCase))
                    throw new FileNotFoundException($"The specified module '{words[1]}' was not loaded because no valid module file was found in any module directory.");
                _ImportedModules.Add(words[1]);
                return Enumerable.Empty<PSObject>();
            }

            if (command.Equals("Get-WindowsFeature", StringComparison.OrdinalIgnoreCase) && words.Length == 1 && _ImportedModules.Contains(ServerManagerModule))
                return ReadWindowsFeatures();

            throw new InvalidOperationException($"The term '{command}' is not recognized as the name of a cmdlet, function, script file, or operable program.");
        }

        private static IEnumerable<PSObject> ReadWindowsFeatures()
        {
            var lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WindowsFeatures.txt"))
                .Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
            var names = lines[0];

            return lines.Skip(1).Select(values => new PSObject(names
                .Select((name, i) => new { name, value = (object)(bool.TryParse(values[i], out var flag) ? flag : (object)values[i]) })
                .ToDictionary(p => p.name, p => p.value))).ToList();
        }
    }

    public class Pipeline
    {
        private readonly Runspace _Runspace;

        internal Pipeline(Runspace runspace)
        {
            _Runspace = runspace;
        }

        public CommandCollection Commands { get; } = new CommandCollection();

        /// <summary>
        /// Runs the scripts in the order they were added and returns their output together.
        /// </summary>
        public Collection<PSObject> Invoke() => new Collection<PSObject>(Commands.Scripts.SelectMany(_Runspace.Run).ToList());
    }

    public class CommandCollection
    {
        internal List<string> Scripts { get; } = new List<string>();

        public void AddScript(string scriptContents) => Scripts.Add(scriptContents);
    }
}
