// Replacement for the InfiniTec library: InfiniTec.Diagnostics.Trace, a TraceSource of the given
// name with formatted events and operations that trace their start and end.
using System;
using System.Diagnostics;
using System.Globalization;

namespace InfiniTec.Diagnostics
{
    public class Trace
    {
        public Trace(string name)
        {
            Source = new TraceSource(name);
        }

        public TraceSource Source { get; }

        public void Verbose(string format, params object[] args) => Write(TraceEventType.Verbose, 0, format, args);

        public void Information(string format, params object[] args) => Write(TraceEventType.Information, 0, format, args);

        public void Information(int eventId, string format, params object[] args) => Write(TraceEventType.Information, eventId, format, args);

        public void Warning(string format, params object[] args) => Write(TraceEventType.Warning, 0, format, args);

        public void Warning(int eventId, string format, params object[] args) => Write(TraceEventType.Warning, eventId, format, args);

        public void Error(string format, params object[] args) => Write(TraceEventType.Error, 0, format, args);

        public void Error(int eventId, string format, params object[] args) => Write(TraceEventType.Error, eventId, format, args);

        public void ExceptionAsVerbose(Exception exception, string format, params object[] args) => WriteException(TraceEventType.Verbose, 0, exception, format, args);

        public void ExceptionAsWarning(Exception exception, string format, params object[] args) => WriteException(TraceEventType.Warning, 0, exception, format, args);

        public void ExceptionAsWarning(int eventId, Exception exception, string format, params object[] args) => WriteException(TraceEventType.Warning, eventId, exception, format, args);

        public void ExceptionAsError(Exception exception, string format, params object[] args) => WriteException(TraceEventType.Error, 0, exception, format, args);

        public void ExceptionAsError(int eventId, Exception exception, string format, params object[] args) => WriteException(TraceEventType.Error, eventId, exception, format, args);

        public void Data(TraceEventType eventType, int id, params object[] data) => Source.TraceData(eventType, id, data);

        /// <summary>
        /// Traces the start of the operation now and its end, with the time it took, on dispose.
        /// </summary>
        public TraceOperation StartOperation(string format, params object[] args) => new TraceOperation(this, Format(format, args));

        private void WriteException(TraceEventType eventType, int eventId, Exception exception, string format, params object[] args)
        {
            if (Source.Switch.ShouldTrace(eventType))
                Source.TraceEvent(eventType, eventId, Format(format, args) + Environment.NewLine + exception.FormatException());
        }

        internal void Write(TraceEventType eventType, int eventId, string format, params object[] args)
        {
            if (Source.Switch.ShouldTrace(eventType))
                Source.TraceEvent(eventType, eventId, Format(format, args));
        }

        /// <summary>
        /// Without arguments the text is taken as it is, so braces in it need no escaping.
        /// </summary>
        private static string Format(string format, object[] args) =>
            args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
    }

    public sealed class TraceOperation : IDisposable
    {
        private readonly Trace _Trace;
        private readonly string _Name;
        private readonly Stopwatch _Stopwatch = Stopwatch.StartNew();
        private bool _Disposed;

        internal TraceOperation(Trace trace, string name)
        {
            _Trace = trace;
            _Name = name;
            _Trace.Write(TraceEventType.Start, 0, "Starting operation {0}", name);
        }

        public void Dispose()
        {
            if (_Disposed) return;
            _Disposed = true;
            _Trace.Write(TraceEventType.Stop, 0, "Finished operation {0} after {1} ms", _Name, _Stopwatch.ElapsedMilliseconds);
        }
    }
}
