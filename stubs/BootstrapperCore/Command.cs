// Stand-in for the command of the WiX Burn bootstrapper (BootstrapperCore): what the engine was started with.
namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
	public sealed class Command
	{
		private readonly string[] _Arguments;

		public Command(LaunchAction action, Display display, string layoutDirectory, string[] arguments)
		{
			Action = action;
			Display = display;
			LayoutDirectory = layoutDirectory;
			_Arguments = arguments;
		}

		public LaunchAction Action { get; }

		public Display Display { get; }

		public string LayoutDirectory { get; }

		/// <summary>The arguments the engine did not take for itself.</summary>
		public string[] GetCommandLineArgs() => (string[])_Arguments.Clone();
	}
}
