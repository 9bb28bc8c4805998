// Stand-in for the Windows Installer record of WiX DTF (Microsoft.Deployment.WindowsInstaller):
// field 0 is the format text, fields 1..n the values.
using System;
using System.Linq;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class Record : MarshalByRefObject, IDisposable
    {
        private readonly object[] _Fields;

        public Record(int fieldCount)
        {
            _Fields = new object[fieldCount + 1];
        }

        public Record(params object[] fields)
        {
            _Fields = new object[] { null }.Concat(fields).ToArray();
        }

        public void SetString(int field, string value) => _Fields[field] = value;

        public void SetInteger(int field, int value) => _Fields[field] = value;

        /// <summary>
        /// The format text with each [n] replaced by field n; without a format, the fields in order.
        /// </summary>
        public override string ToString()
        {
            var format = _Fields[0] as string;
            if (string.IsNullOrEmpty(format))
                return string.Join(" ", _Fields.Skip(1).Select((f, i) => (i + 1) + ": " + f));
            for (var i = 1; i < _Fields.Length; i++)
                format = format.Replace("[" + i + "]", Convert.ToString(_Fields[i]));
            return format;
        }

        public void Dispose() { }
    }

    /// <summary>
    /// The message types keep their Windows Installer values: message boxes add their button and
    /// icon bits to them.
    /// </summary>
    public enum InstallMessage
    {
        Info = 0x04000000,
        ActionStart = 0x08000000,
        ActionData = 0x09000000,
        Progress = 0x0A000000
    }

    public enum MessageResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }

    public enum ActionResult
    {
        Success,
        Failure
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute { }
}
