using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Portal.Code
{
    /// <summary>
    /// Keeps the child processes the portal starts and ends those still running when the portal stops.
    /// </summary>
    public interface IChildProcessManager
    {
        /// <summary>
        /// Adds the process with the given id to the processes ended with the portal.
        /// </summary>
        void AddProcess(int processId);
    }

    /// <summary>
    /// Ends the added child processes when the application domain of the portal is unloaded.
    /// </summary>
    public sealed class ChildProcessManager : IChildProcessManager, IDisposable
    {
        private readonly HashSet<int> _ProcessIds = new HashSet<int>();

        public ChildProcessManager()
        {
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Dispose();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
        }

        public void AddProcess(int processId)
        {
            lock (_ProcessIds)
            {
                _ProcessIds.Add(processId);
            }
        }

        /// <summary>
        /// Ends every added process that has not exited yet.
        /// </summary>
        public void Dispose()
        {
            int[] processIds;
            lock (_ProcessIds)
            {
                processIds = new int[_ProcessIds.Count];
                _ProcessIds.CopyTo(processIds);
                _ProcessIds.Clear();
            }

            foreach (int processId in processIds)
            {
                try
                {
                    using (Process process = Process.GetProcessById(processId))
                    {
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                    }
                }
                catch (ArgumentException)
                {
                    // The process has exited already.
                }
                catch (InvalidOperationException)
                {
                    // The process has exited already.
                }
            }
        }
    }
}
