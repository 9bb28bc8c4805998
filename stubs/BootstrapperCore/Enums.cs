// Stand-in for the enumerations of the WiX Burn bootstrapper (BootstrapperCore): the values 018 and the engine stand-in use.
namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
	public enum LaunchAction { Install, Layout, Uninstall }

	public enum Display { None, Embedded, Passive, Full }

	/// <summary>The first values are the Win32 dialog results, so a message box answer casts to them.</summary>
	public enum Result { None = 0, Ok = 1, Cancel = 2, TryAgain = 10, Restart = 14, Download = 15 }

	public enum PackageState { Absent, Present }

	public enum RequestState { None, Absent, Present }

	public enum ActionState { None, Install, Uninstall }

	public enum RelatedOperation { None, Downgrade, MajorUpgrade }

	public enum ApplyRestart { None, RestartRequired, RestartRequested }

	public enum ErrorType { Windows, HttpServerAuthentication, HttpProxyAuthentication }

	public enum LogLevel { Error, Standard, Verbose }

	public enum InstallMessage { ActionData = 0x09000000 }
}
