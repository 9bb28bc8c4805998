// Replacement for the InfiniTec library: InfiniTec.Threading.Dispatcher, callbacks on timers.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace InfiniTec.Threading
{
    /// <summary>
    /// Keeps a registered callback's timer alive until the callback is done.
    /// </summary>
    public sealed class DispatcherCookie
    {
        internal Timer Timer;
    }

    public static class Dispatcher
    {
        private static readonly ConcurrentDictionary<DispatcherCookie, bool> _Registered = new ConcurrentDictionary<DispatcherCookie, bool>();
        private static readonly InfiniTec.Diagnostics.Trace _Trace = new InfiniTec.Diagnostics.Trace("InfiniTec.Threading.Dispatcher");

        /// <summary>
        /// Runs the callback once, after the delay.
        /// </summary>
        public static DispatcherCookie RegisterCallback(TimeSpan delay, Action callback) =>
            RegisterCallback(delay, () => { callback(); return Task.CompletedTask; });

        public static DispatcherCookie RegisterCallback(TimeSpan delay, Func<Task> callback) =>
            Register(delay, async () => { await callback().ConfigureAwait(false); return false; });

        /// <summary>
        /// Runs the callback every interval, the first time after firstDelay (or the interval),
        /// for as long as it returns true.
        /// </summary>
        public static DispatcherCookie RegisterRecurringCallback(TimeSpan interval, Func<bool> callback, TimeSpan? firstDelay = null) =>
            RegisterAsyncRecurringCallback(interval, () => Task.FromResult(callback()), firstDelay);

        public static DispatcherCookie RegisterAsyncRecurringCallback(TimeSpan interval, Func<Task<bool>> callback, TimeSpan? firstDelay = null) =>
            Register(firstDelay ?? interval, callback, interval);

        private static DispatcherCookie Register(TimeSpan delay, Func<Task<bool>> callback, TimeSpan? interval = null)
        {
            var cookie = new DispatcherCookie();
            cookie.Timer = new Timer(async _ =>
            {
                var again = false;
                try
                {
                    again = await callback().ConfigureAwait(false) && interval.HasValue;
                }
                catch (Exception ex)
                {
                    _Trace.ExceptionAsError(ex, "A dispatcher callback failed.");
                }
                if (again)
                    cookie.Timer.Change(interval.Value, Timeout.InfiniteTimeSpan);
                else
                {
                    _Registered.TryRemove(cookie, out bool _);
                    cookie.Timer.Dispose();
                }
            });
            _Registered[cookie] = true;
            cookie.Timer.Change(delay, Timeout.InfiniteTimeSpan);
            return cookie;
        }
    }
}
