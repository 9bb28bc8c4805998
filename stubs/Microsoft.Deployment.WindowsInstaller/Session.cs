// Stand-in for the Windows Installer session of WiX DTF (Microsoft.Deployment.WindowsInstaller).
// Windows Installer is a host that cannot run here: the session keeps its properties in memory,
// writes its messages to the trace and runs no actions.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class Session : MarshalByRefObject
    {
        private readonly Dictionary<string, string> _Properties = new Dictionary<string, string>(StringComparer.Ordinal);

        public Database Database { get; } = new Database();
        public ComponentInfoCollection Components { get; } = new ComponentInfoCollection();
        public FeatureInfoCollection Features { get; } = new FeatureInfoCollection();

        /// <summary>
        /// A property that was never set reads as the empty string, as in Windows Installer.
        /// </summary>
        public string this[string property]
        {
            get { return _Properties.TryGetValue(property, out var value) ? value : string.Empty; }
            set { _Properties[property] = value ?? string.Empty; }
        }

        public MessageResult Message(InstallMessage messageType, Record record)
        {
            Trace.WriteLine(string.Format("{0}: {1}", messageType, record));
            return MessageResult.None;
        }

        public void DoAction(string action) => DoAction(action, null);

        public void DoAction(string action, CustomActionData customActionData)
        {
            Trace.WriteLine("DoAction " + action);
        }

        /// <summary>
        /// A condition that names a property is true when that property is set.
        /// </summary>
        public bool EvaluateCondition(string condition) => this[condition].Length > 0;

        public bool EvaluateCondition(string condition, bool defaultValue) =>
            string.IsNullOrEmpty(condition) ? defaultValue : EvaluateCondition(condition);

        public string GetSourcePath(string directory) => this[directory];

        public string GetTargetPath(string directory) => this[directory];

        public void SetTargetPath(string directory, string value) => this[directory] = value;

        public void SetInstallLevel(int installLevel) => this["INSTALLLEVEL"] = installLevel.ToString();
    }

    public class Database { }

    public class ComponentInfoCollection { }

    public class FeatureInfoCollection { }

    [Serializable]
    public class InstallerException : Exception
    {
        public InstallerException(string message) : base(message) { }
    }
}
