// Smallest version written by helper "cert"; the type belongs to "secure".
using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Tells that the service encryption key has changed.
	/// </summary>
	public class ServiceEncryptionKeyChangedEventArgs : EventArgs
	{
	}
}
