// Replacement for the InfiniTec library: InfiniTec.ServiceProcess, which starts a service either
// as a Windows service or, started by hand, as a console application.
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace InfiniTec.ServiceProcess
{
    public interface IStartableAsApplication
    {
        void Start(string[] args);
    }

    public static class Service<TService> where TService : ServiceBase, IStartableAsApplication, new()
    {
        private static readonly string[] ConsoleArguments = { "-console", "/console" };

        /// <summary>
        /// Started by hand (a console is attached, or "-console" is given) the service runs until
        /// Enter or Ctrl+C; otherwise the service control manager runs it.
        /// </summary>
        public static void Run()
        {
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            var service = new TService();

            if (!Environment.UserInteractive && !args.Any(a => ConsoleArguments.Contains(a, StringComparer.OrdinalIgnoreCase)) && Console.IsInputRedirected)
            {
                ServiceBase.Run(service);
                return;
            }

            using (var stop = new ManualResetEvent(false))
            {
                ConsoleCancelEventHandler onCancel = (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Console.CancelKeyPress += onCancel;
                service.Start(args.Where(a => !ConsoleArguments.Contains(a, StringComparer.OrdinalIgnoreCase)).ToArray());
                Console.WriteLine("{0} is running. Press Enter or Ctrl+C to stop.", service.ServiceName);
                // Without input (end of stream) only Ctrl+C stops the service.
                new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
                stop.WaitOne();
                Console.CancelKeyPress -= onCancel;
            }
            service.Stop();
        }
    }
}
