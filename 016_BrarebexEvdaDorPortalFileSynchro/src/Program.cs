using InfiniTec.ServiceProcess;

namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
    /// <summary>
    /// Contains the entry point for the application.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main ()
        {
            // Runs as a Windows service or as an application through the shared service host.
            Service<SynchronizationService>.Run();
        }
    }
}
