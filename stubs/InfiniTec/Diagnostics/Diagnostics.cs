// Replacement for the InfiniTec library: the other InfiniTec.Diagnostics helpers.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace InfiniTec.Diagnostics
{
    [Serializable]
    public class NotInitializedException : InvalidOperationException
    {
        public NotInitializedException(string message) : base(message) { }
    }

    /// <summary>
    /// A value with the time since it was cached.
    /// </summary>
    public class CacheEntry<T>
    {
        private readonly Stopwatch _Age = Stopwatch.StartNew();

        public CacheEntry(T item)
        {
            Item = item;
        }

        public T Item { get; }

        public TimeSpan Age => _Age.Elapsed;
    }

    public static class TraceListenerCollectionExtension
    {
        /// <summary>
        /// Adds the listener unless the collection holds it already.
        /// </summary>
        public static void EnsureTraceListener(this TraceListenerCollection listeners, TraceListener listener)
        {
            if (!listeners.Cast<TraceListener>().Contains(listener))
                listeners.Add(listener);
        }
    }

    /// <summary>
    /// Writes to a file that is renamed with a time stamp and started anew when it grows past
    /// MaxFileSize.
    /// </summary>
    public class RollingFileTraceListener : TraceListener
    {
        private readonly object _Lock = new object();
        private readonly string _DefaultFileName;
        private string _FileName;

        public RollingFileTraceListener(string fileName)
        {
            _DefaultFileName = _FileName = fileName;
        }

        public long MaxFileSize { get; set; } = 10 * 1024 * 1024;

        /// <summary>
        /// Moves the log to another file; null goes back to the file the listener was created with.
        /// </summary>
        public void SetFileNameBase(string fileName)
        {
            lock (_Lock) _FileName = fileName ?? _DefaultFileName;
        }

        public override void Write(string message) => Append(message);

        public override void WriteLine(string message) => Append(message + Environment.NewLine);

        private void Append(string text)
        {
            lock (_Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_FileName)));
                var file = new FileInfo(_FileName);
                if (file.Exists && file.Length + text.Length > MaxFileSize)
                    file.MoveTo(Path.ChangeExtension(_FileName, DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(_FileName)));
                File.AppendAllText(_FileName, text);
            }
        }
    }
}
