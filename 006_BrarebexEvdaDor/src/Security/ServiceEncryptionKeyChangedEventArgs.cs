using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Carries the converters that re-protect data with the new master secret.
	/// </summary>
	public sealed class ServiceEncryptionKeyChangedEventArgs : EventArgs
	{
		public ServiceEncryptionKeyChangedEventArgs(Func<byte[], byte[]> transcodeBuffer)
		{
			TranscodeBuffer = transcodeBuffer ?? throw new ArgumentNullException(nameof(transcodeBuffer));
		}

		/// <summary>
		/// Turns a buffer protected with the old secret into one protected with the new secret.
		/// </summary>
		public Func<byte[], byte[]> TranscodeBuffer { get; }
	}
}
