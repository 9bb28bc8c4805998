/*
 * Hosts the file synchronization process as a Windows service or as an application. Start copies
 * WebPortal.config to a temporary file, builds a Unity container from that copy and initializes
 * diagnostics. It then determines the storage path and starts storage maintenance, synchronization
 * and antivirus scanning. A FileSystemWatcher on the original configuration file triggers a full
 * teardown and a fresh Start under a lock when the file is created, changed or renamed into place.
 * Unhandled exceptions in the AppDomain are written to a temp log file and to the event log.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.ServiceProcess;
using System.Threading;
using InfiniTec.Diagnostics;
using InfiniTec.ServiceProcess;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Cyren;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Licensing;
using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;
using System.Reflection;
using System.IO;
using Unity;
using Unity.Lifetime;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
    internal class SynchronizationService : ServiceBase, IStartableAsApplication
    {
        /// <summary>
        /// These fields are rebuilt by every Start; HandleConfigurationChange clears the container,
        /// token source and services before calling Start again.
        /// </summary>
        private UnityContainer _UnityContainer;
        private ConfigurationManager _ConfigurationManager;
        private FileStorageBackendSynchronizationService _SynchronizationService;
        private CancellationTokenSource _CancellationTokenSource;
        /// <summary>
        /// Created once and kept across restarts, because WatchConfigFile returns early when it
        /// already exists.
        /// </summary>
        private FileSystemWatcher _Watcher;
        private IAntiVirusScanService _AntiVirusService;
        private FileSynchronizationStorageService _StorageService;
        /// <summary>
        /// Serializes configuration-triggered restarts, since watcher events can arrive on several
        /// thread-pool threads at once.
        /// </summary>
        private readonly object _RestartLock = new object();

        /// <summary>
        /// Each access creates a new EventLog object with the fixed source name, so the instance
        /// handed to diagnostics and the one used by the exception handler are different objects.
        /// </summary>
        public override EventLog EventLog => new EventLog
        {
            Source = "enQsig Web Portal"
        };

        /// <summary>
        /// Hooked in the constructor so that failures during Start also reach the handler.
        /// </summary>
        public SynchronizationService()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        }

        /// <summary>
        /// Entry point for IStartableAsApplication; the arguments are ignored and the same private
        /// Start runs as in OnStart.
        /// </summary>
        public void Start(string[] args)
        {
            Start();
        }

        /// <summary>
        /// Appends the exception to FileSynchronizationService.log in the temp folder, then writes
        /// it to the event log. Each step has its own empty catch, so one failing does not stop the
        /// other and the handler itself never throws.
        /// </summary>
        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(Path.Combine(Path.GetTempPath(), @"FileSynchronizationService.log"), true))
                {
                    writer.WriteLine($@"================================================");
                    writer.WriteLine($@"Timestamp: {DateTime.Now}");
                    writer.WriteLine($@"Terminating: {args.IsTerminating}");
                    writer.WriteLine($@"Exception: {args.ExceptionObject}");
                    writer.WriteLine($@"================================================");
                    writer.Flush();
                }
            }
            catch
            {
                // Ignore
            }

            try
            {
                EventLog.WriteEntry(
                    string.Format(CultureInfo.InvariantCulture, "An unexpected error occured and the File Synchronization Service is shutting down. Please contact Net at Work support and report this error for detailed analysis.\r\nDetails:\r\n{0}", args.ExceptionObject), EventLogEntryType.Error);
            }
            catch
            {
                // Ignore
            }
        }

        protected override void OnStart(string[] args)
        {
            Start();
        }

        /// <summary>
        /// Cancels the token used by the synchronization and antivirus services, then the storage
        /// service's own token.
        /// </summary>
        protected override void OnStop()
        {
            _CancellationTokenSource.Cancel();
            _StorageService.Shutdown();
        }

        /// <summary>
        /// Built from the entry assembly's folder, one level up, so it does not depend on the
        /// working directory.
        /// </summary>
        private static string ConfigurationFolder => Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "..", "App_Data");

        /// <summary>
        /// Order matters here. The configuration copy must exist before ConfigurationManager reads
        /// it, and diagnostics start before the other services are resolved so their trace
        /// categories exist. The storage service is also initialized before the synchronization and
        /// antivirus services start.
        /// </summary>
        private void Start()
        {
            ServiceManagement.CurrentRole = EvdaDorRoles.FilesynchronizationService;

            System.Diagnostics.Trace.WriteLine(@"Copying configuration");
            var source = Path.Combine(ConfigurationFolder, @"WebPortal.config");
            var destination = Path.Combine(ConfigurationFolder, @"EvdaDorSynchronizationService Temporary.Config");

            // The container reads the copy while the watcher observes the original, so edits to
            // WebPortal.config take effect only through the restart in HandleConfigurationChange,
            // which copies the file again.
            CopyConfig(source, destination);
            WatchConfigFile(source);

            // Initialize the IoC container
            System.Diagnostics.Trace.WriteLine(@"Loading configuration");
            _ConfigurationManager = new ConfigurationManager(destination, true, true);
            _UnityContainer = new UnityContainer();

            System.Diagnostics.Trace.WriteLine(@"Configuring unity");
            _UnityContainer.RegisterInstance<IConfigurationManager>(_ConfigurationManager, new ExternallyControlledLifetimeManager());
            _UnityContainer.RegisterType<IDiagnosticsService, SynchronizationServiceDiagnosticsService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IIntraWebRoleService, IntraWebRoleService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<ISecureDataService, SecureDataService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IDatabaseService, DatabaseService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IDatabaseMonitor, FileSynchronizationServiceDatabaseMonitor>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<ILicenseService, Licencing.LicenseService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<ICyrenService, CyrenService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IAntivirusScanner, CyrenScanner>();
            // Registered as a singleton of the concrete type; the cast when it is resolved below
            // relies on this mapping.
            _UnityContainer.RegisterType<IStorageService, FileSynchronizationStorageService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IReplicationService, ServerReplicationService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IIssueService, IssueService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IAntiVirusScanService, AntiVirusScanService>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IAntivirusScanner, CyrenScanner>(new ContainerControlledLifetimeManager());
            _UnityContainer.RegisterType<IBasicWebPortalConfigurationService, WebPortalConfigurationService>(new ContainerControlledLifetimeManager());

            // Registered as an instance so every component resolving Trace gets this object, which
            // is also the category registered with diagnostics.
            Trace trace = new Trace("Brarebex.EvdaDor.Portal.FileSynchronization");
            _UnityContainer.RegisterInstance(trace);

            // Startup diagnostics service (needed to have all trace categories available)
            System.Diagnostics.Trace.WriteLine(@"Starting diagnostics");
            IDiagnosticsService diagnostics = _UnityContainer.Resolve<IDiagnosticsService>();
            diagnostics.Initialize(EventLog, @"Net at Work Mail Gateway - File Synchronization Service.svclog");
            diagnostics.RegisterTraceCategory(@"File Synchronization", trace);

            // Get storage path
            System.Diagnostics.Trace.WriteLine(@"Opening config");
            StorageServiceConfigurationSection storageSection = StorageServiceConfigurationSection.Open(_ConfigurationManager);
            string storagePath = null;

            if (storageSection != null)
            {
                // A local directory path is preferred, then a network share's UNC path. If the
                // section is missing or configures neither, the Files folder under App_Data is
                // used.
                storagePath = (storageSection.Storage.Storage as LocalDirectoryFileStorageConfigurationElement)?.Path ??
                              (storageSection.Storage.Storage as NetworkShareFileStorageConfigurationElement)?.UncPath;
            }

            if (storagePath == null)
            {
                storagePath = Path.Combine(ConfigurationFolder, @"Files");
            }

            // Start services
            CyrenService.Initialize(diagnostics, _ConfigurationManager);
            // Resolved as a concrete type, so Unity builds it with injected dependencies without
            // an explicit registration.
            _SynchronizationService = _UnityContainer.Resolve<FileStorageBackendSynchronizationService>();

            _AntiVirusService = _UnityContainer.Resolve<IAntiVirusScanService>();
            // A fresh token source for each Start, shared by the synchronization and antivirus
            // services; the storage service uses its own source, stopped through Shutdown.
            _CancellationTokenSource = new CancellationTokenSource();

            _StorageService = (FileSynchronizationStorageService)_UnityContainer.Resolve<IStorageService>();
            _StorageService.Initialize();
            _SynchronizationService.Start(storagePath, _CancellationTokenSource.Token);
            _AntiVirusService.Start(trace, _CancellationTokenSource.Token);
        }

        /// <summary>
        /// The counter starts at 10 and drops before each attempt. A failed read or write is
        /// swallowed and followed by a 500 ms sleep only while the counter is still above 0, so a
        /// failure on the attempt that reaches 0 propagates out of Start.
        /// </summary>
        private static void CopyConfig(string source, string destination)
        {
            int retryCount = 10;

            do
            {
                try
                {
                    retryCount--;
                    string config = System.IO.File.ReadAllText(source);
                    System.IO.File.WriteAllText(destination, config);
                }
                catch when (retryCount > 0)
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
            while (retryCount > 0);
        }

        private void WatchConfigFile(string configurationFile)
        {
            if (_Watcher != null)
            {
                return;
            }

            string configurationFileName = Path.GetFileName(configurationFile);

            // Filters on the configuration file's name within its directory; the 64 KB buffer
            // lowers the chance of lost events when many changes arrive together.
            _Watcher = new FileSystemWatcher(
                Path.GetDirectoryName(configurationFile),
                configurationFileName)
            {
                InternalBufferSize = 65536
            };

            // All three event kinds go to the same handler, which decides whether a restart is
            // needed.
            _Watcher.Changed += (s, e) => { HandleConfigurationChange(e, configurationFileName); };
            _Watcher.Created += (s, e) => { HandleConfigurationChange(e, configurationFileName); };
            _Watcher.Renamed += (s, e) => { HandleConfigurationChange(e, configurationFileName); };

            _Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// A Created or Changed event always restarts, while a Renamed event restarts only when the
        /// new name equals the configuration file name, compared case-insensitively. The lock
        /// covers the check and the whole restart, so overlapping events run one restart after
        /// another. Teardown cancels the services, shuts down storage maintenance and disposes the
        /// container before Start rebuilds everything from a fresh copy.
        /// </summary>
        private void HandleConfigurationChange(FileSystemEventArgs eventArgs, string configurationFileName)
        {
            lock (_RestartLock)
            if (eventArgs.ChangeType == WatcherChangeTypes.Created ||
                eventArgs.ChangeType == WatcherChangeTypes.Changed ||
                (
                    eventArgs.ChangeType == WatcherChangeTypes.Renamed &&
                    string.Equals(eventArgs.Name, configurationFileName, StringComparison.OrdinalIgnoreCase)))
            {
                // Destroy container
                _CancellationTokenSource.Cancel();
                _StorageService.Shutdown();
                // Disposing the container also disposes the singletons it created; the references
                // are then cleared before Start assigns new ones.
                _UnityContainer.Dispose();

                // Clear variables
                _UnityContainer = null;
                _CancellationTokenSource = null;
                _StorageService = null;
                _SynchronizationService = null;

                // Restart
                Start();
            }
        }
    }
}
