/*
 * Adapts Microsoft.Extensions.Logging to a Trace instance. Log levels are mapped onto Trace's
 * verbose, information, warning and error methods, and scopes become Trace operations.
 */
using System;

using InfiniTec.Diagnostics;

using IMicrosoftILogger = Microsoft.Extensions.Logging.ILogger;

namespace Brarebex.EvdaDor
{
    using System.ComponentModel;

    using JetBrains.Annotations;

    using LogLevel = Microsoft.Extensions.Logging.LogLevel;

    public class TraceLogger : IMicrosoftILogger
    {
        private readonly Trace _Trace;

        public TraceLogger([NotNull] Trace trace)
        {
            _Trace = trace ?? throw new ArgumentNullException(nameof(trace));
        }

        public void Log<TState>(
            LogLevel logLevel,
            Microsoft.Extensions.Logging.EventId eventId,
            TState state,
            Exception exception,
            Func<TState, Exception, string> formatter)
        {
            switch (logLevel)
            {
                case LogLevel.Trace:
                case LogLevel.Debug:
                    // Trace and Debug both go to Verbose, and the event id is not passed on.
                    _Trace.Verbose(formatter(state, exception));
                    break;
                case LogLevel.Information:
                    _Trace.Information(eventId.Id, formatter(state, exception));
                    break;
                case LogLevel.Warning:
                    _Trace.Warning(eventId.Id, formatter(state, exception));
                    break;
                case LogLevel.Error:
                // Critical has no level of its own and is written as Error.
                case LogLevel.Critical:
                    _Trace.Error(eventId.Id, formatter(state, exception));
                    break;
                case LogLevel.None:
                    break;
                default:
                    // A value outside the LogLevel enum raises InvalidEnumArgumentException.
                    ThrowArgumentOutOfRangeException(nameof(logLevel), logLevel);
                    break;
            }
        }

        private static void ThrowArgumentOutOfRangeException(string parameterName, LogLevel logLevel)
        {
            throw new InvalidEnumArgumentException(parameterName, (int)logLevel, typeof(LogLevel));
        }

        /// <summary>
        /// Every level is reported as enabled, so callers never skip a log call. None is the only
        /// level that is discarded, and that happens in Log.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        public IDisposable BeginScope<TState>([NotNull] TState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            // The scope's text is state.ToString(). Disposing the returned object ends the
            // operation.
            return _Trace.StartOperation(state.ToString());
        }
    }
}
