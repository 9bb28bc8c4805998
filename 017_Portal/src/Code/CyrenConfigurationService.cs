/*
 * Configures URL classification through the base class and then restarts the two Windows services
 * named in ServiceNames. Configure first calls ConfigureCyrenService and only then restarts the
 * services. A restart failure is logged as an error and swallowed, so callers of Configure never
 * see it. The two property overrides tell the base class to configure URL classification but not
 * IP reputation. Restart and start-if-needed both walk the same name list in array order.
 */
using System;
using System.ServiceProcess;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Cyren;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.Licensing;
using Brarebex.EvdaDor.Security;

namespace Portal.Code
{
	[UsedImplicitly]
	public sealed class CyrenConfigurationService : CyrenManagementServiceBase
	{
		private static readonly string[] ServiceNames = { "BrarebexMailGatewayCyrenService", "BrarebexMailGatewayCyrenUrlService" };

		public CyrenConfigurationService([NotNull] ILicenseService licenseService, IFileSystemService fileSystemService, IDiagnosticsService diagnosticsService)
			: base(licenseService, fileSystemService, diagnosticsService)
		{
		}

		public void Configure()
		{
			ConfigureCyrenService();

			try
			{
				CyrenTrace.Verbose("Restarting Cyren service");
				RestartCyrenService();
			}
			catch (Exception ex)
			{
				CyrenTrace.ExceptionAsError(102, ex, $"Failed to restart Cyren service. Error: {ex.Message}");
			}
		}

		public override bool ConfigureIPReputation => false;

		public override bool ConfigureUrlClassification => true;

		protected override void RestartCyrenService()
		{
			// An exception from one service ends the loop, so the services listed after it are
			// neither stopped nor started.
			foreach (var serviceName in ServiceNames)
			{
				RestartService(serviceName);
			}
		}

		protected override void StartCyrenServiceIfNecessary()
		{
			foreach (var serviceName in ServiceNames)
			{
				StartServiceIfNecessary(serviceName);
			}
		}

		private static void RestartService(string serviceName)
		{
			using (var service = new ServiceController(serviceName))
			{
				if (service.Status != ServiceControllerStatus.Stopped)
				{
					service.Stop();
					// Waits at most two minutes. If the service has not stopped by then,
					// WaitForStatus throws, and the exception leaves RestartService before Start
					// is tried.
					service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(2));
				}

				try
				{
					service.Start();
					// This wait has no timeout. If Start fails but the service already reports
					// Running, the filtered catch treats that as success. Any other failure is
					// rethrown with the service and machine name.
					service.WaitForStatus(ServiceControllerStatus.Running);
				}
				catch when (service.Status == ServiceControllerStatus.Running)
				{
					// Nothing to do here
				}
				catch (Exception ex)
				{
					throw new InvalidOperationException($"Failed to start the service {serviceName} on the computer {Environment.MachineName}. Error: {ex.Message}", ex);
				}
			}
		}

		private static void StartServiceIfNecessary(string serviceName)
		{
			using (var service = new ServiceController(serviceName))
			{
				// Running returns at once, and StartPending waits until Running. StopPending waits
				// for Stopped and then falls through to Start. Every other status goes straight to
				// Start.
				switch (service.Status)
				{
					case ServiceControllerStatus.Running:
						return;
					case ServiceControllerStatus.StartPending:
						service.WaitForStatus(ServiceControllerStatus.Running);
						return;
					case ServiceControllerStatus.StopPending:
						service.WaitForStatus(ServiceControllerStatus.Stopped);
						break;
				}

				service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running);
			}
		}
	}
}
