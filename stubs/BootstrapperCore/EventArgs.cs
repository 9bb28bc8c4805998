// Stand-in for the event arguments of the WiX Burn bootstrapper (BootstrapperCore): the properties 018 reads and sets.
using System;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
	/// <summary>
	/// Result starts at its enum default in this stub, while WiX's result arguments start from a
	/// recommendation that the engine passes to their constructor.
	/// </summary>
	public class ResultEventArgs : EventArgs { public Result Result { get; set; } }

	public class DetectBeginEventArgs : EventArgs { }
	public class DetectRelatedBundleEventArgs : EventArgs { public RelatedOperation Operation { get; internal set; } }
	public class DetectPackageCompleteEventArgs : EventArgs { public string PackageId { get; internal set; } public PackageState State { get; internal set; } }
	public class DetectCompleteEventArgs : EventArgs { public int Status { get; internal set; } }
	public class PlanBeginEventArgs : EventArgs { }
	public class PlanPackageBeginEventArgs : EventArgs { public string PackageId { get; internal set; } public RequestState State { get; set; } }
	public class PlanPackageCompleteEventArgs : EventArgs { public string PackageId { get; internal set; } public ActionState Execute { get; internal set; } }
	public class PlanCompleteEventArgs : EventArgs { public int Status { get; internal set; } }
	public class ApplyBeginEventArgs : EventArgs { }
	public class ApplyCompleteEventArgs : ResultEventArgs { public int Status { get; internal set; } public ApplyRestart Restart { get; internal set; } }
	public class CachePackageBeginEventArgs : EventArgs { public string PackageId { get; internal set; } }
	public class CacheAcquireProgressEventArgs : ResultEventArgs { public int OverallPercentage { get; internal set; } }
	public class CacheCompleteEventArgs : EventArgs { }
	public class ResolveSourceEventArgs : ResultEventArgs
	{
		public string PackageOrContainerId { get; internal set; }
		public string PayloadId { get; internal set; }
		public string LocalSource { get; internal set; }
		public string DownloadSource { get; internal set; }
	}
	public class ExecutePackageBeginEventArgs : EventArgs { public string PackageId { get; internal set; } }
	public class ExecuteMsiMessageEventArgs : ResultEventArgs { public InstallMessage MessageType { get; internal set; } public string Message { get; internal set; } }
	public class ExecuteProgressEventArgs : ResultEventArgs
	{
		public string PackageId { get; internal set; }
		public int ProgressPercentage { get; internal set; }
		public int OverallPercentage { get; internal set; }
	}
	public class ProgressEventArgs : ResultEventArgs { }
	public class ErrorEventArgs : ResultEventArgs
	{
		public ErrorType ErrorType { get; internal set; }
		public int ErrorCode { get; internal set; }
		public string ErrorMessage { get; internal set; }
		/// <summary>
		/// No code in this stub sets UIHint, so it stays 0; in Burn it carries the recommended
		/// message-box flags for the error.
		/// </summary>
		public int UIHint { get; internal set; }
	}
	public class RestartRequiredEventArgs : EventArgs { public bool Restart { get; set; } }
	public class ShutdownEventArgs : ResultEventArgs { }
}
