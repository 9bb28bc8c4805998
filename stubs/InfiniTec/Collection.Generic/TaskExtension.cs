// Replacement for the InfiniTec library: waiting for many tasks at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace InfiniTec.Collection.Generic
{
    public enum TaskExecutionMode
    {
        /// <summary>All tasks run together; the first failure is thrown once all have ended.</summary>
        Parallel,
        /// <summary>All tasks run together and are waited for; failures stay in the tasks.</summary>
        SafeParallel,
        /// <summary>As Parallel; where a selector makes the tasks, each is made on the thread pool.</summary>
        ExecuteInParallel
    }

    public static class TaskExtension
    {
        public static Task WhenAll(this IEnumerable<Task> tasks) => Task.WhenAll(tasks);

        /// <summary>Waits for the task each item gives and returns the items, enumerated once.</summary>
        public static Task<IEnumerable<T>> WhenAll<T>(this IEnumerable<T> source, Func<T, Task> selector) => source.WhenAll(selector, TaskExecutionMode.Parallel);

        public static async Task<IEnumerable<T>> WhenAll<T>(this IEnumerable<T> source, Func<T, Task> selector, TaskExecutionMode mode)
        {
            var items = source.ToList();
            var tasks = mode == TaskExecutionMode.ExecuteInParallel
                ? items.Select(item => Task.Run(() => selector(item))).ToList()
                : items.Select(selector).ToList();
            if (mode == TaskExecutionMode.SafeParallel)
                await Task.WhenAll(tasks.Select(t => t.ContinueWith(_ => { }, TaskContinuationOptions.ExecuteSynchronously)));
            else
                await Task.WhenAll(tasks);
            return items;
        }

        public static Task<T[]> WhenAll<T>(this IEnumerable<Task<T>> tasks, TaskExecutionMode mode)
        {
            var started = tasks.ToList();
            if (mode != TaskExecutionMode.SafeParallel)
                return Task.WhenAll(started);
            return Task.WhenAll(started.Select(t => t.ContinueWith(c => c.Status == TaskStatus.RanToCompletion ? c.Result : default(T), TaskContinuationOptions.ExecuteSynchronously)));
        }
    }
}
