using System;

namespace Brarebex.Configuration
{
	/// <summary>
	/// Data of <see cref="ConfigurationManager.ConfigurationSaved"/>: whether the file was written and, if not, why.
	/// </summary>
	public class ConfigurationSavedEventArgs : EventArgs
	{
		public ConfigurationSavedEventArgs(Exception exception)
		{
			Exception = exception;
		}

		/// <summary>
		/// Gets the error of a failed save, or <c>null</c>.
		/// </summary>
		public Exception Exception { get; }

		public bool WasSavingSuccessful => Exception == null;
	}
}
